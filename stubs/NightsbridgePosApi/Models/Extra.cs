// Stand-in for the NightsBridge POS API client (not served by any registry): only what BelraBex calls.
using System;

namespace NightsbridgePosApi.Models
{
    /// <summary>
    /// A charge posted to a room's account.
    /// </summary>
    public class Extra
    {
        public int AccountID { get; set; }
        public int RoomID { get; set; }
        public DateTime TranDate { get; set; }
        public string Reference { get; set; }
        public string StockCode { get; set; }
        public decimal Quantity { get; set; }
        public decimal Price { get; set; }
        public string CurrencyCode { get; set; }

        /// <summary>
        /// The service's answer to a posted charge.
        /// </summary>
        public class Response
        {
            public int AccountID { get; set; }
            public int ExtraID { get; set; }
        }
    }
}
