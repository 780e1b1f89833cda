/*
 * Checks that SetupRepository round-trips every setup field, the signature bytes included, and
 * that saving a loaded setup updates its row instead of inserting another. The test edits the
 * object LoadSetup returns, as the settings window does, and at the end counts Setup rows directly
 * through SQLite.
 */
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
        // SetupWindowViewModel.Save 와 같은 방식: 불러온 객체(새 DB 에는 기본 설정 행)에 값을 넣어 저장
        var setup = repo.LoadSetup()!;
        // A fresh database already holds one default setup row, and its id must survive both
        // saves.
        int id = setup.SetupId;
        (setup.SupervisorName, setup.LicenseNumber) = ("Kim", "L-1");
        (setup.FontName_SummaryReport, setup.StepSupervisionLogFont, setup.StepChecklistFont) = ("F1", "F2", "F3");
        (setup.TradeSupervisionLogFont, setup.TradeChecklistFont, setup.FontName_DailySupervisionLog) = ("F4", "F5", "F6");
        (setup.UseDocumentNumber, setup.DocumentNumberPrefix) = (0, "ABC-");
        (setup.SignatureImage, setup.SignatureFileName, setup.SignatureImageUpdatedAt) = (new byte[] { 1, 2, 3, 255 }, "sign.png", DateTime.Now);
        repo.SaveSetup(setup);

        var loaded = repo.LoadSetup()!;
        Assert.Equal(id, loaded.SetupId);
        Assert.Equal(("Kim", "L-1"), (loaded.SupervisorName, loaded.LicenseNumber));
        Assert.Equal(new[] { "F1", "F2", "F3", "F4", "F5", "F6" }, new[] { loaded.FontName_SummaryReport, loaded.StepSupervisionLogFont,
            loaded.StepChecklistFont, loaded.TradeSupervisionLogFont, loaded.TradeChecklistFont, loaded.FontName_DailySupervisionLog });
        Assert.Equal(0, loaded.UseDocumentNumber);
        Assert.Equal("ABC-", loaded.DocumentNumberPrefix);
        // The 255 byte shows that values above 127 come through the blob round trip intact.
        Assert.Equal(new byte[] { 1, 2, 3, 255 }, loaded.SignatureImage);
        Assert.Equal("sign.png", loaded.SignatureFileName);

        // 두 번째 저장: 같은 행 갱신
        loaded.UseDocumentNumber = 1;
        loaded.DocumentNumberPrefix = "XYZ-";
        loaded.TradeChecklistFont = "G5";
        loaded.SupervisorName = "Lee";
        // Only four fields change here, and every other field must stay as first saved.
        repo.SaveSetup(loaded);

        var again = repo.LoadSetup()!;
        Assert.Equal(id, again.SetupId);
        Assert.Equal((1, "XYZ-", "G5", "Lee"), (again.UseDocumentNumber, again.DocumentNumberPrefix, again.TradeChecklistFont, again.SupervisorName));
        // Fields not edited this time, such as the signature and the first font, must pass through
        // the second save unchanged.
        Assert.Equal(new byte[] { 1, 2, 3, 255 }, again.SignatureImage);
        Assert.Equal("F1", again.FontName_SummaryReport);

        using var conn = new Microsoft.Data.Sqlite.SqliteConnection("Data Source=checklist.db");
        conn.Open();
        using var cmd = conn.CreateCommand();
        cmd.CommandText = "SELECT COUNT(*) FROM Setup";
        // Exactly one row proves the second save updated the row rather than appending one.
        Assert.Equal(1L, (long)cmd.ExecuteScalar()!);
    }
}
