/*
 * Builds a spreadsheet of invoiced transaction amounts for each day in a date range. The amounts
 * are broken down by active product type, levy, payment type and expense type, and the sheet is
 * then handed to the report converter. Column 1 holds the category names, each later column holds
 * one day, and a final column holds the period totals. Every writer shares the mRow and mCol
 * cursor, and the header and per-day methods walk the same cached lists with the same IsActive
 * filter, so their rows line up. Each amount comes from a SUM query, and the per-day methods add
 * into totals arrays that the final column reads.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Infrastructure.Common.Models;
using ClosedXML.Excel;
using Infrastructure.Common.Structs;
using TorteBex.ReportConverter;
using static TorteBex.HelperClass;
using System.Data;
using BelraBex;
using static DatabaseHandlers.DatabaseHandler;

namespace TorteBex.Invoices
{
    public class InvoicesByProdType
    {
        /// <summary>
        /// Write cursor shared by every print method. Each writer moves mRow down once per cell it
        /// fills, while the report method resets mRow to the top row and moves mCol one column
        /// right per day.
        /// </summary>
        int mCol = 1, mRow = 1;
        private ClosedXML mExcelView;
        /// <summary>
        /// Passed to every query as the IsCancelled filter. The report method sets it to false, so
        /// only invoices not marked cancelled are summed.
        /// </summary>
        private bool mIsCancelled;
        private DateTime mStartDate, mEndDate;
        /// <summary>
        /// Picks the date column the queries filter on: IssueDate when true, DateCreated when
        /// false.
        /// </summary>
        private bool mByEffective;

        /// <summary>
        /// Running totals across all days, with one slot per active entry of the matching cache
        /// plus a last slot for the section total. For example, three active levies give a length
        /// of four: indices 0 to 2 hold the levies and index 3 holds Total Levies. An array stays
        /// null when its cache is null.
        /// </summary>
        private decimal[] mProductTypeTotals;
        private decimal[] mLeviesTotals;
        private decimal[] mPaymentTotals;
        private decimal[] mExpenseTotals;

        /// <summary>
        /// Lays out the sheet in three passes: the name column, one column per day from pStartDate
        /// to pEndDate inclusive, then a totals column. The dates are compared as passed, time
        /// parts included, so a start later than the end yields no day columns and only the totals
        /// column.
        /// </summary>
        public async Task<ReportModel> GetInvoicesByProdTypeReport(DateTime pStartDate, DateTime pEndDate, bool pByEffective)
        {
            mExcelView = new ClosedXML("Daily Invoices (by Category)");
            mStartDate = pStartDate;
            mEndDate = pEndDate;
            mByEffective = pByEffective;

            DateTime lDate = mStartDate;
            //Array for product totals
            if (GarletorCache.ProductTypes != null)
            { 
                int lSum = GarletorCache.ProductTypes.Where(ProdT => ProdT.IsActive).ToList().Count;
                // The +1 leaves room for the section total that each per-day method adds after the
                // per-type slots.
                mProductTypeTotals = new decimal[lSum + 1];
            }

            //Array for Levy totals
            if(GarletorCache.Levies != null)
            {
                int lSum = GarletorCache.Levies.Where(L => L.mIsActive).ToList().Count;
                mLeviesTotals = new decimal[lSum + 1];
            }

            //Array for payment type totals
            if(GarletorCache.PaymentTypes != null)
            { 
                int lSum = GarletorCache.PaymentTypes.Where(L => L.IsActive).ToList().Count;
                mPaymentTotals = new decimal[lSum + 1];
            }

            //Array for expense type totals
            if (GarletorCache.ExpenseTypes != null)
            {
                int lSum = GarletorCache.ExpenseTypes.Where(L => L.IsActive).ToList().Count;
                mExpenseTotals = new decimal[lSum + 1];
            }

            List<string> description = new List<string>
            {
                "This report lists all invoiced transactions for the period selected.",
                "The effective date or capture date can be used as the selection criteria.",
                "The effective date is the date that appears on the invoice. It is set as the creation date unless altered.",
                "The report displays all days within the period and a total per category of all categories that appear on the invoice.",
                "A total for all Sales (charges) Expenses and Payments for each day is produced.",
            };

            // The top row holds the dates, and the headers start one row below it. This keeps each
            // name level with the amounts that the per-day methods write under their date cell.
            int topRow = mRow;
            mIsCancelled = false;
            mRow++;
            printProductTypesPerDayHeader();
            // Each mRow++ between sections leaves one blank separator row. The day loop and the
            // totals column repeat the same skips so every row still matches its name.
            mRow++;
            printLevyPerDayHeader();
            mRow++;
            printPaymentTypesPerDayHeader();
            mRow++;
            printExpenseTypesPerDayHeader();

            // Rewinds to the top row and moves to the first day column.
            mRow = topRow;
            mCol = 2;
           
            mExcelView.addRowToColumnHeadersRange(topRow);
            mExcelView.setRowFontBold(topRow);
            mExcelView.setColFontBold(1);
            mExcelView.setColFormat(1, "@");
            mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Center);
            mExcelView.setColWidth(1, 19);


            // One pass per day: the date cell, then the four sections down the same rows as the
            // headers, then back to the top row and one column right. For a three-day range the
            // days fill columns 2 to 4 and the totals land in column 5.
            while (lDate <= mEndDate)
            {
                mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Center);
                mExcelView.setColWidth(mCol, 12);
                mExcelView.setColFormat(mCol, mExcelView.getCurrencyFormat());
                printPerDayDate(lDate);

                await printProductTypesPerDay(lDate);
                mRow++;

                await printLevyPerDay(lDate);
                mRow++;

                await printPaymentTypesPerDay(lDate);
                mRow++;

                await printExpenseTypesPerDay(lDate);

                mRow = topRow;
                mCol++;
                lDate = lDate.AddDays(1);
            }

            // After the loop mCol is one past the last day column, and that column becomes the
            // Totals column.
            mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Center);
            mExcelView.setColWidth(mCol, 12);
            mExcelView.setColFontBold(mCol);
            mExcelView.setColFormat(mCol, mExcelView.getCurrencyFormat());

            mExcelView.setCellValue(mRow, mCol, "Totals");
            mRow++;
            if (mProductTypeTotals != null && mProductTypeTotals.Length > 0)
            {
                for (int i = 0; i < mProductTypeTotals.Length; i++)
                {
                    // A zero total deletes the whole row, including its name and every day's cell.
                    // mRow is not advanced, so the next total goes to the same row number, which
                    // relies on the rows below having moved up. A section's own total row is
                    // removed the same way if its sum is zero.
                    if (mProductTypeTotals[i] == 0)
                    {
                        mExcelView.DeleteRow(mRow);
                    }
                    else
                    {
                        mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Center);
                        mExcelView.setCellValue(mRow, mCol, mProductTypeTotals[i]);
                        mRow++;
                    }
                }
            }

            if (mLeviesTotals != null && mLeviesTotals.Length > 0)
            {
                // Steps over the blank separator row left between sections in the name column.
                mRow++;
                for (int i = 0; i < mLeviesTotals.Length; i++)
                {
                    if (mLeviesTotals[i] == 0)
                    {
                        mExcelView.DeleteRow(mRow);
                    }
                    else
                    {
                        mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Center);
                        mExcelView.setCellValue(mRow, mCol, mLeviesTotals[i]);
                        mRow++;
                    }
                }
            }

            if (mPaymentTotals != null && mPaymentTotals.Length > 0)
            {
                mRow++;
                for (int i = 0; i < mPaymentTotals.Length; i++)
                {
                    if (mPaymentTotals[i] == 0)
                    {
                        mExcelView.DeleteRow(mRow);
                    }
                    else
                    {
                        mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Center);
                        mExcelView.setCellValue(mRow, mCol, mPaymentTotals[i]);
                        mRow++;
                    }
                }
            }

            if (mExpenseTotals != null && mExpenseTotals.Length > 0)
            {
                mRow++;
                for (int i = 0; i < mExpenseTotals.Length; i++)
                {
                    if (mExpenseTotals[i] == 0)
                    {
                        mExcelView.DeleteRow(mRow);
                    }
                    else
                    {
                        mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Center);
                        mExcelView.setCellValue(mRow, mCol, mExpenseTotals[i]);
                        mRow++;
                    }
                }
            }

            // The finished sheet, its title, the description lines and the requested range go to
            // the converter, which builds the returned ReportModel.
            return ReportConverter.Converter.ConvertFromExcel(mExcelView, "Daily Invoices (by Category)", description, pStartDate, pEndDate);
        }

        /// <summary>
        /// Writes one day's product type cells. For each active type, every cached product with
        /// that ProductTypeID is queried on its own and the results are summed, so a type with five
        /// products costs five queries. The slot index i counts only active types, which matches
        /// the array built at report start.
        /// </summary>
        private async Task printProductTypesPerDay(DateTime pDate)
        {
            int i = 0;
            string lWhere = "";

            decimal lAmount = 0;
            decimal totalRowAmount = 0, productTypeAmount = 0;
            if (GarletorCache.ProductTypes != null)
            { 
                foreach (BrameviaProductTypeModel ProdT in GarletorCache.ProductTypes)
                {
                    if (ProdT.IsActive == true)
                    {
                        productTypeAmount = 0;
                        foreach (BrameviaProductModel Prod in GarletorCache.Products)
                        {
                            if (ProdT.ProductTypeID == Prod.ProductTypeID)
                            {
                                lWhere = " AND SdTransactions.ProductID = " + Prod.ProductID.ToString();
                                lAmount = await getEffectiveInvDateAmount(pDate, pDate, mIsCancelled, false, lWhere);
                                productTypeAmount += lAmount;
                                totalRowAmount += lAmount;
                            }
                        }


                        mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Center);
                        mExcelView.setCellValue(mRow, mCol, productTypeAmount);
                        mRow++;


                        mProductTypeTotals[i] += productTypeAmount; //Adds to the specific product type total
                        i++;

                    }
                }
                // At this point i equals the number of active types, which is the extra slot
                // reserved for the section total. The total row is bold and sits level with the
                // Total Products header.
                mProductTypeTotals[i] += totalRowAmount; //At the end of the array is the total
                i++;
                mExcelView.setRowFontBold(mRow);
                mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Center);
                mExcelView.setCellValue(mRow, mCol, totalRowAmount);
                mRow++;
            }

        }

        /// <summary>
        /// Follows the product section's pattern but makes one query per active levy, filtered on
        /// its LevyID. Each levy amount is both written and added to its slot, and the day's
        /// running total goes into the last slot.
        /// </summary>
        private async Task printLevyPerDay(DateTime pDate)
        {

            int i = 0;
            string lWhere = "";

            decimal lAmount = 0, totalRowAmount = 0;
            if (GarletorCache.Levies != null)
            {
                foreach (LevyInfo Levy in GarletorCache.Levies)
                {
                    if (Levy.mIsActive == true)
                    {

                        lWhere = " AND SdTransactions.LevyID = " + Levy.mLevyID.ToString();
                        lAmount = await getEffectiveInvDateAmount(pDate, pDate, mIsCancelled, false, lWhere);

                        mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Center);
                        mExcelView.setCellValue(mRow, mCol, lAmount);
                        mRow++;

                        mLeviesTotals[i] += lAmount; //Adds to the specific Levy type total
                        i++;
                        totalRowAmount += lAmount;

                    }
                }
                mLeviesTotals[i] += totalRowAmount; //At the end of the array is the total
                i++;
                mExcelView.setRowFontBold(mRow);
                mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Center);
                mExcelView.setCellValue(mRow, mCol, totalRowAmount);
                mRow++;
            }
        }

        /// <summary>
        /// Payment types follow the levy pattern, filtering the transactions on PaymentTypeID.
        /// </summary>
        private async Task printPaymentTypesPerDay(DateTime pDate)
        {

            int i = 0;
            string lWhere = "";

            decimal lAmount = 0, totalRowAmount = 0;
            if (GarletorCache.PaymentTypes != null)
            {
                foreach (GarletorPaymentTypeModel PayT in GarletorCache.PaymentTypes)
                {
                    if (PayT.IsActive == true)
                    {

                        lWhere = " AND SdTransactions.PaymentTypeID = " + PayT.PaymentTypeID.ToString();
                        lAmount = await getEffectiveInvDateAmount(pDate, pDate, mIsCancelled, false, lWhere);

                        mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Center);
                        mExcelView.setCellValue(mRow, mCol, lAmount);
                        mRow++;

                        mPaymentTotals[i] += lAmount; //Adds to the specific Payment type total
                        i++;
                        totalRowAmount += lAmount;

                    }
                }
                mPaymentTotals[i] += totalRowAmount; //At the end of the array is the total
                i++;
                mExcelView.setRowFontBold(mRow);
                mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Center);
                mExcelView.setCellValue(mRow, mCol, totalRowAmount);
                mRow++;
            }
        }

        /// <summary>
        /// Expense types follow the same pattern, filtering on ExpenseTypeID. This is the last
        /// section, so no separator row follows it.
        /// </summary>
        private async Task printExpenseTypesPerDay(DateTime pDate)
        {

            int i = 0;
            string lWhere = "";

            decimal lAmount = 0, totalRowAmount = 0;
            if (GarletorCache.ExpenseTypes != null)
            {
                foreach (GarletorExpenseTypeModel ExpT in GarletorCache.ExpenseTypes)
                {
                    if (ExpT.IsActive == true)
                    {

                        lWhere = " AND SdTransactions.ExpenseTypeID = " + ExpT.ExpenseTypeID.ToString();
                        lAmount = await getEffectiveInvDateAmount(pDate, pDate, mIsCancelled, false, lWhere);

                        mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Center);
                        mExcelView.setCellValue(mRow, mCol, lAmount);
                        mRow++;

                        mExpenseTotals[i] += lAmount; //Adds to the specific Expense type total
                        i++;
                        totalRowAmount += lAmount;

                    }
                }
                mExpenseTotals[i] += totalRowAmount; //At the end of the array is the total
                mExcelView.setRowFontBold(mRow);
                mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Center);
                mExcelView.setCellValue(mRow, mCol, totalRowAmount);
                mRow++;
            }
        }


        private async Task<decimal> getEffectiveInvDateAmount(DateTime pStartDate, DateTime pEndDate, bool pIsCancelled, bool pIsReversed, string pWhere)
        {
            decimal lAmount = 0;
            string lSqlWhere = "";
            // The filtered date column is chosen once per report run through mByEffective, so
            // every cell in the sheet uses the same date basis.
            if (mByEffective == true)
            {
                lSqlWhere = " AND SdInvoices.IssueDate "  +
                    " >=@StartDate AND SdInvoices.IssueDate " +
                    " <=@EndDate ";
            }
            else
            {
                lSqlWhere = " AND SdInvoices.DateCreated " +
                    " >=@StartDate AND SdInvoices.DateCreated " +
                    " <=@EndDate ";
            }

            try
            {
                string sql = "SELECT SUM(SdTransactions.Amount) " +
                             "FROM SdTransactions WITH (NOLOCK) " +
                             " INNER JOIN SxInvoiceTransaction WITH (NOLOCK) ON SxInvoiceTransaction.TransactionID = SdTransactions.TransactionID " +
                             "INNER JOIN SdInvoices WITH (NOLOCK) ON SdInvoices.InvoiceID         = SxInvoiceTransaction.InvoiceID " +
                             "WHERE SdInvoices.IsCancelled =  " + SQLBoolean(pIsCancelled) +
                             lSqlWhere + pWhere;

                List<DBParam> lParams = new List<DBParam>();
                DBParam lStartDate = new DBParam();
                lStartDate.Name = "@StartDate";
                lStartDate.DBType = DbType.DateTime;
                lStartDate.Value = pStartDate.Date;
                lParams.Add(lStartDate);

                DBParam lEndDate = new DBParam();
                lEndDate.Name = "@EndDate";
                lEndDate.DBType = DbType.DateTime;
                // Stretches the end to the last second of its day. For a day D the window runs
                // from D 00:00:00 to D 23:59:59, so transactions at any time that day are
                // included. The per-day callers pass the same date as both start and end.
                lEndDate.Value = pEndDate.Date.AddDays(1).AddSeconds(-1);
                lParams.Add(lEndDate);

                // SUM without GROUP BY returns a single row, so the loop reads that one value. If
                // no row comes back, lAmount stays 0.
                DataTable dt = GetDataSetTable(await HelperClass.GetDataSet2(sql, lParams));
                foreach (DataRow dr in dt.Rows)
                {
                    lAmount = BelraBex.DBUtils.SQLObjectGetDecimal(dr[0]);
                }
            }
            catch (Exception ex)
            {
                // Rethrows the failure with the same message and keeps the original exception as
                // the inner exception.
                throw new Exception(ex.Message, ex);
            }
            return lAmount;
        }

        /// <summary>
        /// Writes the active product type names down the current column in cache order, followed by
        /// a Total Products row. This order and filter must match printProductTypesPerDay so each
        /// name lines up with its amounts.
        /// </summary>
        private void printProductTypesPerDayHeader()
        {
            if (GarletorCache.ProductTypes != null)
            {
                foreach (BrameviaProductTypeModel ProdT in GarletorCache.ProductTypes)
                {
                    if (ProdT.IsActive == true)
                    {
                        mExcelView.setCellValue(mRow, mCol, ProdT.Name);
                        mRow++;
                    }
                }
                mExcelView.setCellValue(mRow, mCol, "Total Products");
                mRow++;
            }
        }

        /// <summary>
        /// Writes levy names in the same order and with the same filter as printLevyPerDay, ending
        /// with Total Levies.
        /// </summary>
        private void printLevyPerDayHeader()
        {
            if (GarletorCache.Levies != null)
            {
                foreach (LevyInfo Levy in GarletorCache.Levies)
                {
                    if (Levy.mIsActive == true)
                    {
                        mExcelView.setCellValue(mRow, mCol, Levy.mName);
                        mRow++;
                    }
                }
                mExcelView.setCellValue(mRow, mCol, "Total Levies");
                mRow++;
            }
        }

        /// <summary>
        /// Writes payment type names matching printPaymentTypesPerDay row for row, ending with
        /// Total Payments.
        /// </summary>
        private void printPaymentTypesPerDayHeader()
        {
            if (GarletorCache.PaymentTypes != null)
            {
                foreach (GarletorPaymentTypeModel PayT in GarletorCache.PaymentTypes)
                {
                    if (PayT.IsActive == true)
                    {
                        mExcelView.setCellValue(mRow, mCol, PayT.Name);
                        mRow++;
                    }
                }
                mExcelView.setCellValue(mRow, mCol, "Total Payments");
                mRow++;
            }
        }

        /// <summary>
        /// Writes expense type names matching printExpenseTypesPerDay row for row, ending with the
        /// expenses total label.
        /// </summary>
        private void printExpenseTypesPerDayHeader()
        {
            if (GarletorCache.ExpenseTypes != null)
            {
                foreach (GarletorExpenseTypeModel ExpT in GarletorCache.ExpenseTypes)
                {
                    if (ExpT.IsActive == true)
                    {
                        mExcelView.setCellValue(mRow, mCol, ExpT.Name);
                        mRow++;
                    }
                }
                mExcelView.setCellValue(mRow, mCol, "Total Expenses ");
                mRow++;
            }
        }

        /// <summary>
        /// Fills the top cell of a day column and moves down one row, so the amounts that follow
        /// start level with the first header name.
        /// </summary>
        private void printPerDayDate(DateTime pDate)
        {

            mExcelView.setCellFormat(mRow, mCol, "dd/MM/yyyy");
            mExcelView.setCellValue(mRow, mCol, pDate.ToString());
            mRow++;
        }

    }

}
