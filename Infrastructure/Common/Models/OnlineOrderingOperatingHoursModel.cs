using System.Collections.Generic;

namespace Infrastructure.Common.Models
{
    /// <summary>
    /// The operating hours of online ordering.
    /// </summary>
    public class OnlineOrderingOperatingHoursModel
    {
        public List<OperatingDay> Days { get; set; }

        /// <summary>
        /// The hours of one day of the week (0 Sunday .. 6 Saturday), "HH:mm".
        /// </summary>
        public class OperatingDay
        {
            public int DayOfWeek { get; set; }
            public bool IsOpen { get; set; }
            public string OpenTime { get; set; }
            public string CloseTime { get; set; }
        }
    }
}
