/*
 * One list row held as auto-properties on a mutable struct. Each read from a collection yields a
 * copy, so setting a property on it leaves the stored row unchanged. Unset DateTime members read
 * as DateTime.MinValue, and unset strings are null.
 */
using System;

namespace Infrastructure.Common.Structs
{
    /// <summary>
    /// A line of the reservation management list.
    /// </summary>
    public struct ReservationManagementStruct
    {
        /// <summary>
        /// Adults and Children are short while Pax is int, and the struct does not check that Pax
        /// equals their sum.
        /// </summary>
        public short Adults { get; set; }
        public DateTime Arrive { get; set; }
        public DateTime AutoCancelDate { get; set; }
        /// <summary>
        /// This countdown is stored as given rather than computed from AutoCancelDate and the
        /// current date, so it reflects the moment it was filled.
        /// </summary>
        public int AutoCancelDaysRemaining { get; set; }
        public bool AutoCancelWarningSent { get; set; }
        public string BookedBy { get; set; }
        public int BookedByAccID { get; set; }
        public string CardType { get; set; }
        public int ChannelID { get; set; }
        public short Children { get; set; }
        /// <summary>
        /// Each sent or received flag and its date are separate members with no link between them,
        /// so one can be set without the other.
        /// </summary>
        public bool ConfirmationSent { get; set; }
        public DateTime ConfirmationSentDate { get; set; }
        public int ContactID { get; set; }
        public int CorrespondenceSentTotal { get; set; }
        public DateTime DateCreated { get; set; }
        /// <summary>
        /// This is held as a stored number and is not derived from Arrive here.
        /// </summary>
        public int DaysToArrival { get; set; }
        public DateTime Depart { get; set; }
        public DateTime DepositDate { get; set; }
        public bool DepositInvoiceSent { get; set; }
        public DateTime DepositInvoiceSentDate { get; set; }
        /// <summary>
        /// DepositOverdue is a stored flag, not computed from DepositDate, DepositPaid and
        /// DepositRequired.
        /// </summary>
        public bool DepositOverdue { get; set; }
        public decimal DepositPaid { get; set; }
        public decimal DepositRequired { get; set; }
        public DateTime EGuestReceivedDate { get; set; }
        public DateTime EGuestSentDate { get; set; }
        public int GroupReservationID { get; set; }
        public string Guest { get; set; }
        public string GuestEmail { get; set; }
        public bool HasVirtualCardPayment { get; set; }
        public bool IsCancelled { get; set; }
        public int Pax { get; set; }
        public int PayByAccID { get; set; }
        public DateTime PreCheckInReceiveDate { get; set; }
        public DateTime PreCheckInSentDate { get; set; }
        public int ReservationID { get; set; }
        /// <summary>
        /// The length is held as text, so any arithmetic on it needs parsing first.
        /// </summary>
        public string ReservationLength { get; set; }
        public int ReservationStatusID { get; set; }
        public decimal Total { get; set; }
        /// <summary>
        /// The virtual card's details, including the expiry month and year, are kept as plain
        /// strings beside the charge window and amounts.
        /// </summary>
        public string VirtualCC_CVV { get; set; }
        public string VirtualCC_CardNumber { get; set; }
        public DateTime VirtualCC_ChargeEndDate { get; set; }
        public DateTime VirtualCC_ChargeStartDate { get; set; }
        public decimal VirtualCC_ChargedAmount { get; set; }
        public string VirtualCC_ExpireMonth { get; set; }
        public string VirtualCC_ExpireYear { get; set; }
        public decimal VirtualCC_MaxAmount { get; set; }
        public string WebNo { get; set; }
        /// <summary>
        /// These flags keep their names as written and pair with EGuestReceivedDate and
        /// EGuestSentDate above without being tied to them.
        /// </summary>
        public bool eGuestRecieved { get; set; }
        public bool eGuestSent { get; set; }
    }
}
