// QuestPDF 대체 구현: 레지스트리에서 QuestPDF를 받을 수 없어 SkiaSharp로 직접 그리는 자체 코드
using System;
using System.Collections.Generic;
using System.IO;
using QuestPDF.Fluent;
using QuestPDF.Infrastructure;
using SkiaSharp;

namespace QuestPDF.Layout;

internal sealed class DocumentContainer : IDocumentContainer
{
    public List<PageDescriptor> Pages { get; } = new();
}

/// <summary>
/// 두 번 배치한다: 첫 번째 패스는 그리지 않고 쪽 수만 센다(TotalPages용),
/// 두 번째 패스에서 SkiaSharp PDF 문서에 실제로 그린다.
/// </summary>
internal static class Renderer
{
    private const int MaxPages = 10000;

    public static void Render(IDocument document, Stream output)
    {
        var container = new DocumentContainer();
        document.Compose(container);

        using var fonts = new FontCache();
        var ctx = new RenderContext(fonts);
        ctx.TotalPages = Run(container, ctx, null);

        foreach (var set in container.Pages)
        {
            set.HeaderSlot.Reset();
            set.ContentSlot.Reset();
            set.FooterSlot.Reset();
        }

        using var pdf = SKDocument.CreatePdf(output)
            ?? throw new InvalidOperationException("PDF 문서를 만들 수 없습니다.");
        Run(container, ctx, pdf);
        pdf.Close();
    }

    private static int Run(DocumentContainer container, RenderContext ctx, SKDocument? pdf)
    {
        int page = 0;
        foreach (var set in container.Pages)
        {
            ctx.Style = set.DefaultStyle;
            var size = set.PageSize;
            float m = set.MarginPoints;
            var box = new SKRect(m, m, size.Width - m, size.Height - m);
            while (true)
            {
                ctx.PageNumber = ++page;
                ctx.Canvas = pdf?.BeginPage(size.Width, size.Height);

                // 머리글/바닥글은 매 쪽 처음부터 다시 그린다
                ctx.Force = true;
                set.HeaderSlot.Reset();
                set.FooterSlot.Reset();
                float header = set.HeaderSlot.Measure(box.Size, ctx).Height;
                float footer = set.FooterSlot.Measure(box.Size, ctx).Height;
                set.HeaderSlot.Draw(new SKRect(box.Left, box.Top, box.Right, box.Top + header), ctx);
                set.FooterSlot.Draw(new SKRect(box.Left, box.Bottom - footer, box.Right, box.Bottom), ctx);
                ctx.Force = false;

                var content = new SKRect(box.Left, box.Top + header, box.Right, box.Bottom - footer);
                var plan = set.ContentSlot.Measure(content.Size, ctx);
                // Unlike QuestPDF, which throws a layout exception when content can never fit on a
                // page, this stub forces the element, clips it to the content area widened by 2
                // points on each side, draws it anyway and then moves on.
                if (plan.Fit == Fit.None)
                {
                    // 빈 쪽에도 안 들어가는 요소: 잘라서라도 그리고 넘어간다
                    ctx.Force = true;
                    plan = set.ContentSlot.Measure(content.Size, ctx);
                    ctx.Canvas?.Save();
                    ctx.Canvas?.ClipRect(SKRect.Inflate(content, 2, 0)); // 가장자리 테두리 선은 보이게
                    set.ContentSlot.Draw(content, ctx);
                    ctx.Canvas?.Restore();
                    ctx.Force = false;
                }
                else
                {
                    set.ContentSlot.Draw(content, ctx);
                }

                if (pdf != null)
                    pdf.EndPage();
                ctx.Canvas = null;

                if (plan.Fit != Fit.Partial || page >= MaxPages)
                    break;
            }
        }
        return page;
    }
}
