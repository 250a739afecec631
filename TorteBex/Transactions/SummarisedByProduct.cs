/*
 * Builds an income report for the active venue over a user-given start and end date, then hands
 * the worksheet to Converter.ConvertFromExcel. GetSummarisedByProductReport stores the dates in
 * fields and calls the section writers in a fixed order: column header, products, levies, payment
 * types, expenses, deposits applied, deposits received and in-house reservation totals. Each
 * section sums SdTransactions through getTaxAmount, which picks its date column from three flag
 * fields. The bank-date and effective-date wrappers switch those flags for one call and then
 * restore them. All writers share the mRow and mCol cursor, so each must leave mRow on the next
 * free row for the section after it.
 */
using System;
using System.Collections.Generic;
using System.Data;
using ClosedXML.Excel;
using DatabaseHandlers;
using Infrastructure.Common.Models;
using Infrastructure.Common.Structs;
using TorteBex.ReportConverter;
using BelraBex;
using Infrastructure.Common.Enums;

namespace TorteBex.Transactions
{
    /// <summary>
    /// Holds the state of one report: the worksheet, the write cursor, the date-column flags and
    /// the chosen period. The report method sets these fields and the section writers read them.
    /// </summary>
    public class SummarisedByProduct
    {
        /// <summary>
        /// Created anew by each GetSummarisedByProductReport call, and every print method writes
        /// into it.
        /// </summary>
        private ClosedXML mExcelView;

        /// <summary>
        /// One-based write cursor shared by every section. mCol is reset to 1 before each row. mRow
        /// is set only here and only ever increases, so a report starts at row 1 only on the first
        /// call on an instance.
        /// </summary>
        int mCol = 1, mRow = 1;

        /// <summary>
        /// getTaxAmount checks these flags in the order effective, capture, bank and filters on the
        /// first one that is true. Only the two wrapper methods change them, and they put the old
        /// values back afterwards.
        /// </summary>
        bool mIsByEffectiveDate = true;
        bool mIsByCaptureDate = false;
        bool mIsByBankDate = false;

        /// <summary>
        /// Set by the report method before any section runs and read by every section instead of
        /// being passed in.
        /// </summary>
        DateTime mStartDate, mEndDate;

        /// <summary>
        /// Writes every section into a new worksheet in order and returns the converted model. The
        /// two strings in lParams are descriptive text passed through to the converter.
        /// </summary>
        public ReportModel GetSummarisedByProductReport(DateTime pStartDate, DateTime pEndDate)
        {
            mExcelView = new ClosedXML("Income per Product Type");
            mStartDate = pStartDate;
            mEndDate = pEndDate;
            var lParams = new List<string>()
            {
                "This report generates a list of all departmental income values  for products between and including the user specified time period.", "The report is summarised by products and includes Levies, Payments, Expenses and Deposits Applied and Received."
            };

            // Sets columns 1 to 4 to font size 8. printTaxHeader repeats this for columns 1 to 5,
            // which also covers the Amount column.
            for (int i = 1; i <= 4; i++)
                mExcelView.setColFontSize(i, 8);

            // The header must come first because it fills the current row (row 1 on a fresh
            // instance) and registers it as the column-header range. Each later section starts on
            // the row the previous one left in mRow.
            printTaxHeader();
            // An empty filter means each section applies only its own per-item condition.
            printProducts("");
            printLevies("");
            printPaymentTypes("");
            printExpenses("");

            // Deposits applied are filtered by the current flags, which is the effective date by
            // default. Deposits received are always filtered by bank date.
            printDepositsApplied();
            printDepositsReceived();
            // The in-house totals use only the end date and have no lower date bound.
            printInhouseDebtors();

            return Converter.ConvertFromExcel(mExcelView, "Summarised by Product", lParams, pStartDate, pEndDate);
        }

