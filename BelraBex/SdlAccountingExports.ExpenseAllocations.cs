/*
 * Collects allocated invoice-transaction expense lines for an export window, enriches them with
 * accounting mappings and GL codes, and sends them to the accounting service as customer
 * adjustments. ExpenseAllocations runs one SQL batch that fills a temporary table, updates it in
 * several steps and reads it back into a list of JObjects. PostExpenseAllocations takes that list,
 * posts each object and records the returned ID as a mapping linked to the transaction. The calls
 * go in that order, with the second receiving the list the first built. Both methods log any
 * exception and return false.
 */
using Newtonsoft.Json.Linq;
using Infrastructure.Common;
using Infrastructure.Common.Enums;
using System.Data;
using Logging;
using DatabaseHandlers.DatabaseInterface;
using System;
using System.Collections.Generic;
using DatabaseHandlers;

namespace BelraBex
{
    public partial class SdlAccountingExports
    {
        /// <summary>
        /// Returns true with pObjList filled, or false after logging an exception; pMessage is
        /// always left empty here.
        /// </summary>
        public static bool ExpenseAllocations(bool pDoPost, ref List<JObject> pObjList, int pStartExportID, int pExportID, out string pMessage, int pAccountID = -1)
        {
            // Stores the post flag in the static mIsPost, which is shared across the partial
            // class, before any query runs.
            mIsPost = pDoPost;
            pMessage = "";
            var Obj = new JObject();
            // The caller's list is replaced, so anything it held before is discarded.
            pObjList = new List<JObject>();
            string aSQL = "";
            try
            {
                // Shared table names come from the cache and are spliced into the SQL as text.
                string mEmployeesTable = SdlCache.GetSharedTableName("SdContacts");
                string mAccountsTable = SdlCache.GetSharedTableName("SdAccounts");
                // Each CAST(NULL …) column reserves a typed, empty slot in #TempAllocations that a
                // later UPDATE in this batch fills.
                aSQL = "SELECT SxInvoiceTransaction.TransactionID,SxInvoiceTransaction.InvoiceID,SxInvoiceTransaction.DateCreated,SxInvoiceTransaction.Amount AS Invoiced_Amount";
                aSQL = aSQL + ",(SELECT CAST(NULL AS BIGINT)) AS Debtor_Pastel_InternalID";
                aSQL = aSQL + ",SdInvoices.ContactID";
                aSQL = aSQL + ",T.TaxTypeID";
                aSQL = aSQL + ",(SELECT CAST(NULL AS BIGINT)) AS Pastel_InternalID";
                aSQL = aSQL + ",SdInvoices.ReservationID,(SELECT CAST(NULL AS NVARCHAR(250))) AS Debtor,SdInvoices.AccountID";
                aSQL = aSQL + ",(SELECT CAST(NULL AS NVARCHAR(250))) AS GLAccount,(SELECT CAST(NULL AS NVARCHAR(250))) AS GLAccountDescription";
                aSQL = aSQL + ",(SELECT CAST(NULL AS BIGINT)) AS Trans_Pastel_InternalID";
                aSQL = aSQL + ",(SELECT CAST(NULL AS NVARCHAR(250))) AS AccountNumber";
                // Splits the transaction's Tax1 in proportion to the allocated share, e.g.
                // allocation 50 of a 200 transaction with Tax1 30 gives 50/200*30 = 7.5; NULLIF
                // turns a zero transaction amount into a NULL tax rather than a division error.
                aSQL = aSQL + ",T.Tax1_TaxID,(SELECT CAST(SxInvoiceTransaction.Amount AS DECIMAL(18,4))/NULLIF(CAST(T.Amount AS DECIMAL(18,4)),0)*CAST(Tax1 AS DECIMAL(18,4))) AS Tax_Amount,T.Tax1Perc,T.ExpenseTypeID,T.DateEffective";
                aSQL = aSQL + ",(SELECT CAST(NULL AS UNIQUEIDENTIFIER)) AS InternalGuid,(SELECT CAST(NULL AS UNIQUEIDENTIFIER)) AS Invoice_InternalGuid,(SELECT CAST(NULL AS UNIQUEIDENTIFIER)) AS Trans_InternalGuid,(SELECT CAST(NULL AS NVARCHAR(250))) AS InternalCode,T.Pastel_ExportID";
                aSQL = aSQL + " INTO #TempAllocations FROM SxInvoiceTransaction WITH (NOLOCK) ";
                aSQL = aSQL + " INNER JOIN SdInvoices WITH (NOLOCK) ON SdInvoices.InvoiceID = SxInvoiceTransaction.InvoiceID ";
                aSQL = aSQL + " INNER JOIN SdTransactions T WITH (NOLOCK) ON T.TransactionID=SxInvoiceTransaction.TransactionID ";
                // Restricts rows to the export window between pStartExportID and pExportID; an
                // optional account filter follows.
                aSQL = aSQL + " WHERE " + getIDString("SxInvoiceTransaction", pStartExportID, pExportID);
                if (pAccountID > 0) aSQL = aSQL + " AND SdInvoices.AccountID=" + pAccountID.ToString();
                // @Date is bound below to the closed accounting date, so only allocations created
                // on or before it are taken.
                aSQL = aSQL + " AND SxInvoiceTransaction.IsCancelled=" + DatabaseHandler.SQLBoolean(false) + " AND SxInvoiceTransaction.DateCreated<=@Date "; 
                aSQL = aSQL + " AND SxInvoiceTransaction.IsAllocated=" + DatabaseHandler.SQLBoolean(true) + " AND (T.Pastel_ExportID > 0) AND T.ExpenseTypeID IS NOT NULL AND T.Cancel_transactionID IS NULL ";

                // Payment, web-payment, store and salon-store expense types are left out of this
                // export.
                aSQL = aSQL + " AND T.ExpenseTypeID<>" + ((int)EnumExpenseTypes.ExpenseManualPOSPayment).ToString();
                //Web Payments
                aSQL = aSQL + " AND T.ExpenseTypeID<>" + ((int)EnumExpenseTypes.ExpenseWebPayments).ToString();
                aSQL = aSQL + " AND T.ExpenseTypeID<>" + ((int)EnumExpenseTypes.ExpensePayment).ToString();
                aSQL = aSQL + " AND T.ExpenseTypeID<>" + ((int)EnumExpenseTypes.ExpenseStore).ToString();
                //Salon Store
                aSQL = aSQL + " AND T.ExpenseTypeID<>" + ((int)EnumExpenseTypes.ExpenseSalonStore).ToString();

                // The invoice must already carry an export ID that is lower than the allocation's
                // own.
                aSQL = aSQL + " AND SdInvoices.Pastel_ExportID > 0 AND SdInvoices.Pastel_ExportID < SxInvoiceTransaction.Pastel_ExportID";
                // Filters on Link_TransactionID, the field PostExpenseAllocations writes after a
                // successful post, so rows already posted are skipped.
                aSQL = aSQL + exludeUploaded("Link_TransactionID", "SxInvoiceTransaction.TransactionID") + ";";

                // Fills the debtor from the contact mapping and the contact's name; the INNER JOIN
                // drops contacts with no mapping row, leaving their debtor fields NULL.
                aSQL = aSQL + " UPDATE #TempAllocations SET Debtor_Pastel_InternalID=T.Pastel_InternalID,Debtor=T.Debtor";
                aSQL = aSQL + " FROM ( SELECT T.ContactID,M.Pastel_InternalID,(ISNULL(C.FirstName,'') + ' ' + ISNULL(C.LastName, '')) AS Debtor";
                aSQL = aSQL + " FROM #TempAllocations T WITH (NOLOCK) LEFT JOIN SdlPastelMappings M WITH (NOLOCK) ON " + DatabaseHandler.DoCollateString("M.ContactID", "T.ContactID");
                aSQL = aSQL + " INNER JOIN " + mEmployeesTable + " C WITH (NOLOCK) ON " + DatabaseHandler.DoCollateString("C.ContactID", "M.ContactID");
                aSQL = aSQL + " WHERE T.ContactID IS NOT NULL) T WHERE #TempAllocations.ContactID=T.ContactID;";

                // Runs after the contact step, so a row that also has a mapped account ends up
                // with the account's mapping ID and name instead.
                aSQL = aSQL + " UPDATE #TempAllocations SET Debtor_Pastel_InternalID=T.Pastel_InternalID,Debtor=T.Name,AccountNumber=T.AccountNumber";
                aSQL = aSQL + " FROM ( SELECT T.AccountID,M.Pastel_InternalID,A.Name,A.AccountNumber";
                aSQL = aSQL + " FROM #TempAllocations T WITH (NOLOCK) LEFT JOIN SdlPastelMappings M WITH (NOLOCK) ON " + DatabaseHandler.DoCollateString("M.AccountID", "T.AccountID");
                aSQL = aSQL + " INNER JOIN " + mAccountsTable + " A WITH (NOLOCK) ON " + DatabaseHandler.DoCollateString("A.AccountID", "M.AccountID");
                aSQL = aSQL + " WHERE T.AccountID IS NOT NULL) T WHERE #TempAllocations.AccountID=T.AccountID;";

                // GL code and description come from SdlGLCodes by expense type even when no
                // mapping exists; only the mapping ID and guid then stay NULL.
                aSQL = aSQL + " UPDATE #TempAllocations SET Pastel_InternalID=T.Pastel_InternalID,InternalGuid=T.InternalGuid,GLAccount=T.GLAccount,GLAccountDescription=T.GLAccountDescription";
                aSQL = aSQL + " FROM ( SELECT T.ExpenseTypeID,M.Pastel_InternalID,M.InternalGuid,G.GLAccount,G.GLAccountDescription";
                aSQL = aSQL + " FROM #TempAllocations T WITH (NOLOCK) ";
                aSQL = aSQL + " LEFT JOIN SdlPastelMappings M WITH (NOLOCK) ON " + DatabaseHandler.DoCollateString("M.ExpenseTypeID", "T.ExpenseTypeID");
                aSQL = aSQL + " INNER JOIN SdlGLCodes G WITH (NOLOCK) ON " + DatabaseHandler.DoCollateString("G.ExpenseTypeID", "T.ExpenseTypeID");
                aSQL = aSQL + " WHERE T.ExpenseTypeID IS NOT NULL) T WHERE #TempAllocations.ExpenseTypeID=T.ExpenseTypeID;";

                // Picks up any mapping already linked to this transaction.
                aSQL = aSQL + " UPDATE #TempAllocations SET Trans_Pastel_InternalID=T.Pastel_InternalID,Trans_InternalGuid=T.InternalGuid";
                aSQL = aSQL + " FROM ( SELECT T.TransactionID,M.Pastel_InternalID,M.InternalGuid";
                aSQL = aSQL + " FROM #TempAllocations T WITH (NOLOCK) LEFT JOIN SdlPastelMappings M WITH (NOLOCK) ON " + DatabaseHandler.DoCollateString("M.Link_TransactionID", "T.TransactionID");
                aSQL = aSQL + " WHERE T.TransactionID IS NOT NULL) T WHERE #TempAllocations.TransactionID=T.TransactionID;";

                // Invoice guids and tax codes are only looked up for Sage One; otherwise those
                // columns stay NULL.
                if (SdlCache.ActiveVenue.AccountingSystem == EnumAccountingSystem.ExpensesSage_One)
                {
                    aSQL = aSQL + " UPDATE #TempAllocations SET Invoice_InternalGuid=T.InternalGuid";
                    aSQL = aSQL + " FROM ( SELECT T.Pastel_ExportID,M.InternalGuid";
                    aSQL = aSQL + " FROM #TempAllocations T WITH (NOLOCK) LEFT JOIN SdlPastelMappings M WITH (NOLOCK) ON " + DatabaseHandler.DoCollateString("M.Post_InvoiceID", "T.Pastel_ExportID");
                    aSQL = aSQL + " WHERE T.Pastel_ExportID IS NOT NULL) T WHERE #TempAllocations.Pastel_ExportID=T.Pastel_ExportID;";

                    aSQL = aSQL + " UPDATE #TempAllocations SET InternalCode=T.InternalCode";
                    aSQL = aSQL + " FROM ( SELECT T.Tax1_TaxID,M.InternalCode";
                    aSQL = aSQL + " FROM #TempAllocations T WITH (NOLOCK) LEFT JOIN SdlPastelMappings M WITH (NOLOCK) ON " + DatabaseHandler.DoCollateString("M.TaxID", "T.Tax1_TaxID");
                    aSQL = aSQL + " WHERE T.Tax1_TaxID IS NOT NULL) T WHERE #TempAllocations.Tax1_TaxID=T.Tax1_TaxID;";
                }

                // The reader below reads by ordinal, so this column order must match it; ContactID
                // appears twice, at ordinals 5 and 24.
                aSQL = aSQL + " SELECT TransactionID,InvoiceID,DateCreated,Invoiced_Amount,Debtor_Pastel_InternalID,ContactID,TaxTypeID,Pastel_InternalID,ReservationID,Debtor,AccountID,GLAccount,GLAccountDescription,Trans_Pastel_InternalID,AccountNumber,Tax1_TaxID,Tax_Amount,Tax1Perc,ExpenseTypeID,DateEffective,InternalGuid,Invoice_InternalGuid,Trans_InternalGuid,InternalCode,ContactID FROM #TempAllocations; DROP TABLE #TempAllocations;";

                // Blocks on the asynchronous lookup; the same date feeds @Date and each object's
                // CloseDate.
                var mClosedAccountingDate = GetClosedAccountingDate(pExportID, IntegrationConnections.IntegrationGroup.Expenses, false).Result;
                using (var MyCon = DatabaseHandler.GetDatabaseHandler(""))
                {
                    MyCon.CreateCommand(aSQL, null);
                    MyCon.SetCommandTimeout();
                    MyCon.AddParameter("@Date", DbType.DateTime, mClosedAccountingDate, ParameterDirection.Input);
                    // The batch's earlier statements return no rows, so the reader yields the
                    // final SELECT.
                    var r = MyCon.ExecuteReader().Result;
                    while (r.Read())
                    {
                        Obj = new JObject();
                        Obj["TransactionID"] = MyCon.SQLGetId(r, 0).Result;
                        Obj["InvoiceID"] = MyCon.SQLGetId(r, 1).Result;
                        Obj["Date"] = MyCon.SQLGetDateTime(r, 2).Result; ;
                        Obj["Total"] = MyCon.SQLGetDecimal(r, 3).Result;
                        long mCustomerId = MyCon.SQLGetLongId(r, 4).Result;
                        // In summary posting, any row with a contact is sent to the guest control
                        // account instead of its own debtor.
                        if (SdlCache.ActiveVenue.PostSummary && MyCon.SQLGetId(r, 5).Result > 0) mCustomerId = SdlCache.ActiveVenue.PastelGuestControlID;
                        // Rows with no debtor mapping fall back to the cash-sale customer.
                        if (mCustomerId <= 0) mCustomerId = SdlCache.ActiveVenue.PastelCashSaleID;
                        Obj["CustomerId"] = mCustomerId;
                        int mTaxType = MyCon.SQLGetId(r, 6).Result;
                        Obj["ContraAccountId"] = MyCon.SQLGetLongId(r, 7).Result;

                        Obj["ResID"] = MyCon.SQLGetId(r, 8).Result.ToString();
                        // The reservation ID doubles as the reference.
                        Obj["Reference"] = Obj["ResID"];
                        Obj["Description"] = MyCon.SQLGetString(r, 9).Result;
                        Obj["Debtor"] = Obj["Description"];

                        Obj["AccID"] = MyCon.SQLGetId(r, 10).Result.ToString();
                        Obj["GLCode"] = MyCon.SQLGetString(r, 11).Result;
                        Obj["GLDesc"] = MyCon.SQLGetString(r, 12).Result;
                        // Empty GL values are sent as "Undefined" instead of blanks.
                        if (string.IsNullOrEmpty(Obj["GLCode"].ToString())) Obj["GLCode"] = "Undefined";
                        if (string.IsNullOrEmpty(Obj["GLDesc"].ToString())) Obj["GLDesc"] = "Undefined";
                        long mGLCodeID = MyCon.SQLGetLongId(r, 13).Result;
                        // Ordinal 13 is the mapping already linked to this transaction; when there
                        // is none, ID is 0.
                        Obj["ID"] = (mGLCodeID > 0 ? mGLCodeID : 0);
                        Obj["AccountNumber"] = MyCon.SQLGetString(r, 14).Result;

                        Obj["TaxID"] = MyCon.SQLGetId(r, 15).Result;

                        Obj["Tax"] = MyCon.SQLGetDecimal(r, 16).Result;
                        // A NULL Tax1Perc becomes 0.
                        Obj["TaxPercentageNonDivided"] = Convert.ToDouble(r.IsDBNull(17) ? 0.0 : r.GetDouble(17));
                        // Stores the rate as a fraction, e.g. 15 becomes 0.15; getTaxTypeID gets
                        // the undivided value.
                        Obj["TaxPercentage"] = Convert.ToDouble(Obj["TaxPercentageNonDivided"]) / 100;
                        Obj["TaxTypeId"] = getTaxTypeID(mTaxType, Convert.ToDouble(Obj["TaxPercentageNonDivided"]));
                        Obj["ExpenseTypeID"] = MyCon.SQLGetId(r, 18).Result.ToString();
                        Obj["DateEffective"] = MyCon.SQLGetDateTime(r, 19).Result;
                        // Ordinal 20 is the expense-type mapping guid, 21 the invoice guid and 22
                        // the transaction mapping guid.
                        Obj["AccountGuid"] = MyCon.SQLGetGuid(r, 20).Result;
                        Obj["InvoiceGuid"] = MyCon.SQLGetGuid(r, 21).Result;
                        Obj["InternalGuid"] = MyCon.SQLGetGuid(r, 22).Result;
                        Obj["TaxTypeCode"] = MyCon.SQLGetString(r, 23).Result;
                        Obj["ContactID"] = MyCon.SQLGetId(r, 24).Result.ToString();
                        Obj["CloseDate"] = mClosedAccountingDate;
                        pObjList.Add(Obj);
                    }

                    // The reader is closed before the connection's using block disposes the
                    // handler.
                    r.Close();
                    r.Dispose();
                }
            }
            catch (Exception ex)
            {
                // Rows read before the failure stay in pObjList, but the false result tells the
                // caller not to use them.
                CustomLogger.CreateLog(SdlCache.ActiveVenue.VenueID, LordaliaLogType.AccountingAPIError, "", ex);
                return false;
            }
            return true;
        }

