using System;
using System.IO;
using System.Windows;
using Microsoft.Data.Sqlite;

namespace Chicklist
{
    public partial class App : Application
    {
        protected override void OnStartup(StartupEventArgs e)
        {
            // 상대경로(checklist.db)와 실행 폴더 기준 경로가 같은 파일을 가리키도록 작업 폴더를 실행 폴더로 맞춤
            Directory.SetCurrentDirectory(AppDomain.CurrentDomain.BaseDirectory);

            // DB 파일이 없으면 checklist.sql 로 새로 생성
            string dbPath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "checklist.db");
            if (!File.Exists(dbPath))
            {
                using var conn = new SqliteConnection($"Data Source={dbPath}");
                conn.Open();
                using var cmd = conn.CreateCommand();
                cmd.CommandText = File.ReadAllText(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "checklist.sql"));
                cmd.ExecuteNonQuery();
            }

            base.OnStartup(e);
        }
    }
}