        /// <summary>
        /// Sums amount, the five tax columns and quantity over SdTransactions for the period, the
        /// active venue and the extra filter. It returns quantity, the amount without tax, the
        /// total tax and the amount with tax through out parameters in that order. Callers must
        /// pass their out variables in the same order.
        /// </summary>
        void getTaxAmount(DateTime pStartDate, DateTime pEndDate, string pWhereStr,
            out int quantity, out decimal amountExcl, out decimal tax, out decimal amountInc)
        {
            // Adjust NextDate &&   explicitly express time

            var lNextDate = pEndDate.Date.AddDays(1);
            // Moves the end to the last second of its day. For example, an end at 14:30 becomes
            // 23:59:59 on the same day, so the <= comparison takes in the whole end day. Only this
            // local copy is changed.
            pEndDate = lNextDate.AddSeconds(-1);

            string lSqlString;

            // Zeroed first so that a query returning no rows still leaves defined results.
            quantity = 0;
            amountExcl = tax = amountInc = decimal.Zero;

            try
            {
                // An aggregate with no GROUP BY returns exactly one row even when nothing matches,
                // with NULL sums in that case. The LEFT OUTER JOIN keeps transactions that have no
                // matching product.
                lSqlString = "SELECT SUM(SdTransactions.Amount),SUM(SdTransactions.Tax1)," +
                             "SUM(SdTransactions.Tax2),SUM(SdTransactions.Tax3),SUM(SdTransactions.Tax4)," +
                             "SUM(SdTransactions.Tax5),SUM(SdTransactions.Quantity) " +
                             "FROM SdTransactions WITH (NOLOCK) LEFT OUTER JOIN SdlProducts " +
                             "WITH (NOLOCK) ON SdTransactions.ProductID = SdlProducts.ProductID WHERE";

                // The date column comes from the first true flag, so the wrappers must set exactly
                // the one they want.
                if (mIsByEffectiveDate)
                    lSqlString += " SdTransactions.DateEffective >= @StartDate AND SdTransactions.DateEffective <= @EndDate";
                else if (mIsByCaptureDate)
                    lSqlString += " SdTransactions.DateCreated >= @StartDate AND SdTransactions.DateCreated <= @EndDate";
                else if (mIsByBankDate)
                    lSqlString += " SdTransactions.BankDate >= @StartDate AND SdTransactions.BankDate <= @EndDate";

                // Cancelled transactions are excluded. pWhereStr is appended as written, so it
                // must be empty or begin with " AND ". Every caller builds it that way.
                lSqlString += " AND SdTransactions.Cancel_TransactionID IS NULL " +
                              "AND SdTransactions.VenueID=" + SdlCache.ActiveVenue.VenueID.ToString()
                              + " " + pWhereStr;


                // The two dates are sent as typed parameters rather than concatenated into the
                // SQL.
                var lParameters = new List<DBParam>();
                // add start and date end parameters to parameter list
                var lParam = new DBParam();
                lParam.Name = "@StartDate";
                lParam.DBType = DbType.DateTime;
                // The start is cut to midnight, so the whole start day is included.
                lParam.Value = pStartDate.Date;             //date only;
                lParameters.Add(lParam);

                lParam = new DBParam();
                lParam.Name = "@EndDate";
                lParam.DBType = DbType.DateTime;
                lParam.Value = pEndDate;             //date with time
                lParameters.Add(lParam);

                // Blocks on the task's Result until the query finishes.
                var lDs = HelperClass.GetDataSet2(lSqlString, lParameters).Result;

                DataTable lTable = HelperClass.GetDataSetTable(lDs);
                foreach (DataRow lRow in lTable.Rows)
                {
                    // The tax-exclusive amount is derived, not read from the database. For
                    // example, an amount of 115 with Tax1 of 10, Tax2 of 5 and the other taxes 0
                    // gives tax 15 and an exclusive amount of 100.
                    amountInc = lRow[0].SQLObjectGetDecimal();
                    tax = lRow[1].SQLObjectGetDecimal();
                    tax += (lRow[2].SQLObjectGetDecimal());
                    tax += (lRow[3].SQLObjectGetDecimal());
                    tax += (lRow[4].SQLObjectGetDecimal());
                    tax += (lRow[5].SQLObjectGetDecimal());
                    amountExcl = amountInc - tax;
                    // When SQLObjectGetId reports -1 for the quantity sum, the quantity is taken
                    // as 0. Otherwise it is converted to an int.
                    quantity = lRow[6].SQLObjectGetId() == -1 ? 0 : Convert.ToInt32(lRow[6]);
                }
            }
            catch (Exception e)
            {
                // Rethrows with the same message and keeps the original as the InnerException.
                throw new Exception(e.Message, e);
            }
        }

