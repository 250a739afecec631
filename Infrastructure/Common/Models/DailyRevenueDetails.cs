using System;

namespace Infrastructure.Common.Models
{
    /// <summary>
    /// The options of the daily revenue against budget report for one day-end.
    /// </summary>
    public class DailyRevenueDetails
    {
        public int ReconID { get; set; }
        public bool IncludeComp { get; set; }
        public bool IncludeGhost { get; set; }
        public bool IncludeHourly { get; set; }
        public bool VatIncl { get; set; }
        public bool PackagesOnly { get; set; }
        public bool SplitGL { get; set; }
        public bool checkBoxBL { get; set; }
        public DateTime DayEndDate { get; set; }
    }
}
