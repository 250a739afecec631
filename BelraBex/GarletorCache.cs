namespace BelraBex
{
    /// <summary>
    /// The cache under its older name: every member is SdlCache's, and the numbers of Enum.
    /// </summary>
    public class GarletorCache : SdlCache
    {
        /// <summary>
        /// The numbers that the venue's tables store.
        /// </summary>
        public static class Enum
        {
            /// <summary>
            /// Reservation statuses as stored in SdReservations.ReservationStatusID (the numbers of
            /// ResStatus and ReservationStatuses).
            /// </summary>
            public enum ResStatusID
            {
                Provisional = 0,
                Confirmed = 1,
                InHouse = 2,
                CheckedOut = 3,
                ActiveOut = 4,
                Blocked = 5
            }
        }
    }
}
