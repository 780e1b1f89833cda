// QuestPDF 대체 구현: 레지스트리에서 QuestPDF를 받을 수 없어 SkiaSharp로 직접 그리는 자체 코드
using System;
using System.IO;
using QuestPDF.Helpers;
using QuestPDF.Infrastructure;
using QuestPDF.Layout;

namespace QuestPDF.Fluent;

/// <summary>페이지 한 벌(page set)의 설정: 크기, 여백, 기본 글자 모양, 머리글/본문/바닥글.</summary>
public sealed class PageDescriptor
{
    internal PageSize PageSize { get; private set; } = PageSizes.A4;
    internal float MarginPoints { get; private set; }
    internal TextStyle DefaultStyle { get; private set; } = TextStyle.Default;
    internal Container HeaderSlot { get; } = new();
    internal Container ContentSlot { get; } = new();
    internal Container FooterSlot { get; } = new();

    public void Size(PageSize size) => PageSize = size;

    public void Margin(float value, Unit unit = Unit.Point) =>
        MarginPoints = value * (unit == Unit.Centimetre ? 72f / 2.54f : 1f);

    public void DefaultTextStyle(Func<TextStyle, TextStyle> style) => DefaultStyle = style(TextStyle.Default);

    public IContainer Header() => HeaderSlot;
    public IContainer Content() => ContentSlot;
    public IContainer Footer() => FooterSlot;
}

/// <summary>세로로 쌓이는 항목들.</summary>
public sealed class ColumnDescriptor
{
    internal ColumnElement Element { get; } = new();

    public IContainer Item()
    {
        var slot = new Container();
        Element.Items.Add(slot);
        return slot;
    }
}

/// <summary>가로로 나란한 항목들: 고정 폭 먼저, 나머지는 비율로 나눔.</summary>
public sealed class RowDescriptor
{
    internal RowElement Element { get; } = new();

    public IContainer RelativeItem(float size = 1) => Add(size, false);
    public IContainer ConstantItem(float size) => Add(size, true);

    private IContainer Add(float size, bool constant)
    {
        var slot = new Container();
        Element.Items.Add(new RowElement.Item(size, constant, slot));
        return slot;
    }
}

/// <summary>표: 열 정의와 셀들 (셀은 순서대로 다음 빈 자리에 놓인다).</summary>
public sealed class TableDescriptor
{
    internal TableElement Element { get; } = new();

    public void ColumnsDefinition(Action<TableColumnsDefinitionDescriptor> columns) =>
        columns(new TableColumnsDefinitionDescriptor(Element));

    public ITableCellContainer Cell()
    {
        var cell = new TableCell();
        Element.Cells.Add(cell);
        return cell;
    }
}

public sealed class TableColumnsDefinitionDescriptor
{
    private readonly TableElement _table;
    internal TableColumnsDefinitionDescriptor(TableElement table) => _table = table;

    public void ConstantColumn(float width) => _table.Columns.Add((width, true));
    public void RelativeColumn(float size = 1) => _table.Columns.Add((size, false));
}

/// <summary>여러 조각(span)으로 된 문단.</summary>
public sealed class TextDescriptor
{
    private readonly TextElement _text;
    internal TextDescriptor(TextElement text) => _text = text;

    public TextSpanDescriptor Span(string text) => _text.Add(SpanKind.Text, text);
    public TextSpanDescriptor CurrentPageNumber() => _text.Add(SpanKind.PageNumber, "");
    public TextSpanDescriptor TotalPages() => _text.Add(SpanKind.TotalPages, "");
}

/// <summary>글자 조각 하나의 모양 지정 (연쇄 호출 가능).</summary>
public sealed class TextSpanDescriptor
{
    internal TextSpanDescriptor(SpanKind kind, string text)
    {
        Kind = kind;
        Text = text ?? "";
    }

    internal SpanKind Kind { get; }
    internal string Text { get; }
    internal TextStyle Style { get; private set; } = TextStyle.Default;

    public TextSpanDescriptor FontSize(float size) => Set(Style with { Size = size });
    public TextSpanDescriptor Bold() => Set(Style with { Bold = true });
    /// <summary>
    /// This stub applies full bold for SemiBold, the same as Bold(). In QuestPDF, SemiBold selects
    /// the lighter semi-bold font weight.
    /// </summary>
    public TextSpanDescriptor SemiBold() => Set(Style with { Bold = true });
    /// <summary>자간 (글자 크기에 대한 비율, em).</summary>
    public TextSpanDescriptor LetterSpacing(float spacing) => Set(Style with { Spacing = spacing });

