namespace Infrastructure.Common.Enums
{
    /// <summary>
    /// Reservation statuses, as stored in SdReservations.ReservationStatusID (see ResStatus): 2
    /// is checked in.
    /// </summary>
    public enum ReservationStatusTypes
    {
        CheckedIn = 2
    }
}
