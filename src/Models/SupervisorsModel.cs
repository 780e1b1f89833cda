/*
 * Plain data holder for a supervisor assigned to a project, with nullable supervision start and
 * end dates.
 */
using System;

namespace Chicklist.Models
{
    public class SupervisorsModel
    {
        public int Id { get; set; }
        public int ProjectId { get; set; }
        public string? SupervisorName { get; set; }
        public string? LicenseNumber { get; set; }
        public string? ResponsiblePerson { get; set; }
        public DateTime? SupervisionStartDate { get; set; }
        public DateTime? SupervisionEndDate { get; set; }
    }
}
