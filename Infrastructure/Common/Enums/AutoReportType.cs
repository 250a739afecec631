namespace Infrastructure.Common.Enums
{
    /// <summary>
    /// When an automated report is sent, as SdAutomatedReports.AutomatedReportType stores it. No
    /// SQL of the code fixes the numbers. The day-end (reconciliation) sends the POSEOD reports and
    /// the accounting export the AccClose ones: the names that their callers use stand for those.
    /// </summary>
    public enum AutoReportType
    {
        TimeBased,
        POSEOD,
        ReportEOM,
        AccClose,
        ReconControl = POSEOD,
        AccountingExport = AccClose
    }
}