        /// <summary>
        /// Runs one query per product and writes a row for each product with a positive quantity,
        /// followed by a bold total row. The columns line up with printTaxHeader: name, Qty,
        /// Excluding Tax, Tax, Amount.
        /// </summary>
        void printProducts(string pWhereStr)
        {
            string lWhereStr = "";
            int lQty, lTotQty = 0;
            decimal lAmount, lAmountO, lTax;

            // The guard tests ProductTypes while the loop reads Products. When ProductTypes is
            // null the section writes nothing, not even its total row.
            if (SdlCache.ProductTypes != null) // No product types then lets get out of here
            {
                mCol = 1;
                decimal lTotalAmount = 0, lTotalTax = 0, lTotalAmountInc = 0;

                foreach (var lProduct in SdlCache.Products)
                {
                    // Adds the product condition to the caller's filter, which the report passes
                    // empty.
                    lWhereStr = pWhereStr + " AND SdTransactions.ProductID = " + lProduct.ProductID.ToString();

                    getTaxAmount(mStartDate, mEndDate, lWhereStr, out lQty, out lAmount, out lTax, out lAmountO);

                    // Products with a zero or negative quantity get no row, and they add nothing
                    // to the totals.
                    if (lQty > 0)
                    {
                        // Accommodation products show their description after the name to tell
                        // units apart.
                        if (SdhProduct.IsAccommodation(lProduct.ProductID))
                            mExcelView.setCellValue(mRow, mCol++, lProduct.Name + " - " + lProduct.Description);
                        else
                            mExcelView.setCellValue(mRow, mCol++, lProduct.Name);

                        // Alignment is set on the cell before mCol advances, so it applies to the
                        // cell that the value goes into.
                        mExcelView.setCellAlignment(mRow, mCol, XLDrawingHorizontalAlignment.Center);
                        mExcelView.setCellValue(mRow, mCol++, lQty);

                        mExcelView.setCellAlignment(mRow, mCol, XLDrawingHorizontalAlignment.Right);
                        mExcelView.setCellValue(mRow, mCol++, lAmount);

                        mExcelView.setCellAlignment(mRow, mCol, XLDrawingHorizontalAlignment.Right);
                        mExcelView.setCellValue(mRow, mCol++, lTax);

                        mExcelView.setCellAlignment(mRow, mCol, XLDrawingHorizontalAlignment.Right);
                        mExcelView.setCellValue(mRow, mCol++, lAmountO);

                        // The totals count only rows that were written, so the total row always
                        // equals the sum of the rows above it.
                        lTotalAmount += lAmount;
                        lTotalTax += lTax;
                        lTotalAmountInc += lAmountO;
                        lTotQty += lQty;
                        // Moves the cursor back to column 1 of the next row. The total row below
                        // relies on mCol being 1.
                        mCol = 1;
                        mRow++;
                    }
                }
                // mCol is 1 here, either from the reset above the loop or from the last detail
                // row.
                mExcelView.setRowFontBold(mRow);
                mExcelView.setCellValue(mRow, mCol++, "Total of Products");
                mExcelView.setCellAlignment(mRow, mCol, XLDrawingHorizontalAlignment.Center);
                mExcelView.setCellValue(mRow, mCol++, lTotQty);
                mExcelView.setCellAlignment(mRow, mCol, XLDrawingHorizontalAlignment.Right);
                mExcelView.setCellValue(mRow, mCol++, lTotalAmount);
                mExcelView.setCellAlignment(mRow, mCol, XLDrawingHorizontalAlignment.Right);
                mExcelView.setCellValue(mRow, mCol++, lTotalTax);
                mExcelView.setCellAlignment(mRow, mCol, XLDrawingHorizontalAlignment.Right);
                mExcelView.setCellValue(mRow, mCol++, lTotalAmountInc);
                // Two increments leave one blank row before the next section.
                mRow++;
                mRow++;
            }
        }

        /// <summary>
        /// Works like printProducts but is keyed by LevyID. A levy gets a row whenever its quantity
        /// is non-zero, so negative quantities are shown and counted.
        /// </summary>
        void printLevies(string pWhereStr)
        {
            var lWhereStr = "";
            int lQty;

            decimal lAmount, lAmountO, lTax;

            int lTotQty = 0;

            // When Levies is null the whole section, including its total, is skipped.
            if (SdlCache.Levies != null) // No Levies then lets get out of here
            {
                mCol = 1;
                decimal lTotalAmount = 0, lTotalTax = 0, lTotalAmountInc = 0;

                foreach (var lLevy in SdlCache.Levies)
                {
                    lWhereStr = pWhereStr + " AND SdTransactions.LevyID = " + lLevy.mLevyID.ToString();

                    getTaxAmount(mStartDate, mEndDate, lWhereStr, out lQty, out lAmount, out lTax, out lAmountO);

                    // Unlike products, the test is != 0, so a levy whose net quantity is negative
                    // still appears.
                    if (lQty != 0)
                    {
                        mExcelView.setCellValue(mRow, mCol++, lLevy.mName);
                        mExcelView.setCellAlignment(mRow, mCol, XLDrawingHorizontalAlignment.Center);
                        mExcelView.setCellValue(mRow, mCol++, lQty);

                        mExcelView.setCellAlignment(mRow, mCol, XLDrawingHorizontalAlignment.Right);
                        mExcelView.setCellValue(mRow, mCol++, lAmount);

                        mExcelView.setCellAlignment(mRow, mCol, XLDrawingHorizontalAlignment.Right);
                        mExcelView.setCellValue(mRow, mCol++, lTax);

                        mExcelView.setCellAlignment(mRow, mCol, XLDrawingHorizontalAlignment.Right);
                        mExcelView.setCellValue(mRow, mCol++, lAmountO);

                        lTotalAmount += lAmount;
                        lTotalTax += lTax;
                        lTotalAmountInc += lAmountO;
                        lTotQty += lQty;
                        mCol = 1;
                        mRow++;
                    }
                }
                mExcelView.setRowFontBold(mRow);
                mExcelView.setCellValue(mRow, mCol++, "Total Levies");
                mExcelView.setCellAlignment(mRow, mCol, XLDrawingHorizontalAlignment.Center);
                mExcelView.setCellValue(mRow, mCol++, lTotQty);
                mExcelView.setCellAlignment(mRow, mCol, XLDrawingHorizontalAlignment.Right);
                mExcelView.setCellValue(mRow, mCol++, lTotalAmount);
                mExcelView.setCellAlignment(mRow, mCol, XLDrawingHorizontalAlignment.Right);
                mExcelView.setCellValue(mRow, mCol++, lTotalTax);
                mExcelView.setCellAlignment(mRow, mCol, XLDrawingHorizontalAlignment.Right);
                mExcelView.setCellValue(mRow, mCol++, lTotalAmountInc);
                mRow++;
                mRow++;
            }
        }

