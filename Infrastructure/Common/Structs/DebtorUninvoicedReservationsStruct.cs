using System.Collections.Generic;

namespace Infrastructure.Common.Structs
{
    /// <summary>
    /// The uninvoiced reservations of a debtor with their running total.
    /// </summary>
    public struct DebtorUninvoicedReservationsStruct
    {
        public List<DebtorUninvoicedReservations> DebtorReservations { get; set; }
        public decimal RunningTotal { get; set; }
    }
}
