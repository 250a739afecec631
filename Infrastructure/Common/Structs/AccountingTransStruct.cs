using System;
using System.Collections.Generic;

namespace Infrastructure.Common.Structs
{
    public struct AccountingTransStruct
    {
        public int AccountID { get; set; }
        public decimal Amount { get; set; }
        public int ContactID { get; set; }
        public int ReservationID { get; set; }
    }
}
