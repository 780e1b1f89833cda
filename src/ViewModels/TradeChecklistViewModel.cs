/*
 * Lists a project's trade checklist rows as sheets, where a sheet is every row sharing the same
 * inspection date, dong and discipline, and runs the add, edit, delete, renumber and print
 * commands on them. LoadSheets rebuilds Sheets from the repository and clears SelectedSheet, and
 * each command that changes data calls it again afterwards so the list matches the database. Edit
 * and Delete act on SelectedSheet and use its first row as the key for the whole sheet.
 * RenumberDocuments and Print share one sheet order: the first row's inspection date, then the
 * sheet's smallest row id.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Windows;
using Chicklist.Data;
using Chicklist.Models;
using Chicklist.Views;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using QuestPDF.Fluent;

namespace Chicklist.ViewModels
{
    /// <summary>
    /// 공종별 체크리스트 목록: 점검일 + 동 + 공종이 같은 행들을 한 장의 점검표로 묶어 보여준다.
    /// </summary>
    public partial class TradeChecklistViewModel : ObservableObject
    {
        private readonly ProjectModel _project;
        /// <summary>
        /// The relative file name resolves against the working directory, which App.OnStartup
        /// points at the executable folder before any window opens.
        /// </summary>
        private readonly TradeRepository _repo = new TradeRepository("checklist.db");

        public string ProjectName => _project?.ProjectName ?? "";

        // 점검표 목록 (한 점검표 = 같은 문서번호를 쓰는 항목 행들)
        [ObservableProperty] private ObservableCollection<List<TradeItemModel>> _sheets = new();
        /// <summary>
        /// Null means nothing is selected, which Edit and Delete reject and Print reads as "all
        /// sheets".
        /// </summary>
        [ObservableProperty] private List<TradeItemModel>? _selectedSheet;

        public TradeChecklistViewModel(ProjectModel project)
        {
            _project = project;
            LoadSheets();
        }

        private void LoadSheets()
        {
            // 목록은 최근 점검일 순, 점검표 안의 항목은 저장 순
            var rows = _repo.GetTradeItemsByProjectId(_project.ProjectId);
            // GroupBy keeps groups in the order their first row appears in the repository result,
            // so sheet order follows the rows as returned. Each group has at least one row, which
            // the [0] lookups elsewhere rely on. Example: rows with ids 5, 2, 9 and the same date,
            // dong and discipline form one sheet ordered 2, 5, 9.
            Sheets = new ObservableCollection<List<TradeItemModel>>(rows
                .GroupBy(t => (t.IssuedDate, t.DongId, t.DisciplineName))
                .Select(g => g.OrderBy(t => t.CLTradeId).ToList()));
            // A new collection replaces the old one, so the previous selection no longer points
            // into Sheets and is cleared.
            SelectedSheet = null;
        }

        [RelayCommand]
        private void Add(Window window)
        {
            var win = new TradeEntryWindow { DataContext = new TradeEntryViewModel(_project), Owner = window };
            // Only a dialog that closes with true triggers a reload; cancelling leaves the list as
            // it was.
            if (win.ShowDialog() == true) LoadSheets();
        }

        [RelayCommand]
        private void Edit(Window window)
        {
            if (SelectedSheet == null)
            {
                CustomMessageBox.Show("수정할 점검표를 선택해주세요.", "알림", CustomMessageBox.MessageBoxType.Info);
                return;
            }
            var first = SelectedSheet[0];
            // A null inspection date or discipline on the first row is passed as an empty string;
            // if the repository returns no rows the command ends without opening the window.
            var data = _repo.GetExistingTradeData(_project.ProjectId, first.IssuedDate ?? "", first.DongId, first.DisciplineName ?? "");
            if (!data.Any()) return;

            var vm = new CLTradeInputViewModel(_project, data); // 저장된 담당자가 목록에 있으면 그대로 선택됨

            // 창 안에서 항목 삭제는 바로 반영되므로 저장하지 않고 닫아도 다시 불러온다
            new CLTradeInput(vm) { Owner = window }.ShowDialog();
            LoadSheets();
        }

        [RelayCommand]
        private void Delete()
        {
            if (SelectedSheet == null)
            {
                CustomMessageBox.Show("삭제할 점검표를 선택해주세요.", "알림", CustomMessageBox.MessageBoxType.Info);
                return;
            }
            var first = SelectedSheet[0];
            if (!CustomMessageBox.Show($"{first.IssuedDate} {first.DongName} {first.DisciplineName} 점검표({SelectedSheet.Count}개 항목)를 삭제하시겠습니까?",
                                       "삭제 확인", CustomMessageBox.MessageBoxType.Confirm)) return;
            try
            {
                // Rows whose CLTradeId is null or not positive have no stored row and are skipped.
                // Each row is deleted by its own call; if one throws, the loop stops, the error is
                // shown and the list is not reloaded.
                foreach (var item in SelectedSheet.Where(t => t.CLTradeId > 0))
                    _repo.DeleteTradeItem(item.CLTradeId!.Value);
                LoadSheets();
            }
            catch (Exception ex) { CustomMessageBox.Show($"삭제 중 오류 발생: {ex.Message}", "오류", CustomMessageBox.MessageBoxType.Warning); }
        }

        [RelayCommand]
        private void OrganizeDocNumbers()
        {
            if (!Sheets.Any()) return;
            if (!CustomMessageBox.Show("점검일 순서대로 문서번호를 재정렬하시겠습니까?", "문서번호 정리", CustomMessageBox.MessageBoxType.Confirm)) return;
            try
            {
                RenumberDocuments();
                CustomMessageBox.Show("문서번호 정리가 완료되었습니다.", "완료", CustomMessageBox.MessageBoxType.Info);
            }
            catch (Exception ex) { CustomMessageBox.Show($"정리 중 오류 발생: {ex.Message}", "오류", CustomMessageBox.MessageBoxType.Warning); }
        }

        /// <summary>점검표를 점검일 순으로 1번부터 번호 매김: 점검표의 모든 행이 같은 순번/문서번호를 받는다.</summary>
        public void RenumberDocuments()
        {
            // 규칙 : [접두어]-공종-[순번 3자리] (저장 시 SaveTradeWithLogTransaction과 같은 접두어)
            string prefix = new SetupRepository("checklist.db").LoadSetup()?.DocumentNumberPrefix ?? "샘플사무소";

            // Dates are compared as strings, ties broken by the smallest row id: sheets {4, 7} and
            // {3} on the same date give {3} first. Then i = 0 gives seq 1 and "prefix-공종-001"; D3
            // pads to at least three digits, so a 1000th sheet gets "1000". CLTradeId!.Value
            // throws InvalidOperationException for a row with no id.
            var ordered = Sheets.OrderBy(s => s[0].IssuedDate).ThenBy(s => s.Min(t => t.CLTradeId)).ToList();
            for (int i = 0; i < ordered.Count; i++)
            {
                int seq = i + 1;
                string docNum = $"{prefix}-공종-{seq:D3}";
                foreach (var item in ordered[i])
                    _repo.UpdateTradeDocumentOrder(item.CLTradeId!.Value, docNum, seq);
            }
            // Reloads so the list shows the rows with their new numbers.
            LoadSheets();
        }

        [RelayCommand]
        private void Print(Window window)
        {
            // 선택한 점검표, 선택이 없으면 전체 (점검일 순)
            var targets = SelectedSheet != null
                ? new List<List<TradeItemModel>> { SelectedSheet }
                : Sheets.OrderBy(s => s[0].IssuedDate).ThenBy(s => s.Min(t => t.CLTradeId)).ToList();
            // Can only be empty when nothing is selected and Sheets itself is empty.
            if (!targets.Any())
            {
                CustomMessageBox.Show("출력할 점검표가 없습니다.", "알림", CustomMessageBox.MessageBoxType.Info);
                return;
            }

            var optionWin = new StepChecklistPrintOptionWindow { Owner = window };
            if (optionWin.ShowDialog() != true) return;

            try
            {
                var fontName = new SetupRepository("checklist.db").LoadSetup()?.TradeChecklistFont ?? "Malgun Gothic";
                // The timestamp to the second gives prints made in different seconds different
                // file names.
                string tempPath = Path.Combine(Path.GetTempPath(), $"공종별체크리스트_{DateTime.Now:yyyyMMdd_HHmmss}.pdf");
                var doc = new TradeChecklistPdfDocument(targets, _project, fontName, optionWin.ResultOptions.ShowDocNum, optionWin.ResultOptions.ShowPageNum);
                doc.GeneratePdf(tempPath);

                var viewer = new StepReportViewerWindow(tempPath) { Owner = window };
                viewer.ShowDialog();
            }
            catch (Exception ex) { CustomMessageBox.Show($"PDF 생성 중 오류: {ex.Message}", "오류", CustomMessageBox.MessageBoxType.Warning); }
        }

        [RelayCommand]
        private void Close(Window window) => window?.Close();
    }
}
