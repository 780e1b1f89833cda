/*
 * Reads, inserts or updates, and soft-deletes rows of the Supervisors table in a SQLite database
 * file. Each public method opens its own connection through GetConnection, runs one parameterized
 * command, and disposes the connection, command and reader when it returns or throws. Dates pass
 * through DbHelper both ways, so their stored form is whatever that helper produces. Rows with
 * IsDeleted = 1 stay in the table, but the lookup skips them.
 */
using Microsoft.Data.Sqlite;
using System;
using System.Data;
using System.IO;
using System.Text;
using Chicklist.Models;

namespace Chicklist.Data
{
    public class SupervisorDataAccess
    {
        private readonly string _dbPath;

        public SupervisorDataAccess(string dbFileName)
        {
            // The file name is resolved against the application base directory rather than the
            // working directory; if dbFileName is rooted, Path.Combine returns it unchanged.
            _dbPath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, dbFileName);
        }

        /// <summary>
        /// Returns a new, unopened connection, so each caller must open and dispose it.
        /// </summary>
        private SqliteConnection GetConnection()
            => new SqliteConnection($"Data Source={_dbPath}");

        // Get Supervisor for a ProjectId
        public SupervisorsModel? GetSupervisorByProjectId(int projectId)
        {
            SupervisorsModel? supervisor = null;

            // With no ORDER BY, if a project has several live rows, SQLite decides which one LIMIT
            // 1 returns.
            const string query = @"
            SELECT Id, ProjectId, SupervisorName, LicenseNumber, ResponsiblePerson,
                   SupervisionStartDate, SupervisionEndDate, IsDeleted
            FROM Supervisors
            WHERE ProjectId = @ProjectId AND IsDeleted = 0
            LIMIT 1";

            try
            {
                using var conn = GetConnection();
                conn.Open();
                using var cmd = new SqliteCommand(query, conn);
                cmd.Parameters.AddWithValue("@ProjectId", projectId);

                using var reader = cmd.ExecuteReader();
                // When no row matches, supervisor stays null, so callers get null for a project
                // without a live supervisor.
                if (reader.Read())
                {
                    DateTime? startDate = DbHelper.GetDateValue(reader["SupervisionStartDate"]);
                    DateTime? endDate = DbHelper.GetDateValue(reader["SupervisionEndDate"]);

                    // NULL text columns become empty strings. IsDeleted is selected but not copied
                    // into the model.
                    supervisor = new SupervisorsModel
                    {
                        Id = reader.GetInt32(reader.GetOrdinal("Id")),
                        ProjectId = reader.GetInt32(reader.GetOrdinal("ProjectId")),
                        SupervisorName = reader.IsDBNull(reader.GetOrdinal("SupervisorName")) ? string.Empty : reader.GetString(reader.GetOrdinal("SupervisorName")),
                        LicenseNumber = reader.IsDBNull(reader.GetOrdinal("LicenseNumber")) ? string.Empty : reader.GetString(reader.GetOrdinal("LicenseNumber")),
                        ResponsiblePerson = reader.IsDBNull(reader.GetOrdinal("ResponsiblePerson")) ? string.Empty : reader.GetString(reader.GetOrdinal("ResponsiblePerson")),
                        SupervisionStartDate = startDate,
                        SupervisionEndDate = endDate
                    };
                }
            }
            catch (Exception)
            {
                // A bare throw keeps the original stack trace, and the using declarations have
                // already disposed the reader, command and connection.
                throw;
            }

            return supervisor;
        }

