using System;
using System.Collections.Generic;

namespace Infrastructure.Common.Structs
{
    public struct DebtorUninvoicedReservationsStruct
    {
        public List<DebtorUninvoicedReservations> DebtorReservations { get; set; }
        public decimal RunningTotal { get; set; }
    }
}
