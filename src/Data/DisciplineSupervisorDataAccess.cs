/*
 * Reads and writes discipline supervisor rows for a project in a SQLite file resolved against the
 * application's base directory. Each public method opens its own connection through GetConnection
 * and disposes it before returning, so calls share only the stored file path. Reads map every row
 * of a project to models, converting dates through DbHelper. Saving runs updates and inserts in
 * one transaction, and both delete methods only set IsDeleted, leaving rows in the table.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Microsoft.Data.Sqlite;
using Chicklist.Models;

namespace Chicklist.Data
{
    public class DisciplineSupervisorDataAccess
    {
        /// <summary>
        /// Absolute database path, fixed in the constructor and used by every connection.
        /// </summary>
        private readonly string _dbPath;

        public DisciplineSupervisorDataAccess(string dbFileName)
        {
            // A relative name such as "app.db" resolves under the executable's folder, not the
            // current working directory; an absolute dbFileName is returned unchanged by
            // Path.Combine.
            _dbPath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, dbFileName);
        }

        private SqliteConnection GetConnection()
        {
            // The connection comes back unopened; each caller opens it and owns its disposal.
            return new SqliteConnection($"Data Source={_dbPath}");
        }

        // ---------------------------------------------------------
        // GET BY PROJECT
        // ---------------------------------------------------------
        public List<DisciplineSupervisorModel> GetDisciplineSupervisorsByProjectId(int projectId)
        {
            List<DisciplineSupervisorModel> list = new List<DisciplineSupervisorModel>();

            // There is no IsDeleted filter, so soft-deleted rows are returned too and callers must
            // check IsDeleted themselves.
            string sql = @"
SELECT
    Id,
    ProjectId,
    DisciplineName,
    SupervisorName,
    LicenseNumber,
    SupervisionStartDate,
    SupervisionEndDate,
    IsDeleted
FROM DisciplineSupervisors
WHERE ProjectId = @ProjectId
ORDER BY Id;
";

            using (var connection = GetConnection())
            {
                connection.Open();

                using (SqliteCommand cmd = new SqliteCommand(sql, connection))
                {
                    cmd.Parameters.Add("@ProjectId", SqliteType.Integer).Value = projectId;

                    using (SqliteDataReader reader = cmd.ExecuteReader())
                    {
                        while (reader.Read())
                        {
                            // GetInt32 throws if Id, ProjectId or IsDeleted is NULL. A NULL text
                            // column comes back as DBNull, whose ToString gives an empty string.
                            // IsDeleted is true only for exactly 1, so a stored 2 reads as false.
                            list.Add(new DisciplineSupervisorModel
                            {
                                Id = reader.GetInt32(reader.GetOrdinal("Id")),
                                ProjectId = reader.GetInt32(reader.GetOrdinal("ProjectId")),
                                DisciplineName = reader["DisciplineName"]?.ToString() ?? string.Empty,
                                SupervisorName = reader["SupervisorName"]?.ToString() ?? string.Empty,
                                LicenseNumber = reader["LicenseNumber"]?.ToString() ?? string.Empty,
                                SupervisionStartDate = DbHelper.GetDateValue(reader["SupervisionStartDate"]),
                                SupervisionEndDate = DbHelper.GetDateValue(reader["SupervisionEndDate"]),
                                IsDeleted = reader.GetInt32(reader.GetOrdinal("IsDeleted")) == 1
                            });
                        }
                    }
                }
            }

            return list;
        }

        // ---------------------------------------------------------
        // SAVE ALL
        // ---------------------------------------------------------
        public void SaveAllDisciplineSupervisors(List<DisciplineSupervisorModel> models, int projectId)
        {
            // A null or empty list returns before any connection is opened, so nothing is written.
            if (models == null || models.Count == 0)
                return;

            using (SqliteConnection connection = GetConnection())
            {
                connection.Open();

                using (SqliteTransaction tx = connection.BeginTransaction())
                {
                    try
                    {
                        // UPDATE
                        using (SqliteCommand updateCmd = new SqliteCommand(@"
UPDATE DisciplineSupervisors
SET
    DisciplineName = @DisciplineName,
    SupervisorName = @SupervisorName,
    LicenseNumber = @LicenseNumber,
    SupervisionStartDate = @StartDate,
    SupervisionEndDate = @EndDate,
    IsDeleted = @IsDeleted
WHERE Id = @Id
  AND ProjectId = @ProjectId;
", connection, tx))
                        {
                            // INSERT
                            using (SqliteCommand insertCmd = new SqliteCommand(@"
INSERT INTO DisciplineSupervisors
(
    ProjectId,
    DisciplineName,
    SupervisorName,
    LicenseNumber,
    SupervisionStartDate,
    SupervisionEndDate,
    IsDeleted
)
VALUES
(
    @ProjectId,
    @DisciplineName,
    @SupervisorName,
    @LicenseNumber,
    @StartDate,
    @EndDate,
    0
);
SELECT last_insert_rowid();
", connection, tx))
                            {
                                // Both commands are built once and given fresh parameters for each
                                // model.
                                foreach (DisciplineSupervisorModel m in models)
                                {
                                    // The caller's models are changed in place, so they carry this
                                    // projectId afterwards.
                                    m.ProjectId = projectId;

                                    // Id above zero means an existing row. The WHERE needs both Id
                                    // and ProjectId to match, so an Id from another project
                                    // changes nothing, and the affected-row count is not checked.
                                    if (m.Id > 0)
                                    {
                                        // Without Clear, the Add calls below would stack another
                                        // set of parameters on the command each time round the
                                        // loop.
                                        updateCmd.Parameters.Clear();
                                        updateCmd.Parameters.Add("@DisciplineName", SqliteType.Text).Value = m.DisciplineName ?? string.Empty;
                                        updateCmd.Parameters.Add("@SupervisorName", SqliteType.Text).Value = m.SupervisorName ?? string.Empty;
                                        updateCmd.Parameters.Add("@LicenseNumber", SqliteType.Text).Value = m.LicenseNumber ?? string.Empty;
                                        updateCmd.Parameters.Add("@StartDate", SqliteType.Text).Value = DbHelper.SetDateValue(m.SupervisionStartDate);
                                        updateCmd.Parameters.Add("@EndDate", SqliteType.Text).Value = DbHelper.SetDateValue(m.SupervisionEndDate);
                                        // IsDeleted is written as sent, so saving a model with
                                        // IsDeleted true soft-deletes its row, and false restores
                                        // it.
                                        updateCmd.Parameters.Add("@IsDeleted", SqliteType.Integer).Value = m.IsDeleted ? 1 : 0;
                                        updateCmd.Parameters.Add("@Id", SqliteType.Integer).Value = m.Id;
                                        updateCmd.Parameters.Add("@ProjectId", SqliteType.Integer).Value = projectId;

                                        updateCmd.ExecuteNonQuery();
                                    }
                                    else
                                    {
                                        // A new model already marked deleted is never inserted and
                                        // keeps its Id of zero or less.
                                        if (!m.IsDeleted)
                                        {
                                            insertCmd.Parameters.Clear();
                                            insertCmd.Parameters.Add("@ProjectId", SqliteType.Integer).Value = projectId;
                                            insertCmd.Parameters.Add("@DisciplineName", SqliteType.Text).Value = m.DisciplineName ?? string.Empty;
                                            insertCmd.Parameters.Add("@SupervisorName", SqliteType.Text).Value = m.SupervisorName ?? string.Empty;
                                            insertCmd.Parameters.Add("@LicenseNumber", SqliteType.Text).Value = m.LicenseNumber ?? string.Empty;
                                            insertCmd.Parameters.Add("@StartDate", SqliteType.Text).Value = DbHelper.SetDateValue(m.SupervisionStartDate);
                                            insertCmd.Parameters.Add("@EndDate", SqliteType.Text).Value = DbHelper.SetDateValue(m.SupervisionEndDate);

                                            // ExecuteScalar runs the INSERT and then SELECT
                                            // last_insert_rowid(), returning the new key. Writing
                                            // it back to m.Id means saving the same list again
                                            // updates the row instead of inserting a duplicate.
                                            m.Id = Convert.ToInt32(insertCmd.ExecuteScalar());
                                        }
                                    }
                                }

                                // Commit happens only after every model has been handled, so the
                                // whole list is stored together or not at all.
                                tx.Commit();
                            }
                        }
                    }
                    catch (Exception)
                    {
                        // Rollback undoes every row written in this call, but Ids already assigned
                        // to models earlier in the loop stay set in memory.
                        tx.Rollback();
                        // A bare throw rethrows the original exception with its stack trace.
                        throw;
                    }
                }
            }
        }

        // ---------------------------------------------------------
        // DELETE
        // ---------------------------------------------------------
        public void DeleteDisciplineSupervisor(int id)
        {
            using (SqliteConnection connection = GetConnection())
            {
                connection.Open();

                // Only Id is matched, with no project check; an unknown id updates no row and
                // raises no error.
                using (SqliteCommand cmd = new SqliteCommand("UPDATE DisciplineSupervisors SET IsDeleted = 1 WHERE Id = @Id", connection))
                {
                    cmd.Parameters.Add("@Id", SqliteType.Integer).Value = id;
                    cmd.ExecuteNonQuery();
                }
            }
        }

        // ---------------------------------------------------------
        // DELETE BY PROJECT
        // ---------------------------------------------------------
        public void SoftDeleteByProjectId(int projectId)
        {
            using (SqliteConnection connection = GetConnection())
            {
                connection.Open();

                // Marks every row of the project, including rows already marked; the rows stay and
                // GetDisciplineSupervisorsByProjectId still returns them.
                using (SqliteCommand cmd = new SqliteCommand(@"
        UPDATE DisciplineSupervisors
        SET IsDeleted = 1
        WHERE ProjectId = @ProjectId;
    ", connection))
                {
                    cmd.Parameters.Add("@ProjectId", SqliteType.Integer).Value = projectId;
                    cmd.ExecuteNonQuery();
                }
            }
        }


    }
}
