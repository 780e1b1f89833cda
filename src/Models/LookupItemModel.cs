/*
 * Id and name pair for lookup lists; Name defaults to an empty string.
 */
namespace Chicklist.Models
{
    public class LookupItemModel
    {
        public int Id { get; set; }
        public string Name { get; set; } = string.Empty;
    }
}
