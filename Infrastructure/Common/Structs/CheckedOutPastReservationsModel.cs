using System;
using System.Collections.Generic;

namespace Infrastructure.Common.Structs
{
    public class CheckedOutPastReservationsModel
    {
        public object ActiveOut { get; set; }
        public object CheckedOut { get; set; }
        public bool Saved { get; set; }
    }
}
