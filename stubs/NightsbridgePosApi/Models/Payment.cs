// Stand-in for the NightsBridge POS API client (not served by any registry): only what BelraBex calls.
using System;

namespace NightsbridgePosApi.Models
{
    /// <summary>
    /// A payment posted to a room's account.
    /// </summary>
    public class Payment
    {
        public int AccountID { get; set; }
        public DateTime TranDate { get; set; }
        public string Reference { get; set; }
        public decimal Amount { get; set; }
        public PaymentTypes TranType { get; set; }

        /// <summary>
        /// How a payment was made.
        /// </summary>
        public enum PaymentTypes
        {
            Unknown,
            Cash,
            CreditCard,
            Journal
        }

        /// <summary>
        /// The service's answer to a posted payment.
        /// </summary>
        public class Response
        {
            public int AccountID { get; set; }
            public int ExtraID { get; set; }
        }
    }
}
