namespace Infrastructure.Common
{
    /// <summary>
    /// Payment types (SdTransactions.PaymentTypeID) with a fixed meaning: 1 cash, 20 a payment of
    /// an invoice, 31 petty cash (cash paid out for an expense).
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
        REFUND,
        REFUND_CASH,
        REFUND_CC,
        REFUND_EFT
    }
}
