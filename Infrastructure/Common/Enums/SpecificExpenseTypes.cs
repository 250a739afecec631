namespace Infrastructure.Common.Enums
{
    /// <summary>
    /// Expense types with a fixed meaning, as stored in SdTransactions.ExpenseTypeID (see
    /// ExpenseType).
    /// </summary>
    public enum SpecificExpenseTypes
    {
        Commission = 2
    }
}
