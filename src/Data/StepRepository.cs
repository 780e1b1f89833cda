/*
 * Manages rounds of the step checklist in SQLite. A round is the set of CLStep rows sharing one
 * ProjectId and DocumentSeq, one row per master step item. CreateRound copies the matching master
 * items into a new round. GetRounds groups rows into one summary per DocumentSeq, and GetRoundRows
 * loads the rows behind one summary. SaveResults writes back only the result and action text.
 * DeleteRound soft-deletes every row of a round, and all reads skip deleted rows. Each method
 * opens and disposes its own connection.
 */
using System;
using System.Collections.Generic;
using Chicklist.Models;
using Microsoft.Data.Sqlite;

namespace Chicklist.Data
{
    /// <summary>
    /// 단계별 체크리스트(CLStep) 저장소.
    /// 한 차수(점검 회차) = 같은 프로젝트의 같은 DocumentSeq를 가진 CLStep 행들 (마스터 단계 항목당 한 행)
    /// </summary>
    public class StepRepository
    {
        /// <summary>
        /// The full connection string, used as given for every method.
        /// </summary>
        private readonly string _connectionString;

        public StepRepository(string connectionString)
        {
            // A null connection string fails here instead of at the first query.
            _connectionString = connectionString ?? throw new ArgumentNullException(nameof(connectionString));
        }

        // 프로젝트의 차수 목록 (문서번호 순)
        public List<StepRoundModel> GetRounds(int projectId)
        {
            var list = new List<StepRoundModel>();

            using var conn = new SqliteConnection(_connectionString);
            conn.Open();

            // Rows are grouped by DocumentSeq. MAX picks the number, stage, and period shared by
            // the round's rows, and COUNT(*) becomes ItemCount; for example, a round created from
            // 12 master items lists ItemCount 12. The LEFT JOIN keeps a round whose stage id has
            // no StageName row, and its StageName reads as "".
            string sql = @"
SELECT c.DocumentSeq, MAX(c.DocumentNumber), MAX(c.StageNameId), MAX(s.StageName),
       MAX(c.PeriodStart), MAX(c.PeriodEnd), COUNT(*)
FROM CLStep c
LEFT JOIN StageName s ON c.StageNameId = s.Id
WHERE c.ProjectId = @ProjectId AND c.IsDeleted = 0
GROUP BY c.DocumentSeq
ORDER BY c.DocumentSeq;";

            using var cmd = new SqliteCommand(sql, conn);
            cmd.Parameters.AddWithValue("@ProjectId", projectId);

            using var reader = cmd.ExecuteReader();
            while (reader.Read())
            {
                // Column ordinals follow the SELECT order above; reordering the query requires
                // updating these indexes.
                list.Add(new StepRoundModel
                {
                    DocumentSeq = reader.GetInt32(0),
                    DocumentNumber = reader.IsDBNull(1) ? "" : reader.GetString(1),
                    StageNameId = reader.GetInt32(2),
                    StageName = reader.IsDBNull(3) ? "" : reader.GetString(3),
                    PeriodStart = DbHelper.GetDateValue(reader[4]),
                    PeriodEnd = DbHelper.GetDateValue(reader[5]),
                    ItemCount = reader.GetInt32(6)
                });
            }

            return list;
        }

        // 한 차수의 점검 행 (항목 내용, 업무구분 포함)
        public List<StepRowModel> GetRoundRows(int projectId, int documentSeq)
        {
            var list = new List<StepRowModel>();

            using var conn = new SqliteConnection(_connectionString);
            conn.Open();

            // The inner JOIN drops any CLStep row whose ChecklistItemStepId has no
            // ChecklistItemStep match. The LEFT JOIN keeps items with no work type, whose
            // WorkTypeName reads as "".
            string sql = @"
SELECT c.CLStepId, c.ChecklistItemStepId, i.ReviewCategory, i.ReviewDetail, w.WorkType,
       c.IsCompliant, c.ActionRequired
FROM CLStep c
JOIN ChecklistItemStep i ON c.ChecklistItemStepId = i.ItemId
LEFT JOIN WorkType w ON i.WorkType = w.Id
WHERE c.ProjectId = @ProjectId AND c.DocumentSeq = @DocumentSeq AND c.IsDeleted = 0
ORDER BY c.CLStepId;";

            using var cmd = new SqliteCommand(sql, conn);
            cmd.Parameters.AddWithValue("@ProjectId", projectId);
            cmd.Parameters.AddWithValue("@DocumentSeq", documentSeq);

            using var reader = cmd.ExecuteReader();
            while (reader.Read())
            {
                // A NULL IsCompliant stays null, which StepRowModel shows as not yet checked.
                list.Add(new StepRowModel
                {
                    CLStepId = reader.GetInt32(0),
                    ChecklistItemStepId = reader.GetInt32(1),
                    ReviewCategory = reader.IsDBNull(2) ? "" : reader.GetString(2),
                    ReviewDetail = reader.IsDBNull(3) ? "" : reader.GetString(3),
                    WorkTypeName = reader.IsDBNull(4) ? "" : reader.GetString(4),
                    IsCompliant = reader.IsDBNull(5) ? null : reader.GetInt32(5),
                    ActionRequired = reader.IsDBNull(6) ? "" : reader.GetString(6)
                });
            }

            return list;
        }

