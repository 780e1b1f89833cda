/*
 * Plain data holder for a master step checklist item, carrying both names and integer ids for
 * stage, supervision type, and work type.
 */
namespace Chicklist.Models
{
    public class StepItemModel
    {
        public int ItemId { get; set; }
        public string? ReviewDetail { get; set; }
        public string? StageName { get; set; }
        public string? ReviewCategory { get; set; }
        public string? SupervisionTypeName { get; set; }
        public string? WorkTypeName { get; set; }
        public int SupervisionTypeId { get; set; }
        public int StageNameId { get; set; }
        public int WorkTypeId { get; set; }
        public int IsDeleted { get; set; }
    }
}
