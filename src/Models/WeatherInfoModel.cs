/*
 * Id and sky condition text for a weather lookup entry, with an integer soft-delete flag.
 */
namespace Chicklist.Models
{
    public class WeatherInfoModel
    {
        public int WeatherId { get; set; }
        public string? SkyCondition { get; set; }
        public int IsDeleted { get; set; }
    }
}
