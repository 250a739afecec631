using System;

namespace Infrastructure.Common.Models
{
    /// <summary>
    /// One clock-in of a user, with its clock-out and any change made to either.
    /// </summary>
    public class TimeAndAttendanceModel
    {
        public int UserID { get; set; }
        public DateTime DateTimeClockin { get; set; }
        public DateTime DateTimeClockout { get; set; }
        public int ClockOutUserID { get; set; }
        public int ChangedClockInUserID { get; set; }
        public int ChangedClockOutUserID { get; set; }
        public DateTime OriginalClockInDate { get; set; }
        public DateTime OriginalClockOutDate { get; set; }
        public decimal Rate { get; set; }
    }
}
