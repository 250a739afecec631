/*
 * Carries one invoice of a debtor statement: its dates, amounts, guest and reservation links,
 * voucher, and ESD print flags. Because it is a struct with properties, it is copied on
 * assignment, and a property of an element read from a List cannot be set in place.
 */
using System;

namespace Infrastructure.Common.Structs
{
    /// <summary>
    /// An invoice of a debtor's statement.
    /// </summary>
    public struct DebtorInvoice
    {
        public DateTime mArrivalDate { get; set; }
        /// <summary>
        /// mBalance, mCharges, mPayments, mExpenses and mTotal are set independently; no member
        /// here derives one from the others.
        /// </summary>
        public decimal mBalance { get; set; }
        public decimal mCharges { get; set; }
        public int mCreditNoteTransID { get; set; }
        public DateTime mDate { get; set; }
        public DateTime mDateCreated { get; set; }
        public DateTime mDateDeparture { get; set; }
        public string mDescription { get; set; }
        /// <summary>
        /// The three mESD flags read false in a default struct.
        /// </summary>
        public bool mESDHasNoLineItems { get; set; }
        public bool mESDPrinted { get; set; }
        public bool mESDRequireAuthenticationCode { get; set; }
        public decimal mExpenses { get; set; }
        public string mGuestName { get; set; }
        public int mInvoiceID { get; set; }
        public string mPayResp { get; set; }
        public decimal mPayments { get; set; }
        public int mReservationID { get; set; }
        public decimal mTotal { get; set; }
        public string mVoucher { get; set; }
    }
}
