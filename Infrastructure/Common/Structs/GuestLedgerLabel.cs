namespace Infrastructure.Common.Structs
{
    /// <summary>
    /// The heading figures of the guest ledger report.
    /// </summary>
    public class GuestLedgerLabel
    {
        public string Date { get; set; }
        public string GuestLabel { get; set; }
    }
}
