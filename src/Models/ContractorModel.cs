/*
 * Plain data holder for a contractor in a project; an Id of 0 means not yet stored.
 */
using System;

namespace Chicklist.Models
{
    public class ContractorModel
    {
        public int Id { get; set; }
        public int ProjectId { get; set; }
        public string? ContractorName { get; set; }
        public string? RegistrationNumber { get; set; }
        public string? ResponsiblePerson { get; set; }
        public DateTime? InspectionStartDate { get; set; }
        public DateTime? InspectionEndDate { get; set; }
    }
}
