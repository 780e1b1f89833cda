/*
 * Exercises the supervision log side of TradeRepository: trade checks saved without a log are
 * grouped by date into unmapped groups, which are turned into logs, extended, edited, renumbered
 * and deleted. Seed rebuilds the database with one project, one building, named disciplines and
 * two master items. It then saves three checks over two dates with addToLog false, so all of them
 * start unmapped. Each test reads back through the list and lookup methods rather than relying on
 * return values alone.
 */
using Chicklist.Data;
using Chicklist.Models;
using Chicklist.ViewModels;

namespace Chicklist.Tests;

public class SupervisionLogTests
{
    /// <summary>
    /// Builds one check for project 1, building 1, with the given date, discipline, subdiscipline,
    /// master item, floor and location; the waterproof check passes 0 as its subdiscipline.
    /// </summary>
    static TradeItemModel Trade(string date, int disc, int sub, int item, string floor, string loc) => new()
    {
        ProjectId = 1, DongId = 1, ItemId = item, IssuedDate = date, DisciplineId = disc, SubDisciplineId = sub,
        WorkTypeId = 1, SupervisionTypeId = 1, FloorInfo = floor, Location = loc, ResultStatus = 1, DocumentSeq = 1
    };

    /// <summary>프로젝트 1, 동 B1, 공종별 점검 3건 (05-01 Concrete/Rebar 2건, 05-02 Waterproof 1건)을 공종별 체크리스트처럼 저장</summary>
    internal static TradeRepository Seed()
    {
        TestDb.Fresh();
        TestDb.Exec(@"INSERT INTO Projects (ProjectId, ProjectName) VALUES (1, 'Tower');
            INSERT INTO DongInfo (DongId, ProjectId, DongName) VALUES (1, 1, 'B1');
            UPDATE Discipline SET DisciplineName = 'Concrete' WHERE DisciplineId = 1;
            UPDATE Discipline SET DisciplineName = 'Waterproof' WHERE DisciplineId = 2;
            UPDATE SubDiscipline SET SubDisciplineName = 'Rebar' WHERE SubDisciplineId = 1;
            INSERT INTO ChecklistItemTrade (ItemId, ReviewDetail, DisciplineId, SubDisciplineId, WorkTypeId, ContentCategoryId)
            VALUES (1, 'Rebar spacing', 1, 1, 1, 1), (2, 'Membrane lap', 2, 0, 1, 2);");
        var repo = new TradeRepository("checklist.db");
        // addToLog false leaves the three checks unlinked, so GetUnmappedTradeGroups sees all of
        // them.
        Assert.True(repo.SaveTradeWithLogTransaction(new()
        {
            Trade("2024-05-01", 1, 1, 1, "1F", "Core"), Trade("2024-05-01", 1, 1, 1, "2F", "Slab"), Trade("2024-05-02", 2, 0, 2, "RF", "Roof")
        }, addToLog: false));
        return repo;
    }

    [Fact]
    public void Unmapped_groups_become_a_log_and_another_group_is_appended()
    {
        var repo = Seed();
        var groups = repo.GetUnmappedTradeGroups(1);
        // There is one group per date, newest first, and ItemCount counts its checks: the two
        // concrete checks share a date and form a single group of 2.
        Assert.Equal(new[] { ("2024-05-02", "Waterproof", 1), ("2024-05-01", "Concrete", 2) },
            groups.Select(g => (g.IssuedDate, g.DisciplineName, g.ItemCount)));

        // Only the concrete group is mapped into the new log.
        Assert.True(repo.CreateLogWithMapping(1, "2024-05-01", new() { groups[1] }, "DOC-LOG-001", 1));
        var log = Assert.Single(repo.GetSupervisionLogList(1));
        Assert.Equal(("2024-05-01", "DOC-LOG-001", 1, "Concrete", "Rebar"), (log.IssuedDate, log.DocumentNumber, log.DocumentSeq, log.DisciplineName, log.SubDisciplineName));
        // Floor and location collect the linked checks' values as comma-separated text in no fixed
        // order, so both are sorted before comparing.
        Assert.Equal(new[] { "1F", "2F" }, log.FloorInfo!.Split(',').Order());
        Assert.Equal(new[] { "Core", "Slab" }, log.Location!.Split(',').Order());
        // GetExistingLogId finds the log by project and date, and the mapped date drops out of the
        // unmapped groups.
        Assert.Equal(log.LogId, repo.GetExistingLogId(1, "2024-05-01"));
        Assert.Equal("2024-05-02", Assert.Single(repo.GetUnmappedTradeGroups(1)).IssuedDate);

        Assert.True(repo.AppendTradesToExistingLog(log.LogId, new() { groups[0] }));
        log = Assert.Single(repo.GetSupervisionLogList(1));
        // After the other date's group is appended, the discipline text lists both disciplines
        // joined by ", " and the log links all three checks.
        Assert.Equal(new[] { "Concrete", "Waterproof" }, log.DisciplineName!.Split(", ").Order());
        Assert.Equal(3, repo.GetLinkedTrades(log.LogId).Count);
        Assert.Empty(repo.GetUnmappedTradeGroups(1));
    }

    [Fact]
    public void Edit_saves_log_fields_and_replaces_user_rows()
    {
        var repo = Seed();
        // An empty group list still creates a log, here for a date with no checks.
        repo.CreateLogWithMapping(1, "2024-05-03", new(), "DOC-LOG-001", 1);
        int logId = repo.GetExistingLogId(1, "2024-05-03");
        var rowA = new SupervisionLogEditViewModel.UserTradeModel { DisciplineAndSub = "Steel", WorkAndCategory = "Basic > Material", ReviewDetail = "Mill sheet" };
        var rowB = new SupervisionLogEditViewModel.UserTradeModel { DisciplineAndSub = "Paint", WorkAndCategory = "Basic > Work", ReviewDetail = "Primer" };

        Assert.True(repo.UpdateSupervisionLogContent(logId, "Sunny", "Crane arrived", "Gap fixed"));
        Assert.True(repo.SaveUserTrades(logId, new() { rowA, rowB }));
        var log = Assert.Single(repo.GetSupervisionLogList(1));
        Assert.Equal(("Sunny", "Crane arrived", "Gap fixed"), (log.Weather, log.SpecialNote, log.IssueAndAction));
        Assert.Equal(new[] { "Mill sheet", "Primer" }, repo.GetUserTrades(logId).Select(u => u.ReviewDetail));

        // Saving a shorter list replaces the user rows instead of adding to them.
        Assert.True(repo.SaveUserTrades(logId, new() { rowB }));
        var left = Assert.Single(repo.GetUserTrades(logId));
        Assert.Equal(("Paint", "Basic > Work"), (left.DisciplineAndSub, left.WorkAndCategory));
    }

    [Fact]
    public void Delete_hides_log_and_frees_its_checks_and_renumbering_updates_number()
    {
        var repo = Seed();
        var groups = repo.GetUnmappedTradeGroups(1);
        // The logs start at seq 5 and 6, so renumbering the second to 1 is visible, and the max
        // seq must drop to 1 once the first is deleted.
        repo.CreateLogWithMapping(1, "2024-05-01", new() { groups[1] }, "DOC-LOG-005", 5);
        repo.CreateLogWithMapping(1, "2024-05-02", new() { groups[0] }, "DOC-LOG-006", 6);
        var logs = repo.GetSupervisionLogList(1);
        int first = logs.Single(l => l.IssuedDate == "2024-05-01").LogId, second = logs.Single(l => l.IssuedDate == "2024-05-02").LogId;
        repo.SaveUserTrades(first, new() { new() { ReviewDetail = "Extra" } });

        Assert.True(repo.UpdateLogDocumentNumber(second, "DOC-LOG-001", 1));
        // Deleting the first log hides it from the list and lookups, removes its user rows and
        // unlinks its checks.
        Assert.True(repo.DeleteSupervisionLog(first));

        var log = Assert.Single(repo.GetSupervisionLogList(1));
        Assert.Equal((second, "DOC-LOG-001", 1), (log.LogId, log.DocumentNumber, log.DocumentSeq));
        Assert.Equal(1, repo.GetMaxLogDocumentSeq(1));
        // 0 means no visible log exists for that date.
        Assert.Equal(0, repo.GetExistingLogId(1, "2024-05-01"));
        Assert.Empty(repo.GetUserTrades(first));
        var freed = Assert.Single(repo.GetUnmappedTradeGroups(1));
        // The unlinked checks return as one unmapped group holding both of them.
        Assert.Equal(("2024-05-01", 2), (freed.IssuedDate, freed.ItemCount));

        // 풀린 점검은 같은 날짜의 새 일지에 다시 연결된다
        Assert.True(repo.CreateLogWithMapping(1, "2024-05-01", new() { freed }, "DOC-LOG-002", 2));
        Assert.Equal(2, repo.GetLinkedTrades(repo.GetExistingLogId(1, "2024-05-01")).Count);
    }
}
