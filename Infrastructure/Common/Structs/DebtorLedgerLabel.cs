namespace Infrastructure.Common.Structs
{
    /// <summary>
    /// The heading figures of the debtor ledger report.
    /// </summary>
    public class DebtorLedgerLabel
    {
        public string Date { get; set; }
        public string GuestLabel { get; set; }
    }
}
