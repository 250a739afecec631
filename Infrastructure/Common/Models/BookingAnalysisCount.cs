using System;

namespace Infrastructure.Common.Models
{
    /// <summary>
    /// The reservations made on one day.
    /// </summary>
    public class BookingAnalysisCount
    {
        public DateTime Date { get; set; }
        public int Count { get; set; }
    }
}