        /// <summary>
        /// The default overload ignores the flags and filters payments by bank date.
        /// </summary>
        void printPaymentTypes(string pWhereStr)
        {
            printPaymentTypes(pWhereStr, false);
        }

        /// <summary>
        /// Writes one row per payment type with a non-zero quantity, then a bold total.
        /// useSelectedDate true filters by the flag-selected date column; false filters by bank
        /// date.
        /// </summary>
        private void printPaymentTypes(string pWhereStr, bool useSelectedDate)
        {
            var lWhereStr = "";
            int lQty;

            decimal lAmount, lAmountO, lTax;

            int lTotQty = 0;

            if (SdlCache.PaymentTypes != null) // No PaymentTypes then lets get out of here
            {
                mCol = 1;
                decimal lTotalAmount = 0, lTotalTax = 0, lTotalAmountInc = 0;

                foreach (var lPayment in SdlCache.PaymentTypes)
                {
                    lWhereStr = pWhereStr + " AND SdTransactions.PaymentTypeID = " + lPayment.PaymentTypeID.ToString();

                    // The two branches differ only in which date column the query filters on.
                    if (useSelectedDate)
                    {
                        getTaxAmount(mStartDate, mEndDate, lWhereStr, out lQty, out lAmount, out lTax, out lAmountO);
                    }
                    else
                    {
                        getBankDateTaxAmount(mStartDate, mEndDate, lWhereStr, out lQty, out lAmount, out lTax, out lAmountO);
                    }
                    if (lQty != 0)
                    {
                        mExcelView.setCellValue(mRow, mCol++, lPayment.Name);
                        mExcelView.setCellAlignment(mRow, mCol, XLDrawingHorizontalAlignment.Center);
                        mExcelView.setCellValue(mRow, mCol++, lQty);

                        mExcelView.setCellAlignment(mRow, mCol, XLDrawingHorizontalAlignment.Right);
                        mExcelView.setCellValue(mRow, mCol++, lAmount);

                        mExcelView.setCellAlignment(mRow, mCol, XLDrawingHorizontalAlignment.Right);
                        mExcelView.setCellValue(mRow, mCol++, lTax);

                        mExcelView.setCellAlignment(mRow, mCol, XLDrawingHorizontalAlignment.Right);
                        mExcelView.setCellValue(mRow, mCol++, lAmountO);

                        lTotalAmount += lAmount;
                        lTotalTax += lTax;
                        lTotalAmountInc += lAmountO;
                        lTotQty += lQty;
                        mCol = 1;
                        mRow++;
                    }
                }
                mExcelView.setRowFontBold(mRow);
                mExcelView.setCellValue(mRow, mCol++, "Total Payments");
                mExcelView.setCellAlignment(mRow, mCol, XLDrawingHorizontalAlignment.Center);
                mExcelView.setCellValue(mRow, mCol++, lTotQty);
                mExcelView.setCellAlignment(mRow, mCol, XLDrawingHorizontalAlignment.Right);
                mExcelView.setCellValue(mRow, mCol++, lTotalAmount);
                mExcelView.setCellAlignment(mRow, mCol, XLDrawingHorizontalAlignment.Right);
                mExcelView.setCellValue(mRow, mCol++, lTotalTax);
                mExcelView.setCellAlignment(mRow, mCol, XLDrawingHorizontalAlignment.Right);
                mExcelView.setCellValue(mRow, mCol++, lTotalAmountInc);
                mRow++;
                mRow++;
            }
        }

