/*
 * Builds the summary report PDF from saved data the way the main window's print does, then reads
 * it back to check the page count and text. Print gathers the project row, the setup font, the
 * main supervisor, the discipline supervisors, the first contractor and its managers. Where none
 * are saved it substitutes placeholder models filled with "-", and it deletes the temporary file
 * afterwards. The report is printed once without people and once after they are saved, and it must
 * stay one page both times.
 */
using Chicklist.Data;
using Chicklist.Models;
using Chicklist.ViewModels;
using QuestPDF.Fluent;
using UglyToad.PdfPig;

namespace Chicklist.Tests;

public class SummaryReportTests
{
    // MainWindowViewModel.Print 과 같이 저장된 자료로 총괄표 PDF 를 만들고 (쪽수, 글자)를 돌려준다
    private static (int, string) Print(int projectId)
    {
        var selected = new ProjectRepository("checklist.db").LoadProjectList().Single(p => p.ProjectId == projectId);
        // Falls back to a default font when no setup row exists.
        string fontName = new SetupRepository("checklist.db").LoadSetup()?.FontName_SummaryReport ?? "Malgun Gothic";
        var supervisor = new SupervisorDataAccess("checklist.db").GetSupervisorByProjectId(projectId) ?? new SupervisorsModel { SupervisorName = "-", LicenseNumber = "-" };
        var disciplineSupervisors = new DisciplineSupervisorDataAccess("checklist.db").GetDisciplineSupervisorsByProjectId(projectId);
        var contractorRepo = new ContractorRepository("checklist.db");
        var contractor = contractorRepo.GetContractorsByProject(projectId).FirstOrDefault()
                         ?? new ContractorModel { ContractorName = "-", RegistrationNumber = "-", ProjectId = projectId };
        // The placeholder contractor is unsaved with Id 0, so managers are fetched only for a
        // saved contractor.
        var managers = contractor.Id > 0 ? contractorRepo.GetDisciplineManagers(contractor.Id) : new List<ContractorManagerModel>();

        // A GUID file name gives each call its own temporary file.
        string path = Path.Combine(Path.GetTempPath(), $"Summary_{Guid.NewGuid():N}.pdf");
        new SummaryPdfDocument(selected, supervisor, disciplineSupervisors, contractor, managers, fontName).GeneratePdf(path);
        (int, string) result;
        using (var pdf = PdfDocument.Open(path))
            result = (pdf.NumberOfPages, string.Join(" ", pdf.GetPages().Select(p => p.Text)));
        File.Delete(path);
        return result;
    }

    [Fact]
    public void Summary_is_whole_without_people_and_holds_saved_people_and_period_days()
    {
        TestDb.Fresh();
        var repo = new ProjectRepository("checklist.db");
        int pid = repo.SaveProject(new ProjectModel { ProjectName = "Tower", ContractPeriodStart = new DateTime(2026, 1, 1), ContractPeriodEnd = new DateTime(2026, 4, 10) });

        var (pages, text) = Print(pid);
        Assert.Equal(1, pages);
        // The contract period counts 100 days inclusive (31 + 28 + 31 + 10), printed as "( 100";
        // "1 / 1" is the page counter.
        Assert.All(new[] { "Tower", "( 100", "1 / 1" }, s => Assert.Contains(s, text));
        // 계약 기간이 없으면 점검기간 칸은 비어 있음 (물결표만 남지 않음)
        Assert.DoesNotContain(" ~  (", Print(repo.SaveProject(new ProjectModel { ProjectName = "Bare" })).Item2);

        repo.SaveMainSupervisor(new SupervisorsModel { SupervisorName = "Kim", LicenseNumber = "L-1", ResponsiblePerson = "Lee" }, pid);
        repo.SaveAllDisciplineSupervisors(new List<DisciplineSupervisorModel> {
            new() { SupervisorName = "Park", DisciplineName = "Steel" }, new() { SupervisorName = "Choi" } }, pid);
        var contractors = new ContractorRepository("checklist.db");
        var c = new ContractorModel { ProjectId = pid, ContractorName = "BuildCo", RegistrationNumber = "R-9", ResponsiblePerson = "Han",
            InspectionStartDate = new DateTime(2026, 4, 1), InspectionEndDate = new DateTime(2026, 4, 30) };
        contractors.SaveContractor(c);
        contractors.SaveAllDisciplineManagers(new List<ContractorManagerModel> {
            new() { ManagerName = "Yoon", DisciplineName = "Roof" }, new() { ManagerName = "Jang" } }, c.Id);

        (pages, text) = Print(pid);
        Assert.Equal(1, pages);
        // The contractor's inspection period covers all of April, 30 days inclusive, seen as "(
        // 30".
        Assert.All(new[] { "Tower", "Kim", "L-1", "Lee", "Park", "Choi", "Steel", "BuildCo", "R-9", "Han", "Yoon", "Jang", "Roof", "( 100", "( 30", "1 / 1" },
            s => Assert.Contains(s, text));
    }
}
