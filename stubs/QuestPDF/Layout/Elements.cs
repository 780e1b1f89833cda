// QuestPDF 대체 구현: 레지스트리에서 QuestPDF를 받을 수 없어 SkiaSharp로 직접 그리는 자체 코드
using System;
using System.Collections.Generic;
using System.Linq;
using QuestPDF.Infrastructure;
using SkiaSharp;

namespace QuestPDF.Layout;

// 배치 규칙
// - Measure(avail): 주어진 공간에 얼마나 들어가는지 계산만 한다 (상태를 바꾸지 않음).
//   Full = 남은 것이 모두 들어감, Partial = 일부만 들어감(나머지는 다음 쪽), None = 하나도 안 들어감.
// - Draw(area): Measure로 정한 크기의 영역에 그리고, 나눠지는 요소(Column, Table)는 진행 상태를 넘긴다.
//   ctx.Canvas가 null이면(첫 번째 패스: 쪽 수 세기) 그리지 않고 상태만 넘긴다.
// - ctx.Force: 빈 쪽에도 들어가지 않는 요소를 잘라서라도 그리게 한다 (무한 반복 방지).

internal enum Fit { Full, Partial, None }

internal readonly record struct Plan(float Width, float Height, Fit Fit)
{
    public static readonly Plan None = new(0, 0, Fit.None);
}

internal sealed class RenderContext
{
    private const float Epsilon = 0.01f;

    public RenderContext(FontCache fonts) => Fonts = fonts;

    public FontCache Fonts { get; }
    public SKCanvas? Canvas { get; set; }
    public int PageNumber { get; set; }
    public int TotalPages { get; set; }
    public bool Force { get; set; }
    public TextStyle Style { get; set; } = TextStyle.Default;

    public bool Fits(float needed, float available) => needed <= available + Epsilon;
}

internal abstract class Element
{
    public abstract Plan Measure(SKSize avail, RenderContext ctx);
    public abstract void Draw(SKRect area, RenderContext ctx);
    /// <summary>진행 상태를 처음으로 되돌린다 (두 번째 패스, 매 쪽의 머리글/바닥글, 표 셀).</summary>
    public virtual void Reset() { }
}

/// <summary>자식 하나를 담는 자리. 꾸밈 요소(Padding, Border 등)의 기반이기도 하다.</summary>
internal class Container : Element, IContainer
{
    public Element? Child { get; private set; }

    public T Set<T>(T element) where T : Element
    {
        if (Child != null)
            throw new InvalidOperationException("이 컨테이너에는 이미 내용이 있습니다.");
        Child = element;
        return element;
    }

    public override Plan Measure(SKSize avail, RenderContext ctx) =>
        Child?.Measure(avail, ctx) ?? new Plan(0, 0, Fit.Full);

    public override void Draw(SKRect area, RenderContext ctx) => Child?.Draw(area, ctx);

    public override void Reset() => Child?.Reset();
}

internal sealed class PaddingElement : Container
{
    public float Left, Top, Right, Bottom;

    public override Plan Measure(SKSize avail, RenderContext ctx)
    {
        var inner = new SKSize(Math.Max(0, avail.Width - Left - Right), Math.Max(0, avail.Height - Top - Bottom));
        var p = base.Measure(inner, ctx);
        if (p.Fit == Fit.None)
            return Plan.None;
        var height = p.Height + Top + Bottom;
        if (!ctx.Fits(height, avail.Height) && !ctx.Force)
            return Plan.None;
        return new Plan(p.Width + Left + Right, height, p.Fit);
    }

    public override void Draw(SKRect area, RenderContext ctx) =>
        base.Draw(new SKRect(area.Left + Left, area.Top + Top, area.Right - Right, area.Bottom - Bottom), ctx);
}

/// <summary>영역 둘레에 선을 긋는다 (공간은 차지하지 않음).</summary>
internal sealed class BorderElement : Container
{
    public float Width;

