using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Globalization;
using System.IO;
using System.Linq;
using DatabaseHandlers;
using DatabaseHandlers.DatabaseInterface;

namespace BelraBex
{
    /// <summary>
    /// The export of accounting data to Pastel.
    /// </summary>
    public class SdlPastelExport
    {
        private readonly int mReconID;
        private readonly DateTime mExportDate;
        private readonly bool mIsDayEnd;
        private readonly PastelSageFileHandler mFileHandler = new PastelSageFileHandler();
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
            mReconID = pPastelExportID;
            mExportDate = pExportDate;
            mIsDayEnd = pIsDayEnd;
        }

        /// <summary>
        /// Writes the export; pFileName is the file written.
        /// </summary>
        public void Export(bool pSummarise, bool pGroupAccounts, ref string pFileName, bool pZip)
        {
            // Each section's lines carry the GL account of their product, else expense type, payment type, levy or
            // category, as the accounting summary; reversals are posted against their section with the sign turned.
            var lSections = new List<(string Name, string Where, string IdColumn, int Sign)>
            {
                ("Charges", GetChargesSQLWhere(), "ProductID", 1),
                ("Levies", GetLeviesSQLWhere(), "LevyID", 1),
                ("Expenses", GetExpensesSQLWhere(), "ExpenseTypeID", 1),
                ("Payments", GetPaymentsSQLWhere(), "PaymentTypeID", 1),
                ("Reversals", GetReversalsSQLWhere(), null, -1)
            };
            var lLines = new List<(string Section, string GLAccount, int AccountID, int TransactionID, string Description, decimal Amount, decimal Tax)>();
            using (IDatabase DB = DatabaseHandler.GetDatabaseHandler())
            {
                foreach (var lSection in lSections)
                {
                    DB.CreateCommand("SELECT SdTransactions.TransactionID, ISNULL(SdTransactions.AccountID,0), ISNULL(SdTransactions.Comments,''), ISNULL(SdTransactions.Amount,0), ISNULL(SdTransactions.Tax1,0), " +
                        "ISNULL((SELECT TOP 1 G.GLAccount FROM SdlGLCodes G WITH (NOLOCK) WHERE G.ProductID=SdTransactions.ProductID OR G.ExpenseTypeID=SdTransactions.ExpenseTypeID OR G.PaymentTypeID=SdTransactions.PaymentTypeID OR G.LevyID=SdTransactions.LevyID OR G.CategoryID=SdTransactions.CategoryID " +
                        "ORDER BY CASE WHEN G.ProductID=SdTransactions.ProductID THEN 0 WHEN G.ExpenseTypeID=SdTransactions.ExpenseTypeID THEN 1 WHEN G.PaymentTypeID=SdTransactions.PaymentTypeID THEN 2 WHEN G.LevyID=SdTransactions.LevyID THEN 3 ELSE 4 END, G.GLCodeID), 'Undefined') " +
                        "FROM SdTransactions WITH (NOLOCK)" + lSection.Where + " ORDER BY SdTransactions.TransactionID");
                    DB.SetCommandTimeout(0);
                    using (DbDataReader lDR = DB.ExecuteReader().Result)
                    {
                        while (lDR.Read())
                        {
                            lLines.Add((lSection.Name, DB.SQLGetString(lDR, 5).Result, DB.SQLGetId(lDR, 1).Result, DB.SQLGetId(lDR, 0).Result, DB.SQLGetString(lDR, 2).Result,
                                DB.SQLGetDecimal(lDR, 3).Result * lSection.Sign, DB.SQLGetDecimal(lDR, 4).Result * lSection.Sign));
                        }
                    }
                }
            }

            // A summary has one line per section and GL account; grouped accounts one per account
            // besides; otherwise each transaction is a line.
            var lRows = lLines.GroupBy(l => (l.Section, l.GLAccount, Key: pSummarise ? 0 : pGroupAccounts ? l.AccountID : l.TransactionID))
                .Select(g => (g.Key.Section, g.Key.GLAccount, Reference: pSummarise ? "" : pGroupAccounts ? (g.Key.Key > 0 ? "ACC" + g.Key.Key : "") : g.Key.Key.ToString(),
                    Description: pSummarise || (pGroupAccounts && g.Count() > 1) ? g.Key.Section : g.First().Description, Amount: g.Sum(l => l.Amount), Tax: g.Sum(l => l.Tax)));

            string lPath = mFileHandler.GetExportPath();
            Directory.CreateDirectory(lPath);
            mFileHandler.DeleteExportFiles();
            pFileName = lPath + "Pastel" + (mIsDayEnd ? "DayEnd" : "MonthEnd") + mReconID.ToString() + "_" + mExportDate.ToString("ddMMyyyy") + ".csv";
            using (StreamWriter lWriter = new StreamWriter(pFileName, false))
            {
                lWriter.WriteLine("Date,Section,GLAccount,Reference,Description,Amount,Tax");
                foreach (var lRow in lRows)
                {
                    lWriter.WriteLine(string.Join(",", mExportDate.ToString("dd/MM/yyyy"), lRow.Section, csv(lRow.GLAccount), csv(lRow.Reference), csv(lRow.Description),
                        lRow.Amount.ToString("0.00", CultureInfo.InvariantCulture), lRow.Tax.ToString("0.00", CultureInfo.InvariantCulture)));
                }
            }
            if (pZip)
            {
                string lZipFile = Path.ChangeExtension(pFileName, ".zip");
                File.WriteAllBytes(lZipFile, mFileHandler.GetExportAsZipFileBytes(Path.GetFileName(lZipFile)));
                pFileName = lZipFile;
            }
        }

