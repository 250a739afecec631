using System.Collections.Generic;

namespace Infrastructure.Common.Structs
{
    /// <summary>
    /// One guest or account of a ledger, with its balance and transactions.
    /// </summary>
    public struct AccountingDebtorStruct
    {
        public int ReservationID;
        public int ContactID;
        public int AccountID;
        public string Debtor;
        public decimal Balance;
        public List<AccountingTransStruct> Transactions;
    }
}
