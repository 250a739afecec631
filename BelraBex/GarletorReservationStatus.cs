using Infrastructure.Common.Enums;

namespace BelraBex
{
    /// <summary>
    /// The reservation statuses under their older name: every member is SdlReservationStatus's.
    /// </summary>
    public class GarletorReservationStatus : SdlReservationStatus
    {
        /// <summary>
        /// The status of a cancelled reservation, as SdReservations.ReservationStatusID stores it.
        /// </summary>
        public const int Cancelled = (int)ReservationStatus.Cancelled;
    }
}
