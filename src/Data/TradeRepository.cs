/*
 * Reads and writes checklist inspection records for construction trades in a SQLite database: the
 * master checklist items, the per-project trade results stored in CLTrade, supervision logs, and
 * the mapping rows that link trades to a log. Every public method opens its own connection from
 * the connection string built in the constructor, runs parameterized SQL, and copies rows into
 * model objects by column position. Multi-step writes (batch saving with log linking, appending or
 * creating log mappings, replacing user rows, deleting a log) run in one transaction and return
 * false after a rollback if anything throws. Deletion is soft, setting IsDeleted = 1, and most
 * reads filter on IsDeleted = 0. A typical flow loads checklist items, saves them as trades (which
 * assigns CLTradeId and document numbers), and then maps those trades into a supervision log found
 * by date, created on demand, or chosen through grouped selections.
 */
using Microsoft.Data.Sqlite;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Windows; 
using System.Collections.ObjectModel;
using System.Data.Common;
using Chicklist.Models;
using Chicklist.ViewModels;

namespace Chicklist.Data
{
    /// <summary>
    /// Holds no open connection and no cached data, only the connection string, so each call is
    /// independent and sees the database as it is at that moment. Helpers that take a
    /// SqliteConnection and SqliteTransaction let several steps share one transaction; callers of
    /// those helpers must pass the connection that owns the transaction.
    /// </summary>
    public class TradeRepository
    {
        /// <summary>
        /// Built once in the constructor and never changed; every method creates, opens and
        /// disposes its own SqliteConnection from this string.
        /// </summary>
        private readonly string _connectionString;

        /// <summary>
        /// With the default argument the database file name is relative, so SQLite resolves it
        /// against the process's current working directory rather than the executable's folder.
        /// </summary>
        public TradeRepository(string dbPath = "checklist.db")
        {
            _connectionString = $"Data Source={dbPath};";
        }

        /// <summary>
        /// Returns every live trade row of one project, newest IssuedDate first and, within a date,
        /// highest CLTradeId first. The project-wide contractor and supervisor names are attached
        /// to every row so a signature block can be printed from any single item. The reader uses
        /// fixed column ordinals, so the SELECT list and the mapping below must change together:
        /// inserting a column before position 22 would shift the two project names and the two id
        /// columns onto the wrong properties.
        /// </summary>
        public List<TradeItemModel> GetTradeItemsByProjectId(int projectId)
        {
            var list = new List<TradeItemModel>();
            using (var conn = new SqliteConnection(_connectionString))
            {
                conn.Open();
                // The inner JOIN to ChecklistItemTrade drops any trade whose checklist item row is
                // missing, while the LEFT JOINs keep a trade whose lookup rows are missing and
                // yield NULL names. Each subquery picks the live contractor or supervisor with the
                // lowest Id for the project, so the same value repeats on every row. IssuedDate
                // sorts as text, which is chronological only while dates are stored as yyyy-MM-dd,
                // the form the save methods write for parseable input.
                string sql = @"
            SELECT 
                t.CLTradeId, t.ProjectId, t.DongId, d.DongName, t.IssuedDate,           -- 0~4
                t.FloorInfo, t.Location, disp.DisciplineName, t.ChecklistItemTradeId,  -- 5~8
                t.IsCompliant, t.DocumentNumber, t.ActionRequired, ct.ReviewDetail,    -- 9~12
                wt.WorkType, cc.ContentCategoryName, m.MainDisciplineName,             -- 13~15
                t.StandardReference, sd.SubDisciplineName,                             -- 16~17
                
                -- 서명부용 가변 데이터 (점검 시점마다 저장된 담당자)
                t.ContractorInspectionDate, -- 18
                t.SupervisorInspectionDate, -- 19
                t.DisciplineManagerName,    -- 20 (공종별 시공 관리자)
                t.DisciplineSupervisorName, -- 21 (건축사보)

                -- 프로젝트 총괄 고정 데이터 (서브쿼리 사용)
                (SELECT ResponsiblePerson FROM Contractors 
                 WHERE ProjectId = @ProjectId AND IsDeleted = 0 
                 ORDER BY Id LIMIT 1) AS TotalContractor,           -- 22
                
                (SELECT ResponsiblePerson FROM Supervisors 
                 WHERE ProjectId = @ProjectId AND IsDeleted = 0 
                 ORDER BY Id LIMIT 1) AS TotalSupervisor,            -- 23
                t.DisciplineId, t.SubDisciplineId                    -- 24~25

            FROM CLTrade t
            JOIN ChecklistItemTrade ct ON t.ChecklistItemTradeId = ct.ItemId
            LEFT JOIN MainDiscipline m ON ct.MainDisciplineId = m.MainDisciplineId
            LEFT JOIN Discipline disp ON t.DisciplineId = disp.DisciplineId
            LEFT JOIN DongInfo d ON t.DongId = d.DongId
            LEFT JOIN WorkType wt ON ct.WorkTypeId = wt.Id
            LEFT JOIN ContentCategory cc ON ct.ContentCategoryId = cc.ContentCategoryId
            LEFT JOIN SubDiscipline sd ON t.SubDisciplineId = sd.SubDisciplineId
            WHERE t.ProjectId = @ProjectId AND t.IsDeleted = 0
            ORDER BY t.IssuedDate DESC, t.CLTradeId DESC";

                using (var cmd = new SqliteCommand(sql, conn))
                {
                    // One parameter serves three places: the main WHERE clause and both name
                    // subqueries.
                    cmd.Parameters.AddWithValue("@ProjectId", projectId);
                    using (var reader = cmd.ExecuteReader())
                    {
                        while (reader.Read())
                        {
                            // Columns 0, 1, 2, 8, 24 and 25 are read without a NULL check, so
                            // these CLTrade columns must hold values for every live row of the
                            // project. IsCompliant maps to a nullable ResultStatus, so an
                            // unanswered item stays null instead of turning into 0. Text columns
                            // fall back to an empty string, except the two project names, which
                            // fall back to a fixed text when the project has no live contractor or
                            // supervisor.
                            list.Add(new TradeItemModel
                            {
                                CLTradeId = reader.GetInt32(0),
                                ProjectId = reader.GetInt32(1),
                                DongId = reader.GetInt32(2),
                                DongName = reader.IsDBNull(3) ? "" : reader.GetString(3),
                                IssuedDate = reader.IsDBNull(4) ? "" : reader.GetString(4),
                                FloorInfo = reader.IsDBNull(5) ? "" : reader.GetString(5),
                                Location = reader.IsDBNull(6) ? "" : reader.GetString(6),
                                DisciplineName = reader.IsDBNull(7) ? "" : reader.GetString(7),
                                ItemId = reader.GetInt32(8),
                                ResultStatus = reader.IsDBNull(9) ? null : reader.GetInt32(9),
                                DocumentNumber = reader.IsDBNull(10) ? "" : reader.GetString(10),
                                Remark = reader.IsDBNull(11) ? "" : reader.GetString(11),
                                ReviewDetail = reader.IsDBNull(12) ? "" : reader.GetString(12),
                                WorkTypeName = reader.IsDBNull(13) ? "" : reader.GetString(13),
                                ContentCategoryName = reader.IsDBNull(14) ? "" : reader.GetString(14),
                                MainDisciplineName = reader.IsDBNull(15) ? "" : reader.GetString(15),
                                StandardReference = reader.IsDBNull(16) ? "" : reader.GetString(16),
                                SubDisciplineName = reader.IsDBNull(17) ? "" : reader.GetString(17),
                                ContractorCheckDate = reader.IsDBNull(18) ? "" : reader.GetString(18),
                                SupervisorCheckDate = reader.IsDBNull(19) ? "" : reader.GetString(19),
                                ManagerName = reader.IsDBNull(20) ? "" : reader.GetString(20),
                                AssistantName = reader.IsDBNull(21) ? "" : reader.GetString(21),

                                // 프로젝트 고정 데이터 매핑
                                ContractorResponsiblePerson = reader.IsDBNull(22) ? "정보 없음" : reader.GetString(22),
                                TotalSupervisorName = reader.IsDBNull(23) ? "정보 없음" : reader.GetString(23),
                                DisciplineId = reader.GetInt32(24), SubDisciplineId = reader.GetInt32(25)
                            });
                        }
                    }
                }
            }
            // An empty list, never null, is returned when the project has no live trades.
            return list;
        }

        /// <summary>
        /// Ids of zero or below return an empty string without touching the database. An unknown id
        /// makes ExecuteScalar return null, which also ends as an empty string, and a NULL name
        /// becomes empty through DBNull's ToString.
        /// </summary>
        public string GetSubDisciplineNameById(int subDisciplineId)
        {
            if (subDisciplineId <= 0) return "";
            using (var conn = new SqliteConnection(_connectionString))
            {
                conn.Open();
                string sql = "SELECT SubDisciplineName FROM SubDiscipline WHERE SubDisciplineId = @id";
                using (var cmd = new SqliteCommand(sql, conn))
                {
                    cmd.Parameters.AddWithValue("@id", subDisciplineId);
                    return cmd.ExecuteScalar()?.ToString() ?? "";
                }
            }
        }

        /// <summary>
        /// Looks up a sub-discipline by exact name. SQLite's default text comparison is
        /// case-sensitive, so the name must match in case, and if several rows share a name the
        /// first one SQLite returns wins. Null or empty input returns 0 without a query.
        /// </summary>
        public int GetSubDisciplineIdByName(string subDisciplineName)
        {
            if (string.IsNullOrEmpty(subDisciplineName)) return 0;
            using (var conn = new SqliteConnection(_connectionString))
            {
                conn.Open();
                string sql = "SELECT SubDisciplineId FROM SubDiscipline WHERE SubDisciplineName = @name";
                using (var cmd = new SqliteCommand(sql, conn))
                {
                    cmd.Parameters.AddWithValue("@name", subDisciplineName);
                    var val = cmd.ExecuteScalar();
                    // ExecuteScalar hands back SQLite integers as Int64, so the value goes through
                    // its text form and int.TryParse: a stored 12 becomes "12" and then 12. A
                    // missing row or a value that does not parse as an int returns 0, the same
                    // answer as for an unknown name.
                    return (val != null && int.TryParse(val.ToString(), out int id)) ? id : 0;
                }
            }
        }


