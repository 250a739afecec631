using System;

namespace Infrastructure.Common.Models
{
    /// <summary>
    /// A quote for a stay or an event.
    /// </summary>
    public class SdhQuoteModel
    {
        public DateTime DateArrival { get; set; }
        public DateTime DateDeparture { get; set; }
        public bool IsWaitlist { get; set; }
    }
}
