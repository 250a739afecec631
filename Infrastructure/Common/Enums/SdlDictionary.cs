namespace Infrastructure.Common.Enums
{
    /// <summary>
    /// Lookup values of the program.
    /// </summary>
    public static class SdlDictionary
    {
        /// <summary>
        /// Reservation statuses as stored in SdReservations.ReservationStatusID (see ResStatus),
        /// and EXCLNoShow, a filter value that selects the no-shows (-2, as the other debtor
        /// statement writes it).
        /// </summary>
        public enum eReservationStatus
        {
            Cancelled = 5,
            EXCLNoShow = -2
        }
    }
}
