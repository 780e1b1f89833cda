/*
 * Covers StepRepository rounds: CreateRound copies the master checklist items that match a
 * project's supervision type and stage into a numbered round. Results are saved back, and rounds
 * are listed and deleted per project. SeedProject rebuilds the database with one project and five
 * master items, exactly two of which match type 2 and stage 2, so callers can rely on a two-item
 * round. The last test checks that CLStepViewModel lists rounds but shows no rows until one is
 * selected.
 */
using Chicklist.Data;
using Chicklist.Models;
using Chicklist.ViewModels;

namespace Chicklist.Tests;

public class StepTests
{
    /// <summary>
    /// Full connection string for StepRepository, whereas the other repositories here take a file
    /// path.
    /// </summary>
    internal const string Conn = "Data Source=checklist.db;";

    // 상주감리(2) 프로젝트, 기초(2) 단계: 해당 항목 2개 + 다른 감리구분/다른 단계/삭제된 항목 각 1개
    internal static int SeedProject()
    {
        TestDb.Fresh();
        int pid = new ProjectRepository("checklist.db").SaveProject(new ProjectModel { ProjectName = "Tower A", SupervisionTypeId = 2 });
        TestDb.Exec(@"INSERT INTO ChecklistItemStep (ReviewCategory, ReviewDetail, SupervisionType, StageName, WorkType, IsDeleted) VALUES
            ('Rebar', 'Check rebar spacing', 2, 2, 1, 0),
            ('Other type', 'Not for resident', 1, 2, 1, 0),
            ('Concrete', 'Check slump test', 2, 2, 2, 0),
            ('Other stage', 'Framing item', 2, 3, 1, 0),
            ('Deleted', 'Old item', 2, 2, 1, 1);");
        return pid;
    }

    [Fact]
    public void Round_is_created_from_matching_master_items_saved_listed_and_deleted()
    {
        int pid = SeedProject();
        int other = new ProjectRepository("checklist.db").SaveProject(new ProjectModel { ProjectName = "Other", SupervisionTypeId = 2 });
        var repo = new StepRepository(Conn);
        var start = new DateTime(2026, 3, 2);
        var end = new DateTime(2026, 3, 6);

        Assert.Equal(0, repo.CreateRound(pid, 4, 2, start, end, "X-단계-001", 1)); // 마감: 항목 없음 → 만들지 않음
        // The return value is the number of rows copied: the two matching items, without the
        // other-type, other-stage and deleted ones. The round number is the current max plus one.
        Assert.Equal(2, repo.CreateRound(pid, 2, 2, start, end, "X-단계-001", repo.GetMaxDocumentSeq(pid) + 1));
        // The same round number in another project lets the deletion below be shown to stay inside
        // one project.
        repo.CreateRound(other, 2, 2, start, end, "X-단계-001", 1);

        var rows = repo.GetRoundRows(pid, 1);
        Assert.Equal(new[] { "Check rebar spacing", "Check slump test" }, rows.Select(r => r.ReviewDetail));
        Assert.Equal(new[] { "Rebar", "Concrete" }, rows.Select(r => r.ReviewCategory));
        // Work type ids 1 and 2 come back as these names.
        Assert.Equal(new[] { "기본업무", "기본외업무" }, rows.Select(r => r.WorkTypeName));
        // A new round starts with no verdict.
        Assert.All(rows, r => Assert.Null(r.IsCompliant));

        rows[0].ResultText = "적합"; rows[0].ActionRequired = "ok";
        rows[1].ResultText = "부적합"; rows[1].ActionRequired = "recast";
        repo.SaveResults(rows);
        var saved = repo.GetRoundRows(pid, 1);
        // ResultText 적합 is stored as IsCompliant 1, and 부적합 as 0.
        Assert.Equal(new int?[] { 1, 0 }, saved.Select(r => r.IsCompliant));
        Assert.Equal(new[] { "ok", "recast" }, saved.Select(r => r.ActionRequired));

        var round = Assert.Single(repo.GetRounds(pid));
        // PeriodText joins the start and end dates in yyyy-MM-dd form with " ~ ", and ItemCount
        // counts the round's rows.
        Assert.Equal(("기초", "2026-03-02 ~ 2026-03-06", "X-단계-001", 2), (round.StageName, round.PeriodText, round.DocumentNumber, round.ItemCount));
        // The max seq is this project's only round number, 1.
        Assert.Equal(2, repo.GetMaxDocumentSeq(pid) + 1);

        repo.DeleteRound(pid, 1);
        Assert.Empty(repo.GetRounds(pid));
        Assert.Empty(repo.GetRoundRows(pid, 1));
        Assert.Single(repo.GetRounds(other)); // 다른 프로젝트의 같은 순번은 그대로
    }

    [Fact]
    public void ViewModel_lists_rounds_of_its_project_and_shows_selected_rows()
    {
        int pid = SeedProject();
        var repo = new StepRepository(Conn);
        repo.CreateRound(pid, 2, 2, new DateTime(2026, 3, 2), new DateTime(2026, 3, 6), "X-단계-001", 1);

        var vm = new CLStepViewModel(repo, new ProjectRepository("checklist.db"), pid);

        Assert.Equal(("Tower A", "상주감리"), (vm.ProjectName, vm.SupervisionTypeName));
        Assert.Equal("X-단계-001", Assert.Single(vm.Rounds).DocumentNumber);
        Assert.Empty(vm.Rows);
        vm.SelectedRound = vm.Rounds[0];
        // Selecting a round loads its two rows.
        Assert.Equal(2, vm.Rows.Count);
    }
}
