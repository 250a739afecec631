using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Infrastructure.Common.Models;
using Infrastructure.Common.Structs;
using System.Data.Common;
using DatabaseHandlers.DatabaseInterface;

namespace BelraBex
{
    /// <summary>
    /// The invoices of the venue.
    /// </summary>
    public class SdhInvoice
    {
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
    }
}
