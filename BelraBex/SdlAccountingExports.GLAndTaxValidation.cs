/*
 * Checks that the items an accounting export will post have GL or tax mappings, and builds a
 * message listing what is missing. ValidateGLCodes runs a chain of SQL queries over invoices,
 * transactions and goods received for one export, collecting the names of unmapped products,
 * levies, expense types, payment types and revenue centres. ValidateTaxMapping checks the venue's
 * own tax item settings, then per-tax mappings for Pastel or Xero. getExportIDString turns an
 * export ID and accounting type into the WHERE fragment that limits ValidateGLCodes' queries to
 * that export. Both validators read venue flags from SdlCache, return false with pResponse set
 * when something is missing, and log and rethrow any exception wrapped in a new Exception.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Data;
using System.Security.Cryptography;
using System.Data.SqlTypes;
using System.Data.Common;
using System.Xml.Serialization;
using System.IO.Compression;
using System.Net.Http;
using DatabaseHandlers;
using Infrastructure.Common;
using Infrastructure.Common.Enums;
using Infrastructure.Common.Structs;
using Logging;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using DatabaseHandlers.DatabaseInterface;

namespace BelraBex
{
    public partial class SdlAccountingExports
    {
        /// <summary>
        /// Returns true when the queries find nothing unmapped. Otherwise it returns false and sets
        /// pResponse to a header followed by one missing item per line. pAccountingType is read as
        /// a ReportAccountingType and, with pExportID, picks the row filter each query uses.
        /// Database errors do not come back as false: they are logged and rethrown.
        /// </summary>
        public static bool ValidateGLCodes(out string pResponse,int pExportID,int pAccountingType)
        {
            // An out parameter must be set on every path. It stays empty whenever true is
            // returned.
            pResponse = "";
            string lResponse=string.Empty;
            string lSQL = string.Empty;
            // Shared by every query up to the revenue-centre check. Contains before Add keeps each
            // name once, even when several queries or groups yield the same text.
            List<string> lSdlGLCodeMissing = new List<string>();
            try
            {
                // Both dates are read synchronously through .Result. lDateToCheck is bound as
                // @ReconDate, the inclusive upper bound, and lMonthEndToCheck as @PrevReconDate,
                // the exclusive lower bound. Only the invoice fragment from getExportIDString
                // refers to them.
                DateTime lDateToCheck = GetClosedAccountingDate(pExportID, pAccountingType, false).Result;
                DateTime lMonthEndToCheck = GetClosedAccountingDate(pExportID, pAccountingType, true).Result;
                // One handler serves every query below. Each query creates its command first, then
                // adds its parameters and timeout before executing.
                using (IDatabase lDatabase = DatabaseHandler.GetDatabaseHandler())
                {
                    // products which dont have any revenue sub account.
                    if (!SdlCache.ActiveVenue.PostSummaryTotals)
                    {
                        // Invoice-side product check, run only when the venue does not post
                        // summary totals. The inner joins keep only products on non-cancelled
                        // invoice lines inside the export's range, and GROUP BY returns each
                        // product once, named as "product / product type".
                        lSQL = @"select SdlProducts.name + ' / ' + SdlProductTypes.name FROM SdTransactions " 
                            + "WITH (NOLOCK) INNER JOIN SdlProducts WITH (NOLOCK) ON SdlProducts.ProductID=SdTransactions.ProductID " 
                            + "INNER JOIN SdlProductTypes WITH (NOLOCK) ON SdlProductTypes.ProductTypeID=SdlProducts.ProductTypeID " 
                            + "INNER JOIN SxInvoiceTransaction WITH (NOLOCK) ON SxInvoiceTransaction.TransactionID=SdTransactions.TransactionID " 
                            + "INNER JOIN SdInvoices WITH (NOLOCK) ON SdInvoices.InvoiceID=SxInvoiceTransaction.InvoiceID " 
                            + "WHERE " + getExportIDString(pExportID, pAccountingType, "SdInvoices") + " and SxInvoiceTransaction.IsCancelled=0 and " 
                            + "SdTransactions.ProductID is not null group by SdTransactions.ProductID,SdlProducts.name,SdlProductTypes.name";
                        // HAVING below refers to SdlProducts.ProductTypeID and SubCategoryID when
                        // these mappings are enabled, so those columns must be in GROUP BY or the
                        // query will not compile.
                        if (SdlCache.ActiveVenue.MapByCategory)
                        {
                            lSQL += ",SdlProducts.ProductTypeID";
                        }
                        if (SdlCache.ActiveVenue.MapBySubCategory)
                        {
                            lSQL += ",SdlProducts.SubCategoryID";
                        }
                        // A product is reported only when it has no product-level mapping and also
                        // none at each enabled category or sub-category level. A mapping at any of
                        // those levels clears it. Mappings tied to a revenue centre (PosRevenueID
                        // set) do not count here. Example: with MapByCategory on, a product with
                        // no own code whose type has a category code is not listed.
                        lSQL += " having (NOT EXISTS(select GLAccount from SdlGLCodes where SdlGLCodes.ProductID=SdTransactions.ProductID AND SdlGLCodes.PosRevenueID IS NULL))";
                        if (SdlCache.ActiveVenue.MapByCategory)
                        {
                            lSQL += " AND (NOT EXISTS(select GLAccount from SdlGLCodes where SdlGLCodes.CategoryID=SdlProducts.ProductTypeID AND SdlGLCodes.PosRevenueID IS NULL))";
                        }
                        if (SdlCache.ActiveVenue.MapBySubCategory)
                        {
                            lSQL += " AND (NOT EXISTS(select GLAccount from SdlGLCodes where SdlGLCodes.SubCategoryID=SdlProducts.SubCategoryID AND SdlGLCodes.PosRevenueID IS NULL))";
                        }
                        lSQL+=" order by SdTransactions.ProductID";

                        // These parameters feed the IssueDate range that getExportIDString returns
                        // for MonthEnd and SalesRecon. The AccountingExport fragment compares
                        // Pastel_ExportID instead and does not refer to them.
                        lDatabase.CreateCommand(lSQL, null);
                        lDatabase.AddParameter("@ReconDate", DbType.DateTime, DBUtils.SQLSetDateTimeParm(lDateToCheck), ParameterDirection.Input);
                        lDatabase.AddParameter("@PrevReconDate", DbType.DateTime, DBUtils.SQLSetDateTimeParm(lMonthEndToCheck), ParameterDirection.Input);
                        lDatabase.SetCommandTimeout(0);
                        using (DbDataReader lDataReader = lDatabase.ExecuteReader().Result)
                        {
                            while (lDataReader.Read())
                            {
                                // The name is read twice, once for the check and once to add it.
                                // Two products sharing both name and type name collapse into one
                                // entry.
                                if (!lSdlGLCodeMissing.Contains(lDatabase.SQLGetString(lDataReader, 0).Result))
                                {
                                    lSdlGLCodeMissing.Add(lDatabase.SQLGetString(lDataReader, 0).Result);
                                }
                            }
                        }

                        // levy
                        lSQL = @"select (select name from SdlLevies where LevyID=SdTransactions.LevyID) from SdTransactions " +
                            "where TransactionID in (select SxInvoiceTransaction.TransactionID " +
                            "from SxInvoiceTransaction where SxInvoiceTransaction.InvoiceID in (select InvoiceID " +
                            "from SdInvoices where " + getExportIDString(pExportID, pAccountingType, "SdInvoices") + ") " +
                            "and SxInvoiceTransaction.IsCancelled=0) and LevyID is not null group by LevyID " +
                            "having (select GLAccount from SdlGLCodes where LevyID=SdTransactions.LevyID) is null " +
                            "order by LevyID";
                        // Invoice-side levy check. A levy is listed when its SdlGLCodes lookup
                        // yields NULL, meaning no mapping row or a NULL GLAccount. The nested IN
                        // subqueries limit it to non-cancelled lines on invoices in the export.
                        lDatabase.CreateCommand(lSQL, null);
                        lDatabase.SetCommandTimeout(0);
                        lDatabase.AddParameter("@ReconDate", DbType.DateTime, DBUtils.SQLSetDateTimeParm(lDateToCheck), ParameterDirection.Input);
                        lDatabase.AddParameter("@PrevReconDate", DbType.DateTime, DBUtils.SQLSetDateTimeParm(lMonthEndToCheck), ParameterDirection.Input);
                        using (DbDataReader lDataReader = lDatabase.ExecuteReader().Result)
                        {
                            while (lDataReader.Read())
                            {
                                if (!lSdlGLCodeMissing.Contains(lDatabase.SQLGetString(lDataReader, 0).Result))
                                {
                                    lSdlGLCodeMissing.Add(lDatabase.SQLGetString(lDataReader, 0).Result);
                                }
                            }
                        }
                        //expense type
                        lSQL = @"select SdlExpenseTypes.name from SdTransactions T " +
                            "WITH (NOLOCK) INNER JOIN SdlExpenseTypes WITH (NOLOCK) ON SdlExpenseTypes.ExpenseTypeID=T.ExpenseTypeID " +
                            "LEFT JOIN SdlGLCodes WITH (NOLOCK) ON SdlGLCodes.ExpenseTypeID=T.ExpenseTypeID AND SdlGLCodes.PosRevenueID IS NULL " +
                            "LEFT JOIN SxInvoiceTransaction X WITH (NOLOCK) ON X.TransactionID=T.TransactionID " +
                            "LEFT JOIN SdInvoices WITH (NOLOCK) ON SdInvoices.InvoiceID=X.InvoiceID " +
                            "where " + getExportIDString(pExportID, pAccountingType, "SdInvoices") + " and " +
                            "X.IsCancelled=0 AND X.TransactionID IS NOT NULL AND SdInvoices.InvoiceID IS NOT NULL " +
                            "AND SdlGLCodes.GLAccount IS NULL and T.ExpenseTypeID is " +
                            "not null group by T.ExpenseTypeID,SdlExpenseTypes.name order by T.ExpenseTypeID";

                        // Invoice-side expense-type check. The LEFT JOIN to SdlGLCodes, filtered
                        // on GLAccount IS NULL, keeps expense types with no mapping that lacks a
                        // revenue centre. The IS NOT NULL tests on X and SdInvoices make the other
                        // left joins behave as inner joins.
                        lDatabase.CreateCommand(lSQL, null);
                        lDatabase.SetCommandTimeout(0);
                        lDatabase.AddParameter("@ReconDate", DbType.DateTime, DBUtils.SQLSetDateTimeParm(lDateToCheck), ParameterDirection.Input);
                        lDatabase.AddParameter("@PrevReconDate", DbType.DateTime, DBUtils.SQLSetDateTimeParm(lMonthEndToCheck), ParameterDirection.Input);
                        using (DbDataReader lDataReader = lDatabase.ExecuteReader().Result)
                        {
                            while (lDataReader.Read())
                            {
                                if (!lSdlGLCodeMissing.Contains(lDatabase.SQLGetString(lDataReader, 0).Result))
                                {
                                    lSdlGLCodeMissing.Add(lDatabase.SQLGetString(lDataReader, 0).Result);
                                }
                            }
                        }
                        //payment type
                        lSQL = @"select (select name from SdlPaymentTypes where PaymentTypeID=SdTransactions.PaymentTypeID) " +
                            "from SdTransactions where TransactionID in " +
                            "(select SxInvoiceTransaction.TransactionID from SxInvoiceTransaction where SxInvoiceTransaction.InvoiceID in " +
                            "(select InvoiceID from SdInvoices where " + getExportIDString(pExportID, pAccountingType, "SdInvoices") + ") " +
                            "and SxInvoiceTransaction.IsCancelled=0) and PaymentTypeID is not null group by PaymentTypeID " +
                            "having (select GLAccount from SdlGLCodes where PaymentTypeID=SdTransactions.PaymentTypeID) is null order by PaymentTypeID"; 
                        // Invoice-side payment-type check, built the same way as the levy query
                        // above: group per payment type and list those whose GLAccount lookup is
                        // NULL.
                        lDatabase.CreateCommand(lSQL, null);
                        lDatabase.SetCommandTimeout(0);
                        lDatabase.AddParameter("@ReconDate", DbType.DateTime, DBUtils.SQLSetDateTimeParm(lDateToCheck), ParameterDirection.Input);
                        lDatabase.AddParameter("@PrevReconDate", DbType.DateTime, DBUtils.SQLSetDateTimeParm(lMonthEndToCheck), ParameterDirection.Input);
                        using (DbDataReader lDataReader = lDatabase.ExecuteReader().Result)
                        {
                            while (lDataReader.Read())
                            {
                                if (!lSdlGLCodeMissing.Contains(lDatabase.SQLGetString(lDataReader, 0).Result))
                                {
                                    lSdlGLCodeMissing.Add(lDatabase.SQLGetString(lDataReader, 0).Result);
                                }
                            }
                        }
                    }
                    // Transaction-side product check. It runs whether or not summary totals are
                    // posted, and filters by the export column on SdTransactions instead of
                    // invoice dates. The grouping and HAVING rules match the invoice-side query.
                    lSQL = @"select SdlProducts.name + ' / ' + SdlProductTypes.name FROM SdTransactions " +
                        "WITH (NOLOCK) INNER JOIN SdlProducts WITH (NOLOCK) ON SdlProducts.ProductID=SdTransactions.ProductID " +
                        "INNER JOIN SdlProductTypes WITH (NOLOCK) ON SdlProductTypes.ProductTypeID=SdlProducts.ProductTypeID " +
                        "where " + getExportIDString(pExportID, pAccountingType, "SdTransactions") +
                        " and SdTransactions.ProductID is not null group by SdTransactions.ProductID,SdlProducts.name,SdlProductTypes.name";
                    // Same extra GROUP BY columns as before, needed by the category and
                    // sub-category HAVING tests below.
                    if (SdlCache.ActiveVenue.MapByCategory)
                    {
                        lSQL += ",SdlProducts.ProductTypeID";
                    }
                    if (SdlCache.ActiveVenue.MapBySubCategory)
                    {
                        lSQL += ",SdlProducts.SubCategoryID";
                    }
                    lSQL += " having (NOT EXISTS(select GLAccount from SdlGLCodes where SdlGLCodes.ProductID=SdTransactions.ProductID AND SdlGLCodes.PosRevenueID IS NULL))";
                    if (SdlCache.ActiveVenue.MapByCategory)
                    {
                        lSQL += " AND (NOT EXISTS(select GLAccount from SdlGLCodes where SdlGLCodes.CategoryID=SdlProducts.ProductTypeID AND SdlGLCodes.PosRevenueID IS NULL))";
                    }
                    if (SdlCache.ActiveVenue.MapBySubCategory)
                    {
                        lSQL += " AND (NOT EXISTS(select GLAccount from SdlGLCodes where SdlGLCodes.SubCategoryID=SdlProducts.SubCategoryID AND SdlGLCodes.PosRevenueID IS NULL))";
                    }
                    lSQL += " order by SdTransactions.ProductID";

                    // No parameters are added here because the SdTransactions fragment has no @
                    // placeholders.
                    lDatabase.CreateCommand(lSQL, null);
                    lDatabase.SetCommandTimeout(0);
                    using (DbDataReader lDataReader = lDatabase.ExecuteReader().Result)
                    {
                        while (lDataReader.Read())
                        {
                            if (!lSdlGLCodeMissing.Contains(lDatabase.SQLGetString(lDataReader, 0).Result))
                            {
                                lSdlGLCodeMissing.Add(lDatabase.SQLGetString(lDataReader, 0).Result);
                            }
                        }
                    }
                    //purchase side
                    // suppliers goods received
                    if(!SdlCache.ActiveVenue.PastelExludeSuppliersGRVs)
                    {
                        // Purchase-side check on goods received, skipped when
                        // PastelExludeSuppliersGRVs is set. Passing "H" hits the default branch of
                        // getExportIDString, giving e.g. "H.MonthEndID=12" for month end 12.
                        // Products count as mapped by Purchase_ProductID, not by the sales-side
                        // columns.
                        lSQL = @"select SdlProducts.Name + ' / ' + SdlProductTypes.Name from SdlGoodsReceivedDetail WITH (NOLOCK) " +
                        "INNER JOIN SdlGoodsReceivedHeader H WITH (NOLOCK) ON H.OrderNumber=SdlGoodsReceivedDetail.OrderNumber " +
                        "INNER JOIN SdlProducts WITH (NOLOCK) ON SdlProducts.ProductID=SdlGoodsReceivedDetail.ProductID " +
                        "INNER JOIN SdlProductTypes WITH (NOLOCK) ON SdlProductTypes.ProductTypeID=SdlProducts.ProductTypeID " +
                        "where " + getExportIDString(pExportID, pAccountingType, "H") + " and SdlGoodsReceivedDetail.ProductID is not null GROUP BY " +
                        "SdlGoodsReceivedDetail.ProductID,SdlProductTypes.Name,SdlProducts.Name " +
                        "having NOT EXISTS(select SdlGLCodes.GLAccount from SdlGLCodes where SdlGLCodes.Purchase_ProductID=SdlGoodsReceivedDetail.ProductID) " +
                        "order by SdlGoodsReceivedDetail.ProductID";
                        lDatabase.CreateCommand(lSQL, null);
                        lDatabase.SetCommandTimeout(0);
                        using (DbDataReader lDataReader = lDatabase.ExecuteReader().Result)
                        {
                            while (lDataReader.Read())
                            {
                                if (!lSdlGLCodeMissing.Contains(lDatabase.SQLGetString(lDataReader, 0).Result))
                                {
                                    lSdlGLCodeMissing.Add(lDatabase.SQLGetString(lDataReader, 0).Result);
                                }
                            }
                        }
                    }
                    //levy
                    lSQL = "select (select name from SdlLevies where LevyID=SdTransactions.LevyID) from SdTransactions where " + getExportIDString(pExportID, pAccountingType, "SdTransactions") + " and LevyID is not null group by LevyID having (select GLAccount from SdlGLCodes where LevyID=SdTransactions.LevyID) is null order by LevyID";
                    // Transaction-side levy check: one row per levy on this export whose GLAccount
                    // lookup is NULL.
                    lDatabase.CreateCommand(lSQL, null);
                    lDatabase.SetCommandTimeout(0);
                    using (DbDataReader lDataReader = lDatabase.ExecuteReader().Result)
                    {
                        while (lDataReader.Read())
                        {
                            if (!lSdlGLCodeMissing.Contains(lDatabase.SQLGetString(lDataReader, 0).Result))
                            {
                                lSdlGLCodeMissing.Add(lDatabase.SQLGetString(lDataReader, 0).Result);
                            }
                        }
                    }

                    //expense type
                    lSQL = "select (select name from SdlExpenseTypes where ExpenseTypeID=SdTransactions.ExpenseTypeID) from SdTransactions where " + getExportIDString(pExportID, pAccountingType, "SdTransactions") + " and ExpenseTypeID is not null group by ExpenseTypeID having ((select TOP 1 GLAccount from SdlGLCodes where ExpenseTypeID=SdTransactions.ExpenseTypeID AND SdlGLCodes.PosRevenueID IS NULL) is null) order by ExpenseTypeID";
                    // Transaction-side expense-type check. TOP 1 keeps the subquery to a single
                    // value when a type has several mappings. Only mappings without a revenue
                    // centre clear the type.
                    lDatabase.CreateCommand(lSQL, null);
                    lDatabase.SetCommandTimeout(0);
                    using (DbDataReader lDataReader = lDatabase.ExecuteReader().Result)
                    {
                        while (lDataReader.Read())
                        {
                            if (!lSdlGLCodeMissing.Contains(lDatabase.SQLGetString(lDataReader, 0).Result))
                            {
                                lSdlGLCodeMissing.Add(lDatabase.SQLGetString(lDataReader, 0).Result);
                            }
                        }
                    }
                    //payment type
                    lSQL = "select (select name from SdlPaymentTypes where PaymentTypeID=SdTransactions.PaymentTypeID) from SdTransactions where " + getExportIDString(pExportID, pAccountingType, "SdTransactions") + " and PaymentTypeID is not null group by PaymentTypeID having (select GLAccount from SdlGLCodes where PaymentTypeID=SdTransactions.PaymentTypeID) is null order by PaymentTypeID";
                    // Transaction-side payment-type check, the last query whose results join the
                    // shared list.
                    lDatabase.CreateCommand(lSQL, null);
                    lDatabase.SetCommandTimeout(0);
                    using (DbDataReader lDataReader = lDatabase.ExecuteReader().Result)
                    {
                        while (lDataReader.Read())
                        {
                            if (!lSdlGLCodeMissing.Contains(lDatabase.SQLGetString(lDataReader, 0).Result))
                            {
                                lSdlGLCodeMissing.Add(lDatabase.SQLGetString(lDataReader, 0).Result);
                            }
                        }
                    }
                    // Everything gathered so far is judged together, so one failure message covers
                    // every kind of missing mapping.
                    if (lSdlGLCodeMissing.Count > 0)
                    {
                        // Null and blank names, such as those from a subquery that found no name,
                        // are ignored. If every entry is blank, validation moves on. Example: ["",
                        // "Beer / Drinks"] fails and lists only "Beer / Drinks".
                        if (lSdlGLCodeMissing.Any(E => !string.IsNullOrEmpty(E)&&!string.IsNullOrEmpty(E.Trim())))
                        {
                            // One fixed header is used whatever kind of item is missing. Each name
                            // follows on its own line.
                            lResponse = "The following items are either Inactive or are not items which are marked as Can be Sold and therefore do not exist in the GL Mappings.\n\nPlease rectify these items accordingly and update their GL Codes before continuing.\n";
                            foreach (var lContainer in lSdlGLCodeMissing)
                            {
                                if (!string.IsNullOrEmpty(lContainer))
                                {
                                    lResponse += "\n" + lContainer;
                                }
                            }
                            // Returns before the revenue-centre check, so at most one message is
                            // produced per call.
                            pResponse = lResponse;
                            return false;
                        }
                    }

                    // Revenue centres are checked only after all other mappings passed. The list
                    // is reset so the message names revenue centres alone.
                    if (SdlCache.ActiveVenue.MapRevCentres)
                    {
                        lSdlGLCodeMissing = new List<string>();

                        // Lists revenue centres used on non-cancelled invoice lines in the export
                        // range that have no SdlGLCodes row for their PosRevenueID. The IS NOT
                        // NULL tests turn the invoice left joins into required matches.
                        lSQL = "SELECT SdlPOSRevenueCentres.name FROM SdTransactions " +
                            "WITH (NOLOCK) INNER JOIN SdlPOSRevenueCentres WITH (NOLOCK) ON SdlPOSRevenueCentres.PosRevenueID=SdTransactions.RevenueCentreID " +
                            "LEFT JOIN SxInvoiceTransaction WITH (NOLOCK) ON SxInvoiceTransaction.TransactionID=SdTransactions.TransactionID " +
                            "LEFT JOIN SdInvoices WITH (NOLOCK) ON SdInvoices.InvoiceID=SxInvoiceTransaction.InvoiceID " +
                            "LEFT JOIN SdlGLCodes WITH (NOLOCK) ON SdlGLCodes.PosRevenueID=SdTransactions.RevenueCentreID " +
                            "WHERE SxInvoiceTransaction.TransactionID IS NOT NULL AND SdInvoices.InvoiceID IS NOT NULL AND "
                            + getExportIDString(pExportID, pAccountingType, "SdInvoices") + " AND SxInvoiceTransaction.IsCancelled=0 AND " 
                            + "SdlGLCodes.GLAccount IS NULL GROUP BY SdTransactions.RevenueCentreID,SdlPOSRevenueCentres.name ORDER BY SdTransactions.RevenueCentreID";

                        lDatabase.CreateCommand(lSQL, null);
                        lDatabase.SetCommandTimeout(0);
                        // The invoice fragment again needs the two date parameters.
                        lDatabase.AddParameter("@ReconDate", DbType.DateTime, DBUtils.SQLSetDateTimeParm(lDateToCheck), ParameterDirection.Input);
                        lDatabase.AddParameter("@PrevReconDate", DbType.DateTime, DBUtils.SQLSetDateTimeParm(lMonthEndToCheck), ParameterDirection.Input);
                        using (DbDataReader lDataReader = lDatabase.ExecuteReader().Result)
                        {
                            while (lDataReader.Read())
                            {
                                if (!lSdlGLCodeMissing.Contains(lDatabase.SQLGetString(lDataReader, 0).Result))
                                {
                                    lSdlGLCodeMissing.Add(lDatabase.SQLGetString(lDataReader, 0).Result);
                                }
                            }
                        }

                        // Unlike the earlier check, any row at all fails here. There is no test
                        // for non-blank names.
                        if (lSdlGLCodeMissing.Count > 0)
                        {
                            lResponse = "The following items are either Inactive or are not items which are marked as Can be Sold and therefore do not exist in the GL Mappings.\n\nPlease rectify these items accordingly and update their GL Codes before continuing.\n";
                            foreach (var lContainer in lSdlGLCodeMissing)
                            {
                                if (!string.IsNullOrEmpty(lContainer))
                                {
                                    lResponse += "\n" + lContainer;
                                }
                            }
                            pResponse = lResponse;
                            return false;
                        }
                    }
                }
            }
            catch (Exception e)
            {
                // The venue ID is logged with the exception. The rethrow keeps the original as
                // InnerException, so callers see a failure, not a false result.
                CustomLogger.CreateLog(SdlCache.ActiveVenue.VenueID, LordaliaLogType.Error, "", e);
                throw new Exception("Could not check export info", e);
            }
            // Reached only when every query found nothing to report.
            return true;
        }

        /// <summary>
        /// Builds a SQL WHERE fragment that limits a query to one export, based on the accounting
        /// type and the name passed for the table being filtered. pFromTable is matched
        /// case-sensitively. Only "SdTransactions", "SdInvoices" and "SdlGoodsReceivedDetail" get
        /// special fragments, and any other name is used as a column qualifier. The ID and venue
        /// account are concatenated into the SQL text.
        /// </summary>
        private static string getExportIDString(int pExportID,int pAccountingType,string pFromTable)
        {
            // Accounting type values outside the three cases fall through to the final return.
            switch ((ReportAccountingType)pAccountingType)
            {
                case ReportAccountingType.MonthEnd:
                    switch (pFromTable)
                    {
                        case "SdTransactions":
                            // Left unqualified. Callers pass this name for queries whose export
                            // column lives on SdTransactions.
                            return " MonthEndID=" + pExportID;
                        case "SdInvoices":
                            // Half-open range on invoice issue date. It needs @PrevReconDate and
                            // @ReconDate added to the command. An invoice issued exactly at
                            // @PrevReconDate falls in the earlier export, and one at @ReconDate
                            // falls in this one.
                            return " IssueDate>@PrevReconDate AND IssueDate<=@ReconDate";
                        case "SdlGoodsReceivedDetail":
                            // A goods-received line qualifies when its header has a supplier other
                            // than the venue's own account and was received before this month
                            // end's date. It must also be after the latest earlier month end's
                            // date, unless no earlier month end exists, in which case there is no
                            // lower bound.
                            return " (EXISTS(SELECT H.DateTimeReceived FROM SdlGoodsReceivedHeader H WITH (NOLOCK) WHERE H.OrderNumber=SdlGoodsReceivedDetail.OrderNumber AND H.SupplierID IS NOT NULL AND H.SupplierID <> " + SdlCache.ActiveVenue.AccountID + " AND H.DateTimeReceived < (SELECT MonthEndDate FROM SdlMonthEnds WITH (NOLOCK) WHERE MonthEndID=" + pExportID + ") AND ((NOT EXISTS(SELECT MonthEndID FROM SdlMonthEnds M WITH (NOLOCK) WHERE M.MonthEndID < " + pExportID + ")) OR (H.DateTimeReceived > (SELECT MAX(MonthEndDate) FROM SdlMonthEnds M WITH (NOLOCK) WHERE M.MonthEndID < " + pExportID + ")))))";

                        default:
                            // Example: month end 12 with "H" gives "H.MonthEndID=12".
                            return string.Format("{0}.MonthEndID={1}", pFromTable, pExportID);
                    }
                case ReportAccountingType.SalesRecon:
                    switch (pFromTable)
                    {
                        case "SdTransactions":
                            // Sales-recon version of the unqualified SdTransactions filter.
                            return " SalesReconID=" + pExportID;
                        case "SdInvoices":
                            // Same invoice date window and parameters as the month-end case.
                            return " IssueDate>@PrevReconDate AND IssueDate<=@ReconDate";
                        case "SdlGoodsReceivedDetail":
                            // Same goods-received window as the month-end case, measured against
                            // SdSalesRecon dates and IDs.
                            return " (EXISTS(SELECT H.DateTimeReceived FROM SdlGoodsReceivedHeader H WITH (NOLOCK) WHERE H.OrderNumber=SdlGoodsReceivedDetail.OrderNumber AND H.SupplierID IS NOT NULL AND H.SupplierID <> " + SdlCache.ActiveVenue.AccountID + " AND H.DateTimeReceived < (SELECT SalesReconDate FROM SdSalesRecon WITH (NOLOCK) WHERE SalesReconID=" + pExportID + ") AND ((NOT EXISTS(SELECT SalesReconID FROM SdSalesRecon M WITH (NOLOCK) WHERE M.SalesReconID < " + pExportID + ")) OR (H.DateTimeReceived > (SELECT MAX(SalesReconDate) FROM SdSalesRecon M WITH (NOLOCK) WHERE M.SalesReconID < " + pExportID + ")))))";

                        default:
                            // Example: sales recon 7 with "SdInvoices2" gives
                            // "SdInvoices2.SalesReconID=7".
                            return string.Format("{0}.SalesReconID={1}", pFromTable, pExportID);
                    }
                case ReportAccountingType.AccountingExport:
                    switch (pFromTable)
                    {
                        case "SdlGoodsReceivedDetail":
                            // For accounting exports, a goods-received line qualifies when its
                            // header carries this export's Pastel_ExportID.
                            return " (EXISTS(" +
                                "SELECT H.DateTimeReceived FROM SdlGoodsReceivedHeader H WITH (NOLOCK) WHERE " +
                                "H.OrderNumber=SdlGoodsReceivedDetail.OrderNumber AND H.Pastel_ExportID=" + pExportID + "))";

                        default:
                            // Used for SdTransactions, SdInvoices and "H" alike. Example: export
                            // 30 with "SdInvoices" gives "SdInvoices.Pastel_ExportID=30".
                            return string.Format("{0}.Pastel_ExportID={1}", pFromTable, pExportID);
                    }
            }
            // Fallback for unrecognised accounting types, giving the same shape as the
            // AccountingExport default.
            return string.Format("{0}.Pastel_ExportID={1}", pFromTable, pExportID);
        }

        /// <summary>
        /// Returns true only when the venue-level tax items and the tax mappings for the chosen
        /// system are all set. pAccountingSystem must be Xero or Pastel. pExportID &gt; 0 checks
        /// the taxes used by that export, while 0 or less checks every active tax.
        /// pReportAccountingType picks which export column identifies the transactions.
        /// </summary>
        public static bool ValidateTaxMapping(out string pResponse,int pExportID, int pAccountingSystem, int pReportAccountingType)
        {
            pResponse = "";
            // Any other accounting system returns false with an empty pResponse, before any
            // database work.
            if (pAccountingSystem != (int)AccountingApiType.Xero && pAccountingSystem != (int)AccountingApiType.Pastel)
            {
                return false;
            }
            string lSQL;
            // Filled first with venue-level tax items that are unset, then with unmapped tax names
            // from the query. Everything in it is reported together.
            List<string> lSdlGLCodeMissing = new List<string>();
            try
            {
                var lVenue=SdlCache.ActiveVenueFromDB;
                // Shared mapping filter, extended per system. A mapping counts only when it also
                // carries that system's identifier column.
                string lTaxErrorSQLSelection="FROM SdlPastelMappings P WITH (NOLOCK) WHERE P.TaxID IS NOT NULL";
                string lExportIDColumn = "";
                string lFrom = "";
                string lExportIDColumnOfExportTable = "";
                // These names join transactions to their export table for the long-stay check, and
                // give the transaction column for the per-export query. Any value other than
                // MonthEnd or SalesRecon is treated as an accounting export.
                switch ((ReportAccountingType)pReportAccountingType)
                {
                    case ReportAccountingType.MonthEnd:
                        lExportIDColumn = "MonthEndID";
                        lFrom = "SdlMonthEnds";
                        lExportIDColumnOfExportTable = "MonthEndID";
                        break;
                    case ReportAccountingType.SalesRecon:
                        lExportIDColumn = "SalesReconID";
                        lFrom = "SdSalesRecon";
                        lExportIDColumnOfExportTable = "SalesReconID";
                        break;
                    case ReportAccountingType.AccountingExport:
                    default:
                        lExportIDColumn = "Pastel_ExportID";
                        lFrom = "SdlAccountingExports";
                        lExportIDColumnOfExportTable = "AccountingExportID";
                        break;
                }
                // For Pastel, venue tax items are numeric IDs, and 0 means not set.
                if (pAccountingSystem == (int)AccountingApiType.Pastel)
                {

                    lTaxErrorSQLSelection += " AND P.Pastel_InternalID IS NOT NULL";

                    if (SdlCache.ActiveVenue.PastelAccommodationTaxItemID == 0)
                    {
                        lSdlGLCodeMissing.Add("Accommodation Tax");
                    }
                    if (SdlCache.ActiveVenue.PastelExpensesTaxItemID == 0)
                    {
                        lSdlGLCodeMissing.Add("Expenses Tax");
                    }
                    // Long stay is unset at 0 or any negative value, while the other IDs are
                    // compared only with 0.
                    if (SdlCache.ActiveVenue.PastelLongStayTaxItemID <= 0)
                    {
                        // A long-stay tax item is required when any cached tax is active with its
                        // rule active. Otherwise it is required only when some long-stay
                        // transaction belongs to an export whose DateExported is still NULL.
                        if (SdlCache.Taxes.Any(T => T.mIsActive && T.mRuleActive))
                        {
                            lSdlGLCodeMissing.Add("Long Stay Tax");
                        }
                        else if (DBUtils.Exists("SdTransactions T", "INNER JOIN " + lFrom + " E WITH (NOLOCK) ON T." + lExportIDColumn + "=E." + lExportIDColumnOfExportTable + " WHERE T.IsLongStay=" + DatabaseHandler.SQLBoolean(true) + " AND E.DateExported IS NULL", null, null, null).Result)
                        {
                            lSdlGLCodeMissing.Add("Long Stay Tax");
                        }
                    }
                    if (SdlCache.ActiveVenue.PastelPurchasesTaxItemID == 0)
                    {
                        lSdlGLCodeMissing.Add("Purchases Tax");
                    }
                }
                else if (pAccountingSystem == (int)AccountingApiType.Xero)
                {

                    // For Xero, venue tax items are codes, and a null or empty string means not
                    // set.
                    lTaxErrorSQLSelection += " AND P.InternalCode IS NOT NULL";

                    if (string.IsNullOrEmpty(SdlCache.ActiveVenue.PastelAccommodationTaxItemCode))
                    {
                        lSdlGLCodeMissing.Add("Accommodation Tax");
                    }
                    if (string.IsNullOrEmpty(SdlCache.ActiveVenue.PastelExpensesTaxItemCode))
                    {
                        lSdlGLCodeMissing.Add("Expenses Tax");
                    }
                    // Same long-stay rule as the Pastel branch, tested on the code.
                    if (string.IsNullOrEmpty(SdlCache.ActiveVenue.PastelLongStayTaxItemCode))
                    {
                        if (SdlCache.Taxes.Any(T => T.mIsActive && T.mRuleActive))
                        {
                            lSdlGLCodeMissing.Add("Long Stay Tax");
                        }
                        else if (DBUtils.Exists("SdTransactions T", "INNER JOIN " + lFrom + " E WITH (NOLOCK) ON T." + lExportIDColumn + "=E." + lExportIDColumnOfExportTable + " WHERE T.IsLongStay=" + DatabaseHandler.SQLBoolean(true) + " AND E.DateExported IS NULL", null, null, null).Result)
                        {
                            lSdlGLCodeMissing.Add("Long Stay Tax");
                        }
                    }
                    if (string.IsNullOrEmpty(SdlCache.ActiveVenue.PastelPurchasesTaxItemCode))
                    {
                        lSdlGLCodeMissing.Add("Purchases Tax");
                    }
                }
                // The tax query below depends only on pExportID to choose between the per-export
                // and whole-setup forms.
                using (IDatabase lDatabase = DatabaseHandler.GetDatabaseHandler())
                {

                    //tax not mapped with accounting system (pastel or xero)

                     if (pExportID>0)
                    {
                        // Per-export query: one row per tax and long-stay flag used by the
                        // export's transactions, returned only when unmapped. A normal tax needs a
                        // mapping with the same TaxID, and a long-stay one needs a mapping whose
                        // TaxID is its negative. Example: tax 5 is mapped by row 5 and, for long
                        // stay, by row -5. Long-stay rows get " Long Stay" appended.
                        lSQL = @"SELECT SdlTaxes.Name + (CASE WHEN (SdTransactions.IsLongStay="+ DatabaseHandler.SQLBoolean(true) + ") THEN (' Long Stay') ELSE ('') END) FROM SdTransactions WITH (NOLOCK) " +
                        "INNER JOIN SdlTaxes WITH (NOLOCK) ON SdlTaxes.TaxID=SdTransactions.Tax1_TaxID " +
                        "WHERE SdTransactions." + lExportIDColumn + "=" + pExportID + " AND SdTransactions.Tax1_TaxID IS NOT NULL " +
                        "GROUP BY SdTransactions.Tax1_TaxID,SdlTaxes.Name,SdTransactions.IsLongStay " +
                        "HAVING (SdTransactions.IsLongStay=" + DatabaseHandler.SQLBoolean(false) + " AND NOT EXISTS(SELECT P.TaxID " + lTaxErrorSQLSelection + " AND P.TaxID=SdTransactions.Tax1_TaxID)) " +
                        "OR (SdTransactions.IsLongStay=" + DatabaseHandler.SQLBoolean(true) + " AND NOT EXISTS(SELECT P.TaxID " + lTaxErrorSQLSelection + " AND ((-1) * P.TaxID)=SdTransactions.Tax1_TaxID)) " +
                        "ORDER BY SdTransactions.Tax1_TaxID";                        
                        
                        lDatabase.CreateCommand(lSQL, null);
                    }
                     else
                    {
                        // Whole-setup query over active taxes, returning two columns. The first is
                        // the name when no normal mapping exists, the second is name plus " - Long
                        // Stay" when no negated mapping exists, and each is otherwise ''. The
                        // WHERE requires the long-stay gap only for taxes whose rule is active.
                        lSQL = "SELECT " +
                        "(CASE WHEN (TaxID NOT IN (SELECT P.TaxID " + lTaxErrorSQLSelection + ")) THEN (SELECT Name) ELSE (SELECT '') END)," +
                        "(CASE WHEN (TaxID NOT IN (SELECT (-1 * P.TaxID) " + lTaxErrorSQLSelection + ")) THEN (SELECT Name + ' - Long Stay') ELSE (SELECT '') END) " +
                        "FROM SdlTaxes WITH (NOLOCK) " +
                        "WHERE IsActive = " + DatabaseHandler.SQLBoolean(true) + " " +
                        "AND (TaxID NOT IN (SELECT P.TaxID " + lTaxErrorSQLSelection + ") " +
                        "OR ((RuleActive = " + DatabaseHandler.SQLBoolean(true) + ") " +
                        "AND TaxID NOT IN (SELECT (-1 * P.TaxID) " + lTaxErrorSQLSelection + " AND P.TaxID < 0)))";

                        lDatabase.CreateCommand(lSQL, null);
                    }
                    lDatabase.SetCommandTimeout(0);
                    using (DbDataReader lDataReader = lDatabase.ExecuteReader().Result)
                    {
                        while (lDataReader.Read())
                        {
                            // The query selects either a tax name or an empty string, so an empty
                            // value means nothing to report in that column.
                            string lResponse = lDatabase.SQLGetString(lDataReader, 0).Result;
                            // In the per-export form, the first non-empty name ends the call with
                            // a fixed message, without naming the tax or the venue-level gaps. The
                            // continue also keeps column 1 from being read, since that query
                            // returns a single column.
                            if (pExportID > 0)
                            {
                                if (string.IsNullOrEmpty(lResponse))
                                {
                                    continue;
                                }
                                else
                                {
                                    pResponse = "You need to first link the Xero tax codes before posting. Once completed please try again";
                                    return false;
                                }
                            }
                            //long stay = false case for taxid
                            if (!string.IsNullOrEmpty(lResponse) && !lSdlGLCodeMissing.Contains(lResponse))
                            {
                                // Column 0 holds the normal, non-long-stay gap for this tax.
                                lSdlGLCodeMissing.Add(lResponse);
                            }
                            //long stay = true case for taxid
                            lResponse = lDatabase.SQLGetString(lDataReader, 1).Result;
                            // Column 1 holds the long-stay gap. Both columns can add an entry for
                            // the same tax.
                            if (!string.IsNullOrEmpty(lResponse) && !lSdlGLCodeMissing.Contains(lResponse))
                            {
                                lSdlGLCodeMissing.Add(lResponse);
                            }
                        }
                    }
                    // Also catches the venue-level gaps gathered before the query. In the
                    // per-export form, it is reached only when no unmapped tax row came back.
                    if (lSdlGLCodeMissing.Count > 0)
                    {
                        pResponse = "The following taxes are not mapped with accounting system.\n";
                        foreach (var lContainer in lSdlGLCodeMissing)
                        {
                            pResponse += "\n" + lContainer;
                        }
                        return false;
                    }
                }
            }
            catch (Exception e)
            {
                // Same handling as ValidateGLCodes: log with the venue ID, then rethrow wrapped,
                // so callers never get a false result from an exception.
                CustomLogger.CreateLog(SdlCache.ActiveVenue.VenueID, LordaliaLogType.Error, "", e);
                throw new Exception("Could not check export info", e);
            }
            // Reached when the system is supported and no venue setting or tax mapping is missing.
            return true;
        }
    }
}
