/*
 * Builds a monthly analysis workbook: a summary sheet of deposit balances, receipts grouped by
 * payment or expense type, and sales grouped by product or levy, followed by optional detail
 * sheets. MonthlyAnalysisReport creates the view, awaits doMonthEnd to fill it and converts the
 * result to a ReportModel. doMonthEnd fixes the month window and loads the refund and cancellation
 * transactions once. It then calls the section methods in a set order, because they share the row
 * cursors mRow and mLastRow and the running totals. The deposit sections cache their query results
 * on the summary pass, so the detailed pass lists the same rows.
 */
using ClosedXML.Excel;

using Infrastructure.Common.Models;
using Infrastructure.Common.Structs;

using TorteBex.Deposits;
using TorteBex.ReportConverter;

using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Threading.Tasks;

namespace TorteBex.Transactions
{
    /// <summary>
    /// Sections pass results to each other only through the fields below, not through return
    /// values. Every section method returns a bare Task and leaves its output in the sheet, in mRow
    /// or mLastRow, or in the decimal totals.
    /// </summary>
    public class MonthlyAnalysis
    {
        /// <summary>
        /// The sheet builder that every section writes into through setCellValue and the row and
        /// column formatting calls. MonthlyAnalysisReport creates a new one for each run.
        /// </summary>
        private ClosedXML mExcelView;
        /// <summary>
        /// Refund and cancellation transactions for the month. doMonthEnd loads them once and
        /// passes them unchanged to every GetRefundAmount and GetCancellationFee call, so each
        /// deposit row is matched against the same list.
        /// </summary>
        private List<AccountingTransStruct> mTrans;
        /// <summary>
        /// Supplies mTrans and answers the per-row GetRefundAmount and GetCancellationFee calls.
        /// doMonthEnd replaces it with a new instance on every run.
        /// </summary>
        private OnHandAtMonthEnd mAtMonthEnd;

        /// <summary>
        /// Cached result of the brought-forward query. Null means it is not yet loaded this run, so
        /// depbf queries once and its detailed call reuses the same rows.
        /// </summary>
        private DataTable mDepBFDataTable;
        /// <summary>
        /// Cached result of the carried-forward query, filled by the summary call of depcf and
        /// reused by its detailed call.
        /// </summary>
        private DataTable mDepCFDataTable;
        /// <summary>
        /// Cached result of the received-deposits query, filled by the summary call of deprc and
        /// reused by its detailed call.
        /// </summary>
        private DataTable mDepRcDataTable;
        /// <summary>
        /// Cached result of the applied-deposits query, filled by the summary call of depap and
        /// reused by its detailed call.
        /// </summary>
        private DataTable mDepApDataTable;

        private int mCol;
        /// <summary>
        /// Current write row, shared by all sections. doMonthEnd sets it before each summary block.
        /// Detailed sections write their header at the row it holds on entry and advance it before
        /// each data row.
        /// </summary>
        private int mRow;
        /// <summary>
        /// Bottom of the summary sheet's two side-by-side lists. income and sales raise it to their
        /// own end row. doMonthEnd then steps it down to place the totals, the carried-forward line
        /// and the two footnotes. In summary mode depcf reads this field instead of mRow.
        /// </summary>
        private int mLastRow = 1;
        /// <summary>
        /// First instant of the reporting month: midnight on day 1.
        /// </summary>
        private DateTime mStart;
        private DateTime mEnd;

        /// <summary>
        /// Added into mIncome together with mDepap when the total-income line is written.
        /// doMonthEnd sets it to zero at the start of each run.
        /// </summary>
        private decimal mIhdeb;
        /// <summary>
        /// Applied-deposit total from depap. After the summary call it holds the absolute value,
        /// which doMonthEnd adds into mIncome. A later detailed call recomputes it with its sign.
        /// </summary>
        private decimal mDepap;
        /// <summary>
        /// Sum of the absolute amounts of every income group. The deposit totals are added to it
        /// when doMonthEnd writes the totals row.
        /// </summary>
        private decimal mIncome;
        /// <summary>
        /// Running sales total: the accommodation and conference amounts plus each other product
        /// and levy line that sales lists.
        /// </summary>
        private decimal mSales;

        /// <summary>
        /// Entry point. doMonthEnd uses only the year and month of pStartDate. The five flags
        /// choose which detail sheets follow the summary: brought forward, received, applied,
        /// carried forward and the accommodation list.
        /// </summary>
        public async Task<ReportModel> MonthlyAnalysisReport(DateTime pStartDate, bool pHeldBF,
                                              bool pReceived, bool pApplied,
                                              bool pHeldCF, bool pAccomIncome)
        {
            // Explanatory text handed to the converter along with the header. This class does not
            // write it into the sheet.
            List<string> description = new List<string>();
            string header = "Monthly Analysis";
            description.Add("This report gives an overview of total income & total sales for the month specified by the user and includes deposits applied, deposits received and deposits held c/f or b/f.");
            description.Add("Totals of all payment types, charges types and expenses types that were applied during that month reflect on this report.");
            description.Add("All charges reflect at the transactions effective date and all receipts reflect the transactions capture date.");
            description.Add("Total amounts received from just accommodation or just conferences can also be viewed on the report.");
            description.Add("User is given the option of which transactions to display on the report.");
            // A new view for each call, so output from an earlier run on this instance is not
            // carried into this one.
            this.mExcelView = new ClosedXML("Monthly Analysis");
            // Must finish before the conversion below, because the view is filled entirely inside
            // doMonthEnd.
            await this.doMonthEnd(pStartDate, pHeldBF,
                            pReceived, pApplied,
                            pHeldCF, pAccomIncome);
            // pStartDate is passed for both date arguments. The month window itself exists only in
            // mStart and mEnd.
            return ReportConverter.Converter.ConvertFromExcel(this.mExcelView, header, description, pStartDate, pStartDate);
        }

