/*
 * Sorts a cash-up's transactions into sections, each one a CashupTransListStruct. Payments and
 * refunds are lists grouped by payment type.
 */
using System.Collections.Generic;

namespace Infrastructure.Common.Structs
{
    /// <summary>
    /// The transactions of a cash-up, by section.
    /// </summary>
    public struct CashupDisplayDataStruct
    {
        public CashupTransListStruct Sales;
        public CashupTransListStruct PostedSales;
        public CashupTransListStruct Expenses;
        public CashupTransListStruct PostedExpenses;
        public CashupTransListStruct Gratuities;
        public CashupTransListStruct PostedGratuities;
        public CashupTransListStruct EmployeeCommissions;
        public CashupTransListStruct Returns;
        public CashupTransListStruct PostedPayments;
        public CashupTransListStruct AlteredTransactions;
        /// <summary>
        /// These two lists start as null, as do the Item lists inside the sections, until they are
        /// filled.
        /// </summary>
        public List<CashupPaymentsAndRefundsStruct> Payments;
        public List<CashupPaymentsAndRefundsStruct> Refunds;
    }
}
