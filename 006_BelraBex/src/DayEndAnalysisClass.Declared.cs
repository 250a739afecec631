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
