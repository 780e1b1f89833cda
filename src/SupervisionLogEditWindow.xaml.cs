using Chicklist.Models;
using Chicklist.ViewModels;
using System.Collections.ObjectModel;
using System.Windows;

namespace Chicklist
{
    public partial class SupervisionLogEditWindow : Window
    {
        public SupervisionLogEditWindow(LogItemModel item, ObservableCollection<string> weatherList, int projectId, string projectName)
        {
            InitializeComponent();
            DataContext = new SupervisionLogEditViewModel(item, weatherList, projectId, projectName);
        }
    }
}
