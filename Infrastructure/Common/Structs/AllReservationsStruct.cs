namespace Infrastructure.Common.Structs
{
    /// <summary>
    /// The number of reservations of one status in a date range.
    /// </summary>
    public class AllReservationsStruct
    {
        public int ReservationStatusID { get; set; }
        public string ReservationStatus { get; set; }
        public int Count { get; set; }
    }
}
