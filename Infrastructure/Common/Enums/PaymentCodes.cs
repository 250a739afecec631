namespace Infrastructure.Common.Enums
{
    /// <summary>
    /// Payment types (SdTransactions.PaymentTypeID) with a fixed meaning: 20 is a payment of an
    /// invoice (an account payment), 31 the balance (deposit account) adjustment that the accounting
    /// exports post with the refunds, not as a payment.
    /// </summary>
    public enum PaymentCodes
    {
        Balance_Adjust = 31,
        INV_Payment = 20
    }
}
