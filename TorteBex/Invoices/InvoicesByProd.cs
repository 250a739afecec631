/*
 * Builds a spreadsheet of summed invoice transaction amounts. It has one row per cached product,
 * active levy, active payment type and active expense type, one column per day of the period, and
 * a final totals column. InvoicesByProdReport stores the period and the date mode in fields.
 * DailyActiveInvoicesProd then writes the row labels in column 1 and fills each day column with
 * one SUM query per row through getEffectiveInvDateAmount. The header methods and the per-day
 * methods share mRow, mCol and the running totals arrays, so both must walk each cache in the same
 * order with the same active filter. Otherwise amounts would not sit beside their labels.
 */
using ClosedXML.Excel;
using Infrastructure.Common.Models;
using Infrastructure.Common.Structs;
using TorteBex.ReportConverter;
using BelraBex;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using System.Threading.Tasks;

namespace TorteBex.Invoices
{
    /// <summary>
    /// Keeps the whole layout cursor and the running totals in fields, so one instance builds one
    /// report at a time. Each call to InvoicesByProdReport resets the cursor, and the totals arrays
    /// are reallocated whenever the caches are loaded.
    /// </summary>
    public class InvoicesByProd
    {
        /// <summary>
        /// Sheet being filled cell by cell, later handed to ReportConverter.Converter.
        /// </summary>
        private ClosedXML mExcelView;
        /// <summary>
        /// One-based sheet cursor. mCol stays 1 while labels are written, then moves to 2 and
        /// advances once per day, while mRow is rewound to the top row for every new column.
        /// </summary>
        private int mCol;
        private int mRow;
        private DateTime mStartDate;
        private DateTime mEndDate;
        /// <summary>
        /// Running totals per group, summed over all days. Each listed row has one slot in header
        /// order, and the last slot holds the group's "Total" row.
        /// </summary>
        private decimal[] mProductTotals;
        private decimal[] mProductTypeTotals;
        private decimal[] mLeviesTotals;
        private decimal[] mPaymentTotals;
        private decimal[] mExpenseTotals;
        /// <summary>
        /// Never assigned in this class, so it keeps its default false, and every query is built
        /// with false for the cancelled flag.
        /// </summary>
        private bool mIsCancelled;
        /// <summary>
        /// True filters invoices by IssueDate (effective date); false filters by DateCreated
        /// (capture date).
        /// </summary>
        private bool mEffective;