    public override void Draw(SKRect area, RenderContext ctx)
    {
        base.Draw(area, ctx);
        if (ctx.Canvas == null || Width <= 0)
            return;
        // One stroke width for all four sides and always black, whereas QuestPDF sets each side's
        // thickness separately and takes a colour through BorderColor.
        using var paint = new SKPaint { Style = SKPaintStyle.Stroke, StrokeWidth = Width, Color = SKColors.Black, IsAntialias = true };
        ctx.Canvas.DrawRect(area, paint);
    }
}

internal sealed class BackgroundElement : Container
{
    public string Color = "#FFFFFF";

    public override void Draw(SKRect area, RenderContext ctx)
    {
        if (ctx.Canvas != null)
        {
            using var paint = new SKPaint { Style = SKPaintStyle.Fill, Color = SKColor.Parse(Color) };
            ctx.Canvas.DrawRect(area, paint);
        }
        base.Draw(area, ctx);
    }
}

/// <summary>가로(X) 또는 세로(Y) 정렬: 0 = 왼쪽/위, 0.5 = 가운데, 1 = 오른쪽/아래.</summary>
internal sealed class AlignElement : Container
{
    public float? X, Y;

    public override void Draw(SKRect area, RenderContext ctx)
    {
        var p = base.Measure(area.Size, ctx);
        if (p.Fit == Fit.None)
            p = new Plan(area.Width, area.Height, Fit.Full);
        float w = X == null ? area.Width : Math.Min(p.Width, area.Width);
        float h = Y == null ? area.Height : Math.Min(p.Height, area.Height);
        float x = area.Left + (area.Width - w) * (X ?? 0);
        float y = area.Top + (area.Height - h) * (Y ?? 0);
        base.Draw(SKRect.Create(x, y, w, h), ctx);
    }
}

/// <summary>고정 높이. 자식은 그 높이 안에 그리고 넘치는 부분은 잘린다.</summary>
internal sealed class HeightElement : Container
{
    public float Value;

    public override Plan Measure(SKSize avail, RenderContext ctx)
    {
        if (!ctx.Fits(Value, avail.Height) && !ctx.Force)
            return Plan.None;
        var p = Forced(ctx, () => base.Measure(new SKSize(avail.Width, Value), ctx));
        return new Plan(p.Fit == Fit.None ? avail.Width : p.Width, Value, Fit.Full);
    }

    public override void Draw(SKRect area, RenderContext ctx)
    {
        var rect = SKRect.Create(area.Left, area.Top, area.Width, Value);
        ctx.Canvas?.Save();
        ctx.Canvas?.ClipRect(SKRect.Inflate(rect, 1, 1));
        Forced(ctx, () => { base.Draw(rect, ctx); return 0; });
        ctx.Canvas?.Restore();
    }

    private static T Forced<T>(RenderContext ctx, Func<T> action)
    {
        var force = ctx.Force;
        ctx.Force = true;
        try { return action(); }
        finally { ctx.Force = force; }
    }
}

internal sealed class MinHeightElement : Container
{
    public float Value;

    public override Plan Measure(SKSize avail, RenderContext ctx)
    {
        var p = base.Measure(avail, ctx);
        if (p.Fit == Fit.None)
            return Plan.None;
        var height = Math.Max(p.Height, Value);
        if (!ctx.Fits(height, avail.Height) && !ctx.Force)
            return Plan.None;
        return p with { Height = height };
    }
}

/// <summary>항목을 위에서 아래로 쌓는다. 쪽이 모자라면 항목 사이에서 나뉜다.</summary>
internal sealed class ColumnElement : Element
{
    public List<Container> Items { get; } = new();
    private int _next; // 아직 다 그리지 못한 첫 항목

    public override Plan Measure(SKSize avail, RenderContext ctx) => Walk(avail, null, ctx);
    public override void Draw(SKRect area, RenderContext ctx) => Walk(area.Size, area, ctx);

    public override void Reset()
    {
        _next = 0;
        Items.ForEach(i => i.Reset());
    }

