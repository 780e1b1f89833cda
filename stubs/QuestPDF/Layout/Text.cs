// QuestPDF 대체 구현: 레지스트리에서 QuestPDF를 받을 수 없어 SkiaSharp로 직접 그리는 자체 코드
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using QuestPDF.Fluent;
using SkiaSharp;

namespace QuestPDF.Layout;

internal enum SpanKind { Text, PageNumber, TotalPages }

/// <summary>글꼴(typeface + 크기) 하나와 그 치수.</summary>
internal sealed class FontRef
{
    private readonly Dictionary<int, float> _advances = new();

    public FontRef(SKTypeface typeface, float size)
    {
        Font = new SKFont(typeface, size) { Subpixel = true, LinearMetrics = true, Hinting = SKFontHinting.None };
        var m = Font.Metrics;
        Ascent = -m.Ascent;
        Descent = m.Descent;
    }

    public SKFont Font { get; }
    public float Ascent { get; }
    public float Descent { get; }

    public float Advance(string character, int codepoint)
    {
        if (!_advances.TryGetValue(codepoint, out var width))
            _advances[codepoint] = width = Font.MeasureText(character);
        return width;
    }
}

/// <summary>문서 한 번 만들 동안 쓰는 글꼴 캐시. 글자마다 글꼴에 없는 글리프는 대체 글꼴을 찾는다.</summary>
internal sealed class FontCache : IDisposable
{
    private readonly Dictionary<(string?, bool), SKTypeface> _primary = new();
    private readonly Dictionary<(string?, bool, int), SKTypeface> _perChar = new();
    private readonly Dictionary<string, SKTypeface> _canonical = new();
    private readonly Dictionary<(SKTypeface, float), FontRef> _fonts = new();

    private static SKFontStyle Style(bool bold) => bold ? SKFontStyle.Bold : SKFontStyle.Normal;

    /// <summary>같은 글꼴 파일이 서로 다른 객체로 와도 하나로 묶는다 (같은 글꼴 글자는 한 덩어리로 그리기 위해).</summary>
    private SKTypeface Canonical(SKTypeface tf)
    {
        var key = $"{tf.FamilyName}|{tf.FontWeight}|{tf.FontWidth}|{tf.FontSlant}";
        if (_canonical.TryGetValue(key, out var existing))
            return existing;
        return _canonical[key] = tf;
    }

    public SKTypeface Typeface(string? family, bool bold)
    {
        if (!_primary.TryGetValue((family, bold), out var tf))
        {
            tf = (family != null ? SKTypeface.FromFamilyName(family, Style(bold)) : null)
                 ?? SKFontManager.Default.MatchFamily(null, Style(bold))
                 ?? SKTypeface.Default;
            _primary[(family, bold)] = tf = Canonical(tf);
        }
        return tf;
    }

    public SKTypeface ForCharacter(string? family, bool bold, int codepoint)
    {
        var primary = Typeface(family, bold);
        if (codepoint < 0x80 || primary.ContainsGlyph(codepoint))
            return primary;
        if (!_perChar.TryGetValue((family, bold, codepoint), out var tf))
        {
            var match = SKFontManager.Default.MatchCharacter(family, Style(bold), null, codepoint);
            _perChar[(family, bold, codepoint)] = tf = match != null ? Canonical(match) : primary;
        }
        return tf;
    }

    public FontRef Font(SKTypeface typeface, float size)
    {
        if (!_fonts.TryGetValue((typeface, size), out var font))
            _fonts[(typeface, size)] = font = new FontRef(typeface, size);
        return font;
    }

    public void Dispose()
    {
        foreach (var f in _fonts.Values)
            f.Font.Dispose();
    }
}

/// <summary>문단: 여러 조각(span)을 이어 붙여 폭에 맞게 줄바꿈한다 (나뉘지 않음).</summary>
internal sealed class TextElement : Element
{
    private const float Epsilon = 0.01f;
    private readonly List<TextSpanDescriptor> _spans = new();

    private enum Kind : byte { Char, Space, NewLine }
    private readonly record struct Glyph(string Text, FontRef Font, float Advance, Kind Kind);
    private sealed record Line(int Start, int End, float Width, float Ascent, float Descent)
    {
        public float Height => Ascent + Descent;
    }

    public TextSpanDescriptor Add(SpanKind kind, string text)
    {
        var span = new TextSpanDescriptor(kind, text);
        _spans.Add(span);
        return span;
    }

    /// <summary>
    /// A paragraph here either fits whole or gives Plan.None. QuestPDF instead splits a long
    /// paragraph across pages with a partial fit, but this stub never returns one for text, so a
    /// paragraph taller than the space left goes to the next page or is clipped by the renderer.
    /// </summary>
    public override Plan Measure(SKSize avail, RenderContext ctx)
    {
        var (_, lines) = Layout(avail.Width, ctx);
        float height = lines.Sum(l => l.Height);
        if (!ctx.Fits(height, avail.Height) && !ctx.Force)
            return Plan.None;
        return new Plan(lines.Max(l => l.Width), height, Fit.Full);
    }

