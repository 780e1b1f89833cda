/*
 * Covers trade checklists end to end: the entry view model's discipline tree and floor list,
 * saving a sheet together with its supervision log link, and reloading and updating in place. It
 * also covers numbering sheets by date, rollback, and read errors. Seed rebuilds the database with
 * a project, one building, signer rows, a document prefix and four master items. SaveSheet turns
 * the master items for one discipline and optional subdiscipline into rows, marks only the first
 * compliant, and saves them through SaveTradeWithLogTransaction. Other test classes reuse both
 * helpers.
 */
using System.Collections.ObjectModel;
using Chicklist.Data;
using Chicklist.Models;
using Chicklist.ViewModels;

namespace Chicklist.Tests;

public class TradeTests
{
    // 프로젝트(비상주감리), 동 A-dong(지하 2, 지상 3), 총괄 책임자들, 문서번호 접두어 ABC,
    // 마스터 항목: 구조 > 철근콘크리트공사(1) > 철근(1) 2개, 거푸집(2) 1개 / 건축 > 방수공사(2, 세부 없음) 1개
    internal static (ProjectModel project, int dongId) Seed()
    {
        TestDb.Fresh();
        var projects = new ProjectRepository("checklist.db");
        var project = new ProjectModel { ProjectName = "Tower One", SupervisionTypeId = 1 };
        // SaveProject returns the new id, which the later rows and queries need.
        project.ProjectId = projects.SaveProject(project);
        var dongs = new ObservableCollection<DongInfoModel> { new() { DongName = "A-dong", BasementFloors = 2, GroundFloors = 3 } };
        // The return value reads DongId from this collection after the save.
        projects.SaveDongList(project.ProjectId, dongs);
        // Master columns hold supervision type 1, main discipline, discipline, subdiscipline, work
        // type and content category; Membrane lap has subdiscipline 0 and belongs to the other
        // main discipline.
        TestDb.Exec($@"UPDATE Setup SET DocumentNumberPrefix = 'ABC';
            INSERT INTO Contractors (ProjectId, ResponsiblePerson) VALUES ({project.ProjectId}, 'Ctr Park');
            INSERT INTO Supervisors (ProjectId, ResponsiblePerson) VALUES ({project.ProjectId}, 'Sup Choi');
            INSERT INTO ChecklistItemTrade (ReviewDetail, SupervisionTypeId, MainDisciplineId, DisciplineId, SubDisciplineId, WorkTypeId, ContentCategoryId)
            VALUES ('Rebar spacing', 1, 2, 1, 1, 1, 2), ('Rebar cover', 1, 2, 1, 1, 2, 1), ('Form ties', 1, 2, 1, 2, 1, 2), ('Membrane lap', 1, 1, 2, 0, 1, 2);");
        return (project, dongs[0].DongId);
    }

    // CLTradeInputViewModel 처럼: 마스터 항목으로 행을 만들고 판정/서명 정보를 채워 저장
    internal static List<TradeItemModel> SaveSheet(ProjectModel project, int dongId, string date, int disciplineId, int? subId, int seq, bool addToLog = true)
    {
        var repo = new TradeRepository("checklist.db");
        // Master items are picked for supervision type 1; for discipline 1 with sub 1 that gives
        // the two rebar items, and a null sub is stored as 0 on the rows.
        var rows = repo.GetChecklistItems(1, disciplineId, subId).Select((m, i) => new TradeItemModel
        {
            ProjectId = project.ProjectId, DongId = dongId, SupervisionTypeId = 1, DisciplineId = disciplineId, SubDisciplineId = subId ?? 0,
            ItemId = m.ItemId, WorkTypeId = m.WorkTypeId, IssuedDate = date, FloorInfo = "B1", Location = "Core A",
            ResultStatus = i == 0 ? 1 : 0, Remark = i == 0 ? "" : "Fix lap", DocumentSeq = seq,
            ContractorCheckDate = date, SupervisorCheckDate = date, ManagerName = "Mgr Kim", AssistantName = "Asst Lee"
        }).ToList();
        // addToLog decides whether the saved rows are linked to a supervision log for their date.
        Assert.True(repo.SaveTradeWithLogTransaction(rows, addToLog));
        return rows;
    }

    [Fact]
    public void Entry_tree_counts_checked_disciplines_and_floors_follow_the_building()
    {
        var (project, dongId) = Seed();
        // One rebar sheet and one waterproof sheet, so each checked node shows a count of 1.
        SaveSheet(project, dongId, "2025-03-04", 1, 1, 1);
        SaveSheet(project, dongId, "2025-03-05", 2, null, 2);

        var vm = new TradeEntryViewModel(project);

        var rc = vm.TradeTreeItems.Single(t => t.Name == "구조").SubItems.Single();
        // Only checked nodes get a count in parentheses; formwork has no saved checks and shows
        // its bare name.
        Assert.Equal(new[] { "철근콘크리트공사 (1)", "철근 (1)", "거푸집" }, new[] { rc.DisplayName, rc.SubItems[0].DisplayName, rc.SubItems[1].DisplayName });
        Assert.Equal("방수공사 (1)", vm.TradeTreeItems.Single(t => t.Name == "건축").SubItems.Single().DisplayName);

        vm.SelectedBuilding = vm.BuildingList.Single();
        // Floor list for 2 basement and 3 ground floors: the common entry, basements deepest
        // first, foundation, numbered floors, roof and penthouse.
        Assert.Equal(new[] { "공통", "B2", "B1", "기초", "1", "2", "3", "R", "PH" }, vm.FloorList);
        Assert.Equal("공통", vm.SelectedFloor);
    }

    [Fact]
    public void Saved_sheet_is_listed_logged_reloaded_updated_in_place_and_deleted()
    {
        var (project, dongId) = Seed();
        var rows = SaveSheet(project, dongId, "2025-03-04", 1, 1, 1);
        var repo = new TradeRepository("checklist.db");

        var listed = repo.GetTradeItemsByProjectId(project.ProjectId);
        Assert.Equal(2, listed.Count);
        // Each listed row joins the building, discipline and subdiscipline names, the document
        // number built from prefix ABC, the sheet label and seq 1 as 001, and the signer names
        // from Contractors and Supervisors.
        Assert.All(listed, t => Assert.Equal(("A-dong", "철근콘크리트공사", "철근", "ABC-공종-001", "Mgr Kim", "Asst Lee", "Ctr Park", "Sup Choi"),
            (t.DongName, t.DisciplineName, t.SubDisciplineName, t.DocumentNumber, t.ManagerName, t.AssistantName, t.ContractorResponsiblePerson, t.TotalSupervisorName)));

        var log = Assert.Single(repo.GetSupervisionLogList(project.ProjectId));
        // Saving with addToLog creates one log for the date, numbered with the same prefix.
        Assert.Equal(("2025-03-04", "ABC-일지-001"), (log.IssuedDate, log.DocumentNumber));
        // Saving fills CLTradeId on the rows passed in, and the log's links must match those ids.
        Assert.Equal(rows.Select(r => r.CLTradeId!.Value), repo.GetLinkedTrades(log.LogId).Select(l => l.CLTradeId).Order());

        var sheet = Assert.Single(new TradeChecklistViewModel(project).Sheets);
        Assert.Equal(rows.Select(r => r.CLTradeId), sheet.Select(r => r.CLTradeId));

        // 수정: 불러온 점검표를 다시 저장하면 같은 행이 바뀌고 문서번호는 그대로
        var data = repo.GetExistingTradeData(project.ProjectId, "2025-03-04", dongId, "철근콘크리트공사");
        Assert.Equal(sheet.Select(r => r.CLTradeId), data.Select(r => r.CLTradeId).Order());
        Assert.All(data, d => Assert.Equal(("Mgr Kim", "Asst Lee", 1), (d.ManagerName, d.AssistantName, d.DocumentSeq)));
        data.ForEach(d => d.ResultStatus = 1);
        // Rows that carry a CLTradeId are updated rather than inserted, and the date's existing
        // log is reused, as the counts below show.
        Assert.True(repo.SaveTradeWithLogTransaction(data, true));

        listed = repo.GetTradeItemsByProjectId(project.ProjectId);
        Assert.Equal(2, listed.Count);
        Assert.All(listed, t => Assert.Equal((1, "ABC-공종-001"), (t.ResultStatus, t.DocumentNumber)));
        Assert.Single(repo.GetSupervisionLogList(project.ProjectId));

        // Deleting every row of a sheet also removes the sheet from the view model.
        foreach (var t in sheet) repo.DeleteTradeItem(t.CLTradeId!.Value);
        Assert.Empty(repo.GetTradeItemsByProjectId(project.ProjectId));
        Assert.Empty(new TradeChecklistViewModel(project).Sheets);
    }

    [Fact]
    public void Organizing_numbers_the_sheets_by_date_one_number_per_sheet()
    {
        var (project, dongId) = Seed();
        // addToLog false keeps logs out of this test.
        SaveSheet(project, dongId, "2025-03-09", 1, 1, 1, false);
        // The stored seqs 1, 0 and 5 do not follow the dates, so the new numbers must come from
        // date order.
        SaveSheet(project, dongId, "2025-03-02", 2, null, 0, false);
        SaveSheet(project, dongId, "2025-03-09", 1, 2, 5, false); // 같은 날짜·동·공종: 같은 점검표

        var vm = new TradeChecklistViewModel(project);
        // The two same-date saves merge into one sheet of three rows, and sheets are listed newest
        // date first.
        Assert.Equal(new[] { 3, 1 }, vm.Sheets.Select(s => s.Count));
        // Renumbering gives the earliest date 001 and the next 002, one number per sheet, and
        // writes them to both the database and the loaded rows.
        vm.RenumberDocuments();

        var repo = new TradeRepository("checklist.db");
        var numbers = repo.GetTradeItemsByProjectId(project.ProjectId).GroupBy(t => t.IssuedDate).ToDictionary(g => g.Key!, g => g.Select(t => t.DocumentNumber).Distinct().Single());
        Assert.Equal("ABC-공종-001", numbers["2025-03-02"]);
        Assert.Equal("ABC-공종-002", numbers["2025-03-09"]);
        Assert.Equal("ABC-공종-002", vm.Sheets[0][0].DocumentNumber);
        // The max seq is now 2, no longer the stored 5.
        Assert.Equal(2, repo.GetMaxDocumentSeq(project.ProjectId));
    }

    [Fact]
    public void Failed_save_forgets_rolled_back_ids_and_read_errors_are_not_hidden()
    {
        var (project, dongId) = Seed();
        var repo = new TradeRepository("checklist.db");
        var rows = new[] { 1, 2 }.Select(id => new TradeItemModel { ProjectId = project.ProjectId, DongId = dongId, ItemId = id, DisciplineId = 1,
            SubDisciplineId = 1, IssuedDate = "2025-03-04", ResultStatus = 1, DocumentSeq = 1 }).ToList();

        // 감리일지 연결이 실패하면 전체가 되돌려지고, 다시 저장하면 행이 새로 추가됨
        TestDb.Exec("CREATE TRIGGER FailLink BEFORE INSERT ON SupervisionLogCLTrade BEGIN SELECT RAISE(ABORT, 'locked'); END");
        // The trigger makes the log link insert fail, so the whole save rolls back and returns
        // false.
        Assert.False(repo.SaveTradeWithLogTransaction(rows, true));
        // Ids assigned during the rolled-back save are cleared, so the retry inserts new rows
        // instead of updating rows that no longer exist.
        Assert.All(rows, r => Assert.Null(r.CLTradeId));
        TestDb.Exec("DROP TRIGGER FailLink");
        Assert.True(repo.SaveTradeWithLogTransaction(rows, true));
        Assert.Equal(2, repo.GetTradeItemsByProjectId(project.ProjectId).Count);

        // 읽기 오류는 0 이나 빈 목록이 아니라 오류로 전달 (문서번호 중복, 빠진 일지 대상 방지)
        TestDb.Exec("ALTER TABLE CLTrade RENAME TO CLTradeOld");
        Assert.ThrowsAny<Exception>(() => repo.GetMaxDocumentSeq(project.ProjectId));
        Assert.ThrowsAny<Exception>(() => repo.GetUnmappedTradeGroups(project.ProjectId));
    }
}
