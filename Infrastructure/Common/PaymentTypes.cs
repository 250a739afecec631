namespace Infrastructure.Common
{
    /// <summary>
    /// Payment types (SdTransactions.PaymentTypeID) with a fixed meaning: 1 cash, 20 a payment of
    /// an invoice, 31 petty cash (cash paid out for an expense); the refunds are 25, 29, 27 and 28
    /// (the product type report writes them out in the same query).
    /// </summary>
    public enum PaymentTypes
    {
        Unknown = 0,
        Cash = 1,
        InvoiceIncome = 20,
        PettyCash = 31,
        CreditCard = 32,
        Journal,
        GiftVoucherGenerated,
        BPayRefund,
        REFUND = 25,
        REFUND_CC = 27,
        REFUND_EFT = 28,
        REFUND_CASH = 29
    }
}
