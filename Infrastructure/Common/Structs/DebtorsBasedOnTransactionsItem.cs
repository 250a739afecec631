using System;
using System.Collections.Generic;

namespace Infrastructure.Common.Structs
{
    public struct DebtorsBasedOnTransactionsItem
    {
        public int AccountID { get; set; }
        public decimal Charges { get; set; }
        public int ContactID { get; set; }
        public decimal Expenses { get; set; }
        public string Name { get; set; }
        public decimal Payments { get; set; }
        public decimal Refunds { get; set; }
        public int ReservationID { get; set; }
    }
}
