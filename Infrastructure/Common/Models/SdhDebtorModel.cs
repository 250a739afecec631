/*
 * Gathers one debtor's account and reservation identifiers with lists of its commissions paid,
 * expenses, invoices, payments, transactions, deposit transactions, refunds and payment
 * allocations.
 */
using System;
using System.Collections.Generic;
using Infrastructure.Common.Structs;

namespace Infrastructure.Common.Models
{
    /// <summary>
    /// A debtor (account or guest) with its invoices, transactions and allocations.
    /// </summary>
    public class SdhDebtorModel
    {
        public int AccountID { get; set; }
        /// <summary>
        /// None of these lists is initialised here, so each one is null until it is filled.
        /// </summary>
        public List<DebtorCommTrans> DebtorCommisionsPaid { get; set; }
        public List<DebtorTrans> DebtorExpenses { get; set; }
        public List<DebtorInvoice> DebtorInvoices { get; set; }
        public List<DebtorTrans> DebtorPayments { get; set; }
        public List<DebtorTrans> DebtorTransactions { get; set; }
        /// <summary>
        /// Unlike the DebtorTrans lists beside it, this one holds ResTrans entries.
        /// </summary>
        public List<ResTrans> DepositTrans { get; set; }
        public List<DebtorTrans> InvoiceRefunds { get; set; }
        public List<DebtorTrans> PaymentAllocations { get; set; }
        public List<DebtorTrans> PaymentRefunds { get; set; }
        public int ReservationID { get; set; }
    }
}
