using Microsoft.AspNetCore.Mvc;
using TorteBex.Month_End;

namespace WEBAPI.Controllers
{
    public partial class GetController
    {
        /// <summary>
        /// Exports the month end (or, with pIsDayEnd, the day end) pPastelExportID to Pastel and
        /// answers the zip of the export files.
        /// </summary>
        [HttpGet("ExportToPastel")]
        public IActionResult ExportToPastel(int pPastelExportID, bool pSummarise, bool pGroupAccounts, int pMonthEndFilter, bool pIsDayEnd)
        {
            ExportToPastel export = new ExportToPastel(pPastelExportID, pSummarise, pGroupAccounts, pMonthEndFilter, pIsDayEnd);
            return File(export.DownloadZipFile(), "application/zip", "PastelExport" + pPastelExportID.ToString() + ".zip");
        }
    }
}
