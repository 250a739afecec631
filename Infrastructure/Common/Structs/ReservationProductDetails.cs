/*
 * A mutable struct of auto-properties holding one pending charge line, which is copied whenever it
 * is assigned or passed.
 */
using System;

namespace Infrastructure.Common.Structs
{
    /// <summary>
    /// One product charged to a reservation and not yet processed.
    /// </summary>
    public struct ReservationProductDetails
    {
        public int TransactionID { get; set; }
        public DateTime EffectiveDate { get; set; }
        public int ProductID { get; set; }
        public string ProductName { get; set; }
        public string ProductTypeName { get; set; }
        public int Quantity { get; set; }
        public decimal UnitPrice { get; set; }
        /// <summary>
        /// TotalPrice is stored on its own: nothing here computes it from Quantity and UnitPrice.
        /// For example, Quantity 3 at UnitPrice 100 is not forced to a TotalPrice of 300.
        /// </summary>
        public decimal TotalPrice { get; set; }
        public int ReservationID { get; set; }
        public string RoomName { get; set; }
        public int AccountID { get; set; }
        public int ContactID { get; set; }
    }
}
