namespace Infrastructure.Common.Enums
{
    /// <summary>
    /// Payment types with a fixed meaning, as stored in SdTransactions.PaymentTypeID: the refund
    /// and cash correction types that the income reports count as refunds (25, 29, 27 and 28, as
    /// the product type report writes them out); 27 is the cash refund of the cash-up.
    /// </summary>
    public enum FixPaymentType
    {
        Refund = 25,
        CashRefund = 27,
        CashShort = 28,
        CashOver = 29
    }
}