    public override void Draw(SKRect area, RenderContext ctx)
    {
        if (ctx.Canvas == null)
            return;
        var (glyphs, lines) = Layout(area.Width, ctx);
        // Every glyph is painted black with one fixed paint. QuestPDF draws text in the font
        // colour set on its style.
        using var paint = new SKPaint { Color = SKColors.Black, IsAntialias = true };
        var text = new StringBuilder();
        var positions = new List<SKPoint>();
        float top = area.Top;
        foreach (var line in lines)
        {
            float x = area.Left, baseline = top + line.Ascent;
            // 같은 글꼴이 이어지는 글자들은 한 덩어리(run)로 그린다 → PDF에서 단어로 추출됨
            for (int i = line.Start; i < line.End;)
            {
                var font = glyphs[i].Font;
                text.Clear();
                positions.Clear();
                for (; i < line.End && glyphs[i].Font == font; i++)
                {
                    text.Append(glyphs[i].Text);
                    positions.Add(new SKPoint(x, baseline));
                    x += glyphs[i].Advance;
                }
                using var blob = SKTextBlob.CreatePositioned(text.ToString(), font.Font, positions.ToArray());
                if (blob != null)
                    ctx.Canvas.DrawText(blob, 0, 0, paint);
            }
            top += line.Height;
        }
    }

    /// <summary>글자들을 만들고 maxWidth에 맞춰 줄을 나눈다 (공백에서, 안 되면 글자 단위로, '\n'에서는 항상).</summary>
    private (List<Glyph>, List<Line>) Layout(float maxWidth, RenderContext ctx)
    {
        var glyphs = new List<Glyph>();
        FontRef? firstFont = null;
        foreach (var span in _spans)
        {
            var style = span.Style.Over(ctx.Style);
            float size = style.Size ?? 12;
            bool bold = style.Bold ?? false;
            float spacing = style.Spacing ?? 0; // 글자 간격(pt)
            var baseFont = ctx.Fonts.Font(ctx.Fonts.Typeface(style.Family, bold), size);
            firstFont ??= baseFont;
            var content = span.Kind switch
            {
                SpanKind.PageNumber => ctx.PageNumber.ToString(),
                SpanKind.TotalPages => ctx.TotalPages.ToString(),
                _ => span.Text,
            };
            foreach (var rune in content.EnumerateRunes())
            {
                if (rune.Value == '\r')
                    continue;
                if (rune.Value == '\n')
                {
                    glyphs.Add(new Glyph("\n", baseFont, 0, Kind.NewLine));
                    continue;
                }
                var s = rune.ToString();
                var font = ctx.Fonts.Font(ctx.Fonts.ForCharacter(style.Family, bold, rune.Value), size);
                glyphs.Add(new Glyph(s, font, font.Advance(s, rune.Value) + spacing, rune.Value == ' ' ? Kind.Space : Kind.Char));
            }
        }
        firstFont ??= ctx.Fonts.Font(ctx.Fonts.Typeface(ctx.Style.Family, false), ctx.Style.Size ?? 12);

        var lines = new List<Line>();
        void Emit(int start, int end)
        {
            float width = 0, lineWidth = 0, ascent = 0, descent = 0;
            for (int i = start; i < end; i++)
            {
                width += glyphs[i].Advance;
                if (glyphs[i].Kind != Kind.Space)
                    lineWidth = width; // 줄 끝 공백은 폭에 넣지 않음
                ascent = Math.Max(ascent, glyphs[i].Font.Ascent);
                descent = Math.Max(descent, glyphs[i].Font.Descent);
            }
            if (start == end) // 빈 줄: 그 자리의 글꼴 높이
            {
                var font = end < glyphs.Count ? glyphs[end].Font : firstFont;
                (ascent, descent) = (font.Ascent, font.Descent);
            }
            lines.Add(new Line(start, end, lineWidth, ascent, descent));
        }

        int lineStart = 0, lastSpace = -1;
        float running = 0;
        for (int i = 0; i < glyphs.Count; i++)
        {
            var g = glyphs[i];
            if (g.Kind == Kind.NewLine)
            {
                Emit(lineStart, i);
                lineStart = i + 1;
                running = 0;
                lastSpace = -1;
                continue;
            }
            if (g.Kind == Kind.Char && i > lineStart && running + g.Advance > maxWidth + Epsilon)
            {
                if (lastSpace >= lineStart)
                {
                    Emit(lineStart, lastSpace);
                    lineStart = lastSpace + 1; // lastSpace 뒤로 i까지는 공백이 없다
                }
                else
                {
                    Emit(lineStart, i); // 긴 단어는 글자 단위로 자름
                    lineStart = i;
                }
                lastSpace = -1;
                running = 0;
                for (int j = lineStart; j < i; j++)
                    running += glyphs[j].Advance;
            }
            running += g.Advance;
            if (g.Kind == Kind.Space)
                lastSpace = i;
        }
        Emit(lineStart, glyphs.Count);
        return (glyphs, lines);
    }
}
