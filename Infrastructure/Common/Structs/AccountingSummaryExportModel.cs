using System.Collections.Generic;

namespace Infrastructure.Common.Structs
{
    /// <summary>
    /// The accounting summary export report: its heading figures, rows, totals and the data behind
    /// them.
    /// </summary>
    public class AccountingSummaryExportModel
    {
        public AccountingSummaryExportLabel Labels { get; set; }
        public List<AccountingSummaryExportRow> Rows { get; set; }
        public AccountingExportStruct ReportData { get; set; }
        public AccountingSummaryExportTotals Totals { get; set; }
    }
}
