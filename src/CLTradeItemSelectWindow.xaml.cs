/*
 * Code-behind for the master item selection dialog: OK confirms the selection on its view model
 * and closes the dialog.
 */
using System.Windows;
using Chicklist.ViewModels;

namespace Chicklist
{
    /// <summary>마스터 점검항목 추가 선택 (DataContext: CLTradeItemSelectViewModel)</summary>
    public partial class CLTradeItemSelectWindow : Window
    {
        public CLTradeItemSelectWindow()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Confirms the selection before setting DialogResult, which closes the modal dialog; if
        /// the DataContext is some other type, only the dialog closes.
        /// </summary>
        private void Ok_Click(object sender, RoutedEventArgs e)
        {
            (DataContext as CLTradeItemSelectViewModel)?.ConfirmSelection();
            DialogResult = true;
        }
    }
}
