using System;

namespace Infrastructure.Common.Structs
{
    /// <summary>
    /// A reservation of a debtor in a given status.
    /// </summary>
    public struct DebtorReservationsByStatus
    {
        public decimal Amount { get; set; }
        public DateTime DateArrival { get; set; }
        public DateTime DateDepart { get; set; }
        public string GuestName { get; set; }
        public string ProductName { get; set; }
        public int ReservationID { get; set; }
        public int ReservationStatusID { get; set; }
    }
}
