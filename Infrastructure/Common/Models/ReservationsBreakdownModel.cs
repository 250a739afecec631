namespace Infrastructure.Common.Models
{
    /// <summary>
    /// The reservations of one status in a date range and what they are worth.
    /// </summary>
    public class ReservationsBreakdownModel
    {
        public int ReservationStatusID { get; set; }
        public string ReservationStatus { get; set; }
        public int Count { get; set; }
        public decimal Amount { get; set; }
    }
}
