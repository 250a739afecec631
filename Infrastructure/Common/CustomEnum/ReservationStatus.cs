namespace Infrastructure.Common.CustomEnum
{
    /// <summary>
    /// Reservation statuses as stored in SdReservations.ReservationStatusID: the pax lists leave
    /// out status 5 (blocked rooms, see ReservationStatuses), as the other room lists do.
    /// </summary>
    public enum ReservationStatus
    {
        SApSend = 5
    }
}