        /// <summary>
        /// Runs getTaxAmount with only the bank-date flag set, then puts all three flags back. This
        /// lets later sections keep the report's chosen date column.
        /// </summary>
        void getBankDateTaxAmount(DateTime pStartDate, DateTime pEndDate, string pWhereStr,
            out int quantity, out decimal amountExcl, out decimal tax, out decimal amountInc)
        {
            bool useEffective = mIsByEffectiveDate;
            bool useCapture = mIsByCaptureDate;
            bool useBank = mIsByBankDate;

            // All three flags are set because getTaxAmount takes the first true one, and effective
            // date is checked before bank date.
            mIsByEffectiveDate = false;
            mIsByCaptureDate = false;
            mIsByBankDate = true;

            getTaxAmount(pStartDate, pEndDate, pWhereStr, out quantity, out amountExcl, out tax, out amountInc);

            // Restoring the flags here keeps deposits applied, which run after the payments, on
            // the original date column.
            mIsByEffectiveDate = useEffective;
            mIsByCaptureDate = useCapture;
            mIsByBankDate = useBank;
        }

        /// <summary>
        /// The default overload filters expenses by effective date whatever the flags say.
        /// </summary>
        void printExpenses(string pWhereStr)
        {
            printExpenses(pWhereStr, false);
        }

        /// <summary>
        /// Writes one row per expense type with a non-zero amount including tax, then a bold total.
        /// useSelectedDate chooses between the flag-selected column and the effective date.
        /// </summary>
        private void printExpenses(string pWhereStr, bool useSelectedDate)
        {
            var lWhereStr = "";
            int lQty;

            decimal lAmount, lAmountO, lTax;

            int lTotQty = 0;

            if (SdlCache.ExpenseTypes != null) // No ExpenseTypes then lets get out of here
            {
                mCol = 1;
                decimal lTotalAmount = 0, lTotalTax = 0, lTotalAmountInc = 0;

                foreach (var lExpense in SdlCache.ExpenseTypes)
                {
                    lWhereStr = pWhereStr + " AND SdTransactions.ExpenseTypeID = " +
                                lExpense.ExpenseTypeID.ToString();

                    if (useSelectedDate)
                    {
                        getTaxAmount(mStartDate, mEndDate, lWhereStr, out lQty, out lAmount, out lTax, out lAmountO);
                    }
                    else
                    {
                        getDateEffectiveTaxAmount(mStartDate, mEndDate, lWhereStr, out lQty, out lAmount, out lTax,
                            out lAmountO);
                    }
                    // Expenses are filtered on the tax-inclusive amount rather than quantity. A
                    // type whose amounts net to zero is hidden even when its quantity is non-zero.
                    if (lAmountO != 0)
                    {
                        mExcelView.setCellValue(mRow, mCol++, lExpense.Name);
                        mExcelView.setCellAlignment(mRow, mCol, XLDrawingHorizontalAlignment.Center);
                        mExcelView.setCellValue(mRow, mCol++, lQty);

                        mExcelView.setCellAlignment(mRow, mCol, XLDrawingHorizontalAlignment.Right);
                        mExcelView.setCellValue(mRow, mCol++, lAmount);

                        mExcelView.setCellAlignment(mRow, mCol, XLDrawingHorizontalAlignment.Right);
                        mExcelView.setCellValue(mRow, mCol++, lTax);

                        mExcelView.setCellAlignment(mRow, mCol, XLDrawingHorizontalAlignment.Right);
                        mExcelView.setCellValue(mRow, mCol++, lAmountO);

                        lTotalAmount += lAmount;
                        lTotalTax += lTax;
                        lTotalAmountInc += lAmountO;
                        lTotQty += lQty;
                        mCol = 1;
                        mRow++;
                    }
                }
                mExcelView.setRowFontBold(mRow);
                // This label has a trailing space, unlike the other total labels.
                mExcelView.setCellValue(mRow, mCol++, "Total Expenses ");
                mExcelView.setCellAlignment(mRow, mCol, XLDrawingHorizontalAlignment.Center);
                mExcelView.setCellValue(mRow, mCol++, lTotQty);
                mExcelView.setCellAlignment(mRow, mCol, XLDrawingHorizontalAlignment.Right);
                mExcelView.setCellValue(mRow, mCol++, lTotalAmount);
                mExcelView.setCellAlignment(mRow, mCol, XLDrawingHorizontalAlignment.Right);
                mExcelView.setCellValue(mRow, mCol++, lTotalTax);
                mExcelView.setCellAlignment(mRow, mCol, XLDrawingHorizontalAlignment.Right);
                mExcelView.setCellValue(mRow, mCol++, lTotalAmountInc);
                mRow++;
                mRow++;
            }
        }
        /// <summary>
        /// Runs getTaxAmount with only the effective-date flag set, then restores the three flags.
        /// This has the same pattern as getBankDateTaxAmount.
        /// </summary>
        void getDateEffectiveTaxAmount(DateTime pStartDate, DateTime pEndDate, string pWhereStr,
            out int quantity, out decimal amountExcl, out decimal tax, out decimal amountInc)
        {
            bool useEffective = mIsByEffectiveDate;
            bool useCapture = mIsByCaptureDate;
            bool useBank = mIsByBankDate;

            mIsByEffectiveDate = true;
            mIsByCaptureDate = false;
            mIsByBankDate = false;

            getTaxAmount(pStartDate, pEndDate, pWhereStr, out quantity, out amountExcl, out tax, out amountInc);

            mIsByEffectiveDate = useEffective;
            mIsByCaptureDate = useCapture;
            mIsByBankDate = useBank;
        }