        /// <summary>
        /// Returns the converted report for pStartDate to pEndDate inclusive, selecting invoices by
        /// effective date when pByEffective is true and by capture date otherwise.
        /// </summary>
        public async Task<Infrastructure.Common.Models.ReportModel> InvoicesByProdReport(DateTime pStartDate, DateTime pEndDate, bool pByEffective)
        {
            this.mStartDate = pStartDate;
            this.mEndDate = pEndDate;
            this.mEffective = pByEffective;
            List<string> description = new List<string>();
            string header = "Daily Invoices (by Product)";
            description.Add("This report lists all invoiced transactions for the period selected.");
            description.Add("The effective date or capture  date can be used as the selection criteria.");
            description.Add("The effective date is the date that appears on the invoice. It is set as the creation date unless altered.");
            description.Add("The report displays all days within the period and all product transactions that appear on the invoice.");
            description.Add("A total for all Sales (charges) Expenses and Payments for each day is produced.");
            this.mExcelView = new ClosedXML("Daily Invoices (by Product)");
            this.mCol = 1;
            this.mRow = 1;

            // Must run after the fields above are set, because it reads the period, the date mode
            // and the starting cursor from them.
            await this.DailyActiveInvoicesProd();

            return ReportConverter.Converter.ConvertFromExcel(this.mExcelView, header, description, pStartDate, pEndDate);
        }
        private async Task DailyActiveInvoicesProd()
        {

            DateTime date = this.mStartDate;

            if (GarletorCache.Products != null)
            {
                // Counts every product without an active filter, matching the header and per-day
                // loops, which also list every product. The extra slot is for "Total Products":
                // for example, 10 products give 11 slots, with index 10 holding the group total.
                int productCount = GarletorCache.Products.ToList().Count;
                this.mProductTotals = new Decimal[productCount + 1];
            }

            if (GarletorCache.Levies != null)
            {
                // Counts only active levies, the same filter printLevyPerDayHeader and
                // printLevyPerDay apply, so the last index is always the group total slot.
                int LeviesCount = GarletorCache.Levies.Where(L => L.mIsActive == true).ToList().Count;
                this.mLeviesTotals = new Decimal[LeviesCount + 1];
            }

            if (GarletorCache.PaymentTypes != null)
            {
                int paymentCount = GarletorCache.PaymentTypes.Where(L => L.IsActive == true).ToList().Count;
                this.mPaymentTotals = new Decimal[paymentCount + 1];
            }

            if (GarletorCache.ExpenseTypes != null)
            {
                int expenseTypes = GarletorCache.ExpenseTypes.Where(L => L.IsActive == true).ToList().Count;
                this.mExpenseTotals = new Decimal[expenseTypes + 1];
            }

            // The top row holds the date of each day column, and later the "Totals" heading.
            int topRow = this.mRow;
            // Labels start one row below the dates. Every mRow++ between groups leaves a blank
            // separator row, which the daily loop repeats so that the rows stay aligned.
            this.mRow++;
            this.printProductsPerDayHeader();
            this.mRow++;
            this.printLevyPerDayHeader();
            this.mRow++;
            this.printPaymentTypesPerDayHeader();
            this.mRow++;
            this.printExpenseTypesPerDayHeader();
            // Rewinds to the top row so each day column is written from the date row down.
            this.mRow = topRow;

            // starting from column 2.
            this.mCol = 2;
            this.mExcelView.addRowToColumnHeadersRange(topRow);
            this.mExcelView.setRowFontBold(topRow);
            this.mExcelView.setColFontBold(1);
            // Text format for the label column, so product, levy and type names are stored as
            // text.
            this.mExcelView.setColFormat(1, "@");
            this.mExcelView.setColAlignment(this.mCol, XLDrawingHorizontalAlignment.Right);
            this.mExcelView.setColWidth(1, 19);

            // The range is inclusive of both ends. Each day runs one query per product plus one
            // per active levy, payment type and expense type. For example, 7 days with 10 products
            // and 2 active entries in each other group give 7 × 16 = 112 queries. If the start is
            // after the end, no day columns are made.
            while (date <= this.mEndDate)
            {
                this.mExcelView.setColAlignment(this.mCol, XLDrawingHorizontalAlignment.Right);
                this.mExcelView.setColWidth(this.mCol, 12);
                this.mExcelView.setColFormat(this.mCol, this.mExcelView.getCurrencyFormat());
                // Writes the date in the top row and leaves mRow on the first product row.
                printPerDayDate(date);
                await printProductsPerDay(date);
                // Skips the blank separator row left by the header layout.
                this.mRow++;
                await printLevyPerDay(date);
                this.mRow++;
                await printPaymentTypesPerDay(date);
                this.mRow++;
                await printExpenseTypesPerDay(date);
                // Rewinds to the date row before moving to the next day's column.
                this.mRow = topRow;
                this.mCol++;
                date = date.AddDays(1);
            }

            // mCol is now one past the last day column. For a 3-day period, days fill columns 2 to
            // 4 and the totals go in column 5.
            this.mExcelView.setColAlignment(this.mCol, XLDrawingHorizontalAlignment.Right);
            this.mExcelView.setColWidth(this.mCol, 12);
            this.mExcelView.setColFontBold(this.mCol);
            this.mExcelView.setColFormat(this.mCol, this.mExcelView.getCurrencyFormat());
            this.mExcelView.setCellValue(this.mRow, this.mCol, "Totals");
            // Moves from the "Totals" heading to the first product row.
            this.mRow++;

            //product totals.
            if (mProductTotals != null && mProductTotals.Length > 0)
            {
                // Index i follows the product header order; the last index is the "Total Products"
                // row.
                for (int i = 0; i < mProductTotals.Length; i++)
                {
                    // A zero period total removes the whole row, including its label and daily
                    // cells. mRow is not advanced, so the next total is written at the same row
                    // number, where the following row sits once the deleted row is gone.
                    if (this.mProductTotals[i] == 0)
                        this.mExcelView.DeleteRow(this.mRow);
                    else
                    {
                        this.mExcelView.setColAlignment(this.mCol, XLDrawingHorizontalAlignment.Right);
                        this.mExcelView.setCellValue(this.mRow, this.mCol, this.mProductTotals[i]);
                        this.mRow++;
                    }
                }
            }
            //levies totals.
            if (mLeviesTotals != null && mLeviesTotals.Length > 0)
            {
                // Steps over the blank separator between groups, which is never deleted because it
                // has no totals slot.
                this.mRow++;
                for (int i = 0; i < mLeviesTotals.Length; i++)
                {
                    if (this.mLeviesTotals[i] == 0)
                        this.mExcelView.DeleteRow(this.mRow);
                    else
                    {
                        this.mExcelView.setColAlignment(this.mCol, XLDrawingHorizontalAlignment.Right);
                        this.mExcelView.setCellValue(this.mRow, this.mCol, this.mLeviesTotals[i]);
                        this.mRow++;
                    }
                }
            }

            //payment totals.
            if (mPaymentTotals != null && mPaymentTotals.Length > 0)
            {
                // Same separator skip before the payment group.
                this.mRow++;
                for (int i = 0; i < mPaymentTotals.Length; i++)
                {
                    if (this.mPaymentTotals[i] == 0)
                        this.mExcelView.DeleteRow(this.mRow);
                    else
                    {
                        this.mExcelView.setColAlignment(this.mCol, XLDrawingHorizontalAlignment.Right);
                        this.mExcelView.setCellValue(this.mRow, this.mCol, this.mPaymentTotals[i]);
                        this.mRow++;
                    }
                }
            }
            //expense totals.
            if (mExpenseTotals != null && mExpenseTotals.Length > 0)
            {
                // Same separator skip before the expense group.
                this.mRow++;
                for (int i = 0; i < mExpenseTotals.Length; i++)
                {
                    if (this.mExpenseTotals[i] == 0)
                        this.mExcelView.DeleteRow(this.mRow);
                    else
                    {
                        this.mExcelView.setColAlignment(this.mCol, XLDrawingHorizontalAlignment.Right);
                        this.mExcelView.setCellValue(this.mRow, this.mCol, this.mExpenseTotals[i]);
                        this.mRow++;
                    }
                }
            }
        }

