/*
 * Builds a per-day spreadsheet report for the active venue. It has one column per day from the
 * start date to the end date, and one row per product type (or sales category), levy, payment type
 * and expense type whose daily amounts do not sum to zero, followed by deposit rows.
 * GetPerDayProdTypeReport writes the date header row and then calls the section printers in a
 * fixed order. Each printer moves the shared mRow/mCol cursor, so every section starts below the
 * one before it. Each daily figure is a separate SUM query over SdTransactions, filtered by a
 * section-specific clause, and the finished sheet goes to ReportConverter to become the returned
 * ReportModel.
 */
using ClosedXML.Excel;
using Infrastructure.Common.Enums;
using Infrastructure.Common.Models;
using Infrastructure.Common.Structs;
using BelraBex;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Threading.Tasks;

namespace TorteBex.Transactions
{
    /// <summary>
    /// Keeps one report's state in instance fields, so an instance builds one report at a time.
    /// GetPerDayProdTypeReport resets the cursor and totals before the sections are printed.
    /// </summary>
    public class ByProductTypePerDay
    {
        /// <summary>
        /// Shared write cursor. Every print method reads and advances mCol and mRow, so the methods
        /// only lay out correctly when called in the order GetPerDayProdTypeReport uses.
        /// </summary>
        private int mCol = 1;
        private int mRow = 1;
        /// <summary>
        /// Sheet wrapper that every print method writes into. It is created fresh for each report.
        /// </summary>
        private ClosedXML mExcelView;
        /// <summary>
        /// Running deposit totals, added to by the deposit printers. They are reset to zero at the
        /// start of each report.
        /// </summary>
        private decimal mDepositsAppliedTotals;
        private decimal mDepositsReceivedTotals;
        /// <summary>
        /// Per-section totals, indexed by the order in which rows are printed rather than by
        /// position in the cache. The slot after the last printed row receives the section total,
        /// which is why each array is sized to the cache count plus one.
        /// </summary>
        private decimal[] mProductTypeTotals;
        private decimal[] mLeviesTotals;
        private decimal[] mPaymentTotals;
        private decimal[] mExpenseTotals;
        /// <summary>
        /// Date-only bounds. The section total rows use them to work out how many day columns to
        /// fill.
        /// </summary>
        private DateTime mStartDate;
        private DateTime mEndDate;

        /// <summary>
        /// Builds the whole report: header row, product, levy, payment and expense sections, then
        /// deposit rows. pMainCategory chooses between grouping by product type and by sales
        /// category, and pIncludeInActive controls whether inactive types and products are counted.
        /// </summary>
        public async Task<Infrastructure.Common.Models.ReportModel> GetPerDayProdTypeReport(DateTime pStartDate,
            DateTime pEndDate, bool pIncludeInActive, bool pMainCategory)
        {
            mExcelView = new ClosedXML("Per Day by Categories");
            // Truncating to midnight makes the day loops step over whole calendar days. The
            // untruncated arguments are still handed to the converter at the end.
            mStartDate = pStartDate.Date;
            mEndDate = pEndDate.Date;

            List<string> description = new List<string> {"Departmental values for Products (summarised daily by product type), Payments, Expenses and Deposits Applied and Received." + (pIncludeInActive ? " (InActive products included)" : " (InActive products excluded)") };
            DateTime date = mStartDate;

            // Reset here because these fields survive between calls on the same instance, and the
            // deposit printers only add to them.
            mDepositsAppliedTotals = mDepositsReceivedTotals = 0;

            if (SdlCache.ProductTypes != null)
            {
                // The extra slot holds the section total written after the last type row. An array
                // is left unallocated when its cache list is null.
                mProductTypeTotals = new decimal[SdlCache.ProductTypes.Count + 1];
            }

            if (SdlCache.Levies != null)
            {
                mLeviesTotals = new decimal[SdlCache.Levies.Count + 1];
            }

            if (SdlCache.PaymentTypes != null)
            {
                mPaymentTotals = new decimal[SdlCache.PaymentTypes.Count + 1];
            }

            if (SdlCache.ExpenseTypes != null)
            {
                mExpenseTotals = new decimal[SdlCache.ExpenseTypes.Count + 1];
            }
            // Row 1 is the header row. Column 1 holds the row labels and the first day column is
            // column 2.
            mRow = 1;
            mCol = 2;

            mExcelView.addRowToColumnHeadersRange(mRow);
            mExcelView.setColFontBold(1);
            mExcelView.setColFormat(1, "@");
            mExcelView.setColWidth(1, 22);

            // Writes one header cell per day, inclusive of both ends. Equal start and end dates
            // give a single day column.
            while (date <= mEndDate)
            {
                printPerDayDate(date);

                date = date.AddDays(1);
            }
            // After the loop mCol is one past the last day column, and this increment leaves a
            // blank spacer column. For example, with three days the dates sit in columns 2–4,
            // column 5 stays empty and "Totals" goes in column 6. Every row printer repeats the
            // same extra step so its total lands in this column.
            mCol++;
            mExcelView.setColWidth(mCol, 16);
            mExcelView.setColFontBold(mCol);
            mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Right);
            mExcelView.setCellValue(mRow, mCol, "Totals");

