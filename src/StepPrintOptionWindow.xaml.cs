using System.Windows;

namespace Chicklist
{
    public partial class StepPrintOptionWindow : Window
    {
        public StepPrintOptionWindow()
        {
            InitializeComponent();
        }

        private void BtnPrint_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = true;
        }

        private void BtnCancel_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = false;
        }
    }
}