        /// <summary>
        /// Stops at the first failure; objects posted before it keep their posts and links.
        /// </summary>
        public static bool PostExpenseAllocations(List<JObject> pObjList, int pStartExportID, int pExportID, out string pMessage, int pAccountID = -1)
        {
            pMessage = "";
            var Obj = new JObject();

            try
            {
                string mResponse;
                foreach (var o in pObjList)
                {
                    mResponse = "";
                    // On a failed call the service's response text becomes the message returned.
                    if (!getWebResponse("CustomerAdjustment/Save", o, ref mResponse, pExportID, false))
                    {
                        pMessage = mResponse;
                        return false;
                    }
                    // The reply must hold a numeric "ID"; if it is missing, the cast throws and
                    // the catch returns false with an empty message.
                    Obj = JObject.Parse(mResponse);
                    var mMap = initStruct();
                    mMap.UpdateFieldName = "Pastel_InternalID";
                    mMap.Pastel_InternalID = (long)Obj["ID"];
                    // Ties the new adjustment ID to the source transaction, which the extraction
                    // query's Link_TransactionID filter reads.
                    mMap.Link_TransactionID = (int)o["TransactionID"];
                    // A post that succeeded but could not be mapped still ends the loop.
                    if (!addLink(mMap))
                    {
                        pMessage = "Could not map object";
                        return false;
                    }
                }
            }
            catch (Exception ex)
            {
                CustomLogger.CreateLog(SdlCache.ActiveVenue.VenueID, LordaliaLogType.AccountingAPIError, "", ex);
                return false;
            }

            return true;
        }
    }
}
