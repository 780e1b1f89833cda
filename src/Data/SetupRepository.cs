/*
 * Reads and writes the application's settings row in the SQLite Setup table, mapping it to and
 * from SetupModel. LoadSetup opens a fresh connection, takes the row with the lowest SetupId and
 * replaces NULL columns with defaults. SaveSetup chooses UPDATE or INSERT from SetupId inside one
 * transaction, and binds the shared parameters through AddCommonParameters. Both methods wrap any
 * failure in a new Exception with a fixed message and keep the cause as InnerException. Column
 * names for reading come from the nested Columns constants.
 */
using Chicklist.Models;
using Microsoft.Data.Sqlite;
using System;

namespace Chicklist.Data
{
    public class SetupRepository
    {
        /// <summary>
        /// Path of the SQLite file; each call builds a connection from it, so no connection stays
        /// open between calls.
        /// </summary>
        private readonly string _dbPath;

        public SetupRepository(string dbPath)
        {
            _dbPath = dbPath;
        }

        /// <summary>
        /// Returns a new, unopened connection every time; callers must Open and dispose it, which
        /// both public methods do with using.
        /// </summary>
        private SqliteConnection GetConnection() => new SqliteConnection($"Data Source={_dbPath}");

        // ======================== 로드 ========================
        public SetupModel LoadSetup()
        {
            try
            {
                using var conn = GetConnection();
                conn.Open();

                using var cmd = conn.CreateCommand();
                // Only the first row by SetupId is read, so if the table holds several rows the
                // rest are ignored; with ids 3 and 5, id 3 is loaded.
                cmd.CommandText = "SELECT * FROM Setup ORDER BY SetupId LIMIT 1;";

                using var reader = cmd.ExecuteReader();
                // An empty table yields null rather than a default model, so callers must handle
                // null before the first save.
                if (!reader.Read())
                    return null;

                // Columns are found by name through GetOrdinal, so the order SELECT * returns them
                // in does not matter. Some property names differ from their columns, e.g.
                // StepSupervisionLogFont reads FontName_StepSupervisionLog. NULL text becomes "",
                // NULL fonts become 굴림, NULL UseDocumentNumber becomes 1, and a NULL image or date
                // becomes null.
                return new SetupModel
                {
                    SetupId = reader.GetInt32(reader.GetOrdinal(Columns.SetupId)),
                    SupervisorName = reader.IsDBNull(reader.GetOrdinal(Columns.SupervisorName)) ? "" : reader.GetString(reader.GetOrdinal(Columns.SupervisorName)),
                    LicenseNumber = reader.IsDBNull(reader.GetOrdinal(Columns.LicenseNumber)) ? "" : reader.GetString(reader.GetOrdinal(Columns.LicenseNumber)),

                    FontName_SummaryReport = reader.IsDBNull(reader.GetOrdinal(Columns.FontName_SummaryReport)) ? "굴림" : reader.GetString(reader.GetOrdinal(Columns.FontName_SummaryReport)),
                    StepSupervisionLogFont = reader.IsDBNull(reader.GetOrdinal(Columns.FontName_StepSupervisionLog)) ? "굴림" : reader.GetString(reader.GetOrdinal(Columns.FontName_StepSupervisionLog)),
                    StepChecklistFont = reader.IsDBNull(reader.GetOrdinal(Columns.FontName_StepChecklist)) ? "굴림" : reader.GetString(reader.GetOrdinal(Columns.FontName_StepChecklist)),
                    TradeSupervisionLogFont = reader.IsDBNull(reader.GetOrdinal(Columns.FontName_TradeSupervisionLog)) ? "굴림" : reader.GetString(reader.GetOrdinal(Columns.FontName_TradeSupervisionLog)),
                    TradeChecklistFont = reader.IsDBNull(reader.GetOrdinal(Columns.FontName_TradeChecklist)) ? "굴림" : reader.GetString(reader.GetOrdinal(Columns.FontName_TradeChecklist)),
                    FontName_DailySupervisionLog =  reader.IsDBNull(reader.GetOrdinal(Columns.FontName_DailySupervisionLog)) ? "굴림" : reader.GetString(reader.GetOrdinal(Columns.FontName_DailySupervisionLog)),

                    UseDocumentNumber = reader.IsDBNull(reader.GetOrdinal(Columns.UseDocumentNumber)) ? 1 : reader.GetInt32(reader.GetOrdinal(Columns.UseDocumentNumber)),
                    DocumentNumberPrefix = reader.IsDBNull(reader.GetOrdinal(Columns.DocumentNumberPrefix)) ? "" : reader.GetString(reader.GetOrdinal(Columns.DocumentNumberPrefix)),

                    SignatureImage = reader.IsDBNull(reader.GetOrdinal(Columns.SignatureImage)) ? null : (byte[])reader[Columns.SignatureImage],
                    SignatureFileName = reader.IsDBNull(reader.GetOrdinal(Columns.SignatureFileName)) ? "" : reader.GetString(reader.GetOrdinal(Columns.SignatureFileName)),
                    SignatureImageUpdatedAt = reader.IsDBNull(reader.GetOrdinal(Columns.SignatureImageUpdatedAt)) ? null : DbHelper.GetDateValue(reader[Columns.SignatureImageUpdatedAt]),

                    CreatedAt = reader.IsDBNull(reader.GetOrdinal(Columns.CreatedAt)) ? null : DbHelper.GetDateValue(reader[Columns.CreatedAt]),
                    UpdatedAt = reader.IsDBNull(reader.GetOrdinal(Columns.UpdatedAt)) ? null : DbHelper.GetDateValue(reader[Columns.UpdatedAt])
                };
            }
            catch (Exception ex)
            {
                // Any failure, such as GetOrdinal throwing for a column the table lacks or a cast
                // that does not fit the stored type, is rethrown with a fixed message and the
                // cause kept as InnerException.
                throw new Exception("설정 로드 중 오류가 발생했습니다.", ex);
            }
        }

