/*
 * Checks and totals the data behind an accounting export. ValidateRevCentreMapping queries the
 * revenue centres used by an export's transactions that have no mapping with a non-empty GUID, and
 * turns any it finds into a confirmation prompt. The charge, payment and others helpers each hand
 * an empty list of JObjects to TaxInvoices, RetainedCredits, Payments, ExpenseAllocations or
 * CreditNotes for one export ID, then sum fields of what comes back. GetAccountingData picks
 * export or summary data by accounting type and, when the active venue posts summary totals,
 * builds line items and posts them, returning the post response or an error object. The helpers
 * wrap failures in a new exception, while GetAccountingData logs them and returns what it has so
 * far.
 */
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Linq;
using DatabaseHandlers.DatabaseInterface;
using Infrastructure.Common;
using Infrastructure.Common.Enums;
using Infrastructure.Common.Structs;
using Logging;
using DatabaseHandlers;
using Newtonsoft.Json.Linq;
using System.Threading.Tasks;
using AutoMapper.Internal;

namespace BelraBex
{
    /// <summary>
    /// Class is used to manage Xero accounting exports and handling
    /// </summary>
    public partial class SdlAccountingExports
    {
        /// <summary>
        /// Used to validate Xero tracking caterory
        /// </summary>
        /// <param name="pResponse">Response message output paramater</param>
        /// <param name="pExportID">Export ID</param>
        /// <param name="pAccountingSystem">Accounting system</param>
        /// <param name="pReportAccountingType">Accounting type</param>
        public static bool ValidateRevCentreMapping(out string pResponse, int pExportID, int pAccountingSystem, int pReportAccountingType)
        {
            pResponse = "";
            // Only accounting system 2 is checked; any other value returns false at once with an
            // empty response.
            if (pAccountingSystem != 2) return false;
            string lSql;
            List<string> lPendingRevCentres = new List<string>();
            try
            {
                string lFieldName = "";
                var lReportType = (ReportAccountingType)pReportAccountingType;
                // Picks the column that links a transaction to the export; any type other than
                // MonthEnd and SalesRecon falls back to Pastel_ExportID.
                switch (lReportType)
                {
                    case ReportAccountingType.MonthEnd:
                        lFieldName = "MonthEndID";
                        break;
                    case ReportAccountingType.SalesRecon:
                        lFieldName = "SalesReconID";
                        break;
                    default:
                        lFieldName = "Pastel_ExportID";
                        break;
                }
                using (IDatabase lDatabase = DatabaseHandler.GetDatabaseHandler())
                {
                    // The LEFT JOIN only matches mappings whose GUID is set and not the empty
                    // GUID, and "P.MappingID IS NULL" keeps the centres with no such match;
                    // grouping by ID and name gives each unmapped centre once, sorted by name.
                    lSql = "SELECT GarletorPOSRevenueCentres.name FROM SdTransactions WITH (NOLOCK) " +
                           "INNER JOIN GarletorPOSRevenueCentres WITH (NOLOCK) ON GarletorPOSRevenueCentres.PosRevenueID=RevenueCentreID" +
                           string.Format(" LEFT JOIN GarletorPastelMappings P WITH (NOLOCK) ON P.PosRevenueID=RevenueCentreID AND P.InternalGUID IS NOT NULL AND P.InternalGUID<>'{0}'", Guid.Empty) +
                           string.Format(" WHERE {0}=", lFieldName) + pExportID.ToString() +
                           " AND P.MappingID IS NULL" +
                           " GROUP BY RevenueCentreID,GarletorPOSRevenueCentres.name" +
                           " ORDER BY GarletorPOSRevenueCentres.name";

                    lDatabase.CreateCommand(lSql, null);
                    lDatabase.SetCommandTimeout(0);
                    // ExecuteReader and SQLGetString return tasks, and reading Result blocks until
                    // each finishes, so the method stays synchronous.
                    using (DbDataReader lrs = lDatabase.ExecuteReader(true).Result)
                    {
                        while (lrs.Read())
                        {
                            string lStr = lDatabase.SQLGetString(lrs, 0).Result;
                            // The query returns only one column. The else branch reads column 1
                            // only when the result has more than one column.
                            if (pExportID > 0)
                            {
                                // Blank names and names already collected are skipped, so each
                                // centre is listed once in the message.
                                if (!string.IsNullOrEmpty(lStr) && !string.IsNullOrEmpty(lStr) && !lPendingRevCentres.Contains(lStr))
                                    lPendingRevCentres.Add(lStr);
                            }
                            else
                            {
                                if (!string.IsNullOrEmpty(lStr) && !lPendingRevCentres.Contains(lStr))
                                    lPendingRevCentres.Add(lStr);
                                if (lrs.FieldCount > 1)
                                {
                                    lStr = lDatabase.SQLGetString(lrs, 1).Result;
                                    if (!string.IsNullOrEmpty(lStr) && !lPendingRevCentres.Contains(lStr))
                                        lPendingRevCentres.Add(lStr);
                                }
                            }
                        }
                    }
                    // Any unmapped centre makes the result false and fills the prompt; for
                    // example, centres "Bar" and "Deck" give the fixed text, then "\nBar\nDeck",
                    // then "\n\nContinue?".
                    if (lPendingRevCentres.Count > 0)
                    {
                        pResponse = "The following Tracking Categories does not exists in Xero. New categories will automatically be created to enable the posting per revenue centre. Alternatively remove the setting to post by revenue centre.";
                        foreach (var lRevCentre in lPendingRevCentres)
                        {
                            pResponse += "\n" + lRevCentre;
                        }
                        pResponse += "\n\nContinue?";
                        return false;
                    }
                }
            }
            catch (Exception lEx)
            {
                // The log entry uses the active venue's ID from GarletorCache; the error is then
                // rethrown with the original exception as its inner exception.
                CustomLogger.CreateLog(GarletorCache.ActiveVenue.VenueID, LordaliaLogType.AccountExport, "", lEx);
                throw (new Exception("Could not check export info", lEx));
            }
            // Reached only when the query found no unmapped centre, leaving pResponse empty.
            return true;
        }

