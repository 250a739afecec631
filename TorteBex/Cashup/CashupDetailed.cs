/*
 * Builds a detailed cash-up spreadsheet, either for one closed cash-up number or for the
 * transactions not yet cashed up when the number is 0 or less, and converts it into a ReportModel.
 * GetCashupDetailedReport builds a shared SQL filter and writes the column header. It then calls
 * the section printers in a fixed order: sales, postings, levies, expenses, payments and altered
 * transactions. Each section builds its own select column and WHERE/GROUP BY/ORDER BY tail and
 * hands them to printCashupDetails, which runs the query, writes one row per result and returns
 * the summed amount that the caller then prints with printCashupTotals. Every writer shares the
 * mExcel workbook and the mRow/mCol cursors, so sections appear in call order, each starting where
 * the previous one stopped.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Drawing;
using System.Threading.Tasks;
using DatabaseHandlers;
using DatabaseHandlers.DatabaseInterface;
using Infrastructure.Common.Models;
using Infrastructure.Common.Utilities;
using TorteBex.ReportConverter;
using BelraBex;

#pragma warning disable 1591

namespace TorteBex.Cashup
{
    /// <summary>
    /// One instance holds the workbook and the row cursor that every method writes through, so
    /// calls on the same instance must not overlap.
    /// </summary>
    public class CashupDetailed
    {
        /// <summary>
        /// Next worksheet row to write, starting at 1 when the object is built. Every writer
        /// advances it after use, and total lines advance it twice to leave a blank row.
        /// </summary>
        private int mRow = 1;
        /// <summary>
        /// Column cursor, reset to 1 at the start of the header and of each data row and
        /// incremented after each cell, so the order of the writes defines the column layout.
        /// </summary>
        private int mCol = 1;
        /// <summary>
        /// Created in GetCashupDetailedReport; every other method writes into it and assumes it has
        /// already been set.
        /// </summary>
        ClosedXML mExcel;

        /// <summary>
        /// Appended only to the expenses query, to keep the three listed expense type IDs out of
        /// that section; it starts with " AND", so it must follow an existing condition.
        /// </summary>
        string mExcludeEmployeeCommissionStr = " AND SdTransactions.ExpenseTypeID NOT IN (" + 27.ToString() + "," + 28.ToString() + "," + 29.ToString() + ")";

        /// <summary>
        /// A pCashUpID above 0 selects a closed cash-up; otherwise pUserID picks whose open
        /// transactions are shown. When pExcludeChecked is true, only payments and altered
        /// transactions are printed.
        /// </summary>
        public async Task<ReportModel> GetCashupDetailedReport(int pUserID, int pCashUpID, bool pExcludeChecked)
        {
            string pCashUpIDStr = pCashUpID.ToString();
            string pUserName = SdlUser.UserDisplayName(pUserID);

            // The title and the subheader each query the cash-up date. getCashUpDate falls back to
            // the current date when its query finds no row.
            mExcel = new ClosedXML("Cash-up " + pCashUpIDStr + " - " + (await getCashUpDate(pCashUpID, false)).ToShortDateString() + " - " + pUserName);
            List<string> subHeader = new List<string>() { "Cash-up " + pCashUpIDStr + " - " + (await getCashUpDate(pCashUpID, false)).ToShortDateString() + " - " + pUserName};

            // whereStr begins with " AND", so every section appends it after its own first
            // condition. For example, cash-up 57 gives " AND SdTransactions.CashUpNumber=57".
            String whereStr = "";
            if (pCashUpID > 0)
            {
                whereStr += " AND SdTransactions.CashUpNumber=" + pCashUpID.ToString();
            }
            else
            {
                // Open cash-up: transactions with no cash-up number, not reversed and not
                // cancellations, owned by pUserID, or by any user in SdUsers when pUserID is 0 or
                // less.
                whereStr += getNewCashupString("AND", "SdTransactions", pUserID, TranType.Active);
            }

            mExcel.setColWidth(1, 10);
            // The header takes the current row, and the cursor moves below it.
            printCashupHeader();

            if (!pExcludeChecked)
            {
                // Charges
                mExcel.setCellValue(mRow, 1, "Sales");
                mExcel.setRowFontBold(mRow);
                mRow++;

                // Sales are product lines with no POS tab, or on a tab where neither the tab nor
                // the transaction has a reservation or account. A line without a tab counts as a
                // sale even if it carries an account or reservation.
                decimal charges = await printCashupCharges(whereStr + @" AND (SdTransactions.PosTabID IS NULL OR 
(SdTransactions.PosTabID IS NOT NULL AND SdTransactions.ReservationID IS NULL AND ((SELECT SdPosTabs.ExternalReservationID FROM SdPosTabs WHERE SdPosTabs.PosTabID = SdTransactions.PosTabID) IS NULL) AND
 (((SELECT SdPosTabs.ExternalAccountID FROM SdPosTabs WHERE SdPosTabs.PosTabID = SdTransactions.PosTabID) IS NULL) AND SdTransactions.AccountID IS NULL)))");
                printCashupTotals("Total Sales", charges, System.Drawing.Color.Green);

                // Postings to Room and Accounts
                decimal postingsToAcc = await printCashupCharges(whereStr + @" AND (
(
(SELECT SdPosTabs.ExternalAccountID FROM SdPosTabs WITH (NOLOCK) WHERE SdPosTabs.PosTabID = SdTransactions.PosTabID) IS NOT NULL) OR (SdTransactions.PosTabID IS NOT NULL AND SdTransactions.AccountID IS NOT NULL AND SdTransactions.ReservationID IS NULL)
)");

                // Records whether either postings subtotal was printed, so the combined "Total
                // Postings" line appears only when at least one of them is non-zero.
                bool showTot = false;

                // Postings to Accounts
                if (postingsToAcc != 0.0M)
                {
                    printCashupTotals("Total Posted to Accounts", postingsToAcc, System.Drawing.Color.Green);
                    showTot = true;
                }

                decimal postingsToRes = 0.0M;

                // Postings to Reservations
                postingsToRes = await printCashupCharges(whereStr + @" AND (
(
(SELECT SdPosTabs.ExternalReservationID FROM SdPosTabs WITH (NOLOCK) WHERE SdPosTabs.PosTabID = SdTransactions.PosTabID) IS NOT NULL) OR (SdTransactions.PosTabID IS NOT NULL AND SdTransactions.ReservationID IS NOT NULL)
)");

                if (postingsToRes != 0.0M)
                {
                    printCashupTotals("Total Posted to Reservations", postingsToRes, System.Drawing.Color.Green);
                    showTot = true;
                }

                decimal postings;
                // Example: postings of 120.00 to accounts and 0 to reservations print the accounts
                // total and a "Total Postings" line of 120.00, but no reservations total. When
                // both are zero, postings is still set, to 0, for the combined line below.
                if (showTot)
                {
                    postings = postingsToAcc + postingsToRes;
                    printCashupTotals("Total Postings", postings, System.Drawing.Color.Green);
                }
                else
                {
                    postings = postingsToAcc + postingsToRes;
                }

                mExcel.setCellValue(mRow, 1, "Levies");
                mExcel.setRowFontBold(mRow);
                mRow++;

                // Levies
                decimal levies = await printCashupLevies(whereStr);
                printCashupTotals("Total Levies", levies, System.Drawing.Color.Green);

                // For example, sales 500.00, postings 120.00 and levies 30.00 print 650.00.
                printCashupTotals("Sales + Postings + Levies", charges + postings + levies, System.Drawing.Color.Green);

                mExcel.setCellValue(mRow, 1, "Expenses");
                mExcel.setRowFontBold(mRow);
                mRow++;
                // Expenses
                decimal expenses = await printCashupExpenses(whereStr);
                printCashupTotals("Total Expenses", expenses, System.Drawing.Color.Orange);
            }

            // Payments
            mExcel.setCellValue(mRow, 1, "Payments");
            mExcel.setRowFontBold(mRow);
            mRow++;
            // Includes expense types that GetExpensePayments lists as payments; the per-type
            // subtotals are written inside printCashupDetails.
            decimal payments = await printCashupPayments(whereStr);

            printCashupTotals("Total Payments", payments, System.Drawing.Color.Blue);

            mExcel.setCellValue(mRow, 1, "Altered Transactions by User");
            mExcel.setRowFontBold(mRow);
            mRow++;
            // Altered transactions are selected by Reversed_CashUpNumber and Change_UserID and
            // ignore whereStr. For an open cash-up, the not yet reversed cancellations are
            // used instead.
            decimal Altered = await printCashupAltered(pUserID, pCashUpID);
            // printCashupDetails negates the amounts of reversal rows, so this total has the
            // opposite sign to the stored amounts.
            printCashupTotals("Total Altered Transactions by User", Altered, System.Drawing.Color.Red);

            // Both date arguments passed to the converter are the current date, whatever the
            // cash-up date is.
            return Converter.ConvertFromExcel(mExcel, "Cash-up Detailed", subHeader, new List<string>(), Methods.GetCurrentDate(), Methods.GetCurrentDate(), false);
        }

        /// <summary>
        /// Writes 13 column titles into the current row and sets the format, alignment and width of
        /// each column. The column order must match the order in which printCashupDetails writes
        /// cells: dates in 1 to 3, Description in 8, Amount in 9, Forex Amount in 10.
        /// </summary>
        private void printCashupHeader()
        {
            mCol = 1;
            mExcel.setColFormat(mCol, "dd/MM/yyyy HH:mm"); mExcel.setCellValue(mRow, mCol++, "Capt Date");
            mExcel.setColFormat(mCol, "dd/MM/yyyy"); mExcel.setCellValue(mRow, mCol++, "Eff Date");
            mExcel.setColFormat(mCol, "dd/MM/yyyy"); mExcel.setCellValue(mRow, mCol++, "Bank Date");
            mExcel.setCellValue(mRow, mCol++, "Folio");
            mExcel.setCellValue(mRow, mCol++, "Table");
            mExcel.setCellValue(mRow, mCol++, "Invoice");
            mExcel.setCellValue(mRow, mCol++, "Name");
            mExcel.setCellValue(mRow, mCol++, "Description");
            // Column 9 gets the currency format; the section totals and the payment subtotal
            // formulas are written there as well.
            mExcel.setColFormat(mCol, mExcel.getCurrencyFormat());
            mExcel.setCellValue(mRow, mCol++, "Amount");
            mExcel.setCellValue(mRow, mCol++, "Forex Amount");
            mExcel.setCellValue(mRow, mCol++, "Guest");
            mExcel.setCellValue(mRow, mCol++, "User Name");
            mExcel.setCellValue(mRow, mCol++, "Original User");

            mExcel.setRowFontBold(mRow);

            // Columns 1 to 8 are left-aligned, the two amount columns 9 and 10 right-aligned, and
            // 11 to 13 left-aligned.
            mCol = 1; mExcel.setColAlignment(mCol++, global::ClosedXML.Excel.XLDrawingHorizontalAlignment.Left);
            mExcel.setColAlignment(mCol++, global::ClosedXML.Excel.XLDrawingHorizontalAlignment.Left);
            mExcel.setColAlignment(mCol++, global::ClosedXML.Excel.XLDrawingHorizontalAlignment.Left);
            mExcel.setColAlignment(mCol++, global::ClosedXML.Excel.XLDrawingHorizontalAlignment.Left);
            mExcel.setColAlignment(mCol++, global::ClosedXML.Excel.XLDrawingHorizontalAlignment.Left);
            mExcel.setColAlignment(mCol++, global::ClosedXML.Excel.XLDrawingHorizontalAlignment.Left);
            mExcel.setColAlignment(mCol++, global::ClosedXML.Excel.XLDrawingHorizontalAlignment.Left);
            mExcel.setColAlignment(mCol++, global::ClosedXML.Excel.XLDrawingHorizontalAlignment.Left);
            mExcel.setColAlignment(mCol++, global::ClosedXML.Excel.XLDrawingHorizontalAlignment.Right);
            mExcel.setColAlignment(mCol++, global::ClosedXML.Excel.XLDrawingHorizontalAlignment.Right);
            mExcel.setColAlignment(mCol++, global::ClosedXML.Excel.XLDrawingHorizontalAlignment.Left);
            mExcel.setColAlignment(mCol++, global::ClosedXML.Excel.XLDrawingHorizontalAlignment.Left);
            mExcel.setColAlignment(mCol++, global::ClosedXML.Excel.XLDrawingHorizontalAlignment.Left);

            // Widths follow the same column order; column 1 is the widest date column because it
            // also holds a time.
            mCol = 1;
            mExcel.setColWidth(mCol++, 18);
            mExcel.setColWidth(mCol++, 10);
            mExcel.setColWidth(mCol++, 10);
            mExcel.setColWidth(mCol++, 8);
            mExcel.setColWidth(mCol++, 8);
            mExcel.setColWidth(mCol++, 6);
            mExcel.setColWidth(mCol++, 30);
            mExcel.setColWidth(mCol++, 30);
            mExcel.setColWidth(mCol++, 18);
            mExcel.setColWidth(mCol++, 10);
            mExcel.setColWidth(mCol++, 30);
            mExcel.setColWidth(mCol++, 10);
            mExcel.setColWidth(mCol++, 10);

            mRow++;
        }

        /// <summary>
        /// Writes the label in column 8 and the amount in column 9, under Description and Amount,
        /// in bold FloralWhite text on the given background colour.
        /// </summary>
        private void printCashupTotals(string pHeader, decimal pAmount, System.Drawing.Color pColor)
        {
            mExcel.setCellValue(mRow, 8, pHeader);
            mExcel.setCellValue(mRow, 9, pAmount);

            mExcel.setRowFontBold(mRow);

            mExcel.setCellColor(mRow, 8, pColor);
            mExcel.setCellColor(mRow, 9, pColor);

            mExcel.setCellFontColor(mRow, 8, System.Drawing.Color.FloralWhite);
            mExcel.setCellFontColor(mRow, 9, System.Drawing.Color.FloralWhite);

            // The second increment leaves one empty row before the next section.
            mRow++;
            mRow++;
        }

        /// <summary>
        /// Lists cancellation rows (Cancel_TransactionID set). For a closed cash-up they are
        /// matched on Reversed_CashUpNumber, and also on Change_UserID when pUserID is above 0. For
        /// an open cash-up the Reversals clause of getNewCashupString is used.
        /// </summary>
        private async Task<decimal> printCashupAltered(int pUserID, int pCashUpID)
        {
            String addHeaderStr = "";
            String addGroupStr = "";

            // ChangeReason becomes the section column, so it appears under Name.
            addHeaderStr = "SdTransactions.ChangeReason,";

            // Example: cash-up 57 and user 3 give " AND SdTransactions.Reversed_CashUpNumber = 57
            // AND SdTransactions.Change_UserID = 3"; with user 0, the Change_UserID condition is
            // left out.
            string cashupCondStr = pCashUpID > 0
                ? @" AND SdTransactions.Reversed_CashUpNumber = " + pCashUpID.ToString() + (pUserID > 0 ? @" AND SdTransactions.Change_UserID = " + (pUserID).ToString() : "")
                : getNewCashupString("AND", "SdTransactions", pUserID, TranType.Reversals);
            // The text starts with a bare condition because printCashupDetails places it right
            // after WHERE. The grouping includes TransactionID, so rows are not merged across
            // transactions; no ORDER BY is added here.
            addGroupStr += @" SdTransactions.Cancel_TransactionID IS NOT NULL" + cashupCondStr + " GROUP BY "
                + "SdTransactions.DateCreated,SdTransactions.ReservationID,SdTransactions.AccountID,SdTransactions.Comments,SdTransactions.UserID,SdTransactions.Cancel_TransactionID,SdTransactions.DateEffective,"
                + "SdTransactions.ForexCurrencyID,SdTransactions.PosTabID,SdTransactions.TransactionID,SdTransactions.ChargedByUserID,SdTransactions.ChangeReason";

            // pReversals true makes printCashupDetails negate every amount, including the returned
            // total.
            return await printCashupDetails(addHeaderStr, addGroupStr, false, "", true);
        }

        /// <summary>
        /// Lists payments and payment-like expenses with their bank date, subtotalled by payment
        /// name.
        /// </summary>
        private async Task<decimal> printCashupPayments(string pCashupWhereStr)
        {
            String addHeaderStr = "";
            String addGroupStr = "";
            String bankDateStr = "";

            // isnull gives the payment type name, or the expense type name when there is none.
            // This becomes the type column that drives the subtotal breaks.
            addHeaderStr = "isnull((SELECT SdlPaymentTypes.Name FROM SdlPaymentTypes WITH (NOLOCK) WHERE SdlPaymentTypes.PaymentTypeID = SdTransactions.PaymentTypeID), (SELECT SdlExpenseTypes.Name FROM SdlExpenseTypes WHERE SdlExpenseTypes.ExpenseTypeID = SdTransactions.ExpenseTypeID)) AS Payment, ";

            // Appended as the last selected column; a non-empty value also tells
            // printCashupDetails to read and print it.
            bankDateStr = ",SdTransactions.BankDate";

            // The value from GetExpensePayments follows IN, so it must be a parenthesised SQL
            // list.
            addGroupStr += @" (SdTransactions.PaymentTypeID IS NOT NULL OR (SdTransactions.ExpenseTypeID IS NOT NULL AND SdTransactions.ExpenseTypeID IN " + SdlExpenseType.GetExpensePayments() + @"))" + pCashupWhereStr;
            addGroupStr += @" GROUP BY "
                + "SdTransactions.DateCreated, SdTransactions.ReservationID, SdTransactions.DateEffective, SdTransactions.AccountID, SdTransactions.Comments, SdTransactions.UserID, SdTransactions.PaymentTypeID, SdTransactions.ExpenseTypeID, SdTransactions.Cancel_TransactionID, "
                + "SdTransactions.ForexCurrencyID,SdTransactions.PosTabID,SdTransactions.TransactionID,SdTransactions.BankDate,SdTransactions.ChargedByUserID";

            // Subtotals break whenever the type name changes between consecutive rows. Because
            // rows are ordered by user first, user 1 with Cash and Card followed by user 2 with
            // Cash and Card gives four subtotal blocks.
            addGroupStr += " ORDER BY SdTransactions.UserID,SdTransactions.PaymentTypeID,SdTransactions.ExpenseTypeID";

            return await printCashupDetails(addHeaderStr, addGroupStr, true, bankDateStr);
        }

        private async Task<decimal> printCashupExpenses(string pCashupWhereStr)
        {
            String addHeaderStr = "";
            String addGroupStr = "";

            // The expense type name becomes the type column shown under Name.
            addHeaderStr = "(SELECT SdlExpenseTypes.Name FROM SdlExpenseTypes WITH (NOLOCK) WHERE SdlExpenseTypes.ExpenseTypeID = SdTransactions.ExpenseTypeID) As Expense, ";

            addGroupStr += @" SdTransactions.ExpenseTypeID IS NOT NULL AND SdTransactions.ExpenseTypeID NOT IN " + SdlExpenseType.GetExpensePayments() + mExcludeEmployeeCommissionStr + pCashupWhereStr;
            addGroupStr += @" GROUP BY "
                + "SdTransactions.DateCreated, SdTransactions.ReservationID, SdTransactions.DateEffective, SdTransactions.AccountID, SdTransactions.Comments, SdTransactions.UserID, SdTransactions.ExpenseTypeID, SdTransactions.Cancel_TransactionID, "
                + "SdTransactions.ForexCurrencyID,SdTransactions.PosTabID,SdTransactions.TransactionID,SdTransactions.ChargedByUserID";

            addGroupStr += " ORDER BY SdTransactions.UserID,SdTransactions.ExpenseTypeID";

            return await printCashupDetails(addHeaderStr, addGroupStr);
        }

        /// <summary>
        /// Convenience overload for the non-payment, non-reversal sections, forwarding the optional
        /// bank-date column.
        /// </summary>
        private async Task<decimal> printCashupDetails(string pSelectStr, string pWhereStr, string pBankDateStr = "")
        {
            return await printCashupDetails(pSelectStr, pWhereStr, false, pBankDateStr);
        }

        /// <summary>
        /// Runs one section query, writes a row per result into columns 1 to 13 and returns the sum
        /// of the printed amounts. The query is wrapped so that any failure is rethrown as "Could
        /// not load cashup transactions", with the original exception as its inner exception.
        /// </summary>
        private async Task<decimal> printCashupDetails(string pSelectStr, string pWhereStr, bool pIsPayment, string pBankDateStr, bool pReversals = false)
        {
            string user = "";
            int resID = -1;
            int accID = -1;
            int posTabID = -1;
            string type = "";
            string bankDate = "";
            decimal totalAmount = 0.00M;

            // Type name of the payment subtotal block now open; "" means no block has started.
            string tempPaymentType = "";
            // First data row of the open payment block; it is the start of that block's SUM
            // formula.
            int startRow = 0;

            string accOrGuestName = string.Empty;

            String description = "";
            string bookingTable = "";
            int invoiceNumber = -1;
            string chargedByUser = string.Empty;
            int chargedByUserID = -1;
            try
            {
                // Result columns are read by index: 0 DateCreated, 1 DateEffective, 2
                // ReservationID, 3 AccountID, 4 the section's own column, 5 Comments, 6 summed
                // Amount, 7 UserID, 8 Cancel_TransactionID, 9 ForexCurrencyID, 10 summed
                // ForexAmount, 11 tab name, 12 invoice, 13 ChargedByUserID, 14 the tab's
                // ExternalReservationID, 15 BankDate when requested. pSelectStr must therefore add
                // exactly one column and end with a comma.
                DataTable dt = HelperClass.GetDataSetTable(await HelperClass.GetDataSet1(@"SELECT "
                    + "SdTransactions.DateCreated,SdTransactions.DateEffective,SdTransactions.ReservationID,SdTransactions.AccountID," + pSelectStr + "SdTransactions.Comments,SUM(SdTransactions.Amount),"
                    + "SdTransactions.UserID,SdTransactions.Cancel_TransactionID,SdTransactions.ForexCurrencyID,SUM(SdTransactions.ForexAmount),(SELECT Name FROM SdPosTabs WITH (NOLOCK) WHERE SdPosTabs.PosTabID=SdTransactions.PosTabID),"
                    + "(SELECT TOP 1 InvoiceID FROM SxInvoiceTransaction WITH (NOLOCK) WHERE SxInvoiceTransaction.TransactionID=SdTransactions.TransactionID AND SxInvoiceTransaction.IsCancelled=" + DatabaseHandler.SQLBoolean(false) + ")," +
                    " SdTransactions.ChargedByUserID,(SELECT SdPosTabs.ExternalReservationID FROM SdPosTabs WITH (NOLOCK) WHERE SdPosTabs.PosTabID = SdTransactions.PosTabID)" + pBankDateStr + " FROM SdTransactions WHERE " + pWhereStr, ""));
                // The cached currency list is searched per row to find the symbol for a forex
                // amount.
                List<SdhCurrencyModel> currs = SdlCache.Currencies;
                foreach (DataRow dr in dt.Rows)
                {
                    mCol = 1;
                    // Cleared for each row, because it is only set when the row has a positive
                    // charged-by user.
                    chargedByUser = string.Empty;
                    resID = DBUtils.SQLObjectGetId(dr[2]);
                    accID = DBUtils.SQLObjectGetId(dr[3]);
                    type = DBUtils.SQLObjectGetString(dr[4]);
                    description = DBUtils.SQLObjectGetString(dr[5]);
                    // For reversals, a stored -50.00 is shown and totalled as 50.00.
                    decimal total = pReversals ? DBUtils.SQLObjectGetDecimal(dr[6]) * (-1.00M) : DBUtils.SQLObjectGetDecimal(dr[6]);
                    user = SdlUser.UserDisplayName(DBUtils.SQLObjectGetId(dr[7]));
                    bookingTable = DBUtils.SQLObjectGetString(dr[11]);
                    invoiceNumber = DBUtils.SQLObjectGetId(dr[12]);
                    chargedByUserID = DBUtils.SQLObjectGetId(dr[13]);
                    // posTabID holds column 14, the tab's ExternalReservationID, not the tab ID;
                    // the guest-name choice below uses it.
                    posTabID = DBUtils.SQLObjectGetId(dr[14]);

                    // Read only when the section asked for a bank date; otherwise bankDate stays
                    // "" and column 3 is blank.
                    if (!string.IsNullOrEmpty(pBankDateStr))
                    {
                        bankDate = DBUtils.SQLObjectGetDateTime(dr[15]).ToString("yyyy/MM/dd");
                    }

                    if (chargedByUserID > 0) {
                        chargedByUser = SdlUser.UserDisplayName(chargedByUserID);
                    }

                    // When the type changes in payment mode, an open block is closed with "Total
                    // <type>" in column 8 and a formula in column 9 summing from startRow to the
                    // row above. Example: Cash in rows 10 to 12 and Card next gives the Cash
                    // subtotal at row 13 and the first Card row at 15. The subtotals are formulas
                    // and are not added to totalAmount.
                    if (pIsPayment && type != tempPaymentType)
                    {
                        if (tempPaymentType != "")
                        {
                            mExcel.setRowFontBold(mRow);
                            mExcel.setCellValue(mRow, 8, "Total " + tempPaymentType);
                            mExcel.setCellFormula1(mRow, 9, "=Sum(" + mExcel.getCellName(startRow, 9) + ":" + mExcel.getCellName(mRow - 1, 9) + ")");

                            mRow++;
                            mRow++;
                            startRow = mRow;
                        }
                        else
                        {
                            startRow = mRow;
                        }

                        tempPaymentType = type;
                    }

                    mExcel.setCellValue(mRow, mCol++, DBUtils.SQLObjectGetDateTime(dr[0]).ToString("dd/MM/yyyy HH:mm"));
                    mExcel.setCellValue(mRow, mCol++, DBUtils.SQLObjectGetDateTime(dr[1]).ToString("dd/MM/yyyy"));
                    mExcel.setCellValue(mRow, mCol++, bankDate);

                    // The Folio column stays blank when the row has no reservation.
                    if (resID <= 0)
                    {
                        mExcel.setCellValue(mRow, mCol++, "");
                    }
                    else
                    {
                        mExcel.setCellValue(mRow, mCol++, resID.ToString());
                    }

                    mExcel.setCellValue(mRow, mCol++, bookingTable.Trim());
                    // The invoice is the first non-cancelled invoice linked to the transaction;
                    // blank when there is none.
                    mExcel.setCellValue(mRow, mCol++, invoiceNumber > 0 ? invoiceNumber.ToString() : "");
                    mExcel.setCellValue(mRow, mCol++, type.Trim());
                    mExcel.setCellValue(mRow, mCol++, description);
                    mExcel.setCellValue(mRow, mCol++, total);
                    // The forex column is filled only when the summed forex amount is non-zero. It
                    // is formatted with the symbol of the currency in column 9, or an empty symbol
                    // if that currency is not in the cache.
                    if (DBUtils.SQLObjectGetDecimal(dr[10]) != 0.00M)
                    {
                        SdhCurrencyModel foundCurr = currs.Find(C => C.CurrencyID == DBUtils.SQLObjectGetId(dr[9]));
                        string currSymbol = foundCurr != null ? foundCurr.Symbol : "";
                        mExcel.setCellFormat(mRow, mCol, mExcel.getCurrencyFormat(currSymbol));
                        mExcel.setCellValue(mRow, mCol++, DBUtils.SQLObjectGetDecimal(dr[10]));
                    }
                    else
                    {
                        mExcel.setCellValue(mRow, mCol++, string.Empty);
                    }

                    accOrGuestName = string.Empty;

                    // Guest column: "Casual Sale" when there is no reservation, account or
                    // external reservation. Otherwise the contact's title and surname for a
                    // reservation without an external reservation, the tab name when there is an
                    // external reservation, and else the account name. Example: reservation 0,
                    // account 12, column 14 at 0 gives account 12's name.
                    if (resID <= 0 && accID <= 0 && posTabID <= 0)
                    {
                        accOrGuestName = "Casual Sale";
                    }
                    else if (resID > 0 && posTabID <= 0)
                    {
                        accOrGuestName = await SdlContact.GetTitleSurname(await SdhReservation.GetContactID(resID));
                    }
                    else if (posTabID > 0)
                    {
                        accOrGuestName = bookingTable.Trim();
                    }
                    else if (accID > 0)
                    {
                        accOrGuestName = await SdlAccount.GetName(accID);
                    }

                    mExcel.setCellValue(mRow, mCol++, accOrGuestName);
                    mExcel.setCellValue(mRow, mCol++, user);
                    mExcel.setCellValue(mRow, mCol++, chargedByUser);

                    // Cancellation rows, which have a positive Cancel_TransactionID, are shown in
                    // red.
                    if (DBUtils.SQLObjectGetId(dr[8]) > 0)
                    {
                        mExcel.setRowFontColor(mRow, System.Drawing.Color.Red);
                    }

                    totalAmount += total;
                    mRow++;
                }

                // Closes the last payment block after the loop; a payment section with no rows
                // gets no subtotal.
                if (pIsPayment && tempPaymentType != "")
                {
                    mExcel.setRowFontBold(mRow);
                    mExcel.setCellValue(mRow, 8, "Total " + tempPaymentType);
                    mExcel.setCellFormula1(mRow, 9, "=Sum(" + mExcel.getCellName(startRow, 9) + ":" + mExcel.getCellName(mRow - 1, 9) + ")");

                    mRow++;
                    mRow++;
                }
            }
            catch (Exception exc)
            {
                throw new Exception("Could not load cashup transactions", exc);
            }
            return totalAmount;
        }

        /// <summary>
        /// Lists levy lines, with the levy name as the type column.
        /// </summary>
        private async Task<decimal> printCashupLevies(string pCashupWhereStr)
        {
            String addHeaderStr = "";
            String addGroupStr = "";

            addHeaderStr = " (SELECT SdlLevies.Name FROM SdlLevies WITH (NOLOCK) WHERE SdlLevies.LevyID = SdTransactions.LevyID AND SdTransactions.LevyID IS NOT NULL ) AS Levy, ";

            // There is no AND before pCashupWhereStr because that string already starts with "
            // AND".
            addGroupStr += @" SdTransactions.LevyID IS NOT NULL " + pCashupWhereStr;
            addGroupStr += @" GROUP BY "
                + "SdTransactions.DateCreated, SdTransactions.ReservationID, SdTransactions.DateEffective, SdTransactions.AccountID, SdTransactions.Comments, SdTransactions.UserID, SdTransactions.LevyID, SdTransactions.Cancel_TransactionID, "
                + "SdTransactions.ForexCurrencyID,SdTransactions.PosTabID,SdTransactions.TransactionID,SdTransactions.ChargedByUserID";

            addGroupStr += " ORDER BY SdTransactions.UserID,SdTransactions.LevyID";

            return await printCashupDetails(addHeaderStr, addGroupStr);
        }

        /// <summary>
        /// Lists product lines; the caller's filter decides whether they count as sales or as
        /// postings.
        /// </summary>
        private async Task<decimal> printCashupCharges(string pCashupWhereStr)
        {
            // Printing Charges
            String addHeaderStr = "";
            String addGroupStr = "";

            // Joins the product name and description with " - " to form the type column.
            addHeaderStr = " (SELECT (SdlProducts.Name + ' - ' + SdlProducts.Description) FROM SdlProducts WITH (NOLOCK) WHERE SdlProducts.ProductID = SdTransactions.ProductID) AS AccProduct , ";

            // pCashupWhereStr carries both the cash-up filter and the caller's sales or postings
            // condition.
            addGroupStr += @" SdTransactions.ProductID IS NOT NULL " + pCashupWhereStr;
            addGroupStr += @" GROUP BY "
                + "SdTransactions.DateCreated, SdTransactions.ReservationID, SdTransactions.DateEffective, SdTransactions.AccountID, SdTransactions.Comments, SdTransactions.UserID, SdTransactions.ProductID, SdTransactions.Cancel_TransactionID, "
                + "SdTransactions.ForexCurrencyID,SdTransactions.PosTabID,SdTransactions.TransactionID,SdTransactions.ChargedByUserID";

            addGroupStr += " ORDER BY SdTransactions.UserID,SdTransactions.ProductID";

            return await printCashupDetails(addHeaderStr, addGroupStr);
        }

        /// <summary>
        /// Builds " &lt;pWhere&gt; (...)" for transactions not yet in a cash-up. Active selects
        /// non-cancellation rows with no CashUpNumber and no Reversed_CashUpNumber, owned by
        /// UserID. Reversals selects cancellation rows that already have a CashUpNumber but no
        /// Reversed_CashUpNumber, matched on Change_UserID. All joins the two with OR. pTableName
        /// prefixes most columns, but Reversed_CashUpNumber is always written with
        /// "SdTransactions.".
        /// </summary>
        private static string getNewCashupString(string pWhere, string pTableName, int pUserID, TranType pTranType = TranType.Active)
        {
            String whereStr = " " + pWhere + " (";
            // A positive user gives an equality test; 0 or less tests membership in SdUsers
            // instead. Example: ("AND", "SdTransactions", 5, Active) gives " AND
            // ((SdTransactions.UserID = 5 AND SdTransactions.CashUpNumber IS NULL AND
            // SdTransactions.Reversed_CashUpNumber IS NULL AND SdTransactions.Cancel_TransactionID
            // IS NULL))".
            if (pUserID > 0)
            {
                if (pTranType == TranType.All || pTranType == TranType.Active)
                {
                    whereStr += @"(" + (string.IsNullOrEmpty(pTableName) ? "" : pTableName + ".") + "UserID = " + pUserID.ToString() + " AND " + (string.IsNullOrEmpty(pTableName) ? "" : pTableName + ".") + @"CashUpNumber IS NULL AND SdTransactions.Reversed_CashUpNumber IS NULL AND " + (string.IsNullOrEmpty(pTableName) ? "" : pTableName + ".") + @"Cancel_TransactionID IS NULL)";
                }

                if (pTranType == TranType.All)
                {
                    whereStr += @" OR ";
                }

                if (pTranType == TranType.All || pTranType == TranType.Reversals)
                {
                    whereStr += @"(" + (string.IsNullOrEmpty(pTableName) ? "" : pTableName + ".") + @"Change_UserID = " + pUserID.ToString() + " AND " + (string.IsNullOrEmpty(pTableName) ? "" : pTableName + ".") + @"CashUpNumber IS NOT NULL AND SdTransactions.Reversed_CashUpNumber IS NULL AND " + (string.IsNullOrEmpty(pTableName) ? "" : pTableName + ".") + @"Cancel_TransactionID IS NOT NULL)";
                }
            }
            else
            {
                if (pTranType == TranType.All || pTranType == TranType.Active)
                {
                    whereStr += @"(" + (string.IsNullOrEmpty(pTableName) ? "" : pTableName + ".") + @"UserID IN (SELECT U2.UserID FROM SdUsers U2 WITH (NOLOCK)) AND " + (string.IsNullOrEmpty(pTableName) ? "" : pTableName + ".") + @"CashUpNumber IS NULL AND SdTransactions.Reversed_CashUpNumber IS NULL AND " + (string.IsNullOrEmpty(pTableName) ? "" : pTableName + ".") + @"Cancel_TransactionID IS NULL)";
                }

                if (pTranType == TranType.All)
                {
                    whereStr += @" OR ";
                }

                if (pTranType == TranType.All || pTranType == TranType.Reversals)
                {
                    whereStr += @"(" + (string.IsNullOrEmpty(pTableName) ? "" : pTableName + ".") + @"Change_UserID IN (SELECT U2.UserID FROM SdUsers U2 WITH (NOLOCK)) AND " + (string.IsNullOrEmpty(pTableName) ? "" : pTableName + ".") + @"CashUpNumber IS NOT NULL AND SdTransactions.Reversed_CashUpNumber IS NULL AND " + (string.IsNullOrEmpty(pTableName) ? "" : pTableName + ".") + @"Cancel_TransactionID IS NOT NULL)";
                }
            }
            whereStr += @")";

            return whereStr;
        }

        /// <summary>
        /// Returns the first DateCashedUp found for the number, or the current date when the query
        /// returns no row. Errors are rethrown as "Could not get date" with the original exception
        /// inside. Both calls here pass false.
        /// </summary>
        private async Task<DateTime> getCashUpDate(int pCashUpID, bool consolidated)
        {
            DateTime cashUpDate = Methods.GetCurrentDate();

            string query = string.Empty;

            try
            {
                if (consolidated)
                {
                    // Consolidated numbers are looked up in SxConsCashup rather than in the
                    // transactions.
                    query = "SELECT DateCashedUp FROM SxConsCashup WITH (NOLOCK) WHERE ConsCashUpNumber=" + pCashUpID.ToString();
                }
                else
                {
                    // DISTINCT may still return several dates for one number; only the first row
                    // is used, and without ORDER BY which one comes first is not fixed.
                    query = "SELECT DISTINCT(DateCashedUp) FROM SdTransactions WITH (NOLOCK) WHERE CashUpNumber=" + pCashUpID.ToString();
                }

                DataTable df = HelperClass.GetDataSetTable(await HelperClass.GetDataSet1(query, ""));
                if (df.Rows.Count > 0)
                {
                    cashUpDate = DBUtils.SQLObjectGetDateTime(df.Rows[0].ItemArray[0]);
                }
            }
            catch (Exception exc)
            {
                throw new Exception("Could not get date", exc);
            }

            return cashUpDate;
        }
    }
}
