namespace Infrastructure.Common
{
    /// <summary>
    /// Payment types with a fixed meaning, as stored in SdTransactions.PaymentTypeID.
    /// </summary>
    public enum PaymentTypes
    {
        BPayRefund,
        InvoiceIncome
    }
}
