using System;
using System.Collections.Generic;

namespace Infrastructure.Common.Structs
{
    public class CheckedOutPastReservationsModel
    {
        public int ActiveOut { get; set; }
        public int CheckedOut { get; set; }
        public bool Saved { get; set; }
    }
}