        /// <summary>
        /// Used to get lines total
        /// </summary>
        /// <param name="pLines">List of lines</param>
        private static decimal getTotal(JToken pLines)
        {
            decimal lTotal = 0;
            // Each child's "Total" goes through Convert.ToDecimal; lines of 10.50 and 4.25 give
            // 14.75, and no lines give 0.
            foreach (var jToken in pLines)
            {
                lTotal = lTotal + Convert.ToDecimal(jToken["Total"]);
            }
            return lTotal;
        }

        /// <summary>
        /// Used to get export charges.
        /// </summary>
        /// <param name="pExportID">EXport ID</param>
        private static decimal GetCharges(int pExportID)
        {
            // GetAwaiter().GetResult() blocks on the async version and rethrows the exception
            // itself rather than an AggregateException.
            return GetChargesAsync(pExportID).GetAwaiter().GetResult();
        }

        /// <summary>
        /// Used to get export charges asynchronously.
        /// </summary>
        /// <param name="pExportID">EXport ID</param>
        private static async Task<decimal> GetChargesAsync(int pExportID)
        {
            decimal lTotal = 0;
            try
            {
                // Both totals run on thread-pool threads at the same time; WhenAll returns them in
                // list order, and if either throws, the await rethrows and the catch below wraps
                // it.
                decimal[] lAmounts = await Task.WhenAll(new List<Task<decimal>>
                {
                    Task.Run(() => GetInvoiceCharges(pExportID)),
                    Task.Run(() => GetRetCredCharges(pExportID))
                });
                // For example, invoice charges of 200 and retained-credit charges of 50 give 250.
                for (int i = 0; i < lAmounts.Length; i++)
                {
                    lTotal += lAmounts[i];
                }
                return lTotal;
            }
            catch (Exception lEx)
            {
                throw (new Exception("Could not generate totals", lEx));
            }
        }

