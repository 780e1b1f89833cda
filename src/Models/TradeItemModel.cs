/*
 * Holds one trade checklist row with its building, disciplines, judgment, document numbering,
 * checker names, and dates. ResultStatus and IsSelected are generated observable properties, so
 * changes reach bound views. The rest are plain properties that raise no change notice.
 */
using CommunityToolkit.Mvvm.ComponentModel;

namespace Chicklist.Models
{
    public partial class TradeItemModel : ObservableObject
    {
        /// <summary>
        /// Nullable id; a value of null marks a row not yet stored.
        /// </summary>
        public int? CLTradeId { get; set; }
        public int ProjectId { get; set; }
        public int DongId { get; set; }
        public string? DongName { get; set; }
        /// <summary>
        /// Dates on this model are held as strings, not DateTime.
        /// </summary>
        public string? IssuedDate { get; set; }
        public string? FloorInfo { get; set; }
        public string? Location { get; set; }
        /// <summary>
        /// Each discipline level carries both an integer id and a display name.
        /// </summary>
        public int MainDisciplineId { get; set; }
        public string? MainDisciplineName { get; set; }
        public int DisciplineId { get; set; }
        public string? DisciplineName { get; set; }
        public int SubDisciplineId { get; set; }
        public string? SubDisciplineName { get; set; }
        public int ItemId { get; set; }

        // 판정: 1 적합, 0 부적합, null 미판정
        [ObservableProperty]
        private int? _resultStatus;

        /// <summary>
        /// DocumentNumber is the display text, and DocumentSeq is its integer sequence.
        /// </summary>
        public string? DocumentNumber { get; set; }
        public int DocumentSeq { get; set; }
        public string? Remark { get; set; }
        public string? ReviewDetail { get; set; }
        public string? StandardReference { get; set; }
        public int WorkTypeId { get; set; }
        public string? WorkTypeName { get; set; }
        public int ContentCategoryId { get; set; }
        public string? ContentCategoryName { get; set; }
        public int SupervisionTypeId { get; set; }
        public string? SupervisionTypeName { get; set; }
        /// <summary>
        /// The contractor and supervisor check dates are kept as separate strings.
        /// </summary>
        public string? ContractorCheckDate { get; set; }
        public string? SupervisorCheckDate { get; set; }
        public string? ManagerName { get; set; }
        public string? AssistantName { get; set; }
        public string? ContractorResponsiblePerson { get; set; }
        public string? TotalSupervisorName { get; set; }
        /// <summary>
        /// Integer soft-delete flag, not a bool.
        /// </summary>
        public int IsDeleted { get; set; }

        [ObservableProperty]
        private bool _isSelected;
    }
}