        /// <summary>
        /// Reloads the trades already saved for one project, issue date, dong and discipline, so an
        /// inspection screen can be filled with earlier answers. The date is compared as exact text
        /// and must therefore be in the stored form (yyyy-MM-dd when written by the save methods).
        /// The discipline is matched by name through the Discipline join, so trades with no
        /// matching Discipline row never appear here. Rows come back in whatever order SQLite
        /// produces, since there is no ORDER BY.
        /// </summary>
        public List<TradeItemModel> GetExistingTradeData(int pId, string date, int dId, string disciplineName)
        {
            var list = new List<TradeItemModel>();

            using (var conn = new SqliteConnection(_connectionString))
            {
                conn.Open();

                // This column list has its own ordering, different from GetTradeItemsByProjectId,
                // and adds the supervision type, work type id and DocumentSeq; the indices in the
                // mapping below follow this list only.
                string sql = @"
SELECT 
    t.CLTradeId,                -- 0
    t.ProjectId,                -- 1
    t.DongId,                   -- 2
    t.IssuedDate,               -- 3
    t.FloorInfo,                -- 4
    t.Location,                 -- 5
    disp.DisciplineName,        -- 6
    t.ChecklistItemTradeId,     -- 7
    t.IsCompliant,              -- 8
    t.DocumentNumber,           -- 9
    t.ActionRequired,           -- 10
    t.StandardReference,        -- 11
    wt.WorkType,                -- 12
    cc.ContentCategoryName,     -- 13
    d.DongName,                 -- 14
    m.MainDisciplineName,       -- 15
    t.SupervisionTypeId,        -- 16
    st.SupervisionType,         -- 17
    t.DisciplineId,             -- 18
    t.WorkTypeId,               -- 19
    ct.ReviewDetail,            -- 20
    sd.SubDisciplineName,       -- 21
    t.SubDisciplineId,          -- 22
    t.ContractorInspectionDate, -- 23 [점검일]
    t.SupervisorInspectionDate, -- 24 [점검일]
    t.DisciplineManagerName,    -- 25 [공종별시공책임자 성함]
    t.DisciplineSupervisorName, -- 26 [건축사보 성함]
    t.DocumentSeq               -- 27
FROM CLTrade t
JOIN ChecklistItemTrade ct ON t.ChecklistItemTradeId = ct.ItemId
LEFT JOIN MainDiscipline m ON ct.MainDisciplineId = m.MainDisciplineId
LEFT JOIN Discipline disp ON t.DisciplineId = disp.DisciplineId
LEFT JOIN SupervisionType st ON t.SupervisionTypeId = st.Id 
LEFT JOIN DongInfo d ON t.DongId = d.DongId
LEFT JOIN WorkType wt ON ct.WorkTypeId = wt.Id
LEFT JOIN ContentCategory cc ON ct.ContentCategoryId = cc.ContentCategoryId
LEFT JOIN SubDiscipline sd ON t.SubDisciplineId = sd.SubDisciplineId
WHERE t.ProjectId = @pId 
  AND t.IssuedDate = @date 
  AND t.DongId = @dId 
  AND disp.DisciplineName = @discipline 
  AND t.IsDeleted = 0";

                using (var cmd = new SqliteCommand(sql, conn))
                {
                    cmd.Parameters.AddWithValue("@pId", pId);
                    // Null date or discipline arguments are sent as empty strings, so they match
                    // only rows that store empty text in those columns.
                    cmd.Parameters.AddWithValue("@date", date ?? "");
                    cmd.Parameters.AddWithValue("@dId", dId);
                    cmd.Parameters.AddWithValue("@discipline", disciplineName ?? "");

                    using (var reader = cmd.ExecuteReader())
                    {
                        while (reader.Read())
                        {
                            // DocumentSeq (column 27) is read without a NULL check, so rows in
                            // this result must have a sequence value. The id columns that can be
                            // NULL fall back to 0, and nullable IsCompliant again maps to a null
                            // ResultStatus.
                            var model = new TradeItemModel
                            {
                                CLTradeId = reader.GetInt32(0),
                                ProjectId = reader.GetInt32(1),
                                DongId = reader.GetInt32(2),
                                IssuedDate = reader.IsDBNull(3) ? "" : reader.GetString(3),
                                FloorInfo = reader.IsDBNull(4) ? "" : reader.GetString(4),
                                Location = reader.IsDBNull(5) ? "" : reader.GetString(5),
                                DisciplineName = reader.IsDBNull(6) ? "" : reader.GetString(6),
                                ItemId = reader.GetInt32(7),
                                ResultStatus = reader.IsDBNull(8) ? null : reader.GetInt32(8),
                                DocumentNumber = reader.IsDBNull(9) ? "" : reader.GetString(9),
                                Remark = reader.IsDBNull(10) ? "" : reader.GetString(10),
                                StandardReference = reader.IsDBNull(11) ? "" : reader.GetString(11),
                                WorkTypeName = reader.IsDBNull(12) ? "" : reader.GetString(12),
                                ContentCategoryName = reader.IsDBNull(13) ? "" : reader.GetString(13),
                                DongName = reader.IsDBNull(14) ? "" : reader.GetString(14),
                                MainDisciplineName = reader.IsDBNull(15) ? "" : reader.GetString(15),
                                SupervisionTypeId = reader.IsDBNull(16) ? 0 : reader.GetInt32(16),
                                SupervisionTypeName = reader.IsDBNull(17) ? "" : reader.GetString(17),
                                DisciplineId = reader.IsDBNull(18) ? 0 : reader.GetInt32(18),
                                WorkTypeId = reader.IsDBNull(19) ? 0 : reader.GetInt32(19),
                                ReviewDetail = reader.IsDBNull(20) ? "" : reader.GetString(20),
                                SubDisciplineName = reader.IsDBNull(21) ? "" : reader.GetString(21),

                                // 기존 DB 데이터 로드
                                SubDisciplineId = reader.IsDBNull(22) ? 0 : reader.GetInt32(22),
                                ContractorCheckDate = reader.IsDBNull(23) ? "" : reader.GetString(23),
                                SupervisorCheckDate = reader.IsDBNull(24) ? "" : reader.GetString(24),
                                ManagerName = reader.IsDBNull(25) ? "" : reader.GetString(25),
                                AssistantName = reader.IsDBNull(26) ? "" : reader.GetString(26),
                                DocumentSeq = reader.GetInt32(27)
                            };
                            list.Add(model);
                        }
                    }
                }
            }
            return list;
        }


        /// <summary>
        /// Loads master checklist items for a supervision type and discipline, optionally narrowed
        /// to one sub-discipline, as unsaved trade models: CLTradeId stays unset and ResultStatus
        /// is preset to 1 on every row. Overload resolution matters here: a call whose third
        /// argument is a plain int binds to the (int, int, int) overload below, so this one is
        /// reached only with an int? expression or a null literal.
        /// </summary>
        public List<TradeItemModel> GetChecklistItems(int supervisionTypeId, int disciplineId, int? subDisciplineId)
        {
            var list = new List<TradeItemModel>();
            using (var conn = new SqliteConnection(_connectionString))
            {
                conn.Open();
                // The optional sub-discipline filter is a single query: when the parameter is NULL
                // the IS NULL test is true for every row and the filter drops away, otherwise only
                // rows with that SubDisciplineId pass.
                string sql = @"
    SELECT 
        ci.ItemId, wt.WorkType, cc.ContentCategoryName, ci.ReviewDetail, m.MainDisciplineName, 
        ci.WorkTypeId, ci.MainDisciplineId, ci.DisciplineId, ci.SubDisciplineId, ci.SupervisionTypeId,
        sd.SubDisciplineName
    FROM ChecklistItemTrade ci
    LEFT JOIN MainDiscipline m ON ci.MainDisciplineId = m.MainDisciplineId
    LEFT JOIN WorkType wt ON ci.WorkTypeId = wt.Id
    LEFT JOIN ContentCategory cc ON ci.ContentCategoryId = cc.ContentCategoryId
    LEFT JOIN SubDiscipline sd ON ci.SubDisciplineId = sd.SubDisciplineId
    WHERE ci.SupervisionTypeId = @SupervisionTypeId 
      AND ci.DisciplineId = @DisciplineId
      AND (@SubDisciplineId IS NULL OR ci.SubDisciplineId = @SubDisciplineId) 
      AND ci.IsDeleted = 0
    ORDER BY ci.ItemId";


                using (var cmd = new SqliteCommand(sql, conn))
                {
                    cmd.Parameters.AddWithValue("@SupervisionTypeId", supervisionTypeId);
                    cmd.Parameters.AddWithValue("@DisciplineId", disciplineId);
                    // Both null and 0 mean all sub-disciplines. A call with subDisciplineId 0
                    // binds DBNull and returns every item of the type and discipline; a call with
                    // 5 binds 5 and returns only items whose SubDisciplineId is 5.
                    cmd.Parameters.AddWithValue("@SubDisciplineId", (subDisciplineId == null || subDisciplineId == 0) ? (object)DBNull.Value : subDisciplineId);

                    using (var reader = cmd.ExecuteReader())
                    {
                        while (reader.Read())
                        {
                            // Each item gets its ids and display names from the master tables;
                            // absent ids become 0 and absent names become empty strings.
                            var model = new TradeItemModel
                            {
                                ItemId = reader.GetInt32(0),
                                WorkTypeName = reader.IsDBNull(1) ? "" : reader.GetString(1),
                                ContentCategoryName = reader.IsDBNull(2) ? "" : reader.GetString(2),
                                ReviewDetail = reader.IsDBNull(3) ? "" : reader.GetString(3),
                                MainDisciplineName = reader.IsDBNull(4) ? "" : reader.GetString(4),

                                WorkTypeId = reader.IsDBNull(5) ? 0 : reader.GetInt32(5),
                                MainDisciplineId = reader.IsDBNull(6) ? 0 : reader.GetInt32(6),
                                DisciplineId = reader.IsDBNull(7) ? 0 : reader.GetInt32(7),
                                SubDisciplineId = reader.IsDBNull(8) ? 0 : reader.GetInt32(8),
                                SupervisionTypeId = reader.IsDBNull(9) ? 0 : reader.GetInt32(9),
                                SubDisciplineName = reader.IsDBNull(10) ? "" : reader.GetString(10),

                                ResultStatus = 1
                            };
                            list.Add(model);
                        }
                    }
                }
            }
            return list;
        }


        /// <summary>
        /// Returns items of the given supervision type that match any one of three tests: ItemId
        /// equals tId, SubDisciplineId equals tId, or DisciplineId equals dId. With svId 1, dId 3
        /// and tId 7, an item of type 1 is returned if its ItemId is 7, its SubDisciplineId is 7 or
        /// its DisciplineId is 3. The inner join on MainDiscipline leaves out items that have no
        /// main discipline row. SubDisciplineId and SubDisciplineName are not filled here, unlike
        /// the other overload.
        /// </summary>
        public List<TradeItemModel> GetChecklistItems(int svId, int dId, int tId)
        {
            var list = new List<TradeItemModel>();
            using (var conn = new SqliteConnection(_connectionString))
            {
                conn.Open();

                string sql = @"
            SELECT 
                ci.ItemId, 
                wt.WorkType, 
                cc.ContentCategoryName, 
                ci.ReviewDetail,
                ci.WorkTypeId,         
                ci.DisciplineId,       
                ci.SupervisionTypeId,
                ci.MainDisciplineId,    -- ChecklistItemTrade 테이블에서 가져옴
                m.MainDisciplineName    -- MainDiscipline 테이블에서 JOIN으로 가져옴
            FROM ChecklistItemTrade ci
            INNER JOIN MainDiscipline m ON ci.MainDisciplineId = m.MainDisciplineId -- JOIN 추가
            LEFT JOIN WorkType wt ON ci.WorkTypeId = wt.Id
            LEFT JOIN ContentCategory cc ON ci.ContentCategoryId = cc.ContentCategoryId
            WHERE ci.SupervisionTypeId = @SVId 
              AND ci.IsDeleted = 0
              AND (ci.ItemId = @TId OR ci.SubDisciplineId = @TId OR ci.DisciplineId = @DId)
            ORDER BY ci.ItemId";

                using (var cmd = new SqliteCommand(sql, conn))
                {
                    cmd.Parameters.AddWithValue("@SVId", svId);
                    cmd.Parameters.AddWithValue("@DId", dId);
                    cmd.Parameters.AddWithValue("@TId", tId);

                    using (var reader = cmd.ExecuteReader())
                    {
                        while (reader.Read())
                        {
                            list.Add(new TradeItemModel
                            {
                                ItemId = reader.GetInt32(0),
                                WorkTypeName = reader.IsDBNull(1) ? "" : reader.GetString(1),
                                ContentCategoryName = reader.IsDBNull(2) ? "" : reader.GetString(2),
                                ReviewDetail = reader.IsDBNull(3) ? "" : reader.GetString(3),
                                WorkTypeId = reader.IsDBNull(4) ? 0 : reader.GetInt32(4),
                                DisciplineId = reader.IsDBNull(5) ? 0 : reader.GetInt32(5),
                                SupervisionTypeId = reader.IsDBNull(6) ? 0 : reader.GetInt32(6),
                                MainDisciplineId = reader.IsDBNull(7) ? 0 : reader.GetInt32(7), // DB의 m.MainDisciplineId 사용
                                MainDisciplineName = reader.IsDBNull(8) ? "" : reader.GetString(8), // JOIN된 MainDiscipline.MainDisciplineName 사용
                                ResultStatus = 1
                            });
                        }
                    }
                }
            }
            return list;
        }

