using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Windows;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Chicklist.Data;
using Chicklist.Models;
using Chicklist.Views;

namespace Chicklist.ViewModels
{
    public partial class TradeEntryViewModel : ObservableObject
    {
        private readonly TradeRepository _repo;
        private readonly ProjectModel _project;
        private readonly TradeItemModel? _originalItem;


        [ObservableProperty]
        private string _title;

        // 기본값으로 오늘 날짜 할당
        [ObservableProperty]
        private DateTime _checkDate = DateTime.Now;

        [ObservableProperty]
        private ObservableCollection<DongInfoModel> _buildingList = new();

        [ObservableProperty]
        private DongInfoModel? _selectedBuilding;

        [ObservableProperty]
        private ObservableCollection<TradeTreeItem> _tradeTreeItems = new();

        [ObservableProperty]
        private ObservableCollection<string> _floorList = new();

        [ObservableProperty]
        private string? _selectedFloor;

        [ObservableProperty]
        private string? _locationDetail;

        [ObservableProperty]
        private string? _disciplineName;


        // --- 생성자 ---

        public TradeEntryViewModel(ProjectModel project)
        {
            _repo = new TradeRepository("checklist.db");
            _project = project;
            _title = "공종별 점검 항목 추가";

            LoadInitialData();
        }

        // 수정 모드 생성자: 기존 항목의 값을 기본으로 세팅
        public TradeEntryViewModel(ProjectModel project, TradeItemModel item) : this(project)
        {
            // Chaining to the first constructor loads buildings and the tree before this runs.
            // _originalItem is set before SelectedBuilding so GenerateFloors can keep the stored
            // floor.
            _originalItem = item;
            _title = "공종별 점검 항목 수정";

            // 기존 점검일이 있다면 설정, 없으면 오늘 날짜
            if (DateTime.TryParse(item.IssuedDate, out var date))
                CheckDate = date;

            LocationDetail = item.Location;
            DisciplineName = item.DisciplineName;

            // 동 선택 (강제 호출을 위해 설정)
            if (BuildingList.Any() && item.DongId > 0)
            {
                SelectedBuilding = BuildingList.FirstOrDefault(d => d.DongId == item.DongId);
            }

            // This runs after the building change rebuilt the floors, so the stored floor wins
            // even when it is not in the generated list.
            SelectedFloor = item.FloorInfo;
        }

        // --- 로직 ---

        private void LoadInitialData()
        {
            try
            {
                // 1. 동 목록
                BuildingList = new ObservableCollection<DongInfoModel>(_repo.GetDongsByProjectId(_project.ProjectId));


                // 2. 내 프로젝트에서 실제 사용 중인(자식 ID 쌍) 리스트만 따로 가져옴
                var existingTradesInfo = _repo.GetTradeItemsByProjectId(_project.ProjectId)
                    .Select(t => new { ParentId = t.DisciplineId, ChildId = t.SubDisciplineId })
                    .Distinct()
                    .ToList();

                // 3. 트리 마스터 덤프 (모든 공종 종류는 가져옴)
                var trees = _repo.GetTradeTreeMastersWithCount(_project.ProjectId);

                // Counts fill bottom-up. Used leaves get 1, then each middle node and then each
                // root sums its children. Example: middle nodes with 2 and 1 used leaves give the
                // root Count 3.
                foreach (var tradeTree in trees)
                {
                    tradeTree.Level = 0; // 대

                    foreach (var mid in tradeTree.SubItems)
                    {
                        mid.Level = 1; // 중
                        if (mid.SubItems.Any())
                        {
                            foreach (var sub in mid.SubItems)
                            {
                                sub.Level = 2; // 소

                                // DB 테이블을 뒤지는게 아니라, 
                                // 내 프로젝트 실제 공종 리스트(existingTradesInfo)에 이 '소분류'가 포함되어 있는지 확인
                                bool isUsed = existingTradesInfo.Any(t => t.ChildId == sub.Id);
                                // A small item counts as used when any project item has its Id as
                                // SubDisciplineId, whatever the parent.
                                sub.Count = isUsed ? 1 : 0;
                            }
                            mid.UpdateParentCount();
                        }
                        else
                        {
                            // 중분류 자체가 리프인 경우 (소분류 없음)
                            bool isUsed = existingTradesInfo.Any(t => t.ParentId == mid.Id && t.ChildId == 0);
                            // A childless middle node is used only when an item has it as
                            // DisciplineId with SubDisciplineId 0.
                            mid.Count = isUsed ? 1 : 0;
                        }
                    }
                    tradeTree.UpdateParentCount();
                }

                TradeTreeItems = new ObservableCollection<TradeTreeItem>(trees);
            }
            catch (Exception ex)
            {
                // Whatever was assigned before the exception stays, so BuildingList may be filled
                // while the tree is empty.
                CustomMessageBox.Show($"동/공종 목록 로드 오류: {ex.Message}", "오류", CustomMessageBox.MessageBoxType.Warning);
            }
        }

