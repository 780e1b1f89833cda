/*
 * Wraps one SQLite database file that sits beside the application binaries and hands out a single
 * lazily created instance. The constructor builds the connection string and checks that the file
 * exists and opens, so the first read of Instance throws if it does not. Each load method opens
 * its own short-lived connection, reads rows and turns NULL columns into "" or 0. Lookup tables go
 * through shared helpers that list names, map an id to a name and map a name to an id. Save
 * methods come in pairs: one opens a connection and a transaction and commits, the other writes
 * items inside a transaction the caller supplies, so several saves can share one commit.
 */
using System;
using System.Collections.Generic;
using Microsoft.Data.Sqlite;
using System.Diagnostics;
using System.IO;
using Chicklist.Models;

namespace Chicklist.Data
{
    public class DatabaseHelper
    {
        private const string DbFileName = "checklist.db";
        /// <summary>
        /// Stays null until Instance is first read, and stays null again if construction throws.
        /// </summary>
        private static DatabaseHelper _instance;

        /// <summary>
        /// Set once in the constructor and reused by every method that opens a connection.
        /// </summary>
        public string ConnectionString { get; private set; }

        public static DatabaseHelper Instance
        {
            get
            {
                // Construction happens here, so a missing or unopenable file surfaces as an
                // exception on the first Instance access. Because the assignment never completes,
                // a later access tries again.
                if (_instance == null)
                    _instance = new DatabaseHelper();
                return _instance;
            }
        }

