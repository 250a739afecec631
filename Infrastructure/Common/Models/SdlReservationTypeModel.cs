namespace Infrastructure.Common.Models
{
    /// <summary>
    /// A reservation type.
    /// </summary>
    public class SdlReservationTypeModel
    {
        public int ReservationTypeID { get; set; }
        public string Code { get; set; }
    }
}