        partial void OnSelectedBuildingChanged(DongInfoModel? value)
        {
            if (value == null)
            {
                FloorList.Clear();
                return;
            }

            // 동 상세 정보(층수)를 다시 조회하고, 없으면 선택된 값을 사용
            var detail = _repo.GetDongDetail(value.DongId);
            // The looked-up detail supplies the floor counts. The passed value is used when the
            // lookup returns null.
            GenerateFloors(detail ?? value);
        }

        private void GenerateFloors(DongInfoModel building)
        {
            // The list is rebuilt on each call, in this order. Example: 2 basement and 3 ground
            // floors give 공통, B2, B1, 기초, 1, 2, 3, R, PH. With 0 ground floors, R and PH are left
            // out.
            FloorList.Clear();

            // 공통 추가
            FloorList.Add("공통");

            // 지하층 (B1, B2 형태)
            if (building.BasementFloors > 0)
            {
                for (int i = building.BasementFloors; i >= 1; i--)
                {
                    FloorList.Add($"B{i}");
                }
            }

            // 기초
            FloorList.Add("기초");

            // 지상층
            for (int i = 1; i <= building.GroundFloors; i++)
            {
                FloorList.Add($"{i}");
            }

            if (building.GroundFloors > 0)
            {
                // 옥상 추가
                FloorList.Add("R");
                // PH 추가
                FloorList.Add("PH");

            }

            // 수정 모드일 때 기존 층 유지 로직
            if (_originalItem != null && FloorList.Contains(_originalItem.FloorInfo))
            {
                SelectedFloor = _originalItem.FloorInfo;
            }
            else
            {
                // '공통'이 첫 번째로 옴
                SelectedFloor = FloorList.FirstOrDefault();
            }
        }

