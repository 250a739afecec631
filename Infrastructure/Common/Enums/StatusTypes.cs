namespace Infrastructure.Common.Enums
{
    /// <summary>
    /// Reservation statuses as stored in SdReservations.ReservationStatusID (see ResStatus).
    /// </summary>
    public enum StatusTypes
    {
        provisional = 0,
        confirmed = 1,
        open = 2,
        closed = 3
    }
}
