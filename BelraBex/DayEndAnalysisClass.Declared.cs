using System;
using System.Collections.Generic;
using Infrastructure.Common.Enums;
using Infrastructure.Common.Structs;

namespace BelraBex
{
    /// <summary>
    /// Members of DayEndAnalysisClass that its pieces use and none of them holds.
    /// </summary>
    public partial class DayEndAnalysisClass
    {
        #region Report types

        /// <summary>
        /// The kind of period a ledger report covers, passed on as @ReportType: 1 a month end, 3
        /// an accounting export, 2 a day end (the number that the day end's callers pass, as
        /// GetDepositLedgerReportData and the accounting summary's @ReportType do).
        /// </summary>
        public const int ACC_REPORT_TYPE_MONTH_END_MTD = (int)ReportAccountingType.MonthEnd;
        public const int ACC_REPORT_TYPE_PASTELEXPORT = (int)ReportAccountingType.AccountingExport;
        public const int ACC_REPORT_TYPE_DAYEND = 2;

        #endregion

        /// <summary>
        /// Which transactions a balance sums: the GL code, tax, period and kind that they must
        /// match.
        /// </summary>
        private struct BalanceStruct
        {
            public List<AccountingTransStruct> Transactions;
            public string GLCode;
            public KeyValuePair<int, double> Tax;
            public ReportAccountingType AccountingType;
            public int StartReconID;
            public int ReconID;
            public DateTime CloseDate;
            public int PosRevenueID;
            public bool DisplayRevCentres;
            public bool IsPayment;
            public bool IsDeposit;
            public bool IsReversal;
            public bool IsExpense;
            public bool IsLevies;
            public bool AllTaxes;
            public bool PaymentsMade;
            public bool CheckDeposits;
            public bool OnlyCreditNote;
            public bool ExludeOthers;
        }
    }
}