        /// <summary>
        /// Writes one trade without a transaction: a null or non-positive CLTradeId means INSERT,
        /// any positive id means UPDATE of that row. The insert does not read back the new row id,
        /// so the model's CLTradeId is not set by this call, and DocumentSeq is written by neither
        /// statement. The result is true when at least one row was affected, so an update for an id
        /// that no longer exists returns false.
        /// </summary>
        public bool SaveTradeItem(TradeItemModel item)
        {
            // Normalizes date text before it is stored: blank input becomes an empty string, text
            // that DateTime.TryParse accepts under the current culture is rewritten as yyyy-MM-dd
            // with any time part dropped, and text it rejects is stored unchanged.
            string ToShortDate(string val)
            {
                if (string.IsNullOrWhiteSpace(val)) return "";
                if (!DateTime.TryParse(val, out DateTime dt)) return val;
                return dt.ToString("yyyy-MM-dd");
            }

            using (var conn = new SqliteConnection(_connectionString))
            {
                conn.Open();
                // Uses the local clock; this text goes into CreatedDate and ModifiedDate on insert
                // and only into ModifiedDate on update.
                string today = DateTime.Now.ToString("yyyy-MM-dd");

                // Category is written as a fixed literal by both statements, and IsDeleted starts
                // at 0 on insert. The UPDATE leaves ProjectId, ChecklistItemTradeId and
                // CreatedDate as they are, so a trade cannot be moved to another project or
                // checklist item through this method.
                string sql = (item.CLTradeId == null || item.CLTradeId <= 0) ?
                    @"INSERT INTO CLTrade (
                ProjectId, DongId, ChecklistItemTradeId, IssuedDate, FloorInfo, Location, 
                Category, IsCompliant, ActionRequired, DocumentNumber, 
                SupervisionTypeId, DisciplineId, SubDisciplineId, 
                WorkTypeId, StandardReference, 
                ContractorInspectionDate, SupervisorInspectionDate, 
                DisciplineManagerName, DisciplineSupervisorName,
                IsDeleted, 
                CreatedDate, -- 생성일 컬럼 유지
                ModifiedDate -- 초기 수정일 컬럼 유지
            ) VALUES (
                @ProjectId, @DongId, @ItemId, @IssuedDate, @FloorInfo, @Location, 
                '공종', @Status, @Remark, @DocNum, 
                @SupervisionTypeId, @DisciplineId, @SubDisciplineId, 
                @WorkTypeId, @StandardReference, 
                @ContractorDate, @SupervisorDate, 
                @ManagerName, @AssistantName,
                0, 
                @Today, -- 생성일 저장 (Short Date)
                @Today  -- 수정일 초기 저장 (Short Date)
            );"
                    : @"UPDATE CLTrade SET 
                IssuedDate=@IssuedDate, 
                DongId=@DongId, 
                FloorInfo=@FloorInfo, 
                Location=@Location, 
                IsCompliant=@Status, 
                ActionRequired=@Remark, 
                DocumentNumber=@DocNum, 
                SupervisionTypeId=@SupervisionTypeId, 
                DisciplineId=@DisciplineId, 
                SubDisciplineId=@SubDisciplineId,
                WorkTypeId=@WorkTypeId,
                StandardReference=@StandardReference, 
                Category='공종', 
                ContractorInspectionDate=@ContractorDate, 
                SupervisorInspectionDate=@SupervisorDate,
                DisciplineManagerName=@ManagerName,       
                DisciplineSupervisorName=@AssistantName,
                ModifiedDate=@Today -- 수정일 갱신 (Short Date)
            WHERE CLTradeId=@CLTradeId";

                using (var cmd = new SqliteCommand(sql, conn))
                {
                    // The lifted comparison on the nullable id is false for null, so @CLTradeId is
                    // bound only in the UPDATE case; the INSERT text never references it.
                    if (item.CLTradeId > 0) cmd.Parameters.AddWithValue("@CLTradeId", item.CLTradeId ?? 0);
                    cmd.Parameters.AddWithValue("@ProjectId", item.ProjectId);
                    cmd.Parameters.AddWithValue("@DongId", item.DongId);
                    cmd.Parameters.AddWithValue("@ItemId", item.ItemId);
                    cmd.Parameters.AddWithValue("@IssuedDate", ToShortDate(item.IssuedDate));
                    cmd.Parameters.AddWithValue("@ContractorDate", ToShortDate(item.ContractorCheckDate));
                    cmd.Parameters.AddWithValue("@SupervisorDate", ToShortDate(item.SupervisorCheckDate));
                    cmd.Parameters.AddWithValue("@Today", today);

                    // 나머지 파라미터
                    cmd.Parameters.AddWithValue("@FloorInfo", item.FloorInfo ?? "");
                    cmd.Parameters.AddWithValue("@Location", item.Location ?? "");
                    // A null ResultStatus is bound as DBNull so IsCompliant is stored as NULL,
                    // which the readers map back to null rather than to 0.
                    cmd.Parameters.AddWithValue("@Status", item.ResultStatus ?? (object)DBNull.Value);
                    cmd.Parameters.AddWithValue("@Remark", item.Remark ?? "");
                    cmd.Parameters.AddWithValue("@DocNum", item.DocumentNumber ?? "");
                    cmd.Parameters.AddWithValue("@SupervisionTypeId", item.SupervisionTypeId);
                    cmd.Parameters.AddWithValue("@DisciplineId", item.DisciplineId);
                    cmd.Parameters.AddWithValue("@SubDisciplineId", item.SubDisciplineId);
                    cmd.Parameters.AddWithValue("@WorkTypeId", item.WorkTypeId);
                    cmd.Parameters.AddWithValue("@StandardReference", item.StandardReference ?? "");
                    cmd.Parameters.AddWithValue("@ManagerName", item.ManagerName ?? "");
                    cmd.Parameters.AddWithValue("@AssistantName", item.AssistantName ?? "");

                    return cmd.ExecuteNonQuery() > 0;
                }
            }
        }


