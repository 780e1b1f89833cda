using Microsoft.Data.Sqlite;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Chicklist.Tests;

/// <summary>
/// 프로그램과 같은 방식으로 실행 폴더의 checklist.db 를 checklist.sql 로 새로 만든다.
/// (저장소 클래스들이 실행 폴더/작업 폴더의 checklist.db 를 열기 때문에 테스트는 순서대로 실행)
/// </summary>
public static class TestDb
{
    public static string Fresh()
    {
        // Pooled connections are closed so the old file is not held open while it is deleted.
        SqliteConnection.ClearAllPools();
        string dir = AppDomain.CurrentDomain.BaseDirectory;
        // Repositories open the relative path "checklist.db", so the working directory must be the
        // run folder.
        Directory.SetCurrentDirectory(dir);
        string path = Path.Combine(dir, "checklist.db");
        File.Delete(path);
        using var conn = new SqliteConnection($"Data Source={path}");
        conn.Open();
        using var cmd = conn.CreateCommand();
        cmd.CommandText = File.ReadAllText(Path.Combine(dir, "checklist.sql"));
        cmd.ExecuteNonQuery();
        return path;
    }

    /// <summary>
    /// Uses the same absolute file as Fresh, whatever the working directory is.
    /// </summary>
    public static void Exec(string sql)
    {
        using var conn = new SqliteConnection($"Data Source={Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "checklist.db")}");
        conn.Open();
        using var cmd = conn.CreateCommand();
        cmd.CommandText = sql;
        cmd.ExecuteNonQuery();
    }
}
