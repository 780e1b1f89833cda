/*
 * Backs a project editing window. It holds one project and its list of dong entries, keeps the
 * project's DongCount in step with the entries not flagged deleted, and saves edits through a
 * ProjectRepository opened on a local database file. Commands check state first, then reach the
 * view only through events for messages, confirmations, closing and opening child windows.
 * Deletion is soft: entries and the project are flagged IsDeleted = 1 and saved, not removed. A
 * new project keeps ProjectId 0 until SaveAll assigns the id the repository returns.
 */
using System;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Linq;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Chicklist.Data;
using Chicklist.Models;
using System.Collections.Generic;


namespace Chicklist.ViewModels
{
    public partial class ProjectOverviewViewModel : ObservableObject
    {
        private readonly ProjectRepository _repo;

        [ObservableProperty]
        private ProjectModel _currentProject;

        [ObservableProperty]
        private DongInfoModel _selectedDong;

        /// <summary>
        /// Each event is raised with ?., so an event nobody subscribed to is skipped silently. An
        /// unsubscribed RequestConfirm yields null, which is not true, so any action gated on
        /// confirmation does nothing.
        /// </summary>
        public event Action RequestClose;
        public event Action<int> RequestOpenSupervisors;
        public event Action<int> RequestOpenContractors;
        public event Action<string> RequestMessage;
        public event Func<string, bool> RequestConfirm;
        public event Action RequestRefreshDongs;

        [ObservableProperty]
        private ObservableCollection<LookupItemModel> _supervisionTypeLookupList
            = new ObservableCollection<LookupItemModel>();

        public ProjectOverviewViewModel()
        {
            _repo = new ProjectRepository("checklist.db");
            // Starts with an empty unsaved project (id 0) and an empty list, so commands and the
            // count handler never meet a null project before LoadProject runs.
            CurrentProject = new ProjectModel { ProjectId = 0, Dongs = new ObservableCollection<DongInfoModel>() };
            AttachDongCollection(CurrentProject);
            LoadLookups();
        }

        /// <summary>
        /// Runs on every CurrentProject assignment. Moving the CollectionChanged handler from the
        /// old list to the new one stops edits to a replaced project's list from recounting the
        /// current one.
        /// </summary>
        partial void OnCurrentProjectChanged(ProjectModel oldValue, ProjectModel newValue)
        {
            DetachDongCollection(oldValue);
            AttachDongCollection(newValue);
            UpdateDongCount();
        }

        private void AttachDongCollection(ProjectModel project)
        {
            if (project?.Dongs != null)
                project.Dongs.CollectionChanged += Dongs_CollectionChanged;
        }
        private void DetachDongCollection(ProjectModel project)
        {
            if (project?.Dongs != null)
                project.Dongs.CollectionChanged -= Dongs_CollectionChanged;
        }
        private void Dongs_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            UpdateDongCount();
        }
        private void UpdateDongCount()
        {
            if (CurrentProject == null) return;
            // Soft-deleted entries stay in Dongs, so only IsDeleted == 0 counts. For example,
            // three entries with one flagged give 2.
            CurrentProject.DongCount = CurrentProject.Dongs.Count(d => d.IsDeleted == 0);
        }

        public void LoadProject(int projectId)
        {
            try
            {
                var project = _repo.LoadProject(projectId);
                // A null result leaves the current project, possibly the empty default, in place.
                if (project != null) CurrentProject = project;
            }
            catch (Exception ex)
            {
                // 창이 열리기 전(이벤트 구독 전)에 불리므로 직접 알림
                CustomMessageBox.Show($"프로젝트 로드 중 오류 발생: {ex.Message}", "오류", CustomMessageBox.MessageBoxType.Warning);
            }
        }

        private void LoadLookups()
        {
            try
            {
                List<LookupItemModel> types = _repo.LoadSupervisionTypeLookups();
                SupervisionTypeLookupList = new ObservableCollection<LookupItemModel>(types);
            }
            catch (Exception ex)
            {
                // 생성자에서 불리므로(이벤트 구독 전) 직접 알림
                CustomMessageBox.Show($"감리구분 로드 오류: {ex.Message}", "오류", CustomMessageBox.MessageBoxType.Warning);
            }
        }

