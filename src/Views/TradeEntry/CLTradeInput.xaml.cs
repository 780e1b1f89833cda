using System.Windows;

namespace Chicklist.Views
{
    public partial class CLTradeInput : Window
    {
        public CLTradeInput(Chicklist.Models.TradeInputParameter parameter)
        {
            InitializeComponent();
            DataContext = new Chicklist.ViewModels.CLTradeInputViewModel(parameter);
        }
    }
}
