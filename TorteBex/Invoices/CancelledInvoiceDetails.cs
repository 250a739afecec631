/*
 * Builds a spreadsheet report of cancelled invoices for a date range and turns it into a
 * ReportModel. GetCancelledInvoiceDetailsReport creates the ClosedXML sheet, picks which invoice
 * date column the range filters on, and writes and formats the header row. It then awaits
 * getChargeExpensePaymentAmounts, which queries the invoices with their charge, expense and
 * payment sums, writes one row per invoice, and ends with a grand total row or a notice. Both
 * methods write into the same sheet through the shared mRow and mCol cursor fields, so the header
 * must be written and mRow advanced before the data rows are appended. The filled sheet, a title
 * and description lines go to ReportConverter.Converter.ConvertFromExcel.
 */
using Infrastructure.Common.Models;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Data;
using System.Data.SqlTypes;
using TorteBex.ReportConverter;
using Infrastructure.Common.Structs;

namespace TorteBex.Invoices
{
    /// <summary>
    /// Keeps the sheet and the write position in instance fields rather than passing them, so the
    /// public method and its helper fill the same sheet one after the other.
    /// </summary>
    public class CancelledInvoiceDetails
    {
        /// <summary>
        /// Current 1-based column. Each setCellValue call passes mCol++, so writing a value also
        /// moves one column right, and every row starts by setting this back to 1.
        /// </summary>
        private int mCol = 1;
        /// <summary>
        /// Current 1-based row. It starts at 1 for the header and is incremented after the header,
        /// after each data row and after the total or notice row.
        /// </summary>
        private int mRow = 1;
        /// <summary>
        /// The sheet being built. It stays null until GetCancelledInvoiceDetailsReport assigns it,
        /// so the helper can only run after that assignment.
        /// </summary>
        private ClosedXML mExcelView;
        /// <summary>
        /// The integer values of these members (0, 1, 2) are what pByDate is compared against to
        /// choose the date column used in the WHERE clause.
        /// </summary>
        enum ByDate
        {
            EffectiveDate,
            CreatedDate,
            Cancelled,
        }

