using System.Windows;

namespace Chicklist
{
    public partial class SupervisionLogWindow : Window
    {
        public SupervisionLogWindow()
        {
            InitializeComponent();
        }
    }
}