            // The order matters because each section starts from the mRow left by the previous
            // one.
            await printProductTypesPerDay(mStartDate, mEndDate, pIncludeInActive, pMainCategory);
            await printLevyPerDay(mStartDate, mEndDate, false);
            await printPaymentTypesPerDay(mStartDate, mEndDate, false);
            await printExpenseTypesPerDay(mStartDate, mEndDate, false);

            await printDepositsAppliedPerDay(mStartDate, mEndDate);
            await printDepositsReceivedPerDay(mStartDate, mEndDate);

            mRow = 7;
            mCol++;
            // The original, untruncated arguments are passed for the report's date range.
            return ReportConverter.Converter.ConvertFromExcel(mExcelView, "Per Day by Categories", description, pStartDate, pEndDate);
        }

        /// <summary>
        /// Writes one date header cell at the cursor and advances mCol to the next day column.
        /// </summary>
        private void printPerDayDate(DateTime pDate)
        {
            mExcelView.setCellFormat(mRow, mCol, "dd/MM/yyyy");
            mExcelView.setCellFontBold(mRow, mCol);
            mExcelView.setColWidth(mCol, 16);
            mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Right);
            // The cell receives the date as text from ToString, while the "dd/MM/yyyy" format is
            // applied to the cell separately.
            mExcelView.setCellValue(mRow, mCol, pDate.ToString());
            mCol++;
        }

        /// <summary>
        /// Prints one row per product type or sales category with a non-zero sum across the days,
        /// then a bold "Total Products" row. It does nothing when either the product type or
        /// product cache is null. Each type costs one query per day, so 10 types over 7 days make
        /// 70 queries.
        /// </summary>
        private async Task printProductTypesPerDay(DateTime pStartDate, DateTime pEndDate, bool pIncludeInActive, bool pMainCategory)
        {
            if (SdlCache.ProductTypes != null && SdlCache.Products != null)
            {
                int idx = 0;
                // The row before the first item row. The section's SUM formulas start at startRow
                // + 1.
                int startRow = mRow;
                string whereclause = "";
                decimal amount = 0;
                decimal rowTotalAmount = 0;
                decimal productTypeAmount = 0;
                List<decimal> amounts = new List<decimal>();
                DateTime date;

                // pMainCategory groups transactions by product type through the product table.
                // Otherwise they are grouped by the transaction's CategoryID against the sales
                // product types.
                if (pMainCategory)
                {
                    foreach (SdhProductTypeModel prodType in SdlCache.ProductTypes)
                    {
                        if (pIncludeInActive || prodType.IsActive)
                        {
                            productTypeAmount = 0;
                            date = pStartDate;
                            while (date <= pEndDate)
                            {
                                // The subquery limits transactions to products of this type. The
                                // clause is rebuilt each day even though it only depends on the
                                // type.
                                whereclause = "AND SdTransactions.ProductID IN (SELECT ProductID FROM SdlProducts WITH (NOLOCK) WHERE ProductTypeID = " + prodType.ProductTypeID.ToString();
                                // With inactive items excluded, the subquery also keeps only
                                // active products, on top of skipping inactive types above.
                                if (!pIncludeInActive)
                                {
                                    whereclause += " AND IsActive =" + DatabaseHandlers.DatabaseHandler.SQLBoolean(true);
                                }
                                whereclause += ")";

                                // Passing the same date as both bounds makes the query cover
                                // exactly that one day.
                                amount = await getEffectiveDateAmount(date, date, whereclause);
                                productTypeAmount += amount;
                                rowTotalAmount += amount;
                                amounts.Add(amount);
                                date = date.AddDays(1);
                            }

                            // A type is printed only if its daily amounts do not sum to zero. A
                            // type with +50 on one day and −50 on another is left out as well.
                            if (amounts.Sum() != 0)
                            {
                                mCol = 1;
                                mRow++;
                                mExcelView.setCellValue(mRow, mCol, prodType.Name);
                                mCol++;
                                foreach (decimal amnt in amounts)
                                {
                                    mExcelView.setCellFormat(mRow, mCol, mExcelView.getCurrencyFormat());
                                    mExcelView.setCellValue(mRow, mCol, amnt);
                                    mCol++;
                                }
                                // idx only advances when a row is printed, so the array slots
                                // follow printed rows in order.
                                mProductTypeTotals[idx] += productTypeAmount;
                                // Skips the spacer column so the row total sits under the "Totals"
                                // header.
                                mCol++;
                                mExcelView.setCellFormat(mRow, mCol, mExcelView.getCurrencyFormat());
                                mExcelView.setCellValue(mRow, mCol, mProductTypeTotals[idx]);
                                idx++;
                            }
                            amounts.Clear();
                        }
                    }
                }
                else
                {
                    if (SdlCache.SalesProductTypes != null)
                    {
                        // The array is reallocated to match the sales product type list that this
                        // branch iterates, replacing the size taken from ProductTypes.
                        mProductTypeTotals = new decimal[SdlCache.SalesProductTypes.Count + 1];
                        foreach (SalesProductTypeModel prodType in SdlCache.SalesProductTypes)
                        {
                            if (pIncludeInActive || prodType.IsActive)
                            {
                                productTypeAmount = 0;
                                date = pStartDate;
                                while (date <= pEndDate)
                                {
                                    // Matching is on the transaction's CategoryID against the
                                    // sales product type ID, with null categories excluded. The
                                    // product subquery only adds the IsActive filter when inactive
                                    // products are excluded.
                                    whereclause = "AND SdTransactions.ProductID IN (SELECT ProductID FROM SdlProducts WITH (NOLOCK) WHERE ((SdTransactions.CategoryID IS NOT NULL) AND (SdTransactions.CategoryID = "
                                            + prodType.SalesProductTypeID.ToString() + "))";
                                    if (!pIncludeInActive)
                                    {
                                        whereclause += " AND IsActive =" + DatabaseHandlers.DatabaseHandler.SQLBoolean(true);
                                    }
                                    whereclause += ")";

                                    amount = await getEffectiveDateAmount(date, date, whereclause);
                                    productTypeAmount += amount;
                                    rowTotalAmount += amount;
                                    amounts.Add(amount);
                                    date = date.AddDays(1);
                                }

                                if (amounts.Sum() != 0)
                                {
                                    mCol = 1;
                                    mRow++;
                                    mExcelView.setCellValue(mRow, mCol, prodType.Name);
                                    mCol++;
                                    foreach (decimal amnt in amounts)
                                    {
                                        mExcelView.setCellFormat(mRow, mCol, mExcelView.getCurrencyFormat());
                                        mExcelView.setCellValue(mRow, mCol, amnt);
                                        mCol++;
                                    }
                                    mProductTypeTotals[idx] += productTypeAmount;
                                    mCol++;
                                    mExcelView.setCellFormat(mRow, mCol, mExcelView.getCurrencyFormat());
                                    mExcelView.setCellValue(mRow, mCol, mProductTypeTotals[idx]);
                                    idx++;
                                }
                                amounts.Clear();
                            }
                        }
                    }
                }

                // The total row is written only if any amount was found. Because zero-sum types
                // contribute nothing net, a non-zero total means at least one type row was printed
                // above.
                if (rowTotalAmount != 0)
                {
                    mRow++;
                    mCol = 1;
                    mExcelView.setCellValue(mRow, mCol, "Total Products");
                    mCol++;
                    // (mEndDate − mStartDate).Days + 1 is the number of day columns, for example 7
                    // for a week.
                    for (int i = 0; i < (mEndDate - mStartDate).Days + 1; i++)
                    {
                        mExcelView.setCellFormat(mRow, mCol, mExcelView.getCurrencyFormat());
                        // Each day column gets a live SUM over the type rows. With startRow 1 and
                        // type rows on rows 2–4, the total row is row 5 and sums rows 2 through 4
                        // of that column.
                        mExcelView.setCellFormula1(mRow, mCol, "=SUM(" + mExcelView.getCellName(startRow + 1, mCol) + ":" + mExcelView.getCellName(mRow - 1, mCol) + ")");
                        mExcelView.setCellFontBold(mRow, mCol);
                        mCol++;
                    }

                    // The section total goes into the slot after the last printed type row.
                    mProductTypeTotals[idx] += rowTotalAmount;
                    idx++;
                    mCol++;
                    mExcelView.setCellFormat(mRow, mCol, mExcelView.getCurrencyFormat());
                    mExcelView.setCellFontBold(mRow, mCol);
                    mExcelView.setCellValue(mRow, mCol, rowTotalAmount);
                    // Moving past the total row means the next section's first row is mRow + 1,
                    // which leaves one blank row between sections.
                    mRow++;
                }
            }
        }

        /// <summary>
        /// Prints one row per levy with a non-zero sum across the days, then a bold "Total Levies"
        /// row. It uses the same column layout and row spacing as the product section.
        /// </summary>
        private async Task printLevyPerDay(DateTime pStartDate, DateTime pEndDate, bool pIsPerProduct)
        {
            int idx = 0;
            int startRow = mRow;
            string whereclause = "";
            decimal amount = 0;
            decimal rowTotalAmount = 0;
            decimal levyamount = 0;
            List<decimal> amounts = new List<decimal>();

            if (SdlCache.Levies != null)
            {
                foreach (LevyInfo Levy in SdlCache.Levies)
                {
                    levyamount = 0;
                    DateTime date = pStartDate;
                    while (date <= pEndDate)
                    { 
                        // Restricts the daily sum to transactions carrying this levy.
                        whereclause = " AND SdTransactions.LevyID = " + Levy.mLevyID;

                        amount = await getEffectiveDateAmount(date, date, whereclause);
                        levyamount += amount;
                        rowTotalAmount += amount;
                        amounts.Add(amount);
                        date = date.AddDays(1);
                    }

                    // Skips levies whose daily amounts sum to zero, so idx counts printed rows
                    // only.
                    if (amounts.Sum() != 0)
                    {
                        mRow++;
                        mCol = 1;
                        mExcelView.setCellValue(mRow, mCol, Levy.mName);
                        mCol++;
                        foreach (decimal amnt in amounts)
                        {
                            mExcelView.setCellFormat(mRow, mCol, mExcelView.getCurrencyFormat());
                            mExcelView.setCellValue(mRow, mCol, amnt);
                            mCol++;
                        }
                        mLeviesTotals[idx] += levyamount;
                        mCol++;
                        mExcelView.setCellFormat(mRow, mCol, mExcelView.getCurrencyFormat());
                        mExcelView.setCellValue(mRow, mCol++, mLeviesTotals[idx]);                        
                        idx++;
                    }
                    amounts.Clear();
                }

                // The total row's formulas cover the rows from startRow + 1 down to the row above
                // it, which are the levy rows just printed.
                if (rowTotalAmount != 0)
                {
                    mRow++;
                    mCol = 1;
                    mExcelView.setCellValue(mRow, mCol, "Total Levies");
                    mCol++;
                    for (int i = 0; i < (mEndDate - mStartDate).Days + 1; i++)
                    {
                        mExcelView.setCellFormat(mRow, mCol, mExcelView.getCurrencyFormat());
                        mExcelView.setCellFormula1(mRow, mCol, "=SUM(" + mExcelView.getCellName(startRow + 1, mCol) + ":" + mExcelView.getCellName(mRow - 1, mCol) + ")");
                        mExcelView.setCellFontBold(mRow, mCol);
                        mCol++;
                    }

                    // Stores the levy section total in the slot after the last printed levy row.
                    mLeviesTotals[idx] = rowTotalAmount;
                    idx++;
                    mCol++;
                    mExcelView.setCellFormat(mRow, mCol, mExcelView.getCurrencyFormat());
                    mExcelView.setCellFontBold(mRow, mCol);
                    mExcelView.setCellValue(mRow, mCol, rowTotalAmount);
                    mRow++;
                }
            }
        }

        /// <summary>
        /// Prints one row per payment type with a non-zero sum across the days, then a bold "Total
        /// Payments" row. It uses the same layout as the other sections.
        /// </summary>
        private async Task printPaymentTypesPerDay(DateTime pStartDate, DateTime pEndDate, bool pIsPerProduct)
        {
            int idx = 0;
            int startRow = mRow;
            string whereclause = "";
            decimal amount = 0;
            decimal rowTotalAmount = 0;
            decimal paymentamount = 0;
            List<decimal> amounts = new List<decimal>();

            if (SdlCache.PaymentTypes != null)
            {
                foreach (SdlPaymentTypeModel PayT in SdlCache.PaymentTypes)
                {
                    paymentamount = 0;
                    DateTime date = pStartDate;
                    while (date <= pEndDate)
                    { 
                        // Restricts the daily sum to transactions of this payment type.
                        whereclause = " AND SdTransactions.PaymentTypeID = " + PayT.PaymentTypeID;

                        amount = await getEffectiveDateAmount(date, date, whereclause);
                        paymentamount += amount;
                        rowTotalAmount += amount;
                        amounts.Add(amount);
                        date = date.AddDays(1);
                    }

                    // Payment types whose daily amounts sum to zero are omitted, and idx does not
                    // advance for them.
                    if (amounts.Sum() != 0)
                    {
                        mRow++;
                        mCol = 1;
                        mExcelView.setCellValue(mRow, mCol, PayT.Name);
                        mCol++;
                        foreach (decimal amnt in amounts)
                        {
                            mExcelView.setCellFormat(mRow, mCol, mExcelView.getCurrencyFormat());
                            mExcelView.setCellValue(mRow, mCol, amnt);
                            mCol++;
                        }
                        mPaymentTotals[idx] += paymentamount;
                        mCol++;
                        mExcelView.setCellFormat(mRow, mCol, mExcelView.getCurrencyFormat());
                        mExcelView.setCellValue(mRow, mCol++, mPaymentTotals[idx]);                        
                        idx++;
                    }
                    amounts.Clear();
                }

                // Written only when some payment amount was found, so an empty section adds no
                // rows at all.
                if (rowTotalAmount != 0)
                {
                    mRow++;
                    mCol = 1;
                    mExcelView.setCellValue(mRow, mCol, "Total Payments");
                    mCol++;
                    for (int i = 0; i < (mEndDate - mStartDate).Days + 1; i++)
                    {
                        mExcelView.setCellFormat(mRow, mCol, mExcelView.getCurrencyFormat());
                        mExcelView.setCellFormula1(mRow, mCol, "=SUM(" + mExcelView.getCellName(startRow + 1, mCol) + ":" + mExcelView.getCellName(mRow - 1, mCol) + ")");
                        mExcelView.setCellFontBold(mRow, mCol);
                        mCol++;
                    }

                    mPaymentTotals[idx] += rowTotalAmount;
                    idx++;
                    mCol++;
                    mExcelView.setCellFormat(mRow, mCol, mExcelView.getCurrencyFormat());
                    mExcelView.setCellFontBold(mRow, mCol);
                    mExcelView.setCellValue(mRow, mCol, rowTotalAmount);
                    mRow++;
                }
            }
        }

        /// <summary>
        /// Prints one row per expense type with a non-zero sum across the days, then a bold "Total
        /// Expenses" row. It uses the same layout as the other sections.
        /// </summary>
        private async Task printExpenseTypesPerDay(DateTime pStartDate, DateTime pEndDate, bool pIsPerProduct)
        {
            int idx = 0;
            int startRow = mRow;
            string whereclause = "";
            decimal amount = 0;
            decimal rowTotalAmount = 0;
            decimal expenseTypeAmount = 0;
            List<decimal> amounts = new List<decimal>();

            if (SdlCache.ExpenseTypes != null)
            {
                foreach (SdlExpenseTypeModel ExpT in SdlCache.ExpenseTypes)
                {
                    expenseTypeAmount = 0;
                    DateTime date = pStartDate;
                    while (date <= pEndDate)
                    {
                        // Restricts the daily sum to transactions of this expense type.
                        whereclause = " AND SdTransactions.ExpenseTypeID = " + ExpT.ExpenseTypeID;
                        amount = await getEffectiveDateAmount(date, date, whereclause);
                        expenseTypeAmount += amount;
                        rowTotalAmount += amount;
                        amounts.Add(amount);
                        date = date.AddDays(1);
                    }

                    // Expense types whose daily amounts sum to zero are skipped.
                    if (amounts.Sum() != 0)
                    {
                        mRow++;
                        mCol = 1;
                        mExcelView.setCellValue(mRow, mCol, ExpT.Name);
                        mCol++;
                        foreach (decimal amnt in amounts)
                        {
                            mExcelView.setCellFormat(mRow, mCol, mExcelView.getCurrencyFormat());
                            mExcelView.setCellValue(mRow, mCol, amnt);
                            mCol++;
                        }
                        mExpenseTotals[idx] += expenseTypeAmount;
                        mCol++;
                        mExcelView.setCellFormat(mRow, mCol, mExcelView.getCurrencyFormat());
                        mExcelView.setCellValue(mRow, mCol, mExpenseTotals[idx]);
                        idx++;
                    }
                    amounts.Clear();
                }

                // The totals column receives the section total as a plain value, while the day
                // columns get SUM formulas over the rows above.
                if (rowTotalAmount != 0)
                {
                    mRow++;
                    mCol = 1;
                    mExcelView.setCellValue(mRow, mCol, "Total Expenses ");
                    mCol++;
                    for (int i = 0; i < (mEndDate - mStartDate).Days + 1; i++)
                    {
                        mExcelView.setCellFormat(mRow, mCol, mExcelView.getCurrencyFormat());
                        mExcelView.setCellFormula1(mRow, mCol, "=SUM(" + mExcelView.getCellName(startRow + 1, mCol) + ":" + mExcelView.getCellName(mRow - 1, mCol) + ")");
                        mExcelView.setCellFontBold(mRow, mCol);
                        mCol++;
                    }

                    mExpenseTotals[idx] += rowTotalAmount;
                    idx++;
                    mCol++;
                    mExcelView.setCellFormat(mRow, mCol, mExcelView.getCurrencyFormat());
                    mExcelView.setCellFontBold(mRow, mCol);
                    mExcelView.setCellValue(mRow, mCol, rowTotalAmount);
                    mRow++;
                }
            }
        }

        /// <summary>
        /// Returns the summed Amount of the active venue's non-cancelled transactions whose
        /// DateEffective falls between the start of pStartDate and the last second of pEndDate,
        /// narrowed by the extra pWhere clause. It returns 0 when the result set has no rows.
        /// </summary>
        private async Task<decimal> getEffectiveDateAmount(DateTime pStartDate, DateTime pEndDate, string pWhere)
        {
            decimal amount = 0;
            // Extends the end bound to the last second of that day. For a midnight date D, the end
            // becomes D at 23:59:59, so the whole day is covered.
            pEndDate = pEndDate.Date.AddDays(1).AddSeconds(-1);
            try
            {
                // The NOLOCK table hint reads without taking shared locks. pWhere is appended
                // after a space and is expected to begin with AND.
                string selectstmt = "SELECT SUM(Amount) FROM SdTransactions WITH (NOLOCK)  WHERE SdTransactions.DateEffective >= @StartDate " +
                    "AND SdTransactions.DateEffective <= @EndDate " + "AND SdTransactions.Cancel_TransactionID IS NULL AND SdTransactions.VenueID=" 
                    + SdlCache.ActiveVenue.VenueID + " " + pWhere;

                List<Infrastructure.Common.Structs.DBParam> mParams = new List<Infrastructure.Common.Structs.DBParam>();

                //Add Parameters
                Infrastructure.Common.Structs.DBParam mParam2 = new Infrastructure.Common.Structs.DBParam();
                mParam2.Name = "@StartDate";
                mParam2.DBType = DbType.DateTime;
                // The start bound is cut to midnight, so any time part in pStartDate is ignored.
                mParam2.Value = pStartDate.Date;
                mParams.Add(mParam2);

                Infrastructure.Common.Structs.DBParam mParam3 = new Infrastructure.Common.Structs.DBParam();
                mParam3.Name = "@EndDate";
                mParam3.DBType = DbType.DateTime;
                mParam3.Value = pEndDate;
                mParams.Add(mParam3);

                DataSet mDataSet = await HelperClass.GetDataSet2(selectstmt, mParams);
                DataTable mDataTable = HelperClass.GetDataSetTable(mDataSet);
                // A SUM without GROUP BY yields one row. The loop keeps the value of the last row,
                // and amount stays 0 if there is none.
                foreach (DataRow mRow in mDataTable.Rows)
                {
                    amount = DBUtils.SQLObjectGetDecimal(mRow[0]);
                }
            }
            catch (Exception ex)
            {
                // Rethrows with the same message and keeps the original exception as the inner
                // exception.
                throw new Exception(ex.Message, ex);
            }
            return amount;
        }

        /// <summary>
        /// Prints a "Deposits Applied" row, with each day's deposit transactions summed by
        /// effective date, followed by its total. It writes nothing if the daily amounts sum to
        /// zero.
        /// </summary>
        private async Task printDepositsAppliedPerDay(DateTime pStartDate, DateTime pEndDate)
        {
            List<decimal> depositApplied = new List<decimal>();
            DateTime date = pStartDate;

            while (date <= pEndDate)
            {
                decimal amount = 0;
                // The deposit filter text comes from SdhTransaction and is the same for every day.
                string whereclause = "" + " AND " + SdhTransaction.GetIsDepositString("SdTransactions");

                amount = await getEffectiveDateAmount(date, date, whereclause);
                depositApplied.Add(amount);
                date = date.AddDays(1);
            }

            if (depositApplied.Sum() != 0)
            {
                mRow++;
                mCol = 1;
                mExcelView.setCellValue(mRow, mCol, "Deposits Applied");
                mCol++;
                foreach (decimal amnt in depositApplied)
                {
                    mExcelView.setCellFormat(mRow, mCol, mExcelView.getCurrencyFormat());
                    mExcelView.setCellValue(mRow, mCol, amnt);
                    mCol++;
                    // The running total only grows for amounts that were actually printed, so an
                    // unprinted row leaves it at zero.
                    mDepositsAppliedTotals += amnt;
                }
            }
            depositApplied.Clear();

            // The total goes on the same row as the daily amounts. mRow then advances, so the next
            // row printer's own mRow++ leaves a blank row between them.
            if (mDepositsAppliedTotals != 0)
            {
                // After the day loop, mCol is on the spacer column, and this step moves it to the
                // totals column.
                mCol++;
                mExcelView.setCellFormat(mRow, mCol, mExcelView.getCurrencyFormat());
                mExcelView.setCellValue(mRow, mCol, mDepositsAppliedTotals);
                mRow++;
            }
        }

        /// <summary>
        /// Prints a "Deposits Received" row with the same layout as deposits applied. The
        /// difference is that each day's deposits are selected by creation date rather than
        /// effective date.
        /// </summary>
        private async Task printDepositsReceivedPerDay(DateTime pStartDate, DateTime pEndDate)
        {
            List<decimal> depositReceived = new List<decimal>();
            DateTime date = pStartDate;

            while (date <= pEndDate)
            {
                decimal amount = 0;
                string whereclause = "" + " AND " + SdhTransaction.GetIsDepositString("SdTransactions");

                // Uses DateCreated instead of DateEffective, so deposits are counted on the day
                // they were recorded.
                amount = await getDateCreatedAmount(date, date, whereclause);
                depositReceived.Add(amount);
                date = date.AddDays(1);
            }

            if (depositReceived.Sum() != 0)
            {
                mRow++;
                mCol = 1;
                mExcelView.setCellValue(mRow, mCol, "Deposits Received");
                mCol++;
                foreach (decimal amnt in depositReceived)
                {
                    mExcelView.setCellFormat(mRow, mCol, mExcelView.getCurrencyFormat());
                    mExcelView.setCellValue(mRow, mCol, amnt);
                    mCol++;
                    // Accumulated into the field that was reset at the start of the report.
                    mDepositsReceivedTotals += amnt;
                }
            }
            depositReceived.Clear();

            if (mDepositsReceivedTotals != 0)
            {
                mCol ++;
                mExcelView.setCellFormat(mRow, mCol, mExcelView.getCurrencyFormat());
                mExcelView.setCellValue(mRow, mCol, mDepositsReceivedTotals);
                mRow++;
            }
        }

        /// <summary>
        /// Works like getEffectiveDateAmount, but filters on DateCreated. The start bound is used
        /// as given rather than cut to midnight; its callers pass midnight dates.
        /// </summary>
        private async Task<decimal> getDateCreatedAmount(DateTime pStartDate, DateTime pEndDate, string pWhere)
        {
            // Moves the end bound to 23:59:59 of the end day so the whole day is included.
            pEndDate = pEndDate.Date.AddDays(1).AddSeconds(-1);
            decimal amount = 0;
            try
            {
                // pWhere is appended directly after the venue ID with no space, so it must begin
                // with a space, as the " AND" clause from its caller does.
                string selectstmt = "SELECT SUM(Amount) FROM SdTransactions WITH (NOLOCK) WHERE SdTransactions.DateCreated >= @StartDate " +
                    "AND SdTransactions.DateCreated <= @EndDate " + "AND SdTransactions.Cancel_TransactionID IS NULL AND VenueID=" + 
                    SdlCache.ActiveVenue.VenueID + pWhere;

                List<Infrastructure.Common.Structs.DBParam> mParams = new List<Infrastructure.Common.Structs.DBParam>();

                //Add Parameters
                Infrastructure.Common.Structs.DBParam mParam2 = new Infrastructure.Common.Structs.DBParam();
                mParam2.Name = "@StartDate";
                mParam2.DBType = System.Data.DbType.DateTime;
                mParam2.Value = pStartDate;
                mParams.Add(mParam2);

                Infrastructure.Common.Structs.DBParam mParam3 = new Infrastructure.Common.Structs.DBParam();
                mParam3.Name = "@EndDate";
                mParam3.DBType = System.Data.DbType.DateTime;
                mParam3.Value = pEndDate;
                mParams.Add(mParam3);

                DataSet mDataSet = await HelperClass.GetDataSet2(selectstmt, mParams);
                DataTable mDataTable = HelperClass.GetDataSetTable(mDataSet);
                // Keeps the single SUM value, or 0 if no row comes back.
                foreach (DataRow mRow in mDataTable.Rows)
                {
                    amount = DBUtils.SQLObjectGetDecimal(mRow[0]);
                }
            }
            catch (Exception ex)
            {
                // Wraps the failure with the same message, keeping the original as the inner
                // exception.
                throw new Exception(ex.Message, ex);
            }
            return amount;
        }
    }
}
