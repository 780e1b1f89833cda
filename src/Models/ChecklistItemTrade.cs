/*
 * Plain data holder for a master trade checklist item; its type, discipline, sub-discipline, and
 * work type fields are integer ids.
 */
namespace Chicklist.Models
{
    public class ChecklistItemTrade
    {
        public int ItemId { get; set; }
        public int SupervisionType { get; set; }
        public int DisciplineId { get; set; }
        public int SubDisciplineId { get; set; }
        public int WorkType { get; set; }
        public string CategoryName { get; set; } = string.Empty;
        public string ReviewDetail { get; set; } = string.Empty;
    }
}
