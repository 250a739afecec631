namespace Infrastructure.Common.Enums
{
    /// <summary>
    /// Expense types with a fixed ID.
    /// </summary>
    public enum SpecSdlTransactionExpenseTypes
    {
        Credit08,
        TipPaidTo,
    }
}
