namespace Infrastructure.Common.Models
{
    /// <summary>
    /// A reservation type of the venue (SdlReservationTypes).
    /// </summary>
    public class SdlReservationTypeModel
    {
        public int ReservationTypeID { get; set; }
        public string Code { get; set; }
        public string Name { get; set; }
        public string Description { get; set; }
        public bool IsComplimentary { get; set; }
        public bool IsActive { get; set; }
    }
}
