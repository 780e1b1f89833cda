/*
 * Drives ProjectOverviewViewModel through its commands against a freshly rebuilt checklist.db,
 * then reloads through a second view model or ProjectRepository to check what was actually
 * written. Hooked wires the message and confirm events so that commands which would ask the user
 * run without a window. Every message lands in one shared list, and its last entry reports the
 * outcome of the latest command.
 */
using Chicklist.Data;
using Chicklist.Models;
using Chicklist.ViewModels;

namespace Chicklist.Tests;

public class ProjectTests
{
    // ProjectMGR 처럼 알림/확인 이벤트를 연결 (확인은 항상 '예')
    private static ProjectOverviewViewModel Hooked(List<string> messages, int loadId = 0)
    {
        var vm = new ProjectOverviewViewModel();
        vm.RequestMessage += messages.Add;
        // Confirmation answers yes, so the remove and delete commands go ahead without a prompt.
        vm.RequestConfirm += _ => true;
        // A positive id loads a saved project; zero keeps the blank project the view model starts
        // with.
        if (loadId > 0) vm.LoadProject(loadId);
        return vm;
    }

    [Fact]
    public void Project_saves_loads_removes_building_and_deletes()
    {
        TestDb.Fresh();
        var messages = new List<string>();
        var vm = Hooked(messages);
        var p = vm.CurrentProject;
        (p.ProjectName, p.PermitNumber, p.Architect, p.TotalArea, p.SupervisionTypeId) = ("Tower", "P-1", "Arch", "1200", 2);
        (p.PermitDate, p.ContractPeriodStart, p.ContractPeriodEnd) = (new DateTime(2026, 1, 5), new DateTime(2026, 2, 1), new DateTime(2026, 12, 31));
        // Two adds give the buildings the default names 1동 and 2동, which the reload below expects
        // in that order.
        vm.AddDongCommand.Execute(null);
        vm.AddDongCommand.Execute(null);
        vm.SaveAllCommand.Execute(null);
        Assert.Equal("성공적으로 저장되었습니다.", messages.Last());

        var loaded = Hooked(messages, p.ProjectId);
        var lp = loaded.CurrentProject;
        // The trailing 2 is DongCount and must equal the two buildings added before saving.
        Assert.Equal(("Tower", "P-1", "Arch", "1200", 2, 2), (lp.ProjectName, lp.PermitNumber, lp.Architect, lp.TotalArea, lp.SupervisionTypeId, lp.DongCount));
        // StartDate was never set, so it must come back null rather than as some default date.
        Assert.Equal((p.PermitDate, p.ContractPeriodStart, p.ContractPeriodEnd, (DateTime?)null), (lp.PermitDate, lp.ContractPeriodStart, lp.ContractPeriodEnd, lp.StartDate));
        Assert.Equal(new[] { "1동", "2동" }, lp.Dongs.Select(d => d.DongName));

        bool refreshed = false;
        loaded.RequestRefreshDongs += () => refreshed = true;
        var first = loaded.SelectedDong = lp.Dongs[0];
        // Removal marks the building IsDeleted = 1 in place and lowers DongCount, and the refresh
        // event must fire so the view reloads its list.
        loaded.RemoveDongCommand.Execute(null);
        Assert.True(refreshed);
        Assert.Equal((1, 1), (first.IsDeleted, lp.DongCount));

        var again = Hooked(messages, p.ProjectId);
        // Only the surviving building comes back even though no save followed the removal, so the
        // removal is written at once.
        Assert.Equal(new[] { "2동" }, again.CurrentProject.Dongs.Select(d => d.DongName));
        bool closed = false;
        again.RequestClose += () => closed = true;
        again.DeleteProjectCommand.Execute(null);
        Assert.True(closed);
        Assert.Empty(new ProjectRepository("checklist.db").LoadProjectList());
    }

    [Fact]
    public void New_project_keeps_buildings_left_after_removal_before_first_save()
    {
        TestDb.Fresh();
        var messages = new List<string>();
        var vm = Hooked(messages);
        // Three buildings are added and the middle one removed before the project has an id; the
        // kept ones keep their names instead of being renumbered.
        for (int i = 0; i < 3; i++) vm.AddDongCommand.Execute(null);
        vm.SelectedDong = vm.CurrentProject.Dongs[1];
        vm.RemoveDongCommand.Execute(null);
        vm.CurrentProject.ProjectName = "Tower";
        vm.SaveAllCommand.Execute(null);

        var loaded = Hooked(messages, vm.CurrentProject.ProjectId).CurrentProject;
        Assert.Equal(new[] { "1동", "3동" }, loaded.Dongs.Select(d => d.DongName));
        // The list's DongCount counts only the two kept buildings.
        Assert.Equal(2, new ProjectRepository("checklist.db").LoadProjectList().Single().DongCount);
    }

    [Fact]
    public void Save_without_name_warns_and_writes_nothing()
    {
        TestDb.Fresh();
        var messages = new List<string>();
        var vm = Hooked(messages);
        // A whitespace-only name counts as missing.
        vm.CurrentProject.ProjectName = "  ";
        vm.SaveAllCommand.Execute(null);

        // The warning is the only message, so no success message follows it.
        Assert.Equal(new[] { "사업명은 필수 입력 항목입니다." }, messages);
        Assert.Empty(new ProjectRepository("checklist.db").LoadProjectList());
    }

    [Fact]
    public void Status_update_switches_what_the_list_shows()
    {
        TestDb.Fresh();
        var repo = new ProjectRepository("checklist.db");
        int id = repo.SaveProject(new ProjectModel { ProjectName = "Tower" });

        Assert.True(repo.UpdateProjectStatus(id, "종료"));
        Assert.Equal("종료", repo.LoadProjectList().Single().Status);
        Assert.True(repo.UpdateProjectStatus(id, "진행"));
        Assert.Equal("진행", repo.LoadProjectList().Single().Status);
        // An id with no project returns false rather than throwing.
        Assert.False(repo.UpdateProjectStatus(id + 1, "종료"));
    }
}
