namespace Infrastructure.Common.Enums
{
    /// <summary>
    /// Which ID of a transaction is changed.
    /// </summary>
    public enum UpdateType
    {
        Folio,
        PaymentType,
        Product,
    }
}
