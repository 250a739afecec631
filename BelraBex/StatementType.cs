namespace BelraBex
{
    /// <summary>
    /// What a statement shows: its transactions, or the account summary only.
    /// </summary>
    public enum StatementType
    {
        transactions,
        AccountSummaryOnly
    }
}
