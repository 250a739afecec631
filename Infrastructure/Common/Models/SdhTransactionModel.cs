/*
 * Holds one transaction line as settable properties covering amounts, tax, foreign currency,
 * refund, cancellation, stock, commission and export fields. A transaction is built either empty
 * or for a venue with a type that defaults to Sales. Levies can hang off a line as child
 * transactions in LevyTrans, and a separate group of text properties holds the columns of a
 * merchant transfer record. The class has no logic, so links such as CancelTransactionID or
 * LevySource_TransactionID are plain IDs that callers must keep in step themselves.
 */
using Infrastructure.Common.Enums;
using System;
using System.Collections.Generic;

namespace Infrastructure.Common.Models
{
    public class SdhTransactionModel
    {
        /// <summary>
        /// Leaves VenueID at 0 and TransactionType at the enum's zero value, which is Sales only if
        /// Sales happens to be that member.
        /// </summary>
        public SdhTransactionModel()
        {
        }

        /// <summary>
        /// A new transaction of pTransactionType for the venue pVenueID.
        /// </summary>
        public SdhTransactionModel(int pVenueID, TransactionTypes pTransactionType = TransactionTypes.Sales)
        {
            VenueID = pVenueID;
            // When the second argument is left out, TransactionType becomes Sales, so new
            // SdhTransactionModel(5) and new SdhTransactionModel(5, TransactionTypes.Sales)
            // produce the same state.
            TransactionType = pTransactionType;
        }

