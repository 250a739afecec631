/*
 * Builds a spreadsheet report of the active venue's commission and allowance transactions that are
 * marked as paid, and returns it as a ReportModel. GetCommissionsPaidReport runs the steps in
 * order: printCommHeader writes the styled header row, getCommDetails queries the transactions and
 * writes one row each while adding tax and amount into running totals, and printCommTotals writes
 * and then clears those totals. All three share mExcelView and the cursor fields mRow and mCol, so
 * each leaves mRow on the next free row and mCol at column 1. When no data row is written, a
 * placeholder message replaces the totals row.
 */
using ClosedXML.Excel;
using DatabaseHandlers;
using Infrastructure.Common.Utilities;
using Infrastructure.Common.Models;
using Infrastructure.Common.Enums;
using BelraBex;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlTypes;
using System.Threading.Tasks;

namespace TorteBex.Companies
{
    public class CommissionsPaid
    {
        /// <summary>
        /// Next sheet row to write; it starts at 1, so the header takes row 1 and data begins at
        /// row 2.
        /// </summary>
        private int mRow = 1;
        /// <summary>
        /// Current column within the row. Each writer resets it to 1 once its row is finished.
        /// </summary>
        private int mCol = 1;
        private ClosedXML mExcelView;
        /// <summary>
        /// Running sums filled by getCommDetails and cleared by printCommTotals after they are
        /// printed.
        /// </summary>
        private decimal mTotalUnInvAmount;
        private decimal mTotalUnInvTax;

        /// <summary>
        /// Creates a fresh sheet, writes the header, data and totals, then converts the sheet with
        /// its title and description lines. The transaction query is awaited synchronously through
        /// Result.
        /// </summary>
        public ReportModel GetCommissionsPaidReport()
        {
            mExcelView = new ClosedXML("Commissions Paid or Written Off");

            List<string> reportParameter = new List<string>
            {
                "This report displays all paid or written off commission transactions up until the " + Methods.GetCurrentDate().Date.ToString("dd/MM/yyyy"),
                "The company that was owed the commission and invoiced you for the amount, has been paid by you using the commission management system in Lordalia.",
                "Total Commission paid off can be viewed on the report, as well as the amounts paid to each company and the guest details."
            };

            mCol = 1;
            // Keeps only commission or allowance expense types that are flagged as paid;
            // getCommDetails appends this text after its own filters.
            string whereStr = " AND (SdTransactions.ExpenseTypeID = " + (int)ExpenseType.Expense_Commission + " OR SdTransactions.ExpenseTypeID = " + (int)ExpenseType.Expense_Allowance + ") AND SdTransactions.CommissionPaid = " + DatabaseHandler.SQLBoolean(true);

            printCommHeader();
            // The dates span from the SQL datetime minimum to the day before DateTime.MaxValue,
            // and getCommDetails stretches the end to the last second of that day. A false result
            // means no row was written and mRow did not move.
            if (getCommDetails(SqlDateTime.MinValue.Value, DateTime.MaxValue.AddDays(-1), whereStr, false).Result)
            {
                printCommTotals();
            }
            else
            {
                // mRow is still the first row after the header here, so the message takes the
                // place of the first data row.
                mExcelView.setCellValue(mRow, 1, "No Values Returned");
            }

            // The current date is passed twice, as the last two arguments of the conversion.
            return ReportConverter.Converter.ConvertFromExcel(
                mExcelView,
                "Commissions Paid or Written Off",
                reportParameter,
                Methods.GetCurrentDate(),
                Methods.GetCurrentDate()
            );
        }

        /// <summary>
        /// Writes the totals under the last data row. For example, three data rows fill rows 2 to 4
        /// and leave mRow at 5, so the totals go on row 5 and mRow ends at 7, leaving one blank
        /// row.
        /// </summary>
        private void printCommTotals()
        {
            mCol = 1;
            mExcelView.setRowFontBold(mRow);
            mExcelView.setCellValue(mRow, mCol, "Totals");
            // Columns 10 and 11 hold Tax and Amount in the header layout, so the totals line up
            // under them.
            mCol = 10;

            mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Right);
            mExcelView.setCellValue(mRow, mCol++, mTotalUnInvTax);

            mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Right);
            // The post-increment moves mRow past the totals row only after the amount has been
            // written to it.
            mExcelView.setCellValue(mRow++, mCol, mTotalUnInvAmount);

            // Clearing the totals lets a later block of rows start its sums from zero.
            mTotalUnInvAmount = 0;
            mTotalUnInvTax = 0;
            mCol = 1;
            mRow += 1;
        }

        /// <summary>
        /// Writes the bold header row and sets the width, format and alignment of each column. Data
        /// rows rely on this column order, and printCommTotals relies on Tax and Amount being
        /// columns 10 and 11.
        /// </summary>
        private void printCommHeader()
        {
            mCol = 1;
            mExcelView.setPageOrientation(true);

            // Gives columns 1 to 11 a small font and left alignment. Later per-column settings
            // override the alignment for Tax and Amount.
            for (int i = 1; i <= 11; i++)
            {
                mExcelView.setColFontSize(i, 8);
                mExcelView.setColAlignment(i, XLDrawingHorizontalAlignment.Left);
            }

            mExcelView.setRowFontBold(mRow);
            // Marks the current row as part of the sheet's column-header range.
            mExcelView.addRowToColumnHeadersRange(mRow);
            
            mExcelView.setColWidth(mCol, 20);
            mExcelView.setCellValue(mRow, mCol++, "Company");

            mExcelView.setColWidth(mCol, 10);
            mExcelView.setCellValue(mRow, mCol++, "Inv. Number");

            mExcelView.setColWidth(mCol, 10);
            mExcelView.setCellValue(mRow, mCol++, "Folio");

            mExcelView.setColWidth(mCol, 12);
            mExcelView.setColFormat(mCol, "dd/MM/yyyy");
            mExcelView.setCellValue(mRow, mCol++, "Inv. Date");

            mExcelView.setColWidth(mCol, 12);
            mExcelView.setColFormat(mCol, "dd/MM/yyyy");
            mExcelView.setCellValue(mRow, mCol++, "Effective Date");

            mExcelView.setColWidth(mCol, 17);
            mExcelView.setColFormat(mCol, "dd/MM/yyyy  HH:mm:ss");
            mExcelView.setCellValue(mRow, mCol++, "Capture Date");

            mExcelView.setColWidth(mCol, 12);
            mExcelView.setColFormat(mCol, "dd/MM/yyyy");
            mExcelView.setCellValue(mRow, mCol++, "Arrival");

            mExcelView.setColWidth(mCol, 12);
            mExcelView.setColFormat(mCol, "dd/MM/yyyy");
            mExcelView.setCellValue(mRow, mCol++, "Departure");

            mExcelView.setColWidth(mCol, 20);
            mExcelView.setCellValue(mRow, mCol++, "Guest");

            mExcelView.setColWidth(mCol, 17);
            mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Right);
            mExcelView.setColFormat(mCol, mExcelView.getCurrencyFormat());
            mExcelView.setCellValue(mRow, mCol++, "Tax");

            mExcelView.setColWidth(mCol, 17);
            mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Right);
            mExcelView.setColFormat(mCol, mExcelView.getCurrencyFormat());
            mExcelView.setCellValue(mRow, mCol++, "Amount");

            mExcelView.setColWidth(mCol, 22);
            mExcelView.setCellValue(mRow, mCol++, "User");

            mRow += 1;
            mCol = 1;
        }

        /// <summary>
        /// Selects the matching transactions and writes each one as a row at the cursor, adding
        /// Tax1 and Amount into the running totals. It returns true when at least one row was
        /// written. pIsCancelled chooses between cancelled and non-cancelled transactions.
        /// </summary>
        private async Task<bool> getCommDetails(DateTime pStartDate, DateTime pEndDate, string pWhereStr, bool pIsCancelled)
        {
            decimal value = 0;

            // The starting row is saved so the end of the method can tell whether any row was
            // added.
            int rowCount = mRow;
            // Moves the end to the last second of its day, so 30 Dec 9999 becomes 30 Dec 9999 at
            // 23:59:59.
            pEndDate = pEndDate.Date.AddDays(1).AddSeconds(-1);

            // The result columns come in a fixed order that the loop reads by index: account name,
            // invoice id, reservation id, invoice issue date, effective date, created date,
            // arrival, departure, guest name, Tax1, Amount and user name. An expense-type column
            // follows, which the loop does not read. The left join keeps transactions that have no
            // reservation, because for them Conf_ReservationID is null.
            string cmdStr = "SELECT " +
                            "(SELECT " + GarletorCache.GetSharedTableName("SdAccounts") + ".Name " +
                            "FROM " + GarletorCache.GetSharedTableName("SdAccounts") + " WITH (NOLOCK) " +
                            "WHERE " + GarletorCache.GetSharedTableName("SdAccounts") + ".AccountID = SdTransactions.AccountID), " +
                            "(SELECT TOP 1 SdInvoices.InvoiceID " +
                            "FROM SdInvoices WITH (NOLOCK) " +
                            "INNER JOIN SxInvoiceTransaction WITH (NOLOCK) ON SdInvoices.InvoiceID=SxInvoiceTransaction.InvoiceID " +
                            "WHERE SxInvoiceTransaction.TransactionID=SdTransactions.TransactionID AND SxInvoiceTransaction.IsCancelled=" + DatabaseHandler.SQLBoolean(false) + "), " +
                            "SdTransactions.ReservationID, " +
                            "(SELECT TOP 1 SdInvoices.IssueDate " +
                            "FROM SdInvoices WITH (NOLOCK) " +
                            "INNER JOIN SxInvoiceTransaction WITH (NOLOCK) ON SdInvoices.InvoiceID=SxInvoiceTransaction.InvoiceID " +
                            "WHERE SxInvoiceTransaction.TransactionID=SdTransactions.TransactionID AND SxInvoiceTransaction.IsCancelled=" + DatabaseHandler.SQLBoolean(false) + "), " +
                            "SdTransactions.DateEffective, SdTransactions.DateCreated, " +
                            "(SELECT DateArrival " +
                                "FROM SdReservations WITH (NOLOCK) " +
                                "WHERE SdReservations.ReservationID = SdTransactions.ReservationID AND SdTransactions.ReservationID IS NOT NULL), " +
                            "(SELECT DateDepart  " +
                                "FROM SdReservations WITH (NOLOCK) " +
                                "WHERE SdReservations.ReservationID = SdTransactions.ReservationID AND SdTransactions.ReservationID IS NOT NULL), " +
                            "(SELECT (" + GarletorCache.GetSharedTableName("SdContacts") + ".Firstname + ' ' + " + GarletorCache.GetSharedTableName("SdContacts") + ".Lastname) " +
                            "FROM " + GarletorCache.GetSharedTableName("SdContacts") + " WITH (NOLOCK) " +
                            "WHERE " + GarletorCache.GetSharedTableName("SdContacts") + ".ContactID = (SELECT SdReservations.ContactID " +
                                                                            "FROM SdReservations WITH (NOLOCK) " +
                                                                            "WHERE SdReservations.ReservationID = SdTransactions.ReservationID)), " +
                            "(SdTransactions.Tax1), SdTransactions.Amount, " +
                            "(SELECT (SdUsers.Firstname + ' ' + SdUsers.Lastname) " +
                            "FROM SdUsers WITH (NOLOCK) " +
                            "WHERE SdUsers.UserID = SdTransactions.UserID " +
                            ") AS UserName, " +
                            "(SELECT T.ExpenseTypeID from SdTransactions T WITH (NOLOCK) WHERE T.Comm_TransactionID=SdTransactions.TransactionID AND T.Cancel_TransactionID is null) AS ExpenseTypeID " +
                            "FROM SdTransactions WITH (NOLOCK) " +
                            "LEFT OUTER JOIN SdReservations WITH (NOLOCK) ON SdTransactions.ReservationID = SdReservations.ReservationID " +
                            "WHERE  SdTransactions.VenueID = " + GarletorCache.ActiveVenue.VenueID + " " +
                            "AND SdReservations.Conf_ReservationID IS NULL";

            if (pIsCancelled)
            {
                cmdStr += " AND SdTransactions.Cancel_TransactionID IS NOT NULL";
            }
            else
            {
                cmdStr += " AND SdTransactions.Cancel_TransactionID IS NULL";
            }

            // Ordering by account and then creation time groups each company's rows together in
            // date order.
            cmdStr = cmdStr + " " + pWhereStr + " ORDER BY SdTransactions.AccountID,SdTransactions.DateCreated";

            var parameters = new List<Infrastructure.Common.Structs.DBParam>();
            var param1 = new Infrastructure.Common.Structs.DBParam();
            param1.Name = "@StartDate";
            param1.DBType = DbType.DateTime;
            param1.Value = pStartDate.Date;
            parameters.Add(param1);

            var param2 = new Infrastructure.Common.Structs.DBParam();
            param2.Name = "@EndDate";
            param2.DBType = DbType.DateTime;
            param2.Value = pEndDate;
            parameters.Add(param2);

            // The loop writes the cells in column order, so mCol moves to match the header layout.
            DataTable dt = HelperClass.GetDataSetTable(await HelperClass.GetDataSet2(cmdStr, parameters));
            foreach (DataRow dr in dt.Rows)
            {
                // A null company name is shown as "n/a", and a non-positive invoice id is left
                // blank.
                mExcelView.setCellValue(mRow, mCol++, DBUtils.SQLObjectGetString(dr[0]) == null ? "n/a" : DBUtils.SQLObjectGetString(dr[0]).Trim());
                mExcelView.setCellValue(mRow, mCol++, DBUtils.SQLObjectGetId(dr[1]) <= 0 ? "" : Convert.ToString(DBUtils.SQLObjectGetId(dr[1])));
                mExcelView.setCellValue(mRow, mCol++, DBUtils.SQLObjectGetId(dr[2]));
                // A date equal to SqlDateTime.MinValue is shown as "n/a". Other dates are written
                // as text from ToString().
                mExcelView.setCellValue(mRow, mCol++, (DBUtils.SQLObjectGetDateTime(dr[3]) == SqlDateTime.MinValue.Value) ? "n/a" : DBUtils.SQLObjectGetDateTime(dr[3]).ToString());
                mExcelView.setCellValue(mRow, mCol++, (DBUtils.SQLObjectGetDateTime(dr[4]) == SqlDateTime.MinValue.Value) ? "n/a" : DBUtils.SQLObjectGetDateTime(dr[4]).ToString());
                mExcelView.setCellValue(mRow, mCol++, (DBUtils.SQLObjectGetDateTime(dr[5]) == SqlDateTime.MinValue.Value) ? "n/a" : DBUtils.SQLObjectGetDateTime(dr[5]).ToString());
                mExcelView.setCellValue(mRow, mCol++, (DBUtils.SQLObjectGetDateTime(dr[6]) == SqlDateTime.MinValue.Value) ? "n/a" : DBUtils.SQLObjectGetDateTime(dr[6]).ToString());
                mExcelView.setCellValue(mRow, mCol++, (DBUtils.SQLObjectGetDateTime(dr[7]) == SqlDateTime.MinValue.Value) ? "n/a" : DBUtils.SQLObjectGetDateTime(dr[7]).ToString());
                // A missing guest name falls back to the word "Guest".
                mExcelView.setCellValue(mRow, mCol++, DBUtils.SQLObjectGetString(dr[8]) == null ? "Guest" : DBUtils.SQLObjectGetString(dr[8]).Trim());

                // The same value is written to the cell and added to its total, so the totals row
                // always matches the sum of the column.
                value = DBUtils.SQLObjectGetDecimal(dr[9]);
                mTotalUnInvTax += value;
                mExcelView.setCellValue(mRow, mCol++, value);

                value = DBUtils.SQLObjectGetDecimal(dr[10]);
                mTotalUnInvAmount += value;
                mExcelView.setCellValue(mRow, mCol++, value);

                mExcelView.setCellValue(mRow, mCol++, DBUtils.SQLObjectGetString(dr[11]) == null ? "n/a" : DBUtils.SQLObjectGetString(dr[11]).Trim());
                 
                // Moves to the next row and back to column 1 before the next record.
                mRow += 1;
                mCol = 1;
            }

            // An unchanged mRow means the query returned no rows.
            if (rowCount == mRow)
            {
                return false;
            }
            return true;
        }
    }
}