        private DatabaseHelper()
        {
            // For example, a base directory of C:\App\ gives C:\App\checklist.db and the
            // connection string Data Source=C:\App\checklist.db.
            string dbPath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, DbFileName);
            ConnectionString = $"Data Source={dbPath}";
            // Must run after ConnectionString is assigned, because InitializeDatabase opens a
            // connection with it.
            InitializeDatabase(dbPath);
        }
        private void InitializeDatabase(string dbPath)
        {
            // Checked before opening because Microsoft.Data.Sqlite's default open mode creates an
            // empty file instead of failing, which would only make every later table query fail.
            if (!File.Exists(dbPath))
            {
                Debug.WriteLine("[DB 오류] SQLite DB 파일을 찾을 수 없습니다.");
                throw new FileNotFoundException($"SQLite DB 파일이 존재하지 않습니다: {dbPath}");
            }

            Debug.WriteLine($"[DB] Using DB File: {dbPath}");

            try
            {
                // Opened only as a probe and disposed at the end of the try block; every other
                // method opens its own connection.
                using var conn = new SqliteConnection(ConnectionString);
                conn.Open();
                Debug.WriteLine("[DB OK] SQLite 연결 성공");
            }
            catch (Exception ex)
            {
                Debug.WriteLine($"[DB 오류] SQLite 연결 실패: {ex.Message}");
                // Rethrown so the constructor fails and no instance is kept.
                throw;
            }
        }
        //(1) 리스트 불러오기 메서드 
        // 1. StepItemModel 불러오기
        public List<StepItemModel> LoadStepItems()
        {
            // If no rows match, the result is an empty list rather than null.
            var items = new List<StepItemModel>();

            try
            {
                using var conn = new SqliteConnection(ConnectionString);
                conn.Open();

                using var cmd = conn.CreateCommand();
                // The step table keeps its foreign keys in columns named SupervisionType,
                // StageName and WorkType, so aliases separate each key (…Id) from its joined text
                // (…Name). LEFT JOINs keep rows whose key has no match, and the name then comes
                // back NULL. Rows with any nonzero IsDeleted are filtered out here.
                cmd.CommandText = @"
SELECT 
    CIS.ItemId,
    CIS.ReviewDetail,
    SN.StageName AS StageName,    -- StageName 이름
    CIS.ReviewCategory,
    ST.SupervisionType AS SupervisionTypeName,
    WT.WorkType AS WorkTypeName,
    CIS.SupervisionType AS SupervisionTypeId,
    SN.Id AS StageNameId,         -- StageName PK
    CIS.WorkType AS WorkTypeId,
    CIS.IsDeleted
FROM ChecklistItemStep CIS
LEFT JOIN SupervisionType ST ON CIS.SupervisionType = ST.Id
LEFT JOIN StageName SN ON CIS.StageName = SN.Id
LEFT JOIN WorkType WT ON CIS.WorkType = WT.Id
WHERE CIS.IsDeleted = 0
ORDER BY CIS.ItemId;";


                using var reader = cmd.ExecuteReader();
                while (reader.Read())
                {
                    // Columns are read by name through GetOrdinal, so reordering the SELECT list
                    // is harmless but renaming an alias breaks the mapping. Names default to ""
                    // and ids to 0, so an id of 0 means no key was stored. ItemId and IsDeleted
                    // have no NULL check, so a NULL there makes GetInt32 throw and aborts the
                    // load.
                    items.Add(new StepItemModel
                    {
                        ItemId = reader.GetInt32(reader.GetOrdinal("ItemId")),
                        ReviewDetail = reader.IsDBNull(reader.GetOrdinal("ReviewDetail")) ? "" : reader.GetString(reader.GetOrdinal("ReviewDetail")),
                        StageName = reader.IsDBNull(reader.GetOrdinal("StageName")) ? "" : reader.GetString(reader.GetOrdinal("StageName")),
                        ReviewCategory = reader.IsDBNull(reader.GetOrdinal("ReviewCategory")) ? "" : reader.GetString(reader.GetOrdinal("ReviewCategory")),
                        SupervisionTypeName = reader.IsDBNull(reader.GetOrdinal("SupervisionTypeName")) ? "" : reader.GetString(reader.GetOrdinal("SupervisionTypeName")),
                        WorkTypeName = reader.IsDBNull(reader.GetOrdinal("WorkTypeName")) ? "" : reader.GetString(reader.GetOrdinal("WorkTypeName")),
                        SupervisionTypeId = reader.IsDBNull(reader.GetOrdinal("SupervisionTypeId")) ? 0 : reader.GetInt32(reader.GetOrdinal("SupervisionTypeId")),
                        StageNameId = reader.IsDBNull(reader.GetOrdinal("StageNameId")) ? 0 : reader.GetInt32(reader.GetOrdinal("StageNameId")),
                        WorkTypeId = reader.IsDBNull(reader.GetOrdinal("WorkTypeId")) ? 0 : reader.GetInt32(reader.GetOrdinal("WorkTypeId")),
                        IsDeleted = reader.GetInt32(reader.GetOrdinal("IsDeleted"))
                    });
                }
            }
            catch (Exception ex)
            {
                // Logged and rethrown, so a failure never returns a partial list.
                Debug.WriteLine("[LoadStepItems ERROR] " + ex.Message);
                throw;
            }

            return items;
        }
        // 2. SupervisionType 불러오기
        public List<string> LoadSupervisionTypes()
        {
            // Here the table and its text column share one name. The query has no ORDER BY, so
            // entries come in whatever order SQLite returns them, duplicates included.
            return LoadStringList("SupervisionType", "SupervisionType");
        }

        // 3. StageName 불러오기
        public List<string> LoadStageNames()
        {
            return LoadStringList("StageName", "StageName");
        }

        // 4. WorkType 불러오기
        public List<string> LoadWorkTypes()
        {
            return LoadStringList("WorkType", "WorkType");
        }

        /// <summary>
        /// These four lookup tables name their text column with a Name suffix, unlike the three
        /// above.
        /// </summary>
        public List<string> LoadMainDisciplines()
        {
            return LoadStringList("MainDiscipline", "MainDisciplineName");
        }

        public List<string> LoadDisciplines()
        {
            return LoadStringList("Discipline", "DisciplineName");
        }

        public List<string> LoadSubDisciplines()
        {
            return LoadStringList("SubDiscipline", "SubDisciplineName");
        }

        public List<string> LoadContentCategories()
        {
            return LoadStringList("ContentCategory", "ContentCategoryName");
        }

