using DatabaseHandlers;
using DatabaseHandlers.DatabaseInterface;
using Infrastructure.Common.Enums;
using Logging;
using System;
using System.Data.Common;
using System.Diagnostics;
using System.Globalization;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;

namespace BelraBex
{
    public partial class SdlAccountingExports
    {
        [MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public static async Task<bool> Close(DateTime pDateCreated, int pUserID)
        {
            // See if the close has already been done
            if (await DBUtils.Exists("SdlAccountingExports", pDateCreated, "WHERE DateClosed=@Date", "@Date"))
            {
                CustomLogger.CreateLog(SdlCache.ActiveVenue.VenueID, LordaliaLogType.CashSales, "Attempted to save duplicate close - " + pDateCreated);

                return false;
            }

            int exportID = 0;
            string sql;
            bool result = false;
            DbTransaction trans = null;
            string message = string.Empty;

            string method = new StackFrame(1, true).GetMethod().Name;
            CustomLogger.CreateLog(SdlCache.ActiveVenue.VenueID, LordaliaLogType.BackEndError, method);

            using (var DB = DatabaseHandler.GetDatabaseHandler(""))
            {
                try
                {
                    // POS history is invoiced before any stamping, from the last closed date up to
                    // this close, so those new invoices are picked up by the IssueDate rule below.
                    // This call sits outside the transaction, so what it writes stays even if the
                    // close later rolls back.
                    if (!await SdhReservation.InvoiceAllPOSHistory(await GetLastClosedAccountingDate(), pDateCreated, pUserID))
                    {
                        CustomLogger.CreateLog(SdlCache.ActiveVenue.VenueID, LordaliaLogType.CashSales, "Could not invoice POS history");

                        return false;
                    }

                    //First create all taxes that do not exist yet called taxMapping with placholder text so the client can update.
                    var objList = new Newtonsoft.Json.Linq.JArray();
                    // The tax list is loaded before the transaction opens; a failure here leaves
                    // nothing to roll back.
                    if (!Taxes(ref objList, ref message, false))
                    {
                        return false;
                    }
                    // exportID is still 0 at this point, so this log line always shows (0); the
                    // commit and rollback lines later show the real batch number.
                    CustomLogger.CreateLog(SdlCache.ActiveVenue.VenueID, LordaliaLogType.CashSales, "BackEnd BEGIN TRANSACTION Close - " + "(" + exportID + ") " + pDateCreated);

                    trans = await DB.BeginTransaction();

                    // This read runs inside the transaction but with NOLOCK, so it does not hold a
                    // lock on SdlAccountingExports; the batch number rests on no other close for
                    // the venue running at the same time.
                    sql = "SELECT MAX(AccountingExportID) FROM SdlAccountingExports WITH (NOLOCK)";
                    DB.CreateCommand(sql, trans);
                    DB.SetCommandTimeout(0);
                    using (DbDataReader SQLdta = await DB.ExecuteReader(true))
                    {
                        if (await SQLdta.ReadAsync())
                        {
                            // MAX over an empty table yields one row holding NULL, so exportID
                            // stays 0 unless SQLGetId maps that NULL to a number; the first batch
                            // then becomes 1 after the increment below.
                            exportID = await DB.SQLGetId(SQLdta, 0);
                        }
                    }
                    // The new batch number is one past the highest recorded close, e.g. a last
                    // close of 41 makes this batch 42. Every UPDATE below stamps that value, and
                    // the final INSERT records it.
                    exportID += 1;

                    // Take care of cancellation fees first since they change invoice
                    // totals that go into the Pastel export
                    if (!(await invoiceAllCancellationFees(pUserID, DB, trans)))
                    {
                        // Returning from inside the try still runs the finally block, which
                        // disposes the transaction.
                        trans.Rollback();
                        return false;
                    }

                    // Mark all cancelled invoices and related transactions with a 0 exportId
                    sql = "UPDATE SdInvoices SET Pastel_ExportID=0 WHERE Pastel_ExportID IS NULL AND IsCancelled=" + DatabaseHandler.SQLBoolean(true);
                    // Cancelled invoices get 0 rather than a batch number, so every later
                    // "Pastel_ExportID IS NULL" filter skips them and every "> 0" subquery leaves
                    // them out.
                    DB.CreateCommand(sql, trans);
                    DB.SetCommandTimeout(0);
                    await DB.ExecuteNonQuery();

                    sql = "UPDATE SxInvoiceTransaction SET Pastel_ExportID=0 WHERE Pastel_ExportID IS NULL AND SxInvoiceTransaction.InvoiceID "
                        + "IN (SELECT SdInvoices.InvoiceID FROM SdInvoices WITH (NOLOCK) "
                        + "WHERE SdInvoices.Pastel_ExportID=0)";
                    // This must run after the invoice update above, because it picks its rows
                    // through SdInvoices.Pastel_ExportID=0.
                    DB.CreateCommand(sql, trans);
                    DB.SetCommandTimeout(0);
                    await DB.ExecuteNonQuery();

                    // 1.	Mark as closed all invoices that were created before the usual min date stamp (fiscal day end).
                    sql = "UPDATE SdInvoices SET SdInvoices.Pastel_ExportID=" + exportID + " WHERE SdInvoices.Pastel_ExportID IS NULL AND SdInvoices.IssueDate<=@Date AND SdInvoices.IsCancelled=" + DatabaseHandler.SQLBoolean(false);
                    DB.CreateCommand(sql, trans);
                    DB.SetCommandTimeout(0);
                    DB.AddParameter("@Date", System.Data.DbType.DateTime, pDateCreated, System.Data.ParameterDirection.Input);
                    await DB.ExecuteNonQuery();

                    // 2.	Mark as closed all Is Not Allocated Transactions that were created before the usual min date stamp (fiscal day end).
                    sql = "UPDATE SdTransactions SET Pastel_ExportID=" + exportID + " WHERE Pastel_ExportID IS NULL AND Cancel_transactionID IS NULL AND SdTransactions.TransactionID "
                        + "IN (SELECT SxInvoiceTransaction.TransactionID FROM SxInvoiceTransaction WITH (NOLOCK) "
                        + "WHERE SxInvoiceTransaction.IsCancelled=" + DatabaseHandler.SQLBoolean(false) + " AND SxInvoiceTransaction.IsAllocated=" + DatabaseHandler.SQLBoolean(false) + " AND SxInvoiceTransaction.InvoiceID "
                        + "IN (SELECT SdInvoices.InvoiceID FROM SdInvoices WITH (NOLOCK) "
                        + "WHERE SdInvoices.Pastel_ExportID=" + exportID + "))";
                    DB.CreateCommand(sql, trans);
                    DB.SetCommandTimeout(0);
                    await DB.ExecuteNonQuery();

                    // 3.	Mark as closed all Allocated Transactions ExpenseType not null that were created before the usual min date stamp (fiscal day end).
                    sql = "UPDATE SdTransactions SET Pastel_ExportID=" + exportID + " WHERE Pastel_ExportID IS NULL AND Cancel_transactionID IS NULL AND SdTransactions.TransactionID "
                        + "IN (SELECT SxInvoiceTransaction.TransactionID FROM SxInvoiceTransaction WITH (NOLOCK) "
                        + "WHERE SxInvoiceTransaction.IsCancelled=" + DatabaseHandler.SQLBoolean(false) + " AND SxInvoiceTransaction.DateCreated<=@Date AND SxInvoiceTransaction.IsAllocated=" + DatabaseHandler.SQLBoolean(true) + " AND ExpenseTypeID IS NOT NULL "
                        + "AND DateEffective<=@Date AND SxInvoiceTransaction.InvoiceID "
                        + "IN (SELECT SdInvoices.InvoiceID FROM SdInvoices WITH (NOLOCK) "
                        + "WHERE SdInvoices.Pastel_ExportID > 0))";
                    DB.CreateCommand(sql, trans);
                    DB.SetCommandTimeout(0);
                    DB.AddParameter("@Date", System.Data.DbType.DateTime, pDateCreated, System.Data.ParameterDirection.Input);
                    await DB.ExecuteNonQuery();

                    // 4.	Mark as closed all non parent payment Transactions that were created before the usual min date stamp (fiscal day end).
                    sql = "UPDATE SdTransactions SET Pastel_ExportID=" + exportID + " WHERE Pastel_ExportID IS NULL AND Cancel_transactionID IS NULL AND PaymentTypeID IS NOT NULL AND DateCreated<=@Date";
                    DB.CreateCommand(sql, trans);
                    DB.SetCommandTimeout(0);
                    DB.AddParameter("@Date", System.Data.DbType.DateTime, pDateCreated, System.Data.ParameterDirection.Input);
                    await DB.ExecuteNonQuery();

                    // 5.	Mark as closed all payments that were created before the usual min date stamp (fiscal day end)(Allocated and not allocated but not missing ExpenseType).
                    sql = "UPDATE SxInvoiceTransaction SET Pastel_ExportID=" + exportID + " WHERE Pastel_ExportID IS NULL AND IsCancelled=" + DatabaseHandler.SQLBoolean(false) + " "
                        + "AND DateCreated<=@Date AND IsPayment=" + DatabaseHandler.SQLBoolean(true) + " AND SxInvoiceTransaction.TransactionID "
                        + "IN (SELECT SdTransactions.TransactionID FROM SdTransactions WITH (NOLOCK) "
                        + "WHERE (SdTransactions.Pastel_ExportID > 0) AND SdTransactions.Cancel_transactionID IS NULL "
                        + "AND SxInvoiceTransaction.InvoiceID "
                        + "IN (SELECT SdInvoices.InvoiceID FROM SdInvoices WITH (NOLOCK) "
                        + "WHERE SdInvoices.Pastel_ExportID > 0))";

                    DB.CreateCommand(sql, trans);
                    DB.SetCommandTimeout(0);
                    DB.AddParameter("@Date", System.Data.DbType.DateTime, pDateCreated, System.Data.ParameterDirection.Input);
                    await DB.ExecuteNonQuery();

                    // 6.	Mark as closed all not allocated misc Transactions that were created before the usual min date stamp (fiscal day end).
                    sql = "UPDATE SdTransactions SET Pastel_ExportID=" + exportID + " WHERE Pastel_ExportID IS NULL AND Cancel_transactionID IS NULL AND DateCreated<=@Date"
                        + " AND (SdTransactions.ExpenseTypeID=" + (int)eExpenseTypes.GENERAL_MISCELLANEOUS
                        + " OR SdTransactions.ExpenseTypeID=" + (int)eExpenseTypes.CALL_ACCOUNT
                        + " OR SdTransactions.ExpenseTypeID=" + (int)eExpenseTypes.INT_ACCOUNT_OVERDRAFT
                        + " OR SdTransactions.ExpenseTypeID=" + (int)eExpenseTypes.INT_CREDIT_BALANCE
                        + ")";
                    DB.CreateCommand(sql, trans);
                    DB.SetCommandTimeout(0);
                    DB.AddParameter("@Date", System.Data.DbType.DateTime, pDateCreated, System.Data.ParameterDirection.Input);
                    await DB.ExecuteNonQuery();

                    // 6.1.	Mark as closed all not allocated credit note Transactions that were created before the usual min date stamp (fiscal day end).
                    sql = "UPDATE SdTransactions SET Pastel_ExportID=" + exportID + " WHERE Pastel_ExportID IS NULL AND Cancel_transactionID IS NULL AND DateCreated<=@Date "
                        + "AND SdTransactions.ExpenseTypeID=" + (int)eExpenseTypes.CREDIT_NOTE
                        + " AND SdTransactions.CreditNote_InvoiceID "
                        + "IN (SELECT I.InvoiceID FROM SdInvoices I WITH (NOLOCK) WHERE I.Pastel_ExportID > 0 AND I.Pastel_ExportID <= " + exportID + ")";
                    DB.CreateCommand(sql, trans);
                    DB.SetCommandTimeout(0);
                    DB.AddParameter("@Date", System.Data.DbType.DateTime, pDateCreated, System.Data.ParameterDirection.Input);
                    await DB.ExecuteNonQuery();

                    // 7.	Mark the payments and charges that were allocated after the usual min date stamp (fiscal day end)
                    // but the transaction date is before the min date stamp (covered by above rule for cases where transaction still unallocated)
                    // Lets only mark off the payments (this should be fine since we did the charges before)
                    sql = "UPDATE SdTransactions SET Pastel_ExportID=" + exportID + " WHERE Pastel_ExportID IS NULL AND Cancel_transactionID IS NULL AND ExpenseTypeID IS NOT NULL AND DateEffective<=@Date "
                        + "AND SdTransactions.TransactionID IN (SELECT SxInvoiceTransaction.TransactionID FROM SxInvoiceTransaction WITH (NOLOCK) "
                        + "WHERE SxInvoiceTransaction.Pastel_ExportID IS NULL AND SxInvoiceTransaction.IsCancelled=" + DatabaseHandler.SQLBoolean(false) + " "
                        + "AND SxInvoiceTransaction.DateCreated<=@Date AND SxInvoiceTransaction.IsAllocated=" + DatabaseHandler.SQLBoolean(true) + " AND SxInvoiceTransaction.InvoiceID "
                        + "IN (SELECT SdInvoices.InvoiceID FROM SdInvoices WITH (NOLOCK) "
                        + "WHERE SdInvoices.Pastel_ExportID > 0 AND SdInvoices.Pastel_ExportID < " + exportID + "))";
                    DB.CreateCommand(sql, trans);
                    DB.SetCommandTimeout(0);
                    DB.AddParameter("@Date", System.Data.DbType.DateTime, pDateCreated, System.Data.ParameterDirection.Input);
                    await DB.ExecuteNonQuery();

                    //9.	Mark all payments that are before the input date and that were allocated after the min date, that were not part of rules 6 and 7
                    sql = "UPDATE SxInvoiceTransaction SET Pastel_ExportID=" + exportID + " WHERE Pastel_ExportID IS NULL AND IsCancelled=" + DatabaseHandler.SQLBoolean(false) + " "
                        + "AND DateCreated<=@Date AND IsAllocated=" + DatabaseHandler.SQLBoolean(true) + " AND SxInvoiceTransaction.TransactionID "
                        + "IN (SELECT SdTransactions.TransactionID FROM SdTransactions WITH (NOLOCK) "
                        + "WHERE (SdTransactions.Pastel_ExportID > 0) AND SdTransactions.ExpenseTypeID IS NOT NULL AND SdTransactions.Cancel_transactionID IS NULL) "
                        + "AND SxInvoiceTransaction.InvoiceID "
                        + "IN (SELECT SdInvoices.InvoiceID FROM SdInvoices WITH (NOLOCK) "
                        + "WHERE SdInvoices.Pastel_ExportID > 0 AND SdInvoices.Pastel_ExportID < " + exportID + ")";
                    DB.CreateCommand(sql, trans);
                    DB.SetCommandTimeout(0);
                    DB.AddParameter("@Date", System.Data.DbType.DateTime, pDateCreated, System.Data.ParameterDirection.Input);
                    await DB.ExecuteNonQuery();

                    // 10.	Mark stock received for export which are before the usual min date stamp (fiscal day end).
                    sql = "UPDATE SdlGoodsReceivedHeader SET Pastel_ExportID=" + exportID + " WHERE Pastel_ExportID IS NULL AND DateTimeReceived<=@Date AND SupplierID IS NOT NULL AND SupplierID <> " + SdlCache.ActiveVenue.AccountID;
                    DB.CreateCommand(sql, trans);
                    DB.SetCommandTimeout(0);
                    DB.AddParameter("@Date", System.Data.DbType.DateTime, pDateCreated, System.Data.ParameterDirection.Input);
                    await DB.ExecuteNonQuery();

                    // 11.	Mark stock returned for export which are before the usual min date stamp (fiscal day end).
                    sql = "UPDATE SdlGoodsReturnedDetail SET Pastel_ExportID=" + exportID + " WHERE Pastel_ExportID IS NULL AND DateReturned<=@Date";
                    DB.CreateCommand(sql, trans);
                    DB.SetCommandTimeout(0);
                    DB.AddParameter("@Date", System.Data.DbType.DateTime, pDateCreated, System.Data.ParameterDirection.Input);
                    await DB.ExecuteNonQuery();

                    //12. UPDATE ALL TAXES WITH NEW MAPPINGS
                    if (!setTaxTypeID(exportID, DB, trans, false, ref message))
                    {
                        throw new Exception("Could not save taxes");
                    }

                    // 13. Step to set the payment parents to nulls. This should be null else caused duplicates.
                    sql = "update X set Pastel_ExportID=0 "
                        + "from SxInvoiceTransaction X inner join SdTransactions T on X.TransactionID=T.TransactionID "
                        + "where X.IsCancelled=" + DatabaseHandler.SQLBoolean(false) + " and T.PaymentTypeID is not null "
                        + "and T.Cancel_TransactionID is null and X.InvoiceID in "
                        + "(select SxInvoiceTransaction.InvoiceID from SxInvoiceTransaction "
                        + "where SxInvoiceTransaction.IsCancelled=" + DatabaseHandler.SQLBoolean(false)
                        + " group by SxInvoiceTransaction.InvoiceID having COUNT(*) = 1)";
                    DB.CreateCommand(sql, trans);
                    DB.SetCommandTimeout(0);
                    await DB.ExecuteNonQuery();

                    // Finally close off the account
                    sql = "INSERT INTO SdlAccountingExports (AccountingExportID,DateClosed,UserID,OpenBalance,Sales,Payments,Expenses,CloseBalance,DateCreated) "
                        + "SELECT " + exportID + ",@Date," + pUserID + ",(SELECT ISNULL(CloseBalance,0) FROM SdlAccountingExports WITH (NOLOCK) WHERE AccountingExportID=" + (exportID - 1) + "),0,0,0,0,@DateCreated";
                    DB.CreateCommand(sql, trans);
                    DB.SetCommandTimeout(0);
                    DB.AddParameter("@Date", System.Data.DbType.DateTime, pDateCreated, System.Data.ParameterDirection.Input);
                    DB.AddParameter("@DateCreated", System.Data.DbType.DateTime, Infrastructure.Common.Utilities.Methods.GetCurrentDate(), System.Data.ParameterDirection.Input);
                    // Commit depends on exactly one header row being inserted; if the count is
                    // anything else, every stamp is rolled back.
                    result = (await DB.ExecuteNonQuery() == 1);

                    if (trans != null)
                    {
                        if (result)
                        {
                            trans.Commit();
                            CustomLogger.CreateLog(SdlCache.ActiveVenue.VenueID, LordaliaLogType.CashSales, "BackEnd COMMIT Close - " + "(" + exportID + ") " + pDateCreated);
                        }
                        else
                        {
                            trans.Rollback();
                            CustomLogger.CreateLog(SdlCache.ActiveVenue.VenueID, LordaliaLogType.CashSales, "BackEnd ROLLBACK Close - " + "(" + exportID + ") " + pDateCreated);
                        }
                    }
                }
                catch (Exception ex)
                {
                    // The Connection check avoids rolling back a transaction that was already
                    // committed or rolled back, since either one clears its connection.
                    if (trans?.Connection != null)
                    {
                        trans.Rollback();
                        CustomLogger.CreateLog(SdlCache.ActiveVenue.VenueID, LordaliaLogType.CashSales, "BackEnd CATCH ROLLBACK Close - " + "(" + exportID + ") " + pDateCreated, ex);
                    }
                    CustomLogger.CreateLog(SdlCache.ActiveVenue.VenueID, LordaliaLogType.CashSales, "", ex);
                    return false;
                }
                finally
                {
                    if (trans != null)
                    {
                        trans.Dispose();
                    }
                }
            }

            if (result)
            {
                // Balances are worked out outside the closing transaction. If this fails, the
                // close stays committed and the result is false; RecalcBalances can rebuild the
                // balances later.
                result = UpdateBalances(exportID);
            }

            return result;
        }

        /// <summary>
        /// This replays every batch from 1 upward and carries the running closing balance forward
        /// through pOpenBalance. It stops at the first batch that fails.
        /// </summary>
        public static async Task<bool> RecalcBalances()
        {
            int lastAcc = await GetLastAccountingID();
            decimal? open = null;
            for (int idx = 1; idx <= lastAcc; ++idx)
            {
                // After batch 1, open holds that batch's total. Each later batch then uses the
                // carried value instead of reading the stored CloseBalance of the batch before it.
                if (!UpdateBalances(idx, ref open))
                    return false;
            }

            return true;
        }

        public static bool UpdateBalances(int pExportID)
        {
            decimal? open = null;
            return UpdateBalances(pExportID, ref open);
        }

        public static bool UpdateBalances(int pExportID, ref decimal? pOpenBalance)
        {
            bool result = false;
            try
            {
                decimal totalCharge = GetCharges(pExportID);
                decimal totalPayment;
                decimal totalOther;
                // GetPayments also returns a second amount through totalOther, and GetOthers adds
                // to it. All three totals are simply summed, so any sign conventions come from
                // those methods.
                totalPayment = GetPayments(pExportID, out totalOther);
                totalOther += GetOthers(pExportID);

                // We need to prepend all the updates with some mild SQL to get the opening
                // balance - not sure how it works prviously without this bit
                string sql = "DECLARE @Open AS MONEY;";
                if (pOpenBalance.HasValue)
                {
                    // The invariant format keeps a decimal point in the SQL; a comma separator
                    // would break the statement.
                    sql += string.Format(CultureInfo.InvariantCulture, " SET @Open = {0};", pOpenBalance.Value);
                }
                else
                {
                    if (pExportID > 1)
                    {
                        sql += " SET @Open = (SELECT A.CloseBalance FROM SdlAccountingExports A WITH (NOLOCK) WHERE A.AccountingExportID = "
                        + (pExportID - 1) + ");";
                    }
                    else
                    {
                        // With no earlier batch there is no opening balance. An @Open of NULL
                        // would make CloseBalance NULL, but batch 1 takes the other branch below.
                        sql += " SET @Open = NULL;";
                    }
                }

                sql += " UPDATE SdlAccountingExports SET";
                if (pExportID == 1)
                {
                    // Batch 1 only sets CloseBalance to its own total and leaves Sales, Payments,
                    // Expenses and OpenBalance as the close inserted them.
                    sql += " CloseBalance=(" + (totalCharge + totalPayment + totalOther).ToString(CultureInfo.InvariantCulture) + ")";
                }
                else
                {
                    // The closing balance is the opening balance plus the net movement. For
                    // example, an @Open of 100 with 50 in charges, -30 in payments and 5 in other
                    // gives 125.
                    sql += " Sales=" + totalCharge.ToString(CultureInfo.InvariantCulture) + ",Payments=" + totalPayment.ToString(CultureInfo.InvariantCulture) + ",Expenses=" + totalOther.ToString(CultureInfo.InvariantCulture) + ",OpenBalance=@Open,CloseBalance=(@Open+" + (totalCharge + totalPayment + totalOther).ToString(CultureInfo.InvariantCulture) + ")";
                }

                sql += " WHERE AccountingExportID=" + pExportID;

                using (var DB = DatabaseHandler.GetDatabaseHandler(""))
                {
                    DB.CreateCommand(sql, null);
                    DB.SetCommandTimeout(0);
                    // .Result blocks this thread until the query finishes, because this method is
                    // synchronous.
                    result = (DB.ExecuteNonQuery().Result == 1);
                }

                // The carried value ignores the stored balances and just adds totals. A null input
                // starts from 0, so the first call carries only that batch's total.
                pOpenBalance = (pOpenBalance ?? 0) + (totalCharge + totalPayment + totalOther);
            }
            catch (Exception ex)
            {
                result = false;
                CustomLogger.CreateLog(SdlCache.ActiveVenue.VenueID, LordaliaLogType.CashSales, "", ex);
            }

            return result;
        }

        public static bool SetTaxTypeID(ref Infrastructure.Common.Structs.AccountingPostData pData, bool pUpdateTaxes, ref Newtonsoft.Json.Linq.JArray pObjList, ref string pMessage, bool pDoPost = true)
        {
            //First reload the taxes from sage if requested
            if (pUpdateTaxes)
            {
                if (!Taxes(ref pObjList, ref pMessage, pDoPost))
                {
                    return false;
                }
            }

            //now find the correct taxid
            var dataList = new System.Collections.Generic.List<Infrastructure.Common.Structs.AccountingLineItem>();
            foreach (var item in pData.LineItems)
            {
                var newObject = item;

                bool found = false;
                // For Pastel Evolution, a line with a tax ID of zero or less skips matching and
                // falls to the NONE branch below.
                if (!(SdlCache.ActiveVenue.AccountingSystem == (long)eAccountingSystem.PASTEL_EVOLUTION && item.TaxID <= 0)) //do not need any effort for pastel evo if tax is 0
                {
                    foreach (Newtonsoft.Json.Linq.JToken obj in pObjList)
                    {
                        if (SdlCache.ActiveVenue.AccountingSystem == (long)eAccountingSystem.PASTEL_EVOLUTION || SdlCache.ActiveVenue.AccountingSystem == (long)eAccountingSystem.SAGE)
                        {
                            int taxID = Convert.ToInt32(obj["TaxID"]);
                            // Rates from the list are stored as fractions and scaled to percent,
                            // so 0.15 becomes 15 before it is compared with TaxPerc. These are
                            // exact double comparisons.
                            double percentage = (double)(Convert.ToDecimal(obj["Percentage"]) * 100);
                            
                            if (taxID > 0)
                            {
                                if (SdhTaxes.GetTaxInfo(taxID).mRulePercentage == percentage)
                                {
                                    // A list entry whose rate equals its local tax rule is
                                    // negated, and from then on it is handled by the long-stay
                                    // branches below (taxID < 0).
                                    taxID = taxID * -1;
                                }
                            }
                            if ((taxID == item.TaxID || taxID * -1 == item.TaxID) && percentage == item.TaxPerc)
                            {
                                if (SdlCache.ActiveVenue.AccountingSystem == (long)eAccountingSystem.PASTEL_EVOLUTION)
                                {
                                    if (taxID > 0)
                                    {
                                        // A line with an expense type must match the expenses tax
                                        // code, and a line without one must not.
                                        if (item.ExpenseTypeID > 0 == (obj["InternalCode"].ToString() == SdlCache.ActiveVenue.PastelExpensesTaxItemCode))
                                        {
                                            if (item.IsAccom == (obj["InternalCode"].ToString() == SdlCache.ActiveVenue.PastelAccommodationTaxItemCode))
                                            {
                                                if (obj["InternalCode"].ToString() == SdlCache.ActiveVenue.PastelPurchasesTaxItemCode)
                                                {
                                                    //regular tax, but internalcode is equal to purchases tax code, so we continue searching.
                                                    continue;
                                                }
                                                else if (obj["InternalCode"].ToString() == SdlCache.ActiveVenue.PastelLongStayTaxItemCode)
                                                {
                                                    //should not be long stay, so keep searching
                                                    continue;
                                                }
                                                else
                                                {
                                                    //found correct tax linestye, proceeed to the last part of function to set the correct code and type
                                                }
                                            }
                                            else
                                            {
                                                //not an accom transaction, so keep searching
                                                continue;
                                            }
                                        }
                                        else
                                        {
                                            //a taxtype mismatch between expenses and normal charges, so continue
                                            continue;
                                        }
                                    }
                                    else
                                    {
                                        //if tax is less than zero we are dealing with a long stay transaction.
                                        if (taxID < 0 && item.IsAccom != (obj["InternalCode"].ToString() == SdlCache.ActiveVenue.PastelLongStayTaxItemCode))
                                        {
                                            //accom but not long stay
                                            continue;
                                        }
                                        else
                                        {
                                            //found correct tax linestye, proceeed to the last part of function to set the correct code and type
                                        }
                                    }
                                }
                                else if (SdlCache.ActiveVenue.AccountingSystem == (long)eAccountingSystem.SAGE)
                                {
                                    if (taxID > 0)
                                    {
                                        // This works the same way as the Pastel Evolution checks
                                        // above, but compares the numeric ID fields instead of the
                                        // internal codes.
                                        if (item.ExpenseTypeID > 0 == (Convert.ToInt64(obj["ID"]) == SdlCache.ActiveVenue.PastelExpensesTaxItemID))
                                        {
                                            if (item.IsAccom == (Convert.ToInt64(obj["ID"]) == SdlCache.ActiveVenue.PastelAccommodationTaxItemID))
                                            {
                                                if (Convert.ToInt64(obj["ID"]) == SdlCache.ActiveVenue.PastelPurchasesTaxItemID)
                                                {
                                                    //regular tax, but id is equal to purchases tax id, so we continue searching.
                                                    continue;
                                                }
                                                else if (Convert.ToInt64(obj["ID"]) == SdlCache.ActiveVenue.PastelLongStayTaxItemID)
                                                {
                                                    //should not be long stay, so keep searching
                                                    continue;
                                                }
                                                else
                                                {
                                                    //found correct tax linestye, proceeed to the last part of function to set the correct code and type
                                                }
                                            }
                                            else
                                            {
                                                //not an accom transaction, so keep searching
                                                continue;
                                            }
                                        }
                                        else
                                        {
                                            //a taxtype mismatch between expenses and normal charges, so continue
                                            continue;
                                        }
                                    }
                                    else
                                    {
                                        //if tax is less than zero we are dealing with a long stay transaction.
                                        if (taxID < 0 && item.IsAccom != (Convert.ToInt64(obj["ID"]) == SdlCache.ActiveVenue.PastelLongStayTaxItemID))
                                        {
                                            //accom but not long stay
                                            continue;
                                        }
                                    }
                                }

                                //otherwise found correct taxline item, so mark found as true, and set the tax type and tax type code
                                newObject.TaxID = taxID;
                                newObject.TaxTypeID = Convert.ToInt64(obj["ID"]);
                                newObject.TaxTypeCode = obj["InternalCode"].ToString();
                                found = true;
                                break;
                            }
                        }
                        else if ((double)(Convert.ToDecimal(obj["Percentage"]) * 100) == item.TaxPerc)
                        {
                            newObject.TaxTypeID = Convert.ToInt64(obj["ID"]);
                            newObject.TaxTypeCode = obj["InternalCode"].ToString();
                            newObject.TaxID = Convert.ToInt32(obj["TaxID"]);

                            if (SdlCache.ActiveVenue.AccountingSystem == (long)eAccountingSystem.FRESHBOOKS)
                            {
                                newObject.TaxTypeCode = obj["Name"].ToString();
                            }

                            found = true;
                            break;
                        }
                    }
                }
                else
                {
                    newObject.TaxTypeID = 0;
                    newObject.TaxTypeCode = "NONE";
                    found = true;
                }

                //code to use if the tax type was not found
                if (!found)
                {
                    // If nothing matched, this falls back to lookups by the line's own TaxID. It
                    // blocks on .Result.
                    newObject.TaxTypeID = getSageTaxID(item.TaxID).Result;
                    newObject.TaxTypeCode = getInternalCode(item.TaxID, "TaxID").Result;
                    newObject.TaxID = item.TaxID;
                    if (SdlCache.ActiveVenue.AccountingSystem == (long)eAccountingSystem.FRESHBOOKS)
                    {
                        Infrastructure.Common.Structs.TaxInfo info = SdhTaxes.GetTaxInfo(item.TaxID);
                        if (!string.IsNullOrEmpty(info.mName))
                        {
                            newObject.TaxTypeCode = info.mName + " - " + item.TaxPerc.ToString();
                        }
                    }

                    //if percentage is zero, set it to none no matter what
                    if (item.TaxPerc == 0)
                    {
                        newObject.TaxTypeCode = "NONE";
                    }
                }

                dataList.Add(newObject);
            }

            // One entry is added for each line item, so this check only catches a mismatch in
            // count.
            int length = pData.LineItems.Count;
            pData.LineItems = dataList;

            return (length == pData.LineItems.Count) ? true : false;
        }
    }
}
