using System.Windows;

namespace Chicklist
{
    /// <summary>
    /// 작성일과 다른 점검일의 공종을 골랐을 때: 원래 날짜별로 나눌지(Split), 작성일 하나로 모을지(null) 묻는 창
    /// </summary>
    public partial class LogDateSelectDialog : Window
    {
        public enum SelectionResult { Split }

        public SelectionResult? Result { get; private set; }

        public LogDateSelectDialog()
        {
            InitializeComponent();
        }

        private void Split_Click(object sender, RoutedEventArgs e)
        {
            Result = SelectionResult.Split;
            DialogResult = true;
        }

        private void AllToDate_Click(object sender, RoutedEventArgs e)
        {
            Result = null;
            DialogResult = true;
        }

        private void Cancel_Click(object sender, RoutedEventArgs e) => DialogResult = false;
    }
}
