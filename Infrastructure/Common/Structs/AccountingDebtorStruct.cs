using System;
using System.Collections.Generic;

namespace Infrastructure.Common.Structs
{
    public struct AccountingDebtorStruct
    {
        public int AccountID { get; set; }
        public decimal Balance { get; set; }
        public int ContactID { get; set; }
        public string Debtor { get; set; }
        public int ReservationID { get; set; }
        public List<AccountingTransStruct> Transactions { get; set; }
    }
}
