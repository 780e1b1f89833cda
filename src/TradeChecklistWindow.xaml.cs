/*
 * Code-behind for the trade checklist window; it only loads its XAML.
 */
using System.Windows;

namespace Chicklist
{
    public partial class TradeChecklistWindow : Window
    {
        public TradeChecklistWindow()
        {
            InitializeComponent();
        }
    }
}
