using System;

namespace TorteBex
{
    /// <summary>
    /// Date helpers of the reports.
    /// </summary>
    public static class DateTimeExtensions
    {
        /// <summary>
        /// The last second of the date's day.
        /// </summary>
        public static DateTime ToEndOfDay(this DateTime pDate)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// The last second of the date's month.
        /// </summary>
        public static DateTime ToEndOfMonth(this DateTime pDate)
        {
            throw new NotImplementedException();
        }
    }
}
