using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Globalization;
using System.Threading.Tasks;
using DatabaseHandlers;
using DatabaseHandlers.DatabaseInterface;
using Infrastructure.Common.Models;
using Infrastructure.Common.Structs;

namespace TorteBex
{
    /// <summary>
    /// Reads the data of the reports from the venue's database.
    /// </summary>
    public class HelperClass
    {
        /// <summary>
        /// The SQL of what a transaction T is (its product, payment, expense or levy, else its
        /// comments), and of the user who captured it.
        /// </summary>
        public const string TRANSACTION_DESCRIPTION = "COALESCE((SELECT TOP 1 Name FROM SdlProducts WITH (NOLOCK) WHERE ProductID = T.ProductID), (SELECT TOP 1 Name FROM SdlPaymentTypes WITH (NOLOCK) WHERE PaymentTypeID = T.PaymentTypeID), (SELECT TOP 1 Name FROM SdlExpenseTypes WITH (NOLOCK) WHERE ExpenseTypeID = T.ExpenseTypeID), (SELECT TOP 1 Name FROM SdlLevies WITH (NOLOCK) WHERE LevyID = T.LevyID), T.Comments)";
        public const string TRANSACTION_USER = "(SELECT TOP 1 Username FROM SdUsers WITH (NOLOCK) WHERE UserID = T.UserID)";

        #region Data sets

        /// <summary>
        /// Runs the SQL on the database pSharedDBName (the venue's own when empty) and returns its
        /// rows as a data set.
        /// </summary>
        public static Task<DataSet> GetDataSet1(string pSQL, string pSharedDBName = "")
        {
            return Fill(pSQL, pSharedDBName, CommandType.Text, null);
        }

        /// <summary>
        /// Runs the SQL with its parameters and returns its rows as a data set.
        /// </summary>
        public static Task<DataSet> GetDataSet2(string pSQL, List<DBParam> pParams)
        {
            return Fill(pSQL, "", CommandType.Text, pParams);
        }

        /// <summary>
        /// Runs the stored procedure with its parameters and returns its rows as a data set.
        /// </summary>
        public static Task<DataSet> GetDataSetStoredProcedure2(string pProcedureName, List<DBParam> pParams)
        {
            return Fill(pProcedureName, "", CommandType.StoredProcedure, pParams);
        }

        private static async Task<DataSet> Fill(string pSQL, string pDBName, CommandType pType, List<DBParam> pParams)
        {
            DataSet lDataSet = new DataSet();
            using (IDatabase DB = DatabaseHandler.GetDatabaseHandler(pDBName))
            {
                DB.CreateCommand(pSQL);
                DB.SetCommandType(pType);
                DB.SetCommandTimeout(0);
                foreach (DBParam lParam in pParams ?? new List<DBParam>())
                {
                    DB.AddParameter(lParam.Name, lParam.DBType, lParam.Value);
                }
                using (DbDataAdapter lAdapter = await DB.CreateAdapter())
                {
                    lAdapter.Fill(lDataSet);
                }
            }
            return lDataSet;
        }

        /// <summary>
        /// The first table of the data set, or an empty table when there is none.
        /// </summary>
        public static DataTable GetDataSetTable(DataSet pDataSet)
        {
            if (pDataSet == null || pDataSet.Tables.Count < 1)
            {
                return new DataTable();
            }
            return pDataSet.Tables[0];
        }

        /// <summary>
        /// The value of the named column in the first row that the SQL returns, empty when there
        /// is no row.
        /// </summary>
        public static string GetValueFromDB(string pSQL, string pColumnName)
        {
            DataTable lTable = GetDataSetTable(GetDataSet1(pSQL).Result);
            return lTable.Rows.Count > 0 ? Convert.ToString(lTable.Rows[0][pColumnName]) : string.Empty;
        }