        /// <summary>
        /// Used to charges totals
        /// </summary>
        /// <param name="pExportID">Export ID</param>
        private static decimal GetInvoiceCharges(int pExportID)
        {
            decimal lTotal = 0;
            try
            {
                List<JObject> lInvoices = new List<JObject>();
                string lInfo;
                // The same export ID fills both ID arguments and the info text is discarded; each
                // invoice counts as the sum of its "Lines" totals.
                TaxInvoices(false, ref lInvoices, false, pExportID, pExportID, out lInfo);
                foreach (JObject jObject in lInvoices)
                {
                    lTotal = lTotal + getTotal(jObject["Lines"]);
                }
                return lTotal;
            }
            catch (Exception lEx)
            {
                throw (new Exception("Could not generate totals", lEx));
            }
        }

        /// <summary>
        /// Used to get retained credits charges totals
        /// </summary>
        /// <param name="pExportID">Export ID</param>
        private static decimal GetRetCredCharges(int pExportID)
        {
            decimal lTotal = 0;
            try
            {
                List<JObject> lRetCreds = new List<JObject>();
                string lInfo;
                RetainedCredits(false, ref lRetCreds, pExportID, pExportID, out lInfo);
                foreach (JObject jObject in lRetCreds)
                {
                    // Retained credits add their "ReportTotal" field as it stands rather than
                    // summing lines.
                    lTotal = lTotal + Convert.ToDecimal(jObject["ReportTotal"]);
                }
                return lTotal;
            }
            catch (Exception lEx)
            {
                throw (new Exception("Could not generate totals", lEx));
            }
        }

        /// <summary>
        /// Used to get payments
        /// </summary>
        /// <param name="pExportID">Export ID</param>
        /// <param name="others">Other charges</param>
        private static decimal GetPayments(int pExportID, out decimal others)
        {
            decimal lTotal = 0;
            others = 0;
            try
            {
                List<JObject> lPayments = new List<JObject>();
                string lInfo;
                Payments(false, ref lPayments, pExportID, pExportID, out lInfo);
                foreach (JObject lPayment in lPayments)
                {
                    // A payment with a positive type other than Journal adds its Total with the
                    // sign flipped, so a Total of -100 adds 100; a payment with no type but one of
                    // the five listed expense types goes to others, also negated, and any other
                    // expense type is left out.
                    if ((int)lPayment["PaymentTypeID"] > 0 && (int)lPayment["PaymentTypeID"] != (int)PaymentType.Journal)
                    {
                        lTotal = lTotal + Convert.ToDecimal(lPayment["Total"]) * -1;
                    }
                    else
                    {
                        if ((int)lPayment["PaymentTypeID"] <= 0 && (int)lPayment["ExpenseTypeID"] > 0)
                        {
                            if ((int)lPayment["ExpenseTypeID"] == (int)ExpenseType.Commission || (int)lPayment["ExpenseTypeID"] == (int)ExpenseType.Credit ||
                                (int)lPayment["ExpenseTypeID"] == (int)ExpenseType.Insurance || (int)lPayment["ExpenseTypeID"] == (int)ExpenseType.Petty_Cash ||
                                (int)lPayment["ExpenseTypeID"] == (int)ExpenseType.StaffMealLodged)
                                others = others + Convert.ToDecimal(lPayment["Total"]) * -1;
                        }
                    }
                    // Journal payments go to others and never to the payment total. The earlier
                    // branch also sends them to the else path, but they are not counted there.
                    if ((int)lPayment["PaymentTypeID"] > 0 && (int)lPayment["PaymentTypeID"] == (int)PaymentType.Journal)
                    {
                        others = others + Convert.ToDecimal(lPayment["Total"]) * -1;
                    }
                }
                // Only the payment total is returned; the others sum reaches the caller through
                // the out parameter.
                return lTotal;
            }
            catch (Exception lEx)
            {
                throw (new Exception("Could not generate totals", lEx));
            }
        }

