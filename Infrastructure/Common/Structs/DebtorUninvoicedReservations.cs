using System;
using System.Collections.Generic;

namespace Infrastructure.Common.Structs
{
    public struct DebtorUninvoicedReservations
    {
        public DateTime Arrival { get; set; }
        public decimal Balance { get; set; }
        public string DebtorName { get; set; }
        public int ResID { get; set; }
    }
}