        // 공통 메서드
        private List<string> LoadStringList(string tableName, string columnName)
        {
            var list = new List<string>();
            try
            {
                using var conn = new SqliteConnection(ConnectionString);
                conn.Open();
                using var cmd = conn.CreateCommand();
                // Table and column names are interpolated because SQL parameters cannot stand for
                // identifiers. Every caller passes fixed literals.
                cmd.CommandText = $"SELECT {columnName} FROM {tableName};";
                using var reader = cmd.ExecuteReader();
                while (reader.Read())
                {
                    // A NULL becomes "" rather than being skipped, so the list has exactly one
                    // entry per row.
                    string value = reader.IsDBNull(0) ? "" : reader.GetString(0);
                    list.Add(value);
                }
            }
            catch (Exception ex)
            {
                Debug.WriteLine($"[LoadStringList ERROR] {tableName}: {ex.Message}");
                throw;
            }
            return list;
        }

        /// <summary>
        /// The key column is passed as well because MainDiscipline, Discipline, SubDiscipline and
        /// ContentCategory use table-prefixed keys, while WorkType, SupervisionType and StageName
        /// use Id.
        /// </summary>
        public string LoadMainDisciplineName(int id)
        {
            return LoadNameById("MainDiscipline", "MainDisciplineName", id, "MainDisciplineId");
        }

        public string LoadDisciplineName(int id)
        {
            return LoadNameById("Discipline", "DisciplineName", id, "DisciplineId");
        }

        public string LoadSubDisciplineName(int id)
        {
            return LoadNameById("SubDiscipline", "SubDisciplineName", id, "SubDisciplineId");
        }

        public string LoadWorkTypeName(int id)
        {
            return LoadNameById("WorkType", "WorkType", id, "Id");
        }

        public string LoadContentCategoryName(int id)
        {
            return LoadNameById("ContentCategory", "ContentCategoryName", id, "ContentCategoryId");
        }

        public string LoadSupervisionTypeName(int id)
        {
            return LoadNameById("SupervisionType", "SupervisionType", id, "Id");
        }

        public int LoadMainDisciplineIdByName(string name)
        {
            return LoadIdByName("MainDiscipline", "MainDisciplineName", name, "MainDisciplineId");
        }

        public int LoadDisciplineIdByName(string name)
        {
            return LoadIdByName("Discipline", "DisciplineName", name, "DisciplineId");
        }
        public int LoadSubDisciplineIdByName(string name)
        {
            return LoadIdByName("SubDiscipline", "SubDisciplineName", name, "SubDisciplineId");
        }
        public int LoadContentCategoryIdByName(string name)
        {
            return LoadIdByName("ContentCategory", "ContentCategoryName", name, "ContentCategoryId");
        }

