using System.Windows;

namespace Chicklist
{
    public partial class InfoWindow : Window
    {
        public InfoWindow()
        {
            InitializeComponent();
        }
    }
}
