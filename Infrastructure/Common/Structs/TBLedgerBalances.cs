/*
 * Twelve decimal fields, each 0 in a default instance. Each movement and its reversal sit in
 * separate fields, such as Charges and ChargeReversals, so nothing nets them here.
 */
using System;

namespace Infrastructure.Common.Structs
{
    /// <summary>
    /// The ledger movements of a trial balance.
    /// </summary>
    public struct TBLedgerBalances
    {
        public decimal Charges;
        public decimal ChargeReversals;
        public decimal Expenses;
        public decimal ExpenseReversals;
        public decimal Payments;
        public decimal PaymentReversals;
        public decimal Deposits;
        /// <summary>
        /// Three opening balances are kept side by side without any relation between them being
        /// enforced.
        /// </summary>
        public decimal OpeningBalance;
        public decimal TBOpeningBalance;
        public decimal HotelOpeningBalance;
        public decimal ARAllocatedPayments;
        public decimal ARUnAllocatedPayments;
    }
}
