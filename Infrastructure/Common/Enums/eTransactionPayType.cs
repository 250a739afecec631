namespace Infrastructure.Common.Enums
{
    /// <summary>
    /// Fixed payment types, by the PaymentTypeID that SdTransactions stores: 3 is a refund.
    /// </summary>
    public enum eTransactionPayType
    {
        Refund = 3
    }
}
