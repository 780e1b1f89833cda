using System.Windows;

namespace Chicklist
{
    public partial class LogDateSelectDialog : Window
    {
        public enum SelectionResult { Split }

        public SelectionResult? Result { get; private set; }

        public LogDateSelectDialog()
        {
            InitializeComponent();
        }
    }
}
