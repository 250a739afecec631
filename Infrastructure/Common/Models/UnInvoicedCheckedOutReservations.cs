/*
 * Holds one reservation row as plain auto-properties with no logic. The status is carried both as
 * ReservationStatusID and as ReservationStatus text, and nothing keeps the two in step.
 */
namespace Infrastructure.Common.Models
{
    /// <summary>
    /// A checked-out reservation that has no invoice yet.
    /// </summary>
    public class UnInvoicedCheckedOutReservations
    {
        public int Folio { get; set; }

        public string Room { get; set; }

        public string GuestName { get; set; }

        public string GroupName { get; set; }

        public System.DateTime ArrivalDate { get; set; }

        public System.DateTime DepartureDate { get; set; }

        public int ReservationStatusID { get; set; }

        public decimal Amount { get; set; }

        public int AgentAccountID { get; set; }

        public string ReservationStatus { get; set; }
    }
}