    private Plan Walk(SKSize avail, SKRect? area, RenderContext ctx)
    {
        var force = ctx.Force;
        try
        {
            float width = 0, height = 0;
            for (int i = _next; i < Items.Count; i++)
            {
                ctx.Force = force && height <= 0; // 강제 배치는 쪽의 첫 항목에만
                var p = Items[i].Measure(new SKSize(avail.Width, avail.Height - height), ctx);
                if (p.Fit == Fit.None)
                    return height > 0 || i > _next ? new Plan(width, height, Fit.Partial) : Plan.None;
                if (area is { } a)
                {
                    Items[i].Draw(new SKRect(a.Left, a.Top + height, a.Right, a.Top + height + p.Height), ctx);
                    if (p.Fit == Fit.Full)
                        _next = i + 1;
                }
                height += p.Height;
                width = Math.Max(width, p.Width);
                if (p.Fit == Fit.Partial)
                    return new Plan(width, height, Fit.Partial);
            }
            return new Plan(width, height, Fit.Full);
        }
        finally
        {
            ctx.Force = force;
        }
    }
}

/// <summary>항목을 가로로 나란히 놓는다 (나뉘지 않음: 전부 들어가거나 다음 쪽으로).</summary>
internal sealed class RowElement : Element
{
    public readonly record struct Item(float Size, bool Constant, Container Slot);
    public List<Item> Items { get; } = new();

    private float[] Widths(float total)
    {
        float constant = Items.Where(i => i.Constant).Sum(i => i.Size);
        float relative = Items.Where(i => !i.Constant).Sum(i => i.Size);
        float rest = Math.Max(0, total - constant);
        return Items.Select(i => i.Constant ? i.Size : relative > 0 ? rest * i.Size / relative : 0).ToArray();
    }

    public override Plan Measure(SKSize avail, RenderContext ctx)
    {
        var widths = Widths(avail.Width);
        float height = 0;
        for (int i = 0; i < Items.Count; i++)
        {
            var p = Items[i].Slot.Measure(new SKSize(widths[i], avail.Height), ctx);
            if (p.Fit == Fit.None || (p.Fit == Fit.Partial && !ctx.Force))
                return Plan.None;
            height = Math.Max(height, p.Height);
        }
        return new Plan(widths.Sum(), height, Fit.Full);
    }

    public override void Draw(SKRect area, RenderContext ctx)
    {
        var widths = Widths(area.Width);
        float x = area.Left;
        for (int i = 0; i < Items.Count; i++)
        {
            Items[i].Slot.Draw(SKRect.Create(x, area.Top, widths[i], area.Height), ctx);
            x += widths[i];
        }
    }

    public override void Reset() => Items.ForEach(i => i.Slot.Reset());
}

internal sealed class TableCell : Container, ITableCellContainer
{
    public int RowSpan = 1, ColumnSpan = 1;
    public int Row, Column; // 배치 후 정해지는 위치
}

/// <summary>
/// 표. 셀은 추가된 순서대로 다음 빈 자리에 놓이고(RowSpan이 차지한 칸은 건너뜀),
/// 행 높이는 그 행에서 가장 높은 셀, 여러 행에 걸친 셀의 모자란 높이는 그 행들에 고르게 나눈다.
/// 쪽이 모자라면 행 사이에서 나뉘며, 걸쳐 있는 셀은 각 쪽에 보이는 부분만큼 다시 그린다.
/// </summary>
internal sealed class TableElement : Element
{
    public List<(float Size, bool Constant)> Columns { get; } = new();
    public List<TableCell> Cells { get; } = new();
    private int _rowCount = -1;
    private int _firstRow; // 아직 그리지 않은 첫 행
    private float[]? _heights;
    private float _heightsWidth;

    public override void Reset()
    {
        _firstRow = 0;
        Cells.ForEach(c => c.Reset());
    }

    private void Place()
    {
        if (_rowCount >= 0)
            return;
        int columns = Math.Max(1, Columns.Count);
        var taken = new HashSet<(int, int)>();
        int row = 0, col = 0;
        foreach (var cell in Cells)
        {
            cell.ColumnSpan = Math.Min(cell.ColumnSpan, columns);
            while (true)
            {
                if (col + cell.ColumnSpan > columns) { row++; col = 0; continue; }
                bool free = true;
                for (int r = row; r < row + cell.RowSpan && free; r++)
                    for (int c = col; c < col + cell.ColumnSpan && free; c++)
                        free = !taken.Contains((r, c));
                if (free) break;
                col++;
            }
            cell.Row = row;
            cell.Column = col;
            for (int r = row; r < row + cell.RowSpan; r++)
                for (int c = col; c < col + cell.ColumnSpan; c++)
                    taken.Add((r, c));
            col += cell.ColumnSpan;
        }
        _rowCount = Cells.Count == 0 ? 0 : Cells.Max(c => c.Row + c.RowSpan);
    }

