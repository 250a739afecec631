/*
 * Turns goods-received credit notes into supplier credit-note JSON objects and, when posting,
 * sends them to the accounting web service and records each returned ID through addLink. It also
 * holds database routines that wipe or roll back export state, write the cached venue settings
 * back, stamp posting dates, save revenue-centre mappings and build SQL fragments that leave out
 * rows already mapped. SupplierCreditNotesNew first maps any missing purchase products, then
 * builds one object per credit note with one line per detail, and posts only after every object is
 * built. Nearly every method reads SdlCache.ActiveVenue, and ClearMBO sets it to null after a
 * successful reset. exludeUploaded and joinExludeUploaded depend on the mIsPost and mRePost flags.
 */
using Infrastructure.Common.Enums;
using Infrastructure.Common.Structs;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Data;
using System.Net.Http;
using System.Threading.Tasks;
using System.Timers;
using Logging;
using DatabaseHandlers.DatabaseInterface;
using DatabaseHandlers;
using Infrastructure.Common.Utilities;
using BelraBex;
using Newtonsoft.Json;
using System.Linq;

namespace BelraBex
{
    public partial class SdlAccountingExports
    {
        #region SupplierCreditNote
        /// <summary>
        /// With pDoPost false this only builds the credit-note objects into pObjList, as a preview.
        /// With pDoPost true it also posts them. Failures return false with pMessage set.
        /// Exceptions, including those raised through the blocking .Result lookups, are logged and
        /// also turned into false.
        /// </summary>
        public static bool SupplierCreditNotesNew(AccountingPostData pData, List<PastelMapping> pMappings, AccountingExportStruct pReportData, ref List<JObject> pObjList, out string pMessage, bool pDoPost = true)
        {
            pMessage = "";
            // Returning here leaves pObjList as the caller passed it, because the reset below has
            // not run yet.
            if (SdlCache.ActiveVenue.PastelExludeSuppliersGRVs)
            {
                return true;
            }
            JObject obj = new JObject();
            JObject transactionCreditNoteObj = new JObject();
            // From this point the caller's list is replaced, so anything it held is dropped on
            // every later path.
            pObjList = new List<JObject>();
            try
            {
                if (pDoPost)
                {
                    // Only when posting. If any mapping has a purchase product but neither a Guid
                    // nor a positive Pastel_InternalID, Products is run with its third argument
                    // true before any credit note is built.
                    if (pMappings.Exists(M => M.Purchase_ProductID > 0 && M.InternalGuid == System.Guid.Empty && M.Pastel_InternalID <= 0))
                    {
                        JArray jaPostingObjs = new JArray();
                        if (!Products(ref jaPostingObjs, ref pMessage, true))
                        {
                            pMessage = String.IsNullOrEmpty(pMessage) ? "Could not map GRV products" : pMessage;
                            return false;
                        }
                    }
                }
                for (int i = 0; i < pReportData.GRVCreditNotes.Count; i++)
                {
                    // A credit note with no Details produces no object and is skipped without
                    // error.
                    if (!SdlCache.ListIsNullOrEmpty(pReportData.GRVCreditNotes[i].Details))
                    {
                        transactionCreditNoteObj = new JObject();
                        transactionCreditNoteObj["OrderNumber"] = pReportData.GRVCreditNotes[i].Reference;
                        transactionCreditNoteObj["Date"] = pReportData.GRVCreditNotes[i].InvoiceDate;
                        // DueDate equals Date. Reference repeats OrderNumber, which holds the
                        // credit note's Reference, while the credit note's own OrderNumber goes
                        // into InvoiceNumber.
                        transactionCreditNoteObj["DueDate"] = transactionCreditNoteObj["Date"];
                        transactionCreditNoteObj["Reference"] = transactionCreditNoteObj["OrderNumber"];
                        transactionCreditNoteObj["InvoiceNumber"] = pReportData.GRVCreditNotes[i].OrderNumber;
                        // These lookups are async and are blocked on with .Result.
                        transactionCreditNoteObj["SupplierId"] = getSupplierInternalID(pReportData.GRVCreditNotes[i].SupplierID, pReportData.GRVCreditNotes[i].AccID).Result;
                        transactionCreditNoteObj["SupplierGuid"] = getInternalGUID("AccountID", pReportData.GRVCreditNotes[i].AccID.ToString(), true).Result;
                        transactionCreditNoteObj["SupplierName"] = pReportData.GRVCreditNotes[i].SupplierName;
                        transactionCreditNoteObj["AccountNumber"] = pReportData.GRVCreditNotes[i].SupplierCode;
                        // A non-empty SupplierCode replaces SupplierName, so the exported name is
                        // the supplier code whenever one exists.
                        if (!String.IsNullOrEmpty(transactionCreditNoteObj["AccountNumber"].ToString()))
                        {
                            transactionCreditNoteObj["SupplierName"] = transactionCreditNoteObj["AccountNumber"];
                        }
                        transactionCreditNoteObj["DeliveryFee"] = pReportData.GRVCreditNotes[i].DeliveryFee;
                        transactionCreditNoteObj["Discount"] = pReportData.GRVCreditNotes[i].Discount;
                        // Looks up an existing ID for this Reference and CreditnoteID through
                        // getSageID.
                        Int64 supCredNotetID = getSageID(pReportData.GRVCreditNotes[i].Reference, "OrderNumber", pReportData.GRVCreditNotes[i].CreditnoteID).Result;
                        // A note is built when previewing, when AccountingSystem is not 1, or when
                        // no positive ID was found. When posting with AccountingSystem 1, a note
                        // that already has an ID is skipped, so it is not posted twice.
                        if (pDoPost == false || SdlCache.ActiveVenue.AccountingSystem != 1 || supCredNotetID <= 0)
                        {
                            // Carries the found ID, or 0 when the lookup gave 0 or less.
                            transactionCreditNoteObj["ID"] = (supCredNotetID > 0 ? supCredNotetID : 0);
                            transactionCreditNoteObj["InternalGuid"] = getInternalGuid(pReportData.GRVCreditNotes[i].Reference, "OrderNumber").Result;
                            // Inclusive is true because the line totals below are given
                            // tax-inclusive.
                            transactionCreditNoteObj["Inclusive"] = true;
                            transactionCreditNoteObj["CreditNoteID"] = pReportData.GRVCreditNotes[i].CreditnoteID;
                            JArray jaltCredNoteLines = new JArray();
                            for (int j = 0; j < pReportData.GRVCreditNotes[i].Details.Count; j++)
                            {
                                // Matches details to mappings by Purchase_ProductID. A detail
                                // whose ProductID is 0 or less matches nothing. When several
                                // mappings match, only the first is used.
                                List<PastelMapping> mappings = (from M in pMappings where pReportData.GRVCreditNotes[i].Details[j].ProductID > 0 ? M.Purchase_ProductID == pReportData.GRVCreditNotes[i].Details[j].ProductID : false select M).ToList();
                                if (SdlCache.ListIsNullOrEmpty(mappings))
                                {
                                    pMessage = "Could not post data, GlAccount not mapped to accounting system";
                                    return false;
                                }
                                // The exclusive total is UnitPrice times the net units plus the
                                // line Discount, so the sign of Discount decides whether it raises
                                // or lowers the total. Example: 10 × (5 received − 2 returned) +
                                // (−3) = 27.
                                decimal linetTotalExcl = (pReportData.GRVCreditNotes[i].Details[j].UnitPrice * (pReportData.GRVCreditNotes[i].Details[j].UnitsReceived - pReportData.GRVCreditNotes[i].Details[j].UnitsReturned)) + pReportData.GRVCreditNotes[i].Details[j].Discount;
                                // The inclusive total is computed from the unrounded exclusive
                                // value. The rate is worked out as a double and then cast to
                                // decimal. Example: 27 at 15% gives 27 × 1.15 = 31.05.
                                decimal lineTotalIncl = linetTotalExcl * (decimal)((100.0 + pReportData.GRVCreditNotes[i].Details[j].TaxPercentage) / 100);
                                // Both totals are rounded to cents, with halves going away from
                                // zero, so 31.045 becomes 31.05.
                                lineTotalIncl = Math.Round(lineTotalIncl, 2, MidpointRounding.AwayFromZero);
                                linetTotalExcl = Math.Round(linetTotalExcl, 2, MidpointRounding.AwayFromZero);
                                obj = new JObject();
                                // Each detail becomes one line with Quantity 1 and unit prices
                                // equal to the line totals, so the unit counts themselves are not
                                // sent.
                                obj["LineType"] = 1;
                                obj["Description"] = mappings[0].GLAccountDescription;
                                obj["Quantity"] = 1;
                                obj["SelectionId"] = mappings[0].Pastel_InternalID;
                                obj["SelectionGuid"] = mappings[0].InternalGuid;
                                obj["GLAccount"] = mappings[0].GLAccount;
                                obj["Total"] = lineTotalIncl;
                                obj["UnitPriceInclusive"] = obj["Total"];
                                obj["Exclusive"] = linetTotalExcl;
                                obj["UnitPriceExclusive"] = obj["Exclusive"];
                                // Tax is the difference of the two rounded totals, so Exclusive +
                                // Tax always equals Total exactly.
                                obj["Tax"] = (lineTotalIncl - linetTotalExcl);
                                // These defaults describe a zero-tax line. They stay in place
                                // unless the tax is positive.
                                obj["TaxPercentageNonDivided"] = 0;
                                obj["TaxPercentage"] = 0;
                                obj["TaxTypeId"] = SdlCache.ActiveVenue.PastelZeroTaxItemID;
                                obj["TaxTypeCode"] = "NONE";
                                obj["TaxID"] = -1;
                                // When tax is zero or negative the line keeps the zero-tax
                                // defaults. Example: an exclusive total of −10 at 15% gives tax
                                // −1.5, so the line is still marked NONE.
                                if (((decimal)obj["Tax"]) > 0)
                                {
                                    obj["TaxPercentageNonDivided"] = pReportData.GRVCreditNotes[i].Details[j].TaxPercentage;
                                    // The rate is sent two ways: TaxPercentageNonDivided keeps 15,
                                    // while TaxPercentage holds the fraction 0.15.
                                    obj["TaxPercentage"] = pReportData.GRVCreditNotes[i].Details[j].TaxPercentage / 100.0;
                                    obj["TaxID"] = SdlCache.ActiveVenue.PastelSupplierTaxID;
                                    // The tax type is chosen from the supplier tax type ID and
                                    // this line's rate. Both calls block synchronously.
                                    obj["TaxTypeId"] = getTaxTypeID(getSupplierTaxTypeID().Result, Convert.ToDouble(obj["TaxPercentageNonDivided"]));
                                    obj["TaxTypeCode"] = SdlCache.ActiveVenue.PastelPurchasesTaxItemCode;
                                }
                                jaltCredNoteLines.Add(obj);
                            }
                            transactionCreditNoteObj["Lines"] = jaltCredNoteLines;
                            // Only notes that passed the check above reach pObjList, and only
                            // those are posted below.
                            pObjList.Add(transactionCreditNoteObj);
                        }
                    }
                }
                // With AccountingSystem 2, or when previewing, the built objects are only returned
                // through pObjList and nothing is sent.
                if (pDoPost && SdlCache.ActiveVenue.AccountingSystem != 2)
                {
                    foreach (var jo in pObjList)
                    {
                        string respStr = "";
                        // Objects are posted one at a time in list order. The first failure stops
                        // the loop, and notes already posted and linked before it stay that way.
                        if (!getWebResponse("SupplierInvoice/Save", fixSageQTYBug(jo), ref respStr, pData.ExportID, false))
                        {
                            pMessage = respStr;
                            return false;
                        }
                        // The response must carry a numeric ID. If it does not, the cast below
                        // throws and the catch block returns false.
                        transactionCreditNoteObj = JObject.Parse(respStr);
                        // Records the ID returned by the service against the note's OrderNumber
                        // and CreditNoteID.
                        AddLinkStruct ls = initStruct();
                        ls.UpdateFieldName = "Pastel_InternalID";
                        ls.Pastel_InternalID = (Int64)transactionCreditNoteObj["ID"];
                        ls.OrderNumber = jo["OrderNumber"].ToString();
                        ls.GRV_CreditNoteID = (int)jo["CreditNoteID"];
                        if (!addLink(ls))
                        {
                            pMessage = "Could not map object";
                            return false;
                        }
                    }
                }
            }
            catch (Exception e)
            {
                // Any exception message becomes pMessage, and the full exception goes to the log.
                pMessage = e.Message;
                CustomLogger.CreateLog(SdlCache.ActiveVenue.VenueID, LordaliaLogType.Sage, "", e);
                return false;
            }
            return true;
        }
        #endregion SupplierCreditNote