        /// <summary>
        /// Runs the whole report in a fixed order. The summary pass calls every section with
        /// detailed set to false, which also fills the four deposit caches. The optional detailed
        /// passes come afterwards and reuse those caches. Any exception from any step is rethrown
        /// wrapped in one with the message Could not run Month-end, with the original kept as the
        /// inner exception.
        /// </summary>
        private async Task doMonthEnd(DateTime pStartDate, bool pHeldBF,
                            bool pReceived, bool pApplied,
                            bool pHeldCF, bool pAccomIncome)
        {
            try
            {
                // Truncates to midnight on day 1 of the chosen month, whatever day and time were
                // supplied.
                this.mStart = new DateTime(pStartDate.Year, pStartDate.Month, 1).Date;
                // Steps in this order: plus one day, minus one second, plus one month, minus one
                // day. From midnight on day 1 of a 31-day month this gives midnight on day 2, then
                // 23:59:59 on day 1, then 23:59:59 on day 1 of the next month, then 23:59:59 on
                // day 31. For a 28-day February the last step lands on day 28. AddMonths is
                // applied on day 1, so it never has to clamp a day the next month lacks.
                this.mEnd = this.mStart.Date.AddDays(1).AddSeconds(-1).AddMonths(1).AddDays(-1);
                this.mAtMonthEnd = new OnHandAtMonthEnd();
                // Loaded before any section runs, because every deposit section passes this list
                // into the refund and fee lookups.
                this.mTrans = await this.mAtMonthEnd.GetRefundsAndCacellations(this.mStart, this.mEnd);
                // Cursors and totals are reset so that a second run on the same instance starts
                // from row 1 with all totals at zero.
                this.mCol = 1;
                this.mRow = 1;
                this.mLastRow = 1;
                this.mIhdeb = 0;
                this.mDepap = 0;
                this.mIncome = 0;
                this.mSales = 0;
                // Clearing the caches forces each deposit section to query again on its summary
                // call. Without this, a second run would reuse the previous run's deposit rows.
                this.mDepBFDataTable = null;
                this.mDepCFDataTable = null;
                this.mDepRcDataTable = null;
                this.mDepApDataTable = null;
                // Columns 1 to 10 get the 8-point font. The summary layout uses columns 1 to 7,
                // and the detail sheets use up to column 9.
                for (int i = 1; i <= 10; i++)
                {
                    this.mExcelView.setColFontSize(i, 8);
                }
                // Summary layout: columns 1 and 3 hold the left label and amount, and columns 5
                // and 7 hold the right label and amount. Columns 2, 4 and 6 are narrow spacers
                // between them.
                this.mExcelView.setColWidth(1, 30);
                this.mExcelView.setColWidth(2, 3);
                this.mExcelView.setColWidth(3, 16);
                this.mExcelView.setColWidth(4, 5);
                this.mExcelView.setColWidth(5, 20);
                this.mExcelView.setColWidth(6, 3);
                this.mExcelView.setColWidth(7, 16);
                // Only the two amount columns are right-aligned and given the currency format.
                this.mExcelView.setColAlignment(3, XLDrawingHorizontalAlignment.Right);
                this.mExcelView.setColAlignment(7, XLDrawingHorizontalAlignment.Right);
                this.mExcelView.setColFormat(3, this.mExcelView.getCurrencyFormat());
                this.mExcelView.setColFormat(7, this.mExcelView.getCurrencyFormat());
                // mRow is 1 here, so Deposits Held b/f lands on row 1, left side. This call also
                // fills mDepBFDataTable.
                await this.depbf(false);
                // Row 5 holds Deposits Applied on the left and Deposits Received on the right,
                // since both calls write at the same mRow. The right side of rows 1 and 2 is later
                // taken by sales for Accommodation and Conferencing.
                this.mRow = 5;
                // Must run before the totals row. Its summary call leaves mDepap as the absolute
                // value that is added into mIncome below.
                await this.depap(false);
                await this.deprc(false);
                // income lists its groups down the left side, starting at row 7.
                this.mRow = 7;
                await this.income();
                // Reset to 7 so the sales lines run down the right side beside the income lines.
                // Each method raises mLastRow to its own end, so mLastRow ends below the longer
                // list. Example: three income groups leave mRow at 11 and two sales lines leave it
                // at 10, so mLastRow is 11.
                this.mRow = 7;
                await this.sales();
                // Continuing the example, the totals go on row 12.
                this.mLastRow++;
                this.mExcelView.setRowFontBold(this.mLastRow);
                // Income is final only here, after both depap and income have run. mSales is
                // already complete.
                this.mIncome += this.mIhdeb + this.mDepap;
                this.mExcelView.setCellValue(this.mLastRow, 1, "Total Income");
                this.mExcelView.setCellValue(this.mLastRow, 3, this.mIncome);
                this.mExcelView.setCellValue(this.mLastRow, 5, "Total Sales");
                this.mExcelView.setCellValue(this.mLastRow, 7, this.mSales);
                // The two steps leave a blank row, so Deposits Held c/f lands on row 14 in the
                // example.
                this.mLastRow++;
                this.mLastRow++;
                // In summary mode depcf writes at mLastRow, so the two increments above decide
                // where its line goes.
                await this.depcf(false);
                // Another blank row comes before the two footnote lines. The post-increments leave
                // mLastRow one row past the second footnote.
                this.mLastRow++;
                this.mLastRow++;
                this.mExcelView.setCellValue(this.mLastRow++, 1, "Charges reflected at effective date");
                this.mExcelView.setCellValue(this.mLastRow++, 1, "Receipts reflected at capture date");
                // Requested detail sheets follow in this order. Each one starts at whatever mRow
                // the previous step left, and each deposit section reuses its cached rows.
                if (pHeldBF)
                {
                    await this.depbf(true);
                }
                if (pReceived)
                {
                    await this.deprc(true);
                }
                if (pApplied)
                {
                    // The detailed call recomputes mDepap without making it positive. The totals
                    // row has already been written, so the summary figures do not change.
                    await this.depap(true);
                }
                if (pHeldCF)
                {
                    await this.depcf(true);
                }
                if (pAccomIncome)
                {
                    // Lists accommodation and conference products. Unlike the deposit sections, it
                    // queries every time and keeps no cache.
                    await this.accom();
                }
            }
            catch (Exception ex)
            {
                // Wraps every failure in one message, whichever section or query raised it.
                throw new Exception("Could not run Month-end", ex);
            }
        }