        /// <summary>
        /// Writes one label per product in column 1, with no active filter, followed by the group
        /// total label.
        /// </summary>
        private void printProductsPerDayHeader()
        {
            if (GarletorCache.Products != null)
            {
                foreach (SdhProductModel prod in GarletorCache.Products)
                {
                    // Label is the product name and description joined by " - ".
                    this.mExcelView.setCellValue(this.mRow, this.mCol, prod.Name + " - " + prod.Description);
                    this.mRow++;
                }
                // This row receives each day's product sum and, in the totals column, the slot at
                // index product count.
                this.mExcelView.setCellValue(this.mRow, this.mCol, "Total Products");
                this.mRow++;
            }
        }

        private void printLevyPerDayHeader()
        {
            if (GarletorCache.Levies != null)
            {
                foreach (LevyInfo levies in GarletorCache.Levies)
                {
                    // Skipping inactive levies must match printLevyPerDay and the count that sized
                    // mLeviesTotals, or the indexes shift.
                    if (levies.mIsActive == true)
                    {
                        this.mExcelView.setCellValue(this.mRow, this.mCol, levies.mName);
                        this.mRow++;
                    }
                }
                this.mExcelView.setCellValue(this.mRow, this.mCol, "Total Levies");
                this.mRow++;
            }
        }