        /// <summary>
        /// Writes one bold row of deposit totals over the period, using the flag-selected date
        /// column. There are no detail rows and no separate total.
        /// </summary>
        void printDepositsApplied()
        {
            int qty = 0;
            decimal amountExcl = 0;
            decimal amountIncl = 0;
            decimal taxattributed = 0;

            // The deposit condition comes from SdhTransaction, built for the SdTransactions table,
            // and is prefixed with " AND " as getTaxAmount needs.
            string lWhereStr = " AND " + SdhTransaction.GetIsDepositString("SdTransactions");

            mCol = 1;

            // The out order is quantity, exclusive, tax, inclusive. So amountIncl receives the
            // exclusive sum and amountExcl the inclusive one. Written below, each value lands
            // under the matching header.
            getTaxAmount(mStartDate, mEndDate, lWhereStr, out qty, out amountIncl, out taxattributed, out amountExcl);

            mExcelView.setRowFontBold(mRow);

            mExcelView.setCellValue(mRow, mCol++, "Deposits Applied");

            mExcelView.setCellAlignment(mRow, mCol, XLDrawingHorizontalAlignment.Center);
            mExcelView.setCellValue(mRow, mCol++, qty);

            mExcelView.setCellAlignment(mRow, mCol, XLDrawingHorizontalAlignment.Right);
            mExcelView.setCellValue(mRow, mCol++, amountIncl);

            mExcelView.setCellAlignment(mRow, mCol, XLDrawingHorizontalAlignment.Right);
            mExcelView.setCellValue(mRow, mCol++, taxattributed);

            mExcelView.setCellAlignment(mRow, mCol, XLDrawingHorizontalAlignment.Right);
            mExcelView.setCellValue(mRow, mCol++, amountExcl);

            mRow++;
            mRow++;
        }

        /// <summary>
        /// Same single bold row as deposits applied, but summed by bank date through
        /// getBankDateTaxAmount.
        /// </summary>
        void printDepositsReceived()
        {
            int qty = 0;
            decimal amountExcl = 0;
            decimal amountIncl = 0;
            decimal taxattributed = 0;

            string lWhereStr = " AND " + SdhTransaction.GetIsDepositString("SdTransactions");

            mCol = 1;

            // As in printDepositsApplied, amountIncl receives the exclusive sum and amountExcl the
            // inclusive sum.
            getBankDateTaxAmount(mStartDate, mEndDate, lWhereStr, out qty, out amountIncl, out taxattributed, out amountExcl);

            mExcelView.setRowFontBold(mRow);

            mExcelView.setCellValue(mRow, mCol++, "Deposits Received");

            mExcelView.setCellAlignment(mRow, mCol, XLDrawingHorizontalAlignment.Center);
            mExcelView.setCellValue(mRow, mCol++, qty);

            mExcelView.setCellAlignment(mRow, mCol, XLDrawingHorizontalAlignment.Right);
            mExcelView.setCellValue(mRow, mCol++, amountIncl);

            mExcelView.setCellAlignment(mRow, mCol, XLDrawingHorizontalAlignment.Right);
            mExcelView.setCellValue(mRow, mCol++, taxattributed);

            mExcelView.setCellAlignment(mRow, mCol, XLDrawingHorizontalAlignment.Right);
            mExcelView.setCellValue(mRow, mCol++, amountExcl);

            mRow++;
            mRow++;
        }

