namespace Infrastructure.Common.Enums
{
    /// <summary>
    /// The tables that hold bookings.
    /// </summary>
    public enum SdBookingTables
    {
        Reservations
    }
}
