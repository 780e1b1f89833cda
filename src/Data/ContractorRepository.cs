/*
 * Reads and writes contractors and their per-discipline managers in a SQLite file. Each method
 * opens its own connection and disposes it before returning. Lists leave out soft-deleted rows and
 * come back in Id order. Saves choose UPDATE or INSERT by whether the model's Id is positive. An
 * insert writes the new rowid back into the model, so the next save of the same object updates
 * that row instead of adding another. Manager saves run in one transaction, and a deleted manager
 * row is kept with IsDeleted set.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Microsoft.Data.Sqlite;
using Chicklist.Models;

namespace Chicklist.Data
{
    /// <summary>
    /// 시공자(Contractors) 및 공종별 시공 관리자(DisciplineManagers) DB 액세스 클래스
    /// </summary>
    public class ContractorRepository
    {
        /// <summary>
        /// Absolute path, built once in the constructor and used for every connection.
        /// </summary>
        private readonly string _dbPath;

        public ContractorRepository(string dbFileName)
        {
            // Resolved against the application's base directory, not the working directory, so a
            // bare file name always points next to the executable.
            _dbPath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, dbFileName);
        }

        /// <summary>
        /// Returns a new, unopened connection; callers open it and own its disposal through their
        /// using declarations.
        /// </summary>
        private SqliteConnection GetConnection()
            => new SqliteConnection($"Data Source={_dbPath}");

        // 프로젝트별 시공자 목록 (삭제 제외, Id 순)
        public List<ContractorModel> GetContractorsByProject(int projectId)
        {
            // An empty list is returned when the project has no non-deleted contractors.
            var list = new List<ContractorModel>();
            const string query = @"
            SELECT Id, ProjectId, ContractorName, RegistrationNumber, ResponsiblePerson,
                   InspectionStartDate, InspectionEndDate
            FROM Contractors
            WHERE ProjectId = @ProjectId AND IsDeleted = 0
            ORDER BY Id";

            using var conn = GetConnection();
            conn.Open();
            using var cmd = new SqliteCommand(query, conn);
            cmd.Parameters.AddWithValue("@ProjectId", projectId);

            using var reader = cmd.ExecuteReader();
            while (reader.Read())
            {
                // A NULL text column reads as DBNull, whose ToString() gives an empty string, so
                // the model's strings come back empty rather than null. Dates go through
                // DbHelper.GetDateValue.
                list.Add(new ContractorModel
                {
                    Id = reader.GetInt32(reader.GetOrdinal("Id")),
                    ProjectId = reader.GetInt32(reader.GetOrdinal("ProjectId")),
                    ContractorName = reader["ContractorName"]?.ToString() ?? string.Empty,
                    RegistrationNumber = reader["RegistrationNumber"]?.ToString() ?? string.Empty,
                    ResponsiblePerson = reader["ResponsiblePerson"]?.ToString() ?? string.Empty,
                    InspectionStartDate = DbHelper.GetDateValue(reader["InspectionStartDate"]),
                    InspectionEndDate = DbHelper.GetDateValue(reader["InspectionEndDate"])
                });
            }
            return list;
        }

        // 시공자별 공종별 시공 관리자 목록 (삭제 제외, Id 순)
        public List<ContractorManagerModel> GetDisciplineManagers(int contractorId)
        {
            // Same read pattern as the contractor list, filtered by contractor instead of project.
            var list = new List<ContractorManagerModel>();
            const string query = @"
            SELECT Id, ContractorId, ManagerName, DisciplineName, ParticipationStartDate, ParticipationEndDate
            FROM DisciplineManagers
            WHERE ContractorId = @ContractorId AND IsDeleted = 0
            ORDER BY Id";

            using var conn = GetConnection();
            conn.Open();
            using var cmd = new SqliteCommand(query, conn);
            cmd.Parameters.AddWithValue("@ContractorId", contractorId);

            using var reader = cmd.ExecuteReader();
            while (reader.Read())
            {
                list.Add(new ContractorManagerModel
                {
                    Id = reader.GetInt32(reader.GetOrdinal("Id")),
                    ContractorId = reader.GetInt32(reader.GetOrdinal("ContractorId")),
                    ManagerName = reader["ManagerName"]?.ToString() ?? string.Empty,
                    DisciplineName = reader["DisciplineName"]?.ToString() ?? string.Empty,
                    ParticipationStartDate = DbHelper.GetDateValue(reader["ParticipationStartDate"]),
                    ParticipationEndDate = DbHelper.GetDateValue(reader["ParticipationEndDate"])
                });
            }
            return list;
        }

        // 시공자 추가/수정 (추가 시 Id 설정)
        public void SaveContractor(ContractorModel contractor)
        {
            // A null model is ignored without opening a connection.
            if (contractor == null)
                return;

            using var conn = GetConnection();
            conn.Open();
            using var cmd = conn.CreateCommand();
            // Id greater than 0 means an existing row. The UPDATE also matches ProjectId, so a
            // model whose ProjectId differs from the stored row changes nothing and raises no
            // error. The INSERT text holds two statements, and the trailing SELECT returns the new
            // row's id.
            cmd.CommandText = contractor.Id > 0
                ? @"UPDATE Contractors SET
                        ContractorName = @Name, RegistrationNumber = @RegNo, ResponsiblePerson = @Responsible,
                        InspectionStartDate = @StartDate, InspectionEndDate = @EndDate
                    WHERE Id = @Id AND ProjectId = @ProjectId;"
                : @"INSERT INTO Contractors
                        (ProjectId, ContractorName, RegistrationNumber, ResponsiblePerson, InspectionStartDate, InspectionEndDate, IsDeleted)
                    VALUES (@ProjectId, @Name, @RegNo, @Responsible, @StartDate, @EndDate, 0);
                    SELECT last_insert_rowid();";

            cmd.Parameters.AddWithValue("@Id", contractor.Id);
            cmd.Parameters.AddWithValue("@ProjectId", contractor.ProjectId);
            // Null strings are stored as empty text.
            cmd.Parameters.AddWithValue("@Name", contractor.ContractorName ?? string.Empty);
            cmd.Parameters.AddWithValue("@RegNo", contractor.RegistrationNumber ?? string.Empty);
            cmd.Parameters.AddWithValue("@Responsible", contractor.ResponsiblePerson ?? string.Empty);
            // The date parameters are given an explicit Text type rather than having it inferred
            // from whatever DbHelper.SetDateValue returns.
            cmd.Parameters.Add("@StartDate", SqliteType.Text).Value = DbHelper.SetDateValue(contractor.InspectionStartDate);
            cmd.Parameters.Add("@EndDate", SqliteType.Text).Value = DbHelper.SetDateValue(contractor.InspectionEndDate);

            // ExecuteScalar returns the last_insert_rowid() value from the second statement; for
            // example, a new contractor saved with Id 0 leaves this method with the new rowid,
            // such as 17.
            if (contractor.Id > 0)
                cmd.ExecuteNonQuery();
            else
                contractor.Id = Convert.ToInt32(cmd.ExecuteScalar());
        }

        // 공종별 시공 관리자 전체 저장 (신규 추가, 기존 수정, 삭제 표시분은 IsDeleted = 1) - 한 트랜잭션
        public void SaveAllDisciplineManagers(List<ContractorManagerModel> models, int contractorId)
        {
            // A null or empty list returns early without opening a connection or starting a
            // transaction.
            if (models == null || models.Count == 0)
                return;

            using var conn = GetConnection();
            conn.Open();
            // All rows are written inside this single transaction, so one failing row undoes the
            // rows already written.
            using var tx = conn.BeginTransaction();
            try
            {
                // Each model is handled on its own: skipped, updated, or inserted.
                foreach (var m in models)
                {
                    // 저장된 적 없는 행을 삭제한 경우는 건너뜀
                    if (m.Id == 0 && m.IsDeleted)
                        continue;

                    // Overwrites the model's ContractorId with the argument, so callers may pass
                    // models that do not yet carry it.
                    m.ContractorId = contractorId;
                    using var cmd = conn.CreateCommand();
                    // The command must be enlisted in the open transaction; Microsoft.Data.Sqlite
                    // rejects commands run on a connection that has an active transaction they are
                    // not part of.
                    cmd.Transaction = tx;
                    // Updates carry the model's IsDeleted flag, which is how an existing manager
                    // is soft-deleted. Inserts always write 0, since deleted models without an Id
                    // were skipped above.
                    cmd.CommandText = m.Id > 0
                        ? @"UPDATE DisciplineManagers SET
                                ManagerName = @ManagerName, DisciplineName = @DisciplineName,
                                ParticipationStartDate = @StartDate, ParticipationEndDate = @EndDate, IsDeleted = @IsDeleted
                            WHERE Id = @Id AND ContractorId = @ContractorId;"
                        : @"INSERT INTO DisciplineManagers
                                (ContractorId, ManagerName, DisciplineName, ParticipationStartDate, ParticipationEndDate, IsDeleted)
                            VALUES (@ContractorId, @ManagerName, @DisciplineName, @StartDate, @EndDate, 0);
                            SELECT last_insert_rowid();";

                    cmd.Parameters.AddWithValue("@Id", m.Id);
                    cmd.Parameters.AddWithValue("@ContractorId", contractorId);
                    cmd.Parameters.AddWithValue("@ManagerName", m.ManagerName ?? string.Empty);
                    cmd.Parameters.AddWithValue("@DisciplineName", m.DisciplineName ?? string.Empty);
                    cmd.Parameters.Add("@StartDate", SqliteType.Text).Value = DbHelper.SetDateValue(m.ParticipationStartDate);
                    cmd.Parameters.Add("@EndDate", SqliteType.Text).Value = DbHelper.SetDateValue(m.ParticipationEndDate);
                    // The bool is stored as the integer 1 or 0.
                    cmd.Parameters.AddWithValue("@IsDeleted", m.IsDeleted ? 1 : 0);

                    // The new rowid goes back into the model, so a second call with the same list
                    // updates the row.
                    if (m.Id > 0)
                        cmd.ExecuteNonQuery();
                    else
                        m.Id = Convert.ToInt32(cmd.ExecuteScalar());
                }
                tx.Commit();
            }
            catch (Exception)
            {
                // Any exception from the loop rolls back the whole batch and is then rethrown with
                // its original stack.
                tx.Rollback();
                throw;
            }
        }
    }
}
