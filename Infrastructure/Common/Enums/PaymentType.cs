namespace Infrastructure.Common.Enums
{
    /// <summary>
    /// Payment types (SdTransactions.PaymentTypeID) with a fixed meaning.
    /// </summary>
    public enum PaymentType
    {
        Deposit = 1,
        Journal
    }
}
