/*
 * Holds one debtor's Charges, Payments, Expenses and Refunds totals keyed by AccountID, ContactID
 * and ReservationID, with Name for display; nothing here combines the four amounts.
 */
namespace Infrastructure.Common.Structs
{
    /// <summary>
    /// A debtor's charges, payments, expenses and refunds.
    /// </summary>
    public struct DebtorsBasedOnTransactionsItem
    {
        public int AccountID { get; set; }
        public decimal Charges { get; set; }
        public int ContactID { get; set; }
        public decimal Expenses { get; set; }
        public string Name { get; set; }
        public decimal Payments { get; set; }
        public decimal Refunds { get; set; }
        public int ReservationID { get; set; }
    }
}
