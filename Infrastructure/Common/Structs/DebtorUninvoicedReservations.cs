using System;

namespace Infrastructure.Common.Structs
{
    /// <summary>
    /// A reservation of a debtor that is not invoiced.
    /// </summary>
    public struct DebtorUninvoicedReservations
    {
        public DateTime Arrival { get; set; }
        public decimal Balance { get; set; }
        public string DebtorName { get; set; }
        public int ResID { get; set; }
    }
}
