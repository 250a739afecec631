using Infrastructure.Common.Models;

namespace Infrastructure.Common.Structs
{
    /// <summary>
    /// The reservation after a status change, whether the change was made and why not.
    /// </summary>
    public struct ChangeResStatusResponse
    {
        public SdhReservationModel Reservation;
        public bool Result;
        public string ErrMessage;
    }
}