        /// <summary>
        /// Get the Cancelled Invoice Details Report.
        /// Cancelled Invoice Details Report query will be fetch all the Cancelled Invoice Records based on the Dates
        /// If pByDate=0, then date range will be effective date
        /// If pByDate=1, then date range will be created date
        /// If pByDate=2, then date range will be cancelled date
        /// </summary>
        /// <param name="pStartDate">From date to fetch the result</param>
        /// <param name="pEndDate">To date to fetch the result</param>
        /// <param name="pByDate">Based on the value it will fetch the result</param>
        /// <returns>Record has requested params of the type ReportModel</returns>
        public async Task<ReportModel> GetCancelledInvoiceDetailsReport(DateTime pStartDate, DateTime pEndDate, int pByDate)
        {
            // A new sheet is created on each call, so rows from an earlier report on this instance
            // are not carried into the new sheet.
            mExcelView = new ClosedXML("Cancelled Invoice Details");
            // These lines are not written into the sheet; they are passed to the converter with
            // the sheet at the end.
            var description = new List<string>()
            {
                "This report lists all the cancelled invoices for the period selected.",
                "The effective date, cancellation or created date can be used as the selection criteria.",
                "The effective date is the date that appears on the invoice. It is set as the creation date unless altered.",
                "The report displays all detail contained on an invoice including the user that cancelled the invoice and cancellation reason."
            };
            // Holds a WHERE condition that names @StartDate and @EndDate, whose values are
            // supplied later as parameters. For example, pByDate 2 filters on
            // SdInvoices.CancelDate.
            string vDateStr = String.Empty;
            if (pByDate == (int)ByDate.EffectiveDate)
            {
                vDateStr = " SdInvoices.IssueDate >=@StartDate AND SdInvoices.IssueDate <=@EndDate ";
            }
            else if (pByDate == (int)ByDate.CreatedDate)
            {
                vDateStr = " SdInvoices.DateCreated >=@StartDate AND SdInvoices.DateCreated  <=@EndDate ";
            }
            else if (pByDate == (int)ByDate.Cancelled)
            {
                vDateStr = "SdInvoices.CancelDate >=@StartDate  AND SdInvoices.CancelDate <=@EndDate ";
            }
            // Each header column gets its format, font size, width and alignment before its title
            // is written, and the mCol++ in setCellValue moves on to the next column. The result
            // is 14 columns, and "@" sets a text format.
            mCol = 1;
            // Marks row 1 as the column header range and makes it bold before any titles are
            // placed in it.
            mExcelView.addRowToColumnHeadersRange(mRow);
            mExcelView.setRowFontBold(mRow);
            mExcelView.setPageOrientation(true);
            mExcelView.setColFormat(mCol, "@");
            mExcelView.setColFontSize(mCol, 8);
            mExcelView.setColWidth(mCol, 8);
            mExcelView.setColAlignment(mCol, global::ClosedXML.Excel.XLDrawingHorizontalAlignment.Left);
            mExcelView.setCellValue(mRow, mCol++, "Inv. No.");
            mExcelView.setColFormat(mCol, "dd/MM/yyyy");
            mExcelView.setColFontSize(mCol, 8);
            mExcelView.setColWidth(mCol, 12);
            mExcelView.setColAlignment(mCol, global::ClosedXML.Excel.XLDrawingHorizontalAlignment.Left);
            mExcelView.setCellValue(mRow, mCol++, "Effective");
            mExcelView.setColFormat(mCol, "dd/MM/yyyy");
            mExcelView.setColFontSize(mCol, 8);
            mExcelView.setColWidth(mCol, 12);
            mExcelView.setColAlignment(mCol, global::ClosedXML.Excel.XLDrawingHorizontalAlignment.Left);
            mExcelView.setCellValue(mRow, mCol++, "Created");
            mExcelView.setColFormat(mCol, "@");
            mExcelView.setColFontSize(mCol, 8);
            mExcelView.setColWidth(mCol, 12);
            mExcelView.setColAlignment(mCol, global::ClosedXML.Excel.XLDrawingHorizontalAlignment.Left);
            mExcelView.setCellValue(mRow, mCol++, "Created By");
            mExcelView.setColFormat(mCol, "@");
            mExcelView.setColFontSize(mCol, 8);
            mExcelView.setColWidth(mCol, 8);
            mExcelView.setColAlignment(mCol, global::ClosedXML.Excel.XLDrawingHorizontalAlignment.Left);
            mExcelView.setCellValue(mRow, mCol++, "Folio");
            mExcelView.setColFormat(mCol, "@");
            mExcelView.setColFontSize(mCol, 8);
            mExcelView.setColWidth(mCol, 15);
            mExcelView.setColAlignment(mCol, global::ClosedXML.Excel.XLDrawingHorizontalAlignment.Left);
            mExcelView.setCellValue(mRow, mCol++, "Guest");
            mExcelView.setColFormat(mCol, "@");
            mExcelView.setColFontSize(mCol, 8);
            mExcelView.setColWidth(mCol, 17);
            mExcelView.setColAlignment(mCol, global::ClosedXML.Excel.XLDrawingHorizontalAlignment.Left);
            mExcelView.setCellValue(mRow, mCol++, "Account");
            // Columns 8 to 11 (Charges, Expenses, Payments, Total) share the currency format from
            // getCurrencyFormat and are right-aligned, unlike the other columns, which are
            // left-aligned.
            mExcelView.setColFormat(mCol, mExcelView.getCurrencyFormat());
            mExcelView.setColFontSize(mCol, 8);
            mExcelView.setColWidth(mCol, 17);
            mExcelView.setColAlignment(mCol, global::ClosedXML.Excel.XLDrawingHorizontalAlignment.Right);
            mExcelView.setCellValue(mRow, mCol++, "Charges");
            mExcelView.setColFormat(mCol, mExcelView.getCurrencyFormat());
            mExcelView.setColFontSize(mCol, 8);
            mExcelView.setColWidth(mCol, 17);
            mExcelView.setColAlignment(mCol, global::ClosedXML.Excel.XLDrawingHorizontalAlignment.Right);
            mExcelView.setCellValue(mRow, mCol++, "Expenses");
            mExcelView.setColFormat(mCol, mExcelView.getCurrencyFormat());
            mExcelView.setColFontSize(mCol, 8);
            mExcelView.setColWidth(mCol, 17);
            mExcelView.setColAlignment(mCol, global::ClosedXML.Excel.XLDrawingHorizontalAlignment.Right);
            mExcelView.setCellValue(mRow, mCol++, "Payments");
            mExcelView.setColFormat(mCol, mExcelView.getCurrencyFormat());
            mExcelView.setColFontSize(mCol, 8);
            mExcelView.setColWidth(mCol, 17);
            mExcelView.setColAlignment(mCol, global::ClosedXML.Excel.XLDrawingHorizontalAlignment.Right);
            mExcelView.setCellValue(mRow, mCol++, "Total");
            // Columns 12 to 14 line up with the cancel date, cancelling user and reason that the
            // helper writes only when pIsCancelled is true.
            mExcelView.setColFormat(mCol, "dd/MM/yyyy");
            mExcelView.setColFontSize(mCol, 8);
            mExcelView.setColWidth(mCol, 12);
            mExcelView.setColAlignment(mCol, global::ClosedXML.Excel.XLDrawingHorizontalAlignment.Left);
            mExcelView.setCellValue(mRow, mCol++, "Cancelled");
            mExcelView.setColFormat(mCol, "@");
            mExcelView.setColFontSize(mCol, 8);
            mExcelView.setColWidth(mCol, 15);
            mExcelView.setColAlignment(mCol, global::ClosedXML.Excel.XLDrawingHorizontalAlignment.Left);
            mExcelView.setCellValue(mRow, mCol++, "Cancelled User");
            mExcelView.setColFormat(mCol, "@");
            mExcelView.setColFontSize(mCol, 8);
            mExcelView.setColWidth(mCol, 20);
            mExcelView.setColAlignment(mCol, global::ClosedXML.Excel.XLDrawingHorizontalAlignment.Left);
            mExcelView.setCellValue(mRow, mCol++, "Cancelled Reason");
            // Moves below the header so the helper writes its first invoice on row 2.
            mRow++;

            // Passes true, so only invoices flagged as cancelled are selected and each row follows
            // the 14-column cancelled layout that matches the header above.
            await getChargeExpensePaymentAmounts(pStartDate, pEndDate, vDateStr, true);

            // Converts the finished sheet after all rows, including the total or notice row, have
            // been written.
            return ReportConverter.Converter.ConvertFromExcel(mExcelView, "Cancelled Invoice Details", description, pStartDate, pEndDate);
        }

