/*
 * Prints trade checklist sheets from TradeChecklistViewModel with TradeChecklistPdfDocument, then
 * checks items, verdicts, remarks, signers and the optional document number. The data comes from
 * TradeTests.Seed and SaveSheet: two sheets on different dates, the first holding two rebar items.
 */
using Chicklist.Data;
using Chicklist.Models;
using Chicklist.ViewModels;
using QuestPDF.Fluent;
using UglyToad.PdfPig;

namespace Chicklist.Tests;

public class TradePrintTests
{
    // 출력 명령처럼 설정의 TradeChecklistFont로 임시 파일에 만들고 PdfPig로 읽는다
    private static (string text, int pages) Print(List<List<TradeItemModel>> sheets, ProjectModel project, bool showDocNum)
    {
        string path = Path.Combine(Path.GetTempPath(), $"trade_{Guid.NewGuid():N}.pdf");
        // Uses the setup's trade checklist font, or a default font when none is set.
        string font = new SetupRepository("checklist.db").LoadSetup()?.TradeChecklistFont ?? "Malgun Gothic";
        new TradeChecklistPdfDocument(sheets, project, font, showDocNum, true).GeneratePdf(path);
        using var pdf = PdfDocument.Open(path);
        return (string.Join(" ", pdf.GetPages().Select(p => p.Text)), pdf.NumberOfPages);
    }

    [Fact]
    public void Printed_sheet_shows_items_results_signatures_and_optional_doc_number()
    {
        var (project, dongId) = TradeTests.Seed();
        TradeTests.SaveSheet(project, dongId, "2025-03-04", 1, 1, 1);
        TradeTests.SaveSheet(project, dongId, "2025-03-05", 2, null, 2);
        var sheets = new TradeChecklistViewModel(project).Sheets.ToList();
        // Picks the rebar sheet by its issued date.
        var first = sheets.Where(s => s[0].IssuedDate == "2025-03-04").ToList();

        var (text, _) = Print(first, project, true);
        // 결과 칸: 한글 글꼴이 없으면 글자가 \0으로 읽힌다 (적합 2자, 부적합 3자)
        Assert.Matches(@"Rebar spacing(적합|\0{2})2", text);
        Assert.Matches(@"Rebar cover(부적합|\0{3})Fix lap", text);
        // The middle of the document number is Korean text, which may not extract without a Korean
        // font, so only its prefix and sequence ends are matched.
        foreach (var s in new[] { "Tower One", "A-dong", "Core A", "Mgr Kim", "Asst Lee", "Ctr Park", "Sup Choi", "ABC-", "-001" })
            Assert.Contains(s, text);
        Assert.DoesNotContain("Membrane lap", text);

        (text, _) = Print(first, project, false);
        Assert.Contains("Rebar spacing", text);
        Assert.DoesNotContain("ABC-", text);
        Assert.DoesNotContain("-001", text);

        var (all, pages) = Print(sheets, project, true);
        // Printing both sheets takes at least two pages and includes the second sheet's number.
        Assert.True(pages >= 2);
        Assert.Contains("Membrane lap", all);
        Assert.Contains("-002", all);
    }
}
