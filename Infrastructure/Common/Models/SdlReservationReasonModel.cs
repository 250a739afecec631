namespace Infrastructure.Common.Models
{
    /// <summary>
    /// A reservation reason of the venue (GarletorReservationReasons).
    /// </summary>
    public class SdlReservationReasonModel
    {
        public int ReservationReasonID { get; set; }
        public string Description { get; set; }
    }
}
