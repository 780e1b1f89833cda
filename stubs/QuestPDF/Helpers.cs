// QuestPDF 대체 구현: 레지스트리에서 QuestPDF를 받을 수 없어 SkiaSharp로 직접 그리는 자체 코드
namespace QuestPDF.Helpers;

/// <summary>페이지 크기 (포인트, 1pt = 1/72 inch).</summary>
public sealed class PageSize
{
    public PageSize(float width, float height)
    {
        Width = width;
        Height = height;
    }

    public float Width { get; }
    public float Height { get; }
}

public static class PageSizes
{
    /// <summary>A4: 210 x 297 mm.</summary>
    public static PageSize A4 => new(595.28f, 841.89f);
}

/// <summary>색상 문자열 ("#RRGGBB").</summary>
public static class Colors
{
    public static class Grey
    {
        public const string Lighten3 = "#EEEEEE";
        public const string Lighten4 = "#F5F5F5";
    }
}
