namespace Infrastructure.Common.Enums
{
    /// <summary>
    /// The licensed modules, by the number that Devices.MayExecuteApp takes: 128 is conferences
    /// (the product type report asks for 128 where the others name the conference module). No code
    /// fixes the number of the Excel reports.
    /// </summary>
    public enum ModuleTypes
    {
        Conferences = 128,
        SD_CONFERENCES = 128,
        ExcelReports = 256
    }
}