        /// <summary>
        /// Brought-forward deposits: deposit transactions created before the month began that still
        /// count at its start. For each row, the stored amount, the value from GetRefundAmount and
        /// the value from GetCancellationFee are added into the balance, for example 500 + (-100) +
        /// 20 = 420. With detailed false it writes only the label and balance in columns 1 and 3 at
        /// mRow. With detailed true it adds a sheet, a header, one line per row, a totals line and
        /// a balance line.
        /// </summary>
        private async Task depbf(bool detailed)
        {
            decimal depbf = 0;
            decimal totalAmount = 0;
            decimal totalRefundAmount = 0;
            decimal totalCancellationFee = 0;

            // Header labels go in columns 1 to 8 at the current mRow. Data rows start on the next
            // row.
            if (detailed)
            {
                this.mExcelView.addSheet("Deposits Held b/f");
                this.mExcelView.setRowFontBold(5);
                this.mExcelView.setRowFontBold(this.mRow);
                this.mExcelView.setCellValue(this.mRow, 1, "Folio");
                this.mExcelView.setCellValue(this.mRow, 2, "Room");
                this.mExcelView.setCellValue(this.mRow, 3, "Guest");
                this.mExcelView.setColFormat(4, "dd/MM/yyyy");
                this.mExcelView.setCellValue(this.mRow, 4, "Arrival");
                this.mExcelView.setColFormat(5, "dd/MM/yyyy");
                this.mExcelView.setCellValue(this.mRow, 5, "Departure");
                this.mExcelView.setCellValue(this.mRow, 6, "Amount");
                this.mExcelView.setColAlignment(6, XLDrawingHorizontalAlignment.Right);
                this.mExcelView.setColAlignment(7, XLDrawingHorizontalAlignment.Right);
                this.mExcelView.setCellValue(this.mRow, 7, "Refund Amount");
                this.mExcelView.setColAlignment(8, XLDrawingHorizontalAlignment.Right);
                this.mExcelView.setCellValue(this.mRow, 8, "Cancellation Fee");
                this.mExcelView.setColWidth(1, 13);
                this.mExcelView.setColWidth(2, 20);
                this.mExcelView.setColWidth(3, 20);
                this.mExcelView.setColWidth(4, 8);
                this.mExcelView.setColWidth(5, 20);
                this.mExcelView.setColWidth(6, 16);
                this.mExcelView.setColFormat(6, this.mExcelView.getCurrencyFormat());
                this.mExcelView.setColWidth(7, 16);
                this.mExcelView.setColFormat(7, this.mExcelView.getCurrencyFormat());
                this.mExcelView.setColWidth(8, 16);
                this.mExcelView.setColFormat(8, this.mExcelView.getCurrencyFormat());
            }
            // Queries only when the cache is empty, so the detailed call lists exactly the rows
            // the summary balance was built from.
            if (this.mDepBFDataTable == null)
            {
                // Selects non-cancelled rows that match the GetIsDepositString condition or have
                // payment type 31, created strictly before @DateCreated, which is the month start.
                // Rows of other types must also be effective on or after the month start and have
                // a reservation with a ShowRefund-false payment type. Type 31 rows skip the
                // effective-date check. They can qualify through that same ShowRefund test or by
                // being negative, having a reservation and being effective on a later day than the
                // month start. The joined tables supply the folio, room and guest columns.
                string sqlCommand = "SELECT  " +
                                    "SdTransactions.ReservationID," +//0
                                    "(ISNULL(P.Name,'') + ' - ' + ISNULL(P.Description,''))," +//1
                                    "(ISNULL(C.FirstName,'') + ' ' + ISNULL(C.LastName,''))," +//2
                                    "SdReservations.DateArrival," +//3
                                    "SdReservations.DateDepart," +//4
                                    "SdTransactions.Amount," +//5
                                    "SdTransactions.AccountID," +//6
                                    "SdTransactions.Refunded," +//7
                                    "SdTransactions.DateCreated," +//8
                                    "(CASE WHEN " +
                                    "(SdTransactions.Refunded = " + DatabaseHandlers.DatabaseHandler.SQLBoolean(false) + ") THEN " +
                                    "(SELECT SUM(t.Amount) FROM SdTransactions as t WITH (NOLOCK) WHERE t.ReservationID=SdTransactions.ReservationID AND t.Cancel_TransactionID IS NULL " +
                                    "AND t.PaymentTypeID IS NOT NULL AND t.Amount < 0 AND DATEADD(dd, DATEDIFF(dd, 0, t.DateEffective), 0)>DATEADD(dd, DATEDIFF(dd, 0, t.DateCreated), 0) AND " +
                                    "(DATEADD(dd, DATEDIFF(dd, 0, t.DateCreated), 0) < DATEADD(dd, DATEDIFF(dd, 0, SdTransactions.DateCreated), 0)))" +
                                    " ELSE (SELECT NULL) END)," + //9
                                    "SdTransactions.TransactionID" +//10
                                    " FROM SdTransactions " +
                                    "WITH (NOLOCK) " +
                                    "INNER JOIN GarletorPaymentTypes " +
                                    "WITH (NOLOCK) " +
                                    "ON SdTransactions.PaymentTypeID = GarletorPaymentTypes.PaymentTypeID " +
                                    "FULL OUTER JOIN SdReservations " +
                                    "WITH (NOLOCK) " +
                                    "ON SdTransactions.ReservationID=SdReservations.ReservationID " +
                                    "FULL OUTER JOIN GarletorProducts P WITH (NOLOCK) ON " +
                                    "P.ProductID=SdReservations.ProductID " +
                                    "FULL OUTER JOIN " +
                                    BelraBex.GarletorCache.GetSharedTableName("SdContacts") + " C WITH (NOLOCK) ON C.ContactID=SdReservations.ContactID" +
                                    " WHERE (" +
                                    "(SdTransactions.PaymentTypeID=" + 31 +
                                    ") OR " + "(" + BelraBex.SdhTransaction.GetIsDepositString("SdTransactions") +
                                    ")) " +
                                    "AND ((SdTransactions.DateEffective >= @DateCreated) OR (SdTransactions.PaymentTypeID=" +
                                    31.ToString() + ")) AND " +
                                    "((GarletorPaymentTypes.ShowRefund= " + DatabaseHandlers.DatabaseHandler.SQLBoolean(false) + " AND SdTransactions.ReservationID IS NOT NULL) OR " +
                                    "(SdTransactions.PaymentTypeID=" + 31.ToString() + " AND ((SdTransactions.ReservationID IS NOT NULL) " +
                                    "AND (SdTransactions.Amount < 0 AND DATEADD(dd, DATEDIFF(dd, 0, SdTransactions.DateEffective), 0)>DATEADD(dd, DATEDIFF(dd, 0, @DateCreated), 0))))) " +
                                    "AND SdTransactions.DateCreated < @DateCreated AND Cancel_TransactionID IS NULL";
                DBParam dbParam;
                List<DBParam> parameters = new List<DBParam>();
                dbParam = new DBParam();
                dbParam.Name = "@DateArrival";
                dbParam.DBType = DbType.DateTime;
                dbParam.Value = this.mStart.Date;
                parameters.Add(dbParam);
                dbParam = new DBParam();
                // @DateCreated carries the month start here. The query uses it as the strict
                // created-before cutoff and as the effective-from bound.
                dbParam.Name = "@DateCreated";
                dbParam.DBType = DbType.DateTime;
                dbParam.Value = this.mStart;
                parameters.Add(dbParam);
                // The row set comes from the table that GetDataSetTable takes from this result.
                DataSet dataSet = await HelperClass.GetDataSet2(sqlCommand, parameters);
                this.mDepBFDataTable = HelperClass.GetDataSetTable(dataSet);
            }
            // Runs on both passes. With an empty table the balance is 0, and in detailed mode only
            // the header, totals and balance lines appear.
            foreach (DataRow dr in this.mDepBFDataTable.Rows)
            {
                int resId = BelraBex.DBUtils.SQLObjectGetId(dr[0]);
                int accountId = BelraBex.DBUtils.SQLObjectGetId(dr[6]);
                decimal amount = BelraBex.DBUtils.SQLObjectGetDecimal(dr[5]);
                int transId = BelraBex.DBUtils.SQLObjectGetId(dr[10]);
                // Column 9 is the CASE expression. For rows not marked Refunded, it is the sum of
                // this reservation's negative, non-cancelled payment transactions whose effective
                // day is after their creation day and whose creation day is earlier than this
                // row's; otherwise it is NULL. DATEADD(dd, DATEDIFF(dd, 0, x), 0) drops the time
                // part, so 14:30 compares as midnight of that day. That sum, Refunded,
                // DateCreated, mEnd, the amount and the transaction id go to both lookups.
                decimal refundAmount = this.mAtMonthEnd.GetRefundAmount(this.mTrans, resId, accountId,
                                BelraBex.DBUtils.SQLGetObjectBoolean(dr[7]),
                                BelraBex.DBUtils.SQLObjectGetDateTime(dr[8]),
                                this.mEnd, amount,
                                BelraBex.DBUtils.SQLObjectGetDecimal(dr[9]), transId);
                decimal cancellationFee = this.mAtMonthEnd.GetCancellationFee(this.mTrans, resId, accountId,
                                BelraBex.DBUtils.SQLGetObjectBoolean(dr[7]),
                                BelraBex.DBUtils.SQLObjectGetDateTime(dr[8]),
                                this.mEnd, amount,
                                BelraBex.DBUtils.SQLObjectGetDecimal(dr[9]), transId);
                // Data rows go one below another, starting just under the header. Columns 4 and 5
                // receive short-date strings.
                if (detailed)
                {
                    this.mRow++;
                    this.mExcelView.setCellValue(this.mRow, 1, resId);
                    this.mExcelView.setCellValue(this.mRow, 2, BelraBex.DBUtils.SQLObjectGetString(dr[1]));
                    this.mExcelView.setCellValue(this.mRow, 3, BelraBex.DBUtils.SQLObjectGetString(dr[2]));
                    this.mExcelView.setCellValue(this.mRow, 4, BelraBex.DBUtils.SQLObjectGetDateTime(dr[3]).ToShortDateString());
                    this.mExcelView.setCellValue(this.mRow, 5, BelraBex.DBUtils.SQLObjectGetDateTime(dr[4]).ToShortDateString());
                    this.mExcelView.setCellValue(this.mRow, 6, amount);
                    this.mExcelView.setCellValue(this.mRow, 7, refundAmount);
                    this.mExcelView.setCellValue(this.mRow, 8, cancellationFee);
                }
                // The three column totals are kept separately for the detailed totals line. depbf
                // is their combined sum, so the balance line equals total amount plus total refund
                // plus total fee.
                totalAmount += amount;
                totalCancellationFee += cancellationFee;
                totalRefundAmount += refundAmount;
                depbf += amount + refundAmount + cancellationFee;
            }
            if (detailed)
            {
                this.mRow++;
                this.mExcelView.setRowFontBold(this.mRow);
                this.mExcelView.setCellValue(this.mRow, 5, "Total");
                this.mExcelView.setCellValue(this.mRow, 6, totalAmount);
                this.mExcelView.setCellValue(this.mRow, 7, totalRefundAmount);
                this.mExcelView.setCellValue(this.mRow, 8, totalCancellationFee);
                this.mRow++;
                this.mExcelView.setRowFontBold(this.mRow);
                this.mExcelView.setCellValue(this.mRow, 5, "Deposit Account Balance");
                this.mExcelView.setCellValue(this.mRow, 6, depbf);
            }
            else
            {
                // Summary mode writes at mRow without moving it, so doMonthEnd alone controls
                // where this line goes.
                this.mExcelView.setCellValue(this.mRow, 1, "Deposits Held b/f");
                this.mExcelView.setCellValue(this.mRow, 3, depbf);
            }
        }

