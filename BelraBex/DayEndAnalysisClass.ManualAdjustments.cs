/*
 * Builds the row lists for day-end accounting reports: ledger comparison rows that split
 * transactions into received and applied, and manual adjustment rows for transactions that cannot
 * be posted to the venue's accounting system. Each section closes with bold total rows. Amounts go
 * through formatStringForDayEnd, dates are shown as dd/MM/yyyy, and blank models act as spacer
 * rows. It also reads Xero deposit allocation figures and the venue's forced day-end setting from
 * the database, and builds SQL fragments that filter by export ID or strip the time part of a date
 * column. The adjustment and Xero lookups read the venue's accounting system and ID from
 * SdlCache.ActiveVenue, so it must be set first.
 */
using DatabaseHandlers.DatabaseInterface;
using Infrastructure.Common.Enums;
using Infrastructure.Common.Structs;
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Linq;
using System.Threading.Tasks;

namespace BelraBex
{
    public partial class DayEndAnalysisClass
    {
        /// <summary>
        /// Adds 2 Ledger comparison rows to the given report
        /// </summary>
        /// <param name="pReportData"></param>
        /// <param name="pItems"></param>
        /// <param name="pPrevmovements"></param>
        /// <param name="pPrevtrans"></param>
        /// <param name="pTrans"></param>
        /// <param name="pOrigTrans"></param>
        /// <returns></returns>
        private static List<AccountingSummaryDepositsModel> addLedgerComparRows(AccountingExportStruct pReportData, List<AccountingSummaryDepositsModel> pItems, LedgerMovements pPrevmovements, List<AccountingTransStruct> pPrevtrans, List<AccountingTransStruct> pTrans, List<AccountingTransStruct> pOrigTrans)
        {
            // A blank model leads the block as a spacer row. The list passed in is appended to and
            // then returned, so the caller's list and the result are the same object.
            pItems.Add(new AccountingSummaryDepositsModel()); //opening blank
            AccountingSummaryDepositsModel item = new AccountingSummaryDepositsModel();
            item.Folio = "opening";
            item.Tag = "opening";
            item.FontBold = true;
            item.EffectiveDate = string.Empty;
            item.BankDate = string.Empty;
            item.CaptureDate = string.Empty;
            item.PaymentDescription = string.Empty;
            item.CompanyName = string.Empty;
            item.GuestName = string.Empty;
            // The opening amount is the previous period's closing balance, so this block starts
            // where the prior ledger ended.
            item.Amount = formatStringForDayEnd(pPrevmovements.ClosingBal);
            pItems.Add(item);

            // Header row for the received section; its empty Amount keeps the amount column blank
            // on that line.
            item = new AccountingSummaryDepositsModel();
            item.Folio = "Received";
            item.Tag = "Received";
            item.FontBold = true;
            item.EffectiveDate = string.Empty;
            item.BankDate = string.Empty;
            item.CaptureDate = string.Empty;
            item.PaymentDescription = string.Empty;
            item.CompanyName = string.Empty;
            item.GuestName = string.Empty;
            item.Amount = string.Empty;
            pItems.Add(item);

            //received
            decimal prevtotalreceived = 0;
            // Sums the amounts listed under Received, while prevtotalreceived, declared above,
            // accumulates the Applied section.
            decimal totalreceived = 0;
            for (int x = 0; x < pTrans.Count; x++)
            {
                // Only section 0 transactions are listed, and of those only ones whose
                // FromSalesReconID equals this export's ID count as received.
                if (pTrans[x].Section == 0)
                {
                    if (pTrans[x].FromSalesReconID == pReportData.ExportID)                    
                    {
                        // A reservation ID of zero or below gives an empty Folio, while Tag always
                        // carries the transaction ID so each detail row can be traced back.
                        int i = pTrans[x].ReservationID > 0 ? pTrans[x].ReservationID : 0;
                        item = new AccountingSummaryDepositsModel();
                        item.Folio = i > 0 ? i.ToString() : "";
                        i = pTrans[x].TransactionID;
                        item.Tag = i.ToString();
                        item.EffectiveDate = pTrans[x].EffectiveDate.ToString("dd/MM/yyyy");
                        item.BankDate = pTrans[x].BankDate.ToString("dd/MM/yyyy");
                        item.CaptureDate = pTrans[x].CreatedDate.ToString("dd/MM/yyyy");
                        item.PaymentDescription = pTrans[x].Description;
                        item.GuestName = pTrans[x].GuestName;
                        item.CompanyName = pTrans[x].CompanyName;
                        item.AmountNumber = pTrans[x].Amount;
                        item.FontBold = false;
                        item.Amount = formatStringForDayEnd(pTrans[x].Amount);
                        pItems.Add(item);
                        // AmountNumber keeps the raw decimal and Amount holds the formatted text;
                        // the section total sums the raw values.
                        totalreceived = totalreceived + pTrans[x].Amount;
                    }
                }
            }

            // Closing row of the received section, showing the sum of the detail rows just added,
            // or zero when none matched.
            item = new AccountingSummaryDepositsModel();
            item.Folio = "Total Received";
            item.Tag = "Total Received";
            item.FontBold = true;
            item.EffectiveDate = string.Empty;
            item.BankDate = string.Empty;
            item.CaptureDate = string.Empty;
            item.PaymentDescription = string.Empty;
            item.CompanyName = string.Empty;
            item.GuestName = string.Empty;
            item.Amount = formatStringForDayEnd(totalreceived);
            pItems.Add(item);

            //applied
            item = new AccountingSummaryDepositsModel();
            item.Folio = "Applied";
            item.Tag = "Applied";
            item.FontBold = true;
            item.EffectiveDate = string.Empty;
            item.BankDate = string.Empty;
            item.CaptureDate = string.Empty;
            item.PaymentDescription = string.Empty;
            item.CompanyName = string.Empty;
            item.GuestName = string.Empty;
            item.Amount = string.Empty;
            pItems.Add(item);
            // Applied rows come from previous transactions that no longer appear in the current
            // list, matched by TransactionID. Example: previous IDs 5, 6, 7 and current IDs 6, 8
            // give Applied rows for 5 and 7.
            for (int x = 0; x < pPrevtrans.Count; x++)
            {
                if (pPrevtrans[x].Section == 0)
                {                    
                    // Any scans all of pTrans for each previous row, so the cost grows with the
                    // product of the two list sizes.
                    if (!pTrans.Any(P => P.TransactionID == pPrevtrans[x].TransactionID))                    
                    {
                        int i = pPrevtrans[x].ReservationID > 0 ? pPrevtrans[x].ReservationID : 0;
                        item = new AccountingSummaryDepositsModel();
                        item.Folio = i > 0 ? i.ToString() : "";
                        i = pPrevtrans[x].TransactionID;
                        item.Tag = i.ToString();
                        item.EffectiveDate = pPrevtrans[x].EffectiveDate.ToString("dd/MM/yyyy");
                        item.BankDate = pPrevtrans[x].BankDate.ToString("dd/MM/yyyy");
                        item.CaptureDate = pPrevtrans[x].CreatedDate.ToString("dd/MM/yyyy");
                        item.PaymentDescription = pPrevtrans[x].Description;
                        item.GuestName = pPrevtrans[x].GuestName;
                        item.CompanyName = pPrevtrans[x].CompanyName;
                        item.AmountNumber = pPrevtrans[x].Amount;
                        item.FontBold = false;
                        item.Amount = formatStringForDayEnd(pPrevtrans[x].Amount);
                        pItems.Add(item);
                        prevtotalreceived = prevtotalreceived + pPrevtrans[x].Amount;
                    }                        
                }
            }

            // Closing row of the applied section; with no unmatched previous transactions it shows
            // a zero total.
            item = new AccountingSummaryDepositsModel();
            item.Folio = "Total Applied";
            item.Tag = "Total Applied";
            item.FontBold = true;
            item.EffectiveDate = string.Empty;
            item.BankDate = string.Empty;
            item.CaptureDate = string.Empty;
            item.PaymentDescription = string.Empty;
            item.CompanyName = string.Empty;
            item.GuestName = string.Empty;
            item.Amount = formatStringForDayEnd(prevtotalreceived);
            pItems.Add(item);
            return pItems;
        }

