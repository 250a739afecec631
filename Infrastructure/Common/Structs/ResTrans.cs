/*
 * Holds one deposit statement line: amount, refunded amount, date, description, reservation
 * details text, reservation status ID, reservation and transaction IDs, and its TransType.
 */
using Infrastructure.Common.Enums;
using System;
using System.Collections.Generic;

namespace Infrastructure.Common.Structs
{
    /// <summary>
    /// A deposit line of a debtor's statement.
    /// </summary>
    public struct ResTrans
    {
        public decimal mAmount { get; set; }
        public DateTime mDate { get; set; }
        public string mDescription { get; set; }
        /// <summary>
        /// mRefundedAmount is stored separately, and nothing here subtracts it from mAmount.
        /// </summary>
        public decimal mRefundedAmount { get; set; }
        public string mResDetails { get; set; }
        public int mResStatusID { get; set; }
        public int mReservationID { get; set; }
        public int mTransactionID { get; set; }
        public TransType mType { get; set; }
    }
}
