namespace Infrastructure.Common.Enums
{
    /// <summary>
    /// The period or kind that an accounting report or export covers. Names that stand for the
    /// same period share its number: 1 month, 2 year, 3 day (accounting export), 4 sales recon.
    /// </summary>
    public enum ReportAccountingType
    {
        /// <summary>A month end (SdlMonthEnds); the Pastel exports pass 1 for a month.</summary>
        MonthEnd = 1,
        Month = 1,
        Debtors_Recon = 1,
        /// <summary>A year; the Pastel exports pass 2.</summary>
        Year = 2,
        /// <summary>A day's accounting export (SdlAccountingExports); the exports pass 3.</summary>
        AccountingExport = 3,
        AccountingExportType = 3,
        Day = 3,
        Pos = 3,
        /// <summary>A sales reconciliation (SdSalesRecon).</summary>
        SalesRecon = 4,
        SalesReconciliation = 4,
        Sales_Recon = 4,
        ReconRevenue = 4,
        Finalization = 4,
        Automation = 5,
        BTM = 6,
        BankSummaries = 7,
        Branch = 8,
        CloseAndPost = 9,
        ClosePost = 10,
        DayEnd = 11,
        DayEndAccounting = 12,
        Debtors = 13,
        Deposit = 14,
        Evolution = 15,
        Export = 16,
        ExternalAccountant = 17,
        Final = 18,
        FinanceStatement = 20,
        Full = 21,
        IndividualTransaction = 22,
        Inhouse = 23,
        KEMPAY = 24,
        MonthEndType = 25,
        MonthEnds = 26,
        Nightsbridge = 27,
        Normal = 28,
        NormalMonthEnd = 29,
        POSAccountCodes = 30,
        Pastel = 31,
        PastelExport = 32,
        Payments = 33,
        Period = 34,
        ReportType = 36,
        SARS = 37,
        Sales = 38,
        StatementType = 39,
        Tax = 40,
        TransferCloud = 41,
        Void = 42
    }
}
