/*
 * Prints two supervision logs with SupervisionLogPdfDocument and checks that each lands on its own
 * page with its own linked checks, hand-entered rows, notes and signers. The logs come from the
 * SupervisionLogTests seed: the concrete group takes the earlier date and the waterproof group the
 * later one, so page order follows the issued date.
 */
using Chicklist.Models;
using Chicklist.ViewModels;
using QuestPDF.Fluent;
using UglyToad.PdfPig;

namespace Chicklist.Tests;

public class SupervisionLogPrintTests
{
    [Fact]
    public void Each_log_prints_on_its_own_page_with_checks_user_rows_and_optional_number()
    {
        var repo = SupervisionLogTests.Seed();
        var groups = repo.GetUnmappedTradeGroups(1);
        // groups[1] is the concrete/rebar group, because GetUnmappedTradeGroups lists the newest
        // date first.
        repo.CreateLogWithMapping(1, "2024-05-01", new() { groups[1] }, "DOC-LOG-001", 1);
        repo.CreateLogWithMapping(1, "2024-05-02", new() { groups[0] }, "DOC-LOG-002", 2);
        foreach (var l in repo.GetSupervisionLogList(1))
        {
            // The last two characters of the date are the day, which tags each log's text so the
            // pages can be told apart.
            string d = l.IssuedDate![^2..];
            repo.UpdateSupervisionLogContent(l.LogId, "Weather" + d, "Note" + d, "Action" + d);
            repo.SaveUserTrades(l.LogId, new() { new() { DisciplineAndSub = "Manual" + d, WorkAndCategory = "Work", ReviewDetail = "Detail" + d } });
        }

        // GenerateSupervisionLogPdf 처럼 일지마다 연결 항목, 직접 입력 항목, 동, 서명자를 채운다
        var items = repo.GetSupervisionLogList(1).OrderBy(x => x.IssuedDate).ToList();
        foreach (var item in items)
        {
            item.LinkedTrades = repo.GetLinkedTrades(item.LogId);
            item.UserCLTrades = repo.GetUserTrades(item.LogId);
            // A log without a positive DongId prints "-" for the building.
            item.BuildingName = item.DongId > 0 ? repo.GetDongNameById(item.DongId) : "-";
            item.SupervisorName = "Kim";
            item.AssistantName = "Lee";
        }
        var project = new ProjectModel { ProjectId = 1, ProjectName = "Tower" };

        string[] Pages(bool showDocNum)
        {
            string path = Path.Combine(Path.GetTempPath(), $"log_{showDocNum}.pdf");
            new SupervisionLogPdfDocument(items, project, "Arial", showDocNum, true).GeneratePdf(path);
            using var pdf = PdfDocument.Open(path);
            return pdf.GetPages().Select(p => p.Text).ToArray();
        }

        var pages = Pages(true);
        Assert.Equal(2, pages.Length);
        // The concrete page shows discipline and subdiscipline joined as "Concrete / Rebar"; the
        // waterproof check has subdiscipline 0, so its page shows the discipline alone.
        foreach (var (text, d, disc, num) in new[] { (pages[0], "01", "Concrete / Rebar", "DOC-LOG-001"), (pages[1], "02", "Waterproof", "DOC-LOG-002") })
        {
            foreach (var s in new[] { "Tower", "2024-05-" + d, "Weather" + d, "Note" + d, "Action" + d, disc, "Manual" + d, "Detail" + d, num, "Kim", "Lee" })
                Assert.Contains(s, text);
        }
        Assert.DoesNotContain("Waterproof", pages[0]);
        Assert.Contains("Rebar spacing", pages[0]);
        // The page counter is checked on the last page, which reads 2 of 2.
        Assert.Contains("2 / 2", pages[1]);

        // With numbering off, no document number reaches any page.
        Assert.DoesNotContain("DOC-LOG", string.Join(" ", Pages(false)));
    }
}
