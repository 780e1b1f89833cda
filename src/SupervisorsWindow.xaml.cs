using Chicklist.ViewModels;
using System.Windows;

namespace Chicklist
{
    public partial class SupervisorsWindow : Window
    {
        public SupervisorsWindow(int projectId)
        {
            InitializeComponent();
            this.DataContext = new SupervisorsViewModel(projectId);
        }
    }
}
