using System;
using System.Collections.Generic;
using Infrastructure.Common.Enums;

namespace Infrastructure.Common.Structs
{
    /// <summary>
    /// One line posted to an accounting system: a GL code's amount and tax, with the transactions it sums.
    /// </summary>
    public struct AccountingLineItem
    {
        public string GLCode;
        public string GLDescription;
        public string Debtor;
        public decimal Amount;
        public decimal AmountExl;
        public decimal TaxAmount;
        public double TaxPerc;
        public int TaxID;
        public long TaxTypeID;
        public string TaxTypeCode;
        public int PosRevenueID;
        public int ExpenseTypeID;
        public int PaymentTypeID;
        public long Pastel_InternalID;
        public Guid? InternalGuid;
        public DateTime DateCreated;
        public DateTime EffectiveDate;
        public bool IsWriteOff;
        public bool IsRefund;
        public bool IsReturns;
        public bool IsCreditNote;
        public bool IsPayment;
        public bool IsDepositPayment;
        public bool IsPaymentMade;
        public bool IsAccom;
        public bool IsAllocation;
        public List<AccountingTransStruct> TransIds;
        public bool IsTipPayout;
        public bool IsXeroCommissionPayout;
        public bool IsSpecialDiscount;
        /// <summary>
        /// The kind and source that a mapping's Transtype and Source must match: the exports load
        /// neither on a mapping (0 and NONE), so every line leaves them so.
        /// </summary>
        public int TransType;
        public TransactionSource TransSource;
        /// <summary>
        /// The payment type that a receipt's mapping (PaymentTypeID) must match: a payment line's
        /// own, and -1, that no mapping holds, for a line that is not a payment or has no payment
        /// type (the expenses that the exports flag as payments).
        /// </summary>
        public int PayMethodID => IsPayment && PaymentTypeID > 0 ? PaymentTypeID : -1;
    }
}