        private void printPaymentTypesPerDayHeader()
        {
            if (GarletorCache.PaymentTypes != null)
            {
                foreach (GarletorPaymentTypeModel paymenttype in GarletorCache.PaymentTypes)
                {
                    // Same active filter as printPaymentTypesPerDay and the size of
                    // mPaymentTotals.
                    if (paymenttype.IsActive == true)
                    {
                        this.mExcelView.setCellValue(this.mRow, this.mCol, paymenttype.Name);
                        this.mRow++;
                    }
                }
                this.mExcelView.setCellValue(this.mRow, this.mCol, "Total Payments");
                this.mRow++;
            }
        }

        private void printExpenseTypesPerDayHeader()
        {
            if (GarletorCache.ExpenseTypes != null)
            {
                foreach (GarletorExpenseTypeModel expense in GarletorCache.ExpenseTypes)
                {
                    // Same active filter as printExpenseTypesPerDay and the size of
                    // mExpenseTotals.
                    if (expense.IsActive == true)
                    {
                        this.mExcelView.setCellValue(this.mRow, this.mCol, expense.Name);
                        this.mRow++;
                    }
                }
                this.mExcelView.setCellValue(this.mRow, this.mCol, "Total Expenses ");
                this.mRow++;
            }
        }

        /// <summary>
        /// Writes the day's date in the current column's top row and moves the cursor down one row.
        /// </summary>
        private void printPerDayDate(DateTime pDate)
        {
            // The format is applied first; the value itself is the text produced by
            // pDate.ToString().
            this.mExcelView.setCellFormat(this.mRow, this.mCol, "dd/MM/yyyy");
            this.mExcelView.setCellValue(this.mRow, this.mCol, pDate.ToString());
            this.mRow++;
        }

        /// <summary>
        /// Queries and writes one amount per product for pDate, adds each amount to mProductTotals,
        /// then writes the day's product sum in a bold row.
        /// </summary>
        private async Task printProductsPerDay(DateTime pDate)
        {

            // Indexes mProductTotals by row position within the group; it is not a sheet column.
            int ColumnNumber = 0;
            string productCriteria = "";
            decimal productAmount = 0,
            totalRowAmount = 0;

            if (GarletorCache.Products != null)
            {
                foreach (SdhProductModel product in GarletorCache.Products)
                {
                    productCriteria = " AND SdTransactions.ProductID = " + product.ProductID.ToString();
                    // Passing pDate as both start and end limits the query to that single day.
                    productAmount = await this.getEffectiveInvDateAmount(pDate, pDate, this.mIsCancelled, false, productCriteria);
                    this.mExcelView.setColAlignment(this.mCol, XLDrawingHorizontalAlignment.Right);
                    this.mExcelView.setCellValue(this.mRow, this.mCol, productAmount);
                    this.mRow++;
                    // Accumulates across all days, so the totals column holds the sum for the
                    // whole period.
                    this.mProductTotals[ColumnNumber] = this.mProductTotals[ColumnNumber] + productAmount;
                    ColumnNumber++;
                    totalRowAmount = totalRowAmount + productAmount;

                }
                // After the loop ColumnNumber equals the product count, which is the group total
                // slot.
                this.mProductTotals[ColumnNumber] = this.mProductTotals[ColumnNumber] + totalRowAmount;
                ColumnNumber++;
                this.mExcelView.setRowFontBold(this.mRow);
                this.mExcelView.setColAlignment(this.mCol, XLDrawingHorizontalAlignment.Right);
                this.mExcelView.setCellValue(this.mRow, this.mCol, totalRowAmount);
                this.mRow++;
            }
        }

