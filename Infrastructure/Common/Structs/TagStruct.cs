namespace Infrastructure.Common.Structs
{
    /// <summary>
    /// The tag of an accounting report row: which figures it sums and how to find its detail lines.
    /// </summary>
    public class TagStruct
    {
        public string GLCode;
        public string Description;
        public string Parent;
        public string SupplierName;
        public double TaxPercentage;
        public int TaxID;
        public int TransactionID;
        public int ReservationID;
        public int AccountID;
        public int InvoiceID;
        public int PaymentTypeID;
        public int PosRevenueID;
        public int ReconID;
        public bool ExcludeOthers;
        public bool IsExpense;
        public bool IsDeposit;
        public bool IsPayment;
        public bool IsPaymentMade;
        public bool IsInvoiced;
        public bool IsReversal;
        public bool IsReturned;
        public bool IsCreditNote;
        public bool IsAccom;
        public bool IsSalesSection;
        public bool IsExpenseSection;
        public bool DepositsApplied;
        public bool DepositsReceived;
    }
}
