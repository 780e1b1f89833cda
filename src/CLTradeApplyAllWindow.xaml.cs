/*
 * Code-behind for the bulk judgment window; it only loads its XAML and closes on the close button,
 * so the work is left to its DataContext.
 */
using System.Windows;

namespace Chicklist
{
    /// <summary>판정 일괄 적용 (DataContext: CLTradeInputViewModel)</summary>
    public partial class CLTradeApplyAllWindow : Window
    {
        public CLTradeApplyAllWindow()
        {
            InitializeComponent();
        }

        private void Close_Click(object sender, RoutedEventArgs e) => Close();
    }
}