        /// <summary>
        /// Convenience overload for callers that only need the rows; the computed total is
        /// discarded.
        /// </summary>
        public static List<AccountingManualAdjustmentsModel> AccountingManualAdjustments(AccountingExportStruct ReportData, ReportAccountingType pAccountingType, int pReconID){

            decimal decTotalNotUsed = 0;
            return AccountingManualAdjustments(ReportData, pAccountingType, pReconID, out decTotalNotUsed);
        }
        /// <summary>
        /// Gets the Adjustments (source tables: SdlMonthEnds, SdlAccountingExports and SdSalesRecon) for a report
        /// </summary>
        /// <param name="ReportData"></param>
        /// <param name="total">Total of the adjustment amounts</param>
        /// <returns></returns>
        /// 
        public static List<AccountingManualAdjustmentsModel> AccountingManualAdjustments(AccountingExportStruct ReportData, ReportAccountingType pAccountingType, int pReconID, out decimal total)
        {
            // Because total is zeroed before the try, the out parameter is always assigned, and
            // the result is an empty list rather than null if fetching fails.
            List<AccountingManualAdjustmentsModel> items = new List<AccountingManualAdjustmentsModel>();
            total = 0;
            try
            {
                AccountingManualAdjustmentsModel item;
                decimal prevtotal = 0;

				// The recon ID is passed for both ID arguments. The result supplies the
				// transactions and the balance close date used below.
				var getData = SdlMonthEnds.GetAcountingSummaryData(pAccountingType, pReconID, pReconID);

                for (int x = 0; x < getData.Transactions.Count; x++)
                {
                    // == binds left to right, so this reads (type is Deposit) == false. For every
                    // report type except Deposit, transactions from another recon are skipped
                    // unless they are reversals. Deposit reports keep every fetched transaction.
                    if(pAccountingType == ReportAccountingType.Deposit == false && getData.Transactions[x].ReconID != pReconID && getData.Transactions[x].IsReversal == false)
                    {
                        continue;
                    }                   

                    // Only transactions that CanPostToAccountingSystem rejects become manual
                    // adjustments. The check uses the active venue's accounting system and the
                    // balance close date.
                    if (!SdlAccountingExports.CanPostToAccountingSystem(SdlCache.ActiveVenue.AccountingSystem, getData.Transactions[x], getData.Balances.CloseDate))
                    {
                        // The sign is flipped so the adjustment offsets the transaction. For
                        // refunds or cancellations, getPaymentAmounts over the fetched
                        // transactions is added back. Example: amount 100 with payments of 30
                        // gives -100 + 30 = -70.
                        decimal amount = getData.Transactions[x].Amount * (-1);

                        if (getData.Transactions[x].RefundID > 0 || getData.Transactions[x].CancellationID > 0)
                        {
                            decimal paymentAmount = getPaymentAmounts(getData.Transactions, getData.Transactions[x], pReconID);
                            amount = amount + paymentAmount;
                        }

                        int i = getData.Transactions[x].ReservationID > 0 ? getData.Transactions[x].ReservationID : 0;
                        item = new AccountingManualAdjustmentsModel();
                        item.Folio = i > 0 ? i.ToString() : "";
                        item.Tag = getData.Transactions[x].TransactionID.ToString();
                        item.EffectiveDate = getData.Transactions[x].EffectiveDate.ToString("dd/MM/yyyy");
                        item.BankDate = getData.Transactions[x].BankDate.ToString("dd/MM/yyyy");
                        item.CaptureDate = getData.Transactions[x].CreatedDate.ToString("dd/MM/yyyy");
                        item.PaymentDescription = getData.Transactions[x].Description;
                        item.GuestName = getData.Transactions[x].GuestName;
                        item.CompanyName = getData.Transactions[x].CompanyName;

                        // total and prevtotal receive the same amount on every pass, so the Total
                        // Adjustments and Total rows show equal figures.
                        total = total + amount;
                        
                        item.Amount = formatStringForDayEnd(amount);
                        
                        // AmountNumber keeps the original transaction amount, not the sign-flipped
                        // and payment-adjusted figure shown in Amount.
                        item.AmountNumber = getData.Transactions[x].Amount;
                        item.FontBold = false;                        
                        prevtotal = prevtotal + amount;

                        items.Add(item);
                    }
                }

                // The summary rows are appended even when no transaction qualified, in which case
                // they show zero totals.
                item = new AccountingManualAdjustmentsModel();
                item.Folio = "Total Adjustments";
                item.Tag = "Total Adjustments";
                item.FontBold = true;
                item.EffectiveDate = string.Empty;
                item.BankDate = string.Empty;
                item.CaptureDate = string.Empty;
                item.PaymentDescription = string.Empty;
                item.CompanyName = string.Empty;
                item.GuestName = string.Empty;
                item.Amount = formatStringForDayEnd(prevtotal);
                items.Add(item);

                items.Add(new AccountingManualAdjustmentsModel()); //blank

                item = new AccountingManualAdjustmentsModel();
                item.Folio = "Total";
                // Folio reads "Total" while Tag is "Total Sales", so code that looks this row up
                // must use the Tag text.
                item.Tag = "Total Sales";
                item.FontBold = true;
                item.EffectiveDate = string.Empty;
                item.BankDate = string.Empty;
                item.CaptureDate = string.Empty;
                item.PaymentDescription = string.Empty;
                item.CompanyName = string.Empty;
                item.GuestName = string.Empty;
                item.Amount = formatStringForDayEnd(total);

                items.Add(item);
            }
            catch (Exception ex)
            {
                // Errors are logged, not rethrown. The caller gets the rows built so far, possibly
                // without total rows, and total keeps whatever had accumulated.
                Logging.CustomLogger.CreateLog(SdlCache.ActiveVenue.VenueID, Infrastructure.Common.Enums.LordaliaLogType.Log, "", ex, false, Infrastructure.Common.Enums.LordaliaLogCategory.DevUtils);                
            }

            return items;
        }

