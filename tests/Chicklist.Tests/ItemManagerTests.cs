/*
 * Drives ItemManagerViewModel through its add, delete and SaveAll paths against a fresh database,
 * then reads the results back through DatabaseHelper and TradeRepository. The trade and step tests
 * check that names are stored as lookup ids and read back as names; all three check that deleted
 * rows disappear. Each test then breaks the schema with TestDb.Exec and expects SaveAll to throw,
 * leaving nothing of that save written.
 */
using Chicklist.Data;
using Chicklist.ViewModels;

namespace Chicklist.Tests;

/// <summary>항목 관리: ItemManagerViewModel.SaveAll (저장 명령이 호출하는 저장 경로)로 DatabaseHelper 를 거쳐 저장</summary>
public class ItemManagerTests
{
    [Fact]
    public void Trade_item_saved_by_names_gets_ids_and_shows_in_trade_tree()
    {
        TestDb.Fresh();
        var db = DatabaseHelper.Instance;
        var vm = new ItemManagerViewModel();
        vm.AddTradeItemCommand.Execute(null);
        var item = vm.SelectedTradeItem!;
        item.SupervisionTypeName = "상주감리";
        item.MainDisciplineName = "구조";
        item.DisciplineName = "방수공사";
        item.SubDisciplineName = "거푸집";
        item.WorkTypeName = "기본외업무";
        item.ContentCategoryName = "시공";
        item.ReviewDetail = "Check membrane";
        item.StandardReference = "KCS 41";

        vm.SaveAll(); // 트랜잭션 중 이름→ID 조회는 다른 연결에서 읽기

        var saved = Assert.Single(db.LoadTradeItems());
        // Each of the six names must come back as id 2 of its lookup table in the fresh database.
        Assert.Equal((2, 2, 2, 2, 2, 2), (saved.SupervisionTypeId, saved.MainDisciplineId, saved.DisciplineId,
            saved.SubDisciplineId, saved.WorkTypeId, saved.ContentCategoryId));
        Assert.Equal(("Check membrane", "KCS 41"), (saved.ReviewDetail, saved.StandardReference));
        Assert.Single(vm.TradeItems); // 저장 뒤 다시 불러옴

        // Only one top-level discipline may carry children, and the saved item's discipline path
        // must appear below it as a single chain.
        var tree = new TradeRepository("checklist.db").GetTradeTreeMastersWithCount(0);
        var main = Assert.Single(tree, t => t.SubItems.Count > 0);
        Assert.Equal("구조", main.Name);
        Assert.Equal("방수공사", Assert.Single(main.SubItems).Name);
        Assert.Equal("거푸집", Assert.Single(main.SubItems[0].SubItems).Name);

        vm.SelectedTradeItem = vm.TradeItems[0]; // 삭제한 항목의 공종은 트리에서 빠짐
        vm.DeleteTradeItemCommand.Execute(null);
        vm.SaveAll();
        Assert.All(new TradeRepository("checklist.db").GetTradeTreeMastersWithCount(0), t => Assert.Empty(t.SubItems));

        // 이름→ID 조회나 목록 읽기가 실패하면 0 이나 빈 목록으로 넘어가지 않고 오류로 멈춤
        TestDb.Exec("ALTER TABLE WorkType RENAME TO WorkTypeOld");
        // The new item's work type name has to be looked up in the table that was just renamed
        // away, so SaveAll must throw.
        vm.AddTradeItemCommand.Execute(null);
        vm.SelectedTradeItem!.WorkTypeName = "기본업무";
        Assert.ThrowsAny<Exception>(() => vm.SaveAll());
        Assert.ThrowsAny<Exception>(() => db.LoadStepItems());
        TestDb.Exec("ALTER TABLE WorkTypeOld RENAME TO WorkType");
        // With the table restored the trade list is still empty: the earlier item was deleted and
        // the failed save wrote nothing.
        Assert.Empty(db.LoadTradeItems());
    }

