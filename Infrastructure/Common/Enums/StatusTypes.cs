namespace Infrastructure.Common.Enums
{
    /// <summary>
    /// Reservation statuses as stored in SdReservations.ReservationStatusID (see ResStatus):
    /// closed is the departed reservation still active, the "active out" of the debtor summaries.
    /// </summary>
    public enum StatusTypes
    {
        provisional = 0,
        confirmed = 1,
        open = 2,
        closed = 4
    }
}
