/*
 * Loads one project's main supervisor and its per-discipline assistant supervisors from a
 * ProjectRepository into bindable properties, lets the grid add and remove assistants, and writes
 * everything back with a single Save command. A removed assistant is flagged IsDeleted and parked
 * in _removedSupervisors, so Save hands the repository both the remaining rows and the removed
 * ones in one list. The parked list is emptied only after both repository calls succeed, so a
 * failed save keeps the removed rows for the next attempt.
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
    /// 감리자 관리 (총괄 감리자 + 공종별 건축사보)
    /// </summary>
    public partial class SupervisorsViewModel : ObservableObject
    {
        private readonly ProjectRepository _repo;
        private readonly int _projectId;

        // 그리드에서 삭제한 건축사보 (저장 시 IsDeleted로 반영)
        private readonly List<DisciplineSupervisorModel> _removedSupervisors = new();

        [ObservableProperty]
        private SupervisorsModel _mainSupervisor;

        [ObservableProperty]
        private ObservableCollection<DisciplineSupervisorModel> _disciplineSupervisors;

        [ObservableProperty]
        private DisciplineSupervisorModel? _selectedDisciplineSupervisor;

        public SupervisorsViewModel(int projectId)
        {
            _projectId = projectId;
            _repo = new ProjectRepository("checklist.db");
            // When the project has no stored main supervisor, the form edits a new model with only
            // ProjectId set, and Save passes that fresh object to the repository.
            _mainSupervisor = _repo.GetMainSupervisor(projectId) ?? new SupervisorsModel { ProjectId = projectId };
            _disciplineSupervisors = new ObservableCollection<DisciplineSupervisorModel>(_repo.GetDisciplineSupervisors(projectId));
        }

        [RelayCommand]
        private void AddDisciplineSupervisor()
        {
            var item = new DisciplineSupervisorModel { ProjectId = _projectId };
            DisciplineSupervisors.Add(item);
            // Selecting the new row means Remove acts on it immediately if the user changes their
            // mind.
            SelectedDisciplineSupervisor = item;
        }

        [RelayCommand]
        private void RemoveDisciplineSupervisor()
        {
            if (SelectedDisciplineSupervisor == null)
            {
                CustomMessageBox.Show("삭제할 건축사보를 먼저 선택해주세요.", "알림", CustomMessageBox.MessageBoxType.Warning);
                return;
            }

            // Flag and park the item before removing it from the grid collection, because after
            // Remove the parked list is the only place that still holds it for Save.
            SelectedDisciplineSupervisor.IsDeleted = true;
            _removedSupervisors.Add(SelectedDisciplineSupervisor);
            DisciplineSupervisors.Remove(SelectedDisciplineSupervisor);
            // Clearing the selection makes a second Remove without a new selection show the
            // warning instead of parking the same item twice.
            SelectedDisciplineSupervisor = null;
        }

        [RelayCommand]
        private void Save()
        {
            try
            {
                _repo.SaveMainSupervisor(MainSupervisor, _projectId);
                // Remaining rows come first and removed rows follow. A row that was added and then
                // removed before any save is also sent here, with IsDeleted set and its ProjectId
                // filled.
                _repo.SaveAllDisciplineSupervisors(DisciplineSupervisors.Concat(_removedSupervisors).ToList(), _projectId);
                // This runs only if both saves above returned without throwing. On an exception
                // the parked rows stay and are sent again by the next Save.
                _removedSupervisors.Clear();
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