        /// <summary>
        /// Applied deposits: deposit transactions whose effective date falls inside the month,
        /// excluding payment type 31. Each row gets the same amount + refund + fee sum as in depbf,
        /// but the sum goes into the shared field mDepap, which doMonthEnd later adds to total
        /// income. In detailed mode the transaction comments are also listed in column 9.
        /// </summary>
        private async Task depap(bool detailed)
        {
            decimal totalAmount = 0;
            decimal totalRefundAmount = 0;
            decimal totalCancellationFee = 0;

            if (detailed)
            {
                this.mExcelView.addSheet("Deposits Applied");
                this.mExcelView.setRowFontBold(5);
                this.mExcelView.setRowFontBold(this.mRow);
                this.mExcelView.setCellValue(this.mRow, 1, "Folio");
                this.mExcelView.setCellValue(this.mRow, 2, "Room");
                this.mExcelView.setCellValue(this.mRow, 3, "Guest");
                this.mExcelView.setColFormat(4, "dd/MM/yyyy");
                this.mExcelView.setCellValue(this.mRow, 4, "Arrival");
                this.mExcelView.setColFormat(5, "dd/MM/yyyy");
                this.mExcelView.setCellValue(this.mRow, 5, "Departure");
                this.mExcelView.setColAlignment(6, XLDrawingHorizontalAlignment.Right);
                this.mExcelView.setCellValue(this.mRow, 6, "Amount");
                this.mExcelView.setColAlignment(7, XLDrawingHorizontalAlignment.Right);
                this.mExcelView.setCellValue(this.mRow, 7, "Refund Amount");
                this.mExcelView.setColAlignment(8, XLDrawingHorizontalAlignment.Right);
                this.mExcelView.setCellValue(this.mRow, 8, "Cancellation Fee");
                this.mExcelView.setCellValue(this.mRow, 9, "Description");
                this.mExcelView.setColWidth(1, 13);
                this.mExcelView.setColWidth(2, 20);
                this.mExcelView.setColWidth(3, 20);
                this.mExcelView.setColWidth(4, 8);
                this.mExcelView.setColWidth(5, 20);
                this.mExcelView.setColWidth(6, 16);
                this.mExcelView.setColFormat(6, this.mExcelView.getCurrencyFormat());
                this.mExcelView.setColWidth(7, 16);
                this.mExcelView.setColFormat(7, this.mExcelView.getCurrencyFormat());
                this.mExcelView.setColWidth(8, 16);
                this.mExcelView.setColFormat(8, this.mExcelView.getCurrencyFormat());
                this.mExcelView.setColWidth(9, 30);
            }

            // DateEffective must lie between @Start and @End inclusive, so a transaction effective
            // at 23:59:59 on the last day still counts. Rows of payment type 31 are excluded. The
            // remaining rows must not be cancelled and must have a reservation with a
            // ShowRefund-false payment type. Comments sits at index 6, which shifts the later
            // columns up by one compared with depbf.
            string commandText = "SELECT  " +
                                 "SdTransactions.ReservationID," +//0
                                 "(ISNULL(P.Name,'') + ' - ' + ISNULL(P.Description,''))," +//1
                                 "(ISNULL(C.FirstName,'') + ' ' + ISNULL(C.LastName,''))," +//2
                                 "SdReservations.DateArrival," +//3
                                 "SdReservations.DateDepart," +//4
                                 "SdTransactions.Amount," +//5
                                 "SdTransactions.Comments," +//6
                                 "SdTransactions.AccountID," +//7
                                 "SdTransactions.Refunded," +//8
                                 "SdTransactions.DateCreated," + //9
                                 "(CASE WHEN " +
                                 "(SdTransactions.Refunded = " + DatabaseHandlers.DatabaseHandler.SQLBoolean(false) + ") THEN " +
                                 "(SELECT SUM(t.Amount) FROM SdTransactions as t WITH (NOLOCK) WHERE t.ReservationID=SdTransactions.ReservationID AND t.Cancel_TransactionID IS NULL " +
                                 "AND t.PaymentTypeID IS NOT NULL AND t.Amount < 0 AND DATEADD(dd, DATEDIFF(dd, 0, t.DateEffective), 0)>DATEADD(dd, DATEDIFF(dd, 0, t.DateCreated), 0) AND " +
                                 "(DATEADD(dd, DATEDIFF(dd, 0, t.DateCreated), 0) < DATEADD(dd, DATEDIFF(dd, 0, SdTransactions.DateCreated), 0)))" +
                                 " ELSE (SELECT NULL) END)," +//10
                                 "SdTransactions.TransactionID" +//11
                                 " FROM SdTransactions " +
                                 "WITH (NOLOCK) " +
                                 "INNER JOIN GarletorPaymentTypes " +
                                 "WITH (NOLOCK) " +
                                 "ON SdTransactions.PaymentTypeID = GarletorPaymentTypes.PaymentTypeID " +
                                 "FULL OUTER JOIN SdReservations " +
                                 "WITH (NOLOCK) " +
                                 "ON SdTransactions.ReservationID=SdReservations.ReservationID " +
                                 "FULL OUTER JOIN GarletorProducts P WITH (NOLOCK) ON " +
                                 "P.ProductID=SdReservations.ProductID FULL OUTER JOIN " +
                                 BelraBex.GarletorCache.GetSharedTableName("SdContacts") +
                                 " C WITH (NOLOCK) ON C.ContactID=SdReservations.ContactID" +
                                 " WHERE (" +
                                 "(SdTransactions.PaymentTypeID=" + 31 + ") OR " +
                                 "(" + BelraBex.SdhTransaction.GetIsDepositString("SdTransactions") +
                                 ")) AND DateEffective>=@Start AND DateEffective<=@End" +
                                 " AND SdTransactions.PaymentTypeID<>" + 31.ToString() +
                                 " AND ((GarletorPaymentTypes.ShowRefund= " + DatabaseHandlers.DatabaseHandler.SQLBoolean(false) + " AND SdTransactions.ReservationID IS NOT NULL) OR " +
                                 "(SdTransactions.PaymentTypeID=" + 31.ToString() + " AND " +
                                 "((SdTransactions.ReservationID IS NULL) OR " +
                                 "(SdTransactions.Amount < 0 AND DATEADD(dd, DATEDIFF(dd, 0, SdTransactions.DateEffective), 0)>DATEADD(dd, DATEDIFF(dd, 0, @Start), 0))) " +
                                 "AND SdTransactions.CreditNotePaid=" + DatabaseHandlers.DatabaseHandler.SQLBoolean(false) + ")) AND Cancel_TransactionID IS NULL";
            DBParam dbParam;
            List<DBParam> parameters = new List<DBParam>();
            dbParam = new DBParam();
            dbParam.Name = "@Start";
            dbParam.DBType = DbType.DateTime;
            // mStart is already midnight, so .Date leaves it unchanged.
            dbParam.Value = this.mStart.Date;
            parameters.Add(dbParam);
            dbParam = new DBParam();
            dbParam.Name = "@End";
            dbParam.DBType = DbType.DateTime;
            dbParam.Value = this.mEnd;
            parameters.Add(dbParam);
            // Uses the cache from the summary call when present. The parameter list above is then
            // built but not sent.
            if (this.mDepApDataTable == null)
            {
                this.mDepApDataTable = HelperClass.GetDataSetTable(await HelperClass.GetDataSet2(commandText, parameters));
            }
            // Reset before summing, so the detailed call recomputes from zero instead of adding to
            // the summary total.
            this.mDepap = 0;
            foreach (DataRow dr in this.mDepApDataTable.Rows)
            {
                int iResId = BelraBex.DBUtils.SQLObjectGetId(dr[0]);
                int iAccountId = BelraBex.DBUtils.SQLObjectGetId(dr[7]);
                decimal amount = BelraBex.DBUtils.SQLObjectGetDecimal(dr[5]);
                int transId = BelraBex.DBUtils.SQLObjectGetId(dr[11]);
                // Same lookups as in depbf, reading the shifted columns 8, 9 and 10 for Refunded,
                // DateCreated and the earlier-refund sum.
                decimal refundAmount = this.mAtMonthEnd.GetRefundAmount(this.mTrans, iResId, iAccountId,
                                BelraBex.DBUtils.SQLGetObjectBoolean(dr[8]),
                                BelraBex.DBUtils.SQLObjectGetDateTime(dr[9]),
                                this.mEnd, amount,
                                BelraBex.DBUtils.SQLObjectGetDecimal(dr[10]), transId);
                decimal cancellationFee = this.mAtMonthEnd.GetCancellationFee(this.mTrans, iResId, iAccountId,
                                BelraBex.DBUtils.SQLGetObjectBoolean(dr[8]),
                                BelraBex.DBUtils.SQLObjectGetDateTime(dr[9]),
                                this.mEnd, amount,
                                BelraBex.DBUtils.SQLObjectGetDecimal(dr[10]), transId);
                if (detailed)
                {
                    this.mRow++;
                    this.mExcelView.setCellValue(this.mRow, 1, iResId);
                    this.mExcelView.setCellValue(this.mRow, 2, BelraBex.DBUtils.SQLObjectGetString(dr[1]));
                    this.mExcelView.setCellValue(this.mRow, 3, BelraBex.DBUtils.SQLObjectGetString(dr[2]));
                    this.mExcelView.setCellValue(this.mRow, 4, BelraBex.DBUtils.SQLObjectGetDateTime(dr[3]).ToShortDateString());
                    this.mExcelView.setCellValue(this.mRow, 5, BelraBex.DBUtils.SQLObjectGetDateTime(dr[4]).ToShortDateString());
                    this.mExcelView.setCellValue(this.mRow, 6, amount);
                    this.mExcelView.setCellValue(this.mRow, 7, refundAmount);
                    this.mExcelView.setCellValue(this.mRow, 8, cancellationFee);
                    this.mExcelView.setCellValue(this.mRow, 9, BelraBex.DBUtils.SQLObjectGetString(dr[6]));
                }
                totalAmount += amount;
                totalCancellationFee += cancellationFee;
                totalRefundAmount += refundAmount;
                // Accumulates straight into the field, because doMonthEnd reads mDepap after this
                // method returns.
                this.mDepap += amount + refundAmount + cancellationFee;
            }
            if (detailed)
            {
                this.mRow++;
                this.mExcelView.setRowFontBold(this.mRow);
                this.mExcelView.setCellValue(this.mRow, 5, "Total");
                this.mExcelView.setCellValue(this.mRow, 6, totalAmount);
                this.mExcelView.setCellValue(this.mRow, 7, totalRefundAmount);
                this.mExcelView.setCellValue(this.mRow, 8, totalCancellationFee);
                this.mRow++;
                this.mExcelView.setRowFontBold(this.mRow);
                this.mExcelView.setCellValue(this.mRow, 5, "Deposit Account Balance");
                this.mExcelView.setCellValue(this.mRow, 6, this.mDepap);
            }
            else
            {
                this.mExcelView.setCellValue(this.mRow, 1, "Deposits Applied");
                // The summary shows the applied total as a positive number and leaves mDepap
                // positive for the income total; for example, -1200 becomes 1200. The detailed
                // balance line keeps the signed value.
                if (this.mDepap < 0)
                    this.mDepap *= -1;
                this.mExcelView.setCellValue(this.mRow, 3, this.mDepap);
            }
        }