        /// <summary>
        /// Saves a batch of trades and optionally links them to a supervision log, all in one
        /// transaction. Each item's DocumentNumber is rebuilt from the prefix, a fixed category
        /// text and its DocumentSeq, and newly inserted items receive their CLTradeId in place on
        /// the caller's objects. On success it returns true; on any exception every write is rolled
        /// back, ids assigned during this call are cleared, and false is returned without
        /// rethrowing. A null or empty list returns false before any connection is opened.
        /// </summary>
        public bool SaveTradeWithLogTransaction(List<TradeItemModel> items, bool addToLog, string logPrefix = null)
        {
            // Same normalization as in SaveTradeItem, so dates written here and the log lookup
            // date share the yyyy-MM-dd form for parseable input.
            string ToShortDate(string val)
            {
                if (string.IsNullOrWhiteSpace(val)) return "";
                if (!DateTime.TryParse(val, out DateTime dt)) return val;
                return dt.ToString("yyyy-MM-dd");
            }

            if (items == null || !items.Any()) return false;
            string todayStr = DateTime.Now.ToString("yyyy-MM-dd");

            using (var conn = new SqliteConnection(_connectionString))
            {
                conn.Open();
                // When no prefix is supplied, or the value "DOC" is passed, the prefix is read
                // from the first Setup row before the transaction starts. The fixed fallback
                // applies only when Setup has no row; a NULL column comes back as DBNull, whose
                // ToString gives an empty prefix instead.
                if (string.IsNullOrEmpty(logPrefix) || logPrefix == "DOC")
                {
                    using (var cmd = new SqliteCommand("SELECT DocumentNumberPrefix FROM Setup LIMIT 1", conn))
                    {
                        logPrefix = cmd.ExecuteScalar()?.ToString() ?? "샘플사무소";
                    }
                }

                // Everything from the first trade write to the last mapping insert shares this
                // transaction, so a failure halfway through the batch leaves neither trades, a new
                // log nor mappings behind.
                using (var transaction = conn.BeginTransaction())
                {
                    // Records only the items whose id was assigned in this call; after a rollback
                    // those ids no longer exist in the database, while updated items keep their
                    // original ids.
                    var inserted = new List<TradeItemModel>();
                    try
                    {
                        foreach (var item in items)
                        {
                            // 1. 개별 건 저장 (공종 점검 리스트)
                            string category = "공종";
                            // The D3 format pads to at least three digits: prefix "ABC" with
                            // DocumentSeq 7 gives "ABC-<category>-007", and a sequence of 1234
                            // keeps all four digits. The caller must supply DocumentSeq, since
                            // nothing here assigns it.
                            string docNum = $"{logPrefix}-{category}-{item.DocumentSeq:D3}";

                            // Unlike SaveTradeItem, the INSERT carries DocumentSeq and ends with
                            // SELECT last_insert_rowid(), so ExecuteScalar returns the new row id;
                            // the UPDATE also rewrites DocumentNumber and DocumentSeq.
                            string sql = (item.CLTradeId == null || item.CLTradeId <= 0) ?
                                @"INSERT INTO CLTrade (
                            ProjectId, DongId, ChecklistItemTradeId, IssuedDate, FloorInfo, Location, 
                            Category, IsCompliant, ActionRequired, DocumentNumber, DocumentSeq, 
                            SupervisionTypeId, DisciplineId, SubDisciplineId, WorkTypeId, 
                            StandardReference, ContractorInspectionDate, SupervisorInspectionDate, 
                            DisciplineManagerName, DisciplineSupervisorName, IsDeleted, 
                            CreatedDate, ModifiedDate) 
                        VALUES (
                            @ProjectId, @DongId, @ItemId, @IssuedDate, @FloorInfo, @Location, 
                            @Category, @Status, @Remark, @DocNum, @DocumentSeq, 
                            @SupervisionTypeId, @DisciplineId, @SubDisciplineId, @WorkTypeId, 
                            @StandardReference, @ContractorDate, @SupervisorDate, 
                            @ManagerName, @AssistantName, 0, 
                            @Today, @Today); 
                        SELECT last_insert_rowid();"
                                : @"UPDATE CLTrade SET 
                            IssuedDate=@IssuedDate, DongId=@DongId, FloorInfo=@FloorInfo, Location=@Location, 
                            IsCompliant=@Status, ActionRequired=@Remark, DocumentNumber=@DocNum, 
                            DocumentSeq=@DocumentSeq, Category=@Category,
                            SupervisionTypeId=@SupervisionTypeId, DisciplineId=@DisciplineId, 
                            SubDisciplineId=@SubDisciplineId, WorkTypeId=@WorkTypeId, 
                            StandardReference=@StandardReference, 
                            ContractorInspectionDate=@ContractorDate, SupervisorInspectionDate=@SupervisorDate,
                            DisciplineManagerName=@ManagerName, DisciplineSupervisorName=@AssistantName, 
                            ModifiedDate=@Today 
                        WHERE CLTradeId=@CLTradeId";

                            // The command is enlisted in the transaction, so its write is undone
                            // together with the rest of the batch on rollback.
                            using (var cmd = new SqliteCommand(sql, conn, transaction))
                            {
                                if (item.CLTradeId > 0) cmd.Parameters.AddWithValue("@CLTradeId", item.CLTradeId.Value);
                                cmd.Parameters.AddWithValue("@ProjectId", item.ProjectId);
                                cmd.Parameters.AddWithValue("@DongId", item.DongId);
                                cmd.Parameters.AddWithValue("@ItemId", item.ItemId);
                                cmd.Parameters.AddWithValue("@IssuedDate", ToShortDate(item.IssuedDate));
                                cmd.Parameters.AddWithValue("@ContractorDate", ToShortDate(item.ContractorCheckDate));
                                cmd.Parameters.AddWithValue("@SupervisorDate", ToShortDate(item.SupervisorCheckDate));
                                cmd.Parameters.AddWithValue("@Today", todayStr);
                                cmd.Parameters.AddWithValue("@FloorInfo", item.FloorInfo ?? "");
                                cmd.Parameters.AddWithValue("@Location", item.Location ?? "");
                                cmd.Parameters.AddWithValue("@Status", item.ResultStatus ?? (object)DBNull.Value);
                                cmd.Parameters.AddWithValue("@Remark", item.Remark ?? "");
                                cmd.Parameters.AddWithValue("@DocNum", docNum);
                                cmd.Parameters.AddWithValue("@DocumentSeq", item.DocumentSeq);
                                cmd.Parameters.AddWithValue("@Category", category);
                                cmd.Parameters.AddWithValue("@SupervisionTypeId", item.SupervisionTypeId);
                                cmd.Parameters.AddWithValue("@DisciplineId", item.DisciplineId);
                                cmd.Parameters.AddWithValue("@SubDisciplineId", item.SubDisciplineId);
                                cmd.Parameters.AddWithValue("@WorkTypeId", item.WorkTypeId);
                                cmd.Parameters.AddWithValue("@StandardReference", item.StandardReference ?? "");
                                cmd.Parameters.AddWithValue("@ManagerName", item.ManagerName ?? "");
                                cmd.Parameters.AddWithValue("@AssistantName", item.AssistantName ?? "");

                                // Updates only need the row-count-free ExecuteNonQuery; inserts
                                // return the new rowid as an Int64, which Convert.ToInt32 narrows
                                // before it is stored on the item.
                                if (item.CLTradeId > 0) cmd.ExecuteNonQuery();
                                else { item.CLTradeId = Convert.ToInt32(cmd.ExecuteScalar()); inserted.Add(item); }
                            }
                        }

                        // 2. 감리일지 연동
                        if (addToLog)
                        {
                            // The first item alone decides the project, issue date and dong of the
                            // log, so every item in the batch is linked to that one log even if
                            // its own IssuedDate differs.
                            var first = items.First();
                            string issuedDate = ToShortDate(first.IssuedDate);

                            // 먼저 시도: 날짜로 검색
                            int logId = GetExistingLogId(conn, transaction, first.ProjectId, issuedDate);

                            // 없으면 새로 생성 (트랜잭션 내부이므로 반드시 conn, transaction을 넘겨야 함)
                            if (logId <= 0)
                            {
                                // The next log number is one past the highest DocumentSeq among
                                // the project's live logs: with a maximum of 12 the new log gets
                                // 13 and a document number ending in "-013"; with no live logs it
                                // starts at 1.
                                int nextSeq = GetMaxLogDocumentSeqInTrans(conn, transaction, first.ProjectId) + 1;
                                string logDocName = "일지";
                                string logDocNum = $"{logPrefix}-{logDocName}-{nextSeq:D3}";
                                // EnsureSupervisionLog returns an existing live log with the same
                                // project, date, dong and sequence if one exists, and inserts a
                                // new one only otherwise.
                                logId = EnsureSupervisionLog(conn, transaction, first.ProjectId, issuedDate, first.DongId, nextSeq, logDocNum);
                            }

                            // Every item of the batch, updated or inserted, gets a mapping row;
                            // INSERT OR IGNORE makes a constraint conflict on a mapping row skip
                            // that row instead of aborting the batch.
                            foreach (var item in items)
                            {
                                using (var logCmd = new SqliteCommand(@"INSERT OR IGNORE INTO SupervisionLogCLTrade 
                        (SupervisionLogId, CLTradeId, FloorInfo, Location, IsDeleted, CreatedAt, UpdatedAt) 
                        VALUES (@LogId, @TradeId, @Floor, @Loc, 0, @Today, @Today)", conn, transaction))
                                {
                                    logCmd.Parameters.AddWithValue("@LogId", logId);
                                    logCmd.Parameters.AddWithValue("@TradeId", item.CLTradeId);
                                    logCmd.Parameters.AddWithValue("@Floor", item.FloorInfo ?? "");
                                    logCmd.Parameters.AddWithValue("@Loc", item.Location ?? "");
                                    logCmd.Parameters.AddWithValue("@Today", todayStr);
                                    logCmd.ExecuteNonQuery();
                                }
                            }
                        }

                        transaction.Commit();
                        return true;
                    }
                    catch (Exception)
                    {
                        // Rollback discards every CLTrade insert and update, any newly created log
                        // and all mapping rows from this call; the exception itself is swallowed,
                        // so callers only see false.
                        transaction.Rollback();
                        // 되돌린 행의 ID를 지워 다시 저장할 때 새로 추가되게 함
                        inserted.ForEach(i => i.CLTradeId = null);
                        return false;
                    }
                }
            }
        }

        /// <summary>
        /// Finds a live log for a project by exact IssuedDate text, ignoring dong and sequence; a
        /// NULL IsDeleted counts as live here. When several logs share the date, LIMIT 1 returns
        /// whichever SQLite reads first. The trans argument may be null for a standalone lookup.
        /// </summary>
        public int GetExistingLogId(SqliteConnection conn, SqliteTransaction trans, int projectId, string date)
        {
            // 삭제된 건은 검색되지 않게 함
            string sql = @"SELECT LogId FROM SupervisionLog 
                  WHERE ProjectId=@pId AND IssuedDate=@date 
                  AND (IsDeleted=0 OR IsDeleted IS NULL) 
                  LIMIT 1";

            using (var cmd = new SqliteCommand(sql, conn, trans))
            {
                cmd.Parameters.AddWithValue("@pId", projectId);
                cmd.Parameters.AddWithValue("@date", date);
                var result = cmd.ExecuteScalar();
                // A missing row and a NULL LogId both map to 0, which callers treat as no log.
                return result != null && result != DBNull.Value ? Convert.ToInt32(result) : 0;
            }
        }

        /// <summary>
        /// Standalone form of the lookup for callers without an open transaction; it opens a
        /// connection just for this query.
        /// </summary>
        public int GetExistingLogId(int projectId, string date)
        {
            using (var conn = new SqliteConnection(_connectionString))
            {
                conn.Open();
                return GetExistingLogId(conn, null, projectId, date);
            }
        }

        /// <summary>
        /// Adds the trades of the selected groups to a log the caller already has, inside one
        /// transaction, and returns false after a rollback if any insert throws. The log id is not
        /// checked here, so the caller must pass the id of a log that exists.
        /// </summary>
        public bool AppendTradesToExistingLog(int existingLogId, List<TradeGroupModel> selectedGroups)
        {
            string today = DateTime.Now.ToString("yyyy-MM-dd");
            using (var conn = new SqliteConnection(_connectionString))
            {
                conn.Open();
                using (var transaction = conn.BeginTransaction())
                {
                    try
                    {
                        ExecuteMapping(conn, transaction, existingLogId, selectedGroups, today);
                        transaction.Commit();
                        return true;
                    }
                    catch
                    {
                        transaction.Rollback();
                        return false;
                    }
                }
            }
        }

        /// <summary>
        /// For each trade id, copies FloorInfo and Location from the live CLTrade row into a new
        /// mapping row. A deleted or missing trade makes the SELECT produce no row, so nothing is
        /// inserted for it, and INSERT OR IGNORE skips rows that conflict with a constraint. A null
        /// group list does nothing; a group with a null TradeIdList throws, which the caller turns
        /// into a rollback.
        /// </summary>
        private void ExecuteMapping(SqliteConnection conn, SqliteTransaction trans, int logId, List<TradeGroupModel> selectedGroups, string today)
        {
            if (selectedGroups == null) return;

            foreach (var group in selectedGroups)
            {
                foreach (int tradeId in group.TradeIdList)
                {
                    string insertMappingSql = @"
                INSERT OR IGNORE INTO SupervisionLogCLTrade 
                (SupervisionLogId, CLTradeId, FloorInfo, Location, IsDeleted, CreatedAt, UpdatedAt) 
                SELECT @LogId, CLTradeId, FloorInfo, Location, 0, @Today, @Today
                FROM CLTrade WHERE CLTradeId = @TradeId AND IsDeleted = 0";

                    using (var mapCmd = new SqliteCommand(insertMappingSql, conn, trans))
                    {
                        mapCmd.Parameters.AddWithValue("@LogId", logId);
                        mapCmd.Parameters.AddWithValue("@TradeId", tradeId);
                        mapCmd.Parameters.AddWithValue("@Today", today);
                        mapCmd.ExecuteNonQuery();
                    }
                }
            }
        }
        /// <summary>
        /// Gives the highest DocumentSeq among the project's live logs (0 when there are none)
        /// using the caller's transaction, so the read sees rows written earlier in that same
        /// transaction.
        /// </summary>
        private int GetMaxLogDocumentSeqInTrans(SqliteConnection conn, SqliteTransaction trans, int projectId)
        {
            using (var cmd = new SqliteCommand("SELECT IFNULL(MAX(DocumentSeq), 0) FROM SupervisionLog WHERE ProjectId = @pId AND (IsDeleted = 0 OR IsDeleted IS NULL)", conn, trans))
            {
                cmd.Parameters.AddWithValue("@pId", projectId);
                var result = cmd.ExecuteScalar();
                return (result == null || result == DBNull.Value) ? 0 : Convert.ToInt32(result);
            }
        }

        /// <summary>
        /// Returns the id of a live log matching project, date, dong and document sequence, or
        /// inserts one and returns its new id. Only IsDeleted = 0 counts as live in this check,
        /// unlike GetExistingLogId, which also accepts NULL.
        /// </summary>
        private int EnsureSupervisionLog(SqliteConnection conn, SqliteTransaction trans, int projectId, string date, int dongId, int documentSeq, string docNum)
        {
            // 1. 이미 존재하는 로그가 있는지 확인
            string checkSql = @"SELECT LogId FROM SupervisionLog 
                        WHERE ProjectId = @pId 
                          AND IssuedDate = @date 
                          AND DongId = @dongId 
                          AND DocumentSeq = @seq 
                          AND IsDeleted = 0 
                        LIMIT 1";

            using (var cmd = new SqliteCommand(checkSql, conn, trans))
            {
                cmd.Parameters.AddWithValue("@pId", projectId);
                cmd.Parameters.AddWithValue("@date", date);
                cmd.Parameters.AddWithValue("@dongId", dongId);
                cmd.Parameters.AddWithValue("@seq", documentSeq);

                var val = cmd.ExecuteScalar();
                if (val != null && val != DBNull.Value) return Convert.ToInt32(val);
            }

            // The new log starts with only identity and numbering fields; Weather, SpecialNote and
            // IssueAndAction are left for UpdateSupervisionLogContent. CreatedAt uses SQLite's
            // local-time clock, not the application's.
            string insertSql = @"INSERT INTO SupervisionLog (
                            ProjectId, IssuedDate, DongId, DocumentSeq, DocumentNumber, CreatedAt, IsDeleted
                        ) VALUES (
                            @pId, @date, @dongId, @seq, @docNum, datetime('now', 'localtime'), 0
                        );
                        SELECT last_insert_rowid();";

            using (var cmd = new SqliteCommand(insertSql, conn, trans))
            {
                cmd.Parameters.AddWithValue("@pId", projectId);
                cmd.Parameters.AddWithValue("@date", date);
                cmd.Parameters.AddWithValue("@dongId", dongId);
                cmd.Parameters.AddWithValue("@seq", documentSeq);
                cmd.Parameters.AddWithValue("@docNum", docNum);

                // last_insert_rowid() in the same command text returns the id of the row just
                // inserted on this connection.
                return Convert.ToInt32(cmd.ExecuteScalar());
            }
        }

