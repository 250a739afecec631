namespace Infrastructure.Common.Enums
{
    /// <summary>
    /// Payment types (SdTransactions.PaymentTypeID) with a fixed meaning: 31 the deposit account
    /// (SdlPastelSageExport's DepositAccountPaymentTypeID), also paid out as petty cash.
    /// </summary>
    public enum PaymentsEnum
    {
        Deposit = 31,
        PettyCash = 31
    }
}