        /// <summary>
        /// Received deposits: deposit transactions captured in the month. It builds the same amount
        /// + refund + fee total as depbf, but into a local variable. In summary mode the total goes
        /// on the right side of mRow, in columns 5 and 7, beside Deposits Applied.
        /// </summary>
        private async Task deprc(bool detailed)
        {
            decimal deprc = 0;
            decimal totalAmount = 0;
            decimal totalRefundAmount = 0;
            decimal totalCancellationFee = 0;

            if (detailed)
            {
                this.mExcelView.addSheet("Deposits Received");
                this.mExcelView.setRowFontBold(5);
                this.mExcelView.setRowFontBold(this.mRow);
                this.mExcelView.setCellValue(this.mRow, 1, "Folio");
                this.mExcelView.setCellValue(this.mRow, 2, "Room");
                this.mExcelView.setCellValue(this.mRow, 3, "Guest");
                this.mExcelView.setColFormat(4, "dd/MM/yyyy");
                this.mExcelView.setCellValue(this.mRow, 4, "Arrival");
                this.mExcelView.setColFormat(5, "dd/MM/yyyy");
                this.mExcelView.setCellValue(this.mRow, 5, "Departure");
                this.mExcelView.setColAlignment(6, XLDrawingHorizontalAlignment.Right);
                this.mExcelView.setCellValue(this.mRow, 6, "Amount");
                this.mExcelView.setColAlignment(7, XLDrawingHorizontalAlignment.Right);
                this.mExcelView.setCellValue(this.mRow, 7, "Refund Amount");
                this.mExcelView.setColAlignment(8, XLDrawingHorizontalAlignment.Right);
                this.mExcelView.setCellValue(this.mRow, 8, "Cancellation Fee");
                this.mExcelView.setCellValue(this.mRow, 9, "Description");
                this.mExcelView.setColWidth(1, 13);
                this.mExcelView.setColWidth(2, 20);
                this.mExcelView.setColWidth(3, 20);
                this.mExcelView.setColWidth(4, 8);
                this.mExcelView.setColWidth(5, 20);
                this.mExcelView.setColWidth(6, 16);
                this.mExcelView.setColFormat(6, this.mExcelView.getCurrencyFormat());
                this.mExcelView.setColWidth(7, 16);
                this.mExcelView.setColFormat(7, this.mExcelView.getCurrencyFormat());
                this.mExcelView.setColWidth(8, 16);
                this.mExcelView.setColFormat(8, this.mExcelView.getCurrencyFormat());
                this.mExcelView.setColWidth(9, 30);
            }
            // Differs from the depap query in its date test: the capture date must fall inside the
            // month and the effective date must not be before @Start. Payment type 31 is not
            // excluded. Type 31 rows may qualify by having no reservation, or by being negative
            // and effective on a later day than @Start. Either way they must not be credit-note
            // paid.
            string commandText = "SELECT  " +
                                 "SdTransactions.ReservationID," +//0
                                 "(ISNULL(P.Name,'') + ' - ' + ISNULL(P.Description,''))," +//1
                                 "(ISNULL(C.FirstName,'') + ' ' + ISNULL(C.LastName,''))," +//2
                                 "SdReservations.DateArrival," +//3
                                 "SdReservations.DateDepart," +//4
                                 "SdTransactions.Amount," +//5
                                 "SdTransactions.Comments," +//6
                                 "SdTransactions.AccountID," +//7
                                 "SdTransactions.Refunded," +//8
                                 "SdTransactions.DateCreated," + //9
                                 "(CASE WHEN " +
                                 "(SdTransactions.Refunded = " + DatabaseHandlers.DatabaseHandler.SQLBoolean(false) + ") THEN " +
                                 "(SELECT SUM(t.Amount) FROM SdTransactions as t WITH (NOLOCK) WHERE t.ReservationID=SdTransactions.ReservationID AND t.Cancel_TransactionID IS NULL " +
                                 "AND t.PaymentTypeID IS NOT NULL AND t.Amount < 0 AND DATEADD(dd, DATEDIFF(dd, 0, t.DateEffective), 0)>DATEADD(dd, DATEDIFF(dd, 0, t.DateCreated), 0) AND " +
                                 "(DATEADD(dd, DATEDIFF(dd, 0, t.DateCreated), 0) < DATEADD(dd, DATEDIFF(dd, 0, SdTransactions.DateCreated), 0)))" +
                                 " ELSE (SELECT NULL) END)," + //10
                                 "SdTransactions.TransactionID" +//11
                                 " FROM SdTransactions " +
                                 "WITH (NOLOCK) " +
                                 "INNER JOIN GarletorPaymentTypes " +
                                 "WITH (NOLOCK) " +
                                 "ON SdTransactions.PaymentTypeID = GarletorPaymentTypes.PaymentTypeID " +
                                 "FULL OUTER JOIN SdReservations " +
                                 "WITH (NOLOCK) " +
                                 "ON SdTransactions.ReservationID=SdReservations.ReservationID " +
                                 "FULL OUTER JOIN GarletorProducts P WITH (NOLOCK) ON " +
                                 "P.ProductID=SdReservations.ProductID FULL OUTER JOIN " +
                                 BelraBex.GarletorCache.GetSharedTableName("SdContacts") +
                                 " C WITH (NOLOCK) ON C.ContactID=SdReservations.ContactID" +
                                 " WHERE (" +
                                 "(SdTransactions.PaymentTypeID=" + 31 + ") OR " +
                                 "(" + BelraBex.SdhTransaction.GetIsDepositString("SdTransactions") +
                                 ")) AND SdTransactions.DateCreated>=@Start AND SdTransactions.DateCreated<=@End" +
                                 " AND SdTransactions.DateEffective >= @Start AND ((GarletorPaymentTypes.ShowRefund= " + DatabaseHandlers.DatabaseHandler.SQLBoolean(false) + " AND SdTransactions.ReservationID IS NOT NULL) OR " +
                                 "(SdTransactions.PaymentTypeID=" + 31.ToString() + " AND " +
                                 "((SdTransactions.ReservationID IS NULL) OR " +
                                 "(SdTransactions.Amount < 0 AND DATEADD(dd, DATEDIFF(dd, 0, SdTransactions.DateEffective), 0)>DATEADD(dd, DATEDIFF(dd, 0, @Start), 0))) " +
                                 "AND SdTransactions.CreditNotePaid=" + DatabaseHandlers.DatabaseHandler.SQLBoolean(false) + ")) AND Cancel_TransactionID IS NULL";
            DBParam dbParam;
            List<DBParam> parameters = new List<DBParam>();
            dbParam = new DBParam();
            dbParam.Name = "@Start";
            dbParam.DBType = DbType.DateTime;
            dbParam.Value = this.mStart;
            parameters.Add(dbParam);
            dbParam = new DBParam();
            dbParam.Name = "@End";
            dbParam.DBType = DbType.DateTime;
            dbParam.Value = this.mEnd;
            parameters.Add(dbParam);
            // Queries on the summary call only. The detailed call reuses these rows, so both
            // passes agree.
            if (this.mDepRcDataTable == null)
            {
                this.mDepRcDataTable = HelperClass.GetDataSetTable(await HelperClass.GetDataSet2(commandText, parameters));
            }
            foreach (DataRow dr in this.mDepRcDataTable.Rows)
            {
                int iResId = BelraBex.DBUtils.SQLObjectGetId(dr[0]);
                int iAccountId = BelraBex.DBUtils.SQLObjectGetId(dr[7]);
                decimal amount = BelraBex.DBUtils.SQLObjectGetDecimal(dr[5]);
                int transId = BelraBex.DBUtils.SQLObjectGetId(dr[11]);
                decimal refundAmount = this.mAtMonthEnd.GetRefundAmount(this.mTrans, iResId, iAccountId,
                                BelraBex.DBUtils.SQLGetObjectBoolean(dr[8]),
                                BelraBex.DBUtils.SQLObjectGetDateTime(dr[9]),
                                this.mEnd, amount,
                                BelraBex.DBUtils.SQLObjectGetDecimal(dr[10]), transId);
                decimal cancellationFee = this.mAtMonthEnd.GetCancellationFee(this.mTrans, iResId, iAccountId,
                                BelraBex.DBUtils.SQLGetObjectBoolean(dr[8]),
                                BelraBex.DBUtils.SQLObjectGetDateTime(dr[9]),
                                this.mEnd, amount,
                                BelraBex.DBUtils.SQLObjectGetDecimal(dr[10]), transId);
                if (detailed)
                {
                    this.mRow++;
                    // The id and amount are read again from the row rather than from the locals;
                    // the values are the same.
                    this.mExcelView.setCellValue(this.mRow, 1, BelraBex.DBUtils.SQLObjectGetId(dr[0]));
                    this.mExcelView.setCellValue(this.mRow, 2, BelraBex.DBUtils.SQLObjectGetString(dr[1]));
                    this.mExcelView.setCellValue(this.mRow, 3, BelraBex.DBUtils.SQLObjectGetString(dr[2]));
                    this.mExcelView.setCellValue(this.mRow, 4, BelraBex.DBUtils.SQLObjectGetDateTime(dr[3]).ToShortDateString());
                    this.mExcelView.setCellValue(this.mRow, 5, BelraBex.DBUtils.SQLObjectGetDateTime(dr[4]).ToShortDateString());
                    this.mExcelView.setCellValue(this.mRow, 6, BelraBex.DBUtils.SQLObjectGetDecimal(dr[5]));
                    this.mExcelView.setCellValue(this.mRow, 7, refundAmount);
                    this.mExcelView.setCellValue(this.mRow, 8, cancellationFee);
                    this.mExcelView.setCellValue(this.mRow, 9, BelraBex.DBUtils.SQLObjectGetString(dr[6]));
                }
                totalAmount += amount;
                totalCancellationFee += cancellationFee;
                totalRefundAmount += refundAmount;
                deprc += amount + refundAmount + cancellationFee;
            }
            if (detailed)
            {
                this.mRow++;
                this.mExcelView.setRowFontBold(this.mRow);
                this.mExcelView.setCellValue(this.mRow, 5, "Total");
                this.mExcelView.setCellValue(this.mRow, 6, totalAmount);
                this.mExcelView.setCellValue(this.mRow, 7, totalRefundAmount);
                this.mExcelView.setCellValue(this.mRow, 8, totalCancellationFee);
                this.mRow++;
                this.mExcelView.setRowFontBold(this.mRow);
                this.mExcelView.setCellValue(this.mRow, 5, "Deposit Account Balance");
                this.mExcelView.setCellValue(this.mRow, 6, deprc);
            }
            else
            {
                // Right side of summary row 5, so this line does not overwrite Deposits Applied on
                // the left.
                this.mExcelView.setCellValue(this.mRow, 5, "Deposits Received");
                this.mExcelView.setCellValue(this.mRow, 7, deprc);
            }
        }

