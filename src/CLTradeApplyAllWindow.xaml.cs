using System.Windows;

namespace Chicklist
{
    public partial class CLTradeApplyAllWindow : Window
    {
        public CLTradeApplyAllWindow()
        {
            InitializeComponent();
        }
    }
}