        /// <summary>
        /// Returns the summed SdTransactions.Amount for invoices in the day range whose cancelled
        /// flag equals pIsCancelled, further narrowed by the criteria text in pWhere, such as " AND
        /// SdTransactions.ProductID = 5".
        /// </summary>
        private async Task<decimal> getEffectiveInvDateAmount(DateTime pStartDate, DateTime pEndDate, bool pIsCancelled, bool pIsReversed, string pWhere)
        {
            decimal amount = 0;
            string where = "";
            if (this.mEffective == true)
            {
                where = " AND SdInvoices.IssueDate  >=@StartDate AND SdInvoices.IssueDate  <=@EndDate "; //Effective date of invoice
            }
            else
            {
                where = " AND SdInvoices.DateCreated  >=@StartDate AND SdInvoices.DateCreated  <=@EndDate "; //Capture date of invoice
            }

            try
            {
                // Transactions reach invoices through SxInvoiceTransaction. The date column comes
                // from the where text above, and pWhere is appended last so that its leading AND
                // extends the condition.
                string _sqlstatement = "SELECT SUM(SdTransactions.Amount) "
                                 + "FROM SdTransactions WITH (NOLOCK)  "
                                 + "INNER JOIN SxInvoiceTransaction WITH (NOLOCK) ON SxInvoiceTransaction.TransactionID = SdTransactions.TransactionID "
                                 + "INNER JOIN SdInvoices WITH (NOLOCK) ON SdInvoices.InvoiceID         = SxInvoiceTransaction.InvoiceID "
                                 + "WHERE SdInvoices.IsCancelled =  " + DatabaseHandlers.DatabaseHandler.SQLBoolean(pIsCancelled) +
                                 where + pWhere;

                List<DBParam> _DBParms = new List<DBParam>();
                DBParam _dbparam = new DBParam();
                _dbparam.Name = "@StartDate";
                _dbparam.DBType = DbType.DateTime;
                // Start bound is midnight at the start of pStartDate.
                _dbparam.Value = pStartDate.Date;
                _DBParms.Add(_dbparam);

                _dbparam = new DBParam();
                _dbparam.Name = "@EndDate";
                _dbparam.DBType = DbType.DateTime;
                // End bound is the next midnight minus one second, so 00:00:00 of the following
                // day becomes 23:59:59 of pEndDate. The <= comparison then covers the whole day.
                _dbparam.Value = pEndDate.Date.AddDays(1).AddSeconds(-1);
                _DBParms.Add(_dbparam);

                DataSet _dataSet = await HelperClass.GetDataSet2(_sqlstatement, _DBParms);
                DataTable dataTable = HelperClass.GetDataSetTable(_dataSet);
                // A SUM query yields one row, whose first column is read. If no rows come back,
                // amount stays 0.
                foreach (DataRow _dataRow in dataTable.Rows)
                {
                    amount = DBUtils.SQLObjectGetDecimal(_dataRow[0]);
                }

            }
            catch (Exception _ex)
            {

                // Rethrows as a plain Exception with the same message, keeping the original as the
                // inner exception.
                throw new Exception(_ex.Message, _ex);
            }

            return amount;
        }

        /// <summary>
        /// Same flow as printProductsPerDay for active levies, filtered by LevyID and accumulated
        /// in mLeviesTotals.
        /// </summary>
        private async Task printLevyPerDay(DateTime pDate)
        {
            int ColumnNumber = 0;
            string levyCriteria = "";
            decimal levyAmount = 0,
            totalRowAmount = 0;

            if (GarletorCache.Levies != null)
            {
                foreach (LevyInfo levies in GarletorCache.Levies)
                {
                    if (levies.mIsActive == true)
                    {
                        levyCriteria = " AND SdTransactions.LevyID = " + levies.mLevyID.ToString();
                        levyAmount = await this.getEffectiveInvDateAmount(pDate, pDate, this.mIsCancelled, false, levyCriteria);
                        this.mExcelView.setColAlignment(this.mCol, XLDrawingHorizontalAlignment.Right);
                        this.mExcelView.setCellValue(this.mRow, this.mCol, levyAmount);
                        this.mRow++;
                        this.mLeviesTotals[ColumnNumber] = this.mLeviesTotals[ColumnNumber] + levyAmount;
                        ColumnNumber++;
                        totalRowAmount = totalRowAmount + levyAmount;
                    }

                }
                // Adds the day's levy sum to the last slot, which belongs to the "Total Levies"
                // row.
                this.mLeviesTotals[ColumnNumber] = this.mLeviesTotals[ColumnNumber] + totalRowAmount;
                ColumnNumber++;

                this.mExcelView.setRowFontBold(this.mRow);
                this.mExcelView.setColAlignment(this.mCol, XLDrawingHorizontalAlignment.Right);
                this.mExcelView.setCellValue(this.mRow, this.mCol, totalRowAmount);
                this.mRow++;
            }
        }