        /// <summary>
        /// Carried-forward deposits: the counterpart of depbf at the other end of the month,
        /// covering deposit transactions created by month end and effective after it. Each row gets
        /// the same amount + refund + fee total. In summary mode it writes at mLastRow on the right
        /// side, so doMonthEnd must position mLastRow before the call.
        /// </summary>
        private async Task depcf(bool detailed)
        {
            decimal depcf = 0;
            decimal totalAmount = 0;
            decimal totalRefundAmount = 0;
            decimal totalCancellationFee = 0;

            if (detailed)
            {
                this.mExcelView.addSheet("Deposits Held c/f");
                this.mExcelView.setRowFontBold(5);
                this.mExcelView.setRowFontBold(this.mRow);
                this.mExcelView.setCellValue(this.mRow, 1, "Folio");
                this.mExcelView.setCellValue(this.mRow, 2, "Room");
                this.mExcelView.setCellValue(this.mRow, 3, "Guest");
                this.mExcelView.setColFormat(4, "dd/MM/yyyy");
                this.mExcelView.setCellValue(this.mRow, 4, "Arrival");
                this.mExcelView.setColFormat(5, "dd/MM/yyyy");
                this.mExcelView.setCellValue(this.mRow, 5, "Departure");
                this.mExcelView.setColAlignment(6, XLDrawingHorizontalAlignment.Right);
                this.mExcelView.setCellValue(this.mRow, 6, "Amount");
                this.mExcelView.setColAlignment(7, XLDrawingHorizontalAlignment.Right);
                this.mExcelView.setCellValue(this.mRow, 7, "Refund Amount");
                this.mExcelView.setColAlignment(8, XLDrawingHorizontalAlignment.Right);
                this.mExcelView.setCellValue(this.mRow, 8, "Cancellation Fee");
                this.mExcelView.setColWidth(1, 13);
                this.mExcelView.setColWidth(2, 20);
                this.mExcelView.setColWidth(3, 20);
                this.mExcelView.setColWidth(4, 8);
                this.mExcelView.setColWidth(5, 20);
                this.mExcelView.setColWidth(6, 16);
                this.mExcelView.setColFormat(6, this.mExcelView.getCurrencyFormat());
                this.mExcelView.setColWidth(7, 16);
                this.mExcelView.setColFormat(7, this.mExcelView.getCurrencyFormat());
                this.mExcelView.setColWidth(8, 16);
                this.mExcelView.setColFormat(8, this.mExcelView.getCurrencyFormat());
            }
            // @DateCreated is the month end here. Rows created on or before 23:59:59 of the last
            // day qualify. Rows of other types must also be effective strictly after that instant
            // and have a reservation with a ShowRefund-false payment type. Type 31 rows skip the
            // effective-date check and may instead qualify by being negative, having a reservation
            // and being effective on a day later than the month-end day.
            string commandText = "SELECT  " +
                                "SdTransactions.ReservationID," +//0
                                "(ISNULL(P.Name,'') + ' - ' + ISNULL(P.Description,''))," +//1
                                "(ISNULL(C.FirstName,'') + ' ' + ISNULL(C.LastName,''))," +//2
                                "SdReservations.DateArrival," +//3
                                "SdReservations.DateDepart," +//4
                                "SdTransactions.Amount," +//5
                                "SdTransactions.AccountID," +//6
                                "SdTransactions.Refunded," +//7
                                "SdTransactions.DateCreated," +//8
                                "(CASE WHEN " +
                                "(SdTransactions.Refunded = " + DatabaseHandlers.DatabaseHandler.SQLBoolean(false) + ") THEN " +
                                "(SELECT SUM(t.Amount) FROM SdTransactions as t WITH (NOLOCK) WHERE t.ReservationID=SdTransactions.ReservationID AND t.Cancel_TransactionID IS NULL " +
                                "AND t.PaymentTypeID IS NOT NULL AND t.Amount < 0 AND DATEADD(dd, DATEDIFF(dd, 0, t.DateEffective), 0)>DATEADD(dd, DATEDIFF(dd, 0, t.DateCreated), 0) AND " +
                                "(DATEADD(dd, DATEDIFF(dd, 0, t.DateCreated), 0) < DATEADD(dd, DATEDIFF(dd, 0, SdTransactions.DateCreated), 0)))" +
                                " ELSE (SELECT NULL) END)," +//9
                                "SdTransactions.TransactionID" +//10
                                " FROM SdTransactions " +
                                "WITH (NOLOCK) " +
                                "INNER JOIN GarletorPaymentTypes " +
                                "WITH (NOLOCK) " +
                                "ON SdTransactions.PaymentTypeID = GarletorPaymentTypes.PaymentTypeID " +
                                "FULL OUTER JOIN SdReservations " +
                                "WITH (NOLOCK) " +
                                "ON SdTransactions.ReservationID=SdReservations.ReservationID " +
                                "FULL OUTER JOIN GarletorProducts P WITH (NOLOCK) ON " +
                                "P.ProductID=SdReservations.ProductID FULL OUTER JOIN " +
                                BelraBex.GarletorCache.GetSharedTableName("SdContacts") +
                                " C WITH (NOLOCK) ON C.ContactID=SdReservations.ContactID" +
                                " WHERE (" +
                                "(SdTransactions.PaymentTypeID=" + 31 + ") OR " +
                                "(" + BelraBex.SdhTransaction.GetIsDepositString("SdTransactions") +
                                ")) AND ((SdTransactions.DateEffective > @DateCreated) OR (SdTransactions.PaymentTypeID=" + 31.ToString() + ")) AND " +
                                "((GarletorPaymentTypes.ShowRefund= " + DatabaseHandlers.DatabaseHandler.SQLBoolean(false) + " AND SdTransactions.ReservationID IS NOT NULL) OR " +
                                "(SdTransactions.PaymentTypeID=" + 31.ToString() + " AND ((SdTransactions.ReservationID IS NOT NULL) AND " +
                                "(SdTransactions.Amount < 0 AND DATEADD(dd, DATEDIFF(dd, 0, SdTransactions.DateEffective), 0)>DATEADD(dd, DATEDIFF(dd, 0, @DateCreated), 0))))) AND " +
                                "SdTransactions.DateCreated <= @DateCreated AND Cancel_TransactionID IS NULL";
            DBParam dbParam;
            List<DBParam> parameters = new List<DBParam>();
            dbParam = new DBParam();
            dbParam.Name = "@DateArrival";
            dbParam.DBType = DbType.DateTime;
            dbParam.Value = this.mEnd.Date;
            parameters.Add(dbParam);
            dbParam = new DBParam();
            dbParam.Name = "@DateCreated";
            dbParam.DBType = DbType.DateTime;
            // mEnd includes the time 23:59:59, so anything captured on the last day counts as
            // carried forward.
            dbParam.Value = this.mEnd;
            parameters.Add(dbParam);
            // The summary call fills the cache and the detailed call reuses it.
            if (this.mDepCFDataTable == null)
            {
                this.mDepCFDataTable = HelperClass.GetDataSetTable(await HelperClass.GetDataSet2(commandText, parameters));
            }
            foreach (DataRow dr in this.mDepCFDataTable.Rows)
            {
                int iResId = BelraBex.DBUtils.SQLObjectGetId(dr[0]);
                int iAccountId = BelraBex.DBUtils.SQLObjectGetId(dr[6]);
                decimal amount = BelraBex.DBUtils.SQLObjectGetDecimal(dr[5]);
                int transId = BelraBex.DBUtils.SQLObjectGetId(dr[10]);
                decimal refundAmount = this.mAtMonthEnd.GetRefundAmount(this.mTrans, iResId, iAccountId,
                                BelraBex.DBUtils.SQLGetObjectBoolean(dr[7]),
                                BelraBex.DBUtils.SQLObjectGetDateTime(dr[8]),
                                this.mEnd, amount,
                                BelraBex.DBUtils.SQLObjectGetDecimal(dr[9]), transId);
                decimal cancellationFee = this.mAtMonthEnd.GetCancellationFee(this.mTrans, iResId, iAccountId,
                                BelraBex.DBUtils.SQLGetObjectBoolean(dr[7]),
                                BelraBex.DBUtils.SQLObjectGetDateTime(dr[8]),
                                this.mEnd, amount,
                                BelraBex.DBUtils.SQLObjectGetDecimal(dr[9]), transId);
                if (detailed)
                {
                    this.mRow++;
                    this.mExcelView.setCellValue(this.mRow, 1, BelraBex.DBUtils.SQLObjectGetId(dr[0]));
                    this.mExcelView.setCellValue(this.mRow, 2, BelraBex.DBUtils.SQLObjectGetString(dr[1]));
                    this.mExcelView.setCellValue(this.mRow, 3, BelraBex.DBUtils.SQLObjectGetString(dr[2]));
                    this.mExcelView.setCellValue(this.mRow, 4, BelraBex.DBUtils.SQLObjectGetDateTime(dr[3]).ToShortDateString());
                    this.mExcelView.setCellValue(this.mRow, 5, BelraBex.DBUtils.SQLObjectGetDateTime(dr[4]).ToShortDateString());
                    this.mExcelView.setCellValue(this.mRow, 6, amount);
                    this.mExcelView.setCellValue(this.mRow, 7, refundAmount);
                    this.mExcelView.setCellValue(this.mRow, 8, cancellationFee);
                }
                totalAmount += amount;
                totalCancellationFee += cancellationFee;
                totalRefundAmount += refundAmount;
                // Same per-row sum as the other deposit sections, kept in a local because nothing
                // else reads the carried-forward total.
                depcf += amount + refundAmount + cancellationFee;
            }

            if (detailed)
            {
                this.mRow++;
                this.mExcelView.setRowFontBold(this.mRow);
                this.mExcelView.setCellValue(this.mRow, 5, "Total");
                this.mExcelView.setCellValue(this.mRow, 6, totalAmount);
                this.mExcelView.setCellValue(this.mRow, 7, totalRefundAmount);
                this.mExcelView.setCellValue(this.mRow, 8, totalCancellationFee);
                this.mRow++;
                this.mExcelView.setRowFontBold(this.mRow);
                this.mExcelView.setCellValue(this.mRow, 5, "Deposit Account Balance");
                this.mExcelView.setCellValue(this.mRow, 6, depcf);
            }
            else
            {
                // Uses mLastRow, unlike the other summary writers, because this line sits below
                // the income and sales lists, whose length varies.
                this.mExcelView.setCellValue(this.mLastRow, 5, "Deposits Held c/f");
                this.mExcelView.setCellValue(this.mLastRow, 7, depcf);
            }
        }

