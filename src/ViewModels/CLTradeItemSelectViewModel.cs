/*
 * Builds the list of trade master checklist items the user can still add. Items already present
 * and items from other sub-disciplines are dropped, and each remaining item is wrapped in a
 * selectable object. A WPF default collection view over that list applies a work-type filter,
 * which is re-run whenever the filter choice changes. Select-all only touches items the current
 * filter shows, while ConfirmSelection gathers checked items from the whole list into
 * SelectedResults.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.ComponentModel;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Chicklist.Models;
using System.Windows.Data;

namespace Chicklist.ViewModels
{
    public partial class CLTradeItemSelectViewModel : ObservableObject
    {
        // View가 바인딩할 CollectionView
        public ICollectionView? AvailableItemsView { get; }

        [ObservableProperty]
        private ObservableCollection<TradeMasterItemWrapper> _availableItems = new ObservableCollection<TradeMasterItemWrapper>();

        public List<string> WorkTypeFilters { get; } = new List<string> { "전체", "기본업무", "기본외업무" };
        [ObservableProperty]
        private string _selectedWorkTypeFilter = "전체";

        public List<TradeMasterItemWrapper> SelectedResults { get; private set; } = new();

        public CLTradeItemSelectViewModel(IEnumerable<ChecklistItemTrade> allMasterItems, IEnumerable<int> existingItemIds, int currentSubId, string disciplineName, string subDisciplineName)
        {
            // A null id sequence is treated as empty, so no item is excluded as already added.
            var existingSet = new HashSet<int>(existingItemIds ?? Enumerable.Empty<int>());

            // 이미 추가된 항목 제외, 현재 세부분야 또는 공통 항목만 표시
            var availableMasters = allMasterItems
                .Where(m => !existingSet.Contains(m.ItemId))
                .Where(m => m.SubDisciplineId == currentSubId || m.SubDisciplineId <= 0)
                .Select(item => new TradeMasterItemWrapper
                {
                    ItemId = item.ItemId,
                    WorkTypeId = item.WorkType,
                    CategoryName = item.CategoryName,
                    ReviewCategory = item.CategoryName,
                    ReviewDetail = item.ReviewDetail,
                    DisciplineName = disciplineName,
                    SubDisciplineId = item.SubDisciplineId,
                    SubDisciplineName = subDisciplineName,
                    IsSelected = false
                }).ToList();

            AvailableItems = new ObservableCollection<TradeMasterItemWrapper>(availableMasters);

            // The default view is shared by every control bound to this same collection, so the
            // filter set here applies to all of them.
            AvailableItemsView = CollectionViewSource.GetDefaultView(AvailableItems);
            AvailableItemsView.Filter = FilterWorkType;
        }

        private bool FilterWorkType(object obj)
        {
            if (obj is not TradeMasterItemWrapper item) return false;

            // The comparison strings must match the WorkTypeFilters entries exactly, or no item
            // will match.
            if (SelectedWorkTypeFilter == "전체") return true;

            // Only WorkTypeId 1 counts as basic work; any other value, such as 0 or 2, falls into
            // the non-basic group.
            string currentType = item.WorkTypeId == 1 ? "기본업무" : "기본외업무";
            return currentType == SelectedWorkTypeFilter;
        }

        public void ConfirmSelection()
        {
            // Reads the full collection, not the filtered view, so an item checked earlier and now
            // hidden by the filter is still returned.
            SelectedResults = AvailableItems.Where(x => x.IsSelected).ToList();
        }

        [RelayCommand]
        private void ToggleSelectAll(bool isChecked)
        {
            if (AvailableItemsView == null) return;
            // Enumerating the view yields only items that pass the current filter, so hidden items
            // keep their checked state.
            foreach (var obj in AvailableItemsView.Cast<TradeMasterItemWrapper>())
                obj.IsSelected = isChecked;
        }

        /// <summary>
        /// The view runs the filter predicate again only on Refresh; without it, a new filter
        /// choice would leave the list unchanged.
        /// </summary>
        partial void OnSelectedWorkTypeFilterChanged(string value) => AvailableItemsView?.Refresh();
    }

    public class TradeMasterItemWrapper : ObservableObject
    {
        private bool _isSelected;
        public bool IsSelected
        {
            get => _isSelected;
            // SetProperty raises change notification, so bound checkboxes update when
            // ToggleSelectAll sets this value.
            set => SetProperty(ref _isSelected, value);
        }

        public int ItemId { get; set; }
        public int WorkTypeId { get; set; }
        public string CategoryName { get; set; } = string.Empty;
        public string ReviewCategory { get; set; } = string.Empty;
        public string ReviewDetail { get; set; } = string.Empty;

        public string DisciplineName { get; set; } = string.Empty;
        public int SubDisciplineId { get; set; }
        public string SubDisciplineName { get; set; } = string.Empty;
    }
}
