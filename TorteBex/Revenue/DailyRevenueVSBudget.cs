/*
 * Builds a day-end revenue report on one sheet, in two blocks. The first gives, per product type
 * and optionally per GL code, the revenue posted at the day end and the adjustments reversed at
 * it. The second gives the day end's own sales and revenue and the variance against them.
 * printRevenueVSBudget sets the fields that the other methods share (the sheet, the write position
 * and the options), so it must run first; getRevenue reads the options to build its query, and
 * printHeader and printValues write at the current position and move it down.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Threading.Tasks;
using ClosedXML.Excel;
using BelraBex;
using Infrastructure.Common.Models;
using Infrastructure.Common.Structs;

namespace TorteBex.Revenue
{
    /// <summary>
    /// The daily revenue against budget report of a day-end.
    /// </summary>
    public class DailyRevenueVSBudget
    {
        /// <summary>
        /// The current column and row on the sheet. printHeader and printValues set the column back
        /// to 1 for each row and leave the row on the next free one.
        /// </summary>
        private ClosedXML mExcelView;
        private int mCol;
        private int mRow;
        /// <summary>
        /// The options of the current call, read by getRevenue and printHeader.
        /// </summary>
        private DailyRevenueDetails mDetails;

        /// <summary>
        /// The revenue of the day-end pDetails.ReconID against the budget, with the options of
        /// pDetails.
        /// </summary>
        public async Task<ReportModel> printRevenueVSBudget(DailyRevenueDetails pDetails)
        {
            mDetails = pDetails;
            // The day end's own figures are the budget that the day's revenue is set against.
            RevenueBudgetsDayEnds dayEnd = (await BelraBex.Revenue.RevenueBudgetsDayEnds()).FirstOrDefault(d => d.SalesReconID == pDetails.ReconID);
            // A date passed in takes precedence; DateTime.MinValue means none was given, and the
            // day end's own date is used instead. If no day end with that ID was found, the date
            // stays DateTime.MinValue.
            DateTime reportDate = pDetails.DayEndDate != DateTime.MinValue ? pDetails.DayEndDate : dayEnd?.SalesReconDate ?? DateTime.MinValue;

            string reportName = "Revenue and Adjustments";
            List<string> notes = new List<string>();
            notes.Add("This report lists the revenue posted and the adjustments reversed at the day end, per product type, against the day end's sales and revenue.");
            notes.Add("Items are grouped by product types" + (pDetails.SplitGL ? " and GL codes." : "."));

            mExcelView = new ClosedXML(reportName);
            mCol = 1;
            // Both blocks are written from the sheet's first row downwards.
            mRow = 1;

            printHeader("Product Types - Day End " + pDetails.ReconID.ToString());
            decimal totalRevenue = 0M, totalAdjustments = 0M;
            // Rows are printed and totalled in the order of the cached product types, so rows
            // whose type is not in SdlCache.ProductTypes, or whose type fails the filters below,
            // are never shown.
            List<DataRow> rows = await getRevenue();
            // A null cache gives no product rows, and the totals stay at zero.
            foreach (SdhProductTypeModel pt in SdlCache.ProductTypes ?? new List<SdhProductTypeModel>())
            {
                // The ghost and hourly switches pass product types as the income comparisons do;
                // conference types always pass the hourly test.
                if (!pt.IsActive || (!pDetails.IncludeGhost && pt.IsGhostRoom) || (!pDetails.IncludeHourly && !pt.Is24Hours && !pt.IsConference && !pt.IsConferenceRoom))
                    continue;
                // With SplitGL, one type can have several rows, one per GL code, each printed
                // under the type's name. Without it, GLCode is NULL and each type has one row.
                foreach (DataRow row in rows.Where(r => BelraBex.DBUtils.SQLObjectGetId(r[0]) == pt.ProductTypeID))
                {
                    decimal revenue = BelraBex.DBUtils.SQLObjectGetDecimal(row[2]);
                    decimal adjustments = BelraBex.DBUtils.SQLObjectGetDecimal(row[3]);
                    // A NULL GL code is written as empty text.
                    printValues(pt.Name, pt.Description, row[1] == DBNull.Value ? "" : row[1].ToString(), revenue, adjustments);
                    totalRevenue += revenue;
                    totalAdjustments += adjustments;
                }
            }
            // The totals row nets adjustments against revenue in its Net column, like every other
            // row.
            printValues("Totals", "", "", totalRevenue, totalAdjustments, true);
            mRow++;

            printHeader("Budget - Day End " + pDetails.ReconID.ToString());
            // A missing day end makes every budget figure zero instead of failing.
            decimal totalSales = dayEnd?.TotalSales ?? 0M;
            printValues("Total Sales", "The day end's total sales", "", totalSales, 0M);
            printValues("Revenue", "The day end's trial balance revenue", "", dayEnd?.Revenue ?? 0M, 0M);
            // With revenue of 1,000, adjustments of 50 and total sales of 900, the variance is
            // 1,000 - 50 - 900 = 50.
            printValues("Variance", "Net revenue less total sales", "", totalRevenue - totalAdjustments - totalSales, 0M, true);

            // The report date is both the start and the end of the report period.
            return ReportConverter.Converter.ConvertFromExcel(mExcelView, reportName, notes, reportDate, reportDate);
        }

        /// <summary>
        /// One row per product type (and GL code when split) of the products' transactions
        /// posted at the day end (column 2) and of those reversed at it (column 3), as the cash-ups
        /// take their reversals.
        /// </summary>
        private async Task<List<DataRow>> getRevenue()
        {
            // Amounts are shown without VAT by taking off Tax1, as the income comparisons do.
            string amount = mDetails.VatIncl ? "T.Amount" : "(T.Amount - ISNULL(T.Tax1,0))";
            // A transaction's own CategoryID takes precedence over its product's type.
            string typeID = "ISNULL(T.CategoryID, P.ProductTypeID)";
            // With SplitGL, the GL code comes from the product's own GL row, or failing that from
            // the row of the transaction's type. Without it every row gets NULL, so grouping is by
            // type alone.
            string glCode = mDetails.SplitGL ? "ISNULL((SELECT TOP 1 G.GLAccount FROM SdlGLCodes G WITH (NOLOCK) WHERE G.ProductID = T.ProductID), (SELECT TOP 1 G.GLAccount FROM SdlGLCodes G WITH (NOLOCK) WHERE G.CategoryID = " + typeID + "))" : "NULL";
            // One transaction can add to both columns. It adds to revenue when it was posted at
            // this day end, and to adjustments when it has a Cancel_TransactionID and was reversed
            // at this day end. The WHERE clause keeps only the active venue's product transactions
            // that touch the day end in one of those two ways.
            string strSQL = "SELECT X.TypeID, X.GLCode, SUM(X.Revenue), SUM(X.Adjustment) FROM (SELECT " + typeID + " AS TypeID, " + glCode + " AS GLCode,"
                + " CASE WHEN T.SalesReconID = @ReconID THEN " + amount + " ELSE 0 END AS Revenue,"
                + " CASE WHEN T.Cancel_TransactionID IS NOT NULL AND T.Reversed_SalesReconID = @ReconID THEN " + amount + " ELSE 0 END AS Adjustment"
                + " FROM SdTransactions T WITH (NOLOCK) LEFT OUTER JOIN SdlProducts P WITH (NOLOCK) ON T.ProductID = P.ProductID"
                + " WHERE T.ProductID IS NOT NULL AND T.VenueID = @VenueID AND (T.SalesReconID = @ReconID OR T.Reversed_SalesReconID = @ReconID)";
            // Complimentary reservations are of reservation type 1.
            if (!mDetails.IncludeComp)
                strSQL += " AND (T.ReservationID IS NULL OR T.ReservationID NOT IN (SELECT R.ReservationID FROM SdReservations R WITH (NOLOCK) WHERE R.ReservationTypeID = 1))";
            // Packages only keeps the transactions that carry a package rate name.
            if (mDetails.PackagesOnly)
                strSQL += " AND T.Package_RateNameID IS NOT NULL";
            // The inner query is closed after the optional filters are added, so those filters
            // apply before grouping.
            strSQL += ") X GROUP BY X.TypeID, X.GLCode ORDER BY X.TypeID, X.GLCode";

            List<DBParam> dbParams = new List<DBParam>();
            dbParams.Add(new DBParam { Name = "@ReconID", DBType = DbType.Int32, Value = mDetails.ReconID });
            dbParams.Add(new DBParam { Name = "@VenueID", DBType = DbType.Int32, Value = SdlCache.ActiveVenue.VenueID });
            // The rows come back sorted by type and GL code. ReconID and the venue are sent as
            // parameters, while the optional parts are built into the SQL text.
            return HelperClass.GetDataSetTable(await HelperClass.GetDataSet2(strSQL, dbParams)).Rows.Cast<DataRow>().ToList();
        }

        /// <summary>
        /// Writes a bold title merged over the first two columns, then a bold row of six column
        /// headers with the formats of their columns, and leaves mRow on the first data row.
        /// </summary>
        private void printHeader(string pItemsDescription)
        {
            mCol = 1;
            mExcelView.setPageOrientation(true);
            mExcelView.setRowFontBold(mRow);
            mExcelView.mergeAndAlign(mRow, 1, mRow, 2);
            mExcelView.setCellValue(mRow++, mCol++, pItemsDescription);
            mCol = 1;
            mExcelView.addRowToColumnHeadersRange(mRow);
            mExcelView.setRowFontBold(mRow);
            mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Left);
            mExcelView.setColWidth(mCol, 15);
            mExcelView.setColFormat(mCol, "@");
            mExcelView.setCellValue(mRow, mCol++, "Name");
            mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Left);
            mExcelView.setColWidth(mCol, 20);
            mExcelView.setColFormat(mCol, "@");
            mExcelView.setCellValue(mRow, mCol++, "Description");
            mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Left);
            // The "@" text format keeps values in these columns, such as GL codes, as written
            // instead of turning them into numbers.
            mExcelView.setColFormat(mCol, "@");
            mExcelView.setCellValue(mRow, mCol++, "GL Code");
            mExcelView.setCellValue(mRow, mCol++, mDetails.VatIncl ? "Revenue Incl. Tax" : "Revenue Excl. Tax");
            mExcelView.setCellValue(mRow, mCol++, "Adjustments");
            mExcelView.setCellValue(mRow, mCol++, "Net");
            // After the six headers, mCol is 7, so columns 4 to 6 (revenue, adjustments and net)
            // get the currency format.
            for (int i = 4; i < mCol; i++)
            {
                mExcelView.setColFormat(i, mExcelView.getCurrencyFormat());
                mExcelView.setColAlignment(i, XLDrawingHorizontalAlignment.Right);
                mExcelView.setColWidth(i, 16);
            }
            mRow++;
        }

        /// <summary>
        /// Writes one six-column row at mRow, with Net as revenue less adjustments, then moves to
        /// the next row. pBold makes the row bold, as used for totals.
        /// </summary>
        private void printValues(string pName, string pDescription, string pGLCode, decimal pRevenue, decimal pAdjustments, bool pBold = false)
        {
            mCol = 1;
            if (pBold)
                mExcelView.setRowFontBold(mRow);
            mExcelView.setCellValue(mRow, mCol++, pName);
            // A null description is written as empty text.
            mExcelView.setCellValue(mRow, mCol++, pDescription ?? "");
            mExcelView.setCellValue(mRow, mCol++, pGLCode);
            mExcelView.setCellValue(mRow, mCol++, pRevenue);
            mExcelView.setCellValue(mRow, mCol++, pAdjustments);
            mExcelView.setCellValue(mRow, mCol++, pRevenue - pAdjustments);
            mRow++;
        }
    }
}