        // 날짜 및 공종 그룹 조회 (쿼리 단계 필터링)
        public List<TradeGroupModel> GetUnmappedTradeGroups(int projectId)
        {
            // Groups live trades of a project that have no live mapping row by issue date,
            // discipline and sub-discipline, with the item count and the trade ids of each group.
            // Mapping rows flagged deleted, including those flagged by DeleteSupervisionLog, no
            // longer hold a trade back, so trades from a deleted log show up here again. Groups
            // come newest date first, then by discipline name. DongId is not assigned on these
            // groups.
            var list = new List<TradeGroupModel>();
            using (var conn = new SqliteConnection(_connectionString))
            {
                try
                {
                    conn.Open();

                    // SQL 분석: 
                    // 1. 아직 매핑되지 않은 항목만 대상으로 합니다.
                    // 2. (중요) "어떤 로그라도 매핑되어 있지 않은 것"이 아니라, 
                    //    "유효한(IsDeleted=0) 로그에 매핑되지 않은 것"만 가져옵니다.
                    string sql = @"
                SELECT 
                    ct.IssuedDate,
                    ct.DisciplineId,
                    d.DisciplineName,
                    ct.SubDisciplineId,
                    IFNULL(sd.SubDisciplineName, '') as SubDisciplineName,
                    COUNT(*) as ItemCount,
                    GROUP_CONCAT(ct.CLTradeId) as TradeIds
                FROM CLTrade ct
                JOIN Discipline d ON ct.DisciplineId = d.DisciplineId
                LEFT JOIN SubDiscipline sd ON ct.SubDisciplineId = sd.SubDisciplineId
                WHERE ct.ProjectId = @ProjectId 
                  AND ct.IsDeleted = 0
                  AND ct.CLTradeId NOT IN (
                      SELECT CLTradeId FROM SupervisionLogCLTrade 
                      WHERE IsDeleted = 0 OR IsDeleted IS NULL
                  )
                GROUP BY ct.IssuedDate, ct.DisciplineId, ct.SubDisciplineId
                ORDER BY ct.IssuedDate DESC, d.DisciplineName ASC";

                    using (var cmd = new SqliteCommand(sql, conn))
                    {
                        cmd.Parameters.AddWithValue("@ProjectId", projectId);
                        using (var reader = cmd.ExecuteReader())
                        {
                            while (reader.Read())
                            {
                                // Columns 0 to 6 are read without NULL checks, so every grouped
                                // trade needs an IssuedDate, a SubDisciplineId and a discipline
                                // name. GROUP_CONCAT joins ids with its default comma separator in
                                // no guaranteed order: a group of three trades yields text such as
                                // "4,9,15", which Split and int.Parse turn into 4, 9 and 15.
                                list.Add(new TradeGroupModel
                                {
                                    IssuedDate = reader.GetString(0),
                                    DisciplineId = reader.GetInt32(1),
                                    DisciplineName = reader.GetString(2),
                                    SubDisciplineId = reader.GetInt32(3),
                                    SubDisciplineName = reader.GetString(4),
                                    ItemCount = reader.GetInt32(5),
                                    TradeIdList = reader.GetString(6).Split(',').Select(id => int.Parse(id)).ToList()
                                });
                            }
                        }
                    }
                }
                catch (Exception) { throw; } // ViewModel에서 처리
            }
            return list;
        }

        /// <summary>
        /// Finds or creates the log for a project and date, then attaches the selected trades to
        /// it, all in one transaction. docNumber and docSeq are used only when no live log exists
        /// for that date; an existing log keeps its own numbering. Returns true on commit and false
        /// after a rollback on any exception.
        /// </summary>
        public bool CreateLogWithMapping(int projectId, string manualDate, List<TradeGroupModel> selectedGroups, string docNumber, int docSeq)
        {
            string today = DateTime.Now.ToString("yyyy-MM-dd");

            using (var conn = new SqliteConnection(_connectionString))
            {
                conn.Open();
                using (var transaction = conn.BeginTransaction())
                {
                    try
                    {
                        int logId = GetExistingLogId(conn, transaction, projectId, manualDate);

                        // 로그가 없다면 새로 생성
                        if (logId <= 0)
                        {
                            // The dong comes from the first selected group's DongId, whatever the
                            // caller set there, and 0 when there are no groups.
                            int targetDongId = selectedGroups?.FirstOrDefault()?.DongId ?? 0;
                            logId = EnsureSupervisionLog(conn, transaction, projectId, manualDate, targetDongId, docSeq, docNumber);
                        }

                        // 선택된 공종들을 로그에 매핑
                        if (selectedGroups != null && selectedGroups.Any())
                        {
                            foreach (var group in selectedGroups)
                            {
                                foreach (int tradeId in group.TradeIdList)
                                {
                                    // Any mapping of this trade to this log is hard-deleted first,
                                    // so the plain INSERT below never adds a second row for the
                                    // pair and the mapping gets fresh FloorInfo, Location and
                                    // timestamps from the trade. Mappings of the same trade to
                                    // other logs are not touched.
                                    string delSql = "DELETE FROM SupervisionLogCLTrade WHERE SupervisionLogId=@LogId AND CLTradeId=@TradeId";
                                    using (var delCmd = new SqliteCommand(delSql, conn, transaction))
                                    {
                                        delCmd.Parameters.AddWithValue("@LogId", logId);
                                        delCmd.Parameters.AddWithValue("@TradeId", tradeId);
                                        delCmd.ExecuteNonQuery();
                                    }

                                    // 새 매핑 데이터 삽입
                                    string insertSql = @"
                                INSERT INTO SupervisionLogCLTrade 
                                (SupervisionLogId, CLTradeId, FloorInfo, Location, IsDeleted, CreatedAt, UpdatedAt) 
                                SELECT @LogId, CLTradeId, FloorInfo, Location, 0, @Today, @Today
                                FROM CLTrade 
                                WHERE CLTradeId = @TradeId AND IsDeleted = 0";

                                    using (var mapCmd = new SqliteCommand(insertSql, conn, transaction))
                                    {
                                        mapCmd.Parameters.AddWithValue("@LogId", logId);
                                        mapCmd.Parameters.AddWithValue("@TradeId", tradeId);
                                        mapCmd.Parameters.AddWithValue("@Today", today);
                                        mapCmd.ExecuteNonQuery();
                                    }
                                }
                            }
                        }

                        transaction.Commit();
                        return true;
                    }
                    catch (Exception)
                    {
                        transaction.Rollback();
                        return false;
                    }
                }
            }
        }


        /// <summary>
        /// Returns the dong's name and floor counts, or null when no row matches; all four columns
        /// must be non-NULL for a found row.
        /// </summary>
        public DongInfoModel GetDongDetail(int dongId)
        {
            using (var conn = new SqliteConnection(_connectionString))
            {
                conn.Open();
                string sql = "SELECT DongId, DongName, BasementFloors, GroundFloors FROM DongInfo WHERE DongId = @DongId";
                using (var cmd = new SqliteCommand(sql, conn))
                {
                    cmd.Parameters.AddWithValue("@DongId", dongId);
                    using (var reader = cmd.ExecuteReader())
                    {
                        if (reader.Read())
                        {
                            return new DongInfoModel
                            {
                                DongId = reader.GetInt32(0),
                                DongName = reader.GetString(1),
                                BasementFloors = reader.GetInt32(2),
                                GroundFloors = reader.GetInt32(3)
                            };
                        }
                    }
                }
            }
            return null;
        }


        /// <summary>
        /// Soft delete: the row stays in CLTrade with IsDeleted = 1. Its mapping rows are not
        /// changed, but the queries here that join CLTrade with IsDeleted = 0 stop showing it. The
        /// result is false only when no row has that id; an already deleted row still counts as
        /// affected.
        /// </summary>
        public bool DeleteTradeItem(int clTradeId)
        {
            using (var conn = new SqliteConnection(_connectionString))
            {
                conn.Open();
                string sql = "UPDATE CLTrade SET IsDeleted = 1 WHERE CLTradeId = @id";
                using (var cmd = new SqliteCommand(sql, conn))
                {
                    cmd.Parameters.AddWithValue("@id", clTradeId);
                    return cmd.ExecuteNonQuery() > 0;
                }
            }
        }


        /// <summary>
        /// Returns the live supervision type name, or null when the id is unknown, the type is
        /// deleted, or any exception occurs, since the catch block swallows everything. A NULL name
        /// becomes an empty string through DBNull's ToString.
        /// </summary>
        public string GetSupervisionTypeName(int typeId)
        {
            string sql = "SELECT SupervisionType FROM SupervisionType WHERE Id = @id AND IsDeleted = 0";

            try
            {
                using (var conn = new SqliteConnection(_connectionString))
                {
                    conn.Open();

                    using (var cmd = new SqliteCommand(sql, conn))
                    {
                        cmd.Parameters.AddWithValue("@id", typeId);

                        var result = cmd.ExecuteScalar();
                        if (result != null)
                        {
                            return result.ToString();
                        }
                    }
                }
            }
            catch (Exception)
            {
            }

            return null;
        }

