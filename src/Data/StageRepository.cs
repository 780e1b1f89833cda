/*
 * Reads rows of the StageName table whose IsDeleted is 0 into StageModel objects, either all of
 * them ordered by Id or a single one by Id. Each call opens and disposes its own connection from
 * the stored connection string.
 */
using Chicklist.Models;
using Microsoft.Data.Sqlite;
using System;
using System.Collections.Generic;

namespace Chicklist.Data
{
    public class StageRepository
    {
        private readonly string _connectionString;

        public StageRepository(string connectionString)
        {
            // A null connection string fails here, at construction, rather than at the first
            // query.
            _connectionString = connectionString ?? throw new ArgumentNullException(nameof(connectionString));
        }

        // 전체 조회
        public List<StageModel> GetStages()
        {
            var list = new List<StageModel>();

            using var conn = new SqliteConnection(_connectionString);
            conn.Open();

            string sql = @"
SELECT Id, StageName
FROM StageName
WHERE IsDeleted = 0
ORDER BY Id;";

            using var cmd = new SqliteCommand(sql, conn);

            using var reader = cmd.ExecuteReader();
            // Columns are read by position, so this depends on the SELECT listing Id first and
            // StageName second.
            while (reader.Read())
            {
                list.Add(new StageModel
                {
                    Id = reader.GetInt32(0),
                    StageName = reader.GetString(1)
                });
            }

            return list;
        }

        // Id로 조회
        public StageModel GetStageById(int stageId)
        {
            using var conn = new SqliteConnection(_connectionString);
            conn.Open();

            string sql = @"
SELECT Id, StageName
FROM StageName
WHERE Id = @Id AND IsDeleted = 0;";

            using var cmd = new SqliteCommand(sql, conn);
            cmd.Parameters.AddWithValue("@Id", stageId);

            using var reader = cmd.ExecuteReader();
            // An unknown id and a row marked deleted both end in the null return below.
            if (reader.Read())
            {
                return new StageModel
                {
                    Id = reader.GetInt32(0),
                    StageName = reader.GetString(1)
                };
            }

            return null;
        }
    }
}
