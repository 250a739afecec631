using Infrastructure.Common.Models;
using System.Threading.Tasks;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Data.SqlTypes;
using DatabaseHandlers;
using DatabaseHandlers.DatabaseInterface;
using Infrastructure.Common.Enums;
using Infrastructure.Common.Structs;

namespace BelraBex
{
    /// <summary>
    /// Members of SdlMonthEnds that its pieces use and none of them holds.
    /// </summary>
    public partial class SdlMonthEnds
    {
        /// <summary>
        /// The accounting summary of the day ends or month ends from pStartReconID to pReconID:
        /// their transactions, goods received and returned, and balances.
        /// </summary>
        public static AccountingExportStruct GetAcountingSummaryData(ReportAccountingType pType, int pStartReconID, int pReconID)
        {
            AccountingExportStruct lData = new AccountingExportStruct();
            lData.ExportID = pReconID;
            lData.ExportDate = getExportDate(pReconID, pType).Result;
            int lStartReconID = pStartReconID;
            int lReconID = pReconID;
            using (IDatabase lDB = DatabaseHandler.GetDatabaseHandler())
            {
                // A month end covers the day ends closed after the previous month end's date, up to
                // its own.
                if (pType == ReportAccountingType.MonthEnd)
                {
                    lDB.CreateCommand("DECLARE @FromDate AS DATETIME; DECLARE @ToDate AS DATETIME; " +
                        "SET @FromDate = ISNULL((SELECT TOP 1 MonthEndDate FROM SdlMonthEnds WITH (NOLOCK) WHERE MonthEndID<@StartID ORDER BY MonthEndID DESC),'1900-01-01'); " +
                        "SET @ToDate = (SELECT MonthEndDate FROM SdlMonthEnds WITH (NOLOCK) WHERE MonthEndID=@ID); " +
                        "SELECT ISNULL(MIN(SalesReconID),0), ISNULL(MAX(SalesReconID),0) FROM SdSalesRecon WITH (NOLOCK) WHERE SalesReconDate>@FromDate AND SalesReconDate<=@ToDate");
                    lDB.AddParameter("@StartID", DbType.Int32, pStartReconID);
                    lDB.AddParameter("@ID", DbType.Int32, pReconID);
                    using (DbDataReader lDR = lDB.ExecuteReader().Result)
                    {
                        if (lDR.Read())
                        {
                            lStartReconID = lDB.SQLGetId(lDR, 0).Result;
                            lReconID = lDB.SQLGetId(lDR, 1).Result;
                        }
                    }
                }
                lData.ReconDate = SqlDateTime.MinValue.Value;
                lData.PrevReconDate = SqlDateTime.MinValue.Value;
                lData.Balances = new AccountingExportBalances { ReportAccountingType = pType };
                lDB.CreateCommand("SELECT R.SalesReconDate, (SELECT TOP 1 P.SalesReconDate FROM SdSalesRecon P WITH (NOLOCK) WHERE P.SalesReconID<@StartID ORDER BY P.SalesReconID DESC), " +
                    "ISNULL((SELECT S.OpeningBalance FROM SdSalesRecon S WITH (NOLOCK) WHERE S.SalesReconID=@StartID),0), ISNULL(R.ClosingBalance,0) FROM SdSalesRecon R WITH (NOLOCK) WHERE R.SalesReconID=@ID");
                lDB.AddParameter("@StartID", DbType.Int32, lStartReconID);
                lDB.AddParameter("@ID", DbType.Int32, lReconID);
                using (DbDataReader lDR = lDB.ExecuteReader().Result)
                {
                    if (lDR.Read())
                    {
                        lData.ReconDate = lDB.SQLGetDateTime(lDR, 0).Result;
                        lData.PrevReconDate = lDB.SQLGetDateTime(lDR, 1).Result;
                        lData.Balances.OpeningBalance = lDB.SQLGetDecimal(lDR, 2).Result;
                        lData.Balances.ClosingBalance = lDB.SQLGetDecimal(lDR, 3).Result;
                    }
                }
            }
            lData.Balances.CloseDate = lData.ReconDate;
            lData.Balances.PrevCloseDate = lData.PrevReconDate;
            lData.Balances.FromDate = lData.PrevReconDate;
            lData.Transactions = getAccountingSummaryTransactions(lStartReconID, lReconID).Result;
            // The goods received and returned in the day ends of the range, read in the column
            // order that getGRVInvoices expects.
            string lGRVColumns = "SELECT A.Name, GH.OrderNumber, GH.InvoiceNumber, GH.InvoiceAmount, GH.InvTaxTotal, GH.InvoiceTaxPerc, GH.DateTimeReceived, A.AccountNumber, NULL, GH.DeliveryCost, GH.DiscountAmount, NULL, GH.DeliveryCostTaxAmount, GH.DiscountIncTax, GH.SupplierID, GH.SupplierID, ";
            string lRange = " BETWEEN " + lStartReconID.ToString() + " AND " + lReconID.ToString();
            lData.GRVInvoices = getGRVInvoices(lGRVColumns + "NULL FROM SdlGoodsReceivedHeader GH WITH (NOLOCK) LEFT JOIN " + SdlCache.GetSharedTableName("SdAccounts") + " A WITH (NOLOCK) ON A.AccountID=GH.SupplierID WHERE GH.SalesReconID" + lRange).Result;
            lData.GRVCreditNotes = getGRVInvoices(lGRVColumns + "RD.CreditNoteID FROM SdlGoodsReceivedHeader GH WITH (NOLOCK) INNER JOIN (SELECT DISTINCT OrderNumber, CreditNoteID FROM SdlGoodsReturnedDetail WITH (NOLOCK) WHERE SalesReconID" + lRange + ") RD ON RD.OrderNumber=GH.OrderNumber LEFT JOIN " + SdlCache.GetSharedTableName("SdAccounts") + " A WITH (NOLOCK) ON A.AccountID=GH.SupplierID", true).Result;
            lData.Details = new List<AccountingExportDetailsStruct>();
            return lData;
        }