        /// <summary>시공사 총괄책임자 조회</summary>
        public string GetContractorResponsiblePerson(int projectId)
        {
            // Same selection as the contractor subquery in GetTradeItemsByProjectId: the live
            // contractor with the lowest Id. The fixed fallback text is returned only when there
            // is no such row.
            string sql = @"
        SELECT ResponsiblePerson 
        FROM Contractors 
        WHERE ProjectId = @pId AND IsDeleted = 0 
        ORDER BY Id LIMIT 1";

            return ExecuteScalarQuery(sql, projectId) ?? "정보 없음";
        }

        /// <summary>메인 공사명(MainDiscipline) 리스트 조회</summary>
        public List<string> GetMainCategoryNames()
        {
            // Returns the name of every MainDiscipline row with no IsDeleted filter and no ORDER
            // BY, so the order is whatever SQLite returns.
            var list = new List<string>();
            using (var conn = new SqliteConnection(_connectionString))
            {
                conn.Open();
                string sql = "SELECT MainDisciplineName FROM MainDiscipline";
                using (var cmd = new SqliteCommand(sql, conn))
                using (var reader = cmd.ExecuteReader())
                {
                    while (reader.Read()) list.Add(reader.GetString(0));
                }
            }
            return list;
        }

        /// <summary>공종명을 통해 DisciplineId(순환골재 등) 조회</summary>
        public int GetDisciplineIdByName(string name)
        {
            // Exact-name lookup; an unknown name returns 0, and duplicate names resolve to the
            // first row SQLite returns.
            using (var conn = new SqliteConnection(_connectionString))
            {
                conn.Open();
                var cmd = new SqliteCommand("SELECT DisciplineId FROM Discipline WHERE DisciplineName = @name", conn);
                cmd.Parameters.AddWithValue("@name", name);
                object result = cmd.ExecuteScalar();
                return result != null ? Convert.ToInt32(result) : 0;
            }
        }

        /// <summary>책임자 드롭다운을 위한 전체 책임자 성함 리스트 조회</summary>
        public List<string> GetDisciplineManagers(int projectId)
        {
            // Collects distinct manager names from all live discipline managers of any live
            // contractor in the project, for a selection list; the order is not defined.
            var list = new List<string>();
            using (var conn = new SqliteConnection(_connectionString))
            {
                conn.Open();
                string sql = @"
        SELECT DISTINCT ManagerName 
        FROM DisciplineManagers 
        WHERE ContractorId IN (SELECT Id FROM Contractors WHERE ProjectId = @pId AND IsDeleted = 0)
          AND IsDeleted = 0";
                using (var cmd = new SqliteCommand(sql, conn))
                {
                    cmd.Parameters.AddWithValue("@pId", projectId);
                    using (var reader = cmd.ExecuteReader())
                    {
                        while (reader.Read()) list.Add(reader.GetString(0));
                    }
                }
            }
            return list;
        }
        // --- 책임자 및 건축사보 관련 추가 메서드 ---

        /// <summary>공사관리 책임건축사(Supervisors) 성함 조회</summary>
        public string GetSupervisorName(int projectId)
        {
            // Same selection as the supervisor subquery in GetTradeItemsByProjectId, with the same
            // fixed fallback when there is no live supervisor.
            string sql = @"
        SELECT ResponsiblePerson 
        FROM Supervisors 
        WHERE ProjectId = @pId AND IsDeleted = 0 
        ORDER BY Id LIMIT 1";

            return ExecuteScalarQuery(sql, projectId) ?? "정보 없음";
        }

        /// <summary>콤보박스용 건축사보 리스트 조회 (중복 제거)</summary>
        public List<string> GetDisciplineSupervisors(int projectId)
        {
            // Distinct names of live discipline supervisors for the project, in no defined order.
            var list = new List<string>();
            using (var conn = new SqliteConnection(_connectionString))
            {
                conn.Open();
                string sql = @"
        SELECT DISTINCT SupervisorName 
        FROM DisciplineSupervisors 
        WHERE ProjectId = @pId AND IsDeleted = 0";
                using (var cmd = new SqliteCommand(sql, conn))
                {
                    cmd.Parameters.AddWithValue("@pId", projectId);
                    using (var reader = cmd.ExecuteReader())
                    {
                        while (reader.Read()) list.Add(reader.GetString(0));
                    }
                }
            }
            return list;
        }

        /// <summary>단일 스칼라 쿼리 실행 유틸리티</summary>
        private string ExecuteScalarQuery(string sql, int pId)
        {
            // Binds only @pId, so any SQL passed in must use exactly that parameter name. It
            // returns null when no row exists, which lets callers apply a fallback with ??; a NULL
            // column value yields an empty string instead and bypasses that fallback.
            using (var conn = new SqliteConnection(_connectionString))
            {
                conn.Open();
                var cmd = new SqliteCommand(sql, conn);
                cmd.Parameters.AddWithValue("@pId", pId);
                return cmd.ExecuteScalar()?.ToString();
            }
        }

        /// <summary>
        /// Builds a three-level tree (main discipline, discipline, sub-discipline) from the live
        /// master checklist items, where Count marks whether the project has live trades under a
        /// branch. Leaf counts are 0 or 1, and parents sum their children. For example, discipline
        /// A with sub x (trades present) and sub y (none) plus discipline B with no subs but trades
        /// present gives x=1, y=0, A=1, B=1 and the main node 2, so a main node's count is the
        /// number of branches with data, not the number of trades.
        /// </summary>
        public List<TradeTreeItem> GetTradeTreeMastersWithCount(int projectId)
        {
            var masters = new List<TradeTreeItem>();
            using (var conn = new SqliteConnection(_connectionString))
            {
                conn.Open();
                // The query returns one row per checklist item, so the same discipline and
                // sub-discipline repeat and the loop below merges them. LEFT JOINs from
                // MainDiscipline keep a main discipline that has no items; its discipline name
                // comes back empty and it becomes a childless node with count 0. HasData checks
                // the sub-discipline when there is one, and otherwise the discipline's trades that
                // have no sub-discipline.
                string sql = @"
    SELECT 
        m.MainDisciplineName,
        IFNULL(d.DisciplineName, '') AS DisciplineName,
        IFNULL(sd.SubDisciplineName, '') AS SubName,
        IFNULL(d.DisciplineId, 0) AS DisciplineId,
        IFNULL(sd.SubDisciplineId, 0) AS SubDisciplineId,
        CASE 
            WHEN sd.SubDisciplineId > 0 THEN
                EXISTS (SELECT 1 FROM CLTrade WHERE ProjectId = @projectId AND SubDisciplineId = sd.SubDisciplineId AND IsDeleted = 0)
            ELSE
                EXISTS (SELECT 1 FROM CLTrade WHERE ProjectId = @projectId AND DisciplineId = d.DisciplineId AND (SubDisciplineId IS NULL OR SubDisciplineId = 0) AND IsDeleted = 0)
        END AS HasData
    FROM MainDiscipline m
    LEFT JOIN ChecklistItemTrade ct ON m.MainDisciplineId = ct.MainDisciplineId AND ct.IsDeleted = 0
    LEFT JOIN Discipline d ON ct.DisciplineId = d.DisciplineId
    LEFT JOIN SubDiscipline sd ON ct.SubDisciplineId = sd.SubDisciplineId
    WHERE m.IsDeleted = 0 
      AND (d.IsDeleted = 0 OR d.IsDeleted IS NULL)
    ORDER BY m.MainDisciplineId, d.DisciplineId, sd.SubDisciplineId";

                using (var cmd = new SqliteCommand(sql, conn))
                {
                    cmd.Parameters.AddWithValue("@projectId", projectId);
                    using (var reader = cmd.ExecuteReader())
                    {
                        while (reader.Read())
                        {
                            string mainName = reader.GetString(0);
                            string midName = reader.GetString(1);
                            string subName = reader.GetString(2);
                            int midId = reader.GetInt32(3);
                            int subId = reader.GetInt32(4);
                            // EXISTS yields an integer 0 or 1, which GetBoolean reads as false or
                            // true.
                            bool hasData = reader.GetBoolean(5);

                            // Nodes are matched by name, not id, so two disciplines with the same
                            // name under one main discipline merge into one node that keeps the id
                            // of the first.
                            var mainNode = masters.FirstOrDefault(x => x.Name == mainName);
                            if (mainNode == null)
                            {
                                mainNode = new TradeTreeItem { Name = mainName, SubItems = new ObservableCollection<TradeTreeItem>() };
                                masters.Add(mainNode);
                            }

                            if (!string.IsNullOrEmpty(midName))
                            {
                                var midNode = mainNode.SubItems.FirstOrDefault(x => x.Name == midName);
                                if (midNode == null)
                                {
                                    midNode = new TradeTreeItem { Name = midName, Id = midId, SubItems = new ObservableCollection<TradeTreeItem>() };
                                    mainNode.SubItems.Add(midNode);
                                }

                                if (!string.IsNullOrWhiteSpace(subName))
                                {
                                    var subNode = midNode.SubItems.FirstOrDefault(x => x.Name == subName);
                                    if (subNode == null)
                                    {
                                        subNode = new TradeTreeItem { Name = subName, Id = subId };
                                        midNode.SubItems.Add(subNode);
                                    }
                                    // The flag is only ever raised: repeated rows for the same
                                    // sub-discipline carry the same EXISTS result, so setting 1
                                    // again changes nothing.
                                    if (hasData) subNode.Count = 1;
                                }
                                else if (hasData)
                                {
                                    midNode.Count = 1;
                                }
                            }
                        }

                        // Runs after all rows are read, because a discipline's children are only
                        // complete at that point.
                        foreach (var main in masters)
                        {
                            foreach (var mid in main.SubItems)
                            {
                                // A discipline with sub-disciplines takes the sum of their flags,
                                // which replaces any direct flag set for rows of it that had no
                                // sub-discipline; a discipline without children keeps its own 0 or
                                // 1.
                                if (mid.SubItems.Any()) mid.Count = mid.SubItems.Sum(s => s.Count);
                            }
                            main.Count = main.SubItems.Sum(m => m.Count);
                        }
                        return masters;
                    }
                }
            }
        }

        /// <summary>
        /// 해당 프로젝트의 동 리스트 조회
        /// </summary>
        public List<DongInfoModel> GetDongsByProjectId(int projectId)
        {
            // Live dongs of the project ordered by DongName as text, so names that contain numbers
            // sort by character: "10" comes before "2".
            var list = new List<DongInfoModel>();

            using (var conn = new SqliteConnection(_connectionString))
            {
                conn.Open();

                // DongId, ProjectId, DongName 순서대로 SELECT
                string sql = "SELECT DongId, ProjectId, DongName FROM DongInfo WHERE ProjectId = @ProjectId AND IsDeleted = 0 ORDER BY DongName";

                using (var cmd = new SqliteCommand(sql, conn))
                {
                    cmd.Parameters.AddWithValue("@ProjectId", projectId);
                    using (var reader = cmd.ExecuteReader())
                    {
                        while (reader.Read())
                        {
                            list.Add(new DongInfoModel
                            {
                                DongId = reader.GetInt32(0),      // Column 0
                                ProjectId = reader.GetInt32(1),   // Column 1
                                DongName = reader.GetString(2)    // Column 2
                            });
                        }
                    }
                }
            }
            return list;
        }

