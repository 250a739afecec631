namespace Infrastructure.Common.Enums
{
    /// <summary>
    /// Payment types of the venue, by PaymentTypeID: 20 is the payment type that payments made
    /// and discrepancies are booked under (PosPaymentType.COM).
    /// </summary>
    public enum Venue_Payment_Types
    {
        Discrepancys = 20
    }
}
