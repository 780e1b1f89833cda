using System.Windows;
using Chicklist.ViewModels;

namespace Chicklist
{
    public partial class StepChecklistWindow : Window
    {
        public StepChecklistWindow(CLStepViewModel vm)
        {
            InitializeComponent();
            this.DataContext = vm;

            if (vm != null)
            {
                vm.CloseAction = () => this.Close();
            }
        }
    }
}
