/*
 * Plain data holder for a building in a project, with basement and ground floor counts; IsDeleted
 * is an integer flag.
 */
namespace Chicklist.Models
{
    public class DongInfoModel
    {
        public int DongId { get; set; }
        public int ProjectId { get; set; }
        public string? DongName { get; set; }
        public int BasementFloors { get; set; }
        public int GroundFloors { get; set; }
        public string? Description { get; set; }
        public int IsDeleted { get; set; }
    }
}
