namespace BelraBex
{
    /// <summary>
    /// Reservation enumerations.
    /// </summary>
    public static class ReservationEnums
    {
        /// <summary>
        /// Reservation statuses as stored in SdReservations.ReservationStatusID (see ResStatus);
        /// 5 is cancelled.
        /// </summary>
        public enum ReservationStatusEnum
        {
            CheckedOut = 3,
            Cancelled = 5
        }
    }
}
