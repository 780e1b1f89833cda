/*
 * Drives the step-checklist window for one project: it lists the project's rounds, shows the
 * result rows of the selected round, and adds, saves, deletes and prints rounds. Selecting a round
 * refills Rows from the step repository. Each command that changes the set of rounds ends in
 * LoadRounds, which rebuilds the list and selects a round by its document sequence. New rounds
 * come from a stage-and-period dialog. Printing renders the current rows to a temporary PDF shown
 * in a modal viewer.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Windows;
using Chicklist.Data;
using Chicklist.Models;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using QuestPDF.Fluent;

namespace Chicklist.ViewModels
{
    /// <summary>
    /// 단계별 체크리스트: 프로젝트의 차수 목록, 선택한 차수의 점검 결과 입력/저장/삭제/출력
    /// </summary>
    public partial class CLStepViewModel : ObservableObject
    {
        private readonly StepRepository _stepRepo;
        private readonly ProjectRepository _projectRepo;
        private readonly int _projectId;
        private readonly ProjectModel _project;

        /// <summary>
        /// Set by the hosting window; the Close command does nothing while it is null.
        /// </summary>
        public Action? CloseAction { get; set; }

        public string ProjectName => _project.ProjectName ?? "";
        public string SupervisionTypeName { get; }

        public ObservableCollection<StepRoundModel> Rounds { get; } = new();
        public ObservableCollection<StepRowModel> Rows { get; } = new();

        // 결과 선택지 (빈 값 = 미점검)
        public List<string> ResultOptions { get; } = new() { "", "적합", "부적합" };

        /// <summary>
        /// Every selection change clears Rows and refills them from the repository, so unsaved
        /// edits in the grid are discarded when another round is picked.
        /// </summary>
        [ObservableProperty] private StepRoundModel? _selectedRound;

        partial void OnSelectedRoundChanged(StepRoundModel? value)
        {
            Rows.Clear();
            if (value == null) return;
            foreach (var row in _stepRepo.GetRoundRows(_projectId, value.DocumentSeq))
                Rows.Add(row);
        }

        public CLStepViewModel(StepRepository stepRepo, ProjectRepository projectRepo, int projectId)
        {
            _stepRepo = stepRepo;
            _projectRepo = projectRepo;
            _projectId = projectId;
            // Construction fails outright when the project cannot be loaded, so the other members
            // can rely on _project being non-null.
            _project = projectRepo.LoadProject(projectId) ?? throw new InvalidOperationException("프로젝트 정보를 찾을 수 없습니다.");
            // Falls back to a fixed placeholder name when no lookup entry matches the project's
            // supervision type id.
            SupervisionTypeName = projectRepo.LoadSupervisionTypeLookups()
                .FirstOrDefault(x => x.Id == _project.SupervisionTypeId)?.Name ?? "미정";

            LoadRounds(null);
        }

        private void LoadRounds(int? selectSeq)
        {
            Rounds.Clear();
            foreach (var round in _stepRepo.GetRounds(_projectId))
                Rounds.Add(round);
            // Add passes the new round's sequence so that round becomes selected and its rows
            // load. When no round matches, SelectedRound becomes null and Rows is cleared.
            SelectedRound = Rounds.FirstOrDefault(r => r.DocumentSeq == selectSeq);
        }

        [RelayCommand]
        private void Add()
        {
            try
            {
                var selectVm = new StepSelectViewModel(new StageRepository("Data Source=checklist.db;"));
                var win = new StepSelectWindow { DataContext = selectVm, Owner = ActiveWindow() };
                // Any result other than OK from the dialog leaves the rounds untouched.
                if (win.ShowDialog() != true) return;

                // 규칙 : [접두어]-단계-[순번 3자리]
                var setup = new SetupRepository("checklist.db").LoadSetup();
                // A missing setup or a blank prefix setting falls back to a fixed default prefix.
                string prefix = string.IsNullOrWhiteSpace(setup?.DocumentNumberPrefix) ? "감리" : setup.DocumentNumberPrefix;
                // The sequence is one past the project's highest. For a highest of 6, seq is 7,
                // and the D3 format makes the document number end in -007.
                int seq = _stepRepo.GetMaxDocumentSeq(_projectId) + 1;
                // The dialog's Confirm sets an OK result only after a stage and both period dates
                // are chosen, which is what the null-forgiving reads here rely on.
                var stage = selectVm.SelectedStage!;

                int created = _stepRepo.CreateRound(_projectId, stage.Id, _project.SupervisionTypeId,
                    selectVm.NewPeriodStart!.Value, selectVm.NewPeriodEnd!.Value, $"{prefix}-단계-{seq:D3}", seq);
                // A count of zero means the stage has no check items for this supervision type.
                // The user is told, and the round list is not reloaded.
                if (created == 0)
                {
                    CustomMessageBox.Show($"'{stage.StageName}' 단계에 감리구분 '{SupervisionTypeName}'의 점검항목이 없습니다.\n항목 관리에서 먼저 등록해주세요.",
                        "알림", CustomMessageBox.MessageBoxType.Info);
                    return;
                }
                LoadRounds(seq);
            }
            catch (Exception ex)
            {
                CustomMessageBox.Show($"차수 추가 중 오류: {ex.Message}", "오류", CustomMessageBox.MessageBoxType.Warning);
            }
        }

        [RelayCommand]
        private void Save()
        {
            if (SelectedRound == null)
            {
                CustomMessageBox.Show("저장할 차수를 선택해주세요.", "알림", CustomMessageBox.MessageBoxType.Info);
                return;
            }
            try
            {
                // Sends every row now in the grid. They all belong to the selected round because
                // Rows is refilled on each selection change.
                _stepRepo.SaveResults(Rows);
                CustomMessageBox.Show("저장되었습니다.", "완료", CustomMessageBox.MessageBoxType.Info);
            }
            catch (Exception ex)
            {
                CustomMessageBox.Show($"저장 중 오류: {ex.Message}", "오류", CustomMessageBox.MessageBoxType.Warning);
            }
        }

        [RelayCommand]
        private void Delete()
        {
            if (SelectedRound == null)
            {
                CustomMessageBox.Show("삭제할 차수를 선택해주세요.", "알림", CustomMessageBox.MessageBoxType.Info);
                return;
            }
            // Nothing is deleted unless the user confirms the prompt.
            if (!CustomMessageBox.Show($"'{SelectedRound.DocumentNumber}' ({SelectedRound.StageName}) 차수를 삭제하시겠습니까?", "삭제 확인", CustomMessageBox.MessageBoxType.Confirm)) return;
            try
            {
                _stepRepo.DeleteRound(_projectId, SelectedRound.DocumentSeq);
                // Reloading with null leaves no round selected, which also clears Rows.
                LoadRounds(null);
            }
            catch (Exception ex)
            {
                CustomMessageBox.Show($"삭제 중 오류: {ex.Message}", "오류", CustomMessageBox.MessageBoxType.Warning);
            }
        }

        [RelayCommand]
        private void Print()
        {
            // The selection is read once into a local, and every later step uses that round.
            var round = SelectedRound;
            if (round == null)
            {
                CustomMessageBox.Show("출력할 차수를 선택해주세요.", "알림", CustomMessageBox.MessageBoxType.Info);
                return;
            }
            var optionWin = new StepChecklistPrintOptionWindow { Owner = ActiveWindow() };
            if (optionWin.ShowDialog() != true) return;
            try
            {
                var setup = new SetupRepository("checklist.db").LoadSetup();
                string fontName = setup?.StepChecklistFont ?? "Malgun Gothic";
                // Without a main supervisor, the PDF gets dash placeholders for the name and
                // licence number.
                var supervisor = _projectRepo.GetMainSupervisor(_projectId) ?? new SupervisorsModel { SupervisorName = "-", LicenseNumber = "-" };

                // The name joins the round sequence, zero-padded to three digits, and the current
                // time to the second. For example, sequence 7 printed at 14:05:09 ends in
                // _007_yyyyMMdd_140509.pdf, so prints made in different seconds get different
                // files.
                string tempPath = Path.Combine(Path.GetTempPath(), $"단계별체크리스트_{round.DocumentSeq:D3}_{DateTime.Now:yyyyMMdd_HHmmss}.pdf");
                // Rows is copied with ToList, so the document lays out a snapshot of the grid at
                // this moment.
                var doc = new StepChecklistPdfDocument(_project, round, Rows.ToList(), supervisor, fontName,
                    optionWin.ResultOptions.ShowDocNum, optionWin.ResultOptions.ShowPageNum);
                doc.GeneratePdf(tempPath);

                var viewer = new StepReportViewerWindow(tempPath) { Owner = ActiveWindow(), Title = $"[단계별 체크리스트 미리보기] {round.DocumentNumber}" };
                viewer.ShowDialog();
            }
            catch (Exception ex)
            {
                CustomMessageBox.Show($"PDF 생성 중 오류: {ex.Message}", "오류", CustomMessageBox.MessageBoxType.Warning);
            }
        }

        [RelayCommand]
        private void Close() => CloseAction?.Invoke();

        // 모달 창 Owner로 쓸 활성 창
        private static Window? ActiveWindow() =>
            Application.Current?.Windows.OfType<Window>().FirstOrDefault(w => w.IsActive) ?? Application.Current?.MainWindow;
    }
}
