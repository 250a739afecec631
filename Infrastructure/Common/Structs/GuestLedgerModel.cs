using System.Collections.Generic;

namespace Infrastructure.Common.Structs
{
    /// <summary>
    /// The guest ledger report: its heading figures and rows.
    /// </summary>
    public class GuestLedgerModel
    {
        public GuestLedgerLabel Labels { get; set; }
        public List<GuestLedgerRow> Rows { get; set; }
        public string ErrorMessage { get; set; }
    }
}
