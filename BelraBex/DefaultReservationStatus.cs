namespace BelraBex
{
    /// <summary>
    /// Reservation statuses as stored in SdReservations.ReservationStatusID: a room out of service
    /// is booked with the blocked status 5, which the income comparison reports count as "Out of
    /// Service Rooms" (ReservationStatuses.Block).
    /// </summary>
    public enum DefaultReservationStatus
    {
        OutOfService = 5
    }
}
