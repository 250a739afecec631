namespace Infrastructure.Common.Structs
{
    /// <summary>
    /// The deposit ledger of a day end, as it is printed.
    /// </summary>
    public class DepositLedgerPrintingData
    {
        public DepositLedgerModel itemData { get; set; }
    }
}