        /// <summary>
        /// Writes the headings at pRow (the sheet's column headings), a row under them for each
        /// row of pTable (amounts and the columns pTotalCols, 0-based, as numbers of two decimals),
        /// and a bold total row of the columns pTotalCols when there are any. pRow ends on the row
        /// after the last one written.
        /// </summary>
        public static void WriteTable(ClosedXML pExcelView, ref int pRow, DataTable pTable, string[] pHeadings, params int[] pTotalCols)
        {
            pExcelView.setRowFontBold(pRow);
            pExcelView.addRowToColumnHeadersRange(pRow);
            for (var col = 0; col < pHeadings.Length; col++)
            {
                pExcelView.setCellValue(pRow, col + 1, pHeadings[col]);
            }
            pRow++;
            var totals = new decimal[pHeadings.Length];
            foreach (DataRow row in pTable.Rows)
            {
                for (var col = 0; col < pHeadings.Length && col < pTable.Columns.Count; col++)
                {
                    var value = row[col];
                    if (value is DateTime date)
                    {
                        pExcelView.setCellValue(pRow, col + 1, date);
                        pExcelView.setCellFormat(pRow, col + 1, date.TimeOfDay == TimeSpan.Zero ? "dd/mm/yyyy" : "dd/mm/yyyy hh:mm");
                    }
                    else if (Array.IndexOf(pTotalCols, col) >= 0 || value is decimal || value is double)
                    {
                        var number = value == DBNull.Value ? 0 : Convert.ToDecimal(value);
                        totals[col] += number;
                        pExcelView.setCellValue(pRow, col + 1, number);
                        pExcelView.setCellFormat(pRow, col + 1, "0.00");
                    }
                    else
                    {
                        pExcelView.setCellFormatText(pRow, col + 1);
                        pExcelView.setCellValue(pRow, col + 1, value == DBNull.Value ? "" : Convert.ToString(value, CultureInfo.InvariantCulture));
                    }
                }
                pRow++;
            }
            if (pTotalCols.Length > 0)
            {
                pExcelView.setRowFontBold(pRow);
                pExcelView.setCellValue(pRow, 1, "Total");
                foreach (var col in pTotalCols)
                {
                    pExcelView.setCellValue(pRow, col + 1, totals[col]);
                    pExcelView.setCellFormat(pRow, col + 1, "0.00");
                }
                pRow++;
            }
        }

        /// <summary>
        /// The report pTitle of the rows that the SQL answers with its parameters: its table under
        /// the headings pHeadings, with the totals of the columns pTotalCols (WriteTable).
        /// </summary>
        public static async Task<ReportModel> TableReport(string pTitle, string[] pDescription, string pSQL, string[] pHeadings, int[] pTotalCols, DateTime pStartDate, DateTime pEndDate, params DBParam[] pParams)
        {
            var excelView = new ClosedXML(pTitle);
            DataTable table = GetDataSetTable(await GetDataSet2(pSQL, new List<DBParam>(pParams)));
            int row = 1;
            WriteTable(excelView, ref row, table, pHeadings, pTotalCols);
            return ReportConverter.Converter.ConvertFromExcel(excelView, pTitle, new List<string>(pDescription), pStartDate, pEndDate);
        }

        /// <summary>
        /// The TableReport of the whole days pStartDate to pEndDate, which the SQL reads as
        /// @StartDate and @EndDate (the end of the last day).
        /// </summary>
        public static Task<ReportModel> PeriodReport(string pTitle, string[] pDescription, string pSQL, string[] pHeadings, int[] pTotalCols, DateTime pStartDate, DateTime pEndDate, params DBParam[] pParams)
        {
            DateTime start = pStartDate.Date, end = pEndDate.Date.ToEndOfDay();
            var all = new List<DBParam>(pParams) { Param("@StartDate", DbType.DateTime, start), Param("@EndDate", DbType.DateTime, end) };
            return TableReport(pTitle, pDescription, pSQL, pHeadings, pTotalCols, start, end, all.ToArray());
        }

        /// <summary>
        /// A parameter of the reports' SQL.
        /// </summary>
        public static DBParam Param(string pName, DbType pType, object pValue)
        {
            return new DBParam { Name = pName, DBType = pType, Value = pValue ?? DBNull.Value };
        }

        #endregion

        #region Dates

        public static bool IsLastDayOfMonth(DateTime pDate)
        {
            return pDate.Day == DateTime.DaysInMonth(pDate.Year, pDate.Month);
        }

        #endregion
    }
}