        /// <summary>
        /// [기존 항목 선택 팝업용] 마스터 점검항목 리스트 조회
        /// </summary>
        public List<ChecklistItemTrade> GetMasterItemsForSelect(int supervisionTypeId, int disciplineId, int? subDisciplineId)
        {
            // Loads master items for a selection popup. The sub-discipline filter is appended to
            // the SQL and its parameter is bound under the same condition; the two checks must
            // stay identical, or the command either carries an unused parameter or references
            // @subId without a value. The SupervisionTypeId and WorkTypeId columns are stored in
            // the properties named SupervisionType and WorkType, and they hold ids.
            var list = new List<ChecklistItemTrade>();
            using (var conn = new SqliteConnection(_connectionString))
            {
                conn.Open();

                string sql = @"
SELECT 
    ci.ItemId, 
    ci.SupervisionTypeId, 
    ci.DisciplineId, 
    ci.SubDisciplineId, 
    ci.WorkTypeId, 
    cc.ContentCategoryName, 
    ci.ReviewDetail
FROM ChecklistItemTrade ci
LEFT JOIN ContentCategory cc ON ci.ContentCategoryId = cc.ContentCategoryId
WHERE ci.SupervisionTypeId = @svId 
  AND ci.DisciplineId = @dId 
  AND ci.IsDeleted = 0";

                // Null, zero or negative sub-discipline ids leave the filter off, so every item of
                // the type and discipline is returned.
                if (subDisciplineId.HasValue && subDisciplineId.Value > 0)
                {
                    sql += " AND ci.SubDisciplineId = @subId";
                }

                sql += " ORDER BY ci.ItemId ASC";

                using (var cmd = new SqliteCommand(sql, conn))
                {
                    cmd.Parameters.AddWithValue("@svId", supervisionTypeId);
                    cmd.Parameters.AddWithValue("@dId", disciplineId);

                    if (subDisciplineId.HasValue && subDisciplineId.Value > 0)
                    {
                        cmd.Parameters.AddWithValue("@subId", subDisciplineId.Value);
                    }

                    using (var reader = cmd.ExecuteReader())
                    {
                        while (reader.Read())
                        {
                            list.Add(new ChecklistItemTrade
                            {
                                ItemId = reader.GetInt32(0),
                                SupervisionType = reader.IsDBNull(1) ? 0 : reader.GetInt32(1),
                                DisciplineId = reader.IsDBNull(2) ? 0 : reader.GetInt32(2),
                                SubDisciplineId = reader.IsDBNull(3) ? 0 : reader.GetInt32(3),
                                WorkType = reader.IsDBNull(4) ? 0 : reader.GetInt32(4),
                                CategoryName = reader.IsDBNull(5) ? "" : reader.GetString(5),
                                ReviewDetail = reader.IsDBNull(6) ? "" : reader.GetString(6)
                            });
                        }
                    }
                }
            }
            return list;
        }

        /// <summary>
        /// 프로젝트 ID로 감리 형태(SupervisionTypeId) 조회
        /// </summary>
        public int GetSupervisionTypeIdByProjectId(int projectId)
        {
            // Returns the project's supervision type id, or 0 when the project row does not exist.
            using (var conn = new SqliteConnection(_connectionString))
            {
                conn.Open();
                string sql = "SELECT SupervisionTypeId FROM Projects WHERE ProjectId = @pId";
                using (var cmd = new SqliteCommand(sql, conn))
                {
                    cmd.Parameters.AddWithValue("@pId", projectId);
                    var result = cmd.ExecuteScalar();
                    return result != null ? Convert.ToInt32(result) : 0;
                }
            }
        }

        /// <summary>
        /// 동 ID로 동 이름 조회
        /// </summary>
        public string GetDongNameById(int dongId)
        {
            // Returns an empty string when the dong id is unknown or its name is NULL.
            using (var conn = new SqliteConnection(_connectionString))
            {
                conn.Open();
                string sql = "SELECT DongName FROM DongInfo WHERE DongId = @id LIMIT 1";
                using (var cmd = new SqliteCommand(sql, conn))
                {
                    cmd.Parameters.AddWithValue("@id", dongId);
                    var result = cmd.ExecuteScalar();
                    return result?.ToString() ?? "";
                }
            }
        }

        /// <summary>
        /// Lists the trades mapped to a log through live mapping rows, with display text built in
        /// SQL. Discipline "A" with sub-discipline "B" becomes "A / B", and without a
        /// sub-discipline just "A"; the item name joins work type and category as "work &gt;
        /// category", with empty parts where a lookup is missing. Only IsDeleted = 0 counts as live
        /// for mappings here, whereas GetUnmappedTradeGroups also treats NULL as live. The work
        /// type is joined through the trade's own WorkTypeId.
        /// </summary>
        public List<SupervisionLogEditViewModel.LinkedTradeDto> GetLinkedTrades(int logId)
        {
            var list = new List<SupervisionLogEditViewModel.LinkedTradeDto>();
            using (var conn = new SqliteConnection(_connectionString))
            {
                conn.Open();
                string sql = @"
    SELECT 
        CASE 
            WHEN sd.SubDisciplineName IS NULL OR sd.SubDisciplineName = '' 
            THEN IFNULL(d.DisciplineName, '')
            ELSE IFNULL(d.DisciplineName, '') || ' / ' || sd.SubDisciplineName 
        END as DisciplineDisplay,
        IFNULL(w.WorkType, '') || ' > ' || IFNULL(cc.ContentCategoryName, '') as CheckItemName,
        IFNULL(cit.ReviewDetail, '') as CheckResult,
        t.CLTradeId,
        IFNULL(w.WorkType, '') as WorkType,
        t.DongId  -- CLTrade 테이블의 동 ID
    FROM SupervisionLogCLTrade slct
    JOIN CLTrade t ON slct.CLTradeId = t.CLTradeId
    LEFT JOIN Discipline d ON t.DisciplineId = d.DisciplineId
    LEFT JOIN SubDiscipline sd ON t.SubDisciplineId = sd.SubDisciplineId
    LEFT JOIN WorkType w ON t.WorkTypeId = w.Id
    LEFT JOIN ChecklistItemTrade cit ON t.ChecklistItemTradeId = cit.ItemId
    LEFT JOIN ContentCategory cc ON cit.ContentCategoryId = cc.ContentCategoryId
    WHERE slct.SupervisionLogId = @logId 
      AND t.IsDeleted = 0 
      AND slct.IsDeleted = 0";

                using (var cmd = new SqliteCommand(sql, conn))
                {
                    cmd.Parameters.AddWithValue("@logId", logId);
                    using (var reader = cmd.ExecuteReader())
                    {
                        while (reader.Read())
                        {
                            list.Add(new SupervisionLogEditViewModel.LinkedTradeDto
                            {
                                DisciplineDisplay = !reader.IsDBNull(0) ? reader.GetString(0) : "",
                                CheckItemName = !reader.IsDBNull(1) ? reader.GetString(1) : "",
                                CheckResult = !reader.IsDBNull(2) ? reader.GetString(2) : "",
                                CLTradeId = reader.GetInt32(3),
                                WorkType = !reader.IsDBNull(4) ? reader.GetString(4) : "",
                                DongId = reader.IsDBNull(5) ? 0 : reader.GetInt32(5) // 실제 CLTrade.DongId
                            });
                        }
                    }
                }
            }
            return list;
        }


        /// <summary>
        /// Returns the live free-text rows entered for a log, in no defined order; NULL columns
        /// become empty strings.
        /// </summary>
        public List<SupervisionLogEditViewModel.UserTradeModel> GetUserTrades(int logId)
        {
            var list = new List<SupervisionLogEditViewModel.UserTradeModel>();
            using (var conn = new SqliteConnection(_connectionString))
            {
                conn.Open();
                string sql = @"
            SELECT DisciplineAndSub, WorkAndCategory, ReviewDetail 
            FROM UserCLTrade 
            WHERE LogId = @logId AND IsDeleted = 0";

                using (var cmd = new SqliteCommand(sql, conn))
                {
                    cmd.Parameters.AddWithValue("@logId", logId);
                    using (var reader = cmd.ExecuteReader())
                    {
                        while (reader.Read())
                        {
                            list.Add(new SupervisionLogEditViewModel.UserTradeModel
                            {
                                DisciplineAndSub = reader.IsDBNull(0) ? "" : reader.GetString(0),
                                WorkAndCategory = reader.IsDBNull(1) ? "" : reader.GetString(1),
                                ReviewDetail = reader.IsDBNull(2) ? "" : reader.GetString(2)
                            });
                        }
                    }
                }
            }
            return list;
        }

        /// <summary>일지의 날씨, 특이사항, 지적사항 및 조치 수정</summary>
        public bool UpdateSupervisionLogContent(int logId, string weather, string specialNote, string issueAndAction)
        {
            // Null arguments are stored as empty strings. The result is false only when no log has
            // that id; the log's IsDeleted flag is not checked, so a deleted log can still be
            // edited through this method.
            using (var conn = new SqliteConnection(_connectionString))
            {
                conn.Open();
                string sql = @"UPDATE SupervisionLog SET Weather = @weather, SpecialNote = @note, IssueAndAction = @issue,
                                   UpdatedAt = datetime('now', 'localtime') WHERE LogId = @logId";
                using (var cmd = new SqliteCommand(sql, conn))
                {
                    cmd.Parameters.AddWithValue("@weather", weather ?? "");
                    cmd.Parameters.AddWithValue("@note", specialNote ?? "");
                    cmd.Parameters.AddWithValue("@issue", issueAndAction ?? "");
                    cmd.Parameters.AddWithValue("@logId", logId);
                    return cmd.ExecuteNonQuery() > 0;
                }
            }
        }

