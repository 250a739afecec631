namespace Infrastructure.Common.Enums
{
    /// <summary>
    /// Products with a fixed meaning, as stored in SdTransactions.ProductID: 3 is the cancellation
    /// fee (the month end counts product 3 as cancellations).
    /// </summary>
    public enum Products
    {
        CancellationFee = 3
    }
}
