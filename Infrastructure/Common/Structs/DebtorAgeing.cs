/*
 * Holds one debtor's balance, split into Current, Days7, Days30, Days60, Days90 and Days120
 * amounts, with account, contact, reservation and group links. Nothing here checks that the
 * buckets add up to Balance.
 */
using System;

namespace Infrastructure.Common.Structs
{
    /// <summary>
    /// A debtor's balance by ageing bucket.
    /// </summary>
    public class DebtorAgeing
    {
        public int AccountID { get; set; }
        public int AccountTypeID { get; set; }
        public DateTime Arrival { get; set; }
        public decimal Balance { get; set; }
        public string Comments { get; set; }
        public string ContactDisplayText { get; set; }
        public int ContactID { get; set; }
        public decimal Current { get; set; }
        public decimal Days120 { get; set; }
        public decimal Days30 { get; set; }
        public decimal Days60 { get; set; }
        public decimal Days7 { get; set; }
        public decimal Days90 { get; set; }
        public string DebtorName { get; set; }
        public string GroupName { get; set; }
        /// <summary>
        /// InvoiceIDs and ReservationIDs are string arrays and stay null until set, while
        /// ReservationID holds a single int.
        /// </summary>
        public string[] InvoiceIDs { get; set; }
        public int ReservationID { get; set; }
        public string[] ReservationIDs { get; set; }
    }
}
