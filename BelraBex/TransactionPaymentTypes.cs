namespace BelraBex
{
    /// <summary>
    /// Payment types with a fixed meaning, as stored in SdTransactions.PaymentTypeID: 31
    /// the account (retained) credit, which the debtor ageing takes apart when retained credit
    /// is asked for.
    /// </summary>
    public enum TransactionPaymentTypes
    {
        AccountCredit = 31
    }
}
