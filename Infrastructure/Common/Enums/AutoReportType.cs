namespace Infrastructure.Common.Enums
{
    /// <summary>
    /// When an automated report is sent, as SdAutomatedReports.AutomatedReportType stores it. No
    /// SQL of the code fixes the numbers.
    /// </summary>
    public enum AutoReportType
    {
        TimeBased,
        POSEOD,
        ReportEOM,
        AccClose,
        ReconControl,
        AccountingExport
    }
}
