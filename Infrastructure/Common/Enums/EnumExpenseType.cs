namespace Infrastructure.Common.Enums
{
    /// <summary>
    /// Expense types of stock and credit notes (SdTransactions.ExpenseTypeID): 24 is the credit
    /// note (see ExpenseType).
    /// </summary>
    public enum EnumExpenseType
    {
        IncomeCreditNote = 24,
        StockOnHand = 2,
        StockPurchases = 3,
        StockPurchasesOther = 4,
        StockWastage = 5
    }
}
