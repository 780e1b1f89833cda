/*
 * Represents one node of a selectable trade tree, at the level held in Level. Count feeds the
 * DisplayName label, parents can total their children's counts, and selecting a node cascades down
 * through its subtree.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using CommunityToolkit.Mvvm.ComponentModel;

namespace Chicklist.ViewModels
{
    public partial class TradeTreeItem : ObservableObject
    {
        public int Id { get; set; }
        public string Name { get; set; } = string.Empty;
        public int ParentId { get; set; }
        public string ParentName { get; set; } = string.Empty;


        public string FinalDiscipline { get; set; } = string.Empty;
        public string FinalSubDiscipline { get; set; } = string.Empty;

        private int _count;

        public int Count
        {
            get => _count;
            set
            {
                if (SetProperty(ref _count, value))
                {
                    // DisplayName is computed from Count, so it must be re-announced here or bound
                    // labels stay stale.
                    OnPropertyChanged(nameof(DisplayName));
                }
            }
        }

        public string DisplayName => Count > 0 ? $"{Name} ({Count})" : Name;


        public void UpdateParentCount()
        {
            if (SubItems != null && SubItems.Count > 0)
            {
                // A node with children gets the sum of their counts, e.g. children at 1, 0 and 1
                // give 2; a childless node keeps its own Count.
                Count = SubItems.Sum(x => x.Count);
            }
        }

        public ObservableCollection<TradeTreeItem> SubItems { get; set; } = new();

        [ObservableProperty]
        private bool _isSelected;

        [ObservableProperty]
        private int _level; // 0: 대, 1: 중, 2: 소

        partial void OnIsSelectedChanged(bool value)
        {
            if (SubItems == null) return;
            foreach (var child in SubItems)
            {
                // Each child's setter runs this same handler, so the value reaches every
                // descendant.
                child.IsSelected = value;
            }
        }
    }
}