        // ======================== 저장 ========================
        public void SaveSetup(SetupModel setup)
        {
            try
            {
                using var conn = GetConnection();
                conn.Open();

                // Disposing a transaction that never reached Commit rolls it back, so a failed
                // statement leaves the table unchanged.
                using var transaction = conn.BeginTransaction();
                using var cmd = conn.CreateCommand();
                // Microsoft.Data.Sqlite requires a command on a connection with an open
                // transaction to be enlisted in it explicitly.
                cmd.Transaction = transaction;

                // A SetupId of zero or less means the model was never stored, for example one
                // built after LoadSetup returned null, so it is inserted; any positive id is
                // updated in place.
                bool isUpdate = setup.SetupId > 0;

                // Parameters shared by both statements are bound first; the UPDATE branch then
                // adds @id and the INSERT branch adds @created.
                AddCommonParameters(cmd, setup);

                if (isUpdate)
                {
                    // CreatedAt is not in the SET list, so an update keeps the original creation
                    // time while UpdatedAt gets the save time.
                    cmd.CommandText = @"
                        UPDATE Setup
                        SET
                            SupervisorName=@supervisor,
                            LicenseNumber=@license,
                            FontName_SummaryReport=@f1,
                            FontName_StepSupervisionLog=@f2,
                            FontName_StepChecklist=@f3,
                            FontName_TradeSupervisionLog=@f4,
                            FontName_TradeChecklist=@f5,
                            FontName_DailySupervisionLog=@f6,
                            UseDocumentNumber=@useDoc,
                            DocumentNumberPrefix=@prefix,
                            SignatureImage=@sigImage,
                            SignatureFileName=@sigFile,
                            SignatureImageUpdatedAt=@sigUpdated,
                            UpdatedAt=@updated
                        WHERE SetupId=@id;
                    ";
                    cmd.Parameters.AddWithValue("@id", setup.SetupId);
                    cmd.ExecuteNonQuery();
                }
                else
                {
                    // Both statements run in one command; ExecuteScalar returns the value from the
                    // trailing SELECT, the rowid this connection just inserted.
                    cmd.CommandText = @"
                        INSERT INTO Setup
                        (SupervisorName, LicenseNumber, FontName_SummaryReport, FontName_StepSupervisionLog,
                         FontName_StepChecklist, FontName_TradeSupervisionLog, FontName_TradeChecklist, FontName_DailySupervisionLog,
                         UseDocumentNumber, DocumentNumberPrefix, SignatureImage, SignatureFileName,
                         SignatureImageUpdatedAt, CreatedAt, UpdatedAt)
                        VALUES
                        (@supervisor,@license,@f1,@f2,@f3,@f4,@f5,@f6,@useDoc,@prefix,@sigImage,@sigFile,@sigUpdated,@created,@updated);
                        SELECT last_insert_rowid();
                    ";
                    // CreatedAt is written only here, on insert, from local DateTime.Now.
                    cmd.Parameters.AddWithValue("@created", DbHelper.SetDateValue(DateTime.Now));
                    var result = cmd.ExecuteScalar();
                    // The new id is written back into the caller's model, so saving the same
                    // object again updates the row instead of inserting a second one.
                    setup.SetupId = Convert.ToInt32(result);
                }

                transaction.Commit();
            }
            catch (Exception ex)
            {
                throw new Exception("설정 저장 중 오류가 발생했습니다.", ex);
            }
        }

