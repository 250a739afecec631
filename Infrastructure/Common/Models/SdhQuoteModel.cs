using System;
using System.Collections.Generic;

namespace Infrastructure.Common.Models
{
    public class SdhQuoteModel
    {
        public DateTime DateArrival { get; set; }
        public DateTime DateDeparture { get; set; }
        public bool IsWaitlist { get; set; }
    }
}
