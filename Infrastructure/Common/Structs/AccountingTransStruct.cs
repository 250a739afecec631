/*
 * One transaction as the accounting code reads it, held in plain public fields. It covers IDs,
 * dates and amount, recon and day-end numbers, and refund, credit note and return state. A group
 * of OrigTran fields describes a related transaction, and the rest is GL, tax, invoice and
 * category data. Being a struct, it is copied on assignment, and each field holds its type's
 * default until set.
 */
using System;

namespace Infrastructure.Common.Structs
{
    /// <summary>
    /// One transaction as the accounting exports, ledgers and day and month ends read it.
    /// </summary>
    public struct AccountingTransStruct
    {
        public int TransactionID;
        public int ReservationID;
        public int PaymentTypeID;
        public int ExpenseTypeID;
        public int ReconID;
        public int DebtorsDayEnd;
        /// <summary>
        /// A DateTime field that is never set holds DateTime.MinValue rather than null, and so do
        /// the other dates here.
        /// </summary>
        public DateTime EffectiveDate;
        public decimal Amount;
        public string Description;
        public int ReverseReconID;
        public bool IsReversal;
        public bool IsReFund;
        public int InHouseDayEnd;
        public int RefundID;
        public int CancellationID;
        public int OrigTranDebtorsDayEnd;
        public int OrigTranReconID;
        public bool Refunded;
        public int ProductID;
        public int AccountID;
        public int ContactID;
        public int LevyID;
        public int LevySourceTranID;
        public DateTime CreatedDate;
        public decimal RefundedAmount;
        public decimal RefundedNowAmount;
        public DateTime OrigTranEffectiveDate;
        public decimal OrigTranAmount;
        public string GLCode;
        public string GLDescription;
        public string CompanyName;
        public string GuestName;
        public int CreditNoteID;
        public bool CreditNotePaid;
        public DateTime ReturnedDate;
        public bool IsReturned;
        public DateTime BankDate;
        public int OrigTranReverseReconID;
        public DateTime OrigTranCloseDate;
        public bool OrigTranIsDeposit;
        public DateTime DateChanged;
        /// <summary>
        /// Holds Guid.Empty until it is set.
        /// </summary>
        public Guid OrigTranGUID;
        public int Section;
        public decimal TaxAmount;
        /// <summary>
        /// The tax percentage is a double while the amounts are decimal, so any arithmetic that
        /// mixes them needs an explicit cast.
        /// </summary>
        public double TaxPercentage;
        public int TaxID;
        public DateTime InvoiceDate;
        public int InvoiceID;
        public int PosRevenueID;
        public string GLAccount;
        public string GLAccountDescription;
        public long Pastel_InternalID;
        public string PaymentTypeDescription;
        public int LedgerTypeID;
        public bool ExcludeFromOthers;
        public bool AdjustNegativeAmount;
        public int FromSalesReconID;
        public int ToSalesReconID;
        public int CategoryID;
        public int SubCategoryID;
        public bool IsAccom;
    }
}