        // ======================== 공통 파라미터 ========================
        private void AddCommonParameters(SqliteCommand cmd, SetupModel setup)
        {
            // Null strings become empty text and null fonts become 굴림, so these columns always
            // receive a value instead of NULL, matching the fallbacks LoadSetup applies.
            cmd.Parameters.AddWithValue("@supervisor", setup.SupervisorName ?? "");
            cmd.Parameters.AddWithValue("@license", setup.LicenseNumber ?? "");
            cmd.Parameters.AddWithValue("@f1", setup.FontName_SummaryReport ?? "굴림");
            cmd.Parameters.AddWithValue("@f2", setup.StepSupervisionLogFont ?? "굴림");
            cmd.Parameters.AddWithValue("@f3", setup.StepChecklistFont ?? "굴림");
            cmd.Parameters.AddWithValue("@f4", setup.TradeSupervisionLogFont ?? "굴림");
            cmd.Parameters.AddWithValue("@f5", setup.TradeChecklistFont ?? "굴림");
            cmd.Parameters.AddWithValue("@f6", setup.FontName_DailySupervisionLog ?? "굴림");
            cmd.Parameters.AddWithValue("@useDoc", setup.UseDocumentNumber);
            cmd.Parameters.AddWithValue("@prefix", setup.DocumentNumberPrefix ?? "");
            // The cast to object lets ?? combine byte[] and DBNull; a missing image is stored as
            // SQL NULL, which LoadSetup reads back as null.
            cmd.Parameters.AddWithValue("@sigImage", setup.SignatureImage ?? (object)DBNull.Value);
            cmd.Parameters.AddWithValue("@sigFile", setup.SignatureFileName ?? "");
            // The signature timestamp is taken from the model and converted by
            // DbHelper.SetDateValue, the counterpart of GetDateValue in LoadSetup.
            cmd.Parameters.AddWithValue("@sigUpdated", DbHelper.SetDateValue(setup.SignatureImageUpdatedAt));
            // UpdatedAt is stamped with local DateTime.Now on every save, ignoring the model's own
            // UpdatedAt value.
            cmd.Parameters.AddWithValue("@updated", DbHelper.SetDateValue(DateTime.Now));
        }

        // ======================== 컬럼 상수 ========================
        private static class Columns
        {
            /// <summary>
            /// These names must match the Setup table columns exactly, because LoadSetup resolves
            /// them with GetOrdinal and the reader indexer; the SQL text in SaveSetup spells the
            /// names out separately.
            /// </summary>
            public const string SetupId = "SetupId";
            public const string SupervisorName = "SupervisorName";
            public const string LicenseNumber = "LicenseNumber";
            public const string FontName_SummaryReport = "FontName_SummaryReport";
            public const string FontName_StepSupervisionLog = "FontName_StepSupervisionLog";
            public const string FontName_StepChecklist = "FontName_StepChecklist";
            public const string FontName_TradeSupervisionLog = "FontName_TradeSupervisionLog";
            public const string FontName_TradeChecklist = "FontName_TradeChecklist";
            public const string FontName_DailySupervisionLog = "FontName_DailySupervisionLog";
            public const string UseDocumentNumber = "UseDocumentNumber";
            public const string DocumentNumberPrefix = "DocumentNumberPrefix";
            public const string SignatureImage = "SignatureImage";
            public const string SignatureFileName = "SignatureFileName";
            public const string SignatureImageUpdatedAt = "SignatureImageUpdatedAt";
            public const string CreatedAt = "CreatedAt";
            public const string UpdatedAt = "UpdatedAt";
        }
    }
}
