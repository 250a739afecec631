namespace Infrastructure.Common
{
    /// <summary>
    /// Payment types with a fixed meaning, as stored in SdTransactions.PaymentTypeID: the refunds
    /// are 25, 29, 27 and 28 (the product type report writes them out in the same query).
    /// </summary>
    public enum PaymentTypes
    {
        BPayRefund,
        InvoiceIncome,
        REFUND = 25,
        REFUND_CC = 27,
        REFUND_EFT = 28,
        REFUND_CASH = 29
    }
}
