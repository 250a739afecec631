namespace Infrastructure.Common.Enums
{
    /// <summary>
    /// Products that the program itself charges, by their SdlProducts.ProductID.
    /// </summary>
    public enum Products
    {
        Levy = 1,
        Cancellation,
        CancellationFee,
        ChargeCancellationFee = CancellationFee
    }
}
