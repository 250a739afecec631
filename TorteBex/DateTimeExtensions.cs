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
            return pDate.Date.AddDays(1).AddSeconds(-1);
        }

        /// <summary>
        /// The last second of the date's month.
        /// </summary>
        public static DateTime ToEndOfMonth(this DateTime pDate)
        {
            return new DateTime(pDate.Year, pDate.Month, 1).AddMonths(1).AddSeconds(-1);
        }
    }
}
