/*
 * Backs a settings window. On construction it loads the stored setup record from a local database
 * on a background thread, copies its fields into bindable properties on the UI dispatcher, and
 * keeps the record in _currentSetup. The save command writes the properties back into that same
 * record and saves it off the UI thread, so the signature image bytes read by the file-picker
 * command travel with it. Cancel closes whichever open window has this view model as its data
 * context.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Microsoft.Win32;
using Chicklist.Data;
using Chicklist.Models;

namespace Chicklist.ViewModels
{
    public partial class SetupWindowViewModel : ObservableObject
    {
        private readonly SetupRepository _repo;

        public SetupWindowViewModel()
        {
            // The load below is not awaited: its errors are caught inside LoadSetupAsync, and
            // until it finishes the properties keep their field defaults.
            _repo = new SetupRepository("checklist.db");

            // 비동기 데이터 로딩
            _ = LoadSetupAsync();
        }

        // 비동기로 불러오기
        public async Task LoadSetupAsync()
        {
            try
            {
                // A null result from the repository becomes a fresh SetupModel, so later code
                // never works on a null record.
                var setup = await Task.Run(() => _repo.LoadSetup()) ?? new SetupModel();

                _currentSetup = setup; // 기존 객체 유지

                // These setters raise change notifications for bound controls, so they run on the
                // UI thread; if the continuation is already there, Invoke runs the block at once.
                Application.Current.Dispatcher.Invoke(() =>
                {
                    SupervisorName = setup.SupervisorName ?? "";
                    LicenseNumber = setup.LicenseNumber ?? "";
                    // Null font fields fall back to the same default the backing fields start
                    // with.
                    SummaryReportFont = setup.FontName_SummaryReport ?? "굴림";
                    StepSupervisionLogFont = setup.StepSupervisionLogFont ?? "굴림";
                    StepChecklistFont = setup.StepChecklistFont ?? "굴림";
                    TradeSupervisionLogFont = setup.TradeSupervisionLogFont ?? "굴림";
                    TradeChecklistFont = setup.TradeChecklistFont ?? "굴림";
                    DailySupervisionLogFont = setup.FontName_DailySupervisionLog ?? "굴림";
                    // The stored flag is an integer: 1 maps to true and any other value to false.
                    // A change here also updates NonUseDocumentNumber.
                    UseDocumentNumber = (setup.UseDocumentNumber == 1);
                    DocumentNumberPrefix = setup.DocumentNumberPrefix ?? "";
                    SignFileName = setup.SignatureFileName ?? "";
                });
            }
            catch (Exception ex)
            {
                Application.Current.Dispatcher.Invoke(() =>
                {
                    CustomMessageBox.Show($"설정 불러오기 실패:\n{ex.Message}", "오류", CustomMessageBox.MessageBoxType.Warning);
                });
            }
        }
        /// <summary>
        /// Fixed choices for the font pickers; a loaded font name outside this list is still
        /// assigned to its property as is.
        /// </summary>
        [ObservableProperty] private ObservableCollection<string> _fontList = new()
        {
            "굴림", "맑은 고딕", "돋움", "바탕체"
        };

        [ObservableProperty] private string _supervisorName = "";
        [ObservableProperty] private string _licenseNumber = "";
        [ObservableProperty] private string _summaryReportFont = "굴림";
        [ObservableProperty] private string _stepSupervisionLogFont = "굴림";
        [ObservableProperty] private string _stepChecklistFont = "굴림";
        [ObservableProperty] private string _tradeSupervisionLogFont = "굴림";
        [ObservableProperty] private string _tradeChecklistFont = "굴림";
        [ObservableProperty] private string _dailySupervisionLogFont = "굴림";
        [ObservableProperty] private bool _useDocumentNumber = true;
        /// <summary>
        /// Holds the inverse of UseDocumentNumber through OnUseDocumentNumberChanged and is not
        /// written back on save.
        /// </summary>
        [ObservableProperty] private bool _nonUseDocumentNumber;
        [ObservableProperty] private string _documentNumberPrefix = "";
        [ObservableProperty] private string _signFileName = "";

        private SetupModel _currentSetup = new(); // 초기값 보장

        /// <summary>
        /// Runs only when the value actually changes, e.g. a stored 0 turns the default true into
        /// false, so NonUseDocumentNumber becomes true.
        /// </summary>
        partial void OnUseDocumentNumberChanged(bool value)
        {
            NonUseDocumentNumber = !value;
        }

        [RelayCommand]
        private void SelectSignFile()
        {
            var f = new OpenFileDialog
            {
                Filter = "이미지 파일|*.png;*.jpg;*.jpeg;*.bmp",
                Title = "서명 이미지 선택"
            };
            if (f.ShowDialog() == true)
            {
                SignFileName = f.FileName;
                try
                {
                    // The bytes sit on the in-memory record and reach the database only when Save
                    // runs. If reading throws, SignFileName already holds the chosen path.
                    _currentSetup.SignatureImage = System.IO.File.ReadAllBytes(SignFileName);
                    _currentSetup.SignatureImageUpdatedAt = DateTime.Now;
                }
                catch (Exception ex)
                {
                    CustomMessageBox.Show($"파일을 읽는 중 오류가 발생했습니다.\n{ex.Message}", "오류", CustomMessageBox.MessageBoxType.Warning);
                }
            }
        }

        [RelayCommand]
        private async Task SaveAsync()
        {
            try
            {
                // Fills the loaded record rather than a new one, so the stored image bytes are
                // sent back with the rest.
                _currentSetup.SupervisorName = SupervisorName;
                _currentSetup.LicenseNumber = LicenseNumber;
                _currentSetup.FontName_SummaryReport = SummaryReportFont;
                _currentSetup.StepSupervisionLogFont = StepSupervisionLogFont;
                _currentSetup.StepChecklistFont = StepChecklistFont;
                _currentSetup.TradeSupervisionLogFont = TradeSupervisionLogFont;
                _currentSetup.TradeChecklistFont = TradeChecklistFont;
                _currentSetup.FontName_DailySupervisionLog = DailySupervisionLogFont;
                _currentSetup.UseDocumentNumber = UseDocumentNumber ? 1 : 0;
                _currentSetup.DocumentNumberPrefix = DocumentNumberPrefix;
                _currentSetup.SignatureFileName = SignFileName;

                // Any save with an image present refreshes the timestamp, even when the image was
                // not replaced.
                if (_currentSetup.SignatureImage != null)
                {
                    _currentSetup.SignatureImageUpdatedAt = DateTime.Now;
                }

                // DB는 Task.Run으로 비동기 실행
                await Task.Run(() => _repo.SaveSetup(_currentSetup));

                // Shown only after the background save returns without throwing; an exception from
                // it goes to the catch below.
                CustomMessageBox.Show("설정이 저장되었습니다.", "저장 완료", CustomMessageBox.MessageBoxType.Info);
            }
            catch (Exception ex)
            {
                CustomMessageBox.Show($"설정 저장 실패:\n{ex.Message}", "오류", CustomMessageBox.MessageBoxType.Warning);
            }
        }

        [RelayCommand]
        private void Cancel()
        {
            // Matches the owning window by DataContext reference; if none matches, nothing closes.
            // Nothing is saved on this path.
            var window = Application.Current.Windows
                .OfType<Window>()
                .FirstOrDefault(w => w.DataContext == this);
            window?.Close();
        }
    }
}
