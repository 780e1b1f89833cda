/*
 * Edits one project's contractor and that contractor's managers per discipline. The constructor
 * loads the project's first contractor, or a blank one tied to the project, together with its
 * managers. Add and Remove change only the in-memory grid. Save writes the contractor first and
 * then all managers, including the ones removed since the last save.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using Chicklist.Data;
using Chicklist.Models;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;

namespace Chicklist.ViewModels
{
    /// <summary>
    /// 시공자 관리 (프로젝트의 시공자 + 공종별 시공 관리자)
    /// </summary>
    public partial class BuilderManagerViewModel : ObservableObject
    {
        private readonly ContractorRepository _repo;

        // 그리드에서 삭제한 시공 관리자 (저장 시 IsDeleted로 반영)
        private readonly List<ContractorManagerModel> _removedManagers = new();

        [ObservableProperty]
        private ContractorModel _contractor;

        [ObservableProperty]
        private ObservableCollection<ContractorManagerModel> _managers;

        [ObservableProperty]
        private ContractorManagerModel? _selectedManager;

        public BuilderManagerViewModel(int projectId)
        {
            _repo = new ContractorRepository("checklist.db");
            // 총괄표 출력과 같이 프로젝트의 첫 번째 시공자를 사용
            _contractor = _repo.GetContractorsByProject(projectId).FirstOrDefault() ?? new ContractorModel { ProjectId = projectId };
            // A contractor whose Id is 0 has not been stored yet, so no managers are queried and
            // the grid starts empty.
            _managers = new ObservableCollection<ContractorManagerModel>(
                _contractor.Id > 0 ? _repo.GetDisciplineManagers(_contractor.Id) : new List<ContractorManagerModel>());
        }

        [RelayCommand]
        private void AddManager()
        {
            // The new row takes the current contractor's Id, which is still 0 while that
            // contractor has not been saved.
            var item = new ContractorManagerModel { ContractorId = Contractor.Id };
            Managers.Add(item);
            SelectedManager = item;
        }

        [RelayCommand]
        private void RemoveManager()
        {
            if (SelectedManager == null)
            {
                CustomMessageBox.Show("삭제할 시공 관리자를 먼저 선택해주세요.", "알림", CustomMessageBox.MessageBoxType.Warning);
                return;
            }

            // The row is flagged and kept in the removed list rather than simply dropped, so the
            // next Save still passes it to the repository.
            SelectedManager.IsDeleted = true;
            _removedManagers.Add(SelectedManager);
            Managers.Remove(SelectedManager);
            SelectedManager = null;
        }

        [RelayCommand]
        private void Save()
        {
            try
            {
                _repo.SaveContractor(Contractor);
                // The removed rows are sent together with the visible ones. The list is cleared
                // only after both saves return, so a failed save keeps them for the next attempt.
                _repo.SaveAllDisciplineManagers(Managers.Concat(_removedManagers).ToList(), Contractor.Id);
                _removedManagers.Clear();
                CustomMessageBox.Show("저장되었습니다.", "알림", CustomMessageBox.MessageBoxType.Info);
            }
            catch (Exception ex)
            {
                CustomMessageBox.Show($"저장 중 오류 발생: {ex.Message}", "오류", CustomMessageBox.MessageBoxType.Warning);
            }
        }

        [RelayCommand]
        private void Close(Window window) => window?.Close();
    }
}
