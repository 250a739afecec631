/*
 * Produces a report of transactions on accounts of two account types that have no entry in the
 * invoice-transaction table, written into a spreadsheet and then converted to a ReportModel. The
 * public entry point stores the date range and the three section flags, creates the sheet and
 * resets the cursor. printUninvoicedTrans then writes up to three sections in the order charges,
 * expenses, payments. Each section is a title and header row from printUninvoicedHeader, the data
 * rows from UninvoicedTransactions, and either a totals row or a "No Values Returned" line. All
 * these writers share the mRow and mCol cursor and the two running totals, so they must be called
 * in this sequence.
 */
using DatabaseHandlers;
using Infrastructure.Common.Models;
using Infrastructure.Common.Structs;
using BelraBex;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlTypes;
using System.Threading.Tasks;

namespace TorteBex.Patron_and_Employee_Accounts
{
    public class UninvoicedTransactionsAccounts
    {
        /// <summary>
        /// mExcelView is the sheet being filled, and mRow and mCol form a 1-based write cursor that
        /// every method shares and advances as it writes cells.
        /// </summary>
        private ClosedXML mExcelView;
        private int mCol;
        private int mRow;

        private DateTime mStartDate;
        private DateTime mEndDate;

        private bool mCharges;
        private bool mExpenses;
        private bool mPayments;

        /// <summary>
        /// These hold the running tax and amount sums for the current section:
        /// UninvoicedTransactions adds to them for each row, and printUninvoicedTotals writes them
        /// and sets them back to zero.
        /// </summary>
        private decimal mTotalUnInvAmount;
        private decimal mTotalUnInvTax;

        /// <summary>
        /// This must run before any other method, because it creates the sheet and places the
        /// cursor at row 1, column 1. The converter receives the caller's original dates, not the
        /// end-of-day value built later for the query.
        /// </summary>
        public async Task<ReportModel> UninvoicedTransactionsAccountsReport(DateTime pStartDate, DateTime pEndDate, bool pCharges, bool pExpenses, bool pPayments)
        {
            mStartDate = pStartDate;
            mEndDate = pEndDate;

            mCharges = pCharges;
            mExpenses = pExpenses;
            mPayments = pPayments;

            var _Description = new List<string>();

            string header = "Uninvoiced Transactions";
            _Description.Add("This report generates a list of all uninvoiced Transactions that are linked to either patron or employee accounts");
            mExcelView = new ClosedXML("Uninvoiced Transactions");
            mCol = 1;
            mRow = 1;
            await printUninvoicedTrans();
            return TorteBex.ReportConverter.Converter.ConvertFromExcel(mExcelView, header, _Description, pStartDate, pEndDate);
        }

