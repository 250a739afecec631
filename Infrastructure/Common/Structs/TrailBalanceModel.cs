using System.Collections.Generic;

namespace Infrastructure.Common.Structs
{
    /// <summary>
    /// The trial balance report: its heading figures, rows and the data behind them.
    /// </summary>
    public class TrailBalanceModel
    {
        public TrailBalanceLabel Labels { get; set; }
        public List<TrailBalanceRow> Rows { get; set; }
        public AccountingExportStruct ReportData { get; set; }
        public string ErrorMessage { get; set; }
    }
}