        /// <summary>
        /// Unlike the other helpers, this one catches every exception and returns "". A caller
        /// therefore cannot tell a failed query from an id with no row.
        /// </summary>
        private string LoadNameById(string table, string column, int id, string pkColumn)
        {
            try
            {
                using var conn = new SqliteConnection(ConnectionString);
                conn.Open();
                using var cmd = conn.CreateCommand();
                cmd.CommandText = $"SELECT {column} FROM {table} WHERE {pkColumn} = @Id";
                cmd.Parameters.AddWithValue("@Id", id);
                // ExecuteScalar gives null when no row matches and DBNull for a NULL column;
                // DBNull.ToString() is "", so both cases end as "".
                return cmd.ExecuteScalar()?.ToString() ?? "";
            }
            catch (Exception ex)
            {
                Debug.WriteLine($"[LoadNameById ERROR] {table}.{column} : {ex.Message}");
                return "";
            }
        }
        public List<TradeItemModel> LoadTradeItems()
        {
            var items = new List<TradeItemModel>();
            try
            {
                using var conn = new SqliteConnection(ConnectionString);
                conn.Open();
                using var cmd = conn.CreateCommand();
                // Each foreign key is joined on its lookup table's own key column, and
                // soft-deleted rows are excluded as in LoadStepItems.
                cmd.CommandText = @"
SELECT 
    CIT.ItemId,
    CIT.ReviewDetail,
    CIT.StandardReference,
    CIT.SupervisionTypeId,
    ST.SupervisionType AS SupervisionTypeName,
    CIT.MainDisciplineId,
    MD.MainDisciplineName,
    CIT.DisciplineId,
    D.DisciplineName,
    CIT.SubDisciplineId,
    SD.SubDisciplineName,
    CIT.WorkTypeId,
    WT.WorkType AS WorkTypeName,
    CIT.ContentCategoryId,
    CC.ContentCategoryName,
    CIT.IsDeleted
FROM ChecklistItemTrade CIT
LEFT JOIN SupervisionType ST ON CIT.SupervisionTypeId = ST.Id
LEFT JOIN MainDiscipline MD ON CIT.MainDisciplineId = MD.MainDisciplineId
LEFT JOIN Discipline D ON CIT.DisciplineId = D.DisciplineId
LEFT JOIN SubDiscipline SD ON CIT.SubDisciplineId = SD.SubDisciplineId
LEFT JOIN WorkType WT ON CIT.WorkTypeId = WT.Id
LEFT JOIN ContentCategory CC ON CIT.ContentCategoryId = CC.ContentCategoryId
WHERE CIT.IsDeleted = 0
ORDER BY CIT.ItemId;";

                using var reader = cmd.ExecuteReader();
                while (reader.Read())
                {
                    // Unlike LoadStepItems, IsDeleted is NULL-checked here and defaults to 0;
                    // ItemId still is not.
                    items.Add(new TradeItemModel
                    {
                        ItemId = reader.GetInt32(reader.GetOrdinal("ItemId")),
                        ReviewDetail = reader.IsDBNull(reader.GetOrdinal("ReviewDetail")) ? "" : reader.GetString(reader.GetOrdinal("ReviewDetail")),
                        StandardReference = reader.IsDBNull(reader.GetOrdinal("StandardReference")) ? "" : reader.GetString(reader.GetOrdinal("StandardReference")),
                        SupervisionTypeName = reader.IsDBNull(reader.GetOrdinal("SupervisionTypeName")) ? "" : reader.GetString(reader.GetOrdinal("SupervisionTypeName")),
                        MainDisciplineName = reader.IsDBNull(reader.GetOrdinal("MainDisciplineName")) ? "" : reader.GetString(reader.GetOrdinal("MainDisciplineName")),
                        DisciplineName = reader.IsDBNull(reader.GetOrdinal("DisciplineName")) ? "" : reader.GetString(reader.GetOrdinal("DisciplineName")),
                        SubDisciplineName = reader.IsDBNull(reader.GetOrdinal("SubDisciplineName")) ? "" : reader.GetString(reader.GetOrdinal("SubDisciplineName")),
                        WorkTypeName = reader.IsDBNull(reader.GetOrdinal("WorkTypeName")) ? "" : reader.GetString(reader.GetOrdinal("WorkTypeName")),
                        ContentCategoryName = reader.IsDBNull(reader.GetOrdinal("ContentCategoryName")) ? "" : reader.GetString(reader.GetOrdinal("ContentCategoryName")),
                        SupervisionTypeId = reader.IsDBNull(reader.GetOrdinal("SupervisionTypeId")) ? 0 : reader.GetInt32(reader.GetOrdinal("SupervisionTypeId")),
                        MainDisciplineId = reader.IsDBNull(reader.GetOrdinal("MainDisciplineId")) ? 0 : reader.GetInt32(reader.GetOrdinal("MainDisciplineId")),
                        DisciplineId = reader.IsDBNull(reader.GetOrdinal("DisciplineId")) ? 0 : reader.GetInt32(reader.GetOrdinal("DisciplineId")),
                        SubDisciplineId = reader.IsDBNull(reader.GetOrdinal("SubDisciplineId")) ? 0 : reader.GetInt32(reader.GetOrdinal("SubDisciplineId")),
                        WorkTypeId = reader.IsDBNull(reader.GetOrdinal("WorkTypeId")) ? 0 : reader.GetInt32(reader.GetOrdinal("WorkTypeId")),
                        ContentCategoryId = reader.IsDBNull(reader.GetOrdinal("ContentCategoryId")) ? 0 : reader.GetInt32(reader.GetOrdinal("ContentCategoryId")),
                        IsDeleted = reader.IsDBNull(reader.GetOrdinal("IsDeleted")) ? 0 : reader.GetInt32(reader.GetOrdinal("IsDeleted"))
                    });
                }
            }
            catch (Exception ex)
            {
                Debug.WriteLine("[LoadTradeItems ERROR] " + ex.Message);
                throw;
            }
            return items;
        }
        //SQL에서 날씨조회
        public List<WeatherInfoModel> LoadWeatherInfo()
        {
            var list = new List<WeatherInfoModel>();

            try
            {
                using var conn = new SqliteConnection(ConnectionString);
                conn.Open();

                using var cmd = conn.CreateCommand();
                // Columns are read by position, so WeatherId must stay first and SkyCondition
                // second, and neither is NULL-checked. There is no IsDeleted filter because
                // SaveWeatherInfo removes weather rows with a real DELETE.
                cmd.CommandText = "SELECT WeatherId, SkyCondition FROM WeatherInfo;";

                using var reader = cmd.ExecuteReader();
                while (reader.Read())
                {
                    var w = new WeatherInfoModel
                    {
                        WeatherId = reader.GetInt32(0),
                        SkyCondition = reader.GetString(1)
                    };
                    list.Add(w);
                }
            }
            catch (Exception ex)
            {
                Debug.WriteLine($"[DB 오류] LoadWeatherInfo: {ex.Message}");
                throw;
            }

            return list;
        }
        //(2) 리스트 저장 메서드 
        // 1) StepItemModel 저장
        public void SaveStepItems(IEnumerable<StepItemModel> items)
        {
            // If any item throws, the exception escapes before Commit, and disposing the
            // uncommitted transaction rolls back every item in the batch.
            using var conn = new SqliteConnection(ConnectionString);
            conn.Open();
            using var transaction = conn.BeginTransaction();

            SaveStepItems(items, conn, transaction);

            transaction.Commit();
        }
        /// <summary>
        /// The caller owns conn and transaction, must commit, and the transaction must belong to
        /// conn. Items are written in enumeration order, one command each.
        /// </summary>
        public void SaveStepItems(IEnumerable<StepItemModel> items, SqliteConnection conn, SqliteTransaction transaction)
        {
            foreach (var item in items)
            {
                using var cmd = conn.CreateCommand();
                cmd.Transaction = transaction;
                // ItemId 0 marks a new row. The generated id is not read back into item, so saving
                // the same unsaved item twice inserts two rows.
                if (item.ItemId == 0)
                {
                    cmd.CommandText = @"
        INSERT INTO ChecklistItemStep
        (ReviewDetail, ReviewCategory, SupervisionType, StageName, WorkType, IsDeleted)
        VALUES
        (@ReviewDetail, @ReviewCategory, @SupervisionType, @StageName, @WorkType, @IsDeleted);
    ";
                }
                else
                {
                    // IsDeleted is written along with the other fields, so setting it to 1 and
                    // saving hides the row from LoadStepItems without removing it.
                    cmd.CommandText = @"
        UPDATE ChecklistItemStep SET
            ReviewDetail = @ReviewDetail,
            ReviewCategory = @ReviewCategory,
            SupervisionType = @SupervisionType,
            StageName = @StageName,
            WorkType = @WorkType,
            IsDeleted = @IsDeleted 
        WHERE ItemId = @ItemId;
    ";
                    cmd.Parameters.AddWithValue("@ItemId", item.ItemId);
                }

                cmd.Parameters.AddWithValue("@ReviewDetail", item.ReviewDetail ?? "");
                cmd.Parameters.AddWithValue("@ReviewCategory", item.ReviewCategory ?? "");
                // Step rows store the ids already on the model as they are, while SaveTradeItems
                // rebuilds its ids from names first.
                cmd.Parameters.AddWithValue("@SupervisionType", item.SupervisionTypeId);
                cmd.Parameters.AddWithValue("@StageName", item.StageNameId);
                cmd.Parameters.AddWithValue("@WorkType", item.WorkTypeId);
                cmd.Parameters.AddWithValue("@IsDeleted", item.IsDeleted);

                cmd.ExecuteNonQuery();
            }
        }

