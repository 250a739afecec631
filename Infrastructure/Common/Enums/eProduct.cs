namespace Infrastructure.Common.Enums
{
    /// <summary>
    /// Fixed products, by the ProductID that SdTransactions stores: 3 is the cancellation fee.
    /// </summary>
    public enum eProduct
    {
        Fees = 3
    }
}