        #region BankTransactions
        /// <summary>
        /// Always returns a new, empty list.
        /// </summary>
        public static List<BankTransaction> GetBankTransactions()
        {
            //pastel does not have a bank tran scenario...
            //but need this function to compile
            return new List<BankTransaction>();
        }
        #endregion 

        #region Clean Up For Pastel
        /// <summary>
        /// All of the statements run inside one transaction, so either every reset applies or none
        /// does. The venue update and the table updates have no WHERE clause, so they change every
        /// row, not only the active venue. Afterwards the cached venue is set to null, and it has
        /// to be loaded again before the other methods can use it.
        /// </summary>
        public static async Task ClearMBO() //resets posted flag and deletes generated transactions in the db
        {
            try
            {
                using (var DB = DatabaseHandler.GetDatabaseHandler(""))
                {
                    var tran = await DB.BeginTransaction();
                    try
                    {
                        string sql = "UPDATE SdVenues SET PastelCompanyID = NULL,PastelCreateItemID = NULL,PastelCashSaleID = NULL,PastelSupplierItemID = NULL,PastelCustomerCatCash = NULL,PastelCustomerCatGuest = NULL,"
                            + "PastelCustomerCatCompany = NULL,PastelGuestControlID = NULL,PastelZeroTaxItemID = NULL,PastelAccommodationTaxItemID = NULL,"
                            + "PastelCashSaleGuid= NULL,PastelCreateItemGuid= NULL,PastelSupplierItemGuid= NULL,PastelDebtorControlGuid= NULL,PastelAccommodationTaxItemCode= NULL,PastelPayoutSuppAccountID= NULL,"
                            + "PastelSupDiscID= NULL,PastelDeliveryID= NULL,PastelSupDiscGuid= NULL,PastelDeliveryGuid= NULL,PastelDepositID= NULL,"
                            + "PastelDepositGuid= NULL,PastelRCDepositID= NULL,PastelCatDeposit= NULL,AccountingAnalysisTypeID= NULL,"
                            + "PastelPurchasesTaxItemCode= NULL,PastelPurchasesTaxItemID=NULL,PastelLongStayTaxItemCode=NULL,PastelLongStayTaxItemID=NULL,"
                            + "PastelExpensesTaxItemCode=NULL,PastelExpensesTaxItemID=NULL";
                        DB.CreateCommand(sql, tran);
                        DB.SetCommandTimeout(0);
                        await DB.ExecuteNonQuery();
                        sql = "UPDATE SdTransactions SET TaxTypeID = NULL, Pastel_ExportID = NULL";
                        DB.CreateCommand(sql, tran);
                        DB.SetCommandTimeout(0);
                        await DB.ExecuteNonQuery();
                        sql = "UPDATE SxInvoiceTransaction SET Pastel_ExportID = NULL";
                        DB.CreateCommand(sql, tran);
                        DB.SetCommandTimeout(0);
                        await DB.ExecuteNonQuery();
                        sql = "UPDATE SdlGoodsReceivedHeader SET Pastel_ExportID = NULL";
                        DB.CreateCommand(sql, tran);
                        DB.SetCommandTimeout(0);
                        await DB.ExecuteNonQuery();
                        sql = "UPDATE SdlGoodsReturnedDetail SET Pastel_ExportID = NULL";
                        DB.CreateCommand(sql, tran);
                        DB.SetCommandTimeout(0);
                        await DB.ExecuteNonQuery();
                        sql = "UPDATE SdInvoices SET Pastel_ExportID = NULL";
                        DB.CreateCommand(sql, tran);
                        DB.SetCommandTimeout(0);
                        await DB.ExecuteNonQuery();
                        // Deleting every mapping row means later exports find no existing IDs or
                        // Guids and treat every record as new.
                        sql = "DELETE FROM SdlPastelMappings";
                        DB.CreateCommand(sql, tran);
                        DB.SetCommandTimeout(0);
                        await DB.ExecuteNonQuery();
                        sql = "DELETE FROM SdlAccountingExports";
                        DB.CreateCommand(sql, tran);
                        DB.SetCommandTimeout(0);
                        await DB.ExecuteNonQuery();
                        sql = "UPDATE SdlMonthEnds SET DateExported = NULL, DepStillToAllocate = null";
                        DB.CreateCommand(sql, tran);
                        DB.SetCommandTimeout(0);
                        await DB.ExecuteNonQuery();
                        sql = "UPDATE SdSalesRecon SET DateExported = NULL, DepStillToAllocate = null";
                        DB.CreateCommand(sql, tran);
                        DB.SetCommandTimeout(0);
                        await DB.ExecuteNonQuery();
                        // Committing only after the last statement succeeds keeps the reset
                        // all-or-nothing.
                        tran.Commit();
                    }
                    catch (Exception)
                    {
                        // Rolls back, then rethrows so the outer catch logs the error and wraps
                        // it.
                        if (tran != null) tran.Rollback();
                        throw;
                    }
                    finally
                    {
                        if (tran != null) tran.Dispose();
                    }
                }
                // The cache is cleared only after a successful commit. On failure the old venue
                // settings stay cached.
                SdlCache.ActiveVenue = null;
            }
            catch (Exception e)
            {
                CustomLogger.CreateLog(SdlCache.ActiveVenue.VenueID, LordaliaLogType.Sage, "", e);
                // Callers see a wrapping exception, with the original error kept as its inner
                // exception.
                throw new Exception("Could not update export info", e);
            }
        }