        [RelayCommand]
        private void AddDong()
        {
            // The default name comes from the live count: with 2 live entries the new one is named
            // "3동". For an unsaved project the copied ProjectId is 0 until SaveAll fills it in.
            int count = CurrentProject.Dongs.Count(d => d.IsDeleted == 0);
            var newDong = new DongInfoModel
            {
                DongName = $"{count + 1}동",
                ProjectId = CurrentProject.ProjectId,
                BasementFloors = 0,
                GroundFloors = 0,
                IsDeleted = 0
            };
            CurrentProject.Dongs.Add(newDong);
            SelectedDong = newDong;
        }

        [RelayCommand]
        private void RemoveDong()
        {
            if (SelectedDong == null)
            {
                RequestMessage?.Invoke("삭제할 동을 먼저 선택해주세요.");
                return;
            }

            if (RequestConfirm?.Invoke($"'{SelectedDong.DongName}' 정보를 삭제하시겠습니까?") == true)
            {
                // The entry stays in Dongs with the flag set, and the whole list, flag included,
                // is written to the repository at once.
                SelectedDong.IsDeleted = 1;
                _repo.SaveDongList(CurrentProject.ProjectId, CurrentProject.Dongs);
                SelectedDong = null;
                // Changing IsDeleted raises no CollectionChanged, so the count must be refreshed
                // here explicitly.
                UpdateDongCount();
                // The collection itself did not change, so the view is told to refresh its dong
                // display.
                RequestRefreshDongs?.Invoke();
                RequestMessage?.Invoke("삭제되었습니다. (저장 버튼을 누르면 최종 반영됩니다.)");
            }
        }

        [RelayCommand]
        private void SaveAll()
        {
            if (string.IsNullOrWhiteSpace(CurrentProject.ProjectName))
            {
                RequestMessage?.Invoke("사업명은 필수 입력 항목입니다.");
                return;
            }

            try
            {
                // Only an unsaved project (id 0) takes the returned id. For example, a new project
                // saved as 7 gets ProjectId 7, and every entry still at 0 also gets 7 before the
                // list is saved under 7.
                int savedProjectId = _repo.SaveProject(CurrentProject);
                if (CurrentProject.ProjectId == 0)
                    CurrentProject.ProjectId = savedProjectId;

                foreach (var dong in CurrentProject.Dongs)
                {
                    if (dong.ProjectId == 0)
                        dong.ProjectId = savedProjectId;
                }

                _repo.SaveDongList(savedProjectId, CurrentProject.Dongs);
                RequestMessage?.Invoke("성공적으로 저장되었습니다.");
            }
            catch (Exception ex)
            {
                RequestMessage?.Invoke($"저장 중 오류 발생: {ex.Message}");
            }
        }

        [RelayCommand]
        private void DeleteProject()
        {
            if (CurrentProject.ProjectId == 0)
            {
                RequestMessage?.Invoke("저장되지 않은 프로젝트는 삭제할 수 없습니다.");
                return;
            }

            if (RequestConfirm?.Invoke($"프로젝트 '{CurrentProject.ProjectName}'을(를) 정말 삭제하시겠습니까?\n이 작업은 되돌릴 수 없습니다.") == true)
            {
                try
                {
                    // Soft delete: the project row is saved with the flag rather than removed. The
                    // window closes only after the save succeeds.
                    CurrentProject.IsDeleted = 1;
                    _repo.SaveProject(CurrentProject);
                    RequestMessage?.Invoke("프로젝트가 삭제되었습니다.");
                    RequestClose?.Invoke();
                }
                catch (Exception ex)
                {
                    // Restores the flag so the in-memory project matches what is stored after a
                    // failed save.
                    CurrentProject.IsDeleted = 0;
                    RequestMessage?.Invoke($"삭제 실패: {ex.Message}");
                }
            }
        }

        [RelayCommand]
        private void CloseWindow()
        {
            RequestClose?.Invoke();
        }

        [RelayCommand]
        private void ManageSupervisors()
        {
            // An id of zero or less means the project has no stored row yet. The child windows are
            // keyed by the saved id, so they open only for a saved project.
            if (CurrentProject.ProjectId <= 0)
            {
                RequestMessage?.Invoke("프로젝트를 먼저 저장해야 감리자 관리가 가능합니다.");
                return;
            }
            RequestOpenSupervisors?.Invoke(CurrentProject.ProjectId);
        }

        [RelayCommand]
        private void ManageContractor()
        {
            if (CurrentProject.ProjectId <= 0)
            {
                RequestMessage?.Invoke("프로젝트를 먼저 저장해야 시공자 관리가 가능합니다.");
                return;
            }
            RequestOpenContractors?.Invoke(CurrentProject.ProjectId);
        }
    }
}
