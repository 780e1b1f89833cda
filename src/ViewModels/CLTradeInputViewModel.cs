/*
 * Backs a WPF input form for one inspection document: a list of checklist item rows for a project,
 * building and discipline, plus shared header fields such as dates, floor, location, document
 * number and signers. One constructor rebuilds the form from rows that were already saved, taking
 * header values from the first row. The other starts a new inspection from a TradeInputParameter,
 * resolves the discipline names and pulls matching master checklist items from TradeRepository.
 * Header edits are pushed into every row through generated change hooks, and a work-type filter on
 * the default collection view narrows the grid. Commands add items through a selection dialog,
 * bulk-set result statuses, delete rows and save the judged rows in one repository call.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Data;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Chicklist.Data;
using Chicklist.Models;

namespace Chicklist.ViewModels
{
    public partial class CLTradeInputViewModel : ObservableObject
    {
        /// <summary>
        /// Repository opened on checklist.db by each constructor; every lookup and write in this
        /// class goes through it.
        /// </summary>
        private readonly TradeRepository _repo;

        /// <summary>
        /// Set only by the new-inspection constructor. Save treats a null value here as meaning the
        /// form was opened from existing rows.
        /// </summary>
        [ObservableProperty] private TradeInputParameter _parameter;

        /// <summary>
        /// Ids used for lookups and for stamping new rows. On the existing-data path they stay 0
        /// when the project is null or the list is empty.
        /// </summary>
        private int _projectId;
        private int _dongId;
        private int _supervisionTypeId;
        private int _disciplineId;
        /// <summary>
        /// Set by DetermineDisciplineNames and copied into generated rows as MainDisciplineName;
        /// the existing-data path leaves it null.
        /// </summary>
        private string _mainCategoryName;

        // 기본 정보
        [ObservableProperty] private string _supervisionType;
        [ObservableProperty] private string _dongName;
        [ObservableProperty] private DateTime _issuedDate = DateTime.Now;
        [ObservableProperty] private string _documentNumber;
        [ObservableProperty] private string _floorInfo;
        [ObservableProperty] private string _location;
        /// <summary>
        /// Neither constructor sets this. OpenTradeItemSelectWindow looks the id up from
        /// SubDisciplineName while it is still 0 and then reuses it.
        /// </summary>
        [ObservableProperty] private int _subDisciplineId;

        // 공종 및 세부공종명 표시용 프로퍼티
        [ObservableProperty] private string _selectedDisciplineName;
        [ObservableProperty] private string _subDisciplineName;

        // UI 바인딩 목록
        [ObservableProperty] private ObservableCollection<TradeItemModel> _tradeItems;
        /// <summary>
        /// The first entry is always the show-all label, followed by the distinct non-empty
        /// work-type names in sorted order; InitializeFilters rebuilds the list.
        /// </summary>
        [ObservableProperty] private ObservableCollection<string> _workTypeFilters = new ObservableCollection<string>();

        /// <summary>
        /// Written by hand so that every real change reapplies the grid filter. Setting the same
        /// value again does nothing, because SetProperty then returns false.
        /// </summary>
        private string _selectedWorkTypeFilter;
        public string SelectedWorkTypeFilter
        {
            get => _selectedWorkTypeFilter;
            set
            {
                if (SetProperty(ref _selectedWorkTypeFilter, value))
                {
                    ApplyWorkTypeFilter(value);
                }
            }
        }

        // 일괄 승인용 프로퍼티
        [ObservableProperty] private bool _isBasicChecked;
        /// <summary>
        /// Choose which rows ApplyAllStatus changes: basic-work rows, the other rows, or both. With
        /// neither checked, no row changes.
        /// </summary>
        [ObservableProperty] private bool _isNonBasicChecked;

        // 담당자 정보
        [ObservableProperty] private string _contractorName;
        [ObservableProperty] private string _supervisorName;
        /// <summary>
        /// Default to now and are replaced only by parseable dates from saved rows.
        /// </summary>
        [ObservableProperty] private DateTime _contractorCheckDate = DateTime.Now;
        [ObservableProperty] private DateTime _supervisorCheckDate = DateTime.Now;

        // 업무수행부서 정보
        [ObservableProperty] private ObservableCollection<string> _managers = new ObservableCollection<string>();
        [ObservableProperty] private ObservableCollection<string> _assistants = new ObservableCollection<string>();
        /// <summary>
        /// LoadPersonComboBoxes preselects these, and they are written into rows on save and when
        /// items are added.
        /// </summary>
        [ObservableProperty] private string _selectedManager;
        [ObservableProperty] private string _selectedAssistant;

        // 여러 건의 기존 데이터를 직접 받아 초기화하는 생성자
        public CLTradeInputViewModel(ProjectModel project, List<TradeItemModel> existingData)
        {
            // Created before the guard, so the grid and the commands always have a collection even
            // when no data came in.
            TradeItems = new ObservableCollection<TradeItemModel>();
            _repo = new TradeRepository("checklist.db");

            // With a null project or an empty list the view model stays blank: no ids, no combo
            // boxes and no filters.
            if (project != null && existingData != null && existingData.Any())
            {
                _projectId = project.ProjectId;
                // Header values are read from the first row only; later rows do not affect them.
                var first = existingData.First();

                _supervisionTypeId = first.SupervisionTypeId;
                _disciplineId = first.DisciplineId;
                _dongId = first.DongId;

                // 건물 및 공정 정보 매핑
                DongName = !string.IsNullOrEmpty(first.DongName) ? first.DongName : _repo.GetDongNameById(first.DongId);
                FloorInfo = first.FloorInfo;
                Location = first.Location;

                DocumentNumber = first.DocumentNumber;
                SelectedDisciplineName = first.DisciplineName;
                SupervisionType = _repo.GetSupervisionTypeName(first.SupervisionTypeId);

                // 기존 날짜 정보 유지 (DB에 저장된 날짜가 있을 때만 대체)
                if (DateTime.TryParse(first.IssuedDate, out var issued))
                    IssuedDate = issued;

                // An empty or unparseable stored date keeps the default of now. For example, an
                // empty ContractorCheckDate leaves today's date in place.
                if (!string.IsNullOrEmpty(first.ContractorCheckDate) && DateTime.TryParse(first.ContractorCheckDate, out var ctDate))
                    ContractorCheckDate = ctDate;

                if (!string.IsNullOrEmpty(first.SupervisorCheckDate) && DateTime.TryParse(first.SupervisorCheckDate, out var spDate))
                    SupervisorCheckDate = spDate;

                // 담당자 정보 유지
                try
                {
                    // Signer names are reloaded from the project, not taken from the rows. An
                    // exception in either call is swallowed and leaves the remaining name unset.
                    ContractorName = _repo.GetContractorResponsiblePerson(_projectId) ?? "";
                    SupervisorName = _repo.GetSupervisorName(_projectId) ?? "";
                }
                catch (Exception) { }

                // 세부공종명 바인딩
                string detectedSubName = "";
                // The sub-discipline label comes from the first row with a positive
                // SubDisciplineId. The repository name is preferred, with the row's own name as
                // fallback; with no such row the label is empty.
                var firstWithSub = existingData.FirstOrDefault(x => x.SubDisciplineId > 0);
                if (firstWithSub != null)
                {
                    string cleanName = _repo.GetSubDisciplineNameById(firstWithSub.SubDisciplineId);
                    detectedSubName = string.IsNullOrEmpty(cleanName) ? (firstWithSub.SubDisciplineName ?? "") : cleanName;
                }
                SubDisciplineName = detectedSubName;

                // Rows are added as given, not copied. Blank building names are filled from the
                // header, and rows without a sub-discipline id have their sub-discipline name
                // cleared.
                foreach (var item in existingData)
                {
                    if (string.IsNullOrEmpty(item.DongName)) item.DongName = DongName;
                    if (item.SubDisciplineId <= 0) item.SubDisciplineName = "";
                    TradeItems.Add(item);
                }

                // Must run after TradeItems is filled, because the manager and assistant
                // preselection matches names stored on the first row.
                LoadPersonComboBoxes(_projectId);
                InitializeFilters();
            }
        }

        /// <summary>
        /// Constructor for a new inspection. Project and building ids default to 0 when the
        /// parameter or its parts are null.
        /// </summary>
        public CLTradeInputViewModel(TradeInputParameter parameter)
        {
            TradeItems = new ObservableCollection<TradeItemModel>();
            _repo = new TradeRepository("checklist.db");
            Parameter = parameter;

            if (Parameter != null)
            {
                _projectId = Parameter.Project?.ProjectId ?? 0;
                _dongId = Parameter.SelectedBuilding?.DongId ?? 0;
            }

            // Runs before InitializeData, so TradeItems is still empty and the preselection falls
            // back to the first name in each list.
            LoadPersonComboBoxes(_projectId);
            InitializeData();
        }

        private void InitializeData()
        {
            if (Parameter == null) return;

            // A default CheckDate is treated as no date chosen, so today is used. This assignment
            // fires OnIssuedDateChanged over the still-empty list.
            IssuedDate = (Parameter.CheckDate == default) ? DateTime.Now : Parameter.CheckDate;
            DongName = Parameter.SelectedBuilding?.DongName;
            FloorInfo = Parameter.SelectedFloor;
            Location = Parameter.LocationDetail;
            DocumentNumber = Parameter.DocumentNumber;

            // A project with no stored supervision type is treated as type 1.
            _supervisionTypeId = _repo.GetSupervisionTypeIdByProjectId(_projectId);
            if (_supervisionTypeId == 0) _supervisionTypeId = 1;

            try
            {
                var name = _repo.GetSupervisionTypeName(_supervisionTypeId);
                // Uses the fixed label when the name lookup returns blank.
                SupervisionType = !string.IsNullOrWhiteSpace(name) ? name : "일반감리";

                // 새로 검측할 시에는 DB에서 기본값 로딩 처리
                ContractorName = _repo.GetContractorResponsiblePerson(_projectId) ?? "";
                SupervisorName = _repo.GetSupervisorName(_projectId) ?? "";
            }
            catch (Exception) { }

            // Order matters: the discipline names and id must be resolved before
            // LoadOrGenerateTradeItems uses them, and the filters are built from the rows it
            // loads.
            DetermineDisciplineNames();
            LoadOrGenerateTradeItems(_projectId, _dongId);
            InitializeFilters();
        }

        private void InitializeFilters()
        {
            if (TradeItems == null) return;

            // The show-all label is the value ApplyWorkTypeFilter treats as no filter. For rows
            // with work types B, A, B and blank, the list becomes the label, A, B.
            var filters = new List<string> { "전체보기" };
            foreach (var name in TradeItems.Select(x => x.WorkTypeName).Where(n => !string.IsNullOrEmpty(n)).Distinct().OrderBy(n => n))
            {
                filters.Add(name);
            }

            WorkTypeFilters = new ObservableCollection<string>(filters);
            // Resetting to the label clears any filter. If it already held the label, the setter
            // sees no change and the existing filter stays as it was.
            SelectedWorkTypeFilter = "전체보기";
        }

        private void ApplyWorkTypeFilter(string value)
        {
            // Filters the default view that the grid shares with TradeItems. The collection itself
            // is not touched, so Save and ApplyAllStatus still see every row.
            var view = CollectionViewSource.GetDefaultView(TradeItems);
            if (view == null) return;

            if (string.IsNullOrEmpty(value) || value == "전체보기")
            {
                view.Filter = null;
            }
            else
            {
                // The lambda captures value, so each selection replaces the previous predicate;
                // rows must match WorkTypeName exactly.
                view.Filter = obj =>
                {
                    if (obj is TradeItemModel item)
                        return item.WorkTypeName == value;
                    return false;
                };
            }
        }

        private void DetermineDisciplineNames()
        {
            // Only the first selected trade is read; with no selection the names and discipline id
            // keep their current values.
            if (Parameter?.SelectedTrades == null || !Parameter.SelectedTrades.Any()) return;
            var first = Parameter.SelectedTrades.First();

            try
            {
                var mainNames = _repo.GetMainCategoryNames();
                // If the first trade's parent is a main category, the trade itself is the
                // discipline and there is no sub-discipline. Otherwise the parent is the
                // discipline and the trade becomes the sub-discipline.
                if (mainNames.Contains(first.ParentName))
                {
                    _mainCategoryName = first.ParentName;
                    SelectedDisciplineName = first.Name;
                    SubDisciplineName = ""; // 상위 분류일 경우 세부 공종은 전체로 초기화
                    _disciplineId = _repo.GetDisciplineIdByName(first.Name);
                }
                else
                {
                    _mainCategoryName = "";
                    SelectedDisciplineName = first.ParentName;
                    SubDisciplineName = first.Name;
                    _disciplineId = _repo.GetDisciplineIdByName(first.ParentName);
                }
            }
            catch (Exception) { }
        }

        private void LoadOrGenerateTradeItems(int pId, int dId)
        {
            // Clears first, so a repeated call rebuilds the list instead of appending to it.
            TradeItems.Clear();
            if (Parameter == null || !Parameter.SelectedTrades.Any()) return;

            string issuedDateStr = IssuedDate.ToString("yyyy-MM-dd");
            // Falls back to a lookup by name when DetermineDisciplineNames left no id.
            int discId = (_disciplineId > 0) ? _disciplineId : _repo.GetDisciplineIdByName(SelectedDisciplineName);

            // The sub-discipline is the first selected trade with a positive id whose name differs
            // from the discipline. When only the discipline itself was picked, subId stays null
            // and is passed to the repository as null.
            var subTrade = Parameter.SelectedTrades.FirstOrDefault(t => t.Id > 0 && t.Name != SelectedDisciplineName) ?? Parameter.SelectedTrades.First();
            int? subId = (subTrade.Id > 0 && subTrade.Name != SelectedDisciplineName) ? subTrade.Id : null;

            var masters = _repo.GetChecklistItems(_supervisionTypeId, discId, subId);
            if (masters != null)
            {
                foreach (var master in masters)
                {
                    // Skips masters whose ItemId is already listed, so a duplicate in the query
                    // result appears once.
                    if (!TradeItems.Any(x => x.ItemId == master.ItemId))
                    {
                        // When no sub-discipline id was chosen, the sub-discipline name gets the
                        // fixed general label.
                        TradeItems.Add(new TradeItemModel
                        {
                            ProjectId = pId,
                            DongId = dId,
                            MainDisciplineName = _mainCategoryName,
                            SupervisionTypeId = _supervisionTypeId,
                            DisciplineId = discId,
                            SubDisciplineId = subId ?? 0,
                            SubDisciplineName = subId.HasValue ? subTrade.Name : "일반",
                            ItemId = master.ItemId,
                            WorkTypeId = master.WorkTypeId,
                            WorkTypeName = master.WorkTypeName,
                            DongName = DongName,
                            IssuedDate = issuedDateStr,
                            DisciplineName = SelectedDisciplineName,
                            ContentCategoryName = master.ContentCategoryName,
                            ReviewDetail = master.ReviewDetail,
                            ResultStatus = master.ResultStatus, // 마스터 항목은 적합(1)으로 시작
                            FloorInfo = FloorInfo,
                            Location = Location
                        });
                    }
                }
            }
        }

        private void LoadPersonComboBoxes(int pId)
        {
            // Project id 0 means there is nothing to load, so both lists stay empty.
            if (pId == 0) return;
            try
            {
                Managers.Clear();
                foreach (var m in _repo.GetDisciplineManagers(pId)) Managers.Add(m);
                // Preselects the name stored on the first row if it is in the list, otherwise the
                // first name. With an empty list the selection is null.
                SelectedManager = Managers.FirstOrDefault(m => m == TradeItems.FirstOrDefault()?.ManagerName) ?? Managers.FirstOrDefault();

                Assistants.Clear();
                foreach (var a in _repo.GetDisciplineSupervisors(pId)) Assistants.Add(a);
                SelectedAssistant = Assistants.FirstOrDefault(a => a == TradeItems.FirstOrDefault()?.AssistantName) ?? Assistants.FirstOrDefault();
            }
            catch (Exception) { }
        }

        [RelayCommand]
        private void Save(Window window)
        {
            // Nothing to save when the list is empty.
            if (TradeItems == null || !TradeItems.Any()) return;

            // The user is asked about the log entry before anything else is checked. The answer
            // only sets the flag passed to the repository; answering no does not stop the save.
            bool addToLog = CustomMessageBox.Show(
                "검측 정보를 저장합니다.\n추가로 이 내용을 감리일지에도 등록하시겠습니까?",
                "감리일지 등록 확인",
                CustomMessageBox.MessageBoxType.Confirm);

            try
            {
                // Only rows with a result status are saved; rows whose status is null are left
                // out.
                var selectedTrades = TradeItems
                    .Where(x => x.ResultStatus.HasValue)
                    .ToList();

                if (!selectedTrades.Any())
                {
                    CustomMessageBox.Show("판정 항목이 없습니다.", "알림", CustomMessageBox.MessageBoxType.Warning);
                    return;
                }

                // New inspections take the sequence from the parameter. Edits reuse the first
                // positive sequence already on a row; otherwise it stays 0.
                int documentSeq = 0;
                if (Parameter != null)
                {
                    // 신규 생성 시: Parameter에서 DocumentSeq 받기
                    documentSeq = Parameter.DocumentSeq;
                }
                else if (TradeItems.Any(i => i.DocumentSeq > 0))
                {
                    // 기존 검측 이력 수정 시: TradeItems에서 첫 번째 DocumentSeq 찾기
                    documentSeq = TradeItems.FirstOrDefault(i => i.DocumentSeq > 0)!.DocumentSeq;
                }

                // 서명 정보 업데이트
                foreach (var item in selectedTrades)
                {
                    // Header and signer fields are copied onto each saved row here. This way edits
                    // to names, people and check dates reach the database, even though only issued
                    // date, floor and location are synced as they change.
                    item.DocumentNumber = DocumentNumber ?? "";

                    // DocumentSeq 유효성 검사 - 0인 경우만 할당
                    if (item.DocumentSeq <= 0)
                    {
                        // Rows that already have a sequence keep it.
                        item.DocumentSeq = documentSeq;
                    }

                    item.FloorInfo = FloorInfo ?? "";
                    item.Location = Location ?? "";
                    item.IssuedDate = IssuedDate.ToString("yyyy-MM-dd");
                    item.ContractorCheckDate = ContractorCheckDate.ToString("yyyy-MM-dd");
                    item.SupervisorCheckDate = SupervisorCheckDate.ToString("yyyy-MM-dd");
                    item.ContractorResponsiblePerson = ContractorName ?? "";
                    item.TotalSupervisorName = SupervisorName ?? "";
                    item.ManagerName = SelectedManager ?? "";
                    item.AssistantName = SelectedAssistant ?? "";
                }

                // One repository call stores the rows and, when requested, the log entry. The
                // window closes with a true dialog result only on success; a false return keeps it
                // open.
                if (_repo.SaveTradeWithLogTransaction(selectedTrades, addToLog))
                {
                    CustomMessageBox.Show(addToLog ? "정상적으로 저장되었으며 감리일지에 등록되었습니다." : "정상적으로 저장되었습니다.", "저장 성공", CustomMessageBox.MessageBoxType.Info);
                    if (window != null)
                    {
                        window.DialogResult = true;
                        window.Close();
                    }
                }
                else
                {
                    CustomMessageBox.Show("저장 중 오류가 발생했습니다.", "오류", CustomMessageBox.MessageBoxType.Warning);
                }
            }
            catch (Exception ex)
            {
                // Exceptions during save are shown with their message, and the window stays open.
                CustomMessageBox.Show("시스템 오류: " + ex.Message, "에러", CustomMessageBox.MessageBoxType.Warning);
            }
        }

        [RelayCommand]
        private void OpenTradeItemSelectWindow()
        {
            try
            {
                // Resolves the ids lazily from the displayed names, so the existing-data path,
                // which never sets _subDisciplineId, can still query by sub-discipline.
                if (_disciplineId <= 0) _disciplineId = _repo.GetDisciplineIdByName(SelectedDisciplineName);
                if (_subDisciplineId <= 0 && !string.IsNullOrEmpty(SubDisciplineName))
                    _subDisciplineId = _repo.GetSubDisciplineIdByName(SubDisciplineName);

                if (_disciplineId <= 0)
                {
                    CustomMessageBox.Show("[오류] 공종 정보를 확인할 수 없습니다.", "데이터 오류", CustomMessageBox.MessageBoxType.Warning);
                    return;
                }

                // The ItemIds already listed are passed to the selection dialog along with the
                // available masters.
                var existingIds = TradeItems.Select(x => x.ItemId).ToList();
                var availableMasters = _repo.GetMasterItemsForSelect(_supervisionTypeId, _disciplineId, _subDisciplineId);

                if (availableMasters == null || !availableMasters.Any())
                {
                    string subName = string.IsNullOrEmpty(SubDisciplineName) ? "공통" : SubDisciplineName;
                    CustomMessageBox.Show($"{SelectedDisciplineName} - {subName}에 해당하는 추가 가능한 마스터 데이터가 없습니다.", "조회 결과 없음", CustomMessageBox.MessageBoxType.Info);
                    return;
                }

                var viewModel = new CLTradeItemSelectViewModel(availableMasters, existingIds, _subDisciplineId, SelectedDisciplineName, SubDisciplineName);
                var win = new CLTradeItemSelectWindow
                {
                    DataContext = viewModel,
                    Owner = Application.Current.MainWindow
                };

                // Rows are added only when the dialog is confirmed.
                if (win.ShowDialog() == true)
                {
                    // New rows copy building, floor, location, date and document number from the
                    // first existing row when there is one, otherwise from the header fields.
                    var seedItem = TradeItems.FirstOrDefault();

                    foreach (var result in viewModel.SelectedResults)
                    {
                        // Added rows start with status 0, so Save's HasValue check includes them.
                        // Work type 1 gets the basic-work label and any other id gets the
                        // non-basic label.
                        TradeItems.Add(new TradeItemModel
                        {
                            ProjectId = _projectId,
                            DongId = seedItem?.DongId ?? _dongId,
                            DongName = seedItem?.DongName ?? DongName,
                            FloorInfo = seedItem?.FloorInfo ?? FloorInfo,
                            Location = seedItem?.Location ?? Location,
                            IssuedDate = seedItem?.IssuedDate ?? IssuedDate.ToString("yyyy-MM-dd"),
                            DocumentNumber = seedItem?.DocumentNumber ?? DocumentNumber,
                            SupervisionTypeId = _supervisionTypeId,
                            DisciplineId = _disciplineId,
                            DisciplineName = result.DisciplineName,
                            SubDisciplineId = result.SubDisciplineId > 0 ? result.SubDisciplineId : _subDisciplineId,
                            SubDisciplineName = !string.IsNullOrEmpty(result.SubDisciplineName) ? result.SubDisciplineName : SubDisciplineName,
                            ItemId = result.ItemId,
                            WorkTypeId = result.WorkTypeId,
                            WorkTypeName = result.WorkTypeId == 1 ? "기본업무" : "기본외업무",
                            ContentCategoryName = result.CategoryName,
                            ReviewDetail = result.ReviewDetail,
                            ResultStatus = 0,
                            ContractorResponsiblePerson = ContractorName ?? "",
                            TotalSupervisorName = SupervisorName ?? "",
                            ManagerName = SelectedManager ?? "",
                            AssistantName = SelectedAssistant ?? "",
                            ContractorCheckDate = ContractorCheckDate.ToString("yyyy-MM-dd"),
                            SupervisorCheckDate = SupervisorCheckDate.ToString("yyyy-MM-dd")
                        });
                    }
                    // Rebuilds the filter list so new work types appear; this also resets the view
                    // to show all rows.
                    InitializeFilters();
                }
            }
            catch (Exception ex)
            {
                CustomMessageBox.Show("항목 추가 중 오류: " + ex.Message, "에러", CustomMessageBox.MessageBoxType.Warning);
            }
        }

        /// <summary>
        /// Generated change hooks keep every row in step with the header. IssuedDate is stored on
        /// rows as yyyy-MM-dd text.
        /// </summary>
        partial void OnIssuedDateChanged(DateTime value)
        {
            if (TradeItems != null)
            {
                foreach (var item in TradeItems)
                    item.IssuedDate = value.ToString("yyyy-MM-dd");
            }
        }

        /// <summary>
        /// A null value is copied as is; Save later turns it into an empty string.
        /// </summary>
        partial void OnFloorInfoChanged(string value)
        {
            if (TradeItems != null)
            {
                foreach (var item in TradeItems)
                    item.FloorInfo = value;
            }
        }

        partial void OnLocationChanged(string value)
        {
            if (TradeItems != null)
            {
                foreach (var item in TradeItems)
                    item.Location = value;
            }
        }

        [RelayCommand]
        private void ApplyAll()
        {
            // Uses this view model as DataContext, so the dialog binds directly to the checkboxes
            // and ApplyAllStatus. The owner is the active window, or none if no window is active.
            var win = new CLTradeApplyAllWindow
            {
                DataContext = this,
                Owner = Application.Current.Windows.OfType<Window>().FirstOrDefault(w => w.IsActive)
            };
            win.ShowDialog();
        }

        [RelayCommand]
        private void ApplyAllStatus(object parameter)
        {
            // The command parameter is parsed from its text, so either a string or a boxed int
            // works. Anything that is not an integer is ignored.
            if (parameter == null || !int.TryParse(parameter.ToString(), out int status))
                return;

            foreach (var item in TradeItems)
            {
                // A row counts as basic if its id is 1 or its name is the basic-work label, so
                // rows where only one of the two is set are still classified.
                bool isBasic = item.WorkTypeId == 1 || item.WorkTypeName == "기본업무";
                if ((IsBasicChecked && isBasic) || (IsNonBasicChecked && !isBasic))
                {
                    item.ResultStatus = status;
                }
            }

            // Refresh makes the view re-run the filter and redraw the changed statuses.
            var view = CollectionViewSource.GetDefaultView(TradeItems);
            view?.Refresh();
        }

        [RelayCommand]
        private void Delete()
        {
            // Works on rows whose IsSelected flag is set.
            var itemsToDelete = TradeItems.Where(x => x.IsSelected).ToList();
            if (!itemsToDelete.Any())
            {
                CustomMessageBox.Show("삭제할 항목을 먼저 선택해 주세요.", "선택 항목 없음", CustomMessageBox.MessageBoxType.Warning);
                return;
            }
            if (CustomMessageBox.Show($"{itemsToDelete.Count}개 항목을 삭제하시겠습니까?", "삭제 확인", CustomMessageBox.MessageBoxType.Confirm))
            {
                try
                {
                    foreach (var item in itemsToDelete)
                    {
                        // Rows with a positive CLTradeId are deleted from the database first;
                        // unsaved rows are only removed from the list. An exception stops the
                        // loop, leaving earlier rows deleted and later ones in place.
                        if (item.CLTradeId.HasValue && item.CLTradeId.Value > 0)
                        {
                            _repo.DeleteTradeItem(item.CLTradeId.Value);
                        }
                        TradeItems.Remove(item);
                    }
                    // Rebuilds the filters, since a work type may have disappeared.
                    InitializeFilters();
                }
                catch (Exception ex)
                {
                    CustomMessageBox.Show("삭제 중 오류가 발생했습니다: " + ex.Message, "에러", CustomMessageBox.MessageBoxType.Warning);
                }
            }
        }

        [RelayCommand]
        private void Close(Window window)
        {
            // Closes without setting DialogResult; a null window is ignored.
            window?.Close();
        }
    }
}
