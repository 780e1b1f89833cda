/*
 * Code-behind for the info window: shows the executing assembly's version after the label "버전" and
 * closes on the close button.
 */
using System.Reflection;
using System.Windows;

namespace Chicklist
{
    public partial class InfoWindow : Window
    {
        public InfoWindow()
        {
            InitializeComponent();
            // 실행 파일(어셈블리)의 버전 표시
            VersionText.Text = $"버전 {Assembly.GetExecutingAssembly().GetName().Version}";
        }

        private void Close_Click(object sender, RoutedEventArgs e) => Close();
    }
}
