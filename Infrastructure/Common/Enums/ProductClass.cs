namespace Infrastructure.Common.Enums
{
    /// <summary>
    /// Products that the program itself books, by ProductID: 3 is the cancellation and refund fee.
    /// </summary>
    public enum ProductClass
    {
        PaymentProtection = 3
    }
}