        public int AccountID { get; set; }
        public short Adults { get; set; }
        /// <summary>
        /// Amount and AmountInclLevies are stored separately and neither is derived from the other
        /// here, so code that sets one must set the other too.
        /// </summary>
        public decimal Amount { get; set; }
        public decimal AmountInclLevies { get; set; }
        public int BPayRefundID { get; set; }
        public DateTime BankDate { get; set; }
        public int CancelTransactionID { get; set; }
        public int CancellationID { get; set; }
        public decimal CashChangeAmount { get; set; }
        public string CashUpDate { get; set; }
        public int CashUpNumber { get; set; }
        public int CategoryID { get; set; }
        public int ChangeByUserID { get; set; }
        public string ChangeReason { get; set; }
        public short Child1 { get; set; }
        public short Child2 { get; set; }
        public short Child3 { get; set; }
        public int CommTransID { get; set; }
        /// <summary>
        /// Comments starts as an empty string, while every other string property starts as null.
        /// String methods can be called on Comments without a null check, but not on POSComment or
        /// RefundComments.
        /// </summary>
        public string Comments { get; set; } = string.Empty;
        public bool CommissionPaid { get; set; }
        public int ConfResID { get; set; }
        public int ContactID { get; set; }
        public decimal CostPrice { get; set; }
        public int CreditNoteID { get; set; }
        public int CreditNote_InvoiceID { get; set; }
        public DateTime DateChanged { get; set; }
        public DateTime DateCreated { get; set; }
        public DateTime DateEffective { get; set; }
        public int Debtors_DayEnd { get; set; }
        public int ExpenseTypeID { get; set; }
        public DateTime ExportDate { get; set; }
        /// <summary>
        /// The forex amount, currency ID, rate and symbol are independent, and the class does not
        /// compute ForexAmount from Amount and ForexExchangeRate.
        /// </summary>
        public decimal ForexAmount { get; set; }
        public int ForexCurrencyID { get; set; }
        public decimal ForexExchangeRate { get; set; }
        public string ForexSymbol { get; set; }
        public bool FromSplit { get; set; }
        public int InHouse_DayEnd { get; set; }
        public string InvRecp { get; set; }
        public bool IsCancelled { get; set; }
        public bool IsCashSale { get; set; }
        public bool IsDeposit { get; set; }
        public bool IsLongStay { get; set; }
        public bool IsOpenBalance { get; set; }
        public bool IsPOSDouble { get; set; }
        public bool IsPOSPrinted { get; set; }
        public bool IsPrePaid { get; set; }
        public bool IsQoute { get; set; }
        public bool IsStockProcessed { get; set; }
        public bool IsTransferred { get; set; }
        public DateTime LastRefunded { get; set; }
        public int LevyID { get; set; }
        public int LevyRateType { get; set; }
        public int LevySource_TransactionID { get; set; }
        /// <summary>
        /// LevyTrans holds child transactions of this same type, so a line can carry its levies as
        /// nested objects. It is null until assigned.
        /// </summary>
        public List<SdhTransactionModel> LevyTrans { get; set; }
        public int MainCategoryID { get; set; }
        public int MainSubCategoryID { get; set; }
        public int MainTerminalRevenueCentreID { get; set; }
        public int OriginalAccountID { get; set; }
        public int OriginalReservationID { get; set; }
        public decimal OwnerCommissionPerc { get; set; }
        public string POSComment { get; set; }
        public int POSRevenueID { get; set; }
        public string POSTerminalID { get; set; }
        public int PackageGroupID { get; set; }
        public int PackageID { get; set; }
        public int Pastel_ExportID { get; set; }
        public int PaymentTypeID { get; set; }
        public int PosTabID { get; set; }
        public int ProductID { get; set; }
        public ProductTypeTypes ProductTypeType { get; set; }
        /// <summary>
        /// Quantity is a short, with a range of -32768 to 32767. Casting a larger int such as 40000
        /// to it in an unchecked context wraps the value to -25536.
        /// </summary>
        public short Quantity { get; set; }
        public int RateNameID { get; set; }
        public int RateType { get; set; }
        public int ReceiptID { get; set; }
        public string RefundComments { get; set; }
        public DateTime RefundDate { get; set; }
        public int RefundID { get; set; }
        public int RefundUserID { get; set; }
        public int ReservationID { get; set; }
        public int RetainedCreditSource_TransactionID { get; set; }
        public ReturnedTypes ReturnedType { get; set; }
        public int RevenueCentreID { get; set; }
        public int Room_ProductID { get; set; }
        public bool SaveIsCreateFromEdit { get; set; }
        public bool Saved { get; set; }
        public bool StockExcluded { get; set; }
        public bool StockUpdated { get; set; }
        public int StorageAreaID { get; set; }
        public int SubCategoryID { get; set; }
        /// <summary>
        /// Tax1 is a decimal amount but Tax1Perc is a double, so combining them needs an explicit
        /// cast, and double rounding can differ from decimal rounding.
        /// </summary>
        public decimal Tax1 { get; set; }
        public int Tax1ID { get; set; }
        public double Tax1Perc { get; set; }
        public string TaxLabel { get; set; }
        public string TerminalID { get; set; }
        public bool TipPaid { get; set; }
        public int Tip_AccountID { get; set; }
        public int Tip_UserID { get; set; }
        public int TomsaTransID { get; set; }
        public int TransactionID { get; set; }
        public TransactionTypes TransactionType { get; set; }
        public decimal UnitPrice { get; set; }
        public int UserID { get; set; }
        public bool ValueChanged { get; set; }
        public int VenueID { get; set; }
        public int WriteOff_InvoiceID { get; set; }
        public string ZapperID { get; set; }
        public int ChangeTransactionID { get; set; }
        public int RecipeCredit_TransactionID { get; set; }
        public int SalesDepartmentID { get; set; }

        // The merchant transfer record of a quote, each column as its text.
        public string ID { get; set; }
        /// <summary>
        /// Like ID, these are plain text. No parsing or range checks happen here, and they are not
        /// tied to Amount, ForexCurrencyID or the DateTime fields above.
        /// </summary>
        public string TransDate { get; set; }
        public string ReceivedAmount { get; set; }
        public string TargetAmount { get; set; }
        public string Freight { get; set; }
        public string QuotedDueAmount { get; set; }
        public string OriginalAmount { get; set; }
        public string QAmount { get; set; }
        public string QCurrency { get; set; }
        public string QCurrRate { get; set; }
        public string QFreight { get; set; }
        public string QAccountID { get; set; }
        public string DcRef { get; set; }
        public string CountryFrom { get; set; }
        public string CountryTo { get; set; }
        public string Currency { get; set; }
    }
}