        /// <summary>
        /// The written export as the bytes of a zip file.
        /// </summary>
        public byte[] GetExportAsZipFileBytes()
        {
            return mFileHandler.GetExportAsZipFileBytes("Pastel" + (mIsDayEnd ? "DayEnd" : "MonthEnd") + mReconID.ToString() + "_" + mExportDate.ToString("ddMMyyyy") + ".zip");
        }

        /// <summary>
        /// The WHERE clause over SdTransactions that selects the charges of this export.
        /// </summary>
        public string GetChargesSQLWhere()
        {
            return " WHERE SdTransactions." + (mIsDayEnd ? "SalesReconID" : "MonthEndID") + "=" + mReconID.ToString() + " AND SdTransactions.ProductID IS NOT NULL";
        }

        /// <summary>
        /// The WHERE clause over SdTransactions that selects the levies of this export.
        /// </summary>
        public string GetLeviesSQLWhere()
        {
            return " WHERE SdTransactions." + (mIsDayEnd ? "SalesReconID" : "MonthEndID") + "=" + mReconID.ToString() + " AND SdTransactions.LevyID IS NOT NULL";
        }

        /// <summary>
        /// The WHERE clause over SdTransactions that selects the expenses of this export.
        /// </summary>
        public string GetExpensesSQLWhere()
        {
            return " WHERE SdTransactions." + (mIsDayEnd ? "SalesReconID" : "MonthEndID") + "=" + mReconID.ToString() + " AND SdTransactions.ExpenseTypeID IS NOT NULL";
        }

        /// <summary>
        /// The WHERE clause over SdTransactions that selects the payments of this export.
        /// </summary>
        public string GetPaymentsSQLWhere()
        {
            return " WHERE SdTransactions." + (mIsDayEnd ? "SalesReconID" : "MonthEndID") + "=" + mReconID.ToString() + " AND SdTransactions.PaymentTypeID IS NOT NULL";
        }

        /// <summary>
        /// The WHERE clause over SdTransactions that selects the reversals of this export.
        /// </summary>
        public string GetReversalsSQLWhere()
        {
            // The transactions cancelled in this period, whichever period they were posted in.
            return " WHERE SdTransactions.Reversed_" + (mIsDayEnd ? "SalesReconID" : "MonthEndID") + "=" + mReconID.ToString();
        }

        /// <summary>
        /// The WHERE clause over SdTransactions that selects the charges of the month ends
        /// pMonthEndID to pMonthEndToID.
        /// </summary>
        public static string GetChargesSQLWhere(int pMonthEndID, int pMonthEndToID)
        {
            return " WHERE SdTransactions.MonthEndID>=" + pMonthEndID.ToString() + " AND SdTransactions.MonthEndID<=" + pMonthEndToID.ToString() + " AND SdTransactions.ProductID IS NOT NULL";
        }

        /// <summary>
        /// The WHERE clause over SdTransactions that selects the levies of the month ends
        /// pMonthEndID to pMonthEndToID.
        /// </summary>
        public static string GetLeviesSQL(int pMonthEndID, int pMonthEndToID)
        {
            return " WHERE SdTransactions.MonthEndID>=" + pMonthEndID.ToString() + " AND SdTransactions.MonthEndID<=" + pMonthEndToID.ToString() + " AND SdTransactions.LevyID IS NOT NULL";
        }

        /// <summary>
        /// The WHERE clause over SdTransactions that selects the expenses of the month ends
        /// pMonthEndID to pMonthEndToID.
        /// </summary>
        public static string GetExpensesSQLWhere(int pMonthEndID, int pMonthEndToID)
        {
            return " WHERE SdTransactions.MonthEndID>=" + pMonthEndID.ToString() + " AND SdTransactions.MonthEndID<=" + pMonthEndToID.ToString() + " AND SdTransactions.ExpenseTypeID IS NOT NULL";
        }

        /// <summary>
        /// The WHERE clause over SdTransactions that selects the payments of the month ends
        /// pMonthEndID to pMonthEndToID.
        /// </summary>
        public static string GetPaymentsSQLWhere(int pMonthEndID, int pMonthEndToID)
        {
            return " WHERE SdTransactions.MonthEndID>=" + pMonthEndID.ToString() + " AND SdTransactions.MonthEndID<=" + pMonthEndToID.ToString() + " AND SdTransactions.PaymentTypeID IS NOT NULL";
        }

        /// <summary>
        /// The WHERE clause over SdTransactions that selects the reversals of the month ends
        /// pMonthEndID to pMonthEndToID.
        /// </summary>
        public static string GetReversalsSQLWhere(int pMonthEndID, int pMonthEndToID)
        {
            return " WHERE SdTransactions.Reversed_MonthEndID>=" + pMonthEndID.ToString() + " AND SdTransactions.Reversed_MonthEndID<=" + pMonthEndToID.ToString();
        }

        /// <summary>
        /// pText as a CSV field, quoted when it holds a comma or a quote.
        /// </summary>
        private static string csv(string pText)
        {
            pText = pText ?? string.Empty;
            return pText.IndexOfAny(new[] { ',', '"' }) >= 0 ? "\"" + pText.Replace("\"", "\"\"") + "\"" : pText;
        }

        /// <summary>
        /// The month end or day end that the export is of.
        /// </summary>
        public int ReconID
        {
            get { return mReconID; }
        }

        /// <summary>
        /// Whether the export is of a day end rather than a month end.
        /// </summary>
        public bool IsDayEnd
        {
            get { return mIsDayEnd; }
        }
    }
}
