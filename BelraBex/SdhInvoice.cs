/*
 * Cancels, saves and checks venue invoices. Each invoice is an SdInvoices header with one
 * SxInvoiceTransaction line per transaction, and a line whose IsCancelled is false is what marks a
 * transaction as invoiced. CancelTransactionInvoices and the short SaveInvoice open their own
 * connection and transaction, while the longer SaveInvoice and ReversePaymentAllocation run on
 * whatever connection and transaction the caller passes. Cancelling flags headers and lines
 * instead of deleting them, so the save filter and IsReservationFullyInvoiced both see those
 * transactions as free again. AddTransaction only grows the model's list; nothing reaches the
 * database until SaveInvoice runs.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Threading.Tasks;
using DatabaseHandlers;
using DatabaseHandlers.DatabaseInterface;
using Infrastructure.Common.Enums;
using Infrastructure.Common.Models;
using Infrastructure.Common.Structs;
using Infrastructure.Common.Utilities;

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
            using (IDatabase DB = DatabaseHandler.GetDatabaseHandler())
            {
                // Both updates share this transaction, so headers and lines are cancelled together
                // or not at all.
                DbTransaction lTran = await DB.BeginTransaction();
                try
                {
                    // A subquery of the invoices that hold the transaction through a live line; it
                    // is spliced into the header update and binds @TranID there.
                    string lInvoices = "SELECT X.InvoiceID FROM SxInvoiceTransaction X WITH (NOLOCK) WHERE X.TransactionID=@TranID AND X.IsCancelled=" + DatabaseHandler.SQLBoolean(false);
                    // Only headers not yet cancelled are touched, so calling again leaves the
                    // CancelDate and CancelReason of an earlier cancellation as they were.
                    await SdhQuery.Execute("UPDATE SdInvoices SET IsCancelled=" + DatabaseHandler.SQLBoolean(true) + ",CancelDate=@Date,CancelReason=@Reason,Cancel_UserID=@UserID WHERE IsCancelled=" + DatabaseHandler.SQLBoolean(false) + " AND InvoiceID IN (" + lInvoices + ")", DB, lTran,
                        "@Date", Methods.GetCurrentDate(), "@Reason", (object)pReason ?? DBNull.Value, "@UserID", SdhTransaction.dbID(pActiveUserID), "@TranID", pTransactionID);
                    // Every line of those invoices comes off them, so the transactions can be invoiced again.
                    await SdhQuery.Execute("UPDATE SxInvoiceTransaction SET IsCancelled=" + DatabaseHandler.SQLBoolean(true) + " WHERE InvoiceID IN (SELECT I.InvoiceID FROM SdInvoices I WITH (NOLOCK) WHERE I.IsCancelled=" + DatabaseHandler.SQLBoolean(true) + ")", DB, lTran);
                    lTran.Commit();
                }
                catch
                {
                    // Undoes whichever update already ran, then rethrows the original exception to
                    // the caller.
                    lTran.Rollback();
                    throw;
                }
            }
        }

        /// <summary>
        /// Takes the payment pTransactionID off the invoices it was allocated to.
        /// </summary>
        public static async Task ReversePaymentAllocation(int pTransactionID, int pActiveUserID, int pInvoiceID, IDatabase pDB = null, DbTransaction pDBTran = null)
        {
            // With pInvoiceID 0 or less every payment line of the transaction is cancelled; with
            // 42 only its line on invoice 42 is. @InvoiceID is always passed, even when the SQL
            // does not use it, and lines whose IsPayment is false are never touched.
            await SdhQuery.Execute("UPDATE SxInvoiceTransaction SET IsCancelled=" + DatabaseHandler.SQLBoolean(true) + " WHERE TransactionID=@TranID AND IsPayment=" + DatabaseHandler.SQLBoolean(true) +
                (pInvoiceID > 0 ? " AND InvoiceID=@InvoiceID" : ""), pDB, pDBTran, "@TranID", pTransactionID, "@InvoiceID", pInvoiceID);
        }

        /// <summary>
        /// Saves the invoice pModel; pMessage tells why it could not be saved.
        /// </summary>
        public static SdhInvoiceModel SaveInvoice(SdhInvoiceModel pModel, int pActiveUserID, out string pMessage)
        {
            using (IDatabase DB = DatabaseHandler.GetDatabaseHandler())
            {
                // Blocks on the async BeginTransaction; the overload below gets pDoCommit true, so
                // it commits or rolls back this transaction itself before the connection is
                // disposed.
                DbTransaction lTran = DB.BeginTransaction().GetAwaiter().GetResult();
                // Passing the current date as pPrevReserDate makes the invoice's issue date today.
                return SaveInvoice(pModel, pActiveUserID, Methods.GetCurrentDate(), out pMessage, false, DB, lTran, true);
            }
        }

        /// <summary>
        /// Saves an invoice within the given transaction.
        /// </summary>
        public static SdhInvoiceModel SaveInvoice(SdhInvoiceModel pInvoice, int pUserID, DateTime pPrevReserDate, out string pError, bool pDoPrint, IDatabase pDB, DbTransaction pTransaction, bool pDoCommit)
        {
            // An empty pError means success; callers check it together with InvoiceID.
            pError = "";
            try
            {
                // Only the transactions that no other invoice holds go on it.
                List<SdhTransactionModel> lLines = (pInvoice.Transactions ?? new List<SdhTransactionModel>()).FindAll(T => T.TransactionID > 0 && !SdhTransaction.IsInvoiced(T.TransactionID, pDB, pTransaction));
                if (lLines.Count == 0)
                {
                    pError = "There are no transactions to invoice.";
                    // When pDoCommit is false the caller owns the transaction and is left to end
                    // it.
                    if (pDoCommit) pTransaction?.Rollback();
                    return pInvoice;
                }
                // The ID comes from the invoices' sequence on the caller's connection and transaction.
                pInvoice.InvoiceID = SdhTransaction.nextID("SdInvoices", pDB, pTransaction).GetAwaiter().GetResult();
                DateTime lNow = Methods.GetCurrentDate();
                // The issue date is pPrevReserDate when it is later than 1 January 1900, otherwise
                // now; a default DateTime therefore gives today.
                SdhQuery.Execute("INSERT INTO SdInvoices (InvoiceID,VenueID,ReservationID,AccountID,ContactID,Comments,IssueDate,DateCreated,UserID,IsCancelled) VALUES (@InvoiceID,@VenueID,@ResID,@AccountID,@ContactID,@Comments,@IssueDate,@Now,@UserID," + DatabaseHandler.SQLBoolean(false) + ")", pDB, pTransaction,
                    "@InvoiceID", pInvoice.InvoiceID, "@VenueID", SdhTransaction.dbID(pInvoice.VenueID), "@ResID", SdhTransaction.dbID(pInvoice.ReservationID), "@AccountID", SdhTransaction.dbID(pInvoice.AccountID), "@ContactID", SdhTransaction.dbID(pInvoice.ContactID), "@Comments", (object)pInvoice.Comments ?? DBNull.Value, "@IssueDate", pPrevReserDate > new DateTime(1900, 1, 1) ? pPrevReserDate : lNow, "@Now", lNow, "@UserID", SdhTransaction.dbID(pUserID)).GetAwaiter().GetResult();
                foreach (SdhTransactionModel lLine in lLines)
                {
                    // A line is a payment when its PaymentTypeID is positive; every line starts
                    // unallocated and not cancelled.
                    SdhQuery.Execute("INSERT INTO SxInvoiceTransaction (InvoiceID,TransactionID,Amount,IsPayment,IsAllocated,IsCancelled,DateCreated) VALUES (@InvoiceID,@TranID,@Amount,@IsPayment," + DatabaseHandler.SQLBoolean(false) + "," + DatabaseHandler.SQLBoolean(false) + ",@Now)", pDB, pTransaction,
                        "@InvoiceID", pInvoice.InvoiceID, "@TranID", lLine.TransactionID, "@Amount", lLine.Amount, "@IsPayment", lLine.PaymentTypeID > 0, "@Now", lNow).GetAwaiter().GetResult();
                }
                // The model now lists only the transactions actually written, so the caller can
                // see which ones were skipped.
                pInvoice.Transactions = lLines;
                if (pDoCommit) pTransaction?.Commit();
            }
            catch (Exception ex)
            {
                if (pDoCommit) pTransaction?.Rollback();
                // InvoiceID 0 with a non-empty pError tells the caller nothing was saved; with
                // pDoCommit false, rolling back is left to the caller.
                pInvoice.InvoiceID = 0;
                pError = ex.Message;
            }
            return pInvoice;
        }

        /// <summary>
        /// Adds a transaction to an invoice.
        /// </summary>
        public static void AddTransaction(ref SdhInvoiceModel pInvoice, int pTransactionID, IDatabase pDB, DbTransaction pTransaction)
        {
            // A null list is created first so the first transaction added has somewhere to go.
            if (pInvoice.Transactions == null) pInvoice.Transactions = new List<SdhTransactionModel>();
            // Loads inside the caller's transaction, so a transaction written there but not yet
            // committed is found.
            pInvoice.Transactions.Add(SdhTransaction.Load(pTransactionID, pDB, pTransaction).GetAwaiter().GetResult());
        }

        /// <summary>
        /// Whether all transactions of the reservation are invoiced.
        /// </summary>
        public static async Task<bool> IsReservationFullyInvoiced(int pResID)
        {
            // True when no uncancelled transaction of the reservation lacks a live invoice line; a
            // reservation with no such transactions therefore counts as fully invoiced.
            return !await DBUtils.Exists("SdTransactions", " WHERE ReservationID=" + pResID + " AND Cancel_TransactionID IS NULL AND NOT EXISTS (SELECT 1 FROM SxInvoiceTransaction X WITH (NOLOCK) WHERE X.TransactionID=SdTransactions.TransactionID AND X.IsCancelled=" + DatabaseHandler.SQLBoolean(false) + ")");
        }
    }
}
