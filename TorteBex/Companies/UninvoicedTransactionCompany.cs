/*
 * Builds a spreadsheet report of uninvoiced transactions on company accounts, split into sections
 * for charges, expenses and payments, and converts it into a ReportModel. The public entry method
 * stores the date range and section flags in fields and creates the sheet, then runs one section
 * per chosen flag. Each section writes a header, runs a query that differs only in its extra
 * select column and filter, and writes either the rows with a totals line or a "No Values
 * Returned" line. All writers share one row and column cursor and running tax and amount totals,
 * so they must run in this order and on one report at a time.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Data.SqlTypes;
using System.Data;
using Infrastructure.Common.Models;
using Infrastructure.Common.Structs;
using BelraBex;
using DatabaseHandlers;
using ClosedXMLE = ClosedXML.Excel;

namespace TorteBex.Companies
{
    public class UninvoicedTransactionCompany
    {
        /// <summary>
        /// Sheet being filled for the current report. Each call to the report method replaces it.
        /// </summary>
        private ClosedXML mExcelView;

        /// <summary>
        /// One-based write cursor shared by every writer method. Each writer leaves mCol at 1 when
        /// it finishes, and leaves mRow on the next free row.
        /// </summary>
        private int mCol;
        private int mRow;

        private DateTime mStartDate;
        private DateTime mEndDate;

        /// <summary>
        /// Section flags. Each set flag adds one section, always in the order charges, expenses,
        /// payments.
        /// </summary>
        private bool mCharges;
        private bool mExpenses;
        private bool mPayments;

        /// <summary>
        /// Running totals for the section being written. Rows add to them, and
        /// printUninvoicedTotals writes them and sets them back to zero so the next section starts
        /// clean.
        /// </summary>
        private decimal mTotalUnInvAmount = 0m;
        private decimal mTotalUnInvTax = 0m;
        /// <summary>
        /// Runs the whole report for the given range and flags. Returns null without building a
        /// sheet when no section is chosen. Otherwise it fills the sheet section by section and
        /// converts it together with the title, description lines and the range as passed in, so
        /// the end-of-day adjustment made for the query does not reach the converter.
        /// </summary>
        public async Task<ReportModel> UninvoicedTransactionCompanyReport(DateTime pStartDate, DateTime pEndDate, bool pCharges, 
            bool pExpenses, bool pPayments)
        {
            this.mStartDate = pStartDate;
            this.mEndDate = pEndDate;

            this.mCharges = pCharges;
            this.mExpenses = pExpenses;
            this.mPayments = pPayments;

            List<string> description = new List<string>();
            string header = "Uninvoiced Transactions for Companies";
            description.Add("This report lists all transactions that have not yet been invoiced and allocated to any company within a user specified time period.");
            description.Add("The effective date of the transaction must fall within the user specified period.");
            description.Add("Transactions recorded on a debtor account as well as reservation transactions are listed on this report.");
            description.Add("User has the option of displaying only charges, expenses, or payments.");

            // The cursor must be reset here because the fields keep their values from any earlier
            // call on this instance.
            this.mExcelView = new ClosedXML("Uninvoiced Transactions for Companies");
            this.mCol = 1;
            this.mRow = 1;

            if (canContinue()) 
            {
                await printUninvoicedTrans();
            }
            else return null;
            return ReportConverter.Converter.ConvertFromExcel(mExcelView, header, description, pStartDate, pEndDate);
        }

        /// <summary>
        /// True when at least one of the three section flags is set.
        /// </summary>
        private bool canContinue()
        {
            var canContinue = true;
            if (!mCharges && !mExpenses && !mPayments) canContinue = false;
            
            return canContinue;
        }

        /// <summary>
        /// Every section filters on a non-null account whose type is neither 2 nor 7, and lists
        /// rows in account-name order. Only the extra select column and the extra filter change
        /// between sections. The extra column always fills result index 6 and the seventh sheet
        /// column, whose header text is the section name.
        /// </summary>
        private async Task printUninvoicedTrans()
        {
            // The WHERE clause of uninvoicedTransactions ends without a trailing AND, so this
            // fragment and each section filter must begin with " AND ".
            var vWhereStr = string.Concat(" AND SdTransactions.AccountID IS NOT NULL  AND ", SdlCache.GetSharedTableName("SdAccounts"), ".AccountTypeID <> ", 2,
                " AND ", SdlCache.GetSharedTableName("SdAccounts"), ".AccountTypeID <>  ", 7);
            // Joins account and account type tables so the account type filter and the ordering by
            // account name can refer to them.
            var vJoinStr = " LEFT OUTER JOIN " + SdlCache.GetSharedTableName("SdAccounts") + " WITH (NOLOCK) ON " + SdlCache.GetSharedTableName("SdAccounts") + ".AccountID = SdTransactions.AccountID " +
                " LEFT OUTER JOIN SdlAccountTypes WITH (NOLOCK) ON " + SdlCache.GetSharedTableName("SdAccounts") + ".AccountTypeID = SdlAccountTypes.AccountTypeID ";
            var vOrderStr = " ORDER BY " + SdlCache.GetSharedTableName("SdAccounts") + ".Name";

            var vSelectStr = "";
            var vProductStr = "";
            if (mCharges)
            {
                vSelectStr = "(SELECT (SdlProducts.Name + ' - ' + SdlProducts.Description) FROM SdlProducts WITH (NOLOCK) WHERE SdlProducts.ProductID = SdTransactions.ProductID) AS Product, ";
                // Keeps only rows that carry a product, so rows from the other sections do not
                // show up here.
                vProductStr = " AND SdTransactions.ProductID IS NOT NULL ";

                printUninvoicedHeader("Charges");
                var vBoolTrans = await uninvoicedTransactions(this.mStartDate, this.mEndDate, vSelectStr, vWhereStr + vProductStr, vJoinStr, vOrderStr, false);
                // When the query wrote no rows, no totals line is printed. The running totals are
                // then still zero, so nothing is carried into the next section.
                if (vBoolTrans) printUninvoicedTotals();
                else
                {
                    this.mCol = 1;
                    // The message takes the row where data would have gone. The second row
                    // increment leaves a blank row before the next section.
                    this.mExcelView.setCellValue(this.mRow, this.mCol++, "No Values Returned");
                    this.mRow++; this.mRow++;
                }
            }
            
            if (mExpenses)
            {
                vSelectStr = "(SELECT SdlExpenseTypes.Name FROM SdlExpenseTypes WITH (NOLOCK) WHERE SdlExpenseTypes.ExpenseTypeID = SdTransactions.ExpenseTypeID) AS Expense, ";
                // Keeps only rows that carry an expense type.
                vProductStr = " AND SdTransactions.ExpenseTypeID IS NOT NULL ";

                printUninvoicedHeader("Expenses");
                if (await uninvoicedTransactions(this.mStartDate, this.mEndDate, vSelectStr, vWhereStr + vProductStr, vJoinStr, vOrderStr, false)) printUninvoicedTotals();
                else
                {
                    this.mCol = 1;
                    this.mExcelView.setCellValue(this.mRow, this.mCol++, "No Values Returned");
                    this.mRow++; this.mRow++;
                }
            }

            if (mPayments) // ticket #28770 - Credit card capture type(transaction type - 31) payments should not be allowed for company report.
            {
                vSelectStr = "(SELECT SdlPaymentTypes.Name FROM SdlPaymentTypes WITH (NOLOCK) WHERE SdlPaymentTypes.PaymentTypeID = SdTransactions.PaymentTypeID) AS Payment, ";
                // Keeps rows that carry a payment type, apart from payment type 31.
                vProductStr = string.Format(" AND (SdTransactions.PaymentTypeID IS NOT NULL AND SdTransactions.PaymentTypeID<>{0}) ", 31);

                printUninvoicedHeader("Payments");
                if (await uninvoicedTransactions(this.mStartDate, this.mEndDate, vSelectStr, vWhereStr + vProductStr, vJoinStr, vOrderStr, false)) printUninvoicedTotals();
                else
                {
                    this.mCol = 1;
                    this.mExcelView.setCellValue(this.mRow, this.mCol++, "No Values Returned");
                    this.mRow++; this.mRow++;
                }
            }
        }

        /// <summary>
        /// Writes the section title row, then a bold column-header row with the twelve columns the
        /// data rows fill, setting width, number format and alignment for each. Leaves the cursor
        /// on the first data row at column 1.
        /// </summary>
        private void printUninvoicedHeader(string pString)
        {
            this.mCol = 1;

            this.mExcelView.setPageOrientation(true);
            this.mExcelView.setRowFontBold(this.mRow);
            this.mExcelView.setCellValue(this.mRow++, this.mCol, pString);

            // print col names
            // set row format
            for (var i = 1; i <= 12; i++) this.mExcelView.setColFontSize(i, 8);
            // These loops cover columns 1 to 12, the same count the data rows and header row use.
            for (var i = 1; i <= 12; i++) this.mExcelView.setColAlignment(i, ClosedXMLE.XLDrawingHorizontalAlignment.Left);
            this.mExcelView.setRowFontBold(this.mRow);
            // Adds the column-header row to the sheet's column-header range. Each section's header
            // row is added, not only the first one.
            this.mExcelView.addRowToColumnHeadersRange(this.mRow);

            this.mExcelView.setColWidth(this.mCol, 10);
            this.mExcelView.setColFormat(this.mCol, "dd/MM/yyyy");
            this.mExcelView.setColAlignment(this.mCol, ClosedXMLE.XLDrawingHorizontalAlignment.Left);
            // Columns 10 and 11 (Tax and Amount) use the currency format and right alignment.
            // printUninvoicedTotals writes its sums into those same two column numbers.
            this.mExcelView.setCellValue(this.mRow, this.mCol++, "Effective");
            this.mExcelView.setColWidth(this.mCol, 18);
            this.mExcelView.setColFormat(this.mCol, "dd/MM/yyyy  HH:mm:ss");
            this.mExcelView.setColAlignment(this.mCol, ClosedXMLE.XLDrawingHorizontalAlignment.Left);
            this.mExcelView.setCellValue(this.mRow, this.mCol++, "Capture Date");
            this.mExcelView.setColWidth(this.mCol, 8);
            this.mExcelView.setColFormat(this.mCol, "0");
            this.mExcelView.setColAlignment(this.mCol, ClosedXMLE.XLDrawingHorizontalAlignment.Left);
            this.mExcelView.setCellValue(this.mRow, this.mCol++, "Folio");
            this.mExcelView.setColWidth(this.mCol, 10);
            this.mExcelView.setColFormat(this.mCol, "dd/MM/yyyy");
            this.mExcelView.setColAlignment(this.mCol, ClosedXMLE.XLDrawingHorizontalAlignment.Left);
            this.mExcelView.setCellValue(this.mRow, this.mCol++, "Arrival");
            this.mExcelView.setColWidth(this.mCol, 10);
            this.mExcelView.setColFormat(this.mCol, "dd/MM/yyyy");
            this.mExcelView.setColAlignment(this.mCol, ClosedXMLE.XLDrawingHorizontalAlignment.Left);
            this.mExcelView.setCellValue(this.mRow, this.mCol++, "Departure");
            this.mExcelView.setColWidth(this.mCol, 15);
            this.mExcelView.setColFormat(this.mCol, "@");
            this.mExcelView.setColAlignment(this.mCol, ClosedXMLE.XLDrawingHorizontalAlignment.Left);
            this.mExcelView.setCellValue(this.mRow, this.mCol++, "Guest");
            this.mExcelView.setColWidth(this.mCol, 25);
            this.mExcelView.setColFormat(this.mCol, "@");
            this.mExcelView.setColAlignment(this.mCol, ClosedXMLE.XLDrawingHorizontalAlignment.Left);
            this.mExcelView.setCellValue(this.mRow, this.mCol++, pString);
            this.mExcelView.setColWidth(this.mCol, 25);
            this.mExcelView.setColFormat(this.mCol, "@");
            this.mExcelView.setColAlignment(this.mCol, ClosedXMLE.XLDrawingHorizontalAlignment.Left);
            this.mExcelView.setCellValue(this.mRow, this.mCol++, "Description");
            this.mExcelView.setColWidth(this.mCol, 15);
            this.mExcelView.setColFormat(this.mCol, "@");
            this.mExcelView.setColAlignment(this.mCol, ClosedXMLE.XLDrawingHorizontalAlignment.Left);
            this.mExcelView.setCellValue(this.mRow, this.mCol++, "Company");
            this.mExcelView.setColWidth(this.mCol, 12);
            this.mExcelView.setColAlignment(this.mCol, ClosedXMLE.XLDrawingHorizontalAlignment.Right);
            this.mExcelView.setColFormat(this.mCol, this.mExcelView.getCurrencyFormat());
            this.mExcelView.setCellValue(this.mRow, this.mCol++, "Tax");
            this.mExcelView.setColWidth(this.mCol, 12);
            this.mExcelView.setColAlignment(this.mCol, ClosedXMLE.XLDrawingHorizontalAlignment.Right);
            this.mExcelView.setColFormat(this.mCol, this.mExcelView.getCurrencyFormat());
            this.mExcelView.setCellValue(this.mRow, this.mCol++, "Amount");
            this.mExcelView.setColWidth(this.mCol, 15);
            this.mExcelView.setColFormat(this.mCol, "@");
            this.mExcelView.setColAlignment(this.mCol, ClosedXMLE.XLDrawingHorizontalAlignment.Left);
            this.mExcelView.setCellValue(this.mRow, this.mCol++, "User");
            this.mRow++;
            this.mCol = 1;
        }

        /// <summary>
        /// Runs the query for one section and writes one sheet row per result row. Returns whether
        /// any row was written. pIsCancelledInv chooses which invoice links count as invoiced.
        /// Every caller passes false, so a transaction is left out only when it is linked to an
        /// invoice that is not cancelled, and one linked only to cancelled invoices is still
        /// listed.
        /// </summary>
        private async Task<bool> uninvoicedTransactions(DateTime pStartDate, DateTime pEndDate, string pSelectStr, string pWhereStr,
            string pJoinStr, string pOrderStr, bool pIsCancelledInv)
        {
            var vOldRow = this.mRow;
            // Moves the end to the last second of its day so the whole end day is included. For
            // example, an end of any day at 14:30 becomes 23:59:59 on that day. The start is cut
            // to midnight when it is bound below.
            pEndDate = pEndDate.Date.AddDays(1).AddSeconds(-1);

            // The columns are read back by position: 0 effective date, 1 created date, 2
            // reservation, 3 arrival, 4 departure, 5 guest, 6 the section column, 7 comments, 8
            // account name, 9 tax, 10 amount, 11 user. Changing the order here means changing the
            // reads below and the header to match.
            var vStrQuery = "SELECT  SdTransactions.DateEffective, SdTransactions.DateCreated, SdTransactions.ReservationID, " +
                    "(SELECT DateArrival FROM SdReservations WITH (NOLOCK) WHERE SdReservations.ReservationID = SdTransactions.ReservationID AND SdTransactions.ReservationID IS NOT NULL), " +
                    " (SELECT DateDepart  FROM SdReservations WITH (NOLOCK) WHERE SdReservations.ReservationID = SdTransactions.ReservationID AND SdTransactions.ReservationID IS NOT NULL), " +
                    " (SELECT (" + SdlCache.GetSharedTableName("SdContacts") + ".Firstname   + ' ' + " + SdlCache.GetSharedTableName("SdContacts") + ".Lastname) FROM " + SdlCache.GetSharedTableName("SdContacts") + " WITH (NOLOCK) WHERE " + SdlCache.GetSharedTableName("SdContacts") + ".ContactID = (SELECT SdReservations.ContactID FROM SdReservations WHERE SdReservations.ReservationID = SdTransactions.ReservationID)) AS Guest," +
                    pSelectStr + " SdTransactions.Comments, " +
                    "(SELECT  " + SdlCache.GetSharedTableName("SdAccounts") + ".Name FROM " + SdlCache.GetSharedTableName("SdAccounts") + " WITH (NOLOCK) WHERE " + SdlCache.GetSharedTableName("SdAccounts") + ".AccountID = SdTransactions.AccountID) AS AccountName, " +
                    "(SdTransactions.Tax1), SdTransactions.Amount, (SELECT (SdUsers.Firstname + ' ' + SdUsers.Lastname) FROM SdUsers WITH (NOLOCK) WHERE SdUsers.UserID = SdTransactions.UserID) AS UserName " +
                    "FROM SdTransactions WITH (NOLOCK) " + pJoinStr + " WHERE " +
                    "SdTransactions.TransactionID NOT IN ( SELECT TransactionID FROM SxInvoiceTransaction WITH (NOLOCK) " +
                    "WHERE IsCancelled = " + DatabaseHandler.SQLBoolean(pIsCancelledInv) + " ) " +
                    "AND (SdTransactions.Refund_TransactionID IS NULL " +
                        "AND SdTransactions.Refunded=" + DatabaseHandler.SQLBoolean(false) + ") " +
                        "AND SdTransactions.VenueID = " + SdlCache.ActiveVenue.VenueID + " AND SdTransactions.Cancel_TransactionID IS NULL" + this.getDateString() + pWhereStr + pOrderStr;

            // Binds the @StartDate and @EndDate placeholders that getDateString adds to the query.
            var vInputParams = new List<DBParam>
            {
                new DBParam() { Name = "@StartDate", DBType = DbType.DateTime, Value = pStartDate.Date },
                new DBParam { Name = "@EndDate", DBType = DbType.DateTime, Value = pEndDate }
            };
            var vDataSetResult = await HelperClass.GetDataSet2(vStrQuery, vInputParams);
            var vRowSetResult = HelperClass.GetDataSetTable(vDataSetResult);
            foreach (DataRow vRow in vRowSetResult.Rows)
            {
                mExcelView.setCellValue(mRow, mCol++, DBUtils.SQLObjectGetDateTime(vRow[0]).ToString(""));
                mExcelView.setCellValue(mRow, mCol++, DBUtils.SQLObjectGetDateTime(vRow[1]).ToString(""));
                // The folio cell stays empty unless the reservation id is above zero.
                mExcelView.setCellValue(mRow, mCol++, (DBUtils.SQLObjectGetId(vRow[2]) > 0 ? DBUtils.SQLObjectGetId(vRow[2]).ToString() : ""));
                // Arrival and departure come from subqueries that give no value when there is no
                // reservation. When the read gives SqlDateTime.MinValue, the cell is skipped, but
                // the column still advances so later values stay under their headers.
                if ((DBUtils.SQLObjectGetDateTime(vRow[3]) != SqlDateTime.MinValue)) mExcelView.setCellValue(mRow, mCol++, DBUtils.SQLObjectGetDateTime(vRow[3]).ToString(""));
                else mCol++;
                if ((DBUtils.SQLObjectGetDateTime(vRow[4]) != SqlDateTime.MinValue)) mExcelView.setCellValue(mRow, mCol++, DBUtils.SQLObjectGetDateTime(vRow[4]).ToString(""));
                else mCol++;
                mExcelView.setCellValue(mRow, mCol++, (DBUtils.SQLObjectGetString(vRow[5]).Trim()));
                mExcelView.setCellValue(mRow, mCol++, (DBUtils.SQLObjectGetString(vRow[6]).Trim()));
                mExcelView.setCellValue(mRow, mCol++, (DBUtils.SQLObjectGetString(vRow[7]).Trim()));
                mExcelView.setCellValue(mRow, mCol++, (DBUtils.SQLObjectGetString(vRow[8]).Trim()));
                var vTax = DBUtils.SQLObjectGetDecimal(vRow[9]);
                // Tax and amount are added to the running totals as each row is written.
                this.mTotalUnInvTax += vTax;
                mExcelView.setCellValue(mRow, mCol++, vTax);
                var vAmount = DBUtils.SQLObjectGetDecimal(vRow[10]);
                this.mTotalUnInvAmount += vAmount;
                mExcelView.setCellValue(mRow, mCol++, vAmount);
                mExcelView.setCellValue(mRow, mCol++, (DBUtils.SQLObjectGetString(vRow[11]).Trim()));
                mRow++; this.mCol = 1;
            }
            // Compares against the row saved on entry, so the result is false only when the query
            // gave no rows.
            return this.mRow != vOldRow;
        }

        /// <summary>
        /// Bounds the effective date on both ends, inclusive, using the parameters bound in
        /// uninvoicedTransactions.
        /// </summary>
        private string getDateString()
        {
            return " AND SdTransactions.DateEffective  >= @StartDate AND SdTransactions.DateEffective <= @EndDate ";
        }

        /// <summary>
        /// Writes a bold "Totals" row with the tax sum in column 10 and the amount sum in column
        /// 11, under the Tax and Amount headers. It then sets both totals back to zero and leaves
        /// one blank row before the next section.
        /// </summary>
        private void printUninvoicedTotals()
        {
            this.mCol = 1;
            this.mExcelView.setRowFontBold(this.mRow);
            this.mExcelView.setCellValue(this.mRow, this.mCol, "Totals");
            this.mCol = 10;
            this.mExcelView.setCellValue(this.mRow, this.mCol++, this.mTotalUnInvTax);
            this.mExcelView.setCellValue(this.mRow++, this.mCol, this.mTotalUnInvAmount);

            this.mTotalUnInvAmount =0m;
            this.mTotalUnInvTax = 0m;
            this.mCol = 1;
            this.mRow++;
        }

    }
}
