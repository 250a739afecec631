namespace Infrastructure.Common.Enums
{
    /// <summary>
    /// Expense types with a fixed ID (SdTransactions.ExpenseTypeID): 24 is the credit note (see
    /// ExpenseType).
    /// </summary>
    public enum SpecSdlTransactionExpenseTypes
    {
        Credit08 = 24,
        TipPaidTo = 1,
    }
}