        /// <summary>
        /// This Method is used to get all the cancelled invoice details and cancelled charges,
        /// cancelled expenses and cancelled payments
        /// </summary>
        /// <param name="pStartDate">From date to fetch the results</param>
        /// <param name="pEndDate">To date to fetch the results</param>
        /// <param name="pDateStr">Based on the DateStr, it will fetch the results</param>
        /// <param name="pIsCancelled">To fetch the results only for cancelled records</param>
        /// <returns>It will not return anything</returns>
        private async Task getChargeExpensePaymentAmounts(DateTime pStartDate, DateTime pEndDate, string pDateStr, bool pIsCancelled)
        {
            // The per-invoice amounts are overwritten on each row, while the vGrant totals
            // accumulate across all rows for the final total line.
            decimal vChargeAmount = 0.0m, vExpenseAmount = 0.0m, vPaymentAmount = 0.0m, vTotAmount = 0.0m, vGrantCharges = 0.0m, vGrantExpenses = 0.0m, vGrantPayments = 0.0m;
            // Records whether the query gave any rows. This decides between writing a totals row
            // and writing the "No Values were returned." notice.
            bool vValueReturned = false;
            String vSQLStr;
            // The query returns one row per invoice, with names and amounts filled in by
            // correlated subqueries. The loop reads the columns by position: 0 InvoiceID, 1
            // IssueDate, 2 DateCreated, 3 creator name, 4 ReservationID, 5 arrival, 6 departure, 7
            // guest, 8 account, 9 CancelDate, 10 cancelling user, 11 reason, 12 to 14 the charge,
            // expense and payment sums. Reordering the SELECT shifts every dr[...] index below.
            // Contact and account table names come from GetSharedTableName rather than being
            // written literally.
            vSQLStr = " SELECT SdInvoices.InvoiceID, SdInvoices.IssueDate,SdInvoices.DateCreated,(SELECT (SdUsers.Firstname + ' ' + SdUsers.Lastname) FROM SdUsers WITH (NOLOCK) WHERE SdUsers.UserID=SdInvoices.UserID) AS UserName, SdInvoices.ReservationID" +
                ",(SELECT SdReservations.DateArrival FROM SdReservations WITH (NOLOCK) WHERE SdReservations.ReservationID = SdInvoices.ReservationID)" +
                ",(SELECT SdReservations.DateDepart FROM SdReservations WITH (NOLOCK) WHERE SdReservations.ReservationID = SdInvoices.ReservationID)" +
                ",(SELECT (" + BelraBex.GarletorCache.GetSharedTableName("SdContacts") + ".Lastname + ' - '  + " + BelraBex.GarletorCache.GetSharedTableName("SdContacts") + ".Firstname) FROM " + BelraBex.GarletorCache.GetSharedTableName("SdContacts") + " WITH (NOLOCK) WHERE " + BelraBex.GarletorCache.GetSharedTableName("SdContacts") + ".Contactid= (SELECT SdReservations.ContactID FROM SdReservations WITH (NOLOCK) WHERE SdReservations.ReservationID = SdInvoices.ReservationID)) AS Guest " +
                ",(SELECT " + BelraBex.GarletorCache.GetSharedTableName("SdAccounts") + ".Name FROM " + BelraBex.GarletorCache.GetSharedTableName("SdAccounts") + " WITH (NOLOCK) WHERE " + BelraBex.GarletorCache.GetSharedTableName("SdAccounts") + ".AccountID=SdInvoices.AccountID) AS Account" +
                ",SdInvoices.CancelDate,(SELECT (SdUsers.Firstname + ' ' + SdUsers.Lastname) FROM SdUsers WITH (NOLOCK) WHERE SdUsers.UserID=SdInvoices.Cancel_UserID) AS CancUserName, SdInvoices.CancelReason" +
                ",(SELECT SUM(SxInvoiceTransaction.Amount) FROM SxInvoiceTransaction WITH (NOLOCK)  LEFT OUTER JOIN SdTransactions WITH (NOLOCK) ON SxInvoiceTransaction.TransactionID   = SdTransactions.TransactionID WHERE SxInvoiceTransaction.InvoiceID =  SdInvoices.InvoiceID " +
                " AND SxInvoiceTransaction.IsCancelled = " + DatabaseHandlers.DatabaseHandler.SQLBoolean(pIsCancelled) + " AND SdTransactions.Cancel_TransactionID IS NULL AND (SdTransactions.ProductID IS NOT NULL OR SdTransactions.LevyID IS NOT NULL)) as Charges" +
                ",(SELECT SUM(SxInvoiceTransaction.Amount) FROM SxInvoiceTransaction WITH (NOLOCK)  LEFT OUTER JOIN SdTransactions WITH (NOLOCK) ON SxInvoiceTransaction.TransactionID   = SdTransactions.TransactionID WHERE SxInvoiceTransaction.InvoiceID =  SdInvoices.InvoiceID " +
                " AND SxInvoiceTransaction.IsCancelled = " + DatabaseHandlers.DatabaseHandler.SQLBoolean(pIsCancelled) + " AND SdTransactions.Cancel_TransactionID IS NULL AND SdTransactions.ExpenseTypeID IS NOT NULL) as Expenses" +
                ",(SELECT SUM(SxInvoiceTransaction.Amount) FROM SxInvoiceTransaction WITH (NOLOCK)  LEFT OUTER JOIN SdTransactions WITH (NOLOCK) ON SxInvoiceTransaction.TransactionID   = SdTransactions.TransactionID WHERE SxInvoiceTransaction.InvoiceID =  SdInvoices.InvoiceID " +
                " AND SxInvoiceTransaction.IsCancelled = " + DatabaseHandlers.DatabaseHandler.SQLBoolean(pIsCancelled) + " AND SdTransactions.Cancel_TransactionID IS NULL AND SdTransactions.PaymentTypeID IS NOT NULL) as Payments FROM SdInvoices WITH (NOLOCK) WHERE " + pDateStr +
                " AND SdInvoices.IsCancelled   =  " + DatabaseHandlers.DatabaseHandler.SQLBoolean(pIsCancelled) + "";

            var parameters = new List<DBParam>();
            // The start value is truncated to midnight, so the whole first day is included by the
            // >= comparison.
            DBParam param = new DBParam()
            {
                Name = "@StartDate",
                DBType = DbType.DateTime,
                Value = pStartDate.Date
            };
            parameters.Add(param);
            // Extends the end to the last second of the chosen day so the <= comparison includes
            // the whole day. For example, an end value at 14:30 becomes 23:59:59 on that same day.
            param = new DBParam()
            {
                Name = "@EndDate",
                DBType = DbType.DateTime,
                Value = pEndDate.Date.AddDays(1).AddSeconds(-1)
            };
            parameters.Add(param);
            // Runs the query with both parameters, and GetDataSetTable picks out the table whose
            // rows are written below.
            DataSet dataSet = await HelperClass.GetDataSet2(vSQLStr, parameters);
            foreach (DataRow dr in HelperClass.GetDataSetTable(dataSet).Rows)
            {
                vValueReturned = true;
                // Reads the three sums from positions 12 to 14; each sum covers only invoice
                // transactions whose Cancel_TransactionID is null.
                vChargeAmount = BelraBex.DBUtils.SQLObjectGetDecimal(dr[12]);
                vExpenseAmount = BelraBex.DBUtils.SQLObjectGetDecimal(dr[13]);
                vPaymentAmount = BelraBex.DBUtils.SQLObjectGetDecimal(dr[14]);
                // Resets to the first column so every invoice row starts at column 1, whatever
                // width the previous row reached.
                mCol = 1;
                mExcelView.setCellValue(mRow, mCol++, BelraBex.DBUtils.SQLObjectGetId(dr[0]));
                mExcelView.setCellValue(mRow, mCol++, BelraBex.DBUtils.SQLObjectGetDateTime(dr[1]).ToString());
                mExcelView.setCellValue(mRow, mCol++, BelraBex.DBUtils.SQLObjectGetDateTime(dr[2]).ToString());
                mExcelView.setCellValue(mRow, mCol++, BelraBex.DBUtils.SQLObjectGetString(dr[3]));
                // The Folio cell holds the reservation id, and stays blank when SQLObjectGetId
                // gives -1 for that value.
                mExcelView.setCellValue(mRow, mCol++, ((BelraBex.DBUtils.SQLObjectGetId(dr[4]) != -1) ? Convert.ToInt32(dr[4]).ToString() : ""));
                // The non-cancelled layout adds arrival, departure and nights columns. Nights is
                // (departure - arrival).Days, so dates three days apart give "3". If either date
                // equals SqlDateTime.MinValue, three blank cells keep the later columns aligned.
                if (!pIsCancelled)
                {
                    if (BelraBex.DBUtils.SQLObjectGetDateTime(dr[5]) != SqlDateTime.MinValue && BelraBex.DBUtils.SQLObjectGetDateTime(dr[6]) != SqlDateTime.MinValue)
                    {
                        mExcelView.setCellValue(mRow, mCol++, BelraBex.DBUtils.SQLObjectGetDateTime(dr[5]).ToString());
                        mExcelView.setCellValue(mRow, mCol++, BelraBex.DBUtils.SQLObjectGetDateTime(dr[6]).ToString());
                        mExcelView.setCellValue(mRow, mCol++, (BelraBex.DBUtils.SQLObjectGetDateTime(dr[6]) - BelraBex.DBUtils.SQLObjectGetDateTime(dr[5])).Days.ToString());
                    }
                    else
                    {
                        mExcelView.setCellValue(mRow, mCol++, "");
                        mExcelView.setCellValue(mRow, mCol++, "");
                        mExcelView.setCellValue(mRow, mCol++, "");
                    }
                }
                // An empty guest name is shown as "POS" and an empty account name as "Guest", so
                // these cells are never left blank.
                mExcelView.setCellValue(mRow, mCol++, ((BelraBex.DBUtils.SQLObjectGetString(dr[7]) != "") ? BelraBex.DBUtils.SQLObjectGetString(dr[7]) : "POS"));
                mExcelView.setCellValue(mRow, mCol++, ((BelraBex.DBUtils.SQLObjectGetString(dr[8]) != "") ? BelraBex.DBUtils.SQLObjectGetString(dr[8]) : "Guest"));
                mExcelView.setCellValue(mRow, mCol++, vChargeAmount.ToString());
                mExcelView.setCellValue(mRow, mCol++, vExpenseAmount.ToString());
                mExcelView.setCellValue(mRow, mCol++, vPaymentAmount.ToString());
                // The grand totals add up the raw per-invoice amounts, not the strings written to
                // the cells.
                vGrantCharges += vChargeAmount;
                vGrantExpenses += vExpenseAmount;
                vGrantPayments += vPaymentAmount;
                // The row total is a plain sum of the three amounts. For example, 200 + 15 + 50
                // gives 265.
                vTotAmount = vChargeAmount + vExpenseAmount + vPaymentAmount;
                mExcelView.setCellValue(mRow, mCol++, vTotAmount.ToString());
                if (pIsCancelled)
                {
                    // A cancel date equal to SqlDateTime.MinValue is written as an empty cell
                    // instead of a date string.
                    mExcelView.setCellValue(mRow, mCol++, ((BelraBex.DBUtils.SQLObjectGetDateTime(dr[9]) != SqlDateTime.MinValue) ? BelraBex.DBUtils.SQLObjectGetDateTime(dr[9]).ToString() : ""));
                    mExcelView.setCellValue(mRow, mCol++, BelraBex.DBUtils.SQLObjectGetString(dr[10]));
                    mExcelView.setCellValue(mRow, mCol++, BelraBex.DBUtils.SQLObjectGetString(dr[11]));
                }
                // Advances after every invoice, so the totals or notice line lands directly under
                // the last row.
                mRow++;
            }
            if (vValueReturned)
            {
                // The grand total is the sum of the three grand column totals, which equals the
                // sum of the per-row totals.
                vTotAmount = vGrantCharges + vGrantExpenses + vGrantPayments;
                mCol = 1;
                mExcelView.setRowFontBold(mRow);
                mExcelView.setCellValue(mRow, mCol++, "Total");
                // Lines the totals up under the Charges column. The cancelled layout has Charges
                // at column 8, while the other layout has three extra date columns, which moves
                // Charges to column 11.
                if (pIsCancelled)
                {
                    mCol = 8;
                }
                else
                {
                    mCol = 11;
                }
                mExcelView.setCellValue(mRow, mCol++, vGrantCharges.ToString());
                mExcelView.setCellValue(mRow, mCol++, vGrantExpenses.ToString());
                mExcelView.setCellValue(mRow, mCol++, vGrantPayments.ToString());
                mExcelView.setCellValue(mRow, mCol++, vTotAmount.ToString());
                mRow++;
            }
            else
            {
                // With no rows, the notice goes in column 1 of the row right after the header, and
                // the post-increment still moves mRow past it.
                mExcelView.setCellValue(mRow++, 1, "No Values were returned.");
            }
        }
    }
}
