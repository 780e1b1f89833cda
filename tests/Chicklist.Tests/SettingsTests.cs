using Chicklist.Data;
using Chicklist.Models;

namespace Chicklist.Tests;

public class SettingsTests
{
    [Fact]
    public void Setup_saves_every_field_and_second_save_updates_same_row()
    {
        TestDb.Fresh();
        var repo = new SetupRepository("checklist.db");
        Assert.Null(repo.LoadSetup());

        // SetupWindowViewModel.Save 와 같은 방식: 불러온 객체(없으면 새 객체)에 값을 넣어 저장
        var setup = new SetupModel
        {
            SupervisorName = "Kim", LicenseNumber = "L-1",
            FontName_SummaryReport = "F1", StepSupervisionLogFont = "F2", StepChecklistFont = "F3",
            TradeSupervisionLogFont = "F4", TradeChecklistFont = "F5", FontName_DailySupervisionLog = "F6",
            UseDocumentNumber = 0, DocumentNumberPrefix = "ABC-",
            SignatureImage = new byte[] { 1, 2, 3, 255 }, SignatureFileName = "sign.png", SignatureImageUpdatedAt = DateTime.Now
        };
        repo.SaveSetup(setup);
        int id = setup.SetupId;
        Assert.True(id > 0);

        var loaded = repo.LoadSetup()!;
        Assert.Equal(id, loaded.SetupId);
        Assert.Equal(("Kim", "L-1"), (loaded.SupervisorName, loaded.LicenseNumber));
        Assert.Equal(new[] { "F1", "F2", "F3", "F4", "F5", "F6" }, new[] { loaded.FontName_SummaryReport, loaded.StepSupervisionLogFont,
            loaded.StepChecklistFont, loaded.TradeSupervisionLogFont, loaded.TradeChecklistFont, loaded.FontName_DailySupervisionLog });
        Assert.Equal(0, loaded.UseDocumentNumber);
        Assert.Equal("ABC-", loaded.DocumentNumberPrefix);
        Assert.Equal(new byte[] { 1, 2, 3, 255 }, loaded.SignatureImage);
        Assert.Equal("sign.png", loaded.SignatureFileName);

        // 두 번째 저장: 같은 행 갱신
        loaded.UseDocumentNumber = 1;
        loaded.DocumentNumberPrefix = "XYZ-";
        loaded.TradeChecklistFont = "G5";
        loaded.SupervisorName = "Lee";
        repo.SaveSetup(loaded);

        var again = repo.LoadSetup()!;
        Assert.Equal(id, again.SetupId);
        Assert.Equal((1, "XYZ-", "G5", "Lee"), (again.UseDocumentNumber, again.DocumentNumberPrefix, again.TradeChecklistFont, again.SupervisorName));
        Assert.Equal(new byte[] { 1, 2, 3, 255 }, again.SignatureImage);
        Assert.Equal("F1", again.FontName_SummaryReport);

        using var conn = new Microsoft.Data.Sqlite.SqliteConnection("Data Source=checklist.db");
        conn.Open();
        using var cmd = conn.CreateCommand();
        cmd.CommandText = "SELECT COUNT(*) FROM Setup";
        Assert.Equal(1L, (long)cmd.ExecuteScalar()!);
    }
}
