/*
 * Checks that supervisors and contractor managers round-trip through the repositories and come
 * back through the view models and the TradeRepository lookups used by the trade pickers. Each
 * test gets one project in a fresh database from NewProject and saves by calling the repository
 * methods directly. Removing a row only flags it IsDeleted and drops it from the view model's
 * list, so the tests append the removed row back into the list they pass to the save call to get
 * the delete written.
 */
using Chicklist.Data;
using Chicklist.Models;
using Chicklist.ViewModels;

namespace Chicklist.Tests;

public class PeopleTests
{
    /// <summary>
    /// Returns the id SaveProject gives the new project, created right after TestDb.Fresh, so each
    /// test starts with its own project.
    /// </summary>
    private static int NewProject()
    {
        TestDb.Fresh();
        return new ProjectRepository("checklist.db").SaveProject(new ProjectModel { ProjectName = "Tower" });
    }

    [Fact]
    public void Supervisors_come_back_on_next_load_and_removed_one_does_not()
    {
        int pid = NewProject();
        var repo = new ProjectRepository("checklist.db");
        var vm = new SupervisorsViewModel(pid);
        var m = vm.MainSupervisor;
        (m.SupervisorName, m.LicenseNumber, m.ResponsiblePerson, m.SupervisionStartDate) = ("Kim", "L-1", "Lee", new DateTime(2026, 3, 1));
        foreach (var name in new[] { "Park", "Choi" })
        {
            vm.AddDisciplineSupervisorCommand.Execute(null);
            vm.SelectedDisciplineSupervisor!.SupervisorName = name;
        }
        // 저장 명령이 부르는 그대로 (메시지 창은 여기서 띄울 수 없음)
        repo.SaveMainSupervisor(vm.MainSupervisor, pid);
        repo.SaveAllDisciplineSupervisors(vm.DisciplineSupervisors.ToList(), pid);

        var loaded = new SupervisorsViewModel(pid);
        m = loaded.MainSupervisor;
        // The date is cast to DateTime? so both tuples have the same type and compare element by
        // element.
        Assert.Equal(("Kim", "L-1", "Lee", (DateTime?)new DateTime(2026, 3, 1)), (m.SupervisorName, m.LicenseNumber, m.ResponsiblePerson, m.SupervisionStartDate));
        Assert.Equal(new[] { "Park", "Choi" }, loaded.DisciplineSupervisors.Select(d => d.SupervisorName));

        // Selecting and capturing the row in one statement keeps a reference to it after the
        // remove command takes it out of the list.
        var removed = loaded.SelectedDisciplineSupervisor = loaded.DisciplineSupervisors[0];
        loaded.RemoveDisciplineSupervisorCommand.Execute(null);
        Assert.True(removed.IsDeleted);
        Assert.DoesNotContain(removed, loaded.DisciplineSupervisors);
        // The removed row is no longer in the collection, so it is appended back; without it the
        // save call would never see its IsDeleted flag.
        repo.SaveAllDisciplineSupervisors(loaded.DisciplineSupervisors.Append(removed).ToList(), pid);

        Assert.Equal(new[] { "Choi" }, new SupervisorsViewModel(pid).DisciplineSupervisors.Select(d => d.SupervisorName));
    }

    [Fact]
    public void Contractor_and_managers_reach_window_and_trade_pickers_and_removed_one_is_gone()
    {
        int pid = NewProject();
        var repo = new ContractorRepository("checklist.db");
        var trade = new TradeRepository("checklist.db");
        var c = new ContractorModel { ProjectId = pid, ContractorName = "BuildCo", RegistrationNumber = "R-9", ResponsiblePerson = "Han",
            InspectionStartDate = new DateTime(2026, 4, 1), InspectionEndDate = new DateTime(2026, 4, 30) };
        repo.SaveContractor(c);
        // The second manager has no discipline or date, so a manager with unset fields must save
        // too.
        repo.SaveAllDisciplineManagers(new List<ContractorManagerModel> {
            new() { ManagerName = "Yoon", DisciplineName = "Concrete", ParticipationStartDate = new DateTime(2026, 4, 2) },
            new() { ManagerName = "Jang" } }, c.Id);

        var back = repo.GetContractorsByProject(pid).Single();
        Assert.Equal((c.Id, "BuildCo", "R-9", "Han", c.InspectionStartDate, c.InspectionEndDate),
            (back.Id, back.ContractorName, back.RegistrationNumber, back.ResponsiblePerson, back.InspectionStartDate, back.InspectionEndDate));
        var managers = repo.GetDisciplineManagers(c.Id);
        Assert.Equal(new[] { "Yoon", "Jang" }, managers.Select(x => x.ManagerName));
        Assert.Equal(("Concrete", (DateTime?)new DateTime(2026, 4, 2)), (managers[0].DisciplineName, managers[0].ParticipationStartDate));
        Assert.Equal("Han", trade.GetContractorResponsiblePerson(pid));
        // Order() sorts before comparing, so this does not depend on the order TradeRepository
        // returns managers in; the ContractorRepository list above is checked in insert order.
        Assert.Equal(new[] { "Jang", "Yoon" }, trade.GetDisciplineManagers(pid).Order());

        // 창의 뷰모델: 첫 시공자와 그 관리자를 불러오고, 삭제한 행은 저장 시 IsDeleted 로 반영
        var vm = new BuilderManagerViewModel(pid);
        // Managers[0] is Yoon, the first manager saved, so only Jang should remain after the save.
        var removed = vm.SelectedManager = vm.Managers[0];
        vm.RemoveManagerCommand.Execute(null);
        vm.Contractor.ResponsiblePerson = "Han2";
        repo.SaveContractor(vm.Contractor);
        repo.SaveAllDisciplineManagers(vm.Managers.Append(removed).ToList(), vm.Contractor.Id);

        // The trade lookups must reflect the changed responsible person and the removed manager as
        // soon as the repository save returns.
        Assert.Equal("Han2", trade.GetContractorResponsiblePerson(pid));
        Assert.Equal(new[] { "Jang" }, repo.GetDisciplineManagers(c.Id).Select(x => x.ManagerName));
        Assert.Equal(new[] { "Jang" }, trade.GetDisciplineManagers(pid));
    }
}
