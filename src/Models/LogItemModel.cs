/*
 * Holds one supervision log entry for display and editing. DocumentNumber and IsSelected are
 * generated observable properties, so changes to them reach bound views at once. The other members
 * are plain properties that raise no change notice.
 */
using System.Collections.Generic;
using Chicklist.ViewModels;
using CommunityToolkit.Mvvm.ComponentModel;

namespace Chicklist.Models
{
    public partial class LogItemModel : ObservableObject
    {
        public int LogId { get; set; }
        public string? IssuedDate { get; set; }
        public string? Weather { get; set; }
        public string? SpecialNote { get; set; }
        public string? IssueAndAction { get; set; }

        // 문서번호 정리 시 화면에 바로 반영
        [ObservableProperty]
        private string? _documentNumber;

        public int DocumentSeq { get; set; }
        public string? DisciplineName { get; set; }
        public string? SubDisciplineName { get; set; }
        public string? FloorInfo { get; set; }
        public string? Location { get; set; }
        public int DongId { get; set; }
        public string? BuildingName { get; set; }

        [ObservableProperty]
        private bool _isSelected;

        /// <summary>
        /// Both lists start empty, never null, and use element types nested in
        /// SupervisionLogEditViewModel.
        /// </summary>
        public List<SupervisionLogEditViewModel.LinkedTradeDto> LinkedTrades { get; set; } = new();
        public List<SupervisionLogEditViewModel.UserTradeModel> UserCLTrades { get; set; } = new();
        public string? SupervisorName { get; set; }
        public string? AssistantName { get; set; }
    }
}
