namespace Infrastructure.Common
{
    /// <summary>
    /// Payment types (SdTransactions.PaymentTypeID) with a fixed meaning: 2 credit card, 4 journal
    /// (the POS posting maps these with 1), 20 a payment of an invoice, 31 the deposit account,
    /// paid in and out as cash (the month-end balances test Cash where the same SQL elsewhere
    /// writes 31) and as petty cash; the refunds are 25, 27 cash (the cash-up), 28 credit card and
    /// 29 EFT (the accounting exports pay them from those banks).
    /// </summary>
    public enum PaymentTypes
    {
        Unknown = 0,
        Cash = 31,
        InvoiceIncome = 20,
        PettyCash = 31,
        CreditCard = 2,
        Journal = 4,
        GiftVoucherGenerated = 34,
        BPayRefund = 35,
        REFUND = 25,
        REFUND_CASH = 27,
        REFUND_CC = 28,
        REFUND_EFT = 29
    }
}
