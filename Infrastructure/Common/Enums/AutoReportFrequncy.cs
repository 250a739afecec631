namespace Infrastructure.Common.Enums
{
    /// <summary>
    /// How often a time-based automated report is sent, as SdlAutomatedReports.Frequency stores it.
    /// No SQL of the code fixes the numbers.
    /// </summary>
    public enum AutoReportFrequncy
    {
        Hourly,
        Weekly,
        Monthly
    }
}
