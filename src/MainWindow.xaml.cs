using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Chicklist.ViewModels;
using Chicklist.Models;

namespace Chicklist
{
    public partial class MainWindow : Window
    {
        public MainWindow()
        {
            InitializeComponent();
        }

        // 이미 선택된 행을 다시 클릭 시 선택 해제 로직
        private void ProjectList_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            var dataGrid = sender as DataGrid;
            if (dataGrid == null || dataGrid.SelectedItem == null) return;

            var source = e.OriginalSource as DependencyObject;
            var dataGridRow = FindVisualParent<DataGridRow>(source);

            // 클릭한 행이 현재 선택된 행이면 선택 해제
            if (dataGridRow != null && dataGridRow.IsSelected && dataGridRow.DataContext == dataGrid.SelectedItem)
            {
                dataGrid.SelectedItem = null;
                e.Handled = true;
            }
        }

        // 시각 트리에서 지정한 형식의 부모 요소를 찾음
        private static T? FindVisualParent<T>(DependencyObject? child) where T : DependencyObject
        {
            while (child != null && child is not T)
                child = System.Windows.Media.VisualTreeHelper.GetParent(child);
            return child as T;
        }
    }
}
