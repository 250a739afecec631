namespace Infrastructure.Common.Structs
{
    /// <summary>
    /// The guest ledger of a day end, as it is printed.
    /// </summary>
    public class GuestLedgerPrintingData
    {
        public GuestLedgerModel itemData { get; set; }
    }
}
