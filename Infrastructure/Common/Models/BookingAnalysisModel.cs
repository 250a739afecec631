namespace Infrastructure.Common.Models
{
    /// <summary>
    /// The reservations arriving in a date range of one reservation type, market category, referral or agent: how many, their room nights and their rate total.
    /// </summary>
    public class BookingAnalysisModel
    {
        public int ID { get; set; }
        public string Name { get; set; }
        public int Bookings { get; set; }
        public int RoomNights { get; set; }
        public decimal Amount { get; set; }
    }
}
