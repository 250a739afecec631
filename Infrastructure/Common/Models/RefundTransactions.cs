using System;

namespace Infrastructure.Common.Models
{
    /// <summary>
    /// A payment that can be, or was, refunded.
    /// </summary>
    public class RefundTransactions
    {
        public int TransactionID { get; set; }
        public int ReservationID { get; set; }
        public int AccountID { get; set; }
        public int ContactID { get; set; }
        public int PaymentTypeID { get; set; }
        public DateTime BankDate { get; set; }
        public string Comments { get; set; }
        /// <summary>What was paid (positive), or the amount of a refund line.</summary>
        public decimal Amount { get; set; }
        /// <summary>What was refunded or kept as a cancellation fee against the payment.</summary>
        public decimal RefundedAmount { get; set; }
        /// <summary>What is left to refund.</summary>
        public decimal Balance { get; set; }
    }
}
