namespace Infrastructure.Common.Structs
{
    /// <summary>
    /// The debtors ledger of a day end, as it is printed.
    /// </summary>
    public class DebtorLedgerPrintingData
    {
        public DebtorLedgerModel itemData { get; set; }
    }
}