    [Fact]
    public void Step_item_saved_with_resolved_ids_loads_names_and_deleted_one_is_gone()
    {
        TestDb.Fresh();
        var db = DatabaseHelper.Instance;
        var vm = new ItemManagerViewModel();
        foreach (var (stage, detail) in new[] { ("골조", "Rebar spacing"), ("마감", "Paint") })
        {
            vm.AddStepItemCommand.Execute(null);
            vm.SelectedStepItem!.StageName = stage;
            vm.SelectedStepItem.SupervisionTypeName = "책임상주감리";
            vm.SelectedStepItem.WorkTypeName = "기본업무";
            vm.SelectedStepItem.ReviewCategory = "Frame";
            vm.SelectedStepItem.ReviewDetail = detail;
        }
        vm.SaveAll();

        var items = db.LoadStepItems();
        Assert.Equal(2, items.Count);
        // The test expects items back in the order they were added, so items[0] is the 골조 one.
        var frame = items[0];
        // Stage, supervision type and work type names must resolve to ids 3, 3 and 1 in the fresh
        // database.
        Assert.Equal((3, 3, 1), (frame.StageNameId, frame.SupervisionTypeId, frame.WorkTypeId));
        Assert.Equal(("골조", "책임상주감리", "기본업무", "Frame", "Rebar spacing"),
            (frame.StageName, frame.SupervisionTypeName, frame.WorkTypeName, frame.ReviewCategory, frame.ReviewDetail));

        // 삭제: 목록에서 빠지고, 따로 보관된 행이 저장에 반영(IsDeleted = 1)
        vm.SelectedStepItem = vm.StepItems.Single(i => i.ReviewDetail == "Paint");
        vm.DeleteStepItemCommand.Execute(null);
        Assert.Single(vm.StepItems);
        vm.SaveAll();
        Assert.Equal("Rebar spacing", Assert.Single(db.LoadStepItems()).ReviewDetail);

        // 세 목록은 한 트랜잭션: 날씨 저장이 실패하면 앞의 단계 항목도 기록되지 않음
        vm.AddStepItemCommand.Execute(null);
        vm.SelectedStepItem!.ReviewDetail = "Lost";
        vm.AddWeatherCommand.Execute(null);
        // The new step and weather rows are only staged in the view model, so dropping the table
        // now makes the weather part of the next SaveAll fail.
        TestDb.Exec("DROP TABLE WeatherInfo");
        Assert.ThrowsAny<Exception>(() => vm.SaveAll());
        Assert.DoesNotContain(db.LoadStepItems(), i => i.ReviewDetail == "Lost");
    }

    [Fact]
    public void Weather_added_is_listed_and_deleted_is_removed()
    {
        TestDb.Fresh();
        var db = DatabaseHelper.Instance;
        var vm = new ItemManagerViewModel();
        vm.AddWeatherCommand.Execute(null);
        vm.SelectedWeather!.SkyCondition = "Fog";
        vm.SaveAll();

        var repo = new TradeRepository("checklist.db");
        Assert.Contains(db.LoadWeatherInfo(), w => w.SkyCondition == "Fog");
        // The four seeded entries come first and the added one last; GetWeatherList is expected to
        // keep that order.
        Assert.Equal(new[] { "맑음", "흐림", "비", "눈", "Fog" }, repo.GetWeatherList());

        vm.SelectedWeather = vm.WeatherItems.Single(w => w.SkyCondition == "비");
        vm.DeleteWeatherCommand.Execute(null);
        vm.SaveAll();
        Assert.Equal(new[] { "맑음", "흐림", "눈", "Fog" }, repo.GetWeatherList());
        // LoadWeatherInfo must agree with GetWeatherList after the delete: four entries.
        Assert.Equal(4, db.LoadWeatherInfo().Count);

        // 삭제가 실패하면 저장 전체가 되돌려짐 (함께 추가한 날씨도 기록되지 않음)
        TestDb.Exec("CREATE TRIGGER KeepWeather BEFORE DELETE ON WeatherInfo BEGIN SELECT RAISE(ABORT, 'locked'); END");
        vm.SelectedWeather = vm.WeatherItems.Single(w => w.SkyCondition == "눈");
        vm.DeleteWeatherCommand.Execute(null);
        vm.AddWeatherCommand.Execute(null);
        vm.SelectedWeather!.SkyCondition = "Mist";
        Assert.ThrowsAny<Exception>(() => vm.SaveAll());
        Assert.Equal(new[] { "맑음", "흐림", "눈", "Fog" }, repo.GetWeatherList());
    }
}
