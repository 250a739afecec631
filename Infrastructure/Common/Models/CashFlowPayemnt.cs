using System;

namespace Infrastructure.Common.Models
{
    /// <summary>
    /// A payment of the cash flow.
    /// </summary>
    public class CashFlowPayemnt
    {
        public int TransactionID { get; set; }
        public DateTime DateEffective { get; set; }
        public int ReservationID { get; set; }
        public string Comments { get; set; }
        public decimal Amount { get; set; }
    }
}
