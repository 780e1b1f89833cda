using System.Windows;
using Chicklist.Models;
using Chicklist.ViewModels;

namespace Chicklist.Views
{
    public partial class CLTradeInput : Window
    {
        // 새 점검: 공종 선택 창에서 넘긴 값으로 항목 생성
        public CLTradeInput(TradeInputParameter parameter)
        {
            InitializeComponent();
            DataContext = new CLTradeInputViewModel(parameter);
        }

        // 기존 점검표 수정: 목록에서 만든 뷰모델을 그대로 사용
        public CLTradeInput(CLTradeInputViewModel viewModel)
        {
            InitializeComponent();
            DataContext = viewModel;
        }
    }
}