        /// <summary>
        /// Reverses only the most recent export, the one with the highest AccountingExportID, and
        /// returns that ID. If no positive ID is read, nothing is changed and the transaction is
        /// disposed uncommitted. Unlike ClearMBO, this leaves the mappings, the venue settings and
        /// the month-end and sales-recon dates alone.
        /// </summary>
        public static async Task<int> ClearLastExport(int pActiveUserID = -1)
        {
            int exportID = -1;
            string sql = "";
            System.Data.Common.DbTransaction trans = null;
            try
            {
                using (var DB = DatabaseHandler.GetDatabaseHandler(""))
                {
                    trans = await DB.BeginTransaction();
                    sql = "SELECT MAX(AccountingExportID) FROM SdlAccountingExports WITH (NOLOCK)";
                    DB.CreateCommand(sql, trans);

                    using (System.Data.Common.DbDataReader SQLdta = await DB.ExecuteReader(true))
                    {
                        // MAX returns one row at most, so at most one value is read.
                        if (await SQLdta.ReadAsync())
                        {
                            exportID = await DB.SQLGetId(SQLdta, 0);
                        }
                    }

                    if (exportID > 0)
                    {
                        if (exportID == 1) //first export: clear all export links
                        {
                            // When the highest ID is 1, every link is cleared without a WHERE
                            // clause, and every export row is deleted as well.
                            sql = "UPDATE SdTransactions SET TaxTypeID = NULL, Pastel_ExportID = NULL;";
                            sql += "UPDATE SxInvoiceTransaction SET Pastel_ExportID = NULL;";
                            sql += "UPDATE SdlGoodsReceivedHeader SET Pastel_ExportID = NULL;";
                            sql += "UPDATE SdlGoodsReturnedDetail SET Pastel_ExportID = NULL;";
                            sql += "UPDATE SdInvoices SET Pastel_ExportID = NULL;";
                            sql += "DELETE FROM SdlAccountingExports;";
                            DB.CreateCommand(sql, trans);
                            DB.SetCommandTimeout(0);
                            // The batch is committed only when the database reports that at least
                            // one row was affected. Otherwise it is rolled back and the rollback
                            // is logged.
                            if (await DB.ExecuteNonQuery() > 0 && trans != null)
                            {
                                CustomLogger.CreateLog(SdlCache.ActiveVenue.VenueID, LordaliaLogType.Information, "Close=" + exportID.ToString() + " Commit");
                                // The user activity is recorded only when a positive user ID was
                                // passed, and it is written before the commit.
                                if (pActiveUserID > 0) await SdlActivityLog.AddActivity("User reversed accounting close", ActivityCategory.Finalization, -1, pActiveUserID);
                                trans.Commit();
                            }
                            else
                            {
                                CustomLogger.CreateLog(SdlCache.ActiveVenue.VenueID, LordaliaLogType.Information, "Close=" + exportID.ToString() + " Rollback");
                                trans.Rollback();
                            }
                        }
                        else //only clear the links of the last export
                        {
                            // Every statement is limited to this export. Example: with exportID 7,
                            // each table clears only rows where Pastel_ExportID=7 and export row 7
                            // is deleted, so earlier exports keep their links.
                            sql = "UPDATE SdTransactions SET TaxTypeID = NULL, Pastel_ExportID = NULL WHERE Pastel_ExportID=" + exportID.ToString() + ";";
                            sql += "UPDATE SxInvoiceTransaction SET Pastel_ExportID = NULL WHERE Pastel_ExportID=" + exportID.ToString() + ";";
                            sql += "UPDATE SdlGoodsReceivedHeader SET Pastel_ExportID = NULL WHERE Pastel_ExportID=" + exportID.ToString() + ";";
                            sql += "UPDATE SdlGoodsReturnedDetail SET Pastel_ExportID = NULL WHERE Pastel_ExportID=" + exportID.ToString() + ";";
                            sql += "UPDATE SdInvoices SET Pastel_ExportID = NULL WHERE Pastel_ExportID=" + exportID.ToString() + ";";
                            sql += "DELETE FROM SdlAccountingExports WHERE AccountingExportID=" + exportID.ToString() + ";";
                            DB.CreateCommand(sql, trans);
                            DB.SetCommandTimeout(0);
                            if (await DB.ExecuteNonQuery() > 0 && trans != null)
                            {
                                CustomLogger.CreateLog(SdlCache.ActiveVenue.VenueID, LordaliaLogType.Information, "Close=" + exportID.ToString() + " Commit");
                                if (pActiveUserID > 0) await SdlActivityLog.AddActivity("User reversed accounting close", ActivityCategory.Finalization, -1, pActiveUserID);
                                trans.Commit();
                            }
                            else
                            {
                                CustomLogger.CreateLog(SdlCache.ActiveVenue.VenueID, LordaliaLogType.Information, "Close=" + exportID.ToString() + " Rollback");
                                trans.Rollback();
                            }
                        }
                    }
                }
            }
            catch (Exception e)
            {
                CustomLogger.CreateLog(SdlCache.ActiveVenue.VenueID, LordaliaLogType.Sage, "", e);
                // Any failure is logged and rethrown inside a wrapping exception, with the
                // original as its inner exception.
                throw new Exception("Could not remove last export", e);
            }
            finally
            {
                if (trans != null)
                    trans.Dispose();
            }
            // Returns the targeted export ID even when the batch was rolled back, or −1 when
            // nothing was found.
            return exportID;
        }

