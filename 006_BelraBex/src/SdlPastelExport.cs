using System;

namespace BelraBex
{
    /// <summary>
    /// The export of accounting data to Pastel.
    /// </summary>
    public class SdlPastelExport
    {
        /// <summary>
        /// The kind of a line of a Pastel document.
        /// </summary>
        public enum PastelExportLineType
        {
            InventoryItem = 1
        }

        /// <summary>
        /// The export of the month end or day end pPastelExportID, dated pExportDate.
        /// </summary>
        public SdlPastelExport(int pPastelExportID, DateTime pExportDate, bool pIsDayEnd)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Writes the export; pFileName is the file written.
        /// </summary>
        public void Export(bool pSummarise, bool pGroupAccounts, ref string pFileName, bool pZip)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// The written export as the bytes of a zip file.
        /// </summary>
        public byte[] GetExportAsZipFileBytes()
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// The WHERE clause over SdTransactions that selects the charges of this export.
        /// </summary>
        public string GetChargesSQLWhere()
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// The WHERE clause over SdTransactions that selects the levies of this export.
        /// </summary>
        public string GetLeviesSQLWhere()
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// The WHERE clause over SdTransactions that selects the expenses of this export.
        /// </summary>
        public string GetExpensesSQLWhere()
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// The WHERE clause over SdTransactions that selects the payments of this export.
        /// </summary>
        public string GetPaymentsSQLWhere()
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// The WHERE clause over SdTransactions that selects the reversals of this export.
        /// </summary>
        public string GetReversalsSQLWhere()
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// The WHERE clause over SdTransactions that selects the charges of the month ends
        /// pMonthEndID to pMonthEndToID.
        /// </summary>
        public static string GetChargesSQLWhere(int pMonthEndID, int pMonthEndToID)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// The WHERE clause over SdTransactions that selects the levies of the month ends
        /// pMonthEndID to pMonthEndToID.
        /// </summary>
        public static string GetLeviesSQL(int pMonthEndID, int pMonthEndToID)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// The WHERE clause over SdTransactions that selects the expenses of the month ends
        /// pMonthEndID to pMonthEndToID.
        /// </summary>
        public static string GetExpensesSQLWhere(int pMonthEndID, int pMonthEndToID)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// The WHERE clause over SdTransactions that selects the payments of the month ends
        /// pMonthEndID to pMonthEndToID.
        /// </summary>
        public static string GetPaymentsSQLWhere(int pMonthEndID, int pMonthEndToID)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// The WHERE clause over SdTransactions that selects the reversals of the month ends
        /// pMonthEndID to pMonthEndToID.
        /// </summary>
        public static string GetReversalsSQLWhere(int pMonthEndID, int pMonthEndToID)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// The month end or day end that the export is of.
        /// </summary>
        public int ReconID
        {
            get { throw new NotImplementedException(); }
        }

        /// <summary>
        /// Whether the export is of a day end rather than a month end.
        /// </summary>
        public bool IsDayEnd
        {
            get { throw new NotImplementedException(); }
        }
    }
}