        public static async Task<DepAppliedAndOutstandingStruct> GetXeroDepAllocatedAndOutstanding(ReportAccountingType pAccountingType, int pReconID, decimal pTotal)
        {
            DepAppliedAndOutstandingStruct depStruct = new DepAppliedAndOutstandingStruct() { AmountAllocated = 0, AmountOutstanding = 0 };            
            // For venues not on Xero, both figures stay zero and no query runs.
            if (SdlCache.ActiveVenue.AccountingSystem != (int)AccountingProgram.Xero)
            {
                return depStruct;
            }

            // The table and key column follow the report type. pReconID is an int, so appending
            // its text produces a numeric literal in the WHERE clause.
            string strSql = "SELECT DepStillToAllocate FROM ";
            switch (pAccountingType)
            {
                case ReportAccountingType.DayEnd:
                    strSql = strSql + "SdlMonthEnds WITH (NOLOCK) WHERE MonthEndID=" + pReconID.ToString();
                    break;
                case ReportAccountingType.FinanceStatement:
                    strSql = strSql + "SdSalesRecon WITH (NOLOCK) WHERE SalesReconID=" + pReconID.ToString();
                    break;
                case ReportAccountingType.Deposit:
                    strSql = strSql + "SdlAccountingExports WITH (NOLOCK) WHERE AccountingExportID=" + pReconID.ToString();
                    break;
            }

            decimal amountNotAllocated = 0;
            using (IDatabase DB = DatabaseHandlers.DatabaseHandler.GetDatabaseHandler())
            {
                DB.CreateCommand(strSql);
                using (DbDataReader SQLDta = await DB.ExecuteReader())
                {
                    // DepStillToAllocate is summed over every returned row. With no rows the
                    // outstanding amount stays zero and the whole total counts as allocated.
                    while (await SQLDta.ReadAsync())
                    {
                        amountNotAllocated = amountNotAllocated + await DB.SQLGetDecimal(SQLDta, 0);                        
                    }
                }
            }

            // The total is made positive so a negative deposit total still yields a positive
            // allocated figure. Example: pTotal -500 with 120 still to allocate gives
            // AmountAllocated 380 and AmountOutstanding 120.
            if (pTotal < 0){
                pTotal = pTotal * (-1);
            }

            depStruct.AmountAllocated = pTotal - amountNotAllocated;
            depStruct.AmountOutstanding = amountNotAllocated;

            return depStruct;
        }

