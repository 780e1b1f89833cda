using System.Windows;

namespace Chicklist.Views
{
    public partial class TradeEntryWindow : Window
    {
        public TradeEntryWindow()
        {
            InitializeComponent();
        }
    }
}