        /// <summary>
        /// Same flow for active payment types, filtered by PaymentTypeID and accumulated in
        /// mPaymentTotals.
        /// </summary>
        private async Task printPaymentTypesPerDay(DateTime pDate)
        {
            int ColumnNumber = 0;
            string paymentTypeCriteria = "";
            decimal paymentTypeAmount = 0,
            totalRowAmount = 0;

            if (GarletorCache.PaymentTypes != null)
            {
                foreach (GarletorPaymentTypeModel paymentType in GarletorCache.PaymentTypes)
                {
                    if (paymentType.IsActive == true)
                    {
                        paymentTypeCriteria = " AND SdTransactions.PaymentTypeID = " + paymentType.PaymentTypeID.ToString();
                        paymentTypeAmount = await this.getEffectiveInvDateAmount(pDate, pDate, this.mIsCancelled, false, paymentTypeCriteria);
                        // No per-cell alignment is set here; the column alignment from
                        // DailyActiveInvoicesProd applies.
                        this.mExcelView.setCellValue(this.mRow, this.mCol, paymentTypeAmount);
                        this.mRow++;
                        this.mPaymentTotals[ColumnNumber] = this.mPaymentTotals[ColumnNumber] + paymentTypeAmount;
                        ColumnNumber++;
                        totalRowAmount = totalRowAmount + paymentTypeAmount;
                    }

                }
                this.mPaymentTotals[ColumnNumber] = this.mPaymentTotals[ColumnNumber] + totalRowAmount;
                ColumnNumber++;
                this.mExcelView.setRowFontBold(this.mRow);
                this.mExcelView.setCellValue(this.mRow, this.mCol, totalRowAmount);
                this.mRow++;
            }
        }

        /// <summary>
        /// Same flow for active expense types, filtered by ExpenseTypeID and accumulated in
        /// mExpenseTotals.
        /// </summary>
        private async Task printExpenseTypesPerDay(DateTime pDate)
        {
            int ColumnNumber = 0;
            string expenseTypeCriteria = "";
            decimal expenseTypeAmount = 0,
            totalRowAmount = 0;

            if (GarletorCache.ExpenseTypes != null)
            {
                foreach (GarletorExpenseTypeModel expense in GarletorCache.ExpenseTypes)
                {
                    if (expense.IsActive == true)
                    {
                        expenseTypeCriteria = " AND SdTransactions.ExpenseTypeID = " + expense.ExpenseTypeID.ToString();
                        expenseTypeAmount = await this.getEffectiveInvDateAmount(pDate, pDate, this.mIsCancelled, false, expenseTypeCriteria);
                        this.mExcelView.setColAlignment(this.mCol, XLDrawingHorizontalAlignment.Right);
                        this.mExcelView.setCellValue(this.mRow, this.mCol, expenseTypeAmount);
                        this.mRow++;
                        this.mExpenseTotals[ColumnNumber] = this.mExpenseTotals[ColumnNumber] + expenseTypeAmount;
                        ColumnNumber++;
                        totalRowAmount = totalRowAmount + expenseTypeAmount;
                    }

                }
                // Last slot, the "Total Expenses" row. This group is written last, so no separator
                // row follows it.
                this.mExpenseTotals[ColumnNumber] = this.mExpenseTotals[ColumnNumber] + totalRowAmount;
                this.mExcelView.setRowFontBold(this.mRow);
                this.mExcelView.setColAlignment(this.mCol, XLDrawingHorizontalAlignment.Right);
                this.mExcelView.setCellValue(this.mRow, this.mCol, totalRowAmount);
                this.mRow++;
            }
        }
    }
}
