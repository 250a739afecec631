namespace Infrastructure.Common.Structs
{
    /// <summary>
    /// The heading figures of the deposit ledger report.
    /// </summary>
    public class DepositLedgerLabel
    {
        public string Date { get; set; }
        public string DpLabel { get; set; }
    }
}
