using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Threading.Tasks;
using DatabaseHandlers.DatabaseInterface;
using Infrastructure.Common.Enums;
using Infrastructure.Common.Models;
using Infrastructure.Common.Structs;

namespace BelraBex
{
    /// <summary>
    /// The venue's invoices.
    /// </summary>
    public class SdhInvoice
    {
        /// <summary>
        /// Cancels the invoices that hold the transaction pTransactionID.
        /// </summary>
        public static async Task CancelTransactionInvoices(int pTransactionID, string pReason, int pActiveUserID)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Takes the payment pTransactionID off the invoices it was allocated to.
        /// </summary>
        public static async Task ReversePaymentAllocation(int pTransactionID, int pActiveUserID, int pInvoiceID, IDatabase pDB = null, DbTransaction pDBTran = null)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Saves the invoice pModel; pMessage tells why it could not be saved.
        /// </summary>
        public static SdhInvoiceModel SaveInvoice(SdhInvoiceModel pModel, int pActiveUserID, out string pMessage)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Saves an invoice within the given transaction.
        /// </summary>
        public static SdhInvoiceModel SaveInvoice(SdhInvoiceModel pInvoice, int pUserID, DateTime pPrevReserDate, out string pError, bool pDoPrint, IDatabase pDB, DbTransaction pTransaction, bool pDoCommit)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Adds a transaction to an invoice.
        /// </summary>
        public static void AddTransaction(ref SdhInvoiceModel pInvoice, int pTransactionID, IDatabase pDB, DbTransaction pTransaction)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Whether all transactions of the reservation are invoiced.
        /// </summary>
        public static Task<bool> IsReservationFullyInvoiced(int pResID)
        {
            throw new NotImplementedException();
        }
    }
}
