/*
 * Builds a day-end management report as a worksheet and converts it into a ReportModel. The public
 * method loads every transaction posted in or reversed in the given day-end, grouped by levy,
 * payment, expense and product type. It then scans that one table several times, and each pass
 * picks rows by one type column to write a section with its own subtotal. Those subtotals feed
 * running totals behind the grand total, closing balance and management summary, so the sections
 * must run in their present order. Separate queries add the opening balance, three receipt figures
 * and a grid of un-invoiced reservation balances. All cells are written through one row cursor and
 * one column cursor that advance after each write.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Drawing;
using System.Threading.Tasks;
using Infrastructure.Common.Utilities;

namespace TorteBex.Day_End
{
    /// <summary>
    /// Produces the management report for one day-end; GetManagementBySummaryReport is its only
    /// public entry point and getDayEndDate its only helper.
    /// </summary>
    public class ManagementSummary
    {
        private decimal mTotalExcl;
        private decimal mTotalVAT;
        private decimal mTotal;
        private decimal mGrandTotal;
        private decimal mTotalExpenses;
        private decimal mTotalReceipts;
        private decimal mTotalRefunds;
        private decimal mTotalCommission;
        private decimal mTotalGratuities;
        private decimal mTotalCreditNotes;
        private decimal mTotalSales;
        /// <summary>
        /// Workbook for the report now being built; each call to GetManagementBySummaryReport
        /// replaces it with a new one before writing any cell.
        /// </summary>
        private ClosedXML mExcelView;
        /// <summary>
        /// Day-end date read by getDayEndDate; used only in the report's header line.
        /// </summary>
        private DateTime mReconDate;

        /// <summary>
        /// Takes the day-end ID as text, builds the whole sheet from top to bottom and returns the
        /// converted report. Sections hold no absolute row numbers, so adding or removing a row
        /// shifts everything written after it.
        /// </summary>
        public async Task<Infrastructure.Common.Models.ReportModel> GetManagementBySummaryReport(string pReconID)
        {
            try
            {
                // Parsing here means a non-numeric ID fails with FormatException before any query
                // runs; the catch at the end turns that into the generic report error.
                int reconID = Convert.ToInt32(pReconID);

                // The first statement copies matching transactions into a temp table and negates
                // amount, tax and quantity for rows this day-end reversed rather than posted. For
                // example, 200.00 posted in an earlier day-end and reversed in this one arrives as
                // -200.00. The second statement sums per combination of the four type IDs and
                // derives ExclTax as Amount minus Tax1, so 115.00 with 15.00 tax gives 100.00. The
                // column order (0 Amount, 1 Tax1, 2 ExclTax, 3 Quantity, 4 LevyID, 5
                // PaymentTypeID, 6 ExpenseTypeID, 7 ProductTypeID) is what every loop below
                // indexes.
                string strQuery = "SELECT CASE WHEN SalesReconID = " + reconID + " THEN Amount ELSE (Amount * -1) END AS Amount,"
                        + " CASE WHEN SalesReconID = " + reconID + " THEN Tax1 ELSE (Tax1 * -1) END AS Tax1,"
                        + " CASE WHEN SalesReconID = " + reconID + " THEN Quantity ELSE(Quantity * -1) END AS Quantity,"
                        + " LevyID, PaymentTypeID, ExpenseTypeID,"
                        + " (SELECT products.ProductTypeID FROM GarletorProducts products WITH (NOLOCK) WHERE products.ProductID = SdTransactions.ProductID) as ProductTypeID"
                        + " INTO #TempInfo FROM SdTransactions WITH (NOLOCK)"
                        + " WHERE (SalesReconID = " + reconID + " OR Reversed_SalesReconID = " + reconID + ")"
                        + " SELECT SUM(Amount) as Amount, SUM(Tax1) as Tax1, (SUM(Amount) - SUM(Tax1)) as ExclTax, SUM(Quantity) as Quantity, LevyID, PaymentTypeID, ExpenseTypeID, ProductTypeID"
                        + " FROM #TempInfo GROUP BY PaymentTypeID,ExpenseTypeID,ProductTypeID,LevyID"
                        + " ORDER BY  CASE WHEN (PaymentTypeID=1 OR PaymentTypeID=20) THEN 0 ELSE 1 END"
                        + " DROP TABLE #TempInfo";

                // This single table is scanned again by each section loop below. Only the opening
                // balance, receipts and reservation grid run their own queries.
                DataSet ds = await HelperClass.GetDataSet1(strQuery, "");
                DataTable dt = HelperClass.GetDataSetTable(ds);

                // Row and column cursors are 1-based. Each written row ends by resetting iCol to
                // 1, and each section ends with an extra iRow++ that leaves a blank row.
                int iRow = 1;
                int iCol = 1;
                decimal amount = 0;
                decimal tax = 0;
                decimal total = 0;
                // GrandTotal collects every section subtotal. The other running totals keep single
                // section subtotals for the Management Summary block.
                decimal GrandTotal = 0, TotalExpenses = 0, TotalReceipts = 0, TotalRefunds = 0, TotalCommission = 0, TotalGratuities = 0, TotalCreditNotes = 0, TotalSales = 0;
                List<string> description = new List<string>();

                // Read before the header text is built because the date appears in it.
                mReconDate = await getDayEndDate(Convert.ToInt32(pReconID));

                // The only description line handed to the converter: the day-end number followed
                // by its date in day/month/year and 24-hour time.
                description.Add("Management Report for Day-end no: " + pReconID.ToString() + " - " + mReconDate.ToString("dd/MM/yyyy  HH:mm:ss"));

                // Initialise the Excel object
                mExcelView = new ClosedXML("Management Report for Day-end");
                mExcelView.setPageOrientation(true); //true is landscape

                // Set Column Widths
                mExcelView.setColWidth(iCol, 30);
                // Column 1 holds labels. Columns 2 to 7 hold amounts in the upper sections and
                // both text and amounts in the reservation grid at the end.
                mExcelView.setColWidth(iCol + 1, 15);
                mExcelView.setColWidth(iCol + 2, 15);
                mExcelView.setColWidth(iCol + 3, 15);
                mExcelView.setColWidth(iCol + 4, 15);
                mExcelView.setColWidth(iCol + 5, 20);
                mExcelView.setColWidth(iCol + 6, 20);

                // Set Column Formats
                string colFormat = mExcelView.getCurrencyFormat();
                // Currency format goes on columns 2 to 7, which is every column the amounts below
                // are written to.
                mExcelView.setColFormat(2, colFormat);
                mExcelView.setColFormat(3, colFormat);
                mExcelView.setColFormat(4, colFormat);
                mExcelView.setColFormat(5, colFormat);
                mExcelView.setColFormat(6, colFormat);
                mExcelView.setColFormat(7, colFormat);

                //Alignment
                mExcelView.setColContentAlignment(iCol + 1, ContentAlignment.MiddleRight);
                mExcelView.setColContentAlignment(iCol + 2, ContentAlignment.MiddleRight);
                mExcelView.setColContentAlignment(iCol + 3, ContentAlignment.MiddleRight);
                mExcelView.setColContentAlignment(iCol + 4, ContentAlignment.MiddleRight);
                mExcelView.setColContentAlignment(iCol + 5, ContentAlignment.MiddleRight);

                //#region Opening Balance

                decimal OpeningBalance = BelraBex.DBUtils.SQLObjectGetDecimal(HelperClass.GetDataSetTable(await HelperClass.GetDataSet1("SELECT OpeningBalance FROM SdSalesRecon WITH (NOLOCK) WHERE SalesReconID = " + reconID, "")).Rows[0][0]);
                    // The opening balance read just above uses Rows[0], so a day-end ID with no
                    // SdSalesRecon row throws there and ends the report. It goes into column 2 as
                    // two-decimal text, and the two row steps leave one blank row.
                    mExcelView.setCellValue(iRow, iCol, "Opening Balance"); iCol = iCol + 1;
                    mExcelView.setCellValue(iRow, iCol, OpeningBalance.ToString("0.00"));
                    iRow = iRow + 1; iRow = iRow + 1; iCol = 1;

                //#region Sales Category Breakdown

                amount = 0; tax = 0; total = 0;
                // Each section opens the same way: a bold size-10 heading row, then a bold size-8
                // column header row. The heading uses iRow++ so the header lands on the next row.
                mExcelView.setRowFontSize(iRow, 10);
                mExcelView.setRowFontBold(iRow);
                mExcelView.setCellValue(iRow++, iCol, "Sales by Category");
                mExcelView.setRowFontSize(iRow, 8);
                mExcelView.setRowFontBold(iRow);
                    mExcelView.setCellValue(iRow, iCol++, "Category");
                    mExcelView.setCellValue(iRow, iCol++, "Amount (Excl.)");
                    mExcelView.setCellValue(iRow, iCol++, "VAT");
                    mExcelView.setCellValue(iRow++, iCol++, "Amount (Incl.)");
                iCol = 1;

                #region LEVIES GRID DATA

                // Levy lines are rows whose LevyID column is set. Their excl, VAT and incl values
                // add to the same amount/tax/total that the service lines below also use.
                foreach (DataRow dRow in dt.Rows)
                {
                    if (BelraBex.DBUtils.SQLObjectGetId(dRow[4]) > 0)
                    {
                        mExcelView.setCellValue(iRow, iCol++, BelraBex.SdhLevies.GetLevyName((int)dRow[4]));
                        // Each amount is written as two-decimal text and also added to the
                        // matching running sum. Excl comes from column 2, VAT from column 1 and
                        // incl from column 0.
                        mExcelView.setCellValue(iRow, iCol++, BelraBex.DBUtils.SQLObjectGetDecimal(dRow[2]).ToString("0.00")); amount = amount + BelraBex.DBUtils.SQLObjectGetDecimal(dRow[2]);
                        mExcelView.setCellValue(iRow, iCol++, BelraBex.DBUtils.SQLObjectGetDecimal(dRow[1]).ToString("0.00")); tax = tax + BelraBex.DBUtils.SQLObjectGetDecimal(dRow[1]);
                        mExcelView.setCellValue(iRow++, iCol++, BelraBex.DBUtils.SQLObjectGetDecimal(dRow[0]).ToString("0.00")); total = total + BelraBex.DBUtils.SQLObjectGetDecimal(dRow[0]);
                        iCol = 1;
                    }
                }

                #endregion

                #region SERVICE GRID DATA

                // Service lines are rows whose ProductTypeID column is set. They follow the levy
                // lines in the same section and share its subtotals, so the Total Sales row covers
                // both.
                foreach (DataRow dRow in dt.Rows)
                {
                    if (BelraBex.DBUtils.SQLObjectGetId(dRow[7]) > 0)
                    {
                        mExcelView.setCellValue(iRow, iCol++, BelraBex.SdhProductType.GetProductTypeDescription((int)dRow[7]));
                        mExcelView.setCellValue(iRow, iCol++, BelraBex.DBUtils.SQLObjectGetDecimal(dRow[2]).ToString("0.00")); amount = amount + BelraBex.DBUtils.SQLObjectGetDecimal(dRow[2]);
                        mExcelView.setCellValue(iRow, iCol++, BelraBex.DBUtils.SQLObjectGetDecimal(dRow[1]).ToString("0.00")); tax = tax + BelraBex.DBUtils.SQLObjectGetDecimal(dRow[1]);
                        mExcelView.setCellValue(iRow++, iCol++, BelraBex.DBUtils.SQLObjectGetDecimal(dRow[0]).ToString("0.00")); total = total + BelraBex.DBUtils.SQLObjectGetDecimal(dRow[0]);
                        iCol = 1;
                    }
                }

                #endregion

                // The subtotal row reuses the four-column layout, so excl, VAT and incl totals sit
                // under their headings.
                mExcelView.setRowFontBold(iRow);
                    mExcelView.setCellValue(iRow, iCol++, "Total Sales");
                    mExcelView.setCellValue(iRow, iCol++, amount.ToString("0.00"));
                    mExcelView.setCellValue(iRow, iCol++, tax.ToString("0.00"));
                    mExcelView.setCellValue(iRow++, iCol++, total.ToString("0.00"));
                iRow++; iCol = 1;

                // Only the VAT-inclusive total goes forward. The excl and tax sums are reset by
                // the next section.
                GrandTotal = GrandTotal + total;
                TotalSales = TotalSales + total;

                //#region Expenses Category Breakdown

                amount = 0; tax = 0; total = 0;
                // Same layout as the sales section, filled from the ExpenseTypeID column.
                mExcelView.setRowFontSize(iRow, 10);
                mExcelView.setRowFontBold(iRow);
                mExcelView.setCellValue(iRow++, iCol, "Expenses by Category");
                mExcelView.setRowFontSize(iRow, 8);
                mExcelView.setRowFontBold(iRow);
                    mExcelView.setCellValue(iRow, iCol++, "Category");
                    mExcelView.setCellValue(iRow, iCol++, "Amount (Excl.)");
                    mExcelView.setCellValue(iRow, iCol++, "VAT");
                    mExcelView.setCellValue(iRow++, iCol++, "Amount (Incl.)");
                iCol = 1;

                // Expense types 24 and 6 are skipped here because the Credit Notes and Commission
                // Paid sections report them. Any row with an expense type therefore appears in
                // exactly one of those three sections.
                foreach (DataRow dRow in dt.Rows)
                {
                    if (BelraBex.DBUtils.SQLObjectGetId(dRow[6]) > 0 && 24 != (int)dRow[6] && 6 != (int)dRow[6])
                    {
                        mExcelView.setCellValue(iRow, iCol++, BelraBex.GarletorExpenseType.GetExpenseTypeName((int)dRow[6]));
                        mExcelView.setCellValue(iRow, iCol++, BelraBex.DBUtils.SQLObjectGetDecimal(dRow[2]).ToString("0.00")); amount = amount + BelraBex.DBUtils.SQLObjectGetDecimal(dRow[2]);
                        mExcelView.setCellValue(iRow, iCol++, BelraBex.DBUtils.SQLObjectGetDecimal(dRow[1]).ToString("0.00")); tax = tax + BelraBex.DBUtils.SQLObjectGetDecimal(dRow[1]);
                        mExcelView.setCellValue(iRow++, iCol++, BelraBex.DBUtils.SQLObjectGetDecimal(dRow[0]).ToString("0.00")); total = total + BelraBex.DBUtils.SQLObjectGetDecimal(dRow[0]);
                        iCol = 1;
                    }
                }

                mExcelView.setRowFontBold(iRow);
                    mExcelView.setCellValue(iRow, iCol++, "Total Expenses");
                    mExcelView.setCellValue(iRow, iCol++, amount.ToString("0.00"));
                    mExcelView.setCellValue(iRow, iCol++, tax.ToString("0.00"));
                    mExcelView.setCellValue(iRow++, iCol++, total.ToString("0.00"));
                iRow++; iCol = 1;

                // The expenses subtotal feeds the grand total and, through TotalExpenses, the
                // Revenue Total and Debtors Balance.
                GrandTotal = GrandTotal + total;
                TotalExpenses = TotalExpenses + total;

                //#region Receipts Payments Category Breakdown

                amount = 0; tax = 0; total = 0;
                mExcelView.setRowFontSize(iRow, 10);
                mExcelView.setRowFontBold(iRow);
                // Receipt, refund, commission and credit note sections show only an amount. It
                // sits in column 4, lined up with the Amount (Incl.) column above, and the unused
                // columns get empty strings.
                mExcelView.setCellValue(iRow++, iCol, "Receipts & Payments by Category");
                mExcelView.setRowFontSize(iRow, 8);
                mExcelView.setRowFontBold(iRow);
                    mExcelView.setCellValue(iRow, iCol++, "Category");
                    mExcelView.setCellValue(iRow, iCol++, "");
                    mExcelView.setCellValue(iRow, iCol++, "");
                    mExcelView.setCellValue(iRow++, iCol++, "Amount");
                iCol = 1;

                // availableBalance sums payment type 20 and cashbalance sums payment type 1. The
                // two are combined into the Cash Balance row below.
                decimal availableBalance = 0m, cashbalance = 0m;
                bool balanceShown = false;

                foreach (DataRow dRow in dt.Rows)
                {
                    // Payment types 27, 28 and 29 are kept out of this section; the refunds
                    // section reports them.
                    if (BelraBex.DBUtils.SQLObjectGetId(dRow[5]) > 0 && BelraBex.DBUtils.SQLObjectGetId(dRow[5]) != 27 && BelraBex.DBUtils.SQLObjectGetId(dRow[5]) != 28 && BelraBex.DBUtils.SQLObjectGetId(dRow[5]) != 29)
                    {
                        // The query sorts types 1 and 20 ahead of all others, so both balances are
                        // complete when the first other payment type arrives. With 500.00 of type
                        // 20 and 300.00 of type 1, a bold Cash Balance row of 800.00 goes in just
                        // above the first other type's line. When availableBalance is not above
                        // zero, or no other type follows, this row is never written.
                        if (BelraBex.DBUtils.SQLObjectGetId(dRow[5]) == 20)
                        {
                            availableBalance = availableBalance + BelraBex.DBUtils.SQLObjectGetDecimal(dRow[0]);
                        }
                        else if (BelraBex.DBUtils.SQLObjectGetId(dRow[5]) == 1)
                        {
                            cashbalance = cashbalance + BelraBex.DBUtils.SQLObjectGetDecimal(dRow[0]);
                        }
                        else
                        {
                            if (!balanceShown && availableBalance > 0)
                            {
                                balanceShown = true;
                                mExcelView.setRowFontBold(iRow);
                                mExcelView.setCellValue(iRow, 1, "Cash Balance");
                                // This value is passed as a decimal, not as two-decimal text like
                                // the other amounts here, and it sits in column 4.
                                mExcelView.setCellValue(iRow++, 4, (availableBalance + cashbalance));
                            }
                        }

                        // Every kept row gets its own line and adds to the section total,
                        // including types 1 and 20. The Cash Balance row above only adds a line;
                        // it adds nothing to any total.
                        mExcelView.setCellValue(iRow, iCol++, BelraBex.GarletorPaymentType.GetPaymentTypeName((int)dRow[5]));
                        mExcelView.setCellValue(iRow, iCol++, "");
                        mExcelView.setCellValue(iRow, iCol++, "");
                        mExcelView.setCellValue(iRow++, iCol++, BelraBex.DBUtils.SQLObjectGetDecimal(dRow[0]).ToString("0.00")); total = total + BelraBex.DBUtils.SQLObjectGetDecimal(dRow[0]);
                        iCol = 1;
                    }
                }

                mExcelView.setRowFontBold(iRow);
                    mExcelView.setCellValue(iRow, iCol++, "Total Receipts");
                    mExcelView.setCellValue(iRow, iCol++, "");
                    mExcelView.setCellValue(iRow, iCol++, "");
                    mExcelView.setCellValue(iRow++, iCol++, total.ToString("0.00"));
                iRow++; iCol = 1;

                // This subtotal goes only into GrandTotal. TotalReceipts is filled later from the
                // three receipt queries in the Management Summary.
                GrandTotal = GrandTotal + total;

                //#region Refunds Category Breakdown

                amount = 0; tax = 0; total = 0;
                mExcelView.setRowFontSize(iRow, 10);
                mExcelView.setRowFontBold(iRow);
                // Refund lines come from the payment types that the receipts section skipped.
                mExcelView.setCellValue(iRow++, iCol, "Refunds Paid by Category");
                mExcelView.setRowFontSize(iRow, 8);
                mExcelView.setRowFontBold(iRow);
                    mExcelView.setCellValue(iRow, iCol++, "Category");
                    mExcelView.setCellValue(iRow, iCol++, "");
                    mExcelView.setCellValue(iRow, iCol++, "");
                    mExcelView.setCellValue(iRow++, iCol++, "Amount");
                iCol = 1;

                foreach (DataRow dRow in dt.Rows)
                {
                    // Read once so the three comparisons below check the same value.
                    int paymentType = BelraBex.DBUtils.SQLObjectGetId(dRow[5]);
                    if (paymentType > 0)
                    {
                        // Types 27, 28 and 29 are left out of the receipts section above, so their
                        // amounts are added into GrandTotal only once, here.
                        if (paymentType == 27
                            || paymentType == 28
                            || paymentType == 29)
                        {
                            mExcelView.setCellValue(iRow, iCol++, BelraBex.GarletorPaymentType.GetPaymentTypeName(paymentType));
                            mExcelView.setCellValue(iRow, iCol++, "");
                            mExcelView.setCellValue(iRow, iCol++, "");
                            mExcelView.setCellValue(iRow++, iCol++, BelraBex.DBUtils.SQLObjectGetDecimal(dRow[0]).ToString("0.00")); total = total + BelraBex.DBUtils.SQLObjectGetDecimal(dRow[0]);
                            iCol = 1;
                        }
                    }
                }

                mExcelView.setRowFontBold(iRow);
                    mExcelView.setCellValue(iRow, iCol++, "Total Refunds Paid");
                    mExcelView.setCellValue(iRow, iCol++, "");
                    mExcelView.setCellValue(iRow, iCol++, "");
                    mExcelView.setCellValue(iRow++, iCol++, total.ToString("0.00"));
                iRow++; iCol = 1;

                // TotalRefunds feeds the Payments block and the Debtors Balance below.
                GrandTotal = GrandTotal + total;
                TotalRefunds = TotalRefunds + total;

                //#region Commission Paid

                amount = 0; tax = 0; total = 0;
                mExcelView.setRowFontSize(iRow, 10);
                mExcelView.setRowFontBold(iRow);
                mExcelView.setCellValue(iRow++, iCol, "Commission Paid");
                mExcelView.setRowFontSize(iRow, 8);
                mExcelView.setRowFontBold(iRow);
                    mExcelView.setCellValue(iRow, iCol++, "Category");
                    mExcelView.setCellValue(iRow, iCol++, "");
                    mExcelView.setCellValue(iRow, iCol++, "");
                    mExcelView.setCellValue(iRow++, iCol++, "Amount");
                iCol = 1;
                // Only expense type 6 is listed here; the expenses section skips that type.
                foreach (DataRow dRow in dt.Rows)
                {
                    if (BelraBex.DBUtils.SQLObjectGetId(dRow[6]) > 0)
                    {
                        if (6 == (int)dRow[6])
                        {
                            mExcelView.setCellValue(iRow, iCol++, BelraBex.GarletorExpenseType.GetExpenseTypeName((int)dRow[6]));
                            mExcelView.setCellValue(iRow, iCol++, "");
                            mExcelView.setCellValue(iRow, iCol++, "");
                            mExcelView.setCellValue(iRow++, iCol++, BelraBex.DBUtils.SQLObjectGetDecimal(dRow[0]).ToString("0.00")); total = total + BelraBex.DBUtils.SQLObjectGetDecimal(dRow[0]);
                            iCol = 1;
                        }
                    }
                }

                mExcelView.setRowFontBold(iRow);
                    mExcelView.setCellValue(iRow, iCol++, "Total Commission Paid");
                    mExcelView.setCellValue(iRow, iCol++, "");
                    mExcelView.setCellValue(iRow, iCol++, "");
                    mExcelView.setCellValue(iRow++, iCol++, total.ToString("0.00"));
                iRow++; iCol = 1;

                GrandTotal = GrandTotal + total;
                TotalCommission = TotalCommission + total;

                //#region Credit Notes

                amount = 0; tax = 0; total = 0;
                mExcelView.setRowFontSize(iRow, 10);
                mExcelView.setRowFontBold(iRow);
                mExcelView.setCellValue(iRow++, iCol, "Credit Notes");
                mExcelView.setRowFontSize(iRow, 8);
                mExcelView.setRowFontBold(iRow);
                    mExcelView.setCellValue(iRow, iCol++, "Category");
                    mExcelView.setCellValue(iRow, iCol++, "");
                    mExcelView.setCellValue(iRow, iCol++, "");
                    mExcelView.setCellValue(iRow++, iCol++, "Amount");
                iCol = 1;
                // Only expense type 24 is listed here; the expenses section also skips that type.
                foreach (DataRow dRow in dt.Rows)
                {
                    if (BelraBex.DBUtils.SQLObjectGetId(dRow[6]) > 0)
                    {
                        if (24 == (int)dRow[6])
                        {
                            mExcelView.setCellValue(iRow, iCol++, BelraBex.GarletorExpenseType.GetExpenseTypeName((int)dRow[6]));
                            mExcelView.setCellValue(iRow, iCol++, "");
                            mExcelView.setCellValue(iRow, iCol++, "");
                            mExcelView.setCellValue(iRow++, iCol++, BelraBex.DBUtils.SQLObjectGetDecimal(dRow[0]).ToString("0.00")); total = total + BelraBex.DBUtils.SQLObjectGetDecimal(dRow[0]);
                            iCol = 1;
                        }
                    }
                }

                mExcelView.setRowFontBold(iRow);
                    mExcelView.setCellValue(iRow, iCol++, "Total Credit Notes");
                    mExcelView.setCellValue(iRow, iCol++, "");
                    mExcelView.setCellValue(iRow, iCol++, "");
                    mExcelView.setCellValue(iRow++, iCol++, total.ToString("0.00"));
                iRow++; iCol = 1;

                // TotalCreditNotes is later used in the Revenue Total, the Total Payments and the
                // Debtors Balance.
                GrandTotal = GrandTotal + total;
                TotalCreditNotes = TotalCreditNotes + total;

                //#region Grand Total

                amount = 0; tax = 0; total = 0;
                mExcelView.setRowFontSize(iRow, 10);
                mExcelView.setRowFontBold(iRow);
                // The label goes in column 1 and the two extra steps put the value in column 4.
                // The grand total is the sum of the six section totals as stored, with their
                // signs; for example, 1000, -150, 800, -40, -25 and -10 give 1575.
                mExcelView.setCellValue(iRow, iCol++, "Grand Total"); iCol = iCol + 1; iCol = iCol + 1;
                mExcelView.setCellValue(iRow++, iCol, GrandTotal.ToString("0.00"));
                iRow++; iCol = 1;

                //#region Closing Balance

                amount = 0; tax = 0; total = 0;
                mExcelView.setRowFontSize(iRow, 10);
                mExcelView.setRowFontBold(iRow);
                // Closing balance is the opening balance plus the grand total; with 500.00 opening
                // and the 1575.00 above it shows 2075.00.
                mExcelView.setCellValue(iRow, iCol++, "Closing Balance"); iCol = iCol + 1; iCol = iCol + 1;
                mExcelView.setCellValue(iRow++, iCol, (OpeningBalance + GrandTotal).ToString("0.00"));
                iRow++; iCol = 1;

                //#region Management Summary

                amount = 0; tax = 0; total = 0;

                //Revenue
                mExcelView.setRowFontSize(iRow, 10);
                mExcelView.setRowFontBold(iRow);
                // The extra iRow++ leaves a blank row between the block heading and its first
                // sub-heading.
                mExcelView.setCellValue(iRow++, iCol, "Management Summary");
                iRow++;
                mExcelView.setRowFontSize(iRow, 10);
                mExcelView.setRowFontBold(iRow);
                mExcelView.setCellValue(iRow++, iCol, "Revenue");
                iCol = 1;
                // The column arithmetic puts the label in column 1 and the value in column 4:
                // iCol++ moves to 2, +1 moves to 3 and ++iCol moves to 4 before the write. Every
                // line of this block uses the same steps.
                mExcelView.setCellValue(iRow, iCol++, "Sales Total"); iCol = iCol + 1;
                mExcelView.setCellValue(iRow++, ++iCol, TotalSales.ToString("0.00"));
                iCol = 1;
                mExcelView.setCellValue(iRow, iCol++, "Expenses Total"); iCol = iCol + 1;
                mExcelView.setCellValue(iRow++, ++iCol, TotalExpenses.ToString("0.00"));
                iCol = 1;
                mExcelView.setCellValue(iRow, iCol++, "Credit Notes"); iCol = iCol + 1;
                mExcelView.setCellValue(iRow++, ++iCol, TotalCreditNotes.ToString("0.00"));
                iCol = 1;
                mExcelView.setRowFontBold(iRow);
                    mExcelView.setCellValue(iRow, iCol++, "Revenue Total"); iCol = iCol + 1;
                    // Revenue Total is the sum of the sales, expenses and credit notes totals
                    // shown in the three lines above.
                    mExcelView.setCellValue(iRow++, ++iCol, (TotalSales + TotalExpenses + TotalCreditNotes).ToString("0.00"));
                iCol = 1;
                iRow++;

                //Receipts
                mExcelView.setRowFontSize(iRow, 10);
                mExcelView.setRowFontBold(iRow);
                mExcelView.setCellValue(iRow++, iCol, "Receipts");
                iCol = 1;
                decimal receipts = 0m;

                // Deposits Received: this day-end's transactions with a payment type whose
                // ShowRefund flag is not set, effective after this day-end's SalesReconDate. Rows
                // this day-end reversed are negated, as in the main query.
                string sqlStr = "SELECT SUM(CASE WHEN trans.SalesReconID = " + reconID + " THEN trans.Amount ELSE (trans.Amount * -1) END) AS Amount ";
                sqlStr += "FROM SdTransactions trans WITH (NOLOCK) ";
                sqlStr += "WHERE (trans.SalesReconID = " + reconID + " OR trans.Reversed_SalesReconID = " + reconID + ") ";
                // SQLBoolean(true) supplies the database's literal for true, so the subquery lists
                // the payment types marked ShowRefund and those are left out.
                sqlStr += "AND trans.PaymentTypeID IS NOT NULL AND trans.PaymentTypeID NOT IN (SELECT P.PaymentTypeID FROM GarletorPaymentTypes P WITH (NOLOCK) WHERE P.ShowRefund=" + DatabaseHandlers.DatabaseHandler.SQLBoolean(true) + ") ";
                sqlStr += "AND trans.DateEffective > (SELECT SalesReconDate FROM SdSalesRecon WITH (NOLOCK) WHERE SalesReconID = " + reconID + ")";

                // An aggregate with no GROUP BY always returns exactly one row, so Rows[0][0]
                // exists even when no transaction matches.
                receipts = BelraBex.DBUtils.SQLObjectGetDecimal(HelperClass.GetDataSetTable(await HelperClass.GetDataSet1(sqlStr, "")).Rows[0][0]);

                TotalReceipts = TotalReceipts + receipts;

                mExcelView.setCellValue(iRow, iCol++, "Deposits Received"); iCol = iCol + 1;
                mExcelView.setCellValue(iRow++, ++iCol, receipts.ToString("0.00"));
                iCol = 1;

                // Deposits Applied: transactions posted or reversed in earlier day-ends, effective
                // after the previous day-end's date and up to this one's. The previous day-end is
                // taken to be reconID - 1. If that ID has no SdSalesRecon row, its date subquery
                // gives NULL, the comparison is never true and no rows match. Rows reversed before
                // this day-end are negated.
                sqlStr = "SELECT SUM(CASE WHEN trans.Reversed_SalesReconID < " + reconID + " THEN (trans.Amount * -1) ELSE trans.Amount END) AS Amount ";
                sqlStr += "FROM SdTransactions trans WITH (NOLOCK) ";
                sqlStr += "WHERE(trans.SalesReconID < " + reconID + " OR trans.Reversed_SalesReconID < " + reconID + ") ";
                sqlStr += "AND trans.PaymentTypeID IS NOT NULL AND trans.PaymentTypeID NOT IN (SELECT P.PaymentTypeID FROM GarletorPaymentTypes P WITH (NOLOCK) WHERE P.ShowRefund=" + DatabaseHandlers.DatabaseHandler.SQLBoolean(true) + ") ";
                sqlStr += "AND trans.DateEffective > (SELECT SalesReconDate FROM SdSalesRecon WITH (NOLOCK) WHERE SalesReconID = " + (reconID - 1) + ") ";
                sqlStr += "AND trans.DateEffective <= (SELECT SalesReconDate FROM SdSalesRecon WITH (NOLOCK) WHERE SalesReconID = " + reconID + ")";

                receipts = BelraBex.DBUtils.SQLObjectGetDecimal(HelperClass.GetDataSetTable(await HelperClass.GetDataSet1(sqlStr, "")).Rows[0][0]);

                TotalReceipts = TotalReceipts + receipts;

                mExcelView.setCellValue(iRow, iCol++, "Deposits Applied"); iCol = iCol + 1;
                mExcelView.setCellValue(iRow++, ++iCol, receipts.ToString("0.00"));
                iCol = 1;

                // Debtor Receipts uses the same filter as Deposits Received but takes rows
                // effective on or before this day-end's date. Between them the two figures split
                // this day-end's qualifying transactions by effective date; for example, 300.00
                // effective after and 400.00 effective before give 300.00 and 400.00.
                sqlStr = "SELECT SUM(CASE WHEN trans.SalesReconID = " + reconID + " THEN trans.Amount ELSE (trans.Amount * -1) END) AS Amount ";
                sqlStr += "FROM SdTransactions trans WITH (NOLOCK) ";
                sqlStr += "WHERE (trans.SalesReconID = " + reconID + " OR trans.Reversed_SalesReconID = " + reconID + ") ";
                sqlStr += "AND trans.PaymentTypeID IS NOT NULL AND trans.PaymentTypeID NOT IN (SELECT P.PaymentTypeID FROM GarletorPaymentTypes P WITH (NOLOCK) WHERE P.ShowRefund=" + DatabaseHandlers.DatabaseHandler.SQLBoolean(true) + ") ";
                sqlStr += "AND trans.DateEffective <= (SELECT SalesReconDate FROM SdSalesRecon WITH (NOLOCK) WHERE SalesReconID = " + reconID + ")";

                receipts = BelraBex.DBUtils.SQLObjectGetDecimal(HelperClass.GetDataSetTable(await HelperClass.GetDataSet1(sqlStr, "")).Rows[0][0]);

                TotalReceipts = TotalReceipts + receipts;

                mExcelView.setCellValue(iRow, iCol++, "Debtor Receipts"); iCol = iCol + 1;
                mExcelView.setCellValue(iRow++, ++iCol, receipts.ToString("0.00"));
                iCol = 1;

                mExcelView.setRowFontBold(iRow);
                    mExcelView.setCellValue(iRow, iCol++, "Total Receipts Accrued"); iCol = iCol + 1;
                    // The sum of the three receipt figures above.
                    mExcelView.setCellValue(iRow++, ++iCol, TotalReceipts.ToString("0.00"));
                iCol = 1;
                iRow++;

                //Payments
                mExcelView.setRowFontSize(iRow, 10);
                mExcelView.setRowFontBold(iRow);
                mExcelView.setCellValue(iRow++, iCol, "Payments");
                // These two lines reuse the subtotals from the Refunds Paid and Commission Paid
                // sections; no further query runs.
                mExcelView.setCellValue(iRow, iCol++, "Total Refunds Paid"); iCol = iCol + 1;
                mExcelView.setCellValue(iRow++, ++iCol, TotalRefunds.ToString("0.00"));
                iCol = 1;
                mExcelView.setCellValue(iRow, iCol++, "Total Commissions Paid"); iCol = iCol + 1;
                mExcelView.setCellValue(iRow++, ++iCol, TotalCommission.ToString("0.00"));
                iCol = 1;
                mExcelView.setRowFontBold(iRow);
                    mExcelView.setCellValue(iRow, iCol++, "Total Payments"); iCol = iCol + 1;
                    // Total Payments also adds TotalGratuities and TotalCreditNotes to the two
                    // lines shown above.
                    mExcelView.setCellValue(iRow++, ++iCol, (TotalRefunds + TotalCommission + TotalGratuities + TotalCreditNotes).ToString("0.00"));
                iCol = 1;
                iRow++;

                //Debtors Balance
                mExcelView.setRowFontSize(iRow, 10);
                mExcelView.setRowFontBold(iRow);
                    mExcelView.setCellValue(iRow, iCol++, "Debtors Balance"); iCol = iCol + 1;
                    // Debtors Balance adds all seven running totals together, including the
                    // receipt total from the three queries rather than the receipts section
                    // subtotal.
                    mExcelView.setCellValue(iRow++, ++iCol, (TotalSales + TotalReceipts + TotalRefunds + TotalCommission + TotalGratuities + TotalCreditNotes + TotalExpenses).ToString("0.00"));
                iCol = 1;

                #region In-house and active-out un-invoiced reservation balances
                //Find the date for the Day-end execution
                DateTime dayendExecutionDate = Methods.GetCurrentDate();
                // Same lookup as getDayEndDate: current date when no row exists, otherwise the
                // last row read. This value bounds the reservation grid through @DayEndDate.
                foreach (DataRow dRow in HelperClass.GetDataSetTable(await HelperClass.GetDataSet1("SELECT SalesReconDate FROM SdSalesRecon WITH (NOLOCK) WHERE SalesReconID = " + Convert.ToInt32(pReconID), "")).Rows)
                {
                    dayendExecutionDate = BelraBex.DBUtils.SQLObjectGetDateTime(dRow[0]);
                }
                // Lists reservations whose guests were in house at the day-end time: arrived on or
                // before it and departing after it. For each one it sums the reservation's
                // uncancelled transactions posted or reversed up to this day-end that are not on
                // any uncancelled invoice created by then. The guest name comes from the
                // reservation's contact when the transaction has an account, otherwise from the
                // transaction's contact, and the company is the account name or 'Guest'. The group
                // folio is trimmed text, or empty when there is no group. Result columns are 0
                // folio, 1 group folio, 2 guest, 3 company, 4 excl, 5 VAT and 6 incl, where excl
                // is amount minus VAT.
                strQuery = "SELECT T.ReservationID,"
                        + " ISNULL(LTRIM(STR(R.Group_ReservationID)),''),"
                        + " CASE WHEN T.AccountID IS NOT NULL"
                            + " THEN (SELECT ISNULL(C.Firstname,'') + ' ' + ISNULL(C.Lastname,'') FROM " + BelraBex.GarletorCache.GetSharedTableName("SdContacts") + " C WITH (NOLOCK) WHERE C.ContactID = R.ContactID)"
                            + " ELSE (SELECT ISNULL(C.Firstname,'') + ' ' + ISNULL(C.Lastname,'') FROM " + BelraBex.GarletorCache.GetSharedTableName("SdContacts") + " C WITH (NOLOCK) WHERE C.ContactID = T.ContactID)"
                        + " END,"
                        + " ISNULL((SELECT Name FROM " + BelraBex.GarletorCache.GetSharedTableName("SdAccounts") + " A WITH (NOLOCK) WHERE A.AccountID = T.AccountID),'Guest'),"
                        + " (SUM(CASE WHEN T.Reversed_SalesReconID <= @DayEndID THEN(T.Amount * -1) ELSE T.Amount END) - SUM(CASE WHEN T.Reversed_SalesReconID <= @DayEndID THEN(T.Tax1 * -1) ELSE T.Tax1 END)), SUM(CASE WHEN T.Reversed_SalesReconID <= @DayEndID THEN(T.Tax1 * -1) ELSE T.Tax1 END), SUM(CASE WHEN T.Reversed_SalesReconID <= @DayEndID THEN(T.Amount * -1) ELSE T.Amount END)"
                        + " FROM SdTransactions T WITH (NOLOCK)"
                        + " INNER JOIN SdReservations R WITH (NOLOCK)"
                            + " ON T.ReservationID = R.ReservationID"
                        + " WHERE T.Cancel_TransactionID IS NULL"
                            + " AND ((T.SalesReconID IS NOT NULL AND T.SalesReconID <= @DayEndID)"
                                + " OR (T.Reversed_SalesReconID IS NOT NULL AND T.Reversed_SalesReconID <= @DayEndID))"
                            + " AND R.DateArrival <= @DayEndDate"
                            + " AND R.DateDepart > @DayEndDate"
                            + " AND T.TransactionID NOT IN (SELECT IT.TransactionID FROM SxInvoiceTransaction IT WITH (NOLOCK) WHERE IT.IsCancelled = 0 AND IT.DateCreated <= @DayEndDate)"
                        + " GROUP BY T.ReservationID,T.AccountID,T.ContactID,R.Group_ReservationID,R.ContactID"
                        + " ORDER BY T.ReservationID";

                // These parameter names must match the @DayEndDate and @DayEndID placeholders in
                // the query text; GetDataSet2 receives them with it.
                List<Infrastructure.Common.Structs.DBParam> lstParams = new List<Infrastructure.Common.Structs.DBParam>();
                Infrastructure.Common.Structs.DBParam dbParam = new Infrastructure.Common.Structs.DBParam();
                dbParam.Name = "@DayEndDate";
                dbParam.DBType = System.Data.DbType.DateTime;
                dbParam.Value = dayendExecutionDate;
                lstParams.Add(dbParam);

                dbParam = new Infrastructure.Common.Structs.DBParam();
                dbParam.Name = "@DayEndID";
                dbParam.DBType = System.Data.DbType.Int32;
                dbParam.Value = pReconID;
                lstParams.Add(dbParam);


                DataTable dtCurrency = HelperClass.GetDataSetTable(await HelperClass.GetDataSet2(strQuery.ToString(), lstParams));
                decimal subTotalExcl = 0m;
                decimal subTotalVat = 0m;
                decimal subTotal = 0m;
                // The pre-increment leaves a blank row after Debtors Balance. The title row is
                // then merged across columns 1 to 4 and left-aligned so the long title fits.
                mExcelView.setRowFontSize(++iRow, 10);
                mExcelView.setRowFontBold(iRow);
                mExcelView.mergeAndAlign(iRow, iCol, iRow, iCol + 3, global::ClosedXML.Excel.XLDrawingHorizontalAlignment.Left, global::ClosedXML.Excel.XLDrawingVerticalAlignment.Center);

                mExcelView.setCellValue(iRow++, iCol, "In-house and active-out un-invoiced reservation accounts");
                mExcelView.setRowFontSize(iRow, 8);
                mExcelView.setRowFontBold(iRow);

                // Header cells are aligned one by one: the four text columns left and the three
                // amount columns right, matching the data cells written below.
                mExcelView.setCellAlignment(iRow, iCol, global::ClosedXML.Excel.XLDrawingHorizontalAlignment.Left);
                mExcelView.setCellValue(iRow, iCol++, "Folio #");

                mExcelView.setCellAlignment(iRow, iCol, global::ClosedXML.Excel.XLDrawingHorizontalAlignment.Left);
                mExcelView.setCellValue(iRow, iCol++, "Group Folio #");

                mExcelView.setCellAlignment(iRow, iCol, global::ClosedXML.Excel.XLDrawingHorizontalAlignment.Left);
                mExcelView.setCellValue(iRow, iCol++, "Guest Name");

                mExcelView.setCellAlignment(iRow, iCol, global::ClosedXML.Excel.XLDrawingHorizontalAlignment.Left);
                mExcelView.setCellValue(iRow, iCol++, "Company Name");

                mExcelView.setCellAlignment(iRow, iCol, global::ClosedXML.Excel.XLDrawingHorizontalAlignment.Right);
                mExcelView.setCellValue(iRow, iCol++, "Total Amount (Excl.)");

                mExcelView.setCellAlignment(iRow, iCol, global::ClosedXML.Excel.XLDrawingHorizontalAlignment.Right);
                mExcelView.setCellValue(iRow, iCol++, "VAT Amount");

                mExcelView.setCellAlignment(iRow, iCol, global::ClosedXML.Excel.XLDrawingHorizontalAlignment.Right);
                mExcelView.setCellValue(iRow++, iCol++, "Total Amount (Incl.)");

                iCol = 1;

                // One sheet row per reservation in query order. The three amounts also add to the
                // grid's subtotals.
                foreach (DataRow dRow in dtCurrency.Rows)
                {
                    mExcelView.setCellAlignment(iRow, iCol, global::ClosedXML.Excel.XLDrawingHorizontalAlignment.Left);
                    mExcelView.setCellValue(iRow, iCol++, BelraBex.DBUtils.SQLObjectGetId(dRow[0]).ToString());
                    mExcelView.setCellAlignment(iRow, iCol, global::ClosedXML.Excel.XLDrawingHorizontalAlignment.Left);
                    // The group folio, guest and company cells get the "0" format before their
                    // text is written, because columns 2 to 7 were given the currency format at
                    // the top of the sheet.
                    mExcelView.setCellFormat(iRow, iCol, "0");
                    mExcelView.setCellValue(iRow, iCol++, BelraBex.DBUtils.SQLObjectGetString(dRow[1]));
                    mExcelView.setCellAlignment(iRow, iCol, global::ClosedXML.Excel.XLDrawingHorizontalAlignment.Left);
                    mExcelView.setCellFormat(iRow, iCol, "0");
                    mExcelView.setCellValue(iRow, iCol++, BelraBex.DBUtils.SQLObjectGetString(dRow[2]));
                    mExcelView.setCellAlignment(iRow, iCol, global::ClosedXML.Excel.XLDrawingHorizontalAlignment.Left);
                    mExcelView.setCellFormat(iRow, iCol, "0");
                    mExcelView.setCellValue(iRow, iCol++, BelraBex.DBUtils.SQLObjectGetString(dRow[3]));
                    mExcelView.setCellAlignment(iRow, iCol, global::ClosedXML.Excel.XLDrawingHorizontalAlignment.Right);
                    // Amounts here are passed as decimals, whereas the upper sections write
                    // two-decimal text.
                    mExcelView.setCellValue(iRow, iCol++, BelraBex.DBUtils.SQLObjectGetDecimal(dRow[4]));
                    mExcelView.setCellAlignment(iRow, iCol, global::ClosedXML.Excel.XLDrawingHorizontalAlignment.Right);
                    mExcelView.setCellValue(iRow, iCol++, BelraBex.DBUtils.SQLObjectGetDecimal(dRow[5]));
                    mExcelView.setCellAlignment(iRow, iCol, global::ClosedXML.Excel.XLDrawingHorizontalAlignment.Right);
                    mExcelView.setCellValue(iRow, iCol++, BelraBex.DBUtils.SQLObjectGetDecimal(dRow[6]));

                    // Only this grid uses these subtotals; they take no part in GrandTotal or the
                    // Management Summary.
                    subTotalExcl = subTotalExcl + BelraBex.DBUtils.SQLObjectGetDecimal(dRow[4]);
                    subTotalVat = subTotalVat + BelraBex.DBUtils.SQLObjectGetDecimal(dRow[5]);
                    subTotal = subTotal + BelraBex.DBUtils.SQLObjectGetDecimal(dRow[6]);

                    iCol = 1;
                    iRow++;
                }
                mExcelView.setRowFontBold(iRow);
                mExcelView.setCellValue(iRow, iCol, "Grand Total");

                // Jumping to column 5 puts the three subtotals under the Total Amount (Excl.), VAT
                // Amount and Total Amount (Incl.) headings.
                iCol = 5; mExcelView.setCellAlignment(iRow, iCol, global::ClosedXML.Excel.XLDrawingHorizontalAlignment.Right);
                mExcelView.setCellValue(iRow, iCol++, subTotalExcl);

                mExcelView.setCellAlignment(iRow, iCol, global::ClosedXML.Excel.XLDrawingHorizontalAlignment.Right);
                mExcelView.setCellValue(iRow, iCol++, subTotalVat);

                mExcelView.setCellAlignment(iRow, iCol, global::ClosedXML.Excel.XLDrawingHorizontalAlignment.Right);
                // This is the last cell of the sheet. Next the workbook goes to ConvertFromExcel
                // with the report title and the one header line, and its result is returned.
                mExcelView.setCellValue(iRow, iCol, subTotal);
                #endregion

                //#region Return Excel transformed to universal string

                return TorteBex.ReportConverter.Converter.ConvertFromExcel(mExcelView, "Management Report for Day-end", description, Methods.GetCurrentDate(), Methods.GetCurrentDate());

            }
            catch (Exception ex)
            {
                // Every failure in the method ends here and is rethrown as a plain Exception. The
                // new exception carries only the original message text.
                throw new Exception("Could not generate the report.\n\nException Message:\n" + ex.Message);
            }
        }

        #region Helper Methods

        /// <summary>
        /// Reads the SalesReconDate of the given day-end; the public method calls it once to build
        /// the header line.
        /// </summary>
        private async Task<DateTime> getDayEndDate(int pReconID)
        {
            // Current date is the fallback when no SdSalesRecon row has this ID.
            DateTime reconDate = Methods.GetCurrentDate();

            try
            {
                // If several rows came back the last one would win; one row per SalesReconID gives
                // that day-end's date.
                foreach (DataRow dRow in HelperClass.GetDataSetTable(await HelperClass.GetDataSet1("SELECT SalesReconDate FROM SdSalesRecon WITH (NOLOCK) WHERE SalesReconID=" + pReconID.ToString(), "")).Rows)
                {
                    reconDate = BelraBex.DBUtils.SQLObjectGetDateTime(dRow[0]);
                }
            }
            catch (Exception ex)
            {
                // Here the original exception is kept as the inner exception. The public method's
                // catch then rethrows it as the generic report error with only this message.
                throw new Exception("Could not get Day-end Date", ex);
            }

            // Returns either the stored date or the fallback; the caller cannot tell which one it
            // got.
            return reconDate;
        }

        #endregion

    }
}
