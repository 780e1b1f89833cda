/*
 * Carries the choices from the trade selection window to the check input window: project, check
 * date, building, floor, location, selected trades, and document numbering. OriginalItem is
 * nullable. The selected lists start empty, never null.
 */
using System;
using System.Collections.Generic;
using Chicklist.ViewModels;

namespace Chicklist.Models
{
    // 공종 선택 창 → 점검 입력 창으로 넘기는 값
    public class TradeInputParameter
    {
        public ProjectModel? Project { get; set; }
        public DateTime CheckDate { get; set; }
        public DongInfoModel? SelectedBuilding { get; set; }
        public string? SelectedFloor { get; set; }
        public string? LocationDetail { get; set; }
        public List<TradeTreeItem> SelectedTrades { get; set; } = new();
        public TradeItemModel? OriginalItem { get; set; }
        public List<string> SelectedDisciplineNames { get; set; } = new();
        public List<string> SelectedSubDisciplineNames { get; set; } = new();
        public string? DocumentNumber { get; set; }
        public int DocumentSeq { get; set; }
    }
}