        private async Task printUninvoicedTrans()
        {
            string selectStr = "";
            string whereStr = "";
            string joinStr = "";
            string orderStr = "";
            string endStr = "";

            // This filter is shared by all sections: the transaction must have an account, and
            // that account's type ID must be one of two values. Each section appends its own
            // endStr so that only transactions of its kind remain.
            whereStr = " AND SdTransactions.AccountID IS NOT NULL " +
                       " AND ( " + GarletorCache.GetSharedTableName("SdAccounts") + ".AccountTypeID = " + 2 +
                       " OR " + GarletorCache.GetSharedTableName("SdAccounts") + ".AccountTypeID =" + 7 + " ) ";

            // Joins the shared accounts table so the filter above can test its type.
            // GetSharedTableName supplies the table name, so the same call is repeated in the
            // joins, the filter and the ORDER BY.
            joinStr = " LEFT OUTER JOIN " + GarletorCache.GetSharedTableName("SdAccounts") +
                      " WITH (NOLOCK) ON " + GarletorCache.GetSharedTableName("SdAccounts") + ".AccountID  = SdTransactions.AccountID " +
                      " LEFT OUTER JOIN GarletorAccountTypes WITH (NOLOCK) ON " + GarletorCache.GetSharedTableName("SdAccounts") + ".AccountTypeID = GarletorAccountTypes.AccountTypeID ";

            orderStr = " ORDER BY " + GarletorCache.GetSharedTableName("SdAccounts") + ".Name";

            if (mCharges)
            {            
                // The section's extra column comes from a product lookup that joins the product
                // name and description. It lands in the seventh sheet column, which is headed with
                // the section name.
                selectStr = "(SELECT (GarletorProducts.Name + ' - ' + GarletorProducts.Description) FROM GarletorProducts WITH (NOLOCK) WHERE GarletorProducts.ProductID = SdTransactions.ProductID) AS Product, ";
                endStr = " AND SdTransactions.ProductID IS NOT NULL ";
                printUninvoicedHeader("Charges");

                // Passing false as pIsCancelledInv means that only transactions linked to an
                // invoice-transaction row with IsCancelled false are excluded.
                if (await UninvoicedTransactions(mStartDate, mEndDate, selectStr, whereStr + endStr, joinStr, orderStr, false))
                    printUninvoicedTotals();
                else
                {
                    // When no rows come back, the section gets a single message in column 1
                    // followed by one blank row, and no totals row is written.
                    mCol = 1;
                    mExcelView.setCellValue(mRow, mCol++, "No Values Returned");
                    mRow++;
                    mRow++;
                }
            }

            if (mExpenses)
            {          
                // Same flow as charges, but the extra column is the expense type name, and only
                // transactions with an expense type are kept.
                selectStr = "(SELECT GarletorExpenseTypes.Name FROM GarletorExpenseTypes WITH (NOLOCK) WHERE GarletorExpenseTypes.ExpenseTypeID = SdTransactions.ExpenseTypeID) AS Expense, ";
                endStr = " AND SdTransactions.ExpenseTypeID IS NOT NULL ";
                printUninvoicedHeader("Expenses");

                if (await UninvoicedTransactions(mStartDate, mEndDate, selectStr, whereStr + endStr, joinStr, orderStr, false))
                    printUninvoicedTotals();
                else
                {
                    mCol = 1;
                    mExcelView.setCellValue(mRow, mCol++, "No Values Returned");
                    mRow++;
                    mRow++;
                }
            }

            if (mPayments)
            {
                // Same flow again, with the payment type name as the extra column and only
                // transactions that have a payment type.
                selectStr = "(SELECT GarletorPaymentTypes.Name FROM GarletorPaymentTypes WITH (NOLOCK) WHERE GarletorPaymentTypes.PaymentTypeID = SdTransactions.PaymentTypeID) AS Payment, ";
                endStr = " AND SdTransactions.PaymentTypeID IS NOT NULL ";
                printUninvoicedHeader("Payments");
                if (await UninvoicedTransactions(mStartDate, mEndDate, selectStr, whereStr + endStr, joinStr, orderStr, false))
                    printUninvoicedTotals();
                else
                {
                    mCol = 1;
                    mExcelView.setCellValue(mRow, mCol++, "No Values Returned");
                    mRow++;
                    mRow++;
                }
            }
        }

