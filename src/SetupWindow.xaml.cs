using System.Windows;

namespace Chicklist
{
    public partial class SetupWindow : Window
    {
        public SetupWindow()
        {
            InitializeComponent();
            this.DataContext = new ViewModels.SetupWindowViewModel();
        }
    }
}
