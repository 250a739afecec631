namespace Infrastructure.Common.Enums
{
    /// <summary>
    /// The kind of a transaction.
    /// </summary>
    public enum TransactionTypes
    {
        Sales,
        Receipt,
        CASH,
        DayEnd,
        EXPENSE,
        OpeningBalance,
        PettyCashTrans,
        Product
    }
}
