using System;

namespace Infrastructure.Common.Models
{
    /// <summary>
    /// A reservation with an outstanding guest or company balance.
    /// </summary>
    public class OutstandingBalanceReportData
    {
        public int ReservationID { get; set; }
        public string GuestName { get; set; }
        public string Company { get; set; }
        public string ProductName { get; set; }
        public DateTime DateArrival { get; set; }
        public DateTime DateDepart { get; set; }
        public decimal BalanceGuest { get; set; }
        public decimal BalanceCompany { get; set; }
    }
}
