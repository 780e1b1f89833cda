using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using Chicklist.Data;
using Chicklist.Models;

namespace Chicklist
{
    public partial class LogSourceSelectWindow : Window
    {
        public DateTime SelectedDate { get; set; } = DateTime.Today;
        public List<TradeGroupModel> SelectedGroups { get; private set; } = new List<TradeGroupModel>();
        public List<TradeGroupModel> UnmappedGroups { get; set; }

        private readonly TradeRepository _repo;
        private readonly int _projectId;

        public LogSourceSelectWindow(List<TradeGroupModel> unmappedGroups, TradeRepository repo, int projectId)
        {
            InitializeComponent();
            _repo = repo;
            _projectId = projectId;
            this.UnmappedGroups = unmappedGroups;
            this.DataContext = this;

            // 초기 달력 날짜 설정
            LogDatePicker.SelectedDate = SelectedDate;
        }

        // [일반] 일지 생성 버튼
        private void Confirm_Click(object sender, RoutedEventArgs e)
        {
            SyncSelectedDate();
            if (IsDateAlreadyExists()) return;

            // 리스트에서 IsSelected가 true인 항목만 추출
            SelectedGroups = UnmappedGroups?.Where(x => x.IsSelected).ToList() ?? new List<TradeGroupModel>();

            // 공종을 선택하지 않은 경우
            if (!SelectedGroups.Any())
            {
                if (!CustomMessageBox.Show($"{SelectedDate:yyyy-MM-dd} 날짜로 빈 일지를 생성하시겠습니까?", "빈 일지 생성 확인", CustomMessageBox.MessageBoxType.Confirm))
                    return;
            }

            this.DialogResult = true;
        }

        // [특별] 빈 일지 생성 버튼
        private void EmptyLog_Click(object sender, RoutedEventArgs e)
        {
            SyncSelectedDate();
            if (IsDateAlreadyExists()) return;

            SelectedGroups.Clear(); // 빈 일지이므로 확실하게 비움
            this.DialogResult = true;
        }

        private void SyncSelectedDate()
        {
            if (LogDatePicker.SelectedDate.HasValue)
            {
                SelectedDate = LogDatePicker.SelectedDate.Value;
            }
        }

        // 선택한 날짜에 이미 작성된 일지가 있는지 DB에서 조회
        private bool IsDateAlreadyExists()
        {
            int exists = _repo.GetExistingLogId(_projectId, SelectedDate.ToString("yyyy-MM-dd"));

            if (exists > 0)
            {
                CustomMessageBox.Show($"{SelectedDate:yyyy-MM-dd} 날짜에 이미 작성된 일지가 있습니다.\n중복 생성이 불가능하므로 기존 일지를 확인해 주세요.",
                              "날짜 중복",
                              CustomMessageBox.MessageBoxType.Warning);
                return true;
            }
            return false;
        }

        private void Cancel_Click(object sender, RoutedEventArgs e) => this.DialogResult = false;
    }
}