        /// <summary>
        /// Writes the bold section title row, then a bold header row of twelve columns, and
        /// registers that row as a column-header row on the sheet. Width, format and alignment
        /// apply to whole columns, so every section rewrites the same settings. It ends with the
        /// cursor on the first data row, at column 1.
        /// </summary>
        private void printUninvoicedHeader(string pString)
        {
            mCol = 1;
            mExcelView.setPageOrientation(true);
            mExcelView.setRowFontBold(mRow);
            mExcelView.setCellValue(mRow++, mCol, pString);

            // Sets all twelve columns to font size 8 and left alignment, before the per-column
            // settings below override Tax and Amount to right alignment.
            for (int i = 1; i <= 12; i++)
            {
                mExcelView.setColFontSize(i, 8);
                mExcelView.setColAlignment(i, global::ClosedXML.Excel.XLDrawingHorizontalAlignment.Left);
            }

            mExcelView.addRowToColumnHeadersRange(mRow);
            mExcelView.setRowFontBold(mRow);

            mExcelView.setColWidth(mCol, 10);
            mExcelView.setColFormat(mCol, "dd/MM/yyyy");
            mExcelView.setColAlignment(mCol, global::ClosedXML.Excel.XLDrawingHorizontalAlignment.Left);
            mExcelView.setCellValue(mRow, mCol++, "Effective");

            mExcelView.setColWidth(mCol, 18);
            mExcelView.setColFormat(mCol, "dd/MM/yyyy  HH:mm:ss");
            mExcelView.setColAlignment(mCol, global::ClosedXML.Excel.XLDrawingHorizontalAlignment.Left);
            mExcelView.setCellValue(mRow, mCol++, "Capture Date");

            mExcelView.setColWidth(mCol, 8);
            mExcelView.setColFormat(mCol, "0");
            mExcelView.setColAlignment(mCol, global::ClosedXML.Excel.XLDrawingHorizontalAlignment.Left);
            mExcelView.setCellValue(mRow, mCol++, "Folio");

            mExcelView.setColWidth(mCol, 10);
            mExcelView.setColFormat(mCol, "dd/MM/yyyy");
            mExcelView.setColAlignment(mCol, global::ClosedXML.Excel.XLDrawingHorizontalAlignment.Left);
            mExcelView.setCellValue(mRow, mCol++, "Arrival");

            mExcelView.setColWidth(mCol, 10);
            mExcelView.setColFormat(mCol, "dd/MM/yyyy");
            mExcelView.setColAlignment(mCol, global::ClosedXML.Excel.XLDrawingHorizontalAlignment.Left);
            mExcelView.setCellValue(mRow, mCol++, "Departure");

            mExcelView.setColWidth(mCol, 15);
            mExcelView.setColFormat(mCol, "@");
            mExcelView.setColAlignment(mCol, global::ClosedXML.Excel.XLDrawingHorizontalAlignment.Left);
            mExcelView.setCellValue(mRow, mCol++, "Guest");

            mExcelView.setColWidth(mCol, 25);
            mExcelView.setColFormat(mCol, "@");
            mExcelView.setColAlignment(mCol, global::ClosedXML.Excel.XLDrawingHorizontalAlignment.Left);
            // The seventh column is headed with the section title and holds the lookup value
            // supplied by pSelectStr.
            mExcelView.setCellValue(mRow, mCol++, pString);

            mExcelView.setColWidth(mCol, 25);
            mExcelView.setColFormat(mCol, "@");
            mExcelView.setColAlignment(mCol, global::ClosedXML.Excel.XLDrawingHorizontalAlignment.Left);
            mExcelView.setCellValue(mRow, mCol++, "Description");

            mExcelView.setColWidth(mCol, 15);
            mExcelView.setColFormat(mCol, "@");
            mExcelView.setColAlignment(mCol, global::ClosedXML.Excel.XLDrawingHorizontalAlignment.Left);
            mExcelView.setCellValue(mRow, mCol++, "Company");

            mExcelView.setColWidth(mCol, 12);
            mExcelView.setColAlignment(mCol, global::ClosedXML.Excel.XLDrawingHorizontalAlignment.Right);
            // Tax and Amount, columns 10 and 11, use the sheet's currency format, and
            // printUninvoicedTotals writes into these same two columns.
            mExcelView.setColFormat(mCol, mExcelView.getCurrencyFormat());
            mExcelView.setCellValue(mRow, mCol++, "Tax");

            mExcelView.setColWidth(mCol, 12);
            mExcelView.setColAlignment(mCol, global::ClosedXML.Excel.XLDrawingHorizontalAlignment.Right);
            mExcelView.setColFormat(mCol, mExcelView.getCurrencyFormat());
            mExcelView.setCellValue(mRow, mCol++, "Amount");

            mExcelView.setColWidth(mCol, 15);
            mExcelView.setColFormat(mCol, "@");
            mExcelView.setColAlignment(mCol, global::ClosedXML.Excel.XLDrawingHorizontalAlignment.Left);
            mExcelView.setCellValue(mRow, mCol++, "User");

            mRow++;
            mCol = 1;

        }

