/*
 * Holds a project's details for binding. Only DongCount raises change notices, through the
 * generated property. Dongs is an observable collection, so item additions and removals are
 * signalled. ContractPeriodDaysFormatted counts both end dates by comparing dates only: a period
 * from the 1st to the 10th of a month gives 9 + 1 = "10". It returns "" unless both dates are set,
 * and since it is computed, it raises no notice when the dates change.
 */
using System;
using System.Collections.ObjectModel;
using CommunityToolkit.Mvvm.ComponentModel;

namespace Chicklist.Models
{
    public partial class ProjectModel : ObservableObject
    {
        public int ProjectId { get; set; }
        public string? ProjectName { get; set; }
        public string? PermitNumber { get; set; }
        public string? Location { get; set; }
        public string? ArchitecturalOwner { get; set; }
        public string? Architect { get; set; }
        public string? ProjectScale { get; set; }
        public string? TotalArea { get; set; }
        public string? Floors { get; set; }
        public string? MainPurpose { get; set; }
        /// <summary>
        /// Integer id of the supervision type, not its name.
        /// </summary>
        public int SupervisionTypeId { get; set; }
        public string? MainStructure { get; set; }
        public DateTime? PermitDate { get; set; }
        public DateTime? StartDate { get; set; }
        public DateTime? PlannedCompletionDate { get; set; }
        public DateTime? ContractPeriodStart { get; set; }
        public DateTime? ContractPeriodEnd { get; set; }
        /// <summary>
        /// Stored as an integer flag rather than a bool.
        /// </summary>
        public int IsDeleted { get; set; }
        public string? CreatedDate { get; set; }
        public string? ModifiedDate { get; set; }
        public string? Status { get; set; }

        // 동 추가/삭제 시 화면에 바로 반영
        [ObservableProperty]
        private int _dongCount;

        /// <summary>
        /// Starts as an empty collection, so callers can add to it without a null check.
        /// </summary>
        public ObservableCollection<DongInfoModel> Dongs { get; set; } = new();

        // 계약 감리기간 일수 (시작일/종료일 포함)
        public string ContractPeriodDaysFormatted =>
            ContractPeriodStart.HasValue && ContractPeriodEnd.HasValue
                ? ((ContractPeriodEnd.Value.Date - ContractPeriodStart.Value.Date).Days + 1).ToString()
                : "";
    }
}