        /// <summary>
        /// Does nothing when no venue is cached. Unlike ClearMBO, it writes only the active venue's
        /// row, and it runs without a transaction as a single UPDATE.
        /// </summary>
        private static async Task saveVenueDetail()//saves all venue settings from the local cache into the database
        {
            if (SdlCache.ActiveVenue != null)
            {
                string sql = "";
                try
                {
                    // ID columns go through SQLSetIDLongStr, text codes go through SQLString, and
                    // Guid values are written as quoted strings.
                    sql = "UPDATE SdVenues "
                        + "SET PastelCashSaleID=" + DBUtils.SQLSetIDLongStr(SdlCache.ActiveVenue.PastelCashSaleID)
                        + ",PastelCreateItemID=" + DBUtils.SQLSetIDLongStr(SdlCache.ActiveVenue.PastelCreateItemID)
                        + ",PastelSupplierItemID=" + DBUtils.SQLSetIDLongStr(SdlCache.ActiveVenue.PastelSupplierItemID)
                        + ",PastelCustomerCatCash=" + DBUtils.SQLSetIDLongStr(SdlCache.ActiveVenue.PastelCustomerCatCash)
                        + ",PastelCustomerCatGuest=" + DBUtils.SQLSetIDLongStr(SdlCache.ActiveVenue.PastelCustomerCatGuest)
                        + ",PastelCustomerCatCompany=" + DBUtils.SQLSetIDLongStr(SdlCache.ActiveVenue.PastelCustomerCatCompany)
                        + ",PastelGuestControlID=" + DBUtils.SQLSetIDLongStr(SdlCache.ActiveVenue.PastelGuestControlID)
                        + ",PastelZeroTaxItemID=" + DBUtils.SQLSetIDLongStr(SdlCache.ActiveVenue.PastelZeroTaxItemID)
                        + ",PastelAccommodationTaxItemID=" + DBUtils.SQLSetIDLongStr(SdlCache.ActiveVenue.PastelAccommodationTaxItemID)
                        + ",PastelPayoutSuppAccountID=" + DBUtils.SQLSetIDLongStr(SdlCache.ActiveVenue.PastelPayoutSuppAccountID)
                        + ",PastelSupDiscID=" + DBUtils.SQLSetIDLongStr(SdlCache.ActiveVenue.PastelSupDiscID)
                        + ",PastelDeliveryID=" + DBUtils.SQLSetIDLongStr(SdlCache.ActiveVenue.PastelDeliveryID)
                        + ",PastelDepositID=" + DBUtils.SQLSetIDLongStr(SdlCache.ActiveVenue.PastelDepositID)
                        + ",PastelCatDeposit=" + DBUtils.SQLSetIDLongStr(SdlCache.ActiveVenue.PastelCatDeposit)
                        + ",PastelRCDepositID=" + DBUtils.SQLSetIDLongStr(SdlCache.ActiveVenue.PastelRCDepositID)
                        + ",PastelCashSaleGuid='" + SdlCache.ActiveVenue.PastelCashSaleGuid.ToString() + "'"
                        + ",PastelCreateItemGuid='" + SdlCache.ActiveVenue.PastelCreateItemGuid.ToString() + "'"
                        + ",PastelSupplierItemGuid='" + SdlCache.ActiveVenue.PastelSupplierItemGuid.ToString() + "'"
                        + ",PastelDebtorControlGuid='" + SdlCache.ActiveVenue.PastelDebtorControlGuid.ToString() + "'"
                        + ",PastelAccommodationTaxItemCode=" + DBUtils.SQLString(SdlCache.ActiveVenue.PastelAccommodationTaxItemCode, true)
                        + ",PastelSupDiscGuid='" + SdlCache.ActiveVenue.PastelSupDiscGuid.ToString() + "'"
                        + ",PastelDeliveryGuid='" + SdlCache.ActiveVenue.PastelDeliveryGuid.ToString() + "'"
                        + ",PastelDepositGuid='" + SdlCache.ActiveVenue.PastelDepositGuid.ToString() + "'"
                        + ",AccountingAnalysisTypeID=" + DBUtils.SQLString(SdlCache.ActiveVenue.AccountingAnalysisTypeID, true)
                        + ",PastelPurchasesTaxItemCode=" + DBUtils.SQLString(SdlCache.ActiveVenue.PastelPurchasesTaxItemCode, true)
                        + ",PastelPurchasesTaxItemID=" + DBUtils.SQLSetIDLongStr(SdlCache.ActiveVenue.PastelPurchasesTaxItemID)
                        + ",PastelLongStayTaxItemCode=" + DBUtils.SQLString(SdlCache.ActiveVenue.PastelLongStayTaxItemCode, true)
                        + ",PastelLongStayTaxItemID=" + DBUtils.SQLSetIDLongStr(SdlCache.ActiveVenue.PastelLongStayTaxItemID)
                        + ",PastelExpensesTaxItemCode=" + DBUtils.SQLString(SdlCache.ActiveVenue.PastelExpensesTaxItemCode, true)
                        + ",PastelExpensesTaxItemID=" + DBUtils.SQLSetIDLongStr(SdlCache.ActiveVenue.PastelExpensesTaxItemID)
                        + " WHERE VenueID=" + SdlCache.ActiveVenue.VenueID.ToString();
                    using (var DB = DatabaseHandler.GetDatabaseHandler(""))
                    {
                        DB.CreateCommand(sql);
                        DB.SetCommandTimeout(0);
                        await DB.ExecuteNonQuery();
                    }
                }
                catch (Exception e)
                {
                    CustomLogger.CreateLog(SdlCache.ActiveVenue.VenueID, LordaliaLogType.Sage, "", e);
                    // Errors are logged, then rethrown wrapped, so callers know the settings were
                    // not saved.
                    throw new Exception("Could not update venue info", e);
                }
            }
        }