        /// <summary>
        /// Runs one section's query and writes one sheet row per result. It returns true only when
        /// at least one row was written, which it detects by comparing mRow with its value on
        /// entry.
        /// </summary>
        private async Task<bool> UninvoicedTransactions(DateTime pStartDate, DateTime pEndDate, string pSelectStr, string pWhereStr, string pJoinStr, string pOrderStr, bool pIsCancelledInv)
        {
            int rowCount = mRow;
            decimal total;
            // Moves the end date to the last second of its day, so a range ending on a given day
            // includes transactions effective at any time that day. For example, an end value of
            // 09:30 becomes 23:59:59 on the same day.
            pEndDate = pEndDate.Date;
            pEndDate = pEndDate.AddDays(1);
            pEndDate = pEndDate.AddSeconds(-1);
            // The selected columns, by position, are: effective date, creation date, reservation
            // ID, arrival, departure, guest name, the section column from pSelectStr, comments,
            // account name, Tax1, amount and user name. The loop below reads them by these
            // indexes, so inserting or reordering a column shifts every later cell. The WHERE
            // clause keeps transactions for the active venue that are not refunds, not refunded,
            // not cancelled, and not listed in the invoice-transaction table with the given
            // IsCancelled value.
            string queryStr = "SELECT  SdTransactions.DateEffective, SdTransactions.DateCreated, SdTransactions.ReservationID, (SELECT DateArrival FROM SdReservations WITH (NOLOCK) WHERE SdReservations.ReservationID = SdTransactions.ReservationID"
                + " AND SdTransactions.ReservationID IS NOT NULL), "
                + " (SELECT DateDepart  FROM SdReservations WITH (NOLOCK) WHERE SdReservations.ReservationID = SdTransactions.ReservationID AND SdTransactions.ReservationID IS NOT NULL), "
                + " (SELECT ("
                + GarletorCache.GetSharedTableName("SdContacts") + ".Firstname   + ' ' + " + GarletorCache.GetSharedTableName("SdContacts") + ".Lastname) FROM " + GarletorCache.GetSharedTableName("SdContacts")
                + " WITH (NOLOCK) WHERE " + GarletorCache.GetSharedTableName("SdContacts") + ".ContactID = (SELECT SdReservations.ContactID FROM SdReservations "
                + "WHERE SdReservations.ReservationID = SdTransactions.ReservationID)) AS Guest,"
                + pSelectStr
                + " SdTransactions.Comments, (SELECT  " + GarletorCache.GetSharedTableName("SdAccounts") + ".Name FROM " + GarletorCache.GetSharedTableName("SdAccounts")
                + " WITH (NOLOCK) WHERE " + GarletorCache.GetSharedTableName("SdAccounts") + ".AccountID = SdTransactions.AccountID) AS AccountName, "
                + "(SdTransactions.Tax1), SdTransactions.Amount, (SELECT (SdUsers.Firstname + ' ' + SdUsers.Lastname) FROM SdUsers WITH (NOLOCK) WHERE SdUsers.UserID = SdTransactions.UserID) AS UserName "
                + "FROM SdTransactions WITH (NOLOCK) " + pJoinStr + " WHERE SdTransactions.TransactionID NOT IN "
                + "( SELECT TransactionID FROM SxInvoiceTransaction WITH (NOLOCK) WHERE IsCancelled = " + DatabaseHandler.SQLBoolean(pIsCancelledInv) + " ) "
                + "AND (SdTransactions.Refund_TransactionID IS NULL AND SdTransactions.Refunded=" + DatabaseHandler.SQLBoolean(false) + ") AND SdTransactions.VenueID = " + GarletorCache.ActiveVenue.VenueID + " AND SdTransactions.Cancel_TransactionID IS NULL"+
                getDateString() + pWhereStr + pOrderStr;
            try
            {
                // The range is passed as parameters matched by name to @StartDate and @EndDate in
                // getDateString, and the start is truncated to midnight.
                List<DBParam> parameters = new List<DBParam>();
                
                DBParam parameter = new DBParam();
                parameter.Name = "@StartDate";
                parameter.DBType = DbType.DateTime;
                parameter.Value = pStartDate.Date;
                parameters.Add(parameter);

                parameter = new DBParam();
                parameter.Name = "@EndDate";
                parameter.DBType = DbType.DateTime;
                parameter.Value = pEndDate;
                parameters.Add(parameter);

                DataTable dt = HelperClass.GetDataSetTable(await HelperClass.GetDataSet2(queryStr, parameters));
                foreach (DataRow dr in dt.Rows)
                {
                    mExcelView.setCellValue(mRow, mCol++, DBUtils.SQLObjectGetDateTime(dr[0]).ToString(""));
                    mExcelView.setCellValue(mRow, mCol++, DBUtils.SQLObjectGetDateTime(dr[1]).ToString(""));
                    // The folio column shows the reservation ID only when it is positive, and
                    // otherwise an empty string.
                    mExcelView.setCellValue(mRow, mCol++, (DBUtils.SQLObjectGetId(dr[2]) > 0) ? DBUtils.SQLObjectGetId(dr[2]).ToString() : "");
                    // An arrival or departure equal to SqlDateTime.MinValue is left blank, but
                    // mCol still advances so that later cells stay under their headers.
                    if (DBUtils.SQLObjectGetDateTime(dr[3]) != SqlDateTime.MinValue)
                        mExcelView.setCellValue(mRow, mCol++, DBUtils.SQLObjectGetDateTime(dr[3]).ToString(""));
                    else
                        mCol++;

                    if (DBUtils.SQLObjectGetDateTime(dr[4]) != SqlDateTime.MinValue)
                        mExcelView.setCellValue(mRow, mCol++, DBUtils.SQLObjectGetDateTime(dr[4]).ToString(""));
                    else
                        mCol++;

                    mExcelView.setCellValue(mRow, mCol++, DBUtils.SQLObjectGetString(dr[5]).Trim());
                    mExcelView.setCellValue(mRow, mCol++, DBUtils.SQLObjectGetString(dr[6]).Trim());
                    mExcelView.setCellValue(mRow, mCol++, DBUtils.SQLObjectGetString(dr[7]).Trim());
                    mExcelView.setCellValue(mRow, mCol++, DBUtils.SQLObjectGetString(dr[8]).Trim());

                    // Tax and amount are added to the section totals as they are written, with one
                    // local variable reused for both.
                    total = DBUtils.SQLObjectGetDecimal(dr[9]);
                    mTotalUnInvTax = mTotalUnInvTax + total;
                    mExcelView.setCellValue(mRow, mCol++, total);

                    total = DBUtils.SQLObjectGetDecimal(dr[10]);
                    mTotalUnInvAmount = mTotalUnInvAmount + total;
                    mExcelView.setCellValue(mRow, mCol++, total);
                    mExcelView.setCellValue(mRow, mCol++, DBUtils.SQLObjectGetString(dr[11]).Trim());
                    mRow++;
                    // Resetting the column here means the next row starts at column 1, matching
                    // the header layout.
                    mCol = 1;
                }
            }
            catch (Exception ex)
            {
                // Rethrows with the same message and keeps the caught exception as the inner
                // exception.
                throw new Exception(ex.Message, ex);
            }
            return (rowCount != mRow) ? true : false;
        }
        /// <summary>
        /// This condition is appended after the fixed conditions, and both bounds are inclusive,
        /// which is why the end date is pushed to 23:59:59.
        /// </summary>
        private string getDateString()
        {
            return " AND SdTransactions.DateEffective  >= @StartDate AND SdTransactions.DateEffective <= @EndDate ";
        }
        /// <summary>
        /// Writes a bold Totals row with the tax sum in column 10 and the amount sum in column 11.
        /// It then sets both sums to zero so the next section starts from 0, and leaves one blank
        /// row before that section.
        /// </summary>
        private void printUninvoicedTotals()
        {
            mCol = 1;
            mExcelView.setRowFontBold(mRow);
            mExcelView.setCellValue(mRow, mCol, "Totals");
            mCol = 10;
            mExcelView.setCellValue(mRow, mCol++, mTotalUnInvTax);
            mExcelView.setCellValue(mRow++, mCol, mTotalUnInvAmount);

            mTotalUnInvAmount = 0;
            mTotalUnInvTax = 0;

            mCol = 1;
            mRow++;
        }

    }
}
