namespace Infrastructure.Common.Enums
{
    /// <summary>
    /// Payment types (SdTransactions.PaymentTypeID) with a fixed meaning: 31 the deposit
    /// account, 4 journal (see PaymentTypes).
    /// </summary>
    public enum PaymentType
    {
        Deposit = 31,
        Journal = 4
    }
}