        /// <summary>
        /// pExportID is read as a different key depending on the accounting type: an export ID for
        /// Pos, a SalesReconID for Finalization and a MonthEndID for MonthEnd.
        /// </summary>
        public static async Task SavePostingDate(int pExportID, ReportAccountingType pAccountingType)
        {
            string sql = "";
            try
            {
                switch (pAccountingType)
                {
                    case ReportAccountingType.Pos:
                        sql = "UPDATE SdlAccountingExports SET DateExported=@DatePosted WHERE AccountingExportID=" + pExportID.ToString();
                        break;
                    case ReportAccountingType.Finalization:
                        sql = "UPDATE SdSalesRecon SET DateExported=@DatePosted WHERE SalesReconID=" + pExportID.ToString();
                        break;
                    case ReportAccountingType.MonthEnd:
                        sql = "UPDATE SdlMonthEnds SET DateExported=@DatePosted WHERE MonthEndID=" + pExportID.ToString();
                        break;
                }
                using (var DB = DatabaseHandler.GetDatabaseHandler(""))
                {
                    DB.CreateCommand(sql);
                    DB.SetCommandTimeout(0);
                    // The posting date is the value from Methods.GetCurrentDate, passed as a
                    // parameter rather than put into the SQL text.
                    DB.AddParameter("@DatePosted", DbType.DateTime, Methods.GetCurrentDate(), ParameterDirection.Input);
                    await DB.ExecuteNonQuery();
                }
            }
            catch (Exception e)
            {
                CustomLogger.CreateLog(SdlCache.ActiveVenue.VenueID, Infrastructure.Common.Enums.LordaliaLogType.Sage, "", e);
                throw new Exception("Could not update export info", e);
            }
        }
        #endregion Clean Up For Pastel

