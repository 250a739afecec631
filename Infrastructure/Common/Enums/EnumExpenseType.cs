namespace Infrastructure.Common.Enums
{
    /// <summary>
    /// Expense types of stock and credit notes.
    /// </summary>
    public enum EnumExpenseType
    {
        IncomeCreditNote = 1,
        StockOnHand = 2,
        StockPurchases = 3,
        StockPurchasesOther = 4,
        StockWastage = 5
    }
}
