using System;
using System.Collections.Generic;

namespace Infrastructure.Common.Structs
{
    /// <summary>
    /// A ledger (deposit, guest or debtor) for one reconciliation, with its transactions and the guests and accounts that owe.
    /// </summary>
    public struct AccountingReconStruct
    {
        public int ReconID;
        public int MinReconID;
        public DateTime ReconDate;
        public DateTime PrevReconDate;
        public decimal OpeningBalance;
        public decimal ClosingBalance;
        public decimal DepositLedgerOpening;
        public decimal InHouseLedgerOpening;
        public decimal DebtorLedgerOpening;
        public decimal DebtorLedgerClosing;
        public List<AccountingTransStruct> Transactions;
        public List<AccountingDebtorStruct> Guests;
        public List<AccountingDebtorStruct> Accounts;
    }
}