        /// <summary>
        /// Return an sql string of adjustment IDs (for the source tables: SdlMonthEnds, SdlAccountingExports and SdSalesRecon)
        /// to be used in the adjustment displays together with display report type and last DayEndID
        /// </summary>
        /// <param name="pDBField"></param>
        /// <param name="pReportType"></param>
        /// <param name="pReconID"></param>
        /// <returns></returns>
        private static string getExportIDString(string pDBField, AccountingSummaryDepositsReportType pReportType, int pReconID)
        {
            string strResult = string.Empty;
            // The fragment starts with AND so it can be appended to an existing WHERE clause.
            // Example: field F, DayEnd, recon 42 gives " AND F IS NOT NULL AND F<=42".
            strResult = strResult + " AND " + pDBField + " IS NOT NULL";

            switch (pReportType)
            {
                // Finance excludes zero and the given recon itself by using a strict less-than,
                // while DayEnd includes the given ID.
                case AccountingSummaryDepositsReportType.Finance:
                    strResult = strResult + " AND " + pDBField + "<>0";
                    strResult = strResult + " AND " + pDBField + "<" + pReconID.ToString();
                    break;
                case AccountingSummaryDepositsReportType.DayEnd:
                    strResult = strResult + " AND " + pDBField + "<=" + pReconID.ToString();
                    break;
                default:
                    // Any other report type returns an empty string, dropping even the IS NOT NULL
                    // condition built above.
                    return string.Empty;
            }

            return strResult;
        }