        //save the active venue's Analysis Category Mappings
        public static bool SaveAnalysisMappings(List<AnalysisCategory> pMappings, int pAccountingSystem, out string pMessage)
        {
            // A null or empty list returns true and saves nothing.
            Boolean success = true;
            pMessage = String.Empty;
            if (!SdlCache.ListIsNullOrEmpty(pMappings))
            {
                // Revenue-centre codes are saved first, blocking, before any links are written.
                SdlGLCode.SaveRevenueCentreCodes(pMappings).Wait();
                // Links are written only for AccountingSystem 1 or 2. For other values only the
                // revenue-centre codes are saved.
                if (SdlCache.ActiveVenue.AccountingSystem == 2 || SdlCache.ActiveVenue.AccountingSystem == 1)
                {
                    for (int j = 0; j < pMappings.Count; j++)
                    {
                        AddLinkStruct ls = initStruct();
                        // A Guid takes precedence over a numeric ID. Guid.Parse throws on a
                        // malformed string, and that exception is not caught here.
                        if (!String.IsNullOrEmpty(pMappings[j].InternalGUID))
                        {
                            ls.InternalGuid = System.Guid.Parse(pMappings[j].InternalGUID);
                            ls.UpdateFieldName = "InternalGuid";
                        }
                        else if (pMappings[j].ID > 0)
                        {
                            ls.Pastel_InternalID = pMappings[j].ID;
                            ls.UpdateFieldName = "Pastel_InternalID";
                        }
                        else
                        {
                            // A mapping with neither a Guid nor a positive ID has its existing
                            // link removed, if one exists, and is then skipped.
                            if (DBUtils.Exists("SdlPastelMappings", " WHERE PosRevenueID=" + pMappings[j].PosRevenueID.ToString()).Result)
                            {
                                removeRevCentreLink(pMappings[j].PosRevenueID).Wait();
                            }
                            continue;
                        }
                        ls.PosRevenueID = pMappings[j].PosRevenueID;
                        // The mapping's Description is what gets stored as the GLAccount.
                        ls.GLAccount = pMappings[j].Description;
                        // A failed link does not stop the loop. The remaining mappings are still
                        // processed and the method returns false at the end.
                        if (!addLink(ls))
                        {
                            pMessage = "Could not map AnalysisCategory object"; success = false;
                        }
                    }
                }
            }
            return success;
        }

