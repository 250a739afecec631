namespace Infrastructure.Common.Enums
{
    /// <summary>
    /// Point-of-sale payment types, by PaymentTypeID: 20 is COM (Venue_Payment_Types.Discrepancys).
    /// </summary>
    public enum PosPaymentType
    {
        COM = 20
    }
}
