/*
 * Builds the management-by-department report over a range of month-end IDs. The private
 * constructor only creates the sheet. CreateAsync, the one way to get an instance, runs the
 * queries asynchronously, stores the date span and writes the department table onto the sheet.
 * GetViewer then converts that sheet into the report.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Threading.Tasks;
using Infrastructure.Common.Models;
using Infrastructure.Common.Structs;
using TorteBex.ReportConverter;

namespace TorteBex.Month_End
{
    /// <summary>
    /// The management by department report of the month-ends pStartID to pEndID.
    /// </summary>
    public class ManagementByDepartmentNew
    {
        private ClosedXML mExcelView;
        /// <summary>
        /// The earliest and latest month-end dates of the ID range, which GetViewer uses as the
        /// report period.
        /// </summary>
        private DateTime mStartDate;
        private DateTime mEndDate;

        /// <summary>
        /// Private so that callers go through CreateAsync, which does the awaited work that a
        /// constructor cannot.
        /// </summary>
        private ManagementByDepartmentNew()
        {
            mExcelView = new ClosedXML("Management by Department");
        }

        /// <summary>
        /// Builds the report of the month-ends pStartID to pEndID.
        /// </summary>
        public static async Task<ManagementByDepartmentNew> CreateAsync(int pStartID, int pEndID, bool pOption1, bool pOption2)
        {
            var report = new ManagementByDepartmentNew();
            var parameters = new List<DBParam>
            {
                HelperClass.Param("@StartID", DbType.Int32, pStartID),
                HelperClass.Param("@EndID", DbType.Int32, pEndID)
            };
            // The range includes both ends: IDs 10 to 12 take month ends 10, 11 and 12.
            DataTable dates = HelperClass.GetDataSetTable(await HelperClass.GetDataSet2("SELECT MIN(MonthEndDate), MAX(MonthEndDate) FROM SdlMonthEnds WITH (NOLOCK) WHERE MonthEndID BETWEEN @StartID AND @EndID", parameters));
            if (dates.Rows.Count > 0)
            {
                report.mStartDate = BelraBex.DBUtils.SQLObjectGetDateTime(dates.Rows[0][0]);
                report.mEndDate = BelraBex.DBUtils.SQLObjectGetDateTime(dates.Rows[0][1]);
            }

            // Each department (the product type of the sale) with its sales of the month-ends,
            // less their tax.
            string sql = "SELECT ISNULL((SELECT TOP 1 PT.Name FROM SdlProductTypes PT WITH (NOLOCK) WHERE PT.ProductTypeID = P.ProductTypeID), 'Other'), SUM(T.Quantity), SUM(T.Amount - ISNULL(T.Tax, 0)), SUM(T.Tax), SUM(T.Amount)" +
                " FROM SdTransactions T WITH (NOLOCK) LEFT JOIN SdlProducts P WITH (NOLOCK) ON P.ProductID = T.ProductID" +
                " WHERE T.ProductID IS NOT NULL AND T.MonthEndID BETWEEN @StartID AND @EndID AND T.Cancel_TransactionID IS NULL" +
                " GROUP BY P.ProductTypeID ORDER BY 1";
            // Only transactions with a product and an empty Cancel_TransactionID are counted.
            // Grouping is by product type ID, so products with no type, or not found in
            // SdlProducts, fall into one row named Other. Sales (Excl.) is the amount less its
            // tax, with a missing tax counted as zero: an amount of 115 with a tax of 15 gives
            // 100.
            DataTable departments = HelperClass.GetDataSetTable(await HelperClass.GetDataSet2(sql, parameters));
            int row = 1;
            // Indexes 1 to 4 pick out the four figures after the department name, and writing
            // starts at the sheet's first row.
            HelperClass.WriteTable(report.mExcelView, ref row, departments, new[] { "Department", "Quantity", "Sales (Excl.)", "Tax", "Sales (Incl.)" }, 1, 2, 3, 4);
            return report;
        }

        /// <summary>
        /// The built report.
        /// </summary>
        public ReportModel GetViewer()
        {
            var description = new List<string> { "This report shows the sales of each department (category) in the selected month-ends, with their tax." };
            return Converter.ConvertFromExcel(mExcelView, "Management by Department", description, mStartDate, mEndDate);
        }
    }
}
