using System;
using System.Collections.Generic;

namespace Infrastructure.Common.Structs
{
    public struct DepositsPaid
    {
        public DateTime ArrivalDate { get; set; }
        public string CompanyName { get; set; }
        public DateTime DepartureDate { get; set; }
        public decimal DespositPaid { get; set; }
        public int Folio { get; set; }
        public string GuestName { get; set; }
        public decimal Sales { get; set; }
    }
}