        // 2) TradeItemModel 저장
        public void SaveTradeItems(IEnumerable<TradeItemModel> items)
        {
            // Same commit-or-roll-back behaviour as SaveStepItems.
            using var conn = new SqliteConnection(ConnectionString);
            conn.Open();
            using var transaction = conn.BeginTransaction();

            SaveTradeItems(items, conn, transaction);

            transaction.Commit();
        }
        public void SaveTradeItems(IEnumerable<TradeItemModel> items, SqliteConnection conn, SqliteTransaction transaction)
        {
            foreach (var item in items)
            {
                // 이름으로 ID 다시 찾아오기
                item.SupervisionTypeId = LoadSupervisionTypeIdByName(item.SupervisionTypeName);
                // Names win over ids: each id is overwritten from its name, and an empty or
                // unmatched name sets it to 0. Every lookup opens a separate connection outside
                // the caller's transaction, so it sees only committed lookup rows.
                item.MainDisciplineId = LoadMainDisciplineIdByName(item.MainDisciplineName);
                item.DisciplineId = LoadDisciplineIdByName(item.DisciplineName);
                item.SubDisciplineId = LoadSubDisciplineIdByName(item.SubDisciplineName);
                item.WorkTypeId = LoadWorkTypeIdByName(item.WorkTypeName);
                item.ContentCategoryId = LoadContentCategoryIdByName(item.ContentCategoryName);

                using var cmd = conn.CreateCommand();
                cmd.Transaction = transaction;
                // As with step items, ItemId 0 inserts and the new id is not copied back.
                if (item.ItemId == 0)
                {
                    cmd.CommandText = @"
INSERT INTO ChecklistItemTrade 
(ReviewDetail, StandardReference, SupervisionTypeId, MainDisciplineId, DisciplineId, 
 SubDisciplineId, WorkTypeId, ContentCategoryId, IsDeleted)
VALUES 
(@reviewDetail, @standardReference, @supervisionTypeId, @mainDisciplineId, @disciplineId,
 @subDisciplineId, @workTypeId, @contentCategoryId, @isDeleted);";
                }
                else
                {
                    cmd.CommandText = @"
UPDATE ChecklistItemTrade SET
    ReviewDetail = @reviewDetail,
    StandardReference = @standardReference,
    SupervisionTypeId = @supervisionTypeId,
    MainDisciplineId = @mainDisciplineId,
    DisciplineId = @disciplineId,
    SubDisciplineId = @subDisciplineId,
    WorkTypeId = @workTypeId,
    ContentCategoryId = @contentCategoryId,
    IsDeleted = @isDeleted
WHERE ItemId = @itemId;";
                    cmd.Parameters.AddWithValue("@itemId", item.ItemId);
                } 
                cmd.Parameters.AddWithValue("@reviewDetail", item.ReviewDetail ?? "");
                cmd.Parameters.AddWithValue("@standardReference", item.StandardReference ?? "");
                cmd.Parameters.AddWithValue("@supervisionTypeId", item.SupervisionTypeId);
                cmd.Parameters.AddWithValue("@mainDisciplineId", item.MainDisciplineId);
                cmd.Parameters.AddWithValue("@disciplineId", item.DisciplineId);
                cmd.Parameters.AddWithValue("@subDisciplineId", item.SubDisciplineId);
                cmd.Parameters.AddWithValue("@workTypeId", item.WorkTypeId);
                cmd.Parameters.AddWithValue("@contentCategoryId", item.ContentCategoryId);
                cmd.Parameters.AddWithValue("@isDeleted", item.IsDeleted);

                cmd.ExecuteNonQuery();
                // Logs the resolved ids after the write, which shows which names mapped to 0.
                Debug.WriteLine($"[DEBUG] SupervisionTypeId: {item.SupervisionTypeId}, MainDiscipline: {item.MainDisciplineId}, Discipline: {item.DisciplineId}, SubDiscipline: {item.SubDisciplineId}, WorkType: {item.WorkTypeId}, ContentCategory: {item.ContentCategoryId}");
            }
        }

