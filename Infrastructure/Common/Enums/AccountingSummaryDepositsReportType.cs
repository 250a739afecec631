namespace Infrastructure.Common.Enums
{
    /// <summary>
    /// Which deposits the accounting summary of deposits lists, and how.
    /// </summary>
    public enum AccountingSummaryDepositsReportType
    {
        AccountingFigures,
        BankingSummary,
        HoManualJournal,
        Transactions,
        ApplicationTransactions,
        Applied,
        Remaining,
        Finance,
        DayEnd,
        DepositsApplied,
        DepositsOnHandList,
        DepositsOnHandSummary,
        TotalDeposits
    }
}
