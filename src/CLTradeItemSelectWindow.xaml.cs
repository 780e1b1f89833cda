using System.Windows;

namespace Chicklist
{
    public partial class CLTradeItemSelectWindow : Window
    {
        public CLTradeItemSelectWindow()
        {
            InitializeComponent();
        }
    }
}
