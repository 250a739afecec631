/*
 * Builds an Excel worksheet of transaction totals per GL account over a date range, in four
 * sections: products, levies, expenses and payments. The constructor fixes the dates, creates the
 * sheet and blocks until getTransByGLCode has written every section. For each section,
 * getDistinctGLArray reads the GL accounts mapped to one transaction column, and getString sums
 * the matching transactions into one row per account, plus a final "Unspecified" row. The shared
 * cursor fields mRow and mCol place each cell, and the running totals build up until printGLTotals
 * writes and clears them. GetViewer hands the finished sheet, with its description, to the report
 * converter.
 */
using DatabaseHandlers;
using Infrastructure.Common.Models;
using TorteBex.ReportConverter;
using BelraBex;
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Threading.Tasks;

namespace TorteBex.Transactions
{
    /// <summary>
    /// Report: List transaction by GL Codes
    /// </summary>
    public class ByGLCodesReport
    {
        private GenerateData mGenerateData;
        private DateTime mStartDate;
        private DateTime mEndDate;
        /// <summary>
        /// Wrapper that holds the worksheet being built; every print method writes into it at the
        /// current mRow and mCol.
        /// </summary>
        private ClosedXML mExcelView;

        /// <summary>
        /// Running sums for the section being written; getString adds to them and printGLTotals
        /// writes and resets the tax and amount sums.
        /// </summary>
        private decimal mTotalExclTax;
        private decimal mTotalTax;
        private decimal mTotalAmount;
        private readonly string mReportName = "Transactions by GL Codes";
        /// <summary>
        /// One-based cell cursor shared by every writer; mRow only moves forward, so sections
        /// follow one another down the sheet in call order.
        /// </summary>
        private int mCol = 1;
        private int mRow = 1;

        public struct GenerateData
        {
            public bool InclCompTypes;
            public List<int> ProductTypeIDs;
        }

        public ByGLCodesReport(DateTime pStartDate, DateTime pEndDate, GenerateData pGenerateData)
        {
            mStartDate = pStartDate.Date;
            // End of day is 23:59:59 so the range includes the whole last day; the parameter is
            // sent as DbType.DateTime, so the time part reaches the
            // query.
            mEndDate = pEndDate.Date.AddDays(1d).AddSeconds(-1d);
            mGenerateData = pGenerateData;
            mExcelView = new ClosedXML(mReportName);
            // The whole sheet is built here, so GetViewer can be called as soon as the object
            // exists.
            getTransByGLCode().Wait();
        }

        /// <summary>
        /// Returns no sub-headings and a single description sentence for GetViewer to pass to the
        /// converter.
        /// </summary>
        private void getHeaderAndDescription(out List<string> subHeadings, out List<string> description)
        {
            description = new List<string>();
            subHeadings = new List<string>();
            description.Add("This report generates a list of all transactions grouped by their GL Code, where the effective date of the transaction falls on or between the user specified period.");
        }

        private async Task getTransByGLCode()
        {
            // All four account lists are read before anything is written; a null result means no
            // GL code row uses that column, and that section is left out entirely.
            string[] DistinctGLProductArray = await getDistinctGLArray("ProductID");
            string[] DistinctGLLevyArray = await getDistinctGLArray("LevyID");
            string[] DistinctGLExpensesArray = await getDistinctGLArray("ExpenseTypeID");
            string[] DistinctGLPaymentsArray = await getDistinctGLArray("PaymentTypeID");

            if (DistinctGLProductArray != null)
            {
                // Each section follows the same order: header rows, one row per mapped account, an
                // "Unspecified" row, then a totals row that also resets the sums for the next
                // section.
                printGLHeader("Products");
                for (int i = 0; i < DistinctGLProductArray.Length; i++)
                {
                    await getString("ProductID", DistinctGLProductArray[i], true);
                }
                // Covers transactions whose column value has no entry in GarletorGLCodes; the GL
                // name here is only a display label and is not sent to the query.
                await getString("ProductID", "Unspecified", false);
                printGLTotals();                
            }

            if (DistinctGLLevyArray != null)
            {
                printGLHeader("Levies");
                for (int i = 0; i < DistinctGLLevyArray.Length; i++)
                {
                    await getString("LevyID", DistinctGLLevyArray[i], true);
                }
                await getString("LevyID", "Unspecified", false);
                printGLTotals();    
            }

            if (DistinctGLExpensesArray != null)
            {
                printGLHeader("Expenses");
                for (int i = 0; i < DistinctGLExpensesArray.Length; i++)
                {
                    await getString("ExpenseTypeID", DistinctGLExpensesArray[i], true);
                }
                await getString("ExpenseTypeID", "Unspecified", false);
                printGLTotals();    
            }

            if (DistinctGLPaymentsArray != null)
            {
                printGLHeader("Payments");
                for (int i = 0; i < DistinctGLPaymentsArray.Length; i++)
                {
                    await getString("PaymentTypeID", DistinctGLPaymentsArray[i], true);
                }
                await getString("PaymentTypeID", "Unspecified", false);
                printGLTotals();    
            }
            
        }