        /// <summary>
        /// Writes the bold column-header row at the current row and sets the width and number
        /// format of all five columns. The detail values written later take their formatting from
        /// these column settings.
        /// </summary>
        void printTaxHeader()
        {
            for (int i = 1; i <= 5; i++)
                mExcelView.setColFontSize(i, 8);

            // Registers this row as the column-header range of the worksheet.
            mExcelView.addRowToColumnHeadersRange(mRow);
            mExcelView.setRowFontBold(mRow);

            mExcelView.setCellAlignment(mRow, mCol, XLDrawingHorizontalAlignment.Left);
            // Column 1 gets a width and left alignment but no header text.
            mExcelView.setColWidth(mCol++, 25);     // this column is sometimes wide so allow 25 chars

            mExcelView.setColWidth(mCol, 14);
            // Quantities are shown as whole numbers.
            mExcelView.setColFormat(mCol, "0");
            mExcelView.setCellAlignment(mRow, mCol, XLDrawingHorizontalAlignment.Center);
            mExcelView.setCellValue(mRow, mCol++, "Qty");

            mExcelView.setColWidth(mCol, 16);
            // The currency format is set on the whole column, so every section's amounts pick it
            // up without formatting each cell.
            mExcelView.setColFormat(mCol, mExcelView.getCurrencyFormat());
            mExcelView.setCellAlignment(mRow, mCol, XLDrawingHorizontalAlignment.Right);
            mExcelView.setCellValue(mRow, mCol++, "Excluding Tax");

            mExcelView.setColWidth(mCol, 16);
            mExcelView.setColFormat(mCol, mExcelView.getCurrencyFormat());
            mExcelView.setCellAlignment(mRow, mCol, XLDrawingHorizontalAlignment.Right);
            mExcelView.setCellValue(mRow, mCol++, "Tax");

            mExcelView.setColWidth(mCol, 16);
            mExcelView.setColFormat(mCol, mExcelView.getCurrencyFormat());
            mExcelView.setCellAlignment(mRow, mCol, XLDrawingHorizontalAlignment.Right);
            // mCol is not advanced after the last header cell. It is reset to 1 below before any
            // section writes.
            mExcelView.setCellValue(mRow, mCol, "Amount");
            mRow++;

            mCol = 1;
        }

        /// <summary>
        /// Writes the totals of in-house accommodation reservations as of the end date. Each
        /// category gets its own row, with the label in column 1 and the value in column 2,
        /// followed by a bold variance row.
        /// </summary>
        void printInhouseDebtors()
        {
            decimal Charges, Levies, Payments, Expenses;
            Charges = Levies = Payments = Expenses = decimal.Zero;

            getInhouseDebtors(mEndDate, out Charges, out Levies, out Payments, out Expenses);

            mCol = 1;

            mExcelView.setRowFontBold(mRow);

            // The title is merged across columns 1 and 2 and left-aligned. In the custom format,
            // "/" is replaced by the current culture's date separator.
            mExcelView.mergeAndAlign(mRow, 1, mRow, 2, XLDrawingHorizontalAlignment.Left, XLDrawingVerticalAlignment.Center);
            // The post-increment writes the title on the current row and then moves mRow down for
            // the first category.
            mExcelView.setCellValue(mRow++, mCol, "Inhouse Reservations up to and including " + mEndDate.ToString("dd/MM/yyyy"));

            // mCol++ moves to column 2 for the value, and mCol-- in the next call returns to
            // column 1. mRow++ then steps to the next row, so each category takes one row.
            mExcelView.setCellValue(mRow, mCol++, "Charges");
            // These cells get the currency format individually because this section does not
            // follow the header's column layout.
            mExcelView.setCellFormat(mRow, mCol, mExcelView.getCurrencyFormat());
            mExcelView.setCellAlignment(mRow, mCol, XLDrawingHorizontalAlignment.Right);
            mExcelView.setCellValue(mRow++, mCol--, Charges);

            mExcelView.setCellValue(mRow, mCol++, "Levies");
            mExcelView.setCellFormat(mRow, mCol, mExcelView.getCurrencyFormat());
            mExcelView.setCellAlignment(mRow, mCol, XLDrawingHorizontalAlignment.Right);
            mExcelView.setCellValue(mRow++, mCol--, Levies);

            mExcelView.setCellValue(mRow, mCol++, "Payments");
            mExcelView.setCellFormat(mRow, mCol, mExcelView.getCurrencyFormat());
            mExcelView.setCellAlignment(mRow, mCol, XLDrawingHorizontalAlignment.Right);
            mExcelView.setCellValue(mRow++, mCol--, Payments);

            mExcelView.setCellValue(mRow, mCol++, "Expenses");
            mExcelView.setCellFormat(mRow, mCol, mExcelView.getCurrencyFormat());
            mExcelView.setCellAlignment(mRow, mCol, XLDrawingHorizontalAlignment.Right);
            mExcelView.setCellValue(mRow++, mCol--, Expenses);

            mExcelView.setRowFontBold(mRow);
            mExcelView.setCellValue(mRow, mCol++, "Variance");
            mExcelView.setCellFormat(mRow, mCol, mExcelView.getCurrencyFormat());
            mExcelView.setCellAlignment(mRow, mCol, XLDrawingHorizontalAlignment.Right);
            // The variance is the plain sum of the four signed totals. For example, charges 500,
            // levies 20, payments -450 and expenses 0 give 70.
            mExcelView.setCellValue(mRow++, mCol--, Charges + Levies + Payments + Expenses);

            // With the post-increment above, these leave two blank rows after the variance.
            mRow++;
            mRow++;
        }

