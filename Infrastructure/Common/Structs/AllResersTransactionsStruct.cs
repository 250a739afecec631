using System;
using System.Collections.Generic;

namespace Infrastructure.Common.Structs
{
    public struct AllResersTransactionsStruct
    {
        public decimal AmountDuo { get; set; }
        public int ReservationStatusID { get; set; }
        public string ReservationStatusName { get; set; }
        public int ReservationsCount { get; set; }
    }
}
