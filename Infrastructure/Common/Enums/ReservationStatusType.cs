using System;

namespace Infrastructure.Common.Enums
{
    /// <summary>
    /// Reservation statuses as stored in SdReservations.ReservationStatusID.
    /// </summary>
    public enum ReservationStatusType
    {
        CheckedIn = 2
    }
}