        /// <summary>
        /// Writes two bold rows: the section name, then the column headings. Column 1 is set to
        /// text and columns 2 to 4 to right-aligned currency, and these formats apply to the whole
        /// column, so later data rows inherit them.
        /// </summary>
        private void printGLHeader(string pName)
        {
            mCol = 1;
            mExcelView.setRowFontBold(mRow);
            mExcelView.setCellValue(mRow++, mCol, pName);

            mExcelView.setRowFontBold(mRow);
            mExcelView.setColFormat(mCol, "@"); //"@" Text
            mExcelView.setCellAlignment(mRow, mCol, global::ClosedXML.Excel.XLDrawingHorizontalAlignment.Left);
            mExcelView.setColWidth(mCol, 20);
            mExcelView.setCellValue(mRow, mCol++, "GL Code");

            mExcelView.setColFormat(mCol, mExcelView.getCurrencyFormat());
            mExcelView.setColAlignment(mCol, global::ClosedXML.Excel.XLDrawingHorizontalAlignment.Right);
            mExcelView.setColWidth(mCol, 16);
            mExcelView.setCellValue(mRow, mCol++, "Excluding Tax");

            mExcelView.setColFormat(mCol, mExcelView.getCurrencyFormat());
            mExcelView.setColAlignment(mCol, global::ClosedXML.Excel.XLDrawingHorizontalAlignment.Right);
            mExcelView.setColWidth(mCol, 16);
            mExcelView.setCellValue(mRow, mCol++, "Tax");

            mExcelView.setColFormat(mCol, mExcelView.getCurrencyFormat());
            mExcelView.setColAlignment(mCol, global::ClosedXML.Excel.XLDrawingHorizontalAlignment.Right);
            mExcelView.setColWidth(mCol, 16);
            mExcelView.setCellValue(mRow, mCol++, "Amount");

            // Leaves mRow on the first data row beneath the headings.
            mRow++;
            
        }

        private void printGLTotals()
        {
            // Excluding-tax is derived rather than summed; for example, an amount total of 115
            // with a tax total of 15 prints 100.
            decimal AmtExclTax = mTotalAmount - mTotalTax;
            mCol = 1;
            mExcelView.setRowFontBold(mRow);
            mExcelView.setCellAlignment(mRow, mCol, global::ClosedXML.Excel.XLDrawingHorizontalAlignment.Right);
            mExcelView.setCellValue(mRow, mCol++, "Totals");
            mExcelView.setCellValue(mRow, mCol++, AmtExclTax);
            mExcelView.setCellValue(mRow, mCol++, mTotalTax);
            mExcelView.setCellValue(mRow, mCol++, mTotalAmount);
            mRow++;
            // Clearing the sums here is what keeps each section's totals separate from the one
            // before it.
            mTotalAmount = mTotalTax = 0;
        }


        /// <summary>
        /// Sums Tax1 and Amount over one account's transactions in the date range and writes a row
        /// for it. pIsSpecified chooses between matching the given GL account and matching values
        /// that are not mapped at all.
        /// </summary>
        private async Task getString(string pFieldName, string pGLName, bool pIsSpecified)
        {
            decimal Amount = 0;
            decimal AmtExclTax= 0;

            string sqlCmd = "";

            string selectClause ="";

            // pFieldName is placed into the SQL as text and must be a column present in both
            // tables; the account name is passed only as the @GLName parameter.
            if (pIsSpecified)
                selectClause = " SdTransactions. "+ pFieldName +" IN  (SELECT GarletorGLCodes."+pFieldName+" FROM GarletorGLCodes WITH (NOLOCK) WHERE GarletorGLCodes.GLAccount = @GLName ) ";
            else
                selectClause = " SdTransactions." + pFieldName + " NOT IN  (SELECT GarletorGLCodes." + pFieldName + " FROM GarletorGLCodes WITH (NOLOCK) WHERE GarletorGLCodes." + pFieldName + " is not null) ";

            sqlCmd = sqlCmd + "SELECT SUM(Tax1), SUM(Amount)  "
            + "FROM SdTransactions  WITH (NOLOCK) "
            + "WHERE "+ selectClause +" AND DateEffective >= @StartDate AND DateEffective <= @EndDate "
            + "AND Cancel_TransactionID IS NULL "
            + "AND VenueID="+ GarletorCache.ActiveVenue.VenueID;

            using (var DB = DatabaseHandler.GetDatabaseHandler())
            {
                DB.CreateCommand(sqlCmd);
                // The start date is already midnight, so sending it as a Date loses nothing.
                DB.AddParameter("@StartDate", System.Data.DbType.Date, mStartDate, System.Data.ParameterDirection.Input);
                DB.AddParameter("@EndDate", System.Data.DbType.DateTime, mEndDate, System.Data.ParameterDirection.Input);
                if (pIsSpecified)
                    DB.AddParameter("@GLName", System.Data.DbType.String, pGLName, System.Data.ParameterDirection.Input);
                using (DbDataReader SQLdta = await DB.ExecuteReader())
                {


                    // The query has aggregates and no GROUP BY, so it returns a single row.
                    if (SQLdta.HasRows)
                    {
                        while (await SQLdta.ReadAsync())
                        {

                            mCol = 1;
                            decimal Tax = await DB.SQLGetDecimal(SQLdta, 0);
                            Amount = await DB.SQLGetDecimal(SQLdta, 1);
                            // The tax is added to the section totals even when the row below is
                            // not printed because Amount is zero.
                            AmtExclTax = Amount - Tax;
                            mTotalExclTax += AmtExclTax;
                            mTotalTax += Tax;
                            mTotalAmount += Amount;
                            // Accounts with a zero amount get no row, so the sheet lists only
                            // accounts that have activity.
                            if( Amount != 0)
                            {
                                mExcelView.setCellAlignment(mRow, mCol, global::ClosedXML.Excel.XLDrawingHorizontalAlignment.Left);
                                mExcelView.setCellValue(mRow, mCol++, pGLName);
                                mExcelView.setCellValue(mRow, mCol++, AmtExclTax);
                                mExcelView.setCellValue(mRow, mCol++, Tax);
                                mExcelView.setCellValue(mRow, mCol++, Amount);
                                mRow++;
                            }
                        } //while
                    } //if
                } //using

            }//using DB
        }


