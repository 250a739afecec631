/*
 * Builds a consolidated cash-up spreadsheet from transaction rows and converts it into a
 * ReportModel. GetCashupConsolidatedReport looks up the member cash-up numbers and the date, turns
 * them into a SQL filter fragment, and then runs the charge, posting, levy, expense and payment
 * sections in a fixed order. Each section helper builds one select column plus WHERE, GROUP BY and
 * ORDER BY text and passes it to printCashupDetails, which queries the rows, writes one
 * spreadsheet row per result and returns the summed amount. All writers share the mExcel workbook
 * and the mRow/mCol cursor, so sections appear in the order they are awaited and each one starts
 * where the previous one stopped.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Threading.Tasks;
using System.Drawing;

using ClosedXML.Excel;

using DatabaseHandlers;

using BelraBex;

using TorteBex;
using TorteBex.ReportConverter;
using Infrastructure.Common.Models;
using Infrastructure.Common.Enums;
using Infrastructure.Common.Utilities;


namespace TorteBex.Cashup
{
    public class CashupConsolidated
    {
        /// <summary>
        /// Workbook wrapper created in GetCashupConsolidatedReport; every print method writes into
        /// it, so none of them may run before that assignment.
        /// </summary>
        private ClosedXML mExcel;
        /// <summary>
        /// Next spreadsheet row to write, 1-based. It only ever increases: each writer fills the
        /// current row and then advances, which is how sections stack below one another without
        /// computing offsets.
        /// </summary>
        private int mRow = 1;
        /// <summary>
        /// Column cursor, reset to 1 at the start of every caption or data row and advanced after
        /// each cell, so the order of the setCellValue calls decides which column each value lands
        /// in.
        /// </summary>
        private int mCol = 1;
        /// <summary>
        /// Extra filter appended only to the expenses query, so transactions with expense types 27,
        /// 28 and 29 appear in no expense row or total. It begins with " AND" so it can follow the
        /// preceding condition directly.
        /// </summary>
        private string mExcludeEmployeeCommissionStr = " AND SdTransactions.ExpenseTypeID NOT IN (27,28,29)";

        /// <summary>
        /// Get consolidated cashup report
        /// </summary>
        /// <param name="pUserID">User ID</param>
        /// <param name="pCashUpID">Consolidated cashup ID</param>
        /// <param name="pExcludeChecked">Only print the payments</param>
        /// <returns>ReportModel</returns>
        public async Task<ReportModel> GetCashupConsolidatedReport(int pUserID, int pCashUpID, bool pExcludeChecked)
        {
            string cashupWhereStr = "";
            string cashUpCache = "";

            // Member cash-up numbers of this consolidated cash-up; an empty list switches the
            // filter below to the not-yet-cashed-up branch.
            List<int> IDs = await getConsCashUpIDs(pCashUpID);

            string tempMonth = pCashUpID.ToString();
            // Passing true reads the date from the consolidated table; when no row exists the
            // current date is used, so the title always has a date.
            DateTime cashUpDate = await getCashUpDate(pCashUpID, true);

            // The title joins the cash-up ID, the short date and the requesting user's display
            // name, for example "Consolidated Cash-up 42 - <date> - <user>" for ID 42.
            mExcel = new ClosedXML("Consolidated Cash-up " + tempMonth + " - " + cashUpDate.ToShortDateString() + 
                                               " - " + BelraBex.GarletorUser.UserDisplayName(pUserID));

            if (IDs.Count > 0)
            {
                // Turns the ID list into the text placed inside IN ( ... ). The resulting filter
                // starts with " AND" so each section can append it right after its own condition.
                cashUpCache = CashUpNewReport.GetCashupString(IDs);
                cashupWhereStr = " AND SdTransactions.CashUpNumber IN ( " + cashUpCache + " ) ";
            }
            else
            {
                // With no member cash-ups, user -1 selects the all-users branch, and
                // TranType.Active keeps only transactions with no cash-up number, no reversed
                // cash-up number and no cancelling transaction.
                cashupWhereStr = getNewCashupString("AND", "SdTransactions", -1, TranType.Active);
            }

            string header = "Consolidated Cash-up";
            // The title goes on row 1, and printCashupHeader then uses row 2 for the column
            // captions, so data starts on row 3.
            mExcel.setCellValue(mRow++, 1, header);
            printCashupHeader();

            /* Sales details */
            if (!pExcludeChecked)
            {
                // Product charges where the reservation or the POS tab is missing. The next query
                // takes rows where both are set, so these two complementary conditions place every
                // product row in exactly one of sales or postings.
                decimal totalCharges = (await printCashupCharges(cashupWhereStr + " AND (SdTransactions.ReservationID IS NULL OR SdTransactions.PosTabID IS NULL)"));
                printCashupTotals("Total Sales", totalCharges, System.Drawing.Color.Green);

                decimal totalPostings = (await printCashupCharges(cashupWhereStr + " AND SdTransactions.ReservationID IS NOT NULL AND SdTransactions.PosTabID IS NOT NULL"));
                printCashupTotals("Total Postings", totalPostings, System.Drawing.Color.Green);

                decimal totalLevies = (await printCashupLevies(cashupWhereStr));
                printCashupTotals("Total Levies", totalLevies, System.Drawing.Color.Green);

                // This grand line covers sales, postings and levies only; expenses and payments
                // get their own totals and are not subtracted here.
                printCashupTotals("Sales + Postings + Levies", (totalCharges + totalPostings + totalLevies), System.Drawing.Color.Green);

                // Expenses are printed inside the pExcludeChecked guard, so with pExcludeChecked
                // true the report holds only the captions and the payments section.
                printCashupTotals("Total Expenses", (await printCashupExpenses(cashupWhereStr)), System.Drawing.Color.Orange);  /* Expenses details */
            }


            /* Payments Details */
            printCashupTotals("Total Payments", (await printCashupPayments(cashupWhereStr)), System.Drawing.Color.Blue);

            // The workbook is converted with an empty list and the current date for both date
            // arguments. The returned ReportModel is what the caller receives.
            return Converter.ConvertFromExcel(mExcel, header, new List<string> (), Methods.GetCurrentDate(), Methods.GetCurrentDate());
        }

        /// <summary>
        /// Create the header row for the cashup report
        /// </summary>
        private void printCashupHeader()
        {
            // Formats set here apply to whole columns, so later data rows inherit them: column 1
            // is date-time, columns 2 and 3 are dates and column 9 is currency.
            mCol = 1;
            mExcel.setColFormat(mCol, "dd/MM/yyyy HH:mm");
            mExcel.setCellValue(mRow, mCol++, "Capt Date");
            mExcel.setColFormat(mCol, "dd/MM/yyyy");
            mExcel.setCellValue(mRow, mCol++, "Eff Date");
            mExcel.setColFormat(mCol, "dd/MM/yyyy");
            mExcel.setCellValue(mRow, mCol++, "Bank Date");
            mExcel.setCellValue(mRow, mCol++, "Folio");
            mExcel.setCellValue(mRow, mCol++, "Table");
            mExcel.setCellValue(mRow, mCol++, "Invoice");
            mExcel.setCellValue(mRow, mCol++, "Name");
            mExcel.setCellValue(mRow, mCol++, "Description");
            mExcel.setColFormat(mCol, mExcel.getCurrencyFormat());
            mExcel.setCellValue(mRow, mCol++, "Amount");
            mExcel.setCellValue(mRow, mCol++, "Forex Amount");
            mExcel.setCellValue(mRow, mCol++, "Guest");
            mExcel.setCellValue(mRow, mCol++, "User Name");
            mExcel.setCellValue(mRow, mCol++, "Original User");
            // Only this caption row is bolded. mRow is not advanced until the end, and the
            // alignment and width calls below work on columns, so they do not depend on it.
            mExcel.setRowFontBold(mRow);

            // This column order must match the write order in printCashupDetails: 1 capture date,
            // 2 effective date, 3 bank date, 4 folio, 5 table, 6 invoice, 7 name, 8 description, 9
            // amount, 10 forex amount, 11 guest, 12 user, 13 original user.
            mCol = 1;
            mExcel.setColAlignment(mCol++, XLDrawingHorizontalAlignment.Left);  //Capt
            mExcel.setColAlignment(mCol++, XLDrawingHorizontalAlignment.Left);  //Eff
            mExcel.setColAlignment(mCol++, XLDrawingHorizontalAlignment.Left);  //Bank
            mExcel.setColAlignment(mCol++, XLDrawingHorizontalAlignment.Left);  //Folio
            mExcel.setColAlignment(mCol++, XLDrawingHorizontalAlignment.Left);  //Table
            mExcel.setColAlignment(mCol++, XLDrawingHorizontalAlignment.Left);  //Invoice
            mExcel.setColAlignment(mCol++, XLDrawingHorizontalAlignment.Left);  //Name
            mExcel.setColAlignment(mCol++, XLDrawingHorizontalAlignment.Left);  //Description
            mExcel.setColAlignment(mCol++, XLDrawingHorizontalAlignment.Right); //Amount
            mExcel.setColAlignment(mCol++, XLDrawingHorizontalAlignment.Right); //Forex Amount
            mExcel.setColAlignment(mCol++, XLDrawingHorizontalAlignment.Left);  //Guest
            mExcel.setColAlignment(mCol++, XLDrawingHorizontalAlignment.Left);  //User Name
            mExcel.setColAlignment(mCol++, XLDrawingHorizontalAlignment.Left);  //Original User

            mCol = 1;
            mExcel.setColWidth(mCol++, 18); //Capt
            mExcel.setColWidth(mCol++, 10); //Eff
            mExcel.setColWidth(mCol++, 10); //Bank
            mExcel.setColWidth(mCol++, 8);  //Folio
            mExcel.setColWidth(mCol++, 8);  //Table
            mExcel.setColWidth(mCol++, 6);  //Invoice
            mExcel.setColWidth(mCol++, 30); //Name
            mExcel.setColWidth(mCol++, 30); //Description
            mExcel.setColWidth(mCol++, 18); //Amount
            mExcel.setColWidth(mCol++, 10); //Forex Amount
            mExcel.setColWidth(mCol++, 30); //Guest
            mExcel.setColWidth(mCol++, 10); //User Name
            mExcel.setColWidth(mCol++, 10); //Original User

            // Moves past the caption row so the first section writes to row 3.
            mRow++;
        }

        /// <summary>
        /// Print the total values for the payments and expenses
        /// </summary>
        /// <param name="pHeader">Header to display</param>
        /// <param name="pAmount">The decimal amount to display in the total cell</param>
        /// <param name="pColor">The color of the cells</param>
        private void printCashupTotals(string pHeader, decimal pAmount, System.Drawing.Color pColor)
        {
            // Totals reuse columns 8 (Description) and 9 (Amount), so the label sits next to the
            // amount column it sums up.
            mExcel.setCellValue(mRow, 8, pHeader);
            mExcel.setCellValue(mRow, 9, pAmount);

            mExcel.setRowFontBold(mRow);
            mExcel.setCellColor(mRow, 8, pColor);
            mExcel.setCellColor(mRow, 9, pColor);
            mExcel.setCellFontColor(mRow, 8, System.Drawing.Color.FloralWhite);
            mExcel.setCellFontColor(mRow, 9, System.Drawing.Color.FloralWhite);

            // Advancing twice leaves one empty row between a total and whatever follows it.
            mRow++;
            mRow++;
        }

        /// <summary>
        /// Print out cashup detail. The Where Clause contains the details to filter on, everything else is static.
        /// </summary>
        /// <param name="pSelectStr">String to select the primary payment columns</param>
        /// <param name="pWhereStr">Rest of the where clause. This contains the details to filter on</param>
        /// <param name="pBankDateStr">Optional string to include the bank date (only applicable to payments)</param>
        /// <returns>Total cashup values</returns>
        private async Task<decimal> printCashupDetails(string pSelectStr, string pWhereStr, string pBankDateStr = "")
        {
            // Non-payment sections come through here with pIsPayment false, which turns off
            // per-type subtotals. The bank date column is filled only when pBankDateStr is
            // non-empty.
            return await printCashupDetails(pSelectStr, pWhereStr, false, pBankDateStr);
        }

        /// <summary>
        /// Print out cashup detail. The Where Clause contains the details to filter on, everything else is static.
        /// </summary>
        /// <param name="pSelectStr">String to select the primary payment columns</param>
        /// <param name="pWhereStr">Rest of the where clause. This contains the details to filter on</param>
        /// <param name="pIsPayment">Indicate if this section is a payment</param>
        /// <param name="pBankDateStr">The bank date string only to be applicable for payments</param>
        /// <returns>Total cashup value</returns>
        private async Task<decimal> printCashupDetails(string pSelectStr, string pWhereStr, bool pIsPayment, string pBankDateStr, bool pReversals = false)
        {
            // These are declared outside the loop. bankDate is assigned only when a bank date
            // column is selected, so otherwise every row writes an empty bank date.
            string userName = "";

            int reservationID = -1;
            int externalReservationID = -1;
            int accountID = -1;
            string type = "";
            string bankDate = "";

            // Running sum of the amounts as written, returned to the section caller for its total
            // line. Payment subtotals use spreadsheet SUM formulas instead.
            decimal totalAmount = 0;

            // Holds the name of the payment type being grouped and the first spreadsheet row of
            // that group. An empty string means no group has started yet.
            var tempPaymentType = "";
            var startRow = 0;

            try
            {
                DataTable cashTable = null;
                // The query text fixes the result column positions: 0 created, 1 effective, 2
                // reservation, 3 account, 4 the section column from pSelectStr, 5 comments, 6
                // summed amount, 7 user, 8 cancelling transaction, 9 forex currency, 10 summed
                // forex amount, 11 tab name, 12 first non-cancelled invoice, 13 charged-by user,
                // 14 external reservation, and 15 bank date when requested. pSelectStr must
                // therefore be exactly one expression ending in a comma.
                cashTable = HelperClass.GetDataSetTable(
                    await HelperClass.GetDataSet1("SELECT SdTransactions.DateCreated,SdTransactions.DateEffective,SdTransactions.ReservationID,SdTransactions.AccountID," +
                                   pSelectStr + "SdTransactions.Comments,SUM(SdTransactions.Amount),SdTransactions.UserID,SdTransactions.Cancel_TransactionID,SdTransactions.ForexCurrencyID,SUM(SdTransactions.ForexAmount)" +
                                   ",(SELECT Name FROM SdPosTabs WITH (NOLOCK) WHERE SdPosTabs.PosTabID=SdTransactions.PosTabID),(SELECT TOP 1 InvoiceID FROM SxInvoiceTransaction WITH (NOLOCK) WHERE SxInvoiceTransaction.TransactionID=SdTransactions.TransactionID AND SxInvoiceTransaction.IsCancelled=" + DatabaseHandler.SQLBoolean(false) + "), SdTransactions.ChargedByUserID" +
                                   ",(SELECT SdPosTabs.ExternalReservationID FROM SdPosTabs WITH (NOLOCK) WHERE SdPosTabs.PosTabID = SdTransactions.PosTabID)" +
                                   pBankDateStr + " FROM SdTransactions WHERE " +
                                   pWhereStr, ""));

                /* Go through all the Cash recs */
                List<SdhCurrencyModel> currencies = GarletorCache.Currencies;

                // Each result row becomes one spreadsheet row. Rows arrive in the section's ORDER
                // BY, which the payment subtotals rely on.
                foreach (DataRow row in cashTable.Rows)
                {
                    mCol = 1;
                    string chargedByUser = string.Empty;

                    reservationID = DBUtils.SQLObjectGetId(row[2]);
                    accountID = DBUtils.SQLObjectGetId(row[3]);
                    type = DBUtils.SQLObjectGetString(row[4]);

                    // With pReversals the amount is negated, and that signed value is both
                    // displayed and added to the total.
                    decimal total = (pReversals ? DBUtils.SQLObjectGetDecimal(row[6]) * -1 : DBUtils.SQLObjectGetDecimal(row[6]));

                    userName = GarletorUser.UserDisplayName(DBUtils.SQLObjectGetId(row[7]));
                    string tableName = DBUtils.SQLObjectGetString(row[11]);
                    int invoiceID = DBUtils.SQLObjectGetId(row[12]);
                    int chargedByUserID = DBUtils.SQLObjectGetId(row[13]);
                    // This value is read through the POS tab. A positive value makes the guest
                    // column show the tab name instead of a contact.
                    externalReservationID = DBUtils.SQLObjectGetId(row[14]);

                    // row[15] exists only when the bank date column was added to the select, so
                    // this guard keeps the index in range.
                    if (!string.IsNullOrEmpty(pBankDateStr))
                    {
                        DateTime tempDateTime = DBUtils.SQLObjectGetDateTime(row[15]);
                        bankDate = tempDateTime.ToString("yyyy/MM/dd");
                    }

                    if (chargedByUserID > 0)
                    {
                        chargedByUser = BelraBex.GarletorUser.UserDisplayName(chargedByUserID);
                    }

                    //Add totals
                    if (pIsPayment && type != tempPaymentType)
                    {
                        if (tempPaymentType != "")
                        {
                            mExcel.setRowFontBold(mRow);
                            mExcel.setCellValue(mRow, 8, "Total " + tempPaymentType);
                            mExcel.setCellFormula1(mRow, 9, "=Sum(" +
                                mExcel.getCellName(startRow, 9) + ":" + mExcel.getCellName(mRow - 1, 9) + ")");
                            mRow++;
                            mRow++;
                            startRow = mRow;
                        }
                        else

                        {
                            // For the first group, only the start row is recorded; no subtotal is
                            // written yet.
                            startRow = mRow;
                        }
                        tempPaymentType = type;
                    }

                    // From here on, the cell order must follow the caption order in
                    // printCashupHeader.
                    mExcel.setCellValue(mRow, mCol++, DBUtils.SQLObjectGetDateTime(row[0]).ToString("dd/MM/yyyy HH:mm:ss"));
                    mExcel.setCellValue(mRow, mCol++, DBUtils.SQLObjectGetDateTime(row[1]).ToString("dd/MM/yyyy"));

                    /* Bank Date */
                    mExcel.setCellValue(mRow, mCol++, bankDate);

                    /* Reservation */
                    if (reservationID <= 0)
                    {
                        // Non-positive reservation IDs leave the folio cell empty.
                        mExcel.setCellValue(mRow, mCol++, "");
                    }
                    else
                    {
                        mExcel.setCellValue(mRow, mCol++, reservationID.ToString());
                    }

                    mExcel.setCellValue(mRow, mCol++, tableName.Trim());

                    // Only a positive invoice ID is shown. The subquery takes the first
                    // non-cancelled invoice linked to the transaction.
                    mExcel.setCellValue(mRow, mCol++, invoiceID > 0 ? invoiceID.ToString() : "");

                    // The section column goes under the Name caption: the product, levy, expense
                    // or payment type name.
                    mExcel.setCellValue(mRow, mCol++, type.Trim());

                    string description = DBUtils.SQLObjectGetString(row[5]);
                    mExcel.setCellValue(mRow, mCol++, description);

                    mExcel.setCellValue(mRow, mCol++, total);

                    // The forex cell is filled only when the summed forex amount is non-zero. It
                    // uses the symbol of the matching cached currency, or no symbol when the
                    // currency ID is not in the list.
                    if (DBUtils.SQLObjectGetDecimal(row[10]) != 0)
                    {
                        SdhCurrencyModel tc = currencies.Find(C => C.CurrencyID == DBUtils.SQLObjectGetId(row[9]));
                        var forexCurSymbol = tc != null ? tc.Symbol : "";
                        mExcel.setCellFormat(mRow, mCol, mExcel.getCurrencyFormat(forexCurSymbol));
                        mExcel.setCellValue(mRow, mCol++, DBUtils.SQLObjectGetDecimal(row[10]));
                    }
                    else
                    {
                        mExcel.setCellValue(mRow, mCol++, "");
                    }

                    /* Name */
                    string tempName = "";
                    // Guest name precedence: with no reservation, account or external reservation
                    // the name is "Casual Sale". A reservation without an external ID gives the
                    // contact's title and surname, and any external reservation gives the tab
                    // name. Otherwise the account name is used. Example: reservation 0, account 12
                    // and external 0 fall through to the account lookup.
                    if (reservationID <= 0 && accountID <= 0 && externalReservationID <= 0)
                    {
                        tempName = "Casual Sale";
                    }
                    else if (reservationID > 0 && externalReservationID <= 0)
                    {
                        tempName = await BelraBex.GarletorContact.GetTitleSurname(await BelraBex.SdhReservation.GetContactID(reservationID, null, null));
                    }
                    else if (externalReservationID > 0)
                    {
                        tempName = tableName.Trim();
                    }
                    else if (accountID > 0)
                    {
                        /* Account */
                        tempName = await BelraBex.GarletorAccount.GetName(accountID, null, null);
                    }

                    mExcel.setCellValue(mRow, mCol++, tempName);

                    mExcel.setCellValue(mRow, mCol++, userName);

                    mExcel.setCellValue(mRow, mCol++, chargedByUser);

                    // A set cancelling transaction ID colours the whole row red; the amount is
                    // still added to the total.
                    if (DBUtils.SQLObjectGetId(row[8]) > 0)
                    {
                        mExcel.setRowFontColor(mRow, System.Drawing.Color.Red);
                    }

                    totalAmount += total;


                    mRow++;
                }

                /* Final payment total */
                if (pIsPayment && tempPaymentType != "")
                {
                    mExcel.setRowFontBold(mRow);
                    mExcel.setCellValue(mRow, 8, "Total " + tempPaymentType);
                    mExcel.setCellFormula1(mRow, 9, "=Sum(" + mExcel.getCellName(startRow, 9) + ":" + mExcel.getCellName(mRow - 1, 9) + ")");
                    mRow++;
                    mRow++;
                }
            }
            catch (Exception ex)
            {
                // The catch spans the whole loop, so rows written before a failure stay in the
                // workbook while the caller gets this wrapped exception.
                throw new Exception("Could not load cashup transactions", ex);
            }

            return totalAmount;
        }

        /// <summary>
        /// Print cashup payments
        /// </summary>
        /// <param name="pCashupWhereStr">Cashup Where string</param>
        /// <returns>Cashup payments total</returns>
        private async Task<decimal> printCashupPayments(string pCashupWhereStr)
        {
            // Only payments select the bank date, so only this section fills the bank date column
            // and has a row[15].
            string selectStr = "";
            string whereStr = "";
            string bankDateStr = ",SdTransactions.BankDate";

            /* Payments */
            selectStr = "isnull((SELECT GarletorPaymentTypes.Name" +
                            " FROM GarletorPaymentTypes WITH (NOLOCK) WHERE GarletorPaymentTypes.PaymentTypeID = SdTransactions.PaymentTypeID), (SELECT GarletorExpenseTypes.Name" +
                            " FROM GarletorExpenseTypes WHERE GarletorExpenseTypes.ExpenseTypeID = SdTransactions.ExpenseTypeID)) AS Payment, ";

            // A row qualifies with any payment type, or with an expense type from
            // GetExpensePayments, whose text must be a parenthesised list for the IN clause.
            // printCashupExpenses uses the same list with NOT IN, so those expense types show up
            // under payments and not under expenses.
            whereStr = " (SdTransactions.PaymentTypeID IS NOT NULL OR (SdTransactions.ExpenseTypeID IS NOT NULL AND SdTransactions.ExpenseTypeID IN " + GarletorExpenseType.GetExpensePayments() + "))" + pCashupWhereStr;
            // GROUP BY names every column the shared select uses outside the SUMs, including
            // BankDate here, as SQL Server requires alongside aggregates.
            whereStr += " GROUP BY SdTransactions.DateCreated, SdTransactions.ReservationID, SdTransactions.DateEffective, SdTransactions.AccountID, SdTransactions.Comments, SdTransactions.UserID, SdTransactions.PaymentTypeID, SdTransactions.ExpenseTypeID, SdTransactions.Cancel_TransactionID, SdTransactions.ForexCurrencyID,SdTransactions.PosTabID,SdTransactions.TransactionID,SdTransactions.BankDate,SdTransactions.ChargedByUserID";
            // Ordering by user and then type produces the contiguous blocks that the per-type
            // subtotal logic needs.
            whereStr += " ORDER BY SdTransactions.UserID,SdTransactions.PaymentTypeID,SdTransactions.ExpenseTypeID";

            // Passing true turns on payment subtotals for this section.
            return (await printCashupDetails(selectStr, whereStr, true, bankDateStr));
        }

        /// <summary>
        /// Print cashup expenses
        /// </summary>
        /// <param name="pCashupWhereStr">Cashup Where string</param>
        /// <returns>Cashup expenses total</returns>
        private async Task<decimal> printCashupExpenses(string pCashupWhereStr)
        {
            string selectStr = "";
            string whereStr = "";

            /* Expenses */
            selectStr = "(SELECT GarletorExpenseTypes.Name" +
                             " FROM GarletorExpenseTypes WITH (NOLOCK) WHERE GarletorExpenseTypes.ExpenseTypeID = SdTransactions.ExpenseTypeID) As Expense, ";

            // Expense rows exclude the expense-payment types and the three fixed types in
            // mExcludeEmployeeCommissionStr. The cash-up filter comes last because it starts with
            // its own AND.
            whereStr = " SdTransactions.ExpenseTypeID IS NOT NULL AND SdTransactions.ExpenseTypeID NOT IN " + GarletorExpenseType.GetExpensePayments() + mExcludeEmployeeCommissionStr + pCashupWhereStr;
            whereStr += " GROUP BY SdTransactions.DateCreated, SdTransactions.ReservationID, SdTransactions.DateEffective, SdTransactions.AccountID, SdTransactions.Comments, SdTransactions.UserID, SdTransactions.ExpenseTypeID, SdTransactions.Cancel_TransactionID, SdTransactions.ForexCurrencyID,SdTransactions.PosTabID,SdTransactions.TransactionID,SdTransactions.ChargedByUserID";
            whereStr += " ORDER BY SdTransactions.UserID,SdTransactions.ExpenseTypeID";

            // Uses the overload without bank date or subtotals.
            return (await printCashupDetails(selectStr, whereStr));
        }

        /// <summary>
        /// Print cashup charges
        /// </summary>
        /// <param name="pCashupWhereStr">Cashup Where string</param>
        /// <returns>Cashup charges total</returns>
        private async Task<decimal> printCashupCharges(string pCashupWhereStr)
        {
            string selectStr = "";
            string whereStr = "";

            /* Charges */
            selectStr = " (SELECT (GarletorProducts.Name + ' - ' + GarletorProducts.Description)" +
                         " FROM GarletorProducts WITH (NOLOCK) WHERE GarletorProducts.ProductID = SdTransactions.ProductID) AS AccProduct , ";

            // This condition only requires a product. GetCashupConsolidatedReport adds the
            // reservation and tab conditions that split sales from postings.
            whereStr = " SdTransactions.ProductID IS NOT NULL " + pCashupWhereStr;
            whereStr += " GROUP BY SdTransactions.DateCreated, SdTransactions.ReservationID, SdTransactions.DateEffective, SdTransactions.AccountID, SdTransactions.Comments, SdTransactions.UserID, SdTransactions.ProductID, SdTransactions.Cancel_TransactionID, SdTransactions.ForexCurrencyID,SdTransactions.PosTabID,SdTransactions.TransactionID,SdTransactions.ChargedByUserID";
            whereStr += " ORDER BY SdTransactions.UserID,SdTransactions.ProductID";

            return (await printCashupDetails(selectStr, whereStr));
        }


        /// <summary>
        /// Print cashup levies
        /// </summary>
        /// <param name="pCashupWhereStr">Cashup Where string</param>
        /// <returns>Cashup levies total</returns>
        private async Task<decimal> printCashupLevies(string pCashupWhereStr)
        {
            string selectStr = "";
            string whereStr = "";

            /* Levies */
            selectStr = " (SELECT GarletorLevies.Name" +
                         " FROM GarletorLevies WITH (NOLOCK) WHERE GarletorLevies.LevyID = SdTransactions.LevyID AND SdTransactions.LevyID IS NOT NULL ) AS Levy, ";

            // Levies are selected independently of ProductID, so a transaction carrying both a
            // product and a levy appears in both sections.
            whereStr = " SdTransactions.LevyID IS NOT NULL " + pCashupWhereStr;
            whereStr += " GROUP BY SdTransactions.DateCreated, SdTransactions.ReservationID, SdTransactions.DateEffective, SdTransactions.AccountID, SdTransactions.Comments, SdTransactions.UserID, SdTransactions.LevyID, SdTransactions.Cancel_TransactionID, SdTransactions.ForexCurrencyID,SdTransactions.PosTabID,SdTransactions.TransactionID,SdTransactions.ChargedByUserID";
            whereStr += " ORDER BY SdTransactions.UserID,SdTransactions.LevyID";

            return (await printCashupDetails(selectStr, whereStr));
        }

        /// <summary>
        /// Get a list of consolidated Cashup id's
        /// </summary>
        /// <param name="pCashUpID">ID of cashup in the consolidated cashup report</param>
        /// <returns>List of Cashup ID's</returns>
        private async Task<List<int>> getConsCashUpIDs(int pCashUpID)
        {
            List<int> IDs = new List<int>();

            try
            {
                //get list of cashups added to the consolidated cashup

                foreach (DataRow dr in HelperClass.GetDataSetTable(
                    await HelperClass.GetDataSet1("SELECT CashUpNumber FROM SxConsCashup WITH (NOLOCK) WHERE ConsCashUpNumber=" + pCashUpID.ToString(), "")).Rows)
                {
                    // Convert.ToInt32 throws on a NULL CashUpNumber, and the catch below wraps
                    // that as "Could not get IDs".
                    IDs.Add(Convert.ToInt32(dr[0]));
                }
            }
            catch (Exception e)
            {
                throw new Exception("Could not get IDs", e);
            }
            // An empty list comes back when the consolidated cash-up has no members, which the
            // caller treats as the fallback case.
            return IDs;
        }

        /// <summary>
        /// Builds a fragment " &lt;pWhere&gt; ( ... )" that selects transactions by user and state.
        /// A positive pUserID matches that user on UserID for active rows or on Change_UserID for
        /// reversals; otherwise any user in SdUsers matches. Active means not cashed up and not
        /// cancelled, Reversals means cashed up but cancelled, and Both joins the two with OR. An
        /// empty pTableName leaves most columns unqualified.
        /// </summary>
        private static string getNewCashupString(string pWhere, string pTableName, int pUserID, TranType pTranType = TranType.Active)
        {
            string tempStr = " " + pWhere + " (";

            if (pUserID > 0)
            {
                if (pTranType == TranType.Both || pTranType == TranType.Active)
                {
                    tempStr += "(" + (string.IsNullOrEmpty(pTableName) ? "" : pTableName + ".") + "UserID = " + pUserID.ToString() + " AND " + (string.IsNullOrEmpty(pTableName) ? "" : pTableName + ".") + "CashUpNumber IS NULL AND SdTransactions.Reversed_CashUpNumber IS NULL AND " + (string.IsNullOrEmpty(pTableName) ? "" : pTableName + ".") + "Cancel_TransactionID IS NULL)";
                }
                if (pTranType == TranType.Both)
                {
                    tempStr += " OR ";
                }
                if (pTranType == TranType.Both || pTranType == TranType.Reversals)
                {
                    tempStr += "(" + (string.IsNullOrEmpty(pTableName) ? "" : pTableName + ".") + "Change_UserID = " + pUserID.ToString() + " AND " + (string.IsNullOrEmpty(pTableName) ? "" : pTableName + ".") + "CashUpNumber IS NOT NULL AND SdTransactions.Reversed_CashUpNumber IS NULL AND " + (string.IsNullOrEmpty(pTableName) ? "" : pTableName + ".") + "Cancel_TransactionID IS NOT NULL)";
                }
            }
            else
            {
                if (pTranType == TranType.Both || pTranType == TranType.Active)
                {
                    tempStr += "(" + (string.IsNullOrEmpty(pTableName) ? "" : pTableName + ".") + "UserID IN (SELECT U2.UserID FROM SdUsers U2 WITH (NOLOCK)) AND " + (string.IsNullOrEmpty(pTableName) ? "" : pTableName + ".") + "CashUpNumber IS NULL AND SdTransactions.Reversed_CashUpNumber IS NULL AND " + (string.IsNullOrEmpty(pTableName) ? "" : pTableName + ".") + "Cancel_TransactionID IS NULL)";
                }
                if (pTranType == TranType.Both)
                {
                    tempStr += " OR ";
                }
                if (pTranType == TranType.Both || pTranType == TranType.Reversals)
                {
                    tempStr += "(" + (string.IsNullOrEmpty(pTableName) ? "" : pTableName + ".") + "Change_UserID IN (SELECT U2.UserID FROM SdUsers U2 WITH (NOLOCK)) AND " + (string.IsNullOrEmpty(pTableName) ? "" : pTableName + ".") + "CashUpNumber IS NOT NULL AND SdTransactions.Reversed_CashUpNumber IS NULL AND " + (string.IsNullOrEmpty(pTableName) ? "" : pTableName + ".") + "Cancel_TransactionID IS NOT NULL)";
                }
            }
            // Closes the outer parenthesis so that an OR from TranType.Both stays inside and
            // cannot loosen the conditions before this fragment.
            tempStr += ")";
            return tempStr;
        }

        /// <summary>
        /// Reads the cash-up date from the consolidated table when consolidated is true, or from
        /// the transactions of an ordinary cash-up otherwise. Only the first row is used, and the
        /// current date stays when nothing is found.
        /// </summary>
        private async Task<DateTime> getCashUpDate(int pCashUpID, bool consolidated)
        {
            DateTime cashUpDate = Methods.GetCurrentDate();
            string sqlStr = "";

            try
            {
                if (consolidated)
                {
                    sqlStr = "SELECT DateCashedUp FROM SxConsCashup WITH (NOLOCK) WHERE ConsCashUpNumber=" + pCashUpID.ToString();
                }
                else
                {
                    // DISTINCT can still return several dates; only the first row returned is used
                    // below.
                    sqlStr = "SELECT DISTINCT(DateCashedUp) FROM SdTransactions WITH (NOLOCK) WHERE CashUpNumber=" + pCashUpID.ToString();
                }

                DataTable cashUpTable = HelperClass.GetDataSetTable(
                    await HelperClass.GetDataSet1(sqlStr, ""));

                if (cashUpTable.Rows.Count > 0)
                {
                    cashUpDate = DBUtils.SQLObjectGetDateTime(cashUpTable.Rows[0].ItemArray[0]);
                }
            }
            catch (Exception e)
            {
                // The original error is kept as the inner exception, so callers see the database
                // failure beneath this message.
                throw new Exception("Could not get date", e);
            }

            return cashUpDate;
        }

    }
}
