using System;
using System.Collections.Generic;

namespace Infrastructure.Common.Structs
{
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
