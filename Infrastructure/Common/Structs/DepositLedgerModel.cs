using System.Collections.Generic;

namespace Infrastructure.Common.Structs
{
    /// <summary>
    /// The deposit ledger report: its heading figures and rows.
    /// </summary>
    public class DepositLedgerModel
    {
        public DepositLedgerLabel Labels { get; set; }
        public List<DepositLedgerRow> Rows { get; set; }
        public string ErrorMessage { get; set; }
    }
}
