using Infrastructure.Common.Models;
using System.Threading.Tasks;
using System;
using System.Collections.Generic;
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
            throw new NotImplementedException();
        }

        /// <summary>
        /// The transactions of a ledger at the reconciliation pReconID, with the ledger's
        /// movements, its opening balance, the reconciliation's date and the previous day's.
        /// </summary>
        public static List<AccountingTransStruct> GetLedgerTransactions(int pReconID, LedgerType pLedgerType, out DayEndAnalysisClass.LedgerMovements pMoveMent, out decimal pOpeningBalance, out DateTime pReconDate, out DateTime pPrevDay)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// The sums of the ledger movements, the deposits and the payments of the reconciliation
        /// pReconID.
        /// </summary>
        public static void GetLedgerMovements(int pReconID, out decimal pMovementSum, out decimal pDepositSum, out decimal pPaymentSum)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Runs the month end pMonthEndID at pMonthEndDate.
        /// </summary>
        public static Task<bool> doMonthEnd(int pMonthEndID, DateTime pMonthEndDate, bool pDetailedRadioButton, MonthEndFilter pMonthEndFilter, bool pAccountSummaryButton, int pActiveUserID)
        {
            throw new NotImplementedException();
        }
    }
}
