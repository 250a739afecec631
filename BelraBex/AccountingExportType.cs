namespace BelraBex
{
    /// <summary>
    /// What an accounting export is made for.
    /// </summary>
    public enum AccountingExportType
    {
        Generate = 1
    }
}