        /// <summary>
        /// The transactions of a ledger at the reconciliation pReconID, with the ledger's
        /// movements, its opening balance, the reconciliation's date and the previous day's.
        /// </summary>
        public static List<AccountingTransStruct> GetLedgerTransactions(int pReconID, LedgerType pLedgerType, out DayEndAnalysisClass.LedgerMovements pMoveMent, out decimal pOpeningBalance, out DateTime pReconDate, out DateTime pPrevDay)
        {
            int lPrevReconID;
            GetDayEndDates(pReconID, out pReconDate, out lPrevReconID, out pPrevDay);
            pOpeningBalance = 0;
            // The opening balance is the previous day end's closing balance of the same ledger.
            if (lPrevReconID > 0)
            {
                DateTime lPrevReconDate;
                int lPrevPrevReconID;
                DateTime lPrevPrevReconDate;
                GetDayEndDates(lPrevReconID, out lPrevReconDate, out lPrevPrevReconID, out lPrevPrevReconDate);
                DayEndAnalysisClass.LedgerMovements lPrevMovements;
                GetLedgerTransactions(lPrevReconID, pLedgerType, lPrevPrevReconID, lPrevPrevReconDate, out lPrevMovements, true, false);
                pOpeningBalance = lPrevMovements.ClosingBal;
            }
            return GetLedgerTransactions(pReconID, pLedgerType, lPrevReconID, pPrevDay, out pMoveMent);
        }

        /// <summary>
        /// The movements of the deposit, in-house guest and debtors ledgers at the reconciliation
        /// pReconID.
        /// </summary>
        public static void GetLedgerMovements(int pReconID, out decimal pMovementSum, out decimal pDepositSum, out decimal pPaymentSum)
        {
            // In the order that TrailBalanceReport takes them.
            DayEndAnalysisClass.LedgerMovements lMovements;
            GetDepositLedgerReportData(pReconID, out lMovements);
            pMovementSum = lMovements.Movement;
            GetGuestLedgerReportData(pReconID, out lMovements);
            pDepositSum = lMovements.Movement;
            GetDebtorLedgerReportData(pReconID, out lMovements);
            pPaymentSum = lMovements.Movement;
        }

        /// <summary>
        /// Runs the month end pMonthEndID at pMonthEndDate.
        /// </summary>
        public static async Task<bool> doMonthEnd(int pMonthEndID, DateTime pMonthEndDate, bool pDetailedRadioButton, MonthEndFilter pMonthEndFilter, bool pAccountSummaryButton, int pActiveUserID)
        {
            await UpdateMonthEndID(pMonthEndID, pMonthEndDate, new SdlUserModel { UserID = pActiveUserID });
            return await MonthEndAnalysisClass.GenerateBalances(pMonthEndID);
        }
    }
}
