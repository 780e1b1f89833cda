/*
 * Id and name pair for a stage; StageName defaults to empty.
 */
namespace Chicklist.Models
{
    public class StageModel
    {
        public int Id { get; set; }
        public string StageName { get; set; } = string.Empty;
    }
}
