namespace Infrastructure.Common.Enums
{
    /// <summary>
    /// Payment types with a fixed meaning, as stored in SdTransactions.PaymentTypeID: 31
    /// the retained credit (the deposit account).
    /// </summary>
    public enum SpecialPaymentTypeIDs
    {
        NegativePayment_OnlyInternally = 0,
        RetainedCredit = 31,
        RoomingList = 36,
    }
}
