/*
 * Edits one supervision log entry in a dialog: weather, special notes, issues and actions, and
 * rows the user types in. The constructor copies the entry's fields into bindable properties and
 * loads the linked and user rows through the trade repository. Save writes the content and the
 * user rows. Only when both writes report success does it copy the edits back to the entry it was
 * given and close with OK. Cancel leaves the entry untouched.
 */
using System;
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
    /// 감리일지 수정: 날씨, 특이사항, 지적사항 및 조치, 직접 입력 항목 편집
    /// </summary>
    public partial class SupervisionLogEditViewModel : ObservableObject
    {
        private readonly TradeRepository _repo;
        private readonly LogItemModel _item;

        public string ProjectName { get; }
        public string IssuedDate => _item.IssuedDate ?? "";
        public string DocumentNumber => _item.DocumentNumber ?? "";
        public ObservableCollection<string> WeatherList { get; }

        /// <summary>
        /// These are edited copies; the entry itself changes only after a successful Save.
        /// </summary>
        [ObservableProperty] private string? _weather;
        [ObservableProperty] private string? _specialNote;
        [ObservableProperty] private string? _issueAndAction;

        // 공종별 체크리스트에서 불러온 항목 (읽기 전용)
        public ObservableCollection<LinkedTradeDto> LinkedTrades { get; } = new();

        // 직접 입력 항목
        public ObservableCollection<UserTradeModel> UserTrades { get; } = new();
        [ObservableProperty] private UserTradeModel? _selectedUserTrade;

        public SupervisionLogEditViewModel(LogItemModel item, ObservableCollection<string> weatherList, int projectId, string projectName)
        {
            _repo = new TradeRepository("checklist.db");
            _item = item;
            ProjectName = projectName;
            WeatherList = weatherList ?? new ObservableCollection<string>();

            // The backing fields are assigned directly, so no change notifications fire during
            // construction.
            _weather = item.Weather;
            _specialNote = item.SpecialNote;
            _issueAndAction = item.IssueAndAction;

            foreach (var t in _repo.GetLinkedTrades(item.LogId)) LinkedTrades.Add(t);
            foreach (var u in _repo.GetUserTrades(item.LogId)) UserTrades.Add(u);
        }

        [RelayCommand]
        private void AddUserTrade()
        {
            var row = new UserTradeModel();
            UserTrades.Add(row);
            SelectedUserTrade = row;
        }

        [RelayCommand]
        private void RemoveUserTrade()
        {
            // Removes the row from the in-memory list only; nothing is written until Save sends
            // the rows that remain.
            if (SelectedUserTrade != null) UserTrades.Remove(SelectedUserTrade);
        }

        [RelayCommand]
        private void Save(Window window)
        {
            try
            {
                // 세 칸이 모두 빈 행은 저장하지 않음
                var rows = UserTrades.Where(u => !string.IsNullOrWhiteSpace(u.DisciplineAndSub)
                                              || !string.IsNullOrWhiteSpace(u.WorkAndCategory)
                                              || !string.IsNullOrWhiteSpace(u.ReviewDetail)).ToList();

                // The content update runs first. Because of the ||, a failed content update skips
                // the user-row save. Either failure shows an error and keeps the dialog open.
                if (!_repo.UpdateSupervisionLogContent(_item.LogId, Weather ?? "", SpecialNote ?? "", IssueAndAction ?? "")
                    || !_repo.SaveUserTrades(_item.LogId, rows))
                {
                    CustomMessageBox.Show("일지 저장에 실패했습니다.", "오류", CustomMessageBox.MessageBoxType.Warning);
                    return;
                }

                // Copied back only after both writes succeed, so the caller's entry matches what
                // was stored.
                _item.Weather = Weather;
                _item.SpecialNote = SpecialNote;
                _item.IssueAndAction = IssueAndAction;
                if (window != null) window.DialogResult = true;
            }
            catch (Exception ex)
            {
                CustomMessageBox.Show($"저장 중 오류가 발생했습니다: {ex.Message}", "오류", CustomMessageBox.MessageBoxType.Warning);
            }
        }

        [RelayCommand]
        private void Cancel(Window window)
        {
            if (window != null) window.DialogResult = false;
        }

        // 일지에 연결된 공종별 점검 항목 (TradeRepository.GetLinkedTrades)
        public class LinkedTradeDto
        {
            public string DisciplineDisplay { get; set; } = "";
            public string CheckItemName { get; set; } = "";
            public string CheckResult { get; set; } = "";
            public int CLTradeId { get; set; }
            public string WorkType { get; set; } = "";
            public int DongId { get; set; }
        }

        // 일지에 직접 입력한 항목 (UserCLTrade)
        public class UserTradeModel
        {
            public string DisciplineAndSub { get; set; } = "";
            public string WorkAndCategory { get; set; } = "";
            public string ReviewDetail { get; set; } = "";
        }
    }
}
