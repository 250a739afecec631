namespace Infrastructure.Common.Enums
{
    /// <summary>
    /// Reservation statuses as stored in SdReservations.ReservationStatusID (0 provisional, which
    /// auto-cancel applies to; 2 in house; 3 checked out; 5 cancelled).
    /// </summary>
    public enum ReservationStatus
    {
        reserved = 0,
        Confirmed = 1,
        inhouse = 2,
        CheckedOut = 3,
        Cancelled = 5,
        CANCELLED = 5,
        NoShow
    }
}
