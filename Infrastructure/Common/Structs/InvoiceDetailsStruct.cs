/*
 * Carries one invoice's ID with its charge, expense, payment and total amounts; Total is stored,
 * not computed from the others here.
 */
namespace Infrastructure.Common.Structs
{
    /// <summary>
    /// The totals of an invoice.
    /// </summary>
    public struct InvoiceDetailsStruct
    {
        public decimal Charges { get; set; }
        public decimal Expenses { get; set; }
        public int InvoiceID { get; set; }
        public decimal Payments { get; set; }
        public decimal Total { get; set; }
    }
}
