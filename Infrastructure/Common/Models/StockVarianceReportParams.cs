using System;

namespace Infrastructure.Common.Models
{
    /// <summary>
    /// A completed stock take offered to the stock variance report.
    /// </summary>
    public class StockVarianceReportParams
    {
        public int StorageAreaID { get; set; }
        public string StorageAreaName { get; set; }
        public DateTime StockTakenDate { get; set; }
        public int ScheduleID { get; set; }
    }
}
