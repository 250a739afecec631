namespace Infrastructure.Common.Enums
{
    /// <summary>
    /// The sources of expense transactions.
    /// </summary>
    public enum EnumExpenseTypes
    {
        ExpenseManualPOSPayment = 1,
        ExpensePayment = 2,
        ExpenseSalonStore = 3,
        ExpenseStore = 4,
        ExpenseWebPayments = 5
    }
}
