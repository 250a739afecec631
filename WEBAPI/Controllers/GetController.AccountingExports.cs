using System.Threading.Tasks;
using BelraBex;
using Microsoft.AspNetCore.Mvc;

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
            return File(DownloadZipFile(pPastelExportID, pSummarise, pGroupAccounts, pMonthEndFilter, pIsDayEnd), "application/zip", "PastelExport" + pPastelExportID.ToString() + ".zip");
        }

        /// <summary>
        /// Exports the accounting export (or month end, year) pExportID to Pastel or Sage, in
        /// detail or as summary totals, and answers the zip of the export files.
        /// </summary>
        [HttpGet("ExportToPastelSage")]
        public async Task<IActionResult> ExportToPastelSage(int pExportID, int pAccountingType, bool pSummary)
        {
            SdlPastelSageExport export = new SdlPastelSageExport(pExportID, pAccountingType);
            if (!(pSummary ? await export.DoExportSummary() : await export.DoExport()))
            {
                return BadRequest("The export " + pExportID.ToString() + " was not written.");
            }
            return File(export.DownloadZipFile(), "application/zip", "AccountingPastelExport.zip");
        }

        /// <summary>
        /// Exports the accounting export (or month end, year) pExportID to Sage 300, in detail or
        /// as summary totals, and answers the zip of the export files.
        /// </summary>
        [HttpGet("ExportToSage300")]
        public async Task<IActionResult> ExportToSage300(int pExportID, int pAccountingType, bool pSummary)
        {
            SdlSage300Export export = new SdlSage300Export(pExportID, pAccountingType);
            if (!(pSummary ? await export.DoExportSummary() : await export.DoExport()))
            {
                return BadRequest("The export " + pExportID.ToString() + " was not written.");
            }
            return File(export.DownloadZipFile(), "application/zip", "AccountingSage300Export.zip");
        }
    }
}
