namespace Infrastructure.Common.Enums
{
    /// <summary>
    /// Payment types with a fixed meaning, as stored in SdTransactions.PaymentTypeID.
    /// </summary>
    public enum SpecialPaymentTypeIDs
    {
        NegativePayment_OnlyInternally,
        RetainedCredit,
        RoomingList,
    }
}
