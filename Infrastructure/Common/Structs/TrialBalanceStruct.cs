using System.Collections.Generic;

namespace Infrastructure.Common.Structs
{
    /// <summary>
    /// The trial balance of a day or month end: its transactions and ledger balances.
    /// </summary>
    public struct TrialBalanceStruct
    {
        public List<AccountingTransStruct> Transactions;
        public TBLedgerBalances LedgerBalances;
    }
}
