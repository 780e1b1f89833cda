/*
 * Plain data holder for one discipline manager of a contractor; IsDeleted marks a row for soft
 * deletion when saved.
 */
using System;

namespace Chicklist.Models
{
    public class ContractorManagerModel
    {
        public int Id { get; set; }
        public int ContractorId { get; set; }
        public string? ManagerName { get; set; }
        public string? DisciplineName { get; set; }
        public DateTime? ParticipationStartDate { get; set; }
        public DateTime? ParticipationEndDate { get; set; }
        public bool IsDeleted { get; set; }
    }
}