        /// <summary>
        /// Returns the provided sql table column name so that it will have no time elements, e.g. 01/01/2017 02:43:31 becomes 01/01/2017 00:00:00
        /// </summary>
        /// <param name="pDBField"></param>
        /// <returns></returns>
        public static string SQLSetDateNoTimeStr(string pDBField)
        {
            // DATEDIFF counts whole days from SQL Server's day zero and DATEADD adds them back to
            // day zero, which drops the time of day. pDBField is inserted as raw SQL text, so it
            // must be a column expression.
            return "DATEADD(dd, DATEDIFF(dd, 0, " + pDBField + "), 0)";
        }

        /// <summary>
        /// Returns the number of forced day-end days configured for the venue
        /// </summary>
        /// <param name="pVenueID"></param>
        /// <returns></returns>
        public static async Task<int> GetDayEndForceDays(int pVenueID)
        {
            // The value -1 is returned when the venue has no matching row.
            int forceDayEndDays = -1;
            try
            {
                string strSql = " SELECT ForceDayEndDays FROM SdVenues WITH (NOLOCK) WHERE VenueID=" + pVenueID.ToString();
                using (IDatabase DB = DatabaseHandlers.DatabaseHandler.GetDatabaseHandler())
                {
                    DB.CreateCommand(strSql);
                    using (DbDataReader SQLDta = await DB.ExecuteReader())
                    {
                        if (await SQLDta.ReadAsync())
                        {
                            // Only the first row is read, through SQLGetId.
                            forceDayEndDays = await DB.SQLGetId(SQLDta, 0);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Any failure is rethrown with a fixed message, keeping the original exception as
                // the inner exception.
                throw new Exception("Could not load Force Day-end days", ex);
            }

            return forceDayEndDays;
        }
    }
}
