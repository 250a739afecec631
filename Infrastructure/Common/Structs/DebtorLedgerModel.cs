using System.Collections.Generic;

namespace Infrastructure.Common.Structs
{
    /// <summary>
    /// The debtor ledger report: its heading figures and rows.
    /// </summary>
    public class DebtorLedgerModel
    {
        public DebtorLedgerLabel Labels { get; set; }
        public List<DebtorLedgerRow> Rows { get; set; }
        public string ErrorMessage { get; set; }
    }
}
