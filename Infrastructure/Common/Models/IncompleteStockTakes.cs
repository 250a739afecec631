using System;

namespace Infrastructure.Common.Models
{
    /// <summary>
    /// A stock take scheduled by a date that is not completed.
    /// </summary>
    public class IncompleteStockTakes
    {
        public int ScheduleID { get; set; }
        public string StorageArea { get; set; }
        public DateTime ScheduledDateTime { get; set; }
    }
}
