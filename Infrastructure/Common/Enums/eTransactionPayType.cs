namespace Infrastructure.Common.Enums
{
    /// <summary>
    /// Fixed payment types, by the PaymentTypeID that SdTransactions stores: 31 is the
    /// refundable deposit account (the monthly analysis selects the same rows by 31 written out).
    /// </summary>
    public enum eTransactionPayType
    {
        Refund = 31
    }
}