        /// <summary>
        /// Receipts grouped by payment type and expense type, selected by capture date (DateCreated
        /// within the month). Writes one line per group down the left side from mRow and adds each
        /// group's absolute amount to mIncome. It then leaves one blank row and raises mLastRow to
        /// the row after it if mLastRow is lower.
        /// </summary>
        private async Task income()
        {
            int PaymentTypeId = -1;
            int ExpenseTypeId = -1;
            decimal amount = 0;
            // Each distinct pair of PaymentTypeID and ExpenseTypeID becomes one row with its
            // summed Amount. Transactions with neither id, and cancelled transactions, are left
            // out.
            string commandText = "SELECT  " +
                                 "PaymentTypeID," + //0
                                 "ExpenseTypeID," + //1
                                 "SUM(SdTransactions.Amount)" + //2
                                 " FROM SdTransactions " +
                                 "WITH (NOLOCK) WHERE  SdTransactions.DateCreated>=@Start AND SdTransactions.DateCreated<=@End" +
                                 " AND (PaymentTypeID IS NOT NULL OR ExpenseTypeID IS NOT NULL)" +
                                 " AND Cancel_TransactionID IS NULL" +
                                 " GROUP BY PaymentTypeID,ExpenseTypeID";
            DBParam dbParam;
            List<DBParam> parameters = new List<DBParam>();
            dbParam = new DBParam();
            dbParam.Name = "@Start";
            dbParam.DBType = DbType.DateTime;
            dbParam.Value = this.mStart;
            parameters.Add(dbParam);
            dbParam = new DBParam();
            dbParam.Name = "@End";
            dbParam.DBType = DbType.DateTime;
            dbParam.Value = this.mEnd;
            parameters.Add(dbParam);
            DataSet dataSet = await HelperClass.GetDataSet2(commandText, parameters);
            DataTable dataTable = HelperClass.GetDataSetTable(dataSet);
            // An empty result writes nothing, but mRow still advances by one for the blank row.
            foreach (DataRow dr in dataTable.Rows)
            {
                PaymentTypeId = BelraBex.DBUtils.SQLObjectGetId(dr[0]);
                ExpenseTypeId = BelraBex.DBUtils.SQLObjectGetId(dr[1]);
                // The payment type name wins when both ids are set. When neither id is above zero,
                // no label is written but the amount still is.
                if (PaymentTypeId > 0)
                {
                    this.mExcelView.setCellValue(this.mRow, 1, BelraBex.GarletorPaymentType.GetPaymentTypeName(PaymentTypeId));
                }
                else if (ExpenseTypeId > 0)
                {
                    this.mExcelView.setCellValue(this.mRow, 1, BelraBex.GarletorExpenseType.GetExpenseTypeName(ExpenseTypeId));
                }
                amount = BelraBex.DBUtils.SQLObjectGetDecimal(dr[2]);
                // The cell shows the signed sum, while mIncome takes the absolute value. A group
                // summing to -800 shows -800 but adds 800.
                this.mExcelView.setCellValue(this.mRow, 3, amount);
                if (amount < 0)
                    amount *= -1;
                this.mIncome += amount;
                this.mRow++;
            }
            // Blank row after the list. mLastRow keeps the lowest point so far, so the totals row
            // clears both lists.
            this.mRow++;
            if (this.mRow > this.mLastRow)
                this.mLastRow = this.mRow;
        }

