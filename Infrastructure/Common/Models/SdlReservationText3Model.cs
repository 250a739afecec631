namespace Infrastructure.Common.Models
{
    /// <summary>
    /// A value of the venue's ReservationText3 list.
    /// </summary>
    public class SdlReservationText3Model
    {
        public int ReservationText3ID { get; set; }
        public string Name { get; set; }
    }
}
