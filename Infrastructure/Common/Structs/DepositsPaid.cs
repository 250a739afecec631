/*
 * Holds the DespositPaid and Sales amounts of one reservation, with its guest and company names
 * and arrival and departure dates.
 */
using System;

namespace Infrastructure.Common.Structs
{
    /// <summary>
    /// A deposit paid on a reservation.
    /// </summary>
    public struct DepositsPaid
    {
        public DateTime ArrivalDate { get; set; }
        public string CompanyName { get; set; }
        public DateTime DepartureDate { get; set; }
        public decimal DespositPaid { get; set; }
        /// <summary>
        /// Folio is an int here, while the ledger rows keep Folio as a string.
        /// </summary>
        public int Folio { get; set; }
        public string GuestName { get; set; }
        public decimal Sales { get; set; }
    }
}
