using Chicklist.Models;
using Chicklist.ViewModels;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;

namespace Chicklist
{
    public partial class ProjectMGR : Window
    {
        public ProjectMGR()
        {
            InitializeComponent();

            this.Loaded += ProjectMGR_Loaded;
        }
        private void ProjectMGR_Loaded(object sender, RoutedEventArgs e)
        {
            if (this.DataContext is ProjectOverviewViewModel vm)
            {
                vm.RequestClose += OnRequestClose;
                vm.RequestOpenSupervisors += OnRequestOpenSupervisors;
                vm.RequestOpenContractors += OnRequestOpenContractors;
                vm.RequestMessage += OnRequestMessage;
                vm.RequestConfirm += OnRequestConfirm;
                vm.RequestRefreshDongs += OnRequestRefreshDongs; 
            }
        }

        private void OnRequestClose()
        {
            this.Close();
        }

        private void OnRequestOpenSupervisors(int projectId)
        {
            var win = new SupervisorsWindow(projectId) { Owner = this };
            win.ShowDialog();
        }

        private void OnRequestOpenContractors(int projectId)
        {
            var win = new BuilderManager(projectId) { Owner = this };
            win.ShowDialog();
        }
        protected override void OnClosed(EventArgs e)
        {
            if (this.DataContext is ProjectOverviewViewModel vm)
            {
                vm.RequestClose -= OnRequestClose;
                vm.RequestOpenSupervisors -= OnRequestOpenSupervisors;
                vm.RequestOpenContractors -= OnRequestOpenContractors;
                vm.RequestMessage -= OnRequestMessage;
                vm.RequestConfirm -= OnRequestConfirm;
                vm.RequestRefreshDongs -= OnRequestRefreshDongs; 
            }
            base.OnClosed(e);
        }
        private void DongsFilter_Filter(object sender, FilterEventArgs e)
        {
            // 현재 필터링 중인 항목을 DongInfoModel 타입으로 가져옵니다.
            if (e.Item is DongInfoModel dong)
            {
                // IsDeleted가 0(활성)인 데이터만 통과시킵니다.
                e.Accepted = (dong.IsDeleted == 0);
            }
            else
            {
                e.Accepted = false;
            }
        }
        private void OnRequestMessage(string message)
        {
            // WPF 기본 팝업으로 알림 표시
            MessageBox.Show(message, "알림", MessageBoxButton.OK, MessageBoxImage.Information);
        }

        private bool OnRequestConfirm(string message)
        {
            // WPF 기본 팝업으로 예/아니오 확인
            var result = MessageBox.Show(message, "확인", MessageBoxButton.YesNo, MessageBoxImage.Question);
            return result == MessageBoxResult.Yes;
        }
        private void OnRequestRefreshDongs()
        {
            // XAML에서 생성된 CollectionViewSource를 조회하여 새로고침
            if (this.Resources["ActiveDongs"] is CollectionViewSource activeDongs)
            {
                // 셀 편집 중(EditItem)에는 Refresh 가 예외를 내므로 편집을 먼저 확정 (잘못된 값이면 취소)
                if (!DongGrid.CommitEdit(DataGridEditingUnit.Row, true))
                    DongGrid.CancelEdit(DataGridEditingUnit.Row);
                activeDongs.View.Refresh();
            }
        }
    }
}