    private TextSpanDescriptor Set(TextStyle style)
    {
        Style = style;
        return this;
    }
}

/// <summary>IContainer에 요소를 채우는 확장 메서드들.</summary>
public static class ContainerExtensions
{
    private static T Put<T>(IContainer container, T element) where T : Element =>
        ((Container)container).Set(element);

    public static void Element(this IContainer container, Action<IContainer> handler) => handler(container);
    public static IContainer Element(this IContainer container, Func<IContainer, IContainer> handler) => handler(container);

    public static IContainer AlignLeft(this IContainer c) => Put(c, new AlignElement { X = 0f });
    public static IContainer AlignCenter(this IContainer c) => Put(c, new AlignElement { X = 0.5f });
    public static IContainer AlignRight(this IContainer c) => Put(c, new AlignElement { X = 1f });
    public static IContainer AlignMiddle(this IContainer c) => Put(c, new AlignElement { Y = 0.5f });

    public static IContainer Padding(this IContainer c, float value) =>
        Put(c, new PaddingElement { Left = value, Top = value, Right = value, Bottom = value });
    public static IContainer PaddingTop(this IContainer c, float value) => Put(c, new PaddingElement { Top = value });
    public static IContainer PaddingBottom(this IContainer c, float value) => Put(c, new PaddingElement { Bottom = value });
    public static IContainer PaddingLeft(this IContainer c, float value) => Put(c, new PaddingElement { Left = value });
    public static IContainer PaddingRight(this IContainer c, float value) => Put(c, new PaddingElement { Right = value });

    public static IContainer Border(this IContainer c, float width) => Put(c, new BorderElement { Width = width });
    public static IContainer Background(this IContainer c, string color) => Put(c, new BackgroundElement { Color = color });
    public static IContainer Height(this IContainer c, float height) => Put(c, new HeightElement { Value = height });
    public static IContainer MinHeight(this IContainer c, float height) => Put(c, new MinHeightElement { Value = height });

    public static void Column(this IContainer c, Action<ColumnDescriptor> handler)
    {
        var d = new ColumnDescriptor();
        handler(d);
        Put(c, d.Element);
    }

    public static void Row(this IContainer c, Action<RowDescriptor> handler)
    {
        var d = new RowDescriptor();
        handler(d);
        Put(c, d.Element);
    }

    public static void Table(this IContainer c, Action<TableDescriptor> handler)
    {
        var d = new TableDescriptor();
        handler(d);
        Put(c, d.Element);
    }

    public static TextSpanDescriptor Text(this IContainer c, string text) =>
        Put(c, new TextElement()).Add(SpanKind.Text, text);

    public static void Text(this IContainer c, Action<TextDescriptor> content) =>
        content(new TextDescriptor(Put(c, new TextElement())));

    public static ITableCellContainer RowSpan(this ITableCellContainer cell, uint rows)
    {
        ((TableCell)cell).RowSpan = (int)Math.Max(1, rows);
        return cell;
    }

    public static ITableCellContainer ColumnSpan(this ITableCellContainer cell, uint columns)
    {
        ((TableCell)cell).ColumnSpan = (int)Math.Max(1, columns);
        return cell;
    }
}

public static class DocumentExtensions
{
    /// <summary>페이지 한 벌을 추가한다. 여러 번 부르면 쪽 번호가 이어진다.</summary>
    public static void Page(this IDocumentContainer container, Action<PageDescriptor> handler)
    {
        var page = new PageDescriptor();
        handler(page);
        ((DocumentContainer)container).Pages.Add(page);
    }

    /// <summary>문서를 PDF 파일로 저장한다.</summary>
    public static void GeneratePdf(this IDocument document, string filePath)
    {
        // 끝까지 만든 뒤에 파일로 쓴다 (도중에 실패하면 파일을 남기지 않음)
        using var stream = new MemoryStream();
        Renderer.Render(document, stream);
        File.WriteAllBytes(filePath, stream.ToArray());
    }
}
