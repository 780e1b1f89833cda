using System.Windows;

namespace Chicklist.Views
{
    /// <summary>공종별 점검 항목 추가 (DataContext: TradeEntryViewModel)</summary>
    public partial class TradeEntryWindow : Window
    {
        public TradeEntryWindow()
        {
            InitializeComponent();
        }
    }
}
