/*
 * Code-behind for the builder manager window; it binds the window to a view model built for the
 * given project id.
 */
using Chicklist.ViewModels;
using System.Windows;

namespace Chicklist
{
    public partial class BuilderManager : Window
    {
        public BuilderManager(int projectId)
        {
            InitializeComponent();
            this.DataContext = new BuilderManagerViewModel(projectId);
        }
    }
}
