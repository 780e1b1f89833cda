/*
 * Reads and writes construction project records, their building rows (DongInfo) and the
 * supervision type lookup list in a SQLite file kept beside the executable, and forwards
 * supervisor reads and writes to two helper data-access objects. Each query method here opens its
 * own short-lived connection through GetConnection and disposes it before returning, so no
 * connection, command or transaction is shared between calls. For a new project, SaveProject must
 * run first, because the ProjectId it returns is what SaveDongList and the supervisor save methods
 * need. Loading goes the other way, with LoadProject filling its building list through LoadDongs.
 * Most failures are rethrown to the caller, while UpdateProjectStatus reports them as false.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Data;
using System.IO;
using System.Linq;
using Microsoft.Data.Sqlite;
using System.Windows;
using Chicklist.Models;
using System.Diagnostics;

namespace Chicklist.Data
{
    /// <summary>
    /// 프로젝트 DB 액세스 클래스
    /// </summary>
    public class ProjectRepository
    {
        // DB 파일 경로 (SQLite)
        private readonly string _dbPath;

        /// <summary>
        /// Helper built from the same file name; the main supervisor methods below only forward to
        /// it and add no logic of their own.
        /// </summary>
        private readonly SupervisorDataAccess _supervisorDataAccess;
        /// <summary>
        /// Helper for the per-discipline supervisor rows; GetDisciplineSupervisors filters its
        /// results and SaveAllDisciplineSupervisors passes lists straight through.
        /// </summary>
        private readonly DisciplineSupervisorDataAccess _disciplineDataAccess;

        /// <summary>
        /// dbFileName is used in two ways: it is combined with the base directory for this class's
        /// own connections, and it is passed unchanged to both helpers.
        /// </summary>
        public ProjectRepository(string dbFileName)
        {
            // Resolved against the application base directory rather than the working directory,
            // so the same file is opened wherever the process is started from; if dbFileName is
            // already absolute, Path.Combine returns it unchanged.
            _dbPath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, dbFileName);
            // The helpers receive dbFileName exactly as passed, not the combined _dbPath.
            _supervisorDataAccess = new SupervisorDataAccess(dbFileName);
            _disciplineDataAccess = new DisciplineSupervisorDataAccess(dbFileName);
        }
        private SqliteConnection GetConnection()
        {
            // Returns a new, unopened connection on every call; the caller must Open and dispose
            // it, and each method here does both inside a using block.
            return new SqliteConnection($"Data Source={_dbPath}");
        }

        #region 프로젝트 / 동정보

        /// <summary>
        /// 프로젝트 인서트/업데이트
        /// 반환값: 저장된 ProjectId
        /// </summary>
        public int SaveProject(ProjectModel project)
        {
            try
            {
                using (var conn = GetConnection())
                {
                    conn.Open();
                    // Stamped before the insert/update branch, so both paths store today's date as
                    // year-month-day text with no time part; two saves on the same day leave the
                    // same value.
                    project.ModifiedDate = DateTime.Now.ToString("yyyy-MM-dd");

                    // A ProjectId of 0 marks a model that has never been saved, so it is inserted;
                    // any other value is treated as an existing row and updated by that id.
                    if (project.ProjectId == 0)
                    {
                        // INSERT
                        project.CreatedDate = project.ModifiedDate;
                        // Only a null Status gets the default; an empty string is kept as it is,
                        // and SetProjectParameters later turns a null into an empty string anyway.
                        project.Status ??= "진행"; // 기본값

                        using (var cmd = conn.CreateCommand())
                        {
                            // The INSERT and the SELECT run as one batch on the same connection,
                            // which matters because last_insert_rowid() is tracked per connection;
                            // ExecuteScalar returns the first value the batch produces, which is
                            // the new rowid because the INSERT yields no rows.
                            cmd.CommandText = @"
                        INSERT INTO Projects
                        (ProjectName, PermitNumber, Location, ArchitecturalOwner, Architect,
                         ProjectScale, TotalArea, Floors, MainPurpose, SupervisionTypeId,
                         MainStructure, PermitDate, StartDate, PlannedCompletionDate,
                         ContractPeriodStart, ContractPeriodEnd, IsDeleted,
                         CreatedDate, ModifiedDate, DongCount, Status)
                        VALUES
                        (@ProjectName, @PermitNumber, @Location, @ArchitecturalOwner, @Architect,
                         @ProjectScale, @TotalArea, @Floors, @MainPurpose, @SupervisionTypeId,
                         @MainStructure, @PermitDate, @StartDate, @PlannedCompletionDate,
                         @ContractPeriodStart, @ContractPeriodEnd, @IsDeleted,
                         @CreatedDate, @ModifiedDate, @DongCount, @Status);

                        SELECT last_insert_rowid();
                    ";
                            // The same helper fills the parameters for both branches, so every
                            // column written on insert is also written on update.
                            SetProjectParameters(cmd, project);

                            // The new rowid, say 17, is written back into the model, so a second
                            // SaveProject call with the same object updates row 17 instead of
                            // inserting again; Convert.ToInt32 narrows SQLite's 64-bit integer.
                            project.ProjectId = Convert.ToInt32(cmd.ExecuteScalar());
                        }
                    }
                    else
                    {
                        // UPDATE
                        using (var cmd = conn.CreateCommand())
                        {
                            // Every column is rewritten from the model, CreatedDate included, so
                            // the stored creation date becomes whatever the model carries at save
                            // time, or an empty string if it is null.
                            cmd.CommandText = @"
                        UPDATE Projects SET
                            ProjectName = @ProjectName,
                            PermitNumber = @PermitNumber,
                            Location = @Location,
                            ArchitecturalOwner = @ArchitecturalOwner,
                            Architect = @Architect,
                            ProjectScale = @ProjectScale,
                            TotalArea = @TotalArea,
                            Floors = @Floors,
                            MainPurpose = @MainPurpose,
                            SupervisionTypeId = @SupervisionTypeId,
                            MainStructure = @MainStructure,
                            PermitDate = @PermitDate,
                            StartDate = @StartDate,
                            PlannedCompletionDate = @PlannedCompletionDate,
                            ContractPeriodStart = @ContractPeriodStart,
                            ContractPeriodEnd = @ContractPeriodEnd,
                            IsDeleted = @IsDeleted,
                            CreatedDate = @CreatedDate,
                            ModifiedDate = @ModifiedDate,
                            DongCount = @DongCount,
                            Status = @Status
                        WHERE ProjectId = @ProjectId
                    ";
                            // The shared parameters are added first; @ProjectId is added
                            // separately because only the UPDATE has that placeholder.
                            SetProjectParameters(cmd, project);
                            cmd.Parameters.Add("@ProjectId", SqliteType.Integer).Value = project.ProjectId;

                            // If no row has this ProjectId, the UPDATE changes nothing and raises
                            // no error, and the method still returns the id it was given.
                            cmd.ExecuteNonQuery();
                        }
                    }

                    // On insert this is the newly assigned id, on update the unchanged id of the
                    // model.
                    return project.ProjectId;
                }
            }
            catch (Exception)
            {
                // ViewModel에서 처리하도록 예외 재전송
                throw;
            }
        }

        /// <summary>
        /// Adds every named parameter used by both statements in SaveProject, so it must be called
        /// once per fresh command. Null text fields become empty strings, so these columns receive
        /// no NULL from this path, while the five date fields go through DbHelper.SetDateValue.
        /// </summary>
        private void SetProjectParameters(SqliteCommand cmd, ProjectModel p)
        {
            cmd.Parameters.Add("@ProjectName", SqliteType.Text).Value = p.ProjectName ?? "";
            cmd.Parameters.Add("@PermitNumber", SqliteType.Text).Value = p.PermitNumber ?? "";
            cmd.Parameters.Add("@Location", SqliteType.Text).Value = p.Location ?? "";
            cmd.Parameters.Add("@ArchitecturalOwner", SqliteType.Text).Value = p.ArchitecturalOwner ?? "";
            cmd.Parameters.Add("@Architect", SqliteType.Text).Value = p.Architect ?? "";
            cmd.Parameters.Add("@ProjectScale", SqliteType.Text).Value = p.ProjectScale ?? "";
            cmd.Parameters.Add("@TotalArea", SqliteType.Text).Value = p.TotalArea ?? "";
            cmd.Parameters.Add("@Floors", SqliteType.Text).Value = p.Floors ?? "";
            cmd.Parameters.Add("@MainPurpose", SqliteType.Text).Value = p.MainPurpose ?? "";
            // The integer id is written as it is; a value of 0 is stored as 0.
            cmd.Parameters.Add("@SupervisionTypeId", SqliteType.Integer).Value = p.SupervisionTypeId;
            cmd.Parameters.Add("@MainStructure", SqliteType.Text).Value = p.MainStructure ?? "";

            // Nullable DateTime? 타입 처리
            cmd.Parameters.Add("@PermitDate", SqliteType.Text).Value = DbHelper.SetDateValue(p.PermitDate);
            cmd.Parameters.Add("@StartDate", SqliteType.Text).Value = DbHelper.SetDateValue(p.StartDate);
            cmd.Parameters.Add("@PlannedCompletionDate", SqliteType.Text).Value = DbHelper.SetDateValue(p.PlannedCompletionDate);
            cmd.Parameters.Add("@ContractPeriodStart", SqliteType.Text).Value = DbHelper.SetDateValue(p.ContractPeriodStart);
            cmd.Parameters.Add("@ContractPeriodEnd", SqliteType.Text).Value = DbHelper.SetDateValue(p.ContractPeriodEnd);

            // IsDeleted is written from the model on every save, so saving a model with the flag
            // set stores it as deleted; LoadProjectList then leaves it out.
            cmd.Parameters.Add("@IsDeleted", SqliteType.Integer).Value = p.IsDeleted;
            cmd.Parameters.Add("@CreatedDate", SqliteType.Text).Value = p.CreatedDate ?? "";
            cmd.Parameters.Add("@ModifiedDate", SqliteType.Text).Value = p.ModifiedDate ?? "";
            // DongCount is stored from the model and is not computed from the DongInfo rows;
            // SaveDongList does not change it.
            cmd.Parameters.Add("@DongCount", SqliteType.Integer).Value = p.DongCount;
            cmd.Parameters.Add("@Status", SqliteType.Text).Value = p.Status ?? "";
        }

        /// <summary>
        /// 동정보 리스트 저장 (인서트/업데이트)
        /// </summary>
        public void SaveDongList(int projectId, ObservableCollection<DongInfoModel> dongs)
        {
            try
            {
                using (var conn = GetConnection())
                {
                    conn.Open();
                    // All rows in the list are written inside one transaction: if any command
                    // throws, Commit is never reached and disposing the transaction rolls back
                    // every row written so far in this call.
                    using (var transaction = conn.BeginTransaction())
                    {
                        // No row is removed here; an empty list writes nothing and just commits. A
                        // building stops appearing in LoadDongs only when it is passed in again
                        // with its IsDeleted value set.
                        foreach (var dong in dongs)
                        {
                            // As with projects, DongId 0 means the row has not been saved yet and
                            // is inserted; any other id is updated in place.
                            if (dong.DongId == 0)
                            {
                                using (var cmd = conn.CreateCommand())
                                {
                                    // Every command must be enlisted in the open transaction;
                                    // Microsoft.Data.Sqlite refuses to run a command on a
                                    // connection with an active transaction unless Transaction is
                                    // set.
                                    cmd.Transaction = transaction;
                                    cmd.CommandText = @"
                            INSERT INTO DongInfo
                            (ProjectId, DongName, BasementFloors, GroundFloors, Description, IsDeleted)
                            VALUES
                            (@ProjectId, @DongName, @BasementFloors, @GroundFloors, @Description, @IsDeleted);

                            SELECT last_insert_rowid();
                        ";
                                    cmd.Parameters.Add("@ProjectId", SqliteType.Integer).Value = projectId;
                                    cmd.Parameters.Add("@DongName", SqliteType.Text).Value = dong.DongName ?? "";
                                    cmd.Parameters.Add("@BasementFloors", SqliteType.Integer).Value = dong.BasementFloors;
                                    cmd.Parameters.Add("@GroundFloors", SqliteType.Integer).Value = dong.GroundFloors;
                                    cmd.Parameters.Add("@Description", SqliteType.Text).Value = dong.Description ?? "";
                                    cmd.Parameters.Add("@IsDeleted", SqliteType.Integer).Value = dong.IsDeleted;

                                    // The new id is written back into the model, so saving the
                                    // same collection a second time updates these rows instead of
                                    // inserting them again.
                                    dong.DongId = Convert.ToInt32(cmd.ExecuteScalar());
                                }
                            }
                            else
                            {
                                using (var cmd = conn.CreateCommand())
                                {
                                    cmd.Transaction = transaction;
                                    // The UPDATE also rewrites ProjectId, so an existing row is
                                    // reassigned to whatever projectId is passed to this call.
                                    cmd.CommandText = @"
                            UPDATE DongInfo SET
                                ProjectId = @ProjectId,
                                DongName = @DongName,
                                BasementFloors = @BasementFloors,
                                GroundFloors = @GroundFloors,
                                Description = @Description,
                                IsDeleted = @IsDeleted
                            WHERE DongId = @DongId;
                        ";
                                    cmd.Parameters.Add("@DongId", SqliteType.Integer).Value = dong.DongId;
                                    cmd.Parameters.Add("@ProjectId", SqliteType.Integer).Value = projectId;
                                    cmd.Parameters.Add("@DongName", SqliteType.Text).Value = dong.DongName ?? "";
                                    cmd.Parameters.Add("@BasementFloors", SqliteType.Integer).Value = dong.BasementFloors;
                                    cmd.Parameters.Add("@GroundFloors", SqliteType.Integer).Value = dong.GroundFloors;
                                    cmd.Parameters.Add("@Description", SqliteType.Text).Value = dong.Description ?? "";
                                    cmd.Parameters.Add("@IsDeleted", SqliteType.Integer).Value = dong.IsDeleted;

                                    cmd.ExecuteNonQuery();
                                }
                            }
                        }
                        // Only this Commit makes the inserts and updates visible; the ids already
                        // written into the models stay in memory either way.
                        transaction.Commit();
                    }
                }
            }
            catch (Exception)
            {
                // ViewModel에서 처리하도록 예외 재전송
                throw;
            }
        }

        /// <summary>
        /// 프로젝트별 동정보 리스트 로드
        /// </summary>
        public ObservableCollection<DongInfoModel> LoadDongs(int projectId)
        {
            // Created before the query, so a project with no buildings returns an empty
            // collection, never null.
            var dongList = new ObservableCollection<DongInfoModel>();
            try
            {
                using (var conn = GetConnection())
                {
                    conn.Open();
                    using (var cmd = conn.CreateCommand())
                    {
                        // Soft-deleted rows are left out, and the rest come back in ascending
                        // DongId order.
                        cmd.CommandText = @"
                    SELECT DongId, ProjectId, DongName, BasementFloors, GroundFloors, Description, IsDeleted
                    FROM DongInfo
                    WHERE ProjectId = @ProjectId AND IsDeleted = 0
                    ORDER BY DongId
                ";
                        // The id is bound as a parameter, so the value is never spliced into the
                        // SQL text.
                        cmd.Parameters.Add("@ProjectId", SqliteType.Integer).Value = projectId;

                        using (var reader = cmd.ExecuteReader())
                        {
                            while (reader.Read())
                            {
                                // Columns are read by position in the SELECT list, so adding or
                                // reordering columns in the query means changing these indexes
                                // too; a NULL Description becomes an empty string.
                                dongList.Add(new DongInfoModel
                                {
                                    DongId = reader.GetInt32(0),
                                    ProjectId = reader.GetInt32(1),
                                    DongName = reader.GetString(2),
                                    BasementFloors = reader.GetInt32(3),
                                    GroundFloors = reader.GetInt32(4),
                                    Description = reader.IsDBNull(5) ? "" : reader.GetString(5),
                                    IsDeleted = reader.GetInt32(6)
                                });
                            }
                        }
                    }
                }
            }
            catch (Exception)
            {
                // A bare throw rethrows the original exception with its stack trace intact.
                throw; // ViewModel에서 처리
            }
            return dongList;
        }

        /// <summary>
        /// 프로젝트 ID로 단일 프로젝트 로드 (상세 정보 및 동 목록 포함)
        /// </summary>
        public ProjectModel LoadProject(int projectId)
        {
            try
            {
                using (var conn = GetConnection())
                {
                    conn.Open();
                    // SELECT * is read by column name below, so column order in the table does not
                    // matter here.
                    using (var cmd = conn.CreateCommand())
                    {
                        // Projects 테이블에서 ProjectId가 일치하는 단일 프로젝트를 조회합니다.
                        cmd.CommandText = @"
                    SELECT *
                    FROM Projects
                    WHERE ProjectId = @ProjectId
                ";
                        cmd.Parameters.Add("@ProjectId", SqliteType.Integer).Value = projectId;

                        using (var reader = cmd.ExecuteReader())
                        {
                            // 해당 ProjectId의 행이 없으면 null을 반환
                            if (!reader.Read())
                            {
                                // A missing id gives null instead of an exception, so callers must
                                // check the result before using it.
                                return null; // 프로젝트를 찾을 수 없음 (호출부에서 예외 처리)
                            }

                            // ProjectModel 객체 생성
                            var project = new ProjectModel
                            {
                                ProjectId = reader.GetInt32(reader.GetOrdinal("ProjectId")),
                                ProjectName = reader["ProjectName"]?.ToString() ?? "",
                                PermitNumber = reader["PermitNumber"]?.ToString() ?? "",
                                Location = reader["Location"]?.ToString() ?? "",
                                ArchitecturalOwner = reader["ArchitecturalOwner"]?.ToString() ?? "",
                                Architect = reader["Architect"]?.ToString() ?? "",
                                ProjectScale = reader["ProjectScale"]?.ToString() ?? "",
                                TotalArea = reader["TotalArea"]?.ToString() ?? "",
                                Floors = reader["Floors"]?.ToString() ?? "",
                                MainPurpose = reader["MainPurpose"]?.ToString() ?? "",
                                SupervisionTypeId = Convert.ToInt32(reader["SupervisionTypeId"]),
                                MainStructure = reader["MainStructure"]?.ToString() ?? "",

                                // Nullable DateTime? 필드는 DbHelper.GetDateValue를 사용하여 DBNull 처리
                                PermitDate = DbHelper.GetDateValue(reader["PermitDate"]),
                                StartDate = DbHelper.GetDateValue(reader["StartDate"]),
                                PlannedCompletionDate = DbHelper.GetDateValue(reader["PlannedCompletionDate"]),
                                ContractPeriodStart = DbHelper.GetDateValue(reader["ContractPeriodStart"]),
                                ContractPeriodEnd = DbHelper.GetDateValue(reader["ContractPeriodEnd"]),

                                IsDeleted = Convert.ToInt32(reader["IsDeleted"]),
                                CreatedDate = reader["CreatedDate"]?.ToString() ?? "",
                                ModifiedDate = reader["ModifiedDate"]?.ToString() ?? "",
                                DongCount = Convert.ToInt32(reader["DongCount"]),
                                Status = reader["Status"]?.ToString() ?? "",

                                // 동정보 리스트는 LoadDongs 재사용
                                Dongs = LoadDongs(projectId)
                            };

                            // Dongs is filled by LoadDongs, which opens a second connection of its
                            // own while this reader is still open. It holds only buildings with
                            // IsDeleted 0, although this query returns the project whatever its
                            // own IsDeleted value is.
                            return project;
                        }
                    }
                }
            }
            catch (Exception)
            {
                throw; // ViewModel에서 처리
            }
        }

        /// <summary>
        /// 프로젝트 리스트 로드 (IsDeleted=0인 것만, 전체 요약 필드만 로드 - 리스트 표시용)
        /// </summary>
        public ObservableCollection<ProjectModel> LoadProjectList()
        {
            // Returned empty, never null, when no rows match.
            var list = new ObservableCollection<ProjectModel>();

            try
            {
                using (var conn = GetConnection())
                {
                    conn.Open();
                    using (var cmd = conn.CreateCommand())
                    {
                        // Only rows with IsDeleted 0 are read, newest id first. Dongs, IsDeleted,
                        // CreatedDate and ModifiedDate are not selected, so those fields keep
                        // their model defaults; callers needing them must use LoadProject.
                        cmd.CommandText = @"
            SELECT ProjectId, ProjectName, PermitNumber, Location, 
                   ArchitecturalOwner, Architect, 
                   MainPurpose, ProjectScale, TotalArea, Floors, MainStructure,
                   PermitDate, StartDate, PlannedCompletionDate, 
                   ContractPeriodStart, ContractPeriodEnd,
                   Status, DongCount, SupervisionTypeId
            FROM Projects
            WHERE IsDeleted = 0
            ORDER BY ProjectId DESC
        ";

                        using (var reader = cmd.ExecuteReader())
                        {
                            while (reader.Read())
                            {
                                // Fields are read by column name, so the SELECT order above does
                                // not affect this mapping; NULL text columns become empty strings
                                // through DBNull.ToString().
                                list.Add(new ProjectModel
                                {
                                    ProjectId = reader.GetInt32(reader.GetOrdinal("ProjectId")),
                                    ProjectName = reader["ProjectName"]?.ToString() ?? "",
                                    PermitNumber = reader["PermitNumber"]?.ToString() ?? "",
                                    ArchitecturalOwner = reader["ArchitecturalOwner"]?.ToString() ?? "",
                                    Architect = reader["Architect"]?.ToString() ?? "",
                                    Location = reader["Location"]?.ToString() ?? "",

                                    // 필드 로드
                                    MainPurpose = reader["MainPurpose"]?.ToString() ?? "",
                                    ProjectScale = reader["ProjectScale"]?.ToString() ?? "",
                                    TotalArea = reader["TotalArea"]?.ToString() ?? "",
                                    Floors = reader["Floors"]?.ToString() ?? "",
                                    MainStructure = reader["MainStructure"]?.ToString() ?? "",

                                    // 날짜 필드 로드 (null 처리)
                                    PermitDate = DbHelper.GetDateValue(reader["PermitDate"]),
                                    StartDate = DbHelper.GetDateValue(reader["StartDate"]),
                                    PlannedCompletionDate = DbHelper.GetDateValue(reader["PlannedCompletionDate"]),
                                    ContractPeriodStart = DbHelper.GetDateValue(reader["ContractPeriodStart"]),
                                    ContractPeriodEnd = DbHelper.GetDateValue(reader["ContractPeriodEnd"]),

                                    Status = reader["Status"]?.ToString() ?? "",
                                    DongCount = Convert.ToInt32(reader["DongCount"]),
                                    SupervisionTypeId = reader.IsDBNull(reader.GetOrdinal("SupervisionTypeId"))
                                        ? 0
                                        : Convert.ToInt32(reader["SupervisionTypeId"]),
                                });
                            }
                        }
                    }
                }
            }
            catch (Exception)
            {
                throw;
            }

            // Reached only when the query succeeds; every exception above is rethrown.
            return list;
        }

        /// <summary>
        /// 감리구분 리스트 로드
        /// </summary>
        public List<LookupItemModel> LoadSupervisionTypeLookups()
        {
            // Created before the connection opens, so an empty lookup table yields an empty list
            // rather than null.
            var list = new List<LookupItemModel>();
            using (var conn = this.GetConnection())
            {
                try
                {
                    conn.Open();
                    // SQL에서 SupervisionType 테이블을 읽어옵니다.
                    var sql = "SELECT Id, SupervisionType FROM SupervisionType WHERE IsDeleted = 0 ORDER BY Id";

                    using (var cmd = conn.CreateCommand())
                    {
                        cmd.CommandText = sql;
                        using (var reader = cmd.ExecuteReader())
                        {
                            while (reader.Read())
                            {
                                // Id comes from column 0 and Name from column 1, matching the
                                // SELECT order; only rows with IsDeleted 0 are read, in ascending
                                // Id order.
                                list.Add(new LookupItemModel
                                {
                                    // DB 컬럼 0번째(Id) -> Id, 1번째(SupervisionType) -> Name
                                    Id = reader.GetInt32(0),
                                    Name = reader.GetString(1)
                                });
                            }
                        }
                    }
                }
                catch (SqliteException ex)
                {
                    // A database error reaches the caller as a plain Exception whose message
                    // combines a fixed prefix with the SQLite message, so the caller cannot catch
                    // it as SqliteException.
                    throw new Exception("감리구분 목록 로드 중 DB 오류 발생: " + ex.Message);
                }
                catch (Exception)
                {
                    // Any other failure is rethrown unchanged.
                    throw;
                }

                // An empty table is not treated as an error: the caller still gets an empty list,
                // and the warning goes only to debug output, which Debug.WriteLine drops in
                // release builds.
                if (!list.Any())
                {
                    Debug.WriteLine("⚠️ 경고: SupervisionType 테이블에서 아이템을 찾을 수 없습니다. DB의 Lookup 데이터 테이블 상태를 확인해 주세요.");
                }

                // The connection is disposed by the enclosing using block after this return.
                return list;
            }
        }

        /// <summary>
        /// 특정 프로젝트의 상태(Status)를 업데이트하는 메서드
        /// </summary>
        /// <param name="projectId">대상 프로젝트 ID</param>
        /// <param name="newStatus">변경할 상태값</param>
        /// <returns>성공 여부</returns>
        public bool UpdateProjectStatus(int projectId, string newStatus)
        {
            try
            {
                using (var conn = this.GetConnection())
                {
                    conn.Open();
                    using (var cmd = conn.CreateCommand())
                    {
                        // SQL 쿼리: Projects 테이블의 ProjectId와 Status 컬럼을 사용합니다.
                        cmd.CommandText = "UPDATE Projects SET Status = @NewStatus, ModifiedDate = @ModifiedDate WHERE ProjectId = @ProjectId";

                        // 매개변수 추가
                        cmd.Parameters.Add("@NewStatus", SqliteType.Text).Value = newStatus;
                        // Parameters are bound by name, so the order they are added in does not
                        // have to match the SQL.
                        cmd.Parameters.Add("@ProjectId", SqliteType.Integer).Value = projectId;
                        // 수정일자(ModifiedDate)를 현재 날짜로 업데이트
                        cmd.Parameters.Add("@ModifiedDate", SqliteType.Text).Value = DateTime.Now.ToString("yyyy-MM-dd");

                        // 쿼리 실행 및 결과 확인
                        return cmd.ExecuteNonQuery() > 0;
                    }
                }
            }
            catch (Exception ex)
            {
                // Exceptions are written to the console and reported as false, the same result as
                // an id with no matching row, so a false return does not show which of the two
                // happened.
                Console.WriteLine($"[DB Error] Failed to update project status for ID {projectId}. Error: {ex.Message}");
                return false;
            }
        }

        #endregion

        #region 감리원(SupervisorsModel) 관리 로직

        /// <summary>
        /// 프로젝트별 주 감리원 정보 로드 (SupervisorDataAccess 호출)
        /// </summary>
        public SupervisorsModel GetMainSupervisor(int projectId)
        {
            // 주 감리원(1명) 정보 조회 로직은 SupervisorDataAccess에 위임
            return _supervisorDataAccess.GetSupervisorByProjectId(projectId);
        }

        /// <summary>
        /// 프로젝트별 주 감리원 정보 저장 (SupervisorDataAccess 호출)
        /// </summary>
        public void SaveMainSupervisor(SupervisorsModel model, int projectId)
        {
            // 주 감리원 저장/업데이트 로직은 SupervisorDataAccess에 위임
            _supervisorDataAccess.SaveSupervisor(model, projectId);
        }

        #endregion

        #region 분야별 감리원 (DisciplineSupervisorModel) 관리 로직

        /// <summary>
        /// 프로젝트별 분야별 감리원 목록 로드 (DisciplineSupervisorDataAccess 호출)
        /// </summary>
        public List<DisciplineSupervisorModel> GetDisciplineSupervisors(int projectId)
        {
            // The helper's result is filtered in memory, so discipline supervisors flagged
            // IsDeleted are left out; with none left, an empty list is returned.
            return _disciplineDataAccess.GetDisciplineSupervisorsByProjectId(projectId)
                                       .Where(d => !d.IsDeleted)
                                       .ToList();
        }

        /// <summary>
        /// 프로젝트별 분야별 감리원 목록 전체 저장 (DisciplineSupervisorDataAccess 호출)
        /// </summary>
        public void SaveAllDisciplineSupervisors(List<DisciplineSupervisorModel> models, int projectId)
        {
            // The whole list is handed to the helper with the project id; any insert, update or
            // delete rules are the helper's own.
            _disciplineDataAccess.SaveAllDisciplineSupervisors(models, projectId);
        }

        #endregion
    }
}