        //3) WeatherInfo 저장
        public void SaveWeatherInfo(IEnumerable<WeatherInfoModel> items)
        {
            // Same commit-or-roll-back behaviour as the other batch saves.
            using var conn = new SqliteConnection(ConnectionString);
            conn.Open();
            using var transaction = conn.BeginTransaction();

            SaveWeatherInfo(items, conn, transaction);

            transaction.Commit();
        }
        public void SaveWeatherInfo(IEnumerable<WeatherInfoModel> items, SqliteConnection conn, SqliteTransaction transaction)
        {
            foreach (var item in items)
            {
                // There are three cases. An item flagged deleted with a stored id is removed. An
                // unflagged item is inserted when its id is 0 and updated otherwise. An item
                // flagged deleted with id 0 is skipped entirely, since it never reached the
                // database.
                if (item.IsDeleted != 0 && item.WeatherId != 0)
                {
                    using var cmd = conn.CreateCommand();
                    cmd.Transaction = transaction;
                    cmd.CommandText = "DELETE FROM WeatherInfo WHERE WeatherId = @id";
                    cmd.Parameters.Add(new SqliteParameter("@id", SqliteType.Integer) { Value = item.WeatherId });

                    try
                    {
                        cmd.ExecuteNonQuery();
                        Debug.WriteLine($"[InMemory SAVE] 삭제됨 WeatherId={item.WeatherId}");
                    }
                    catch (Exception ex)
                    {
                        Debug.WriteLine($"[ERROR 삭제 저장] WeatherId={item.WeatherId} ex={ex.Message}");
                        // Rethrown so the whole batch aborts and, in the owning overload, rolls
                        // back.
                        throw;
                    }
                    // Skips the save branch below so a deleted row is not written again.
                    continue;
                }

                if (item.IsDeleted == 0)
                {
                    using var cmd = conn.CreateCommand();
                    cmd.Transaction = transaction;

                    if (item.WeatherId == 0)
                    {
                        cmd.CommandText = "INSERT INTO WeatherInfo (SkyCondition) VALUES (@skyCondition)";
                    }
                    else
                    {
                        cmd.CommandText = "UPDATE WeatherInfo SET SkyCondition = @skyCondition WHERE WeatherId = @id";
                        cmd.Parameters.AddWithValue("@id", item.WeatherId);
                    }

                    // A null SkyCondition is stored as "" rather than NULL. That matters because
                    // LoadWeatherInfo reads this column without a NULL check.
                    cmd.Parameters.AddWithValue("@skyCondition", item.SkyCondition ?? "");

                    cmd.ExecuteNonQuery();
                }
            }
        }
        /// <summary>
        /// StageName uses the same name for its table and text column and Id as its key.
        /// </summary>
        public int LoadStageNameIdByName(string name)
        {
            return LoadIdByName("StageName", "StageName", name, "Id");
        }

