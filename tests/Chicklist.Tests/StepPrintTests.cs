/*
 * Renders a stage checklist round to PDF with StepChecklistPdfDocument and reads the text back
 * with PdfPig. It checks that the project, stage, period, items, remarks and supervisor all
 * appear. Print seeds through StepTests.SeedProject, so each call rebuilds the database, and
 * showDocNum decides whether the document number is printed.
 */
using Chicklist.Data;
using Chicklist.ViewModels;
using QuestPDF.Fluent;
using UglyToad.PdfPig;

namespace Chicklist.Tests;

public class StepPrintTests
{
    private static string Print(bool showDocNum)
    {
        int pid = StepTests.SeedProject();
        // Renaming stage 2 gives an English label the extracted text can match.
        TestDb.Exec("UPDATE StageName SET StageName = 'Foundation' WHERE Id = 2;");
        TestDb.Exec($"INSERT INTO Supervisors (ProjectId, SupervisorName, LicenseNumber, ResponsiblePerson) VALUES ({pid}, 'Hong Sup', 'LIC-42', 'Lee Chief');");
        var repo = new StepRepository(StepTests.Conn);
        var projects = new ProjectRepository("checklist.db");
        // Round 7 for stage 2 copies the two matching master items; later reads use that round
        // number.
        repo.CreateRound(pid, 2, 2, new DateTime(2026, 3, 2), new DateTime(2026, 3, 6), "OFC-STEP-007", 7);
        var rows = repo.GetRoundRows(pid, 7);
        rows[1].ActionRequired = "Recast slab";
        repo.SaveResults(rows);

        string path = Path.Combine(Path.GetTempPath(), $"step_{showDocNum}.pdf");
        new StepChecklistPdfDocument(projects.LoadProject(pid), repo.GetRounds(pid)[0], repo.GetRoundRows(pid, 7),
            projects.GetMainSupervisor(pid), "Malgun Gothic", showDocNum, true).GeneratePdf(path);
        using var pdf = PdfDocument.Open(path);
        return string.Join(" ", pdf.GetPages().Select(p => p.Text));
    }

    [Fact]
    public void Saved_round_prints_stage_period_items_remarks_supervisor_and_optional_number()
    {
        string text = Print(true);
        foreach (var s in new[] { "Tower A", "Foundation", "2026-03-02", "2026-03-06", "Check rebar spacing", "Check slump test", "Recast slab", "Hong Sup", "LIC-42", "Lee Chief", "OFC-STEP-007" })
            Assert.Contains(s, text);

        Assert.DoesNotContain("OFC-STEP-007", Print(false));
    }
}
