namespace BelraBex
{
    /// <summary>
    /// What a debtor statement shows: every transaction, or the account summary only.
    /// </summary>
    public enum StatementType
    {
        transactions,
        AccountSummaryOnly
    }
}
