/*
 * Groups trade checklist items by date, discipline, sub-discipline, and building. TradeIdList
 * holds the grouped item ids and starts empty. IsSelected is a plain property that raises no
 * change notice.
 */
using System.Collections.Generic;

namespace Chicklist.Models
{
    public class TradeGroupModel
    {
        public string IssuedDate { get; set; } = string.Empty;
        public int DisciplineId { get; set; }
        public string DisciplineName { get; set; } = string.Empty;
        public int SubDisciplineId { get; set; }
        public string SubDisciplineName { get; set; } = string.Empty;
        public int ItemCount { get; set; }
        public List<int> TradeIdList { get; set; } = new();
        public bool IsSelected { get; set; }
        public int DongId { get; set; }
    }
}
