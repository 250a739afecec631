/*
 * Holds one debtor statement line: its amount, date, description and TransType. It also holds IDs
 * linking it to an invoice, reservation, transaction, refund, cancellation, expense type, payment
 * type and POS tab.
 */
using Infrastructure.Common.Enums;
using System;
using System.Collections.Generic;

namespace Infrastructure.Common.Structs
{
    /// <summary>
    /// A line of a debtor's statement.
    /// </summary>
    public struct DebtorTrans
    {
        public decimal mAmount { get; set; }
        public int mCancellationID { get; set; }
        public bool mCreditNotePaid { get; set; }
        public DateTime mDate { get; set; }
        public string mDescription { get; set; }
        public int mExpenseTypeID { get; set; }
        public int mInvoiceID { get; set; }
        public int mPaymentTypeID { get; set; }
        public int mPosTabID { get; set; }
        public int mRefundID { get; set; }
        /// <summary>
        /// mRefundedAmount sits beside mAmount, and nothing here subtracts one from the other.
        /// </summary>
        public decimal mRefundedAmount { get; set; }
        public int mReservationID { get; set; }
        public int mTransactionID { get; set; }
        public TransType mType { get; set; }
    }
}
