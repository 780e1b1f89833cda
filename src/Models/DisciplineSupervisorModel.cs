/*
 * Plain data holder for a discipline supervisor in a project, with nullable supervision dates and
 * a soft-delete flag.
 */
using System;

namespace Chicklist.Models
{
    public class DisciplineSupervisorModel
    {
        public int Id { get; set; }
        public int ProjectId { get; set; }
        public string? DisciplineName { get; set; }
        public string? SupervisorName { get; set; }
        public string? LicenseNumber { get; set; }
        public DateTime? SupervisionStartDate { get; set; }
        public DateTime? SupervisionEndDate { get; set; }
        public bool IsDeleted { get; set; }
    }
}