        /// <summary>일지의 직접 입력 항목 저장: 기존 행은 삭제 처리하고 주어진 행을 새로 넣음 (한 트랜잭션)</summary>
        public bool SaveUserTrades(int logId, List<SupervisionLogEditViewModel.UserTradeModel> rows)
        {
            // Replace-all semantics: every live row of the log is soft-deleted, then the given
            // rows are inserted, so a null or empty list leaves the log with no live user rows.
            // The transaction keeps the old rows live if any insert fails.
            string today = DateTime.Now.ToString("yyyy-MM-dd");
            using (var conn = new SqliteConnection(_connectionString))
            {
                conn.Open();
                using (var transaction = conn.BeginTransaction())
                {
                    try
                    {
                        using (var cmd = new SqliteCommand("UPDATE UserCLTrade SET IsDeleted = 1 WHERE LogId = @logId AND IsDeleted = 0", conn, transaction))
                        {
                            cmd.Parameters.AddWithValue("@logId", logId);
                            cmd.ExecuteNonQuery();
                        }

                        foreach (var row in rows ?? new List<SupervisionLogEditViewModel.UserTradeModel>())
                        {
                            using (var cmd = new SqliteCommand(@"INSERT INTO UserCLTrade (LogId, DisciplineAndSub, WorkAndCategory, ReviewDetail, IsDeleted, CreatedAt)
                                                                VALUES (@logId, @disc, @work, @detail, 0, @today)", conn, transaction))
                            {
                                cmd.Parameters.AddWithValue("@logId", logId);
                                cmd.Parameters.AddWithValue("@disc", row.DisciplineAndSub ?? "");
                                cmd.Parameters.AddWithValue("@work", row.WorkAndCategory ?? "");
                                cmd.Parameters.AddWithValue("@detail", row.ReviewDetail ?? "");
                                cmd.Parameters.AddWithValue("@today", today);
                                cmd.ExecuteNonQuery();
                            }
                        }

                        transaction.Commit();
                        return true;
                    }
                    catch
                    {
                        transaction.Rollback();
                        return false;
                    }
                }
            }
        }

        /// <summary>
        /// Returns weather options in WeatherId order; a NULL entry becomes an empty string so the
        /// list keeps one element per row.
        /// </summary>
        public List<string> GetWeatherList()
        {
            var list = new List<string>();
            using (var conn = new SqliteConnection(_connectionString))
            {
                conn.Open();
                string sql = "SELECT SkyCondition FROM WeatherInfo ORDER BY WeatherId";
                using (var cmd = new SqliteCommand(sql, conn))
                using (var reader = cmd.ExecuteReader())
                {
                    while (reader.Read()) list.Add(reader.IsDBNull(0) ? "" : reader.GetString(0));
                }
            }
            return list;
        }

        /// <summary>
        /// Returns one summary row per live log of the project, newest IssuedDate first, with the
        /// disciplines, sub-disciplines, floors and locations of its live mapped trades. Logs
        /// without live mappings still appear, with those summary fields empty.
        /// </summary>
        public List<LogItemModel> GetSupervisionLogList(int projectId)
        {
            var list = new List<LogItemModel>();

            using (var conn = new SqliteConnection(_connectionString))
            {
                conn.Open();

                // The first two CTEs group per log and name, so each name appears once per log; a
                // log with trades in disciplines A, A and B lists "A, B", in no guaranteed order.
                // GROUP_CONCAT with DISTINCT takes a single argument and uses the default comma
                // without a space, so floors read like "1F,2F" while discipline names use ", ".
                // Logs sharing an IssuedDate come back in no defined order.
                string sql = @"
WITH DistinctDisciplines AS (
    SELECT slc.SupervisionLogId AS LogId, d.DisciplineName
    FROM SupervisionLogCLTrade slc
    JOIN CLTrade ct ON slc.CLTradeId = ct.CLTradeId AND ct.IsDeleted = 0
    JOIN Discipline d ON ct.DisciplineId = d.DisciplineId
    WHERE slc.IsDeleted = 0
    GROUP BY slc.SupervisionLogId, d.DisciplineName
),
DistinctSubDisciplines AS (
    SELECT slc.SupervisionLogId AS LogId, sd.SubDisciplineName
    FROM SupervisionLogCLTrade slc
    JOIN CLTrade ct ON slc.CLTradeId = ct.CLTradeId AND ct.IsDeleted = 0
    JOIN SubDiscipline sd ON ct.SubDisciplineId = sd.SubDisciplineId
    WHERE slc.IsDeleted = 0
    GROUP BY slc.SupervisionLogId, sd.SubDisciplineName
),
LogLocationInfo AS (
    SELECT 
        slc.SupervisionLogId AS LogId,
        GROUP_CONCAT(DISTINCT slc.FloorInfo) AS Floors,
        GROUP_CONCAT(DISTINCT slc.Location) AS Locations
    FROM SupervisionLogCLTrade slc
    JOIN CLTrade ct ON slc.CLTradeId = ct.CLTradeId AND ct.IsDeleted = 0
    WHERE slc.IsDeleted = 0
    GROUP BY slc.SupervisionLogId
)
SELECT 
    sl.LogId, sl.IssuedDate, sl.Weather, sl.SpecialNote,
    sl.IssueAndAction, sl.DocumentNumber, sl.DocumentSeq,
    IFNULL((SELECT GROUP_CONCAT(d.DisciplineName, ', ') FROM DistinctDisciplines d WHERE d.LogId = sl.LogId), '') AS DisciplineNames,
    IFNULL((SELECT GROUP_CONCAT(sd.SubDisciplineName, ', ') FROM DistinctSubDisciplines sd WHERE sd.LogId = sl.LogId), '') AS SubDisciplineNames,
    IFNULL(loc.Floors, '') AS FloorInfo,
    IFNULL(loc.Locations, '') AS Location,
    sl.DongId  -- 컬럼 11
FROM SupervisionLog sl
LEFT JOIN LogLocationInfo loc ON sl.LogId = loc.LogId 
WHERE sl.ProjectId = @ProjectId AND sl.IsDeleted = 0
ORDER BY sl.IssuedDate DESC;";

                using (var cmd = new SqliteCommand(sql, conn))
                {
                    cmd.Parameters.AddWithValue("@ProjectId", projectId);
                    using (var reader = cmd.ExecuteReader())
                    {
                        while (reader.Read())
                        {
                            list.Add(new LogItemModel
                            {
                                LogId = reader.GetInt32(0),
                                IssuedDate = reader.IsDBNull(1) ? "" : reader.GetString(1),
                                Weather = reader.IsDBNull(2) ? "" : reader.GetString(2),
                                SpecialNote = reader.IsDBNull(3) ? "" : reader.GetString(3),
                                IssueAndAction = reader.IsDBNull(4) ? "" : reader.GetString(4),
                                DocumentNumber = reader.IsDBNull(5) ? "" : reader.GetString(5),
                                DocumentSeq = reader.IsDBNull(6) ? 0 : reader.GetInt32(6),
                                DisciplineName = reader.IsDBNull(7) ? "" : reader.GetString(7),      // 매핑된 데이터 기반
                                SubDisciplineName = reader.IsDBNull(8) ? "" : reader.GetString(8),   // 매핑된 데이터 기반
                                FloorInfo = reader.IsDBNull(9) ? "" : reader.GetString(9),
                                Location = reader.IsDBNull(10) ? "" : reader.GetString(10),
                                DongId = reader.IsDBNull(11) ? 0 : reader.GetInt32(11)
                            });
                        }
                    }
                }
            }
            return list;
        }


        /// <summary>
        /// Overwrites the number and sequence of one trade without checking IsDeleted and without
        /// reporting whether a row matched; an unknown id does nothing.
        /// </summary>
        public void UpdateTradeDocumentOrder(int clTradeId, string docNumber, int docSeq)
        {
            using (var conn = new SqliteConnection(_connectionString))
            {
                conn.Open();
                using (var cmd = conn.CreateCommand())
                {
                    cmd.CommandText = @"
        UPDATE CLTrade 
        SET DocumentNumber = @docNum, 
            DocumentSeq = @docSeq 
        WHERE CLTradeId = @id";

                    cmd.Parameters.AddWithValue("@docNum", docNumber);
                    cmd.Parameters.AddWithValue("@docSeq", docSeq);
                    cmd.Parameters.AddWithValue("@id", clTradeId);
                    cmd.ExecuteNonQuery();
                }
            }
        }

        /// <summary>
        /// 프로젝트 내 관리번호 순서의 최대값을 가져옵니다.
        /// </summary>
        public int GetMaxDocumentSeq(int projectId)
        {
            // Scans every trade of the project, soft-deleted ones included, so a number one past
            // this maximum cannot equal the sequence of any existing trade row, deleted or not. An
            // empty project yields 0. Exceptions are rethrown unchanged.
            string sql = "SELECT IFNULL(MAX(DocumentSeq), 0) FROM CLTrade WHERE ProjectId = @projectId";

            try
            {
                using (var conn = new SqliteConnection(_connectionString)) // 클래스 내 연결 문자열 필드 사용
                {
                    conn.Open();
                    using (var cmd = conn.CreateCommand())
                    {
                        cmd.CommandText = sql;
                        cmd.Parameters.AddWithValue("@projectId", projectId);

                        // 결과를 int로 변환하여 반환
                        return Convert.ToInt32(cmd.ExecuteScalar());
                    }
                }
            }
            catch (Exception)
            {
                throw; // 0을 돌려주면 문서번호가 중복됨
            }
        }
        /// <summary>
        /// Standalone form of the log sequence lookup; it counts only live logs, so a deleted log's
        /// highest number can be handed out again.
        /// </summary>
        public int GetMaxLogDocumentSeq(int projectId)
        {
            using (var conn = new SqliteConnection(_connectionString))
            {
                conn.Open();
                return GetMaxLogDocumentSeqInternal(conn, null, projectId);
            }
        }

        /// <summary>
        /// Returns 0 when the project has no live logs; trans may be null when no transaction is
        /// open.
        /// </summary>
        private int GetMaxLogDocumentSeqInternal(SqliteConnection conn, SqliteTransaction trans, int projectId)
        {
            using (var cmd = new SqliteCommand("SELECT IFNULL(MAX(DocumentSeq), 0) FROM SupervisionLog WHERE ProjectId = @pId AND (IsDeleted = 0 OR IsDeleted IS NULL)", conn, trans))
            {
                cmd.Parameters.AddWithValue("@pId", projectId);
                var result = cmd.ExecuteScalar();
                return (result == null || result == DBNull.Value) ? 0 : Convert.ToInt32(result);
            }
        }

        /// <summary>
        /// Overwrites the log's document number and sequence; false means no log has that id.
        /// </summary>
        public bool UpdateLogDocumentNumber(int logId, string docNum, int seq)
        {
            using (var conn = new SqliteConnection(_connectionString))
            {
                conn.Open();
                using (var cmd = new SqliteCommand("UPDATE SupervisionLog SET DocumentNumber = @docNum, DocumentSeq = @seq WHERE LogId = @id", conn))
                {
                    cmd.Parameters.AddWithValue("@docNum", docNum);
                    cmd.Parameters.AddWithValue("@seq", seq);
                    cmd.Parameters.AddWithValue("@id", logId);
                    return cmd.ExecuteNonQuery() > 0;
                }
            }
        }

        /// <summary>
        /// Soft-deletes a log together with its user rows and trade mappings in one transaction, so
        /// either all three are flagged or none is. Flagging the mappings releases the log's
        /// trades, which then reappear in GetUnmappedTradeGroups. The CLTrade rows themselves are
        /// left live. An unknown id still commits and returns true, because no step checks the
        /// affected row count.
        /// </summary>
        public bool DeleteSupervisionLog(int logId)
        {
            using (var conn = new SqliteConnection(_connectionString))
            {
                conn.Open();
                using (var transaction = conn.BeginTransaction())
                {
                    try
                    {
                        // 1. UserCLTrade (직접 입력 항목)
                        using (var cmd = new SqliteCommand("UPDATE UserCLTrade SET IsDeleted = 1 WHERE LogId = @Id", conn, transaction))
                        {
                            cmd.Parameters.AddWithValue("@Id", logId);
                            cmd.ExecuteNonQuery();
                        }

                        // 2. SupervisionLogCLTrade (불러온 항목 매핑)
                        using (var cmd = new SqliteCommand("UPDATE SupervisionLogCLTrade SET IsDeleted = 1 WHERE SupervisionLogId = @Id", conn, transaction))
                        {
                            cmd.Parameters.AddWithValue("@Id", logId);
                            cmd.ExecuteNonQuery();
                        }

                        // 3. SupervisionLog (일지 본체)
                        using (var cmd = new SqliteCommand("UPDATE SupervisionLog SET IsDeleted = 1 WHERE LogId = @Id", conn, transaction))
                        {
                            cmd.Parameters.AddWithValue("@Id", logId);
                            cmd.ExecuteNonQuery();
                        }

                        transaction.Commit();
                        return true;
                    }
                    catch
                    {
                        transaction.Rollback();
                        return false;
                    }
                }
            }
        }
    }
}
