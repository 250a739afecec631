namespace Infrastructure.Common.Enums
{
    /// <summary>
    /// Lookup values of the program.
    /// </summary>
    public static class SdlDictionary
    {
        /// <summary>
        /// Reservation statuses as stored in SdReservations.ReservationStatusID (see ResStatus),
        /// and EXCLNoShow, a filter value that selects the no-shows.
        /// </summary>
        public enum eReservationStatus
        {
            Cancelled = 5,
            EXCLNoShow
        }
    }
}