        public int LoadSupervisionTypeIdByName(string name)
        {
            return LoadIdByName("SupervisionType", "SupervisionType", name, "Id");
        }

        public int LoadWorkTypeIdByName(string name)
        {
            return LoadIdByName("WorkType", "WorkType", name, "Id");
        }
        private int LoadIdByName(string table, string column, string name, string pkColumn)
        {
            // Null or "" returns 0 without a query. A name of only spaces is still queried and,
            // once trimmed, matches only names that are blank after TRIM.
            if (string.IsNullOrEmpty(name)) return 0;

            try
            {
                using var conn = new SqliteConnection(ConnectionString);
                conn.Open();
                using var cmd = conn.CreateCommand();
                // Both sides are trimmed, so " Concrete " matches a stored "Concrete ".
                cmd.CommandText = $"SELECT {pkColumn} FROM {table} WHERE TRIM({column}) = @name";
                cmd.Parameters.AddWithValue("@name", name.Trim());
                var result = cmd.ExecuteScalar();
                // With several matches, ExecuteScalar returns one of their keys. No match gives
                // null and therefore 0. SQLite returns integers as Int64, which Convert.ToInt32
                // narrows.
                return result != null ? Convert.ToInt32(result) : 0;
            }
            catch (Exception ex)
            {
                Debug.WriteLine($"[LoadIdByName ERROR] {table}.{column} : {ex.Message}");
                // Rethrown, unlike LoadNameById, so a failed lookup during SaveTradeItems aborts
                // the batch.
                throw;
            }
        }
    }
}
