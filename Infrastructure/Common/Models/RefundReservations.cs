namespace Infrastructure.Common.Models
{
    /// <summary>
    /// A reservation or conference whose refund is due, with who pays it.
    /// </summary>
    public class RefundReservations
    {
        public int ReservationID { get; set; }
        public int ConferenceID { get; set; }
        public int AccountID { get; set; }
        public int ContactID { get; set; }
        public string PaymentBy { get; set; }
        public int AccountTypeID { get; set; }
        public decimal Balance { get; set; }
    }
}
