using System;
using System.Collections.Generic;

namespace Infrastructure.Common.Structs
{
    public struct AccountingReconStruct
    {
        public List<AccountingDebtorStruct> Accounts { get; set; }
        public decimal ClosingBalance { get; set; }
        public List<AccountingDebtorStruct> Guests { get; set; }
        public List<AccountingTransStruct> Transactions { get; set; }
    }
}
