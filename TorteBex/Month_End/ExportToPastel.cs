/*
 * Works out the date an export covers and runs that export as soon as the object is built. When
 * pIsDayEnd is true, the ID is read as a SdSalesRecon ID and its SalesReconDate is used; otherwise
 * the ID is read as a MonthEndID and its MonthEndDate is used. The constructor creates an
 * SdlPastelExport with that date and calls Export on it. DownloadZipFile then reads the zip bytes
 * from that same export object.
 */
using ClosedXML.Excel;
using BelraBex;
using System;
using System.Data;
using System.Threading.Tasks;

namespace TorteBex.Month_End
{
    public class ExportToPastel
    {
        /// <summary>
        /// Set once in the constructor and read by DownloadZipFile.
        /// </summary>
        private SdlPastelExport mExport;

        public ExportToPastel(int pPastelExportID, bool pSummarise, bool pGroupAccounts, int pMonthEndFilter, bool pIsDayEnd)
        {
            // Both lookups are awaited synchronously through .Result. If no row is found, the date
            // falls back to the current date.
            DateTime exportDate = pIsDayEnd ? getDayEndDate(pPastelExportID).Result : getMonthEndDate(pPastelExportID).Result;
            mExport = new SdlPastelExport(pPastelExportID, exportDate, pIsDayEnd);
            string fileName = "";
            mExport.Export(pSummarise, pGroupAccounts, ref fileName, true);
        }

        /// <summary>
        /// Returns the current date when no SdlMonthEnds row matches. If several rows match, the
        /// last one read wins. A failure is rethrown with the original exception as its inner
        /// exception.
        /// </summary>
        private async Task<DateTime> getMonthEndDate(int pMonthEndID)
        {
            DateTime monthEndDate = Infrastructure.Common.Utilities.Methods.GetCurrentDate();

            try
            {
                foreach (DataRow dr in HelperClass.GetDataSetTable(await HelperClass.GetDataSet1("SELECT MonthEndDate FROM SdlMonthEnds WITH (NOLOCK) WHERE MonthEndID=" + pMonthEndID.ToString(), "")).Rows)
                {
                    monthEndDate = DBUtils.SQLObjectGetDateTime(dr[0]);
                }
            }
            catch (Exception ex)
            {
                throw new Exception("Could not get Month-end Date", ex);
            }

            return monthEndDate;
        }

        /// <summary>
        /// Works the same way as getMonthEndDate, but reads SdSalesRecon by SalesReconID.
        /// </summary>
        private async Task<DateTime> getDayEndDate(int pReconID)
        {
            DateTime reconDate = Infrastructure.Common.Utilities.Methods.GetCurrentDate();

            try
            {
                foreach (DataRow dr in HelperClass.GetDataSetTable(await HelperClass.GetDataSet1("SELECT SalesReconDate FROM SdSalesRecon WITH (NOLOCK) WHERE SalesReconID=" + pReconID.ToString(), "")).Rows)
                {
                    reconDate = DBUtils.SQLObjectGetDateTime(dr[0]);
                }
            }
            catch (Exception ex)
            {
                throw new Exception("Could not get Day-end Date", ex);
            }

            return reconDate;
        }

        /// <summary>
        /// Returns the bytes of the export that the constructor has already run.
        /// </summary>
        public byte[] DownloadZipFile()
        {
            return mExport.GetExportAsZipFileBytes();
        }
    }
}
