namespace Infrastructure.Common.Enums
{
    /// <summary>
    /// Expense types of the commission and deposit reports, as stored in
    /// SdTransactions.ExpenseTypeID (see ExpenseType): 2 is the commission, 24 the expense that
    /// deposit ratios count beside refunds. No SQL of the code fixes the numbers of the written
    /// off and paid commission.
    /// </summary>
    public enum eExpenseType
    {
        Comm = 2,
        Writeoff = 8,
        Pay = 9,
        ApplyDeposit = 24
    }
}
