/*
 * Loads one project's supervision logs from the repository and lists them in a WPF view. Each log
 * is labelled with a building name taken from its first linked trade. The logs sit in a collection
 * view that is filtered by building, grouped by building and sorted by issue date. Commands add,
 * edit, delete, renumber and print logs. After each change to the database, LoadSupervisionLogs
 * refills LogItemsView in place, so the default view taken once in the constructor stays bound to
 * the same collection.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Data;
using Chicklist.Data;
using Chicklist.Models;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using QuestPDF.Fluent;

namespace Chicklist.ViewModels
{
    public partial class SupervisionLogViewModel : ObservableObject
    {
        /// <summary>
        /// Every repository call in this class reads ProjectId from this field, so the class
        /// depends on the project passed to the constructor.
        /// </summary>
        private readonly ProjectModel _currentProject;
        /// <summary>
        /// Both repositories are built on the same "checklist.db" file in the constructor.
        /// </summary>
        private readonly TradeRepository _repo;
        // 설정 정보(문서번호 접두어 등)를 가져오기 위한 Repository
        private readonly SetupRepository _setupRepository; 

        /// <summary>
        /// LogItemsView is the source of LogItemsGroupedView, and the code only clears and refills
        /// it. If the collection were replaced, the view taken from it would no longer follow it.
        /// </summary>
        [ObservableProperty] private ObservableCollection<LogItemModel> _logItemsView = new();
        [ObservableProperty] private ObservableCollection<string> _weatherList = new();

        /// <summary>
        /// 선택된 일지
        /// </summary>
        [ObservableProperty] private LogItemModel _selectedLogItem;

        /// <summary>
        /// This is the default view of LogItemsView. ConfigureView sets its filter, its grouping
        /// and its sort.
        /// </summary>
        public ICollectionView LogItemsGroupedView { get; private set; }

        public string CurrentProjectName => _currentProject?.ProjectName ?? "프로젝트 정보 없음";

        // 동별 필터링을 위한 콤보박스 데이터
        [ObservableProperty] private ObservableCollection<string> _dongFilters = new();
        
        // 선택된 동 필터
        [ObservableProperty] private string _selectedDongFilter;

        /// <summary>
        /// The toolkit calls this generated hook only when the value actually changes. Refresh runs
        /// the filter lambda again against the new selection.
        /// </summary>
        partial void OnSelectedDongFilterChanged(string value)
        {
            LogItemsGroupedView?.Refresh();
        }

        public SupervisionLogViewModel(ProjectModel project)
        {
            _currentProject = project;
            _repo = new TradeRepository("checklist.db");
            _setupRepository = new SetupRepository("checklist.db");
            
            // The view is taken before the first load, so LoadSupervisionLogs can already refresh
            // it. ConfigureView runs after the load, and setting Filter makes the view apply the
            // filter to the rows already loaded.
            LogItemsGroupedView = CollectionViewSource.GetDefaultView(LogItemsView);

            LoadInitialData();
            ConfigureView();
        }

        private void ConfigureView()
        {
            if (LogItemsGroupedView == null) return;
            
            // 동 필터링
            LogItemsGroupedView.Filter = obj => 
            {
                // A log whose BuildingName is "미지정" never matches a name in DongFilters, so it
                // shows only under "전체보기" or when no filter is set.
                if (obj is not LogItemModel log) return false;
                // An empty selection or the "전체보기" entry that LoadSupervisionLogs puts first in
                // DongFilters shows every log.
                if (string.IsNullOrEmpty(SelectedDongFilter) || SelectedDongFilter == "전체보기") return true;
                return log.BuildingName == SelectedDongFilter;
            };

            LogItemsGroupedView.GroupDescriptions.Clear();
            // Groups are built from the BuildingName string set during loading. A log with no
            // resolvable building forms its own "미지정" group.
            LogItemsGroupedView.GroupDescriptions.Add(new PropertyGroupDescription("BuildingName"));

            LogItemsGroupedView.SortDescriptions.Clear();
            // IssuedDate is a string, so the sort compares text. Dates written as yyyy-MM-dd, as
            // AddLog writes them, sort in calendar order that way.
            LogItemsGroupedView.SortDescriptions.Add(new SortDescription("IssuedDate", ListSortDirection.Ascending));
        }

        private void LoadInitialData()
        {
            // Each loader has its own try block, so a failure to load the weather list does not
            // stop the logs from loading.
            LoadWeatherList();
            LoadSupervisionLogs();
        }

        private void LoadWeatherList()
        {
            try
            {
                WeatherList.Clear();
                var list = _repo.GetWeatherList();
                foreach (var item in list)
                {
                    WeatherList.Add(item);
                }
            }
            catch (Exception ex)
            {
                CustomMessageBox.Show($"날씨 목록 로드 오류: {ex.Message}", "오류", CustomMessageBox.MessageBoxType.Info);
            }
        }

        private void LoadSupervisionLogs()
        {
            try
            {
                LogItemsView.Clear();
                var list = _repo.GetSupervisionLogList(_currentProject.ProjectId);

                // 1. LogItemsView에 먼저 데이터를 채웁니다. (LogItemsView가 소스이므로)
                foreach (var item in list)
                {
                    // 첫 번째 항목에서 동 정보 추출하여 목록 화면에 표시
                    var firstTrade = _repo.GetLinkedTrades(item.LogId).FirstOrDefault();
                    
                    // Only the first linked trade decides the building. A log with no trades, or
                    // with a DongId of 0, gets 0 here. For example, a first trade with DongId 3
                    // whose name lookup comes back empty is labelled "이름없음(ID:3)".
                    int resolvedDongId = firstTrade?.DongId ?? 0;
                    if (resolvedDongId > 0)
                    {
                        string dName = _repo.GetDongNameById(resolvedDongId);
                        item.BuildingName = !string.IsNullOrEmpty(dName) ? dName : $"이름없음(ID:{resolvedDongId})";
                        item.DongId = resolvedDongId;
                    }
                    else
                    {
                        // Here DongId keeps whatever value the log was loaded with, and the log is
                        // left out of the filter list built below.
                        item.BuildingName = "미지정";
                    }
                    
                    LogItemsView.Add(item);
                }

                // 2. 필터 목록 생성 (중복 제거) - LogItemsView에서 직접 추출
                var dongNames = LogItemsView
                    .Select(x => x.BuildingName)
                    .Where(d => !string.IsNullOrWhiteSpace(d) && d != "미지정")
                    .Distinct()
                    .OrderBy(d => d)
                    .ToList();

                // "전체보기" always goes first, and the filter lambda treats that value as "show all".
                // The building names follow it in sorted order.
                DongFilters.Clear();
                DongFilters.Add("전체보기");
                foreach (var dName in dongNames)
                {
                    DongFilters.Add(dName);
                }

                // 3. 초기값 선택
                SelectedDongFilter = "전체보기";

                // Setting SelectedDongFilter to "전체보기" when it already holds that value raises no
                // change, so the view is refreshed here explicitly to pick up the new rows and
                // labels.
                if (LogItemsGroupedView != null)
                {
                    LogItemsGroupedView.Refresh();
                }
            }
            catch (Exception ex)
            {
                // Items added before an exception stay in LogItemsView, so after a failure the
                // list can be partly filled.
                CustomMessageBox.Show($"목록 로드 오류: {ex.Message}", "오류", CustomMessageBox.MessageBoxType.Info);
            }
        }

        [RelayCommand]
        private void AddLog()
        {
            List<TradeGroupModel> unmappedGroups;
            // If the unmapped groups cannot be loaded, no selection window opens.
            try { unmappedGroups = _repo.GetUnmappedTradeGroups(_currentProject.ProjectId); }
            catch (Exception ex) { CustomMessageBox.Show($"목록 로드 오류: {ex.Message}", "오류", CustomMessageBox.MessageBoxType.Info); return; }

            var win = new LogSourceSelectWindow(unmappedGroups, _repo, _currentProject.ProjectId)
            {
                Owner = GetActiveWindow()
            };
            
            if (win.ShowDialog() != true) return;

            var selectedGroups = win.SelectedGroups ?? new List<TradeGroupModel>();
            // This string is compared as text with each group's IssuedDate, so both must use the
            // yyyy-MM-dd form to count as the same day.
            string uiDateStr = win.SelectedDate.ToString("yyyy-MM-dd");

            // The date dialog appears only when at least one selected group carries a different
            // date. Any result other than Split puts all groups into a single log on the date
            // picked in the window.
            if (selectedGroups.Any(x => x.IssuedDate != uiDateStr))
            {
                var dateDialog = new LogDateSelectDialog { Owner = GetActiveWindow() };
                if (dateDialog.ShowDialog() != true) return;

                if (dateDialog.Result == LogDateSelectDialog.SelectionResult.Split)
                {
                    // With groups dated A, A and B, Split makes two calls: one for date A with two
                    // groups and one for date B with one group. Each call reloads the list and
                    // reports its own errors, and the completion message appears even if one of
                    // the calls failed.
                    foreach (var dateGroup in selectedGroups.GroupBy(g => g.IssuedDate))
                    {
                        ExecuteLogGeneration(dateGroup.Key, dateGroup.ToList());
                    }
                    CustomMessageBox.Show("공종별 원래 날짜에 맞춰 일지가 생성되었습니다.", "완료", CustomMessageBox.MessageBoxType.Info);
                    return;
                }
            }

            ExecuteLogGeneration(uiDateStr, selectedGroups);
        }

        private void ExecuteLogGeneration(string targetDate, List<TradeGroupModel> groups)
        {
            try
            {
                // A positive id means a log already exists for this project and date. The groups
                // are then added to that log and no new document number is issued.
                int existingId = _repo.GetExistingLogId(_currentProject.ProjectId, targetDate);
                if (existingId > 0)
                {
                    if (groups.Any()) _repo.AppendTradesToExistingLog(existingId, groups);
                }
                else
                {
                    // DB에서 설정 정보를 불러옴
                    var setup = _setupRepository.LoadSetup();
                    // The next sequence is the stored maximum plus one. For example, a maximum of
                    // 7 gives 8 and, with the default prefix, "감리-일지-008". D3 pads only up to
                    // three digits, so 1000 prints as "1000".
                    int newSeq = _repo.GetMaxLogDocumentSeq(_currentProject.ProjectId) + 1;
                    
                    // 규칙 : [접두어]-일지-[순번 3자리]
                    string rawPrefix = setup?.DocumentNumberPrefix ?? "감리"; // 없으면 기본값 '감리'

                    string finalDocNumber = $"{rawPrefix}-일지-{newSeq:D3}";
                    
                    _repo.CreateLogWithMapping(_currentProject.ProjectId, targetDate, groups, finalDocNumber, newSeq);
                }
                // The list is reloaded after both paths so that new logs and new trade links
                // appear with their building labels.
                LoadSupervisionLogs();
            }
            catch (Exception ex) { CustomMessageBox.Show($"일지 생성 중 오류가 발생했습니다: {ex.Message}", "오류", CustomMessageBox.MessageBoxType.Info); }
        }

        [RelayCommand]
        private void EditLog()
        {
            var selected = GetSelectedTargets();
            if (!selected.Any()) { CustomMessageBox.Show("수정할 항목을 선택해주세요.", "알림", CustomMessageBox.MessageBoxType.Info); return; }

            bool anyUpdated = false;
            foreach (var item in selected)
            {
                // One modal edit window opens per selected log, one after another. The list is
                // reloaded once at the end if any window returned true.
                var win = new SupervisionLogEditWindow(item, WeatherList, _currentProject.ProjectId, _currentProject.ProjectName)
                {
                    Owner = GetActiveWindow()
                };
                
                if (win.ShowDialog() == true) anyUpdated = true;
            }
            if (anyUpdated) LoadSupervisionLogs();
        }

        [RelayCommand]
        private void DeleteLog()
        {
            var selected = GetSelectedTargets();
            if (!selected.Any()) return;

            // Confirm-type messages return the user's choice as a bool, and false cancels the
            // delete.
            if (!CustomMessageBox.Show($"{selected.Count}건의 일지를 삭제하시겠습니까?", "삭제 확인", CustomMessageBox.MessageBoxType.Confirm)) return;
            try
            {
                bool allSuccess = true;
                foreach (var item in selected)
                {
                    // A false result from one delete does not stop the others. An exception,
                    // however, skips the remaining deletes and the reload and goes to the catch.
                    if (!_repo.DeleteSupervisionLog(item.LogId)) allSuccess = false;
                }
                LoadSupervisionLogs();
                CustomMessageBox.Show(allSuccess ? "성공적으로 삭제되었습니다." : "일부 항목 삭제 중 오류가 발생했습니다.", "결과", CustomMessageBox.MessageBoxType.Info);
            }
            catch (Exception ex) { CustomMessageBox.Show($"삭제 중 오류 발생: {ex.Message}", "오류", CustomMessageBox.MessageBoxType.Info); }
        }

        [RelayCommand]
        private void OrganizeLogNumbers()
        {
            if (LogItemsView == null || !LogItemsView.Any()) return;
            if (!CustomMessageBox.Show("날짜 순서대로 문서번호를 재정렬하시겠습니까?", "문서번호 정리", CustomMessageBox.MessageBoxType.Confirm)) return;
            try
            {
                // 재정렬 시에도 설정된 접두어를 따름
                var setup = _setupRepository.LoadSetup();
                string rawPrefix = setup?.DocumentNumberPrefix ?? "감리";

                // All loaded logs are renumbered, whatever building filter is set. Logs with the
                // same date keep their LogId order, so three logs become 001, 002 and 003 in that
                // order.
                var sortedItems = LogItemsView.OrderBy(x => x.IssuedDate).ThenBy(x => x.LogId).ToList();
                for (int i = 0; i < sortedItems.Count; i++)
                {
                    int seq = i + 1;
                    // 규칙 적용 : [접두어]-일지-[순번 3자리]
                    string docNum = $"{rawPrefix}-일지-{seq:D3}";
                    
                    // Each row is written to the database and then mirrored in memory, so no
                    // reload is needed. If a write throws partway through, the rows already
                    // updated keep their new numbers.
                    _repo.UpdateLogDocumentNumber(sortedItems[i].LogId, docNum, seq);
                    sortedItems[i].DocumentSeq = seq;
                    sortedItems[i].DocumentNumber = docNum;
                }
                // The refresh re-applies the sort and grouping so the list shows the new numbers.
                LogItemsGroupedView.Refresh();
                CustomMessageBox.Show("문서번호 정리가 완료되었습니다.", "완료", CustomMessageBox.MessageBoxType.Info);
            }
            catch (Exception ex) { CustomMessageBox.Show($"정리 중 오류 발생: {ex.Message}", "오류", CustomMessageBox.MessageBoxType.Info); }
        }

        [RelayCommand]
        private void PrintLog()
        {
            // Checked logs take precedence: when any are checked, the dialog's "all" and
            // date-range options are ignored, although the dialog still has to be confirmed.
            var dataToPrint = LogItemsView.Where(x => x.IsSelected).OrderBy(x => x.IssuedDate).ToList();
            var optionWin = new PrinterPreLogWindow { Owner = GetActiveWindow() };
            if (optionWin.ShowDialog() != true) return;

            List<LogItemModel> targetItems;
            if (dataToPrint.Any()) targetItems = dataToPrint;
            else if (optionWin.IsAllSelected) targetItems = LogItemsView.OrderBy(x => x.IssuedDate).ToList();
            else
            {
                // The range includes both ends and compares dates only. A log whose IssuedDate
                // cannot be parsed is left out.
                targetItems = LogItemsView
                    .Where(x => DateTime.TryParse(x.IssuedDate, out var d) && d.Date >= optionWin.DateFrom.Date && d.Date <= optionWin.DateTo.Date)
                    .OrderBy(x => x.IssuedDate).ToList();
            }

            if (!targetItems.Any()) { CustomMessageBox.Show("조건에 맞는 데이터가 없습니다.", "알림", CustomMessageBox.MessageBoxType.Info); return; }
            GenerateSupervisionLogPdf(targetItems, optionWin.ShowDocNumber, optionWin.ShowPageNumber);
        }

        private void GenerateSupervisionLogPdf(List<LogItemModel> items, bool showDocNum, bool showPageNum)
        {
            try
            {
                foreach (var item in items)
                {
                    // These assignments change the same objects held in LogItemsView. For example,
                    // a log with DongId 0 is shown as "-" in the list until the next reload.
                    item.LinkedTrades = _repo.GetLinkedTrades(item.LogId);
                    item.UserCLTrades = _repo.GetUserTrades(item.LogId);
                    item.BuildingName = item.DongId > 0 ? _repo.GetDongNameById(item.DongId) : "-";

                    // 저장된 서명 정보가 없거나 빈 문자열인 경우 기본값으로 치환
                    if (string.IsNullOrEmpty(item.SupervisorName) || item.SupervisorName == "정보 없음")
                    {
                        // DB에서 프로젝트에 설정된 책임감리원 조회
                        item.SupervisorName = _repo.GetSupervisorName(_currentProject.ProjectId) ?? "책임감리원";
                    }

                    // Names stored as empty or as "정보 없음" are replaced with the project's
                    // discipline supervisors joined by ", ", or with "감리원" if there are none.
                    if (string.IsNullOrEmpty(item.AssistantName) || item.AssistantName == "정보 없음")
                    {
                        var assistants = _repo.GetDisciplineSupervisors(_currentProject.ProjectId);
                        item.AssistantName = assistants != null && assistants.Any() ? string.Join(", ", assistants) : "감리원";
                    }
                }

                var setup = _setupRepository.LoadSetup();
                // If no setup is stored or no font name is set, "Malgun Gothic" is used.
                var fontName = setup?.FontName_DailySupervisionLog ?? "Malgun Gothic";

                // The timestamp goes down to the second, so two prints within the same second get
                // the same file name.
                string tempPath = Path.Combine(Path.GetTempPath(), $"감리일지_{DateTime.Now:yyyyMMdd_HHmmss}.pdf");
                var doc = new SupervisionLogPdfDocument(items, _currentProject, fontName, showDocNum, showPageNum);
                // QuestPDF writes the file here, and the viewer then opens it from the temporary
                // path.
                doc.GeneratePdf(tempPath);

                var viewer = new StepReportViewerWindow(tempPath) { Owner = GetActiveWindow() };
                viewer.ShowDialog();
            }
            catch (Exception ex) { CustomMessageBox.Show($"PDF 생성 중 오류: {ex.Message}", "오류", CustomMessageBox.MessageBoxType.Info); }
        }

        [RelayCommand]
        private void Close(Window window) => window?.Close();

        /// <summary>
        /// Checked rows take precedence. When no row is checked, the current row selection is used,
        /// and the result is empty if that is also null.
        /// </summary>
        private List<LogItemModel> GetSelectedTargets()
        {
            var selected = LogItemsView.Where(x => x.IsSelected).ToList();
            if (!selected.Any() && SelectedLogItem != null) selected.Add(SelectedLogItem);
            return selected;
        }
        
        // 모달 창 Owner로 사용할 활성 윈도우 반환
        private Window GetActiveWindow()
        {
            // 1. 현재 입력을 받고 있는(Active) 창을 찾음
            var active = Application.Current.Windows.OfType<Window>().FirstOrDefault(x => x.IsActive);
            
            // 2. 못찾으면 가장 뒤에 있는(최근 열린) 보이는 창
            if (active == null) 
                active = Application.Current.Windows.OfType<Window>().LastOrDefault(x => x.IsVisible) 
                         ?? Application.Current.MainWindow;

            return active;
        }
    }
}
