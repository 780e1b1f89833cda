using Chicklist.ViewModels;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace Chicklist
{
    public partial class StepSelectWindow : Window
    {
        public StepSelectWindow()
        {
            InitializeComponent();
        }

        // 달력 날짜 선택 시 뷰모델에 값 전달 (XAML의 SelectedDatesChanged 이벤트와 연결됨)
        private void Calendar_SelectedDatesChanged(object sender, SelectionChangedEventArgs e)
        {
            if (this.DataContext is StepSelectViewModel vm)
            {
                var calendar = sender as Calendar;
                if (calendar != null && calendar.SelectedDates.Count > 0)
                {
                    vm.NewPeriodStart = calendar.SelectedDates.Min();
                    vm.NewPeriodEnd = calendar.SelectedDates.Max();

                    // 선택 후 달력에서 포커스 해제
                    Keyboard.ClearFocus();
                }
            }
        }
    }
}