    /// <summary>열의 왼쪽 위치들 (마지막 값 = 표 너비).</summary>
    private float[] ColumnOffsets(float total)
    {
        float constant = Columns.Where(c => c.Constant).Sum(c => c.Size);
        float relative = Columns.Where(c => !c.Constant).Sum(c => c.Size);
        float rest = Math.Max(0, total - constant);
        var x = new float[Columns.Count + 1];
        for (int i = 0; i < Columns.Count; i++)
            x[i + 1] = x[i] + (Columns[i].Constant ? Columns[i].Size : relative > 0 ? rest * Columns[i].Size / relative : 0);
        return x;
    }

    private float[] RowHeights(float[] x, RenderContext ctx)
    {
        // 셀은 높이 제한 없이 재므로 같은 너비면 결과가 같다: 너비별로 한 번만 계산
        if (_heights != null && _heightsWidth == x[^1])
            return _heights;
        var heights = new float[_rowCount];
        float CellHeight(TableCell c) =>
            c.Measure(new SKSize(x[c.Column + c.ColumnSpan] - x[c.Column], float.PositiveInfinity), ctx).Height;

        foreach (var cell in Cells.Where(c => c.RowSpan == 1))
            heights[cell.Row] = Math.Max(heights[cell.Row], CellHeight(cell));
        foreach (var cell in Cells.Where(c => c.RowSpan > 1).OrderBy(c => c.RowSpan))
        {
            float have = 0;
            for (int r = cell.Row; r < cell.Row + cell.RowSpan; r++)
                have += heights[r];
            float missing = CellHeight(cell) - have;
            if (missing > 0)
                for (int r = cell.Row; r < cell.Row + cell.RowSpan; r++)
                    heights[r] += missing / cell.RowSpan;
        }
        _heightsWidth = x[^1];
        return _heights = heights;
    }

    /// <summary>_firstRow부터 주어진 높이에 들어가는 행의 끝(제외) 번호.</summary>
    private int FittingRows(float[] heights, float available, RenderContext ctx, out float used)
    {
        used = 0;
        int end = _firstRow;
        while (end < _rowCount && (ctx.Fits(used + heights[end], available) || (ctx.Force && end == _firstRow)))
            used += heights[end++];
        return end;
    }

    public override Plan Measure(SKSize avail, RenderContext ctx)
    {
        Place();
        var x = ColumnOffsets(avail.Width);
        if (_firstRow >= _rowCount)
            return new Plan(x[^1], 0, Fit.Full);
        int end = FittingRows(RowHeights(x, ctx), avail.Height, ctx, out var used);
        if (end == _firstRow)
            return Plan.None;
        return new Plan(x[^1], used, end == _rowCount ? Fit.Full : Fit.Partial);
    }

    public override void Draw(SKRect area, RenderContext ctx)
    {
        Place();
        if (_firstRow >= _rowCount)
            return;
        var x = ColumnOffsets(area.Width);
        var heights = RowHeights(x, ctx);
        int end = FittingRows(heights, area.Height, ctx, out _);
        var y = new float[_rowCount + 1];
        y[_firstRow] = area.Top;
        for (int r = _firstRow; r < end; r++)
            y[r + 1] = y[r] + heights[r];

        var force = ctx.Force;
        ctx.Force = true; // 셀은 나뉘지 않으므로 주어진 칸 안에 전부 그린다
        foreach (var cell in Cells)
        {
            int top = Math.Max(cell.Row, _firstRow), bottom = Math.Min(cell.Row + cell.RowSpan, end);
            if (top >= bottom)
                continue;
            cell.Reset();
            cell.Draw(new SKRect(area.Left + x[cell.Column], y[top], area.Left + x[cell.Column + cell.ColumnSpan], y[bottom]), ctx);
        }
        ctx.Force = force;
        _firstRow = end;
    }
}