        [RelayCommand]
        private void Confirm(Window window)
        {
            // Checks run in the order building, floor, trades. The first failure shows a warning
            // and leaves the window open.
            if (window == null) return;

            // 유효성 검사 (동 선택 여부 등)
            if (SelectedBuilding == null)
            {
                CustomMessageBox.Show("동(건물) 정보를 선택해주세요.",
                                      "입력 확인",
                                      CustomMessageBox.MessageBoxType.Warning);
                return;
            }

            // 층 선택 확인
            if (string.IsNullOrWhiteSpace(SelectedFloor))
            {
                CustomMessageBox.Show("층 정보를 선택해주세요.",
                                      "입력 확인",
                                      CustomMessageBox.MessageBoxType.Warning);
                return;
            }


            // 리프 노드 추출
            var finalSelectedLeaves = GetSelectedLeafItems(TradeTreeItems);

            if (!finalSelectedLeaves.Any())
            {
                CustomMessageBox.Show("추가할 공종 항목을 하나 이상 선택해주세요.",
                                      "선택 확인",
                                      CustomMessageBox.MessageBoxType.Warning);
                return;
            }


            // 문서 번호 생성 로직 (Setting 값 참조)
            string generatedDocNumber = "";
            // With numbering off, the number stays empty and the sequence stays 0. Otherwise the
            // sequence is the project maximum plus one. Example: prefix TRADE, first leaf X,
            // maximum 6 give TRADE-X-007. D3 pads to at least three digits.
            int currentSeq = 0;
            var setting = new SetupRepository("checklist.db").LoadSetup();
            // 설정이 존재하고 UseDocumentNumber가 1인 경우
            if (setting?.UseDocumentNumber == 1)
            {
                // 현재 프로젝트의 최대 시퀀스를 가져와서 +1
                currentSeq = _repo.GetMaxDocumentSeq(_project.ProjectId) + 1;

                // 1. 설정된 접두어 가져오기 (null 대비 기본값 "TRADE")
                string prefix = setting.DocumentNumberPrefix ?? "TRADE";

                // 2. 선택한 공종의 이름 가져오기
                // 첫 번째 선택된 리프 노드의 이름을 사용 (없으면 기본값)
                string disciplineName = finalSelectedLeaves.FirstOrDefault()?.Name ?? "공종";

                // 3. 포맷팅: [프리픽스]-[선택한 공종이름]-[일련번호 3자리]
                generatedDocNumber = $"{prefix}-{disciplineName}-{currentSeq:D3}";
            }

            // 전체 트리의 최상위(Root) 항목들의 이름 리스트
            var allRootNames = TradeTreeItems.Select(x => x.Name).ToList();

            // 최종 공종/소공종 분리 처리
            foreach (var item in finalSelectedLeaves)
            {
                // Matching is by name, not Id. A parent name that is a root name marks a
                // middle-level leaf, which becomes the discipline with no sub-discipline. These
                // values are written onto the shared tree items.
                if (allRootNames.Contains(item.ParentName))
                {
                    // CASE A: 상위명이 이미 최상위(대분류)라면 
                    // 아이템명 자체가 리프(중분류)이므로, 아이템명을 공종으로 사용하고 SubDiscipline은 비움
                    item.FinalDiscipline = item.Name;
                    item.FinalSubDiscipline = "";
                }
                else
                {
                    // CASE B: 상위명이 대분류가 아니라면(중분류 등)
                    // 상위명을 공종(중분류)으로, 아이템명을 소공종(소분류)으로 분리 매핑
                    item.FinalDiscipline = item.ParentName;
                    item.FinalSubDiscipline = item.Name;
                }
            }
            // 팝업에 생성된 번호 전달
            var inputWindow = new CLTradeInput(new TradeInputParameter()
            {
                Project = this._project,
                CheckDate = this.CheckDate,
                SelectedBuilding = this.SelectedBuilding,
                SelectedFloor = this.SelectedFloor,
                LocationDetail = this.LocationDetail,
                SelectedTrades = finalSelectedLeaves, // 자식 노드들만 전달
                OriginalItem = _originalItem,
                // 중복 제거된 리스트로 전달
                SelectedDisciplineNames = finalSelectedLeaves.Select(x => x.FinalDiscipline).Distinct().ToList(),
                SelectedSubDisciplineNames = finalSelectedLeaves.Select(x => x.FinalSubDiscipline).Distinct().ToList(),
                DocumentNumber = generatedDocNumber, // 생성된 번호
                DocumentSeq = currentSeq // 시퀀스
            });

            // 부모 창을 설정해주면 팝업이 메인 창의 정중앙에 뜹니다.
            inputWindow.Owner = window;

            // 입력 화면을 먼저 띄우고 결과가 true인 경우에만 닫기
            bool? result = inputWindow.ShowDialog();

            // The selection window closes only when the input dialog returns true. Otherwise it
            // stays open for changes.
            if (result == true)
            {
                // 입력 성공 시 DialogResult를 true로 설정하고 선택창 닫기
                window.DialogResult = true;
                window.Close();
            }
        }


        private List<TradeTreeItem> GetSelectedLeafItems(IEnumerable<TradeTreeItem> items, string parentName = "")
        {
            var selectedLeaves = new List<TradeTreeItem>();
            // Depth-first: a node is returned only when it is selected and no descendant is.
            // Because selection cascades, picking a parent returns its leaves.
            if (items == null) return selectedLeaves;

            foreach (var item in items)
            {
                // 하위를 먼저 탐색하여 리프 노드인지 확인
                var childSelected = GetSelectedLeafItems(item.SubItems, item.Name);

                if (childSelected.Any())
                {
                    selectedLeaves.AddRange(childSelected);
                }
                else if (item.IsSelected)
                {
                    // This side effect is what Confirm reads to split discipline and
                    // sub-discipline. Top-level items get an empty parent name.
                    item.ParentName = parentName; // 상위 이름 전달 (공종/소공종 분리용)
                    selectedLeaves.Add(item);
                }
            }
            return selectedLeaves;
        }


        [RelayCommand]
        private void Cancel(Window window) => window?.Close();
    }
}
