namespace Infrastructure.Common.Enums
{
    /// <summary>
    /// The changes of a reservation that are reported to Booking.com.
    /// </summary>
    public enum BookingComReportType
    {
        Modified,
    }
}