        // 다음 문서 순번용 최대값 (삭제되지 않은 차수 기준)
        public int GetMaxDocumentSeq(int projectId)
        {
            using var conn = new SqliteConnection(_connectionString);
            conn.Open();

            // IFNULL turns "no rows" into 0. Deleted rounds are not counted, so after deleting the
            // highest round (say 3 of 1, 2, 3) this returns 2, and max + 1 gives 3 again.
            using var cmd = new SqliteCommand("SELECT IFNULL(MAX(DocumentSeq), 0) FROM CLStep WHERE ProjectId = @ProjectId AND IsDeleted = 0;", conn);
            cmd.Parameters.AddWithValue("@ProjectId", projectId);
            return Convert.ToInt32(cmd.ExecuteScalar());
        }

        /// <summary>
        /// 단계와 감리구분에 맞는 마스터 항목으로 차수를 만든다.
        /// 반환값: 만들어진 행 수 (0이면 해당 마스터 항목이 없어 아무것도 만들지 않음)
        /// </summary>
        public int CreateRound(int projectId, int stageNameId, int supervisionTypeId, DateTime periodStart, DateTime periodEnd, string documentNumber, int documentSeq)
        {
            using var conn = new SqliteConnection(_connectionString);
            conn.Open();

            // INSERT ... SELECT adds one CLStep row per non-deleted master item matching the stage
            // and supervision type, in ItemId order. Each new row starts with a NULL result, empty
            // action text, IsDeleted 0, and the same timestamp for created and modified. Nothing
            // here checks whether documentSeq is already in use.
            string sql = @"
INSERT INTO CLStep
(ProjectId, StageNameId, ChecklistItemStepId, PeriodStart, PeriodEnd, IsCompliant, ActionRequired,
 DocumentNumber, DocumentSeq, IsDeleted, CreatedDate, ModifiedDate)
SELECT @ProjectId, @StageNameId, ItemId, @PeriodStart, @PeriodEnd, NULL, '',
       @DocumentNumber, @DocumentSeq, 0, @Today, @Today
FROM ChecklistItemStep
WHERE StageName = @StageNameId AND SupervisionType = @SupervisionTypeId AND IsDeleted = 0
ORDER BY ItemId;";

            using var cmd = new SqliteCommand(sql, conn);
            cmd.Parameters.AddWithValue("@ProjectId", projectId);
            cmd.Parameters.AddWithValue("@StageNameId", stageNameId);
            cmd.Parameters.AddWithValue("@SupervisionTypeId", supervisionTypeId);
            // Dates are stored in the form produced by DbHelper.SetDateValue, the same helper used
            // when writing results and deleting.
            cmd.Parameters.AddWithValue("@PeriodStart", DbHelper.SetDateValue(periodStart));
            cmd.Parameters.AddWithValue("@PeriodEnd", DbHelper.SetDateValue(periodEnd));
            cmd.Parameters.AddWithValue("@DocumentNumber", documentNumber ?? "");
            cmd.Parameters.AddWithValue("@DocumentSeq", documentSeq);
            cmd.Parameters.AddWithValue("@Today", DbHelper.SetDateValue(DateTime.Now));
            // ExecuteNonQuery returns the inserted row count, which is the number of matching
            // master items, or 0 when none match.
            return cmd.ExecuteNonQuery();
        }

        // 점검 결과/조치사항 저장 (한 트랜잭션)
        public void SaveResults(IEnumerable<StepRowModel> rows)
        {
            // All updates share one transaction. If an update throws, the transaction is disposed
            // without Commit, which rolls back the earlier rows. An empty sequence commits an
            // empty transaction.
            using var conn = new SqliteConnection(_connectionString);
            conn.Open();
            using var transaction = conn.BeginTransaction();

            foreach (var row in rows)
            {
                // Rows are matched by CLStepId alone; only the result, the action text, and the
                // modified date change.
                using var cmd = new SqliteCommand(@"
UPDATE CLStep SET IsCompliant = @IsCompliant, ActionRequired = @ActionRequired, ModifiedDate = @Today
WHERE CLStepId = @CLStepId;", conn, transaction);
                // A null int? is sent as DBNull.Value so the column becomes SQL NULL (not
                // checked); the object cast lets the ?? operator mix the two types.
                cmd.Parameters.AddWithValue("@IsCompliant", (object?)row.IsCompliant ?? DBNull.Value);
                cmd.Parameters.AddWithValue("@ActionRequired", row.ActionRequired ?? "");
                // The timestamp is taken per row, so rows in one save can differ slightly.
                cmd.Parameters.AddWithValue("@Today", DbHelper.SetDateValue(DateTime.Now));
                cmd.Parameters.AddWithValue("@CLStepId", row.CLStepId);
                cmd.ExecuteNonQuery();
            }

            transaction.Commit();
        }

        // 차수 삭제 (소프트 삭제)
        public void DeleteRound(int projectId, int documentSeq)
        {
            using var conn = new SqliteConnection(_connectionString);
            conn.Open();

            // Marks every live row of the round as deleted. The IsDeleted = 0 filter leaves rows
            // that were already deleted, and their ModifiedDate, untouched.
            using var cmd = new SqliteCommand(@"
UPDATE CLStep SET IsDeleted = 1, ModifiedDate = @Today
WHERE ProjectId = @ProjectId AND DocumentSeq = @DocumentSeq AND IsDeleted = 0;", conn);
            cmd.Parameters.AddWithValue("@ProjectId", projectId);
            cmd.Parameters.AddWithValue("@DocumentSeq", documentSeq);
            cmd.Parameters.AddWithValue("@Today", DbHelper.SetDateValue(DateTime.Now));
            cmd.ExecuteNonQuery();
        }
    }
}
