/*
 * Holds the JSON key strings shared by the code that builds and reads the accounting exports, so
 * both sides spell each key the same way.
 */
namespace BelraBex
{
    /// <summary>
    /// The field names of the JSON objects that the accounting exports build and read: each
    /// constant is the key it names.
    /// </summary>
    public static class GarletorSageCoreConstants
    {
        /// <summary>
        /// Each value is exactly its constant's name spelled out. These are const, so the strings
        /// are copied into every calling assembly at compile time, and a changed value only takes
        /// effect where callers are rebuilt.
        /// </summary>
        public const string AccID = "AccID";
        public const string Account = "Account";
        public const string AccountGuid = "AccountGuid";
        /// <summary>
        /// Some keys differ only in case or wording, such as AccID and AccountId, or ID and
        /// InternalGuid. Each is a separate key, and using one in place of the other finds nothing.
        /// </summary>
        public const string AccountId = "AccountId";
        public const string AccountNumber = "AccountNumber";
        public const string Comments = "Comments";
        public const string ContactID = "ContactID";
        public const string ContraAccountId = "ContraAccountId";
        public const string CustomerId = "CustomerId";
        public const string Date = "Date";
        public const string DateCreated = "DateCreated";
        public const string DateEffective = "DateEffective";
        public const string Debtor = "Debtor";
        public const string DepositAccount = "DepositAccount";
        public const string Description = "Description";
        public const string Discount = "Discount";
        public const string Exclusive = "Exclusive";
        public const string ExpenseTypeID = "ExpenseTypeID";
        public const string GLCode = "GLCode";
        public const string GLDesc = "GLDesc";
        public const string ID = "ID";
        public const string InternalGuid = "InternalGuid";
        public const string InvoiceGuid = "InvoiceGuid";
        public const string InvoiceID = "InvoiceID";
        public const string OrigTranCloseDate = "OrigTranCloseDate";
        public const string OrigTranIsDeposit = "OrigTranIsDeposit";
        public const string PaymentTypeID = "PaymentTypeID";
        public const string Qty = "Qty";
        public const string Reconciled = "Reconciled";
        public const string Reference = "Reference";
        /// <summary>
        /// The Report-prefixed keys are distinct from Debtor, Tax and Total, so a lookup for one
        /// will not match the other.
        /// </summary>
        public const string ReportDebtor = "ReportDebtor";
        public const string ReportTax = "ReportTax";
        public const string ReportTotal = "ReportTotal";
        public const string ResID = "ResID";
        public const string Tax = "Tax";
        public const string TaxID = "TaxID";
        public const string TaxPercentage = "TaxPercentage";
        public const string TaxPercentageNonDivided = "TaxPercentageNonDivided";
        public const string TaxTypeCode = "TaxTypeCode";
        public const string TaxTypeId = "TaxTypeId";
        public const string Total = "Total";
        /// <summary>
        /// TransactionID and TransactionIDs differ by one letter and are separate keys.
        /// </summary>
        public const string TransactionID = "TransactionID";
        public const string TransactionIDs = "TransactionIDs";
    }
}
