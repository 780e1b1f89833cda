using Microsoft.Web.WebView2.Core;
using Microsoft.Web.WebView2.Wpf;
using System.Windows;
using System.Windows.Controls;

namespace Chicklist
{
    /// <summary>
    /// 출력 옵션 팝업
    /// </summary>
    public partial class StepChecklistPrintOptionWindow : Window
    {
        public StepPrintOptions ResultOptions { get; private set; }

        public StepChecklistPrintOptionWindow()
        {
            InitializeComponent();
        }

        private void BtnOk_Click(object sender, RoutedEventArgs e)
        {
            ResultOptions = new StepPrintOptions
            {
                ShowDocNum = ChkDocNum.IsChecked == true,
                ShowPageNum = ChkPageNum.IsChecked == true
            };
            this.DialogResult = true;
        }

        private void BtnCancel_Click(object sender, RoutedEventArgs e) => this.DialogResult = false;
    }

    public class StepPrintOptions
    {
        public bool ShowDocNum { get; set; }
        public bool ShowPageNum { get; set; }
    }
}
