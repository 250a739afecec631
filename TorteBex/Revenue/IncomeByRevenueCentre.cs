/*
 * Builds the income-by-revenue-centre spreadsheet. The public method sets the date range fields,
 * creates the sheet and calls the private print method, then passes the filled sheet to the report
 * converter. The print method writes a bold heading row and runs one SQL query over uncancelled
 * transactions in the range. It writes one row per transaction and a bold subtotal row each time
 * the revenue centre name changes and after the last row, then a grand total built from those
 * subtotals. The fields mRow and mCol are a shared write cursor, so headings, data and totals must
 * be written in that order.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Threading.Tasks;
using ClosedXML.Excel;
using Infrastructure.Common.Structs;
using BelraBex;
using Infrastructure.Common.Models;

namespace TorteBex.Revenue
{
    /// <summary>
    /// Keeps all per-run state in fields. Each call to the report method overwrites them, so
    /// overlapping calls on one instance would write into the same sheet with the same cursor.
    /// </summary>
    public class IncomeByRevenueCentre
    {
        /// <summary>
        /// Sheet that every write targets. A new one is created for each report run and then handed
        /// to the converter.
        /// </summary>
        private ClosedXML mExcelView;
        /// <summary>
        /// Current column of the write cursor. Columns are numbered from 1, matching the reset
        /// value used throughout.
        /// </summary>
        private int mCol;
        /// <summary>
        /// Current row of the write cursor. Row 1 holds the headings and data starts on row 2.
        /// </summary>
        private int mRow;
        private DateTime mStart;
        private DateTime mEnd;

        /// <summary>
        /// A revenue centre ID of -1 or lower means all centres, so 0 is still a real filter. A
        /// category or product ID of 0 or lower means no filter. The converter receives the
        /// caller's dates unchanged, not the normalised fields.
        /// </summary>
        public async Task<ReportModel> IncomeByRevenueCentreReport(DateTime pStartDate, DateTime pEndDate, int pRevenueCentreID, int pCategoryID, int pProductID)
        {
            mStart = pStartDate.Date;
            // Stretches the end to the last second of that day so the "<= @End" test covers the
            // whole day. For example, an end of 14:30 becomes 00:00 of the same day, then 00:00 of
            // the next day, then 23:59:59 of the original day.
            mEnd = pEndDate.Date.AddDays(1).AddSeconds(-1);

            var description = new List<string>();
            string header = "Income by Revenue Centres";
            description.Add("This report displays a list of all sale transactions (excluding Accommodation and Conference charges) which are effective between the user specified dates per revenue centre (as set up per Terminal). Use this report to measure your revenue for revenue groups.");
            description.Add("Items are grouped by products.");

            // do a bit of excel formatting
            mExcelView = new ClosedXML("Income by Revenue Centres");
            // Both cursor fields are reset here because the print method starts writing at row 1.
            mCol = 1;
            mRow = 1;

            // Must finish before the conversion below, since it is what fills mExcelView with
            // rows.
            await printRevenueCentreReport(pRevenueCentreID, pCategoryID, pProductID);

            return ReportConverter.Converter.ConvertFromExcel(mExcelView, header, description, pStartDate, pEndDate);
        }

        /// <summary>
        /// Writes headings, data rows, per-centre subtotals and the grand total, moving mRow down
        /// as it goes. Any exception is rethrown wrapped with the message "Could not run report".
        /// </summary>
        private async Task printRevenueCentreReport(int pRevenueCentreID, int pCategoryID, int pProductID)
        {
            // Print report headings
            //
            mExcelView.addRowToColumnHeadersRange(mRow);
            // Each heading block sets the column's width, alignment and any number format, writes
            // the title, then advances mCol. The block order fixes the column numbers 1 to 16 that
            // the hard-coded total column indexes below rely on.
            mCol = 1;
            mExcelView.setRowFontBold(mRow);
            mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Left);
            mExcelView.setColWidth(mCol, 13);
            mExcelView.setCellValue(mRow, mCol++, "Revenue Centre");

            mExcelView.setColWidth(mCol, 13);
            mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Left);
            mExcelView.setCellValue(mRow, mCol++, "Terminal Id");

            mExcelView.setColWidth(mCol, 22);
            mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Left);
            mExcelView.setCellValue(mRow, mCol++, "User");

            mExcelView.setColWidth(mCol, 10);
            mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Left);
            // Column 4 gets a date format, while the query returns this value already formatted as
            // dd/MM/yyyy text.
            mExcelView.setColFormat(mCol, "dd/MM/yyyy");
            mExcelView.setCellValue(mRow, mCol++, "Effective");

            mExcelView.setColWidth(mCol, 10);
            mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Left);
            // Column 5 is filled from the transaction's ReservationId.
            mExcelView.setCellValue(mRow, mCol++, "Folio");

            mExcelView.setColWidth(mCol, 20);
            mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Left);
            mExcelView.setCellValue(mRow, mCol++, "Category");

            mExcelView.setColWidth(mCol, 20);
            mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Left);
            mExcelView.setCellValue(mRow, mCol++, "Sub Category");

            mExcelView.setColWidth(mCol, 22);
            mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Left);
            mExcelView.setCellValue(mRow, mCol++, "Product");

            mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Center);
            mExcelView.setColWidth(mCol, 8);
            // Column 9, which matches quantityCol in the totals.
            mExcelView.setCellValue(mRow, mCol++, "Quantity");

            mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Right);
            mExcelView.setColFormat(mCol, mExcelView.getCurrencyFormat());
            mExcelView.setColWidth(mCol, 16);
            // Columns 10 to 15 use the sheet's currency format. The order is cost, unit price
            // incl., unit price excl., sales excl., sales incl. and gross profit.
            mExcelView.setCellValue(mRow, mCol++, "Cost Price / Unit (Excl.)");

            mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Right);
            mExcelView.setColFormat(mCol, mExcelView.getCurrencyFormat());
            mExcelView.setColWidth(mCol, 16);
            mExcelView.setCellValue(mRow, mCol++, "Unit Price (Incl.)");

            mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Right);
            mExcelView.setColFormat(mCol, mExcelView.getCurrencyFormat());
            mExcelView.setColWidth(mCol, 16);
            mExcelView.setCellValue(mRow, mCol++, "Unit Price (Excl.)");

            mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Right);
            mExcelView.setColFormat(mCol, mExcelView.getCurrencyFormat());
            mExcelView.setColWidth(mCol, 16);
            mExcelView.setCellValue(mRow, mCol++, "Total Sales (Excl.)");

            mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Right);
            mExcelView.setColFormat(mCol, mExcelView.getCurrencyFormat());
            mExcelView.setColWidth(mCol, 16);
            mExcelView.setCellValue(mRow, mCol++, "Total Sales (Incl.)");

            mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Right);
            mExcelView.setColFormat(mCol, mExcelView.getCurrencyFormat());
            mExcelView.setColWidth(mCol, 16);
            mExcelView.setCellValue(mRow, mCol++, "Gross Profit (Excl.)");

            mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Right);
            // Column 16 uses a percent format because getGpPercentage returns a fraction, so 0.25
            // displays as 25.00%.
            mExcelView.setColFormat(mCol, "0.00%");
            mExcelView.setColWidth(mCol, 16);
            mExcelView.setCellValue(mRow, mCol++, "Gross Profit % (Excl.)");
            // Moves the cursor to the first data row.
            mRow++;

            // Print report data
            //
            mCol = 1;
            // Any failure in the query, the reading of values or the writing of cells ends up in
            // the catch below. The original exception is kept as the inner exception.
            try
            {

                // The loop reads columns by position, so the numbered comments on the right must
                // stay in step with the SELECT order. When ProductTypeType is 1 the names come
                // from the sales category tables, otherwise from the product tables. Each join
                // repeats that test, so only one pair of tables supplies a name. NULLIF makes the
                // unit price excl. NULL when the quantity is 0, and makes the text percentage 'No
                // Cost Price' when the total cost is 0.
                String qry = " SELECT " +
                             "      ISNULL(PR.Name, '< Unspecified >') AS RevenueCentreName, " +                                                                                                   // 0
                             "      CASE WHEN T.POSTerminalIDs IS NULL THEN T.TerminalID ELSE T.POSTerminalIDs END AS TerminalID, " +                                                              // 1
                             "      LTRIM(ISNULL(U.FirstName, '') + ' ' + ISNULL(U.LastName, '')) AS Users, " +                                                                                    // 2
                             "      FORMAT(T.DateEffective, 'dd/MM/yyyy') as DateEffective, " +                                                                                                    // 3
                             "      T.ReservationId, " +                                                                                                                                           // 4
                             "      CASE WHEN T.ProductTypeType <> 1 " +
                             "        THEN PT.Name " +
                             "        ELSE SPT.Name " +
                             "      END AS Category, " +                                                                                                                                           // 5
                             "      CASE WHEN T.ProductTypeType <> 1 " +
                             "        THEN SC.Name " +
                             "        ELSE SSC.Name " +
                             "      END AS SubCategory, " +                                                                                                                                        // 6
                             "      ISNULL(P.Description, '') AS ProdName, " +                                                                                                                     // 7
                             "      T.Quantity, " +                                                                                                                                                // 8
                             "      T.UnitPrice, " +                                                                                                                                               // 9
                             "      (T.Amount - T.Tax1) AS AmountExcl, " +                                                                                                                         // 10
                             "      T.CostPrice, " +                                                                                                                                               // 11
                             "      (T.Amount - T.Tax1) - (T.CostPrice * T.Quantity) AS GrossProfit, " +                                                                                           // 12
                             "      ISNULL(CAST((((T.Amount / NULLIF((T.CostPrice * T.Quantity), 0)) - 1) * 100) AS NVARCHAR) + '%', 'No Cost Price') AS GrossProfitPerc, " +                       // 13
                             "      TX.Percentage, " +                                                                                                                                             // 14
                             "      P.IsTaxable, " +                                                                                                                                               // 15
                             "      ((T.Amount - T.Tax1) / NULLIF(T.Quantity, 0)) AS UnitPriceExcl, " +                                                                                            // 16
                             "      T.Amount " +                                                                                                                                                   // 17
                             "    FROM SdTransactions T WITH (NOLOCK) " +
                             "    LEFT JOIN GarletorPOSRevenueCentres PR WITH (NOLOCK) ON PR.POSRevenueId = T.RevenueCentreID " +
                             "    LEFT JOIN SdUsers U WITH (NOLOCK) ON U.UserId = T.UserId " +
                             "    LEFT JOIN GarletorProducts P WITH (NOLOCK) ON P.ProductID = T.ProductID " +
                             "    LEFT JOIN GarletorProductTypes PT WITH (NOLOCK) ON PT.ProductTypeID = T.MainCategoryID AND T.ProductTypeType <> 1 " +
                             "    LEFT JOIN GarletorSalesProductTypes SPT WITH (NOLOCK) ON SPT.SalesProductTypeID = T.CategoryID AND T.ProductTypeType = 1 " +
                             "    LEFT JOIN GarletorSubCategories SC WITH (NOLOCK) ON SC.SubCategoryID = T.MainSubCategoryID AND T.ProductTypeType <> 1 " +
                             "    LEFT JOIN GarletorSalesSubCategories SSC WITH (NOLOCK) ON SSC.SalesSubCategoryID = T.SubCategoryID AND T.ProductTypeType = 1 " +
                             "    LEFT JOIN SxProductTypeTax PTT WITH (NOLOCK) ON PTT.ProductTypeID = T.CategoryID AND PTT.IsMainCategory = 0 " +
                             "    LEFT JOIN GarletorTaxes TX WITH (NOLOCK) ON TX.TaxID = PTT.TaxID " +
                             "    WHERE T.DateEffective >= @Start AND T.DateEffective <= @End " +
                             "      AND T.ProductId IS NOT NULL " +
                             "      AND T.Cancel_TransactionId IS NULL";

                // Because the test is "> -1", a revenue centre ID of 0 still adds a filter. The
                // value is passed through DBUtils.SQLSetIdParm before it is appended to the query.
                if (pRevenueCentreID > -1)
                {
                    qry = qry + " AND T.RevenueCentreID =" + DBUtils.SQLSetIdParm(pRevenueCentreID).ToString();
                }
                // Filters on the transaction's CategoryID. When no category is given, a ProductID
                // not-null condition is appended instead.
                if (pCategoryID > 0)
                {
                    qry = qry + " AND T.CategoryID = " + pCategoryID.ToString();
                }
                else
                {
                    qry += " AND T.ProductID IS NOT NULL";
                }
                // Narrows the result to one product when the product ID is positive.
                if (pProductID > 0)
                {
                    qry = qry + " AND T.ProductID = " + pProductID.ToString();
                }
                // Sorting by RevenueCentreID first keeps each centre's rows together. The
                // name-change check in the loop relies on this to print one subtotal per centre.
                qry += " ORDER BY T.RevenueCentreID,T.POSTerminalIds,Category,SubCategory,T.DateEffective";

                // Starts empty, and revName is never empty because a blank name becomes "< None
                // >". So the first row always enters the group-change branch.
                string tempRevName = "";

                // The date bounds are the only values passed as parameters. The filter IDs are
                // concatenated into the query text above.
                var parameters = new List<DBParam>();
                var param = new DBParam()
                {
                    Name = "@Start",
                    DBType = DbType.DateTime,
                    Value = mStart
                };
                parameters.Add(param);

                param = new DBParam()
                {
                    Name = "@End",
                    DBType = DbType.DateTime,
                    Value = mEnd
                };
                parameters.Add(param);

                // Runs the query and takes its table. With no matching transactions the loop is
                // skipped and only the heading and a zero grand total are written.
                var dataTable = HelperClass.GetDataSetTable(await HelperClass.GetDataSet2(qry, parameters));

                // Running sums for the current revenue centre. They are written and cleared at
                // each group change and written once more after the loop.
                decimal grossProfit = 0;
                decimal revQty = 0;
                decimal revUnitPrice = 0;
                decimal revUnitPriceExcl = 0;
                decimal revAmtExcl = 0;
                decimal revAmt = 0;
                decimal costPrice = 0;
                // Running sums for the whole report. They are fed only by adding each finished
                // centre's sums, never directly from data rows.
                decimal grGrossProfit = 0;
                decimal grRevQty = 0;
                decimal grRevUnitPrice = 0;
                decimal grRevUnitPriceExcl = 0;
                decimal grRevAmtExcl = 0;
                decimal grRevAmt = 0;
                decimal grCostPrice = 0;

                // Fixed column numbers matching the heading order: label in 8 (Product), quantity
                // in 9 and money columns in 10 to 15, with the percentage in 16.
                int totalLabelCol = 8,
                    grossProfitCol = 15,
                    quantityCol = 9,
                    costPriceCol = 10,
                    unitPriceCol = 11,
                    unitPriceExclCol = 12,
                    totalSalesExclCol = 13,
                    totalSalesInclCol = 14,
                    grossProfitPercCol = 16;
                // Stays false until the first group starts. This prevents an empty subtotal row
                // from being printed before the first centre.
                bool firstRev = false;

                foreach (DataRow row in dataTable.Rows)
                {
                    mCol = 1;
                    var drRevName = row[0];
                    // Null or empty names become "< None >", and other names are trimmed before
                    // they are compared with the previous row's name.
                    string revName = (DBUtils.SQLObjectGetString(drRevName) == "") ? "< None >" : DBUtils.SQLObjectGetString(drRevName).Trim();

                    // A new name means the previous centre's rows are finished. Its subtotal is
                    // written on the current row, before this row's data.
                    if (revName != tempRevName)
                    {
                        //*****************************
                        // Show revenue centre sub-totals and reset
                        if (firstRev)
                        {
                            // mRow here is the row just below the last data row of the finished
                            // centre, so the subtotal sits directly under it.
                            mExcelView.setRowFontBold(mRow);
                            mExcelView.setCellAlignment(mRow, totalLabelCol, XLDrawingHorizontalAlignment.Right);
                            mExcelView.setCellValue(mRow, totalLabelCol, "Total: ");
                            mExcelView.setCellFormat(mRow, quantityCol, "0");
                            mExcelView.setCellFormat(mRow, grossProfitPercCol, " 0.00 % ");

                            mExcelView.setCellValue(mRow, grossProfitCol, grossProfit);
                            mExcelView.setCellValue(mRow, quantityCol, revQty);
                            mExcelView.setCellValue(mRow, costPriceCol, costPrice);
                            mExcelView.setCellValue(mRow, unitPriceCol, revUnitPrice);
                            mExcelView.setCellValue(mRow, unitPriceExclCol, revUnitPriceExcl);
                            mExcelView.setCellValue(mRow, totalSalesExclCol, revAmtExcl);
                            mExcelView.setCellValue(mRow, totalSalesInclCol, revAmt);

                            // The subtotal percentage is recomputed from summed profit over summed
                            // sales, not averaged from the row values. For example, rows with
                            // profit 10 on sales 40 and profit 30 on sales 60 give 40 / 100 =
                            // 0.40.
                            mExcelView.setCellValue(mRow, grossProfitPercCol, getGpPercentage(grossProfit, revAmtExcl));

                            // count totals
                            grGrossProfit += grossProfit;
                            grRevQty += revQty;
                            grCostPrice += costPrice;
                            grRevUnitPrice += revUnitPrice;
                            grRevUnitPriceExcl += revUnitPriceExcl;
                            grRevAmtExcl += revAmtExcl;
                            grRevAmt += revAmt;

                            // Clears the centre sums so the next centre starts from zero. This
                            // must come after they are added to the grand sums above.
                            grossProfit = 0;
                            revQty = 0;
                            costPrice = 0;
                            revUnitPrice = 0;
                            revUnitPriceExcl = 0;
                            revAmtExcl = 0;
                            revAmt = 0;

                            // Two increments leave one blank row between a subtotal and the next
                            // centre's first data row.
                            mRow++;
                            mRow++;
                        }
                        else
                        {
                            // The first row only marks that a group has started. It has no
                            // previous subtotal to print.
                            firstRev = true;      // we've got to the first revenue group header
                        }
                        // Later rows are compared against this name to find the next group change.
                        tempRevName = revName;                          // reset benchmark
                    }

                    // Values are read by the SELECT positions noted in the query. A reservation ID
                    // of 0 or lower is shown as a blank cell.
                    int reservationID = DBUtils.SQLObjectGetId(row[4]);
                    // Column 10 is Amount minus Tax1, computed in SQL.
                    decimal amountExcl = DBUtils.SQLObjectGetDecimal(row[10]);    // amount excluding tax
                    decimal amount = DBUtils.SQLObjectGetDecimal(row[17]);
                    decimal gpAmount = DBUtils.SQLObjectGetDecimal(row[12]);
                    decimal cPrice = DBUtils.SQLObjectGetDecimal(row[11]);
                    decimal taxPerc = DBUtils.SQLObjectGetDecimal(row[14]);
                    bool isTaxable = DBUtils.SQLGetObjectBoolean(row[15]);
                    decimal uPriceExcl = DBUtils.SQLObjectGetDecimal(row[16]);
                    decimal qty = DBUtils.SQLObjectGetDecimal(row[8]);

                    // calculations for excl. amounts
                    //
                    ProductCalculationType.CalculateAmountsFromPriceExcl(amountExcl, cPrice, taxPerc, isTaxable);

                    // Print report data col 1
                    mExcelView.setCellValue(mRow, mCol++, revName);

                    // Terminal ID
                    var termId = DBUtils.SQLObjectGetString(row[1]);
                    // Column 2 is the POS terminal IDs when present, otherwise the transaction's
                    // TerminalID.
                    mExcelView.setCellValue(mRow, mCol++, DBUtils.SQLObjectGetString(row[1]));

                    // Users name
                    mExcelView.setCellValue(mRow, mCol++, DBUtils.SQLObjectGetString(row[2]));

                    // Date effective
                    mExcelView.setCellValue(mRow, mCol++, DBUtils.SQLObjectGetString(row[3]));

                    // Reservation ID
                    mExcelView.setCellValue(mRow, mCol++, (reservationID > 0 ? reservationID.ToString() : ""));

                    // Columns 6 to 8 are text, and the query's CASE expressions choose between the
                    // product and sales category names.
                    mExcelView.setCellValue(mRow, mCol++, DBUtils.SQLObjectGetString(row[5]));  //Product Type Name
                    mExcelView.setCellValue(mRow, mCol++, DBUtils.SQLObjectGetString(row[6]));  //Product Sub Type Name
                    mExcelView.setCellValue(mRow, mCol++, DBUtils.SQLObjectGetString(row[7]));  //Product Name
                    // Quantity and the money values are written as numbers, so the column formats
                    // set in the heading block apply to them.
                    mExcelView.setCellValue(mRow, mCol++, qty);
                    mExcelView.setCellValue(mRow, mCol++, cPrice);  //CostPrice
                    mExcelView.setCellValue(mRow, mCol++, DBUtils.SQLObjectGetDecimal(row[9]));  //UnitPrice
                    mExcelView.setCellValue(mRow, mCol++, uPriceExcl);
                    mExcelView.setCellValue(mRow, mCol++, amountExcl);
                    mExcelView.setCellValue(mRow, mCol++, amount);
                    mExcelView.setCellValue(mRow, mCol++, gpAmount);    //GrossProfit
                    // The row percentage uses the same fraction as the subtotals. It ignores the
                    // text percentage that the query returns at position 13.
                    mExcelView.setCellValue(mRow, mCol++, getGpPercentage(gpAmount, amountExcl));    //GrossProfitPercent

                    // Sum totals
                    revQty += DBUtils.SQLObjectGetDecimal(row[8]);
                    // The unit price columns are summed row by row, just like the amount columns.
                    costPrice += cPrice;
                    revUnitPrice += DBUtils.SQLObjectGetDecimal(row[9]);
                    revUnitPriceExcl += DBUtils.SQLObjectGetDecimal(row[16]);
                    revAmtExcl += amountExcl;
                    revAmt += amount;
                    grossProfit += gpAmount;
                    // Moves to the next row, which is where either the next data row or the next
                    // subtotal will be written.
                    mRow++;
                }

                // do last revenue group totals
                if (dataTable.Rows.Count > 0)
                {
                    // Writes the subtotal for the final centre, which the group-change branch
                    // never reaches. It starts at column 8, the same label column as
                    // totalLabelCol.
                    mCol = 8;

                    mExcelView.setRowFontBold(mRow);
                    mExcelView.setCellAlignment(mRow, mCol, XLDrawingHorizontalAlignment.Right);
                    mExcelView.setCellValue(mRow, mCol++, "Total: ");
                    // The "0" format goes to column 9, the quantity column, because mCol was
                    // advanced past the label.
                    mExcelView.setCellFormat(mRow, mCol++, "0");
                    mExcelView.setColFormat(mRow, mExcelView.getCurrencyFormat());

                    mExcelView.setCellValue(mRow, grossProfitCol, grossProfit);
                    mExcelView.setCellValue(mRow, quantityCol, revQty);
                    mExcelView.setCellValue(mRow, costPriceCol, costPrice);
                    mExcelView.setCellValue(mRow, unitPriceCol, revUnitPrice);
                    mExcelView.setCellValue(mRow, unitPriceExclCol, revUnitPriceExcl);
                    mExcelView.setCellValue(mRow, totalSalesExclCol, revAmtExcl);
                    mExcelView.setCellValue(mRow, totalSalesInclCol, revAmt);
                    mExcelView.setCellValue(mRow, grossProfitPercCol, getGpPercentage(grossProfit, revAmtExcl));

                    // Adds the final centre to the grand sums so that every centre's subtotal is
                    // counted once.
                    grGrossProfit += grossProfit;
                    grRevQty += revQty;
                    grCostPrice += costPrice;
                    grRevUnitPrice += revUnitPrice;
                    grRevUnitPriceExcl += revUnitPriceExcl;
                    grRevAmtExcl += revAmtExcl;
                    grRevAmt += revAmt;
                }

                // PRINT REPORT TOTALS
                //
                mRow++;
                // mRow was advanced just above, so the grand total sits directly below the last
                // subtotal. With no data rows it lands on row 3, leaving row 2 blank.
                mCol = 8;
                mExcelView.setRowFontBold(mRow);
                mExcelView.setCellAlignment(mRow, mCol, XLDrawingHorizontalAlignment.Right);
                mExcelView.setCellValue(mRow, mCol++, "Grand Total :");
                mExcelView.setCellFormat(mRow, mCol++, "0");
                mExcelView.setColFormat(mRow, mExcelView.getCurrencyFormat());

                mExcelView.setCellValue(mRow, grossProfitCol, grGrossProfit);
                mExcelView.setCellValue(mRow, quantityCol, grRevQty);
                mExcelView.setCellValue(mRow, costPriceCol, grCostPrice);
                mExcelView.setCellValue(mRow, unitPriceCol, grRevUnitPrice);
                mExcelView.setCellValue(mRow, unitPriceExclCol, grRevUnitPriceExcl);
                mExcelView.setCellValue(mRow, totalSalesExclCol, grRevAmtExcl);
                mExcelView.setCellValue(mRow, totalSalesInclCol, grRevAmt);
                // The grand percentage is recomputed as total gross profit over total sales
                // excluding tax.
                mExcelView.setCellValue(mRow, grossProfitPercCol, getGpPercentage(grGrossProfit, grRevAmtExcl));

            }
            catch (Exception ex)
            {
                // The caller receives this wrapper, and the original error is available as its
                // inner exception.
                throw new Exception("Could not run report", ex);
            }
        }

        /// <summary>
        /// Returns gross profit as a fraction of sales excluding tax, for example 25 / 100 = 0.25,
        /// and a loss gives a negative fraction. If either value is zero it returns 0, which also
        /// avoids dividing by zero.
        /// </summary>
        private decimal getGpPercentage(decimal pGpAmount, decimal pSalesExcl)
        {
            if (pGpAmount == 0 || pSalesExcl == 0)
            {
                return 0;
            }
            return (pGpAmount / pSalesExcl);
        }
    }
}