        /// <summary>
        /// Returns the Pastel_InternalID of a mapping row whose taxID equals the venue's
        /// PastelSupplierTaxID. It returns 0 when there is no such row, and also when an error
        /// occurs, because errors are logged and swallowed.
        /// </summary>
        public static async Task<Int64> getSupplierTaxTypeID()
        {
            Int64 id = 0;
            try
            {
                string sql = "SELECT TOP 1 SdlPastelMappings.Pastel_InternalID FROM SdlPastelMappings WITH (NOLOCK) WHERE SdlPastelMappings.taxID=" + SdlCache.ActiveVenue.PastelSupplierTaxID.ToString();
                using (var DB = DatabaseHandler.GetDatabaseHandler(""))
                {
                    DB.CreateCommand(sql);
                    using (var SQLdta = await DB.ExecuteReader(true))
                    {
                        if (await SQLdta.ReadAsync())
                        {
                            id = await DB.SQLGetLongId(SQLdta, 0);
                        }
                    }
                }
            }
            catch (Exception e)
            {
                CustomLogger.CreateLog(SdlCache.ActiveVenue.VenueID, LordaliaLogType.Sage, "", e);
            }
            return id;
        }

        /// <summary>
        /// Builds a SQL fragment that keeps only source rows with no mapping row yet. It returns an
        /// empty string when not posting or when reposting, so the query then includes rows that
        /// were already uploaded. The fragment starts with AND, so it must follow an existing WHERE
        /// clause. Example: ("PosRevenueID", "R.ID") gives " AND NOT EXISTS(SELECT ... WHERE
        /// SdlPastelMappings.PosRevenueID=R.ID)".
        /// </summary>
        private static string exludeUploaded(string pFieldName, string pCompareField, string pField2Name = "", string pCompareField2 = "")
        {
            if (!mIsPost) return "";
            if (mRePost) return "";
            string where = "";
            // The column selected inside NOT EXISTS does not change the result. Only whether a
            // matching row exists matters.
            if (SdlCache.ActiveVenue.AccountingSystem == 2)
            {
                where = " AND NOT EXISTS(SELECT SdlPastelMappings.InternalGUID FROM SdlPastelMappings WITH (NOLOCK) WHERE SdlPastelMappings." + pFieldName + "=" + pCompareField;
            }
            else
            {
                where = " AND NOT EXISTS(SELECT SdlPastelMappings.Pastel_InternalID FROM SdlPastelMappings WITH (NOLOCK) WHERE SdlPastelMappings." + pFieldName + "=" + pCompareField;
            }
            // The optional second condition is added only when both its field name and its value
            // are non-empty.
            if (!String.IsNullOrEmpty(pField2Name) && !String.IsNullOrEmpty(pCompareField2))
            {
                where += " AND SdlPastelMappings." + pField2Name + (pCompareField2.Trim().ToUpper() == "NULL" ? " IS " : "=") + pCompareField2;
            }
            where += ")";
            return where;
        }
        /// <summary>
        /// Does the same exclusion as a left join in which only rows with no mapping survive. The
        /// fragment contains its own WHERE, so the caller must not add another WHERE before it. It
        /// returns an empty string under the same mIsPost and mRePost conditions as exludeUploaded.
        /// </summary>
        private static string joinExludeUploaded(string pFieldName, string pCompareField)
        {
            if (!mIsPost) return "";
            if (mRePost) return "";
            string join = "";
            if (SdlCache.ActiveVenue.AccountingSystem == 2)
                join = "LEFT JOIN SdlPastelMappings ON SdlPastelMappings." + pFieldName + "=" + pCompareField + " WHERE SdlpastelMappings." + pFieldName + " IS NULL";
            else
                join = "LEFT JOIN SdlPastelMappings ON SdlPastelMappings." + pFieldName + "=" + pCompareField + " WHERE SdlpastelMappings." + pFieldName + " IS NULL";
            return join;
        }
    }
}