        /// <summary>
        /// get the distinct GL accounts used for the given field
        /// </summary>
        /// <returns></returns>
        private async Task<string[]> getDistinctGLArray(string pFieldName)
        {
            string[] nameArray = null;
            int i = 0;
            int rows = 0;
            string[] descrArray;

            try
            {
                string sqlCmd = " SELECT COUNT (DISTINCT  GLAccount) " +
                    "FROM GarletorGLCodes  WITH (NOLOCK) " +
                    "WHERE " + pFieldName + " IS NOT NULL " + //Yoh only want G/L Codes that are used as payment types, products, expenses or levies
                    "AND GLAccount IS NOT NULL ";

                using (var DB = DatabaseHandler.GetDatabaseHandler())
                {
                    DB.CreateCommand(sqlCmd);
                    using (DbDataReader SQLdta = await DB.ExecuteReader())
                    {
                        if (SQLdta.HasRows)  //Should only have one row
                        {
                            while (await SQLdta.ReadAsync())
                            {
                                // A count of zero leaves rows at 0, so the second query is skipped
                                // and null is returned.
                                if (await DB.SQLGetId(SQLdta, 0) > 0)
                                {
                                    rows = await DB.SQLGetId(SQLdta, 0);
                                }
                            }
                        } //if has rows
                    } //using
                } //using

                if (rows > 0)
                {
                    // Grouped on account alone, so an account with two descriptions still
                    // yields one row, matching the count of distinct accounts; one description
                    // is kept per account.
                    sqlCmd = " SELECT GLAccount, MIN(GLAccountDescription) " +
                    "FROM GarletorGLCodes  WITH (NOLOCK) " +
                    "WHERE " + pFieldName + " IS NOT NULL " + //Yoh only want G/L Codes that are used as payment types, products, expenses or levies
                    "AND GLAccount IS NOT NULL "+
                    " GROUP BY GLAccount " +
                    " ORDER BY GLAccount ";

                    // The arrays are sized from the earlier count, and the grouped query is
                    // expected to return that same number of rows.
                    nameArray = new string[rows];
                    descrArray = new string[rows];
                    using (var DB = DatabaseHandler.GetDatabaseHandler())
                    {
                        DB.CreateCommand(sqlCmd);
                        using (DbDataReader SQLdta = await DB.ExecuteReader())
                        {
                            if (SQLdta.HasRows)
                            {
                                while (await SQLdta.ReadAsync())
                                {
                                    // Names are trimmed so that the value printed in the sheet and
                                    // sent as @GLName has no surrounding spaces.
                                    nameArray[i] = (await DB.SQLGetString(SQLdta, 0)).Trim();  //GLAccount
                                    descrArray[i] = (await DB.SQLGetString(SQLdta, 1)).Trim(); //GLAccountDescription
                                    i++;
                                } //while
                            } //if has rows
                        } //using
                    } //using
                } //if
            } //try
            catch (Exception ex)
            {
                // Rethrows with the same message, keeping the original exception as the inner
                // exception.
                throw new Exception(ex.Message, ex);
            }

            return nameArray;
        }


        /// <summary>
        /// build your whole view from here - prepare for PDF if required 
        /// </summary>
        /// <returns></returns>
        public ReportModel GetViewer()
        {
            // The dates passed on are the normalised ones: midnight at the start and 23:59:59 on
            // the last day.
            getHeaderAndDescription(out List<string> headers, out List<string> description);
            return Converter.ConvertFromExcel(mExcelView, mReportName, headers, description, mStartDate, mEndDate, false);
        }
    }
}
