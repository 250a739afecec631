namespace Infrastructure.Common.Enums
{
    /// <summary>
    /// Expense types, as stored in SdTransactions.ExpenseTypeID: 24 is the refund (the deposit
    /// reports compare the same number written out).
    /// </summary>
    public enum Expenses
    {
        Refund = 24
    }
}
