namespace Infrastructure.Common.Enums
{
    /// <summary>
    /// Payment types (SdTransactions.PaymentTypeID) with a fixed meaning: 20 is a payment of an
    /// invoice (an account payment).
    /// </summary>
    public enum PaymentCodes
    {
        Balance_Adjust = 1,
        INV_Payment = 20
    }
}
