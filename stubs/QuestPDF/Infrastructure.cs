// QuestPDF 대체 구현: 레지스트리에서 QuestPDF를 받을 수 없어 SkiaSharp로 직접 그리는 자체 코드
namespace QuestPDF.Infrastructure;

/// <summary>PDF로 만들 문서. Compose에서 페이지를 구성한다.</summary>
public interface IDocument
{
    void Compose(IDocumentContainer container);
    DocumentMetadata GetMetadata();
}

/// <summary>Compose가 받는 문서 컨테이너 (Fluent의 Page(...)로 페이지 한 벌씩 추가).</summary>
public interface IDocumentContainer { }

/// <summary>요소 하나를 담는 자리. 내용은 Fluent 확장 메서드로 채운다.</summary>
public interface IContainer { }

/// <summary>표의 셀 자리 (RowSpan/ColumnSpan 지정 가능).</summary>
public interface ITableCellContainer : IContainer { }

/// <summary>문서 메타데이터 (현재는 기본값만 지원).</summary>
public sealed class DocumentMetadata
{
    public static DocumentMetadata Default => new();
}

/// <summary>길이 단위.</summary>
public enum Unit
{
    Point,
    Centimetre,
}

/// <summary>
/// 글자 모양. 지정하지 않은 값(null)은 상위(페이지 기본 스타일)에서 물려받는다.
/// </summary>
public sealed record TextStyle
{
    public static TextStyle Default { get; } = new();

    internal string? Family { get; init; }
    internal float? Size { get; init; }
    internal bool? Bold { get; init; }
    /// <summary>자간: 글자 크기에 대한 비율(em). -0.2 = 글자마다 0.2em 좁힘.</summary>
    internal float? Spacing { get; init; }

    public TextStyle FontFamily(string family) => this with { Family = family };
    public TextStyle FontSize(float size) => this with { Size = size };

    /// <summary>이 스타일에 없는 값을 parent에서 채운다.</summary>
    internal TextStyle Over(TextStyle parent) => new()
    {
        Family = Family ?? parent.Family,
        Size = Size ?? parent.Size,
        Bold = Bold ?? parent.Bold,
        Spacing = Spacing ?? parent.Spacing,
    };
}
