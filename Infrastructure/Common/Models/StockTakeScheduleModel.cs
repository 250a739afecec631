/*
 * Holds one stock-take schedule row as plain auto-properties with no logic. It carries raw user
 * and area IDs next to their display names, and nothing keeps the names in step with the IDs.
 */
using System;

namespace Infrastructure.Common.Models
{
    /// <summary>
    /// A scheduled stock take of a storage area (SdlStockSchedule).
    /// </summary>
    public class StockTakeScheduleModel
    {
        public int ScheduleID { get; set; }
        public int StorageAreaID { get; set; }
        public DateTime ScheduleDate { get; set; }
        /// <summary>
        /// The DateTime fields are not nullable, so a step that has not been done yet reads
        /// DateTime.MinValue unless it is set.
        /// </summary>
        public DateTime StockListCreatedDate { get; set; }
        public int StockListUserID { get; set; }
        public DateTime StockTakenDate { get; set; }
        public int StockTakenUserID { get; set; }
        public bool IsActive { get; set; }
        public bool IsCompleted { get; set; }
        public DateTime DateStockUpdated { get; set; }
        public string StorageArea { get; set; }
        public string StockListEmployee { get; set; }
        public string StockTakeEmployee { get; set; }
        public bool TransCreated { get; set; }
        public bool Saved { get; set; }
    }
}