        /// <summary>
        /// Used to get others totals
        /// </summary>
        /// <param name="pExportID">Export ID</param>
        private static decimal GetOthers(int pExportID)
        {
            try
            {
                List<JObject> lAllocations = new List<JObject>();
                lAllocations = new List<JObject>();
                decimal lOthers = 0;
                string lInfo;
                // Expense allocations add their Total unchanged, while the credit notes below are
                // negated; allocations of 30, a credit note whose lines sum to 20 and a credit
                // allocation of 5 give 30 - 20 - 5 = 5.
                ExpenseAllocations(false, ref lAllocations, pExportID, pExportID, out lInfo);
                foreach (JObject lAlloc in lAllocations)
                {
                    lOthers = lOthers + Convert.ToDecimal(lAlloc["Total"]);
                }
                // A fresh list goes to CreditNotes, so the loop below counts only what it holds
                // after that call and none of the expense allocations.
                lAllocations = new List<JObject>();
                List<JObject> lCreditAlloactions = new List<JObject>();
                CreditNotes(false, ref lAllocations, ref lCreditAlloactions, false, pExportID, pExportID, out lInfo);
                foreach (JObject lAlloc in lAllocations)
                {
                    lOthers = lOthers + (getTotal(lAlloc["Lines"]) * -1);
                }
                foreach (JObject lAlloc in lCreditAlloactions)
                {
                    lOthers = lOthers + (Convert.ToDecimal(lAlloc["Total"]) * -1);
                }
                return lOthers;
            }
            catch (Exception lEx)
            {
                throw (new Exception("Could not generate totals", lEx));
            }
        }

        /// <summary>
        /// Used to export accounting data
        /// </summary>
        /// <param name="pAccountingType">Accounting type</param>
        /// <param name="pExportID">Export ID</param>
        public static JObject GetAccountingData(int pAccountingType, int pExportID)
        {
            int lExportID = pExportID;
            // A non-positive ID is accepted only for SalesRecon with -2 or 0; any other case, such
            // as MonthEnd with 0 or SalesRecon with -1, returns an empty JObject.
            if (pExportID <= 0)
            {
                if (pAccountingType != (int)ReportAccountingType.SalesRecon || (pExportID != -2 && pExportID != 0)) return new JObject();
            }
            JObject lResponse = new JObject();
            try
            {
                var lData = new AccountingExportStruct();
                // BTM data comes from GetAccountingExportData, which also replaces lResponse
                // through its out parameter.
                if (pAccountingType == (int)ReportAccountingType.BTM)
                {
                    lData = GetAccountingExportData(lExportID, out lResponse);
                }
                if (GarletorCache.ActiveVenue.PostSummaryTotals)
                {
                    // MonthEnd and SalesRecon replace lData with summary data; BTM keeps the data
                    // read above, and any other type keeps the new, unfilled struct.
                    switch (pAccountingType)
                    {
                        case (int)ReportAccountingType.MonthEnd:
                            lData = GarletorMonthEnds.GetAcountingSummaryData(ReportAccountingType.MonthEnd, lExportID);
                            break;
                        case (int)ReportAccountingType.SalesRecon:
                            lData = GarletorMonthEnds.GetAcountingSummaryData(ReportAccountingType.SalesRecon, lExportID);
                            break;
                    }
                    // The balances' close date becomes the export date, and DoSummaryTotals builds
                    // the line items from the chosen data.
                    var lMappingData = new AccountingPostData
                    {
                        ExportID = lExportID,
                        ExportDate = lData.Balances.CloseDate,
                        ReportAccountingType = (ReportAccountingType)pAccountingType
                    };
                    lMappingData.LineItems = DoSummaryTotals(lData, (ReportAccountingType)pAccountingType, lExportID);
                    string lPostMessage;
                    // On a failed post the message is logged and returned alone under "Error",
                    // dropping anything already in the response.
                    if (PostToSummary(lMappingData, lData, ref lResponse, out lPostMessage) == false)
                    {
                        CustomLogger.CreateLog(GarletorCache.ActiveVenue.VenueID, LordaliaLogType.AccountExport, lPostMessage);
                        lResponse = new JObject();
                        lResponse["Error"] = lPostMessage;
                        return lResponse;
                    }

                }
                // Each path that gets here, whether or not summary totals are posted, sets
                // SetExportDate to false in the response.
                lResponse["SetExportDate"] = false;
            }
            catch (Exception lEx)
            {
                // The exception is logged at debug level and not rethrown, so the caller gets
                // whatever lResponse held when it happened.
                CustomLogger.CreateLog(GarletorCache.ActiveVenue.VenueID, LordaliaLogType.Debug, "", lEx);
            }
            return lResponse;
        }
    }
}
