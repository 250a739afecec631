namespace Infrastructure.Common.Enums
{
    /// <summary>
    /// Reservation statuses, as SdReservations.ReservationStatusID stores them (the numbers of
    /// ReservationStatus).
    /// </summary>
    public enum ReservationStatusType
    {
        Cancelled = 5,
        CheckedIn = 2
    }
}
