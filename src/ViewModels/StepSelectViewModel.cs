/*
 * Backs the dialog that picks a stage and an inspection period before a round is created. The
 * stage list loads once from the repository, and the two dates are set from outside the view
 * model. Confirm gives an OK result only when a stage and both dates are present.
 */
using System;
using System.Collections.ObjectModel;
using System.Windows;
using Chicklist.Data;
using Chicklist.Models;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;

namespace Chicklist.ViewModels
{
    /// <summary>
    /// 단계별 체크리스트 차수 추가: 단계와 점검기간 선택
    /// </summary>
    public partial class StepSelectViewModel : ObservableObject
    {
        public ObservableCollection<StageModel> Stages { get; }

        [ObservableProperty] private StageModel? _selectedStage;

        // 달력에서 선택한 기간 (StepSelectWindow 코드비하인드가 설정)
        [ObservableProperty]
        [NotifyPropertyChangedFor(nameof(PeriodText))]
        private DateTime? _newPeriodStart;

        [ObservableProperty]
        [NotifyPropertyChangedFor(nameof(PeriodText))]
        private DateTime? _newPeriodEnd;

        /// <summary>
        /// Shows the range once a start date exists. If only the start is set, the null end date
        /// formats as empty text after the tilde.
        /// </summary>
        public string PeriodText => NewPeriodStart.HasValue
            ? $"{NewPeriodStart:yyyy-MM-dd} ~ {NewPeriodEnd:yyyy-MM-dd}"
            : "달력에서 기간을 선택하세요";

        public StepSelectViewModel(StageRepository stageRepository)
        {
            Stages = new ObservableCollection<StageModel>(stageRepository.GetStages());
        }

        [RelayCommand]
        private void Confirm(Window window)
        {
            if (SelectedStage == null)
            {
                CustomMessageBox.Show("단계를 선택해주세요.", "알림", CustomMessageBox.MessageBoxType.Info);
                return;
            }
            if (!NewPeriodStart.HasValue || !NewPeriodEnd.HasValue)
            {
                CustomMessageBox.Show("점검기간을 선택해주세요.", "알림", CustomMessageBox.MessageBoxType.Info);
                return;
            }
            // Setting DialogResult closes the modal window and makes ShowDialog return true to the
            // caller.
            window.DialogResult = true;
        }

        [RelayCommand]
        private void Cancel(Window window) => window.DialogResult = false;
    }
}