        /// <summary>
        /// Splits in-house totals into four categories by which foreign-key column is set on the
        /// transaction. Each filter lacks a leading AND because getInhouseDebtorDetails places it
        /// directly after WHERE.
        /// </summary>
        void getInhouseDebtors(DateTime pDate, out decimal pCharges, out decimal pLevies, out decimal pPayments, out decimal pExpenses)
        {
            pCharges = pLevies = pPayments = pExpenses = decimal.Zero;

            getInhouseDebtorDetails(pDate, " SdTransactions.ProductID IS NOT NULL ", out pCharges);
            getInhouseDebtorDetails(pDate, " SdTransactions.LevyID IS NOT NULL ", out pLevies);
            getInhouseDebtorDetails(pDate, " SdTransactions.PaymentTypeID IS NOT NULL ", out pPayments);
            getInhouseDebtorDetails(pDate, " SdTransactions.ExpenseTypeID IS NOT NULL ", out pExpenses);
        }

        /// <summary>
        /// Sums transaction amounts that match pWhereStr up to the end of pDate, for the active
        /// venue, excluding cancelled transactions. Only transactions on active, checked-in
        /// reservations for accommodation products are counted.
        /// </summary>
        void getInhouseDebtorDetails(DateTime pDate, string pWhereStr, out decimal pAmount)
        {
            pAmount = decimal.Zero;
            try
            {
                // The subquery keeps reservations that are active, checked in and booked on an
                // accommodation product. The RIGHT OUTER JOIN with ProductID IS NOT NULL leaves
                // only product types that have products.
                var lSqlString = "SELECT SUM(SdTransactions.Amount) " +
                                 "FROM SdTransactions WITH (NOLOCK) " +
                                 "WHERE " + pWhereStr +
                                 " AND SdTransactions.DateEffective <= @DateEffective " +
                                 "AND SdTransactions.Cancel_TransactionID IS NULL " +
                                 "AND SdTransactions.VenueID=" + SdlCache.ActiveVenue.VenueID.ToString() +
                                 " AND SdTransactions.ReservationID IN " +
                                 " (SELECT ReservationID FROM SdReservations WITH (NOLOCK) " +
                                 "WHERE " +
                                 " IsActive = " + DatabaseHandler.SQLBoolean(true) +
                                 "     AND ReservationStatusID = " + ((int)ReservationStatusTypes.CheckedIn).ToString() +
                                 "     AND ProductID IN (SELECT ProductID FROM SdlProducts " +
                                 "                       WITH (NOLOCK) RIGHT OUTER JOIN SdlProductTypes " +
                                 "WITH (NOLOCK) ON SdlProducts.ProductTypeID = SdlProductTypes.ProductTypeID " +
                                 "                       WHERE SdlProductTypes.ProductTypeType = " + ((int)ProductType.Accommodation).ToString() +
                                 "                       AND SdlProducts.ProductID IS NOT NULL))";

                var lParameters = new List<DBParam>();
                // add effective date parameter to parameter list
                var lParam = new DBParam();
                lParam.Name = "@DateEffective";
                lParam.DBType = DbType.DateTime;
                // The date is moved to the last second of its day and compared with <=, so the
                // whole end day is included, as getTaxAmount does.
                lParam.Value = pDate.Date.AddDays(1).AddSeconds(-1); //date with time
                lParameters.Add(lParam);

                // Blocks on the task's Result until the query finishes.
                var lDs = HelperClass.GetDataSet2(lSqlString, lParameters).Result;

                DataTable lTable = HelperClass.GetDataSetTable(lDs);
                foreach (DataRow lRow in lTable.Rows)
                {
                    // The aggregate returns one row, so this runs once and keeps that sum.
                    pAmount = lRow[0].SQLObjectGetDecimal();
                }
            }
            catch (Exception e)
            {
                // Rethrows with the same message and keeps the original as the InnerException.
                throw new Exception(e.Message, e);
            }
        }
    }
}
