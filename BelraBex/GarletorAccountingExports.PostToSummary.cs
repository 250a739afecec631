/*
 * Builds the payload for posting an accounting export to an external ledger, along with the SQL
 * that maps income types to ledger IDs. The first PostToSummary overload loads the report data for
 * an export, totals it with DoSummaryTotals and passes it to the second overload. That overload
 * gathers taxes, debtors and tax invoices into one JSON object, and adds payments, suppliers,
 * supplier invoices and credit notes when the export has not been exported before. GetMapping
 * supplies the mapping list those builders use, and the GetMappingIDsSQLString overloads fill in
 * its IDs. PostCreditNotes posts credit memos one at a time through a web call and links each
 * returned ID to its transaction.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using Infrastructure.Common.Enums;
using Infrastructure.Common.Structs;
using DatabaseHandlers;
using DatabaseHandlers.DatabaseInterface;
using Logging;
using System.Data;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json;

namespace BelraBex
{
    public partial class SdlAccountingExports
    {
        #region Using Web API
        /// <summary>
        /// Post Credit memos
        /// </summary>
        /// <param name="pObjList">object list to post [List of JSon objects]</param>
        /// <param name="pPayObjList">A list of Payment objects</param>
        /// <param name="pIsDetailedReport">Is this a Detailed Report</param>
        /// <param name="pStartExportID">First ExportID</param>
        /// <param name="pExportID">Last ExportID</param>
        /// <param name="pMessage">output message that will be displayed to the user [string]</param>
        /// <param name="pAccountID">@depricated </param>
        /// <returns>true or false</returns>
        public static bool PostCreditNotes(List<JObject> pObjList, List<JObject> pPayObjList, bool pIsDetailedReport, int pStartExportID, int pExportID, out string pMessage, int pAccountID = -1)
        {
            pMessage = "";
            JObject jObj = new JObject();
            try
            {
                foreach (JObject obj in pObjList)
                {
                    // A memo with an empty Lines array is skipped. A memo with no Lines property
                    // makes Count throw, and the catch turns that into a false result.
                    if (obj["Lines"].Count() <= 0) { continue; } // Only post to Sage if there are lines in the credit memo
                    string rtrn = "";
                    // Processing stops at the first failed post and the response text becomes the
                    // message. Memos handled before that point have already been saved and linked,
                    // and they stay that way.
                    if (!getWebResponse("CustomerReturn/Save", fixSageQTYBug(obj), ref rtrn, pExportID, false))
                    {
                        pMessage = rtrn;
                        return false;
                    }
                    // The response must be JSON with a numeric ID. A missing or non-numeric ID
                    // throws on the cast below and ends in the catch.
                    jObj = JObject.Parse(rtrn);
                    // The link record writes the returned ledger ID into the Pastel_InternalID
                    // field against the source TransactionID, so the memo can be matched to its
                    // transaction later.
                    AddLinkStruct svStruct = initStruct();
                    svStruct.Pastel_InternalID = (Int64)jObj["ID"];
                    svStruct.UpdateFieldName = "Pastel_InternalID";
                    svStruct.TransactionID = (Int32)obj["TransactionID"];
                    if (!addLink(svStruct))
                    {
                        pMessage = "Could not map object";
                        return false;
                    }
                }

            }
            catch (Exception ex)
            {
                // Any exception, including parse and cast failures, is logged against the active
                // venue and reported as false with the exception's message.
                pMessage = ex.Message;
                CustomLogger.CreateLog(GarletorCache.ActiveVenue.VenueID, LordaliaLogType.Transaction, "", ex);
                return false;
            }
            return true;
        }
        /// <summary>
        /// The mapping of Lordalia Income Types with the ERP system.
        /// </summary>
        public static List<PastelMapping> GetMapping(out string pMessage, string pWhere = "")
        {
            // On an exception the list built so far is returned with pMessage set, so callers must
            // check pMessage or the count. PostToSummary treats an empty list as a failure.
            List<PastelMapping> _retVal = new List<PastelMapping>();
            pMessage = string.Empty;
            try
            {
                // Accounting systems 3 and 4 get the plain query, with NULL in columns 0 and 6.
                // For them no ledger IDs are resolved, and pWhere is not applied.
                bool flagToLeaveOutPastelInternalID = (GarletorCache.ActiveVenue.AccountingSystem == 3
                                                    || GarletorCache.ActiveVenue.AccountingSystem == 4);

                string sql;

                if (flagToLeaveOutPastelInternalID)
                {
                    // The column order here must match the positional reads below, index 0 through
                    // 14. The two NULLs sit where Pastel_InternalID and InternalGUID are read.
                    sql = "SELECT " +
                        "NULL, " +
                        "GarletorGLCodes.GLAccount, " +
                        "GarletorGLCodes.PaymentTypeID, " +
                        "GarletorGLCodes.ExpenseTypeID, " +
"GarletorGLCodes.ProductID, " +
                        "GarletorGLCodes.LevyID, " +
                        "NULL, " +
                        "GarletorGLCodes.Purchase_ProductID, " +
                        "PosRevenueID, " +
                        "GarletorGLCodes.GLAccountDescription, " +
                        "GarletorGLCodes.CategoryID, " +
                        "GarletorGLCodes.SubCategoryID, " +
                        "GarletorGLCodes.Purchase_CategoryID, " +
                        "GarletorGLCodes.Purchase_SubCategoryID, " +
                        "GarletorGLCodes.RefundBankCtrlID " +
                        "FROM GarletorGLCodes WITH (NOLOCK)";
                }
                else
                {
                    // Copies the GL codes into a temp table with empty ID columns and applies the
                    // pWhere text. It then runs the batch from GetMappingIDsSQLString to fill the
                    // IDs, selects the rows in the same column order and drops the table, all in
                    // one command. pWhere is inserted as raw SQL after the FROM clause, so when it
                    // is not empty it has to be a complete clause such as a WHERE condition.
                    sql = "SELECT (SELECT CAST(NULL AS INT)) AS Pastel_InternalID, GarletorGLCodes.GLAccount, GarletorGLCodes.PaymentTypeID, "
                        + "GarletorGLCodes.ExpenseTypeID, GarletorGLCodes.ProductID, GarletorGLCodes.LevyID, (SELECT CAST(NULL AS UniqueIdentifier)) AS InternalGUID, "
                        + "GarletorGLCodes.Purchase_ProductID, GarletorGLCodes.PosRevenueID, GarletorGLCodes.GLAccountDescription, GarletorGLCodes.CategoryID, "
                        + "GarletorGLCodes.SubCategoryID, GarletorGLCodes.Purchase_CategoryID, GarletorGLCodes.Purchase_SubCategoryID, GarletorGLCodes.RefundBankCtrlID "
                        + "INTO #TempMapping FROM GarletorGLCodes WITH (NOLOCK) "
                        + $"{pWhere}"
                        + $";{GetMappingIDsSQLString("#TempMapping")}"
                        + " SELECT Pastel_InternalID,GLAccount,PaymentTypeID,ExpenseTypeID,ProductID,LevyID,InternalGUID,Purchase_ProductID,"
                        + "PosRevenueID,GLAccountDescription,CategoryID,SubCategoryID,Purchase_CategoryID,Purchase_SubCategoryID,RefundBankCtrlID FROM #TempMapping"
                        + "; DROP TABLE #TempMapping;";
                }

                PastelMapping pastelMapping = new PastelMapping();
                using (IDatabase _DB = DatabaseHandler.GetDatabaseHandler(""))
                {
                    _DB.CreateCommand(sql);
                    _DB.SetCommandTimeout(0);  // No Timeouts
                    // ExecuteReader and each column getter are waited on through Result, so this
                    // method blocks the calling thread until the whole batch has run.
                    using (var Reader = _DB.ExecuteReader().Result)
                    {
                        while (Reader.Read())
                        {
                            pastelMapping = new PastelMapping();

                            // Each getter reads by ordinal. Reordering either SELECT list above
                            // without changing these indices would put values into the wrong
                            // fields.
                            pastelMapping.Pastel_InternalID = _DB.SQLGetLongId(Reader, 0).Result;
                            pastelMapping.GLAccount = _DB.SQLGetString(Reader, 1).Result;
                            pastelMapping.PaymentTypeID = _DB.SQLGetId(Reader, 2).Result;
                            pastelMapping.ExpenseTypeID = _DB.SQLGetId(Reader, 3).Result;
                            pastelMapping.ProductID = _DB.SQLGetId(Reader, 4).Result;
                            pastelMapping.LevyID = _DB.SQLGetId(Reader, 5).Result;
                            pastelMapping.InternalGuid = _DB.SQLGetGuid(Reader, 6).Result;
                            pastelMapping.Purchase_ProductID = _DB.SQLGetId(Reader, 7).Result;
                            pastelMapping.PosRevenueID = _DB.SQLGetId(Reader, 8).Result;
                            pastelMapping.GLAccountDescription = _DB.SQLGetString(Reader, 9).Result;
                            pastelMapping.CategoryID = _DB.SQLGetId(Reader, 10).Result;
                            pastelMapping.SubCategoryID = _DB.SQLGetId(Reader, 11).Result;
                            pastelMapping.Purchase_CategoryID = _DB.SQLGetId(Reader, 12).Result;
                            pastelMapping.Purchase_SubCategoryID = _DB.SQLGetId(Reader, 13).Result;
                            pastelMapping.RefundBankCtrlID = _DB.SQLGetId(Reader, 14).Result;

                            _retVal.Add(pastelMapping);
                        }
                    }

                    // A catch-all "Undefined" entry is appended after the rows, using the venue's
                    // create-item ID and GUID. As a result, a call that succeeds returns at least
                    // one entry even when GarletorGLCodes is empty.
                    pastelMapping = new PastelMapping()
                    {
                        Pastel_InternalID = GarletorCache.ActiveVenue.PastelCreateItemID,
                        GLAccount = "Undefined",
                        InternalGuid = GarletorCache.ActiveVenue.PastelCreateItemGuid
                    };
                    _retVal.Add(pastelMapping);
                }
            }
            catch (Exception ex)
            {
                pMessage = ex.Message;
                CustomLogger.CreateLog(GarletorCache.ActiveVenue.VenueID, LordaliaLogType.Transaction, "", ex);
            }

            return _retVal;
        }
        public static string GetMappingIDsSQLString(string pTempTableName)
        {
            return
                " DECLARE @DoUpdate AS INT = (SELECT CASE WHEN EXISTS(SELECT MappingID FROM GarletorPastelMappings WITH (NOLOCK) WHERE CloseID IS NULL AND (Pastel_InternalID IS NOT NULL OR InternalGUID IS NOT NULL)) THEN (SELECT 1) ELSE (SELECT 0) END);"
                + " IF (@DoUpdate = 1) BEGIN"
                + GetMappingIDsSQLString(pTempTableName, "PaymentTypeID")
                + GetMappingIDsSQLString(pTempTableName, "ExpenseTypeID")
                + GetMappingIDsSQLString(pTempTableName, "LevyID")
                + GetMappingIDsSQLString(pTempTableName, "CategoryID")
                + GetMappingIDsSQLString(pTempTableName, "SubCategoryID")
                + GetMappingIDsSQLString(pTempTableName, "ProductID")
                + GetMappingIDsSQLString(pTempTableName, "Purchase_CategoryID")
                + GetMappingIDsSQLString(pTempTableName, "Purchase_SubCategoryID")
                + GetMappingIDsSQLString(pTempTableName, "Purchase_ProductID")
                + GetMappingIDsSQLString(pTempTableName, "PosRevenueID")
                + " END;";
        }
        /// <summary>
        /// Returns one UPDATE statement for a single key column of the temp table. Each variant
        /// fills only rows whose IDs are still null, and uses only mappings with CloseID and
        /// TransactionID null and at least one ID set. The matching row is written back by equality
        /// on pFieldName.
        /// </summary>
        public static string GetMappingIDsSQLString(string pTempTableName, string pFieldName)
        {
            // The SubCategoryID test must come before the CategoryID test. A name such as
            // "Purchase_SubCategoryID" also contains "CategoryID", and with the tests reversed it
            // would join on the wrong product column.
            if (pFieldName.Contains("SubCategoryID"))
            {
                // A subcategory gets its ID from a product mapping. The temp row joins
                // GarletorProducts on SubCategoryID, then joins the mapping on ProductID, or on
                // Purchase_ProductID when the field name contains "Purchase". For example,
                // Purchase_SubCategoryID 7 finds the products in subcategory 7, then the mappings
                // on their Purchase_ProductID.
                return
                    $" UPDATE {pTempTableName} "
                    + " SET "
                    + " InternalGUID=M.InternalGUID "
                    + ",Pastel_InternalID=M.Pastel_InternalID "
                    + " FROM ( "
                        + $" SELECT T.{pFieldName},M.InternalGUID,M.Pastel_InternalID "
                        + $" FROM {pTempTableName} T WITH(NOLOCK) "
                        + " INNER JOIN GarletorProducts P WITH(NOLOCK) "
                        + $" ON {DatabaseHandler.DoCollateString("T." + pFieldName, "P.SubCategoryID")} "
                        + " INNER JOIN GarletorPastelMappings M WITH(NOLOCK) "
                        + $" ON {DatabaseHandler.DoCollateString("M." + (pFieldName.Contains("Purchase") ? "Purchase_" : "") + "ProductID", "P.ProductID")} "
                        + $" WHERE T.{pFieldName} IS NOT NULL AND M.CloseID IS NULL AND M.TransactionID IS NULL "
                        + $" AND T.InternalGUID IS NULL AND T.Pastel_InternalID IS NULL AND (M.InternalGUID IS NOT NULL OR M.Pastel_InternalID IS NOT NULL) "
                        + $" GROUP BY T.{pFieldName},M.InternalGUID,M.Pastel_InternalID "
                    + $" ) M WHERE {pTempTableName}.{pFieldName}=M.{pFieldName};";
            }
            else if (pFieldName.Contains("CategoryID"))
            {
                // Categories are resolved the same way through a product mapping, except that the
                // product join uses P.ProductTypeID as the category column.
                return
                    $" UPDATE {pTempTableName} "
                    + " SET "
                    + " InternalGUID=M.InternalGUID "
                    + ",Pastel_InternalID=M.Pastel_InternalID "
                    + " FROM ( "
                        + $" SELECT T.{pFieldName},M.InternalGUID,M.Pastel_InternalID "
                        + $" FROM {pTempTableName} T WITH(NOLOCK) "
                        + " INNER JOIN GarletorProducts P WITH(NOLOCK) "
                        + $" ON {DatabaseHandler.DoCollateString("T." + pFieldName, "P.ProductTypeID")} "
                        + " INNER JOIN GarletorPastelMappings M WITH(NOLOCK) "
                        + $" ON {DatabaseHandler.DoCollateString("M." + (pFieldName.Contains("Purchase") ? "Purchase_" : "") + "ProductID", "P.ProductID")} "
                        + $" WHERE T.{pFieldName} IS NOT NULL AND M.CloseID IS NULL AND M.TransactionID IS NULL "
                        + $" AND T.InternalGUID IS NULL AND T.Pastel_InternalID IS NULL AND (M.InternalGUID IS NOT NULL OR M.Pastel_InternalID IS NOT NULL) "
                        + $" GROUP BY T.{pFieldName},M.InternalGUID,M.Pastel_InternalID "
                    + $" ) M WHERE {pTempTableName}.{pFieldName}=M.{pFieldName};";
            }
            else
            {
                // Any other field name, such as PaymentTypeID or LevyID, is joined directly to the
                // mapping column with the same name. This means pFieldName must exist in both the
                // temp table and GarletorPastelMappings.
                return
                    $" UPDATE {pTempTableName} "
                    + " SET "
                    + " InternalGUID=M.InternalGUID "
                    + ",Pastel_InternalID=M.Pastel_InternalID "
                    + " FROM ("
                        + $"SELECT T.{pFieldName},M.InternalGUID,M.Pastel_InternalID "
                        + $" FROM {pTempTableName} T WITH(NOLOCK) "
                        + " INNER JOIN GarletorPastelMappings M WITH(NOLOCK) "
                        + $" ON {DatabaseHandler.DoCollateString("T." + pFieldName, "M." + pFieldName)} "
                        + $" WHERE T.{pFieldName} IS NOT NULL AND M.CloseID IS NULL AND M.TransactionID IS NULL "
                        + $" AND T.InternalGUID IS NULL AND T.Pastel_InternalID IS NULL AND (M.InternalGUID IS NOT NULL OR M.Pastel_InternalID IS NOT NULL) "
                    + $") M WHERE {pTempTableName}.{pFieldName}=M.{pFieldName};";
            }
        }

        /// <summary>
        /// Loads the report data according to the export type. Month-end and sales reconciliation
        /// use the month-end summary source, while Normal uses the export data, which also supplies
        /// the starting JSON. Any other type leaves reportData as a new default struct.
        /// </summary>
        public static bool PostToSummary(AccountingPostData pData, ref string pAccData, out string pMessage)
        {
            JObject jObjRetVal = new JObject();
            //Get Monthend or End data for all completed days
            AccountingExportStruct reportData = new AccountingExportStruct();
            switch (pData.ReportAccountingType)
            {
                case ReportAccountingType.NormalMonthEnd:
                    reportData = GarletorMonthEnds.GetAcountingSummaryData(pData.ReportAccountingType, pData.ExportID);
                    break;
                //Sales Recon
                case ReportAccountingType.SalesRecon:
                    reportData = GarletorMonthEnds.GetAcountingSummaryData(pData.ReportAccountingType, pData.ExportID);
                    break;
                case ReportAccountingType.Normal:
                    // Only this path fills jObjRetVal before the post. That value can still reach
                    // pAccData when the second overload returns true early without replacing it.
                    reportData = GetAccountingExportData(pData.ExportID, out jObjRetVal);
                    break;
            }

            AccountingPostData newPostData = new AccountingPostData();
            newPostData.ExportID = pData.ExportID;
            newPostData.ExportDate = pData.ExportDate;
            newPostData.ReportAccountingType = pData.ReportAccountingType;
            // LineItems is the only field that is not copied from pData; it is recomputed from the
            // report data just loaded.
            newPostData.LineItems = DoSummaryTotals(reportData, pData.ReportAccountingType, pData.ExportID);

            // On success the second overload replaces jObjRetVal with the payload it built, and
            // only then is it serialised into pAccData. On failure pAccData keeps its incoming
            // value.
            if (PostToSummary(newPostData, reportData, ref jObjRetVal, out pMessage))
            {
                pAccData = ConvertJsonToString(jObjRetVal);
                return true;
            }
            return false;
        }
        /// <summary>
        /// Collects the parts of an export into one JSON object. Each step writes its own message
        /// into pMessage, and any early false return leaves pAccData unchanged.
        /// </summary>
        public static bool PostToSummary(AccountingPostData pData, AccountingExportStruct pReportData, ref JObject pAccData, out string pMessage)
        {
            pMessage = string.Empty;

            // Don't export -1 and -2 ExportIDs
            if (pData.ExportID <= 0
                && (pData.ReportAccountingType != ReportAccountingType.SalesRecon
                    || (pData.ExportID != (-2) && pData.ExportID != 0))
            )
            {
                // A non-positive ID is treated as done without posting, except SalesRecon IDs 0
                // and -2. For example, Normal with -1 returns here, SalesRecon with -2 continues,
                // and SalesRecon with -1 returns here.
                return true;
            }

            JArray jArray = new JArray();
            JObject jSent = new JObject();
            bool flagIsPost = true;

            try
            {
                var _ActiveVenue = GarletorCache.ActiveVenueFromDB;

                // Taxes are gathered before anything else. A failure is raised as an exception, so
                // the catch below clears the post flags and logs it like any other error.
                if (!SetTaxTypeID(ref pData, true, ref jArray, ref pMessage, true))
                {
                    throw new Exception("Could not save taxes" + (String.IsNullOrEmpty(pMessage) ? "" : "\n" + pMessage));
                }

                // Under accounting system 2, this Taxes array is replaced later by the one from
                // Taxes, but only on a first post.
                jSent["Taxes"] = jArray;
            }
            catch (Exception ex)
            {
                pMessage = ex.Message;
                // Both class-level post flags are cleared, so no post appears to be in progress
                // after a failure.
                mIsPost = mRePost = false;
                CustomLogger.CreateLog(GarletorCache.ActiveVenue.VenueID, LordaliaLogType.Transaction, "", ex);
                return false;
            }

            try
            {
                pMessage = "";
                mIsPost = true;
                // A run counts as a repost when the matching export, month-end or sales
                // reconciliation row already has DateExported set. For example, Normal export 12
                // with DateExported filled gives true. CheckIsRepost runs the same checks.
                mRePost = ((pData.ReportAccountingType == ReportAccountingType.Normal && DBUtils.Exists("GarletorAccountingExports", "WHERE DateExported IS NOT NULL AND AccountingExportID=" + pData.ExportID.ToString()).Result) ||
                           (pData.ReportAccountingType == ReportAccountingType.NormalMonthEnd && DBUtils.Exists("GarletorMonthEnds", "WHERE DateExported IS NOT NULL AND MonthEndID=" + pData.ExportID.ToString()).Result) ||
                           (pData.ReportAccountingType == ReportAccountingType.SalesRecon && DBUtils.Exists("SdSalesRecon", "WHERE DateExported IS NOT NULL AND SalesReconID=" + pData.ExportID.ToString()).Result)
                          );
                #region Debtors

                List<JObject> debtorsX = new List<JObject>();
                // Debtors and tax invoices are included on reposts as well as first posts.
                if (!Debtors(pData.ExportID, ref debtorsX, out pMessage))
                {
                    return false;
                }

                jArray = new JArray();
                foreach (var obj in debtorsX)
                {
                    jArray.Add(obj);
                }
                jSent["Debtors"] = jArray;

                #endregion

                // The mapping list is loaded once here and shared by the tax invoice, retained
                // credit, payment, supplier invoice and credit note builders below.
                List<PastelMapping> pastelMapX = GetMapping(out pMessage);
                // An empty list means the mapping query failed before the catch-all entry was
                // added. In that case GetMapping's own message is kept if it set one.
                if (pastelMapX == null || pastelMapX.Count <= 0)
                {
                    if (String.IsNullOrEmpty(pMessage))
                    {
                        pMessage = "Error loading mapping codes";
                    }
                    return false;
                }

                JObject obj1;
                #region Tax Invoices

                obj1 = new JObject();
                // All tax invoices are sent as a single object wrapped in a one-element array.
                if (!TaxInvoicesNew(pData, pastelMapX, ref obj1, out pMessage, true))
                {
                    return false;
                }
                jArray = new JArray();
                jArray.Add(obj1);
                jSent["TaxInvoices"] = jArray;

                #endregion

                // This sends mRePost, so the value is true only when the export already has a
                // DateExported.
                jSent["IsRepost"] = mRePost;
                jSent["MapRevCentres"] = GarletorCache.ActiveVenue.MapRevCentres;

                // On a repost the payload stops after taxes, debtors and tax invoices, and no
                // posting date is saved.
                if (!mRePost)
                {
                    // Retained credits and payments are left out when the venue excludes payments.
                    // The last RetainedCredits argument is false only for accounting system 2.
                    if (!GarletorCache.ActiveVenue.PastelExcludePayments)
                    {
                        #region Retained Credits

                        List<JObject> retainedCreditsX = new List<JObject>();
                        if (!RetainedCredits(pData, pastelMapX, ref retainedCreditsX, out pMessage, GarletorCache.ActiveVenue.AccountingSystem != 2))
                        {
                            return false;
                        }
                        jArray = new JArray();
                        foreach (var obj in retainedCreditsX)
                        {
                            jArray.Add(obj);
                        }
                        jSent["RetainedCredits"] = jArray;

                        #endregion

                        #region Payments

                        List<JObject> paymentsX = new List<JObject>();
                        if (!PaymentsNew(pData, pastelMapX, ref paymentsX, out pMessage, true))
                        {
                            return false;
                        }
                        jArray = new JArray();
                        foreach (var obj in paymentsX)
                        {
                            jArray.Add(obj);
                        }
                        jSent["Payments"] = jArray;

                        #endregion
                    }

                    // Suppliers, supplier documents and credit notes are skipped only for a Normal
                    // export with ID 1. Any other type, or any higher ID, includes them.
                    if (pData.ExportID > 1 || pData.ReportAccountingType != ReportAccountingType.Normal)
                    {
                        jSent["COSItemCode"] = GarletorCache.ActiveVenue.PastelCOSCode;
                        jSent["COSItemDescription"] = GarletorCache.ActiveVenue.PastelCOSDescription;

                        #region Suppliers

                        List<JObject> suppliersX = new List<JObject>();
                        if (!Suppliers(true, ref suppliersX, pData.ExportID, pData.ExportID, out pMessage, pData.ReportAccountingType))
                        {
                            return false;
                        }
                        jArray = new JArray();
                        foreach (var obj in suppliersX)
                        {
                            // For accounting system 1, each supplier's ID is copied onto the GRV
                            // invoices that have the same account ID. This happens before
                            // SupplierInvoicesNew and SupplierCreditNotesNew read pReportData, so
                            // those builders see the updated IDs. For example, a supplier with
                            // AccountID 5 and ID 900 sets SupplierID 900 on every GRV invoice with
                            // AccID 5.
                            if (GarletorCache.ActiveVenue.AccountingSystem == 1)
                            {
                                int accountID = JsonExtensions.GetValue<int>(obj["AccountID"]);
                                long supplierID = JsonExtensions.GetValue<long>(obj["ID"]);
                                if (!GarletorCache.ListIsNullOrEmpty(pReportData.GRVInvoices))
                                {
                                    for (int i = 0; i < pReportData.GRVInvoices.Count; i++)
                                    {
                                        // The element is read into a local, changed and stored
                                        // back at index i. Storing it back is what keeps the
                                        // change in the list when the element type is a struct.
                                        AccountingGRVInvoices grvInvoice = pReportData.GRVInvoices[i];
                                        if (grvInvoice.AccID == accountID && grvInvoice.SupplierID != supplierID)
                                        {
                                            grvInvoice.SupplierID = supplierID;
                                            pReportData.GRVInvoices[i] = grvInvoice;
                                        }
                                    }
                                }
                            }
                            jArray.Add(obj);
                        }
                        jSent["Suppliers"] = jArray;

                        #endregion

                        #region Supplier Invoices

                        List<JObject> supplierInvoicesX = new List<JObject>();
                        if (!SupplierInvoicesNew(pData, pastelMapX, pReportData, ref supplierInvoicesX, out pMessage, true))
                        {
                            return false;
                        }
                        jArray = new JArray();
                        foreach (var obj in supplierInvoicesX)
                        {
                            jArray.Add(obj);
                        }
                        jSent["SupplierInvoices"] = jArray;

                        #endregion

                        #region Supplier Credit Notes

                        List<JObject> supplierCreditNotesX = new List<JObject>();
                        if (!SupplierCreditNotesNew(pData, pastelMapX, pReportData, ref supplierCreditNotesX, out pMessage, true))
                        {
                            return false;
                        }
                        jArray = new JArray();
                        foreach (var obj in supplierCreditNotesX)
                        {
                            jArray.Add(obj);
                        }
                        jSent["SupplierCreditNotes"] = jArray;

                        #endregion

                        #region Credit Notes

                        List<JObject> creditNotesX = new List<JObject>();
                        if (!CreditNotesNew(pData, pastelMapX, ref creditNotesX, out pMessage, true))
                        {
                            return false;
                        }
                        jArray = new JArray();
                        foreach (var obj in creditNotesX)
                        {
                            jArray.Add(obj);
                        }
                        jSent["CreditNotes"] = jArray;

                        #endregion
                    }

                    // Outside accounting system 2, the posting date is saved and waited on
                    // synchronously. Under system 2 no posting date is saved here; instead taxes
                    // are fetched again and replace the earlier Taxes array.
                    if (GarletorCache.ActiveVenue.AccountingSystem != 2)
                    {
                        SavePostingDate(pData.ExportID, pData.ReportAccountingType).Wait();
                    }
                    else
                    {
                        jArray = new JArray();
                        Taxes(ref jArray, ref pMessage, true);
                        jSent["Taxes"] = jArray;
                    }
                }
            }
            catch (Exception ex)
            {
                // An exception from any builder or database check ends here. The post flags are
                // cleared just as in the tax step.
                pMessage = ex.Message;
                mIsPost = mRePost = false;
                CustomLogger.CreateLog(GarletorCache.ActiveVenue.VenueID, LordaliaLogType.Transaction, "", ex);
                return false;
            }
            // The payload is completed with the export ID, the type as its integer value and
            // SetExportDate set to false. flagIsPost is not changed after its declaration, so
            // reaching this point returns true.
            pAccData = jSent;
            pAccData["SetExportDate"] = false;
            pAccData["ExportID"] = pData.ExportID;
            pAccData["AccountingType"] = (int)pData.ReportAccountingType;
            return flagIsPost;
        }

        /// <summary>
        /// Runs the same DateExported checks as the repost test in PostToSummary, but awaits them
        /// instead of blocking. For example, month-end 3 with DateExported filled returns true.
        /// Types other than the three listed are never treated as reposts.
        /// </summary>
        public static async Task<bool> CheckIsRepost(ReportAccountingType pReportAccountingType, int pExportID)
        {
            switch (pReportAccountingType)
            {
                case ReportAccountingType.Normal:
                    return await DBUtils.Exists("GarletorAccountingExports", "WHERE DateExported IS NOT NULL AND AccountingExportID=" + pExportID.ToString());
                case ReportAccountingType.NormalMonthEnd:
                    return await DBUtils.Exists("GarletorMonthEnds", "WHERE DateExported IS NOT NULL AND MonthEndID=" + pExportID.ToString());
                case ReportAccountingType.SalesRecon:
                    return await DBUtils.Exists("SdSalesRecon", "WHERE DateExported IS NOT NULL AND SalesReconID=" + pExportID.ToString());
                default:
                    return false;
            }
        }
        #endregion

    }
}