        /// <summary>
        /// Sales by effective date. A first query totals accommodation and conference products into
        /// fixed summary cells on rows 1 and 2, right side. A second query lists every other
        /// product and every levy on its own line, from mRow down the right side. Every amount
        /// listed or totalled goes into mSales, and the method ends like income, with a blank row
        /// and a mLastRow update.
        /// </summary>
        private async Task sales()
        {
            int productId = -1;
            int iLevyId = -1;
            decimal accTot = 0;
            decimal confTot = 0;

            // One row per product with its summed amount for transactions effective in the month
            // and not cancelled.
            string commandText = "SELECT  " +
                                 "ProductID," +
                                 "SUM(SdTransactions.Amount)" + //1
                                 " FROM SdTransactions " +
                                 "WITH (NOLOCK) WHERE  DateEffective>=@Start AND DateEffective<=@End" +
                                 " AND ProductID IS NOT NULL AND Cancel_TransactionID IS NULL" +
                                 " GROUP BY ProductID ORDER BY ProductID";
            DBParam dbParam;
            List<DBParam> parameters = new List<DBParam>();
            dbParam = new DBParam();
            dbParam.Name = "@Start";
            dbParam.DBType = DbType.DateTime;
            dbParam.Value = this.mStart.Date;
            parameters.Add(dbParam);
            dbParam = new DBParam();
            dbParam.Name = "@End";
            dbParam.DBType = DbType.DateTime;
            dbParam.Value = this.mEnd;
            parameters.Add(dbParam);
            DataSet dataSet = await HelperClass.GetDataSet2(commandText, parameters);
            DataTable dataTable = HelperClass.GetDataSetTable(dataSet);
            foreach (DataRow dr in dataTable.Rows)
            {
                productId = BelraBex.DBUtils.SQLObjectGetId(dr[0]);
                // Accommodation is checked first, so a product that tests as both is counted once,
                // as accommodation. Products that are neither are ignored here and picked up by
                // the second query.
                if (BelraBex.SdhProduct.IsAccommodation(productId))
                {
                    accTot += BelraBex.DBUtils.SQLObjectGetDecimal(dr[1]);
                    this.mSales += BelraBex.DBUtils.SQLObjectGetDecimal(dr[1]);
                }
                else if (BelraBex.SdhProduct.IsConference(productId))
                {
                    confTot += BelraBex.DBUtils.SQLObjectGetDecimal(dr[1]);
                    this.mSales += BelraBex.DBUtils.SQLObjectGetDecimal(dr[1]);
                }
            }
            // Written at rows 1 and 2 whatever mRow holds. Row 1 on the right sits beside Deposits
            // Held b/f.
            this.mExcelView.setCellValue(1, 5, "Accommodation");
            this.mExcelView.setCellValue(1, 7, accTot);
            this.mExcelView.setCellValue(2, 5, "Conferencing");
            this.mExcelView.setCellValue(2, 7, confTot);
            // Grouped by both ids, so a product appears once per distinct LevyID it carries. For
            // example, a product with rows for no levy and for one levy yields two lines with the
            // same product name.
            commandText = "SELECT  " +
                          "ProductID," +
                          "LevyID," +
                          "SUM(SdTransactions.Amount)" + //2
                          " FROM SdTransactions " +
                          "WITH (NOLOCK) WHERE  DateEffective>=@Start AND DateEffective<=@End" +
                          " AND (ProductID IS NOT NULL OR LevyID IS NOT NULL) AND Cancel_TransactionID IS NULL" +
                          " GROUP BY ProductID,LevyID ORDER BY ProductID,LevyID";
            // A new parameter list with the same month bounds; the earlier list is not passed
            // again.
            parameters = new List<DBParam>();
            dbParam = new DBParam();
            dbParam.Name = "@Start";
            dbParam.DBType = DbType.DateTime;
            dbParam.Value = this.mStart.Date;
            parameters.Add(dbParam);
            dbParam = new DBParam();
            dbParam.Name = "@End";
            dbParam.DBType = DbType.DateTime;
            dbParam.Value = this.mEnd;
            parameters.Add(dbParam);
            dataSet = await HelperClass.GetDataSet2(commandText, parameters);
            dataTable = HelperClass.GetDataSetTable(dataSet);
            foreach (DataRow dr in dataTable.Rows)
            {
                productId = BelraBex.DBUtils.SQLObjectGetId(dr[0]);
                iLevyId = BelraBex.DBUtils.SQLObjectGetId(dr[1]);
                // A product id takes priority over the levy id. Accommodation and conference rows
                // are skipped here because the first loop already counted them, which keeps them
                // from entering mSales twice.
                if (productId > 0)
                {
                    if (!BelraBex.SdhProduct.IsAccommodation(productId) &&
                        !BelraBex.SdhProduct.IsConference(productId))
                    {
                        this.mExcelView.setCellValue(this.mRow, 5, BelraBex.SdhProduct.GetProductName(productId));
                        this.mExcelView.setCellValue(this.mRow, 7, BelraBex.DBUtils.SQLObjectGetDecimal(dr[2]));
                        this.mSales += BelraBex.DBUtils.SQLObjectGetDecimal(dr[2]);
                        this.mRow++;
                    }
                }
                else if (iLevyId > 0)
                {
                    // Levy lines count towards mSales the same way as product lines.
                    this.mExcelView.setCellValue(this.mRow, 5, BelraBex.SdhLevies.GetLevyName(iLevyId));
                    this.mExcelView.setCellValue(this.mRow, 7, BelraBex.DBUtils.SQLObjectGetDecimal(dr[2]));
                    this.mSales += BelraBex.DBUtils.SQLObjectGetDecimal(dr[2]);
                    this.mRow++;
                }
            }
            // Blank row after the right-side list, then the same mLastRow rule as income, so the
            // totals row lands below whichever list is longer.
            this.mRow++;
            if (this.mRow > this.mLastRow)
                this.mLastRow = this.mRow;
        }

        /// <summary>
        /// Detail sheet of accommodation and conference products with their sales for the month, by
        /// effective date. The header goes at the current mRow, with one line per qualifying
        /// product below it. A bold total follows in column 2 with no label.
        /// </summary>
        private async Task accom()
        {
            int productId = -1;
            decimal accom = 0;
            this.mExcelView.addSheet("Accommodation Income List");
            this.mExcelView.setRowFontBold(5);
            this.mExcelView.setRowFontBold(this.mRow);
            this.mExcelView.setCellValue(this.mRow, 1, "Room");
            this.mExcelView.setColAlignment(2, XLDrawingHorizontalAlignment.Right);
            this.mExcelView.setCellValue(this.mRow, 2, "Income");
            this.mExcelView.setColWidth(1, 35);
            this.mExcelView.setColWidth(2, 16);
            this.mExcelView.setColFormat(2, this.mExcelView.getCurrencyFormat());
            // Same query as the first one in sales. With unchanged data, the total here matches
            // Accommodation plus Conferencing on the summary.
            string commandText = "SELECT  " +
                                 "ProductID," +
                                 "SUM(SdTransactions.Amount)" + //1
                                 " FROM SdTransactions " +
                                 "WITH (NOLOCK) WHERE  DateEffective>=@Start AND DateEffective<=@End" +
                                 " AND ProductID IS NOT NULL AND Cancel_TransactionID IS NULL" +
                                 " GROUP BY ProductID ORDER BY ProductID";
            DBParam dbParam;
            List<DBParam> parameters = new List<DBParam>();
            dbParam = new DBParam();
            dbParam.Name = "@Start";
            dbParam.DBType = DbType.DateTime;
            dbParam.Value = this.mStart.Date;
            parameters.Add(dbParam);
            dbParam = new DBParam();
            dbParam.Name = "@End";
            dbParam.DBType = DbType.DateTime;
            dbParam.Value = this.mEnd;
            parameters.Add(dbParam);
            DataSet dataSet = await HelperClass.GetDataSet2(commandText, parameters);
            DataTable dataTable = HelperClass.GetDataSetTable(dataSet);
            foreach (DataRow dr in dataTable.Rows)
            {
                productId = BelraBex.DBUtils.SQLObjectGetId(dr[0]);
                // Products that are neither accommodation nor conference are left off this sheet
                // and out of its total.
                if (BelraBex.SdhProduct.IsAccommodation(productId) ||
                    BelraBex.SdhProduct.IsConference(productId))
                {
                    this.mRow++;
                    // The label joins the product name and description with " - ".
                    this.mExcelView.setCellValue(this.mRow, 1, BelraBex.SdhProduct.GetProductName(productId) + " - " +
                                                 BelraBex.SdhProduct.GetProductDescription(productId));
                    this.mExcelView.setCellValue(this.mRow, 2, BelraBex.DBUtils.SQLObjectGetDecimal(dr[1]));
                    accom += BelraBex.DBUtils.SQLObjectGetDecimal(dr[1]);
                }
            }
            // Total row directly under the last product line, or under the header when no product
            // qualifies.
            this.mRow++;
            this.mExcelView.setRowFontBold(this.mRow);
            this.mExcelView.setCellValue(this.mRow, 2, accom);

        }
    }
}
