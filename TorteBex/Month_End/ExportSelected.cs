/*
 * Builds the summary of one day-end or month-end run, all in the constructor. It reads the figures
 * stored on the run into a two-column description and amount table, then groups the transactions
 * that the run closed by kind. Both tables are written, one under the other, onto a single sheet.
 * The sheet, the header and the run date are kept in fields, so doExportMonthEnd only converts
 * what the constructor wrote.
 */
using System;
using System.Collections.Generic;
using System.Data;
using Infrastructure.Common.Enums;
using Infrastructure.Common.Models;
using Infrastructure.Common.Structs;
using TorteBex.ReportConverter;

namespace TorteBex.Month_End
{
    /// <summary>
    /// The summary report of one day-end or month-end run.
    /// </summary>
    public class ExportSelected
    {
        /// <summary>
        /// The sheet that both tables are written onto, in the constructor.
        /// </summary>
        private ClosedXML mExcelView;
        private string mHeader;
        private DateTime mRunDate;
        /// <summary>
        /// The next sheet row to write. It is passed by reference to WriteTable, which can move it
        /// on, so the blank row added after the first table falls after whatever that table wrote.
        /// </summary>
        private int mRow = 1;

        /// <summary>
        /// Takes the run pReconID of the kind pAccountingType.
        /// </summary>
        public ExportSelected(int pReconID, ReportAccountingType pAccountingType)
        {
            bool isDayEnd = pAccountingType == ReportAccountingType.DayEnd;
            // For run 42 of a day end, the header reads "Day-end Summary #42".
            mHeader = (isDayEnd ? "Day-end" : "Month-end") + " Summary #" + pReconID;
            mExcelView = new ClosedXML(isDayEnd ? "Day-end Summary" : "Month-end Summary");
            // One parameter list serves both queries, since both filter on the run ID.
            var parameters = new List<DBParam> { HelperClass.Param("@ID", DbType.Int32, pReconID) };

            // The run's own figures, as the run stored them.
            string runSQL = isDayEnd
                ? "SELECT SalesReconDate, OpeningBalance, TotalSales, TotalPayments, TotalExpenses, DepositAmount, DebtorAmount, GuestAmount, ClosingBalance FROM SdSalesRecon WITH (NOLOCK) WHERE SalesReconID = @ID"
                : "SELECT MonthEndDate, OpenBalance, GLOpenBalance, GLCloseBalance, TB_Opening, TB_Revenue, TB_NonRevenue, TB_Deposit, TB_Closing FROM SdlMonthEnds WITH (NOLOCK) WHERE MonthEndID = @ID";
            // Each label pairs with the query column one place to its right, because column 0 is
            // the run date. So labels[0] goes with OpeningBalance or OpenBalance, and labels[7]
            // goes with ClosingBalance or TB_Closing.
            string[] labels = isDayEnd
                ? new[] { "Opening Balance", "Total Sales", "Total Payments", "Total Expenses", "Deposits", "Debtors", "Guests", "Closing Balance" }
                : new[] { "Opening Balance", "GL Opening Balance", "GL Closing Balance", "Trial Balance Opening", "Revenue", "Non-revenue", "Deposits", "Trial Balance Closing" };
            // .Result waits for the query to end, since a constructor cannot await.
            DataTable run = HelperClass.GetDataSetTable(HelperClass.GetDataSet2(runSQL, parameters).Result);
            var summary = new DataTable();
            summary.Columns.Add("Description", typeof(string));
            summary.Columns.Add("Amount", typeof(decimal));
            // When no run has that ID, the summary table is still passed to WriteTable, with no
            // rows, and mRunDate keeps its default value.
            if (run.Rows.Count > 0)
            {
                mRunDate = BelraBex.DBUtils.SQLObjectGetDateTime(run.Rows[0][0]);
                for (int i = 0; i < labels.Length; i++)
                {
                    summary.Rows.Add(labels[i], BelraBex.DBUtils.SQLObjectGetDecimal(run.Rows[0][i + 1]));
                }
            }
            HelperClass.WriteTable(mExcelView, ref mRow, summary, new[] { "Description", "Amount" });
            // Leaves one empty row between the two tables.
            mRow++;

            // The transactions that the run closed, by kind.
            string transSQL = "SELECT CASE WHEN ProductID IS NOT NULL THEN 'Sales' WHEN LevyID IS NOT NULL THEN 'Levies' WHEN PaymentTypeID IS NOT NULL THEN 'Payments' WHEN ExpenseTypeID IS NOT NULL THEN 'Expenses' ELSE 'Other' END, COUNT(*), SUM(Tax), SUM(Amount)" +
                " FROM SdTransactions WITH (NOLOCK) WHERE " + (isDayEnd ? "SalesReconID" : "MonthEndID") + " = @ID" +
                " GROUP BY CASE WHEN ProductID IS NOT NULL THEN 'Sales' WHEN LevyID IS NOT NULL THEN 'Levies' WHEN PaymentTypeID IS NOT NULL THEN 'Payments' WHEN ExpenseTypeID IS NOT NULL THEN 'Expenses' ELSE 'Other' END ORDER BY 1";
            // A transaction falls into the first kind whose key column is set, tested in the order
            // product, levy, payment type, expense type; one with both a product and a levy counts
            // as Sales. The run ID column is chosen by the kind of run, and the rows come back
            // sorted by kind name.
            DataTable transactions = HelperClass.GetDataSetTable(HelperClass.GetDataSet2(transSQL, parameters).Result);
            // Indexes 1 to 3 are Count, Tax and Amount.
            HelperClass.WriteTable(mExcelView, ref mRow, transactions, new[] { "Transactions", "Count", "Tax", "Amount" }, 1, 2, 3);
        }

        /// <summary>
        /// The summary of the run.
        /// </summary>
        public ReportModel doExportMonthEnd()
        {
            var description = new List<string> { "This report summarises the run: the figures it closed with, and the transactions it closed by kind." };
            // The run date read in the constructor is both the start and the end of the report
            // period.
            return Converter.ConvertFromExcel(mExcelView, mHeader, description, mRunDate, mRunDate);
        }
    }
}
