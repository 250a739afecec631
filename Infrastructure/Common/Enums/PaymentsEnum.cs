namespace Infrastructure.Common.Enums
{
    /// <summary>
    /// Payment types (SdTransactions.PaymentTypeID) with a fixed meaning: 31 petty cash.
    /// </summary>
    public enum PaymentsEnum
    {
        Deposit = 30,
        PettyCash = 31
    }
}
