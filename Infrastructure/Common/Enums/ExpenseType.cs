namespace Infrastructure.Common.Enums
{
    /// <summary>
    /// Expense types with a fixed meaning, as stored in SdTransactions.ExpenseTypeID: 2 is the
    /// commission.
    /// </summary>
    public enum ExpenseType
    {
        Commission = 2,
        Paid_Comm,
        Agent_Comm,
        Loan,
        CashFloat,
        Deposit,
        Tax_Rem
    }
}