        // Add or update supervisor for a ProjectId
        public void SaveSupervisor(SupervisorsModel supervisor, int projectId)
        {
            // A null supervisor is ignored silently, with no exception.
            if (supervisor == null)
                return;

            var startDateParam = DbHelper.SetDateValue(supervisor.SupervisionStartDate);
            var endDateParam = DbHelper.SetDateValue(supervisor.SupervisionEndDate);

            try
            {
                using var conn = GetConnection();
                conn.Open();

                // An Id above zero selects an update; zero or a negative Id inserts. For example,
                // saving with Id 0 inserts a row and sets Id to the new rowid, say 7, so a second
                // save updates row 7.
                if (supervisor.Id > 0) // update
                {
                    // Because the WHERE clause also matches ProjectId, an Id from another project
                    // updates nothing. The affected-row count is ignored, so no error follows.
                    // IsDeleted is not checked, so soft-deleted rows can still be updated.
                    const string query = @"
                    UPDATE Supervisors
                    SET
                        SupervisorName = @Name,
                        LicenseNumber = @License,
                        ResponsiblePerson = @Responsible,
                        SupervisionStartDate = @StartDate,
                        SupervisionEndDate = @EndDate
                    WHERE Id = @Id
                      AND ProjectId = @ProjectId;
                    ";

                    using var cmd = new SqliteCommand(query, conn);
                    cmd.Parameters.AddWithValue("@Id", supervisor.Id);
                    // A null name is stored as an empty string, while a null license or
                    // responsible person is stored as NULL.
                    cmd.Parameters.AddWithValue("@Name", supervisor.SupervisorName ?? string.Empty);
                    cmd.Parameters.AddWithValue("@License", supervisor.LicenseNumber ?? (object)DBNull.Value);
                    cmd.Parameters.AddWithValue("@Responsible", supervisor.ResponsiblePerson ?? (object)DBNull.Value);
                    cmd.Parameters.Add("@StartDate", SqliteType.Text).Value = startDateParam;
                    cmd.Parameters.Add("@EndDate", SqliteType.Text).Value = endDateParam;
                    cmd.Parameters.AddWithValue("@ProjectId", projectId);
                    cmd.ExecuteNonQuery();
                }
                else // insert
                {
                    // Both statements run in one command on the same connection. ExecuteScalar
                    // returns the first column of the final SELECT, which is the new rowid.
                    const string query = @"
                        INSERT INTO Supervisors
                        (ProjectId, SupervisorName, LicenseNumber, ResponsiblePerson, SupervisionStartDate, SupervisionEndDate, IsDeleted)
                        VALUES
                        (@ProjectId, @Name, @License, @Responsible, @StartDate, @EndDate, 0);
                        SELECT last_insert_rowid();
                        ";

                    using var cmd = new SqliteCommand(query, conn);
                    cmd.Parameters.AddWithValue("@ProjectId", projectId);
                    cmd.Parameters.AddWithValue("@Name", supervisor.SupervisorName ?? string.Empty);
                    cmd.Parameters.AddWithValue("@License", supervisor.LicenseNumber ?? (object)DBNull.Value);
                    cmd.Parameters.AddWithValue("@Responsible", supervisor.ResponsiblePerson ?? (object)DBNull.Value);
                    cmd.Parameters.Add("@StartDate", SqliteType.Text).Value = startDateParam;
                    cmd.Parameters.Add("@EndDate", SqliteType.Text).Value = endDateParam;

                    // The new id is written back into the caller's object. A rowid above
                    // int.MaxValue makes Convert.ToInt32 throw OverflowException.
                    supervisor.Id = Convert.ToInt32(cmd.ExecuteScalar());
                }
            }
            catch (Exception)
            {
                throw;
            }
        }

        // Soft delete a supervisor
        public void SoftDeleteSupervisor(int supervisorId)
        {
            // Matches on Id only, whatever the project. An unknown Id changes zero rows without an
            // error.
            const string query = "UPDATE Supervisors SET IsDeleted = 1 WHERE Id = @Id";

            try
            {
                using var conn = GetConnection();
                conn.Open();
                using var cmd = new SqliteCommand(query, conn);
                cmd.Parameters.AddWithValue("@Id", supervisorId);
                cmd.ExecuteNonQuery();
            }
            catch (Exception)
            {
                throw;
            }
        }
    }

}
