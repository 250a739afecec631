namespace Infrastructure.Common.Enums
{
    /// <summary>
    /// Expense types of the commission and deposit reports, as stored in
    /// SdTransactions.ExpenseTypeID (see ExpenseType): 2 is the commission, 24 the expense that
    /// deposit ratios count beside refunds, 14 the write-off (the exports flag expense type 14 as
    /// a write-off). No SQL of the code fixes the number of the paid commission.
    /// </summary>
    public enum eExpenseType
    {
        Comm = 2,
        Writeoff = 14,
        Pay = 9,
        ApplyDeposit = 24
    }
}
