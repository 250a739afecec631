namespace BelraBex
{
    /// <summary>
    /// The ledger of a ledger row (LedgerTypeID), under the names that the day-end analysis uses:
    /// the numbers of LedgerType.
    /// </summary>
    public enum ledgerType
    {
        inhouse = 1,
        debtors = 2,
        deposits = 3
    }
}
