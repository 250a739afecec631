/*
 * Builds a spreadsheet of active, non-conference-room reservations whose balance is not zero, with
 * an optional filter on reservation status. One SQL statement works out, for each reservation, one
 * invoice number, the party details, charge and expense sums with and without tax, receipts and
 * the balance. Each returned row becomes one sheet row, and a bold totals row follows. The
 * worksheet and the row and column cursors live in fields, so the header, the data rows and the
 * totals must be written in that order on the same instance. The finished sheet is converted to a
 * ReportModel.
 */
using ClosedXML.Excel;
using DatabaseHandlers;
using BelraBex;
using Infrastructure.Common.Models;
using Infrastructure.Common.Structs;
using Infrastructure.Common.Utilities;
using TorteBex.ReportConverter;

using System;
using System.Collections.Generic;
using System.Data;
using System.Threading.Tasks;

namespace TorteBex.Reservations
{
    public class AllOutstandingBalances
    {
        /// <summary>
        /// Worksheet under construction plus its 1-based row and column cursors; each call to
        /// AllOutstandingBalancesReport replaces the worksheet and resets both cursors, so calls on
        /// one instance overwrite each other's state.
        /// </summary>
        ClosedXML mExcelView;
        int mCol;
        int mRow;
        /// <summary>
        /// Pass -1 to include every reservation status; any other value is added as a
        /// ReservationStatusID filter.
        /// </summary>
        public async Task<ReportModel> AllOutstandingBalancesReport(int pReservationStatus)
        {
            mExcelView = new ClosedXML("AllOutstandingBalances");

            var description = new List<String>();
            string header = "All Reservations with outstanding balances";
            description.Add("All Reservations with outstanding balances");
            description.Add("All active reservations between selected dates (not cancelled reservations).");

            #region create spreadheader
            // Row 1 holds the headers in columns 1 to 15, Folio through Remarks; the data loop and
            // the totals row depend on this exact column order.
            mCol = 1;
            mRow = 1;
            mExcelView.setRowFontBold(mRow);
            mExcelView.addRowToColumnHeadersRange(mRow);
            mExcelView.setRowWrapText(mRow);
            mExcelView.setRowHeight(mRow, 24);

            // Here mCol++ runs before setColFormat, so each format and alignment lands on the next
            // column: text for Invoice, dd/MM/yyyy for Arrival and Departure, and centred whole
            // numbers for Adults and Children.
            mExcelView.setCellValue(mRow, mCol, "Folio"); mExcelView.setColWidth(mCol++, 10); mExcelView.setColFormat(mCol, "@");
            mExcelView.setCellValue(mRow, mCol, "Invoice"); mExcelView.setColWidth(mCol++, 10); mExcelView.setColFormat(mCol, "dd/MM/yyyy");
            mExcelView.setCellValue(mRow, mCol, "Arrival Date"); mExcelView.setColWidth(mCol++, 10); mExcelView.setColFormat(mCol, "dd/MM/yyyy");
            mExcelView.setCellValue(mRow, mCol, "Departure Date"); mExcelView.setColWidth(mCol++, 10);
            mExcelView.setCellValue(mRow, mCol, "Company"); mExcelView.setColWidth(mCol++, 15);
            mExcelView.setCellValue(mRow, mCol, "Guest"); mExcelView.setColWidth(mCol++, 15); mExcelView.setColFormat(mCol, "0"); mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Center);
            mExcelView.setCellValue(mRow, mCol, "Adults"); mExcelView.setColWidth(mCol++, 8); mExcelView.setColFormat(mCol, "0"); mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Center);
            mExcelView.setCellValue(mRow, mCol, "Children"); mExcelView.setColWidth(mCol++, 8);

            // From Sales onward, format and alignment are set on the current column before its
            // header is written and mCol is advanced last, so columns 9 to 14 are right-aligned
            // currency.
            mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Right);
            mExcelView.setColFormat(mCol, mExcelView.getCurrencyFormat());
            mExcelView.setCellValue(mRow, mCol, "Sales (charges)");
            mExcelView.setColWidth(mCol++, 20);

            mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Right);
            mExcelView.setColFormat(mCol, mExcelView.getCurrencyFormat());
            mExcelView.setCellValue(mRow, mCol, "Expenses "); mExcelView.setColWidth(mCol++, 20);

            mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Right);
            mExcelView.setColFormat(mCol, mExcelView.getCurrencyFormat());
            mExcelView.setCellValue(mRow, mCol, "Gross Profit (excluding Tax)"); mExcelView.setColWidth(mCol++, 20);

            mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Right);
            mExcelView.setColFormat(mCol, mExcelView.getCurrencyFormat());
            mExcelView.setCellValue(mRow, mCol, "Gross Profit (Including  Tax)"); mExcelView.setColWidth(mCol++, 20);

            mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Right);
            mExcelView.setColFormat(mCol, mExcelView.getCurrencyFormat());
            mExcelView.setCellValue(mRow, mCol, "Payments Received"); mExcelView.setColWidth(mCol++, 20);

            mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Right);
            mExcelView.setColFormat(mCol, mExcelView.getCurrencyFormat());
            mExcelView.setCellValue(mRow, mCol, "Balance"); mExcelView.setColWidth(mCol++, 20);

            mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Left);
            mExcelView.setColFormat(mCol, mExcelView.getCurrencyFormat());
            mExcelView.setCellValue(mRow, mCol, "Remarks"); mExcelView.setColWidth(mCol++, 20);
            #endregion

            #region assemble query
            // Every output column is a correlated subquery on the current SdReservations row, and
            // the order of the selected expressions fixes the dataRow indexes 0 to 14 read below.
            // Index 1 takes one invoice that is neither cancelled nor proforma, and index 7 adds
            // the three child counts.
            string pSQL = "SELECT ReservationID,(SELECT TOP 1 InvoiceID FROM SdInvoices WITH (NOLOCK) WHERE IsCancelled=" + DatabaseHandler.SQLBoolean(false) + " AND IsProforma=" + DatabaseHandler.SQLBoolean(false) + " AND ((Conf_ReservationID IS NULL AND ReservationID=SdReservations.ReservationID) OR (Conf_ReservationID IS NOT NULL AND Conf_ReservationID=SdReservations.ReservationID))),DateArrival,DateDepart,(SELECT Name FROM " + GarletorCache.GetSharedTableName("SdAccounts") + " WITH (NOLOCK) WHERE (AccountID = SdReservations.Agent_AccountID)),(SELECT TOP (1) Firstname + ' ' + Lastname FROM " + GarletorCache.GetSharedTableName("SdContacts") + " WITH (NOLOCK) WHERE (ContactID = SdReservations.ContactID)),Adults,(Child1 + Child2 + Child3)";
            // A transaction belongs to a reservation through Conf_ReservationID when that is set
            // and through ReservationID otherwise, and every sum repeats this rule. Index 8 totals
            // uncancelled product lines at the active venue.
            pSQL += ",(SELECT SUM(SdTransactions.Amount)  FROM SdTransactions AS SdTransactions WITH (NOLOCK)  WHERE SdTransactions.VenueID = " + GarletorCache.ActiveVenue.VenueID + " AND SdTransactions.Cancel_TransactionID IS NULL AND SdTransactions.ProductID IS NOT NULL AND (SdTransactions.Conf_ReservationID IS NULL AND SdTransactions.ReservationID = SdReservations.ReservationID OR SdTransactions.Conf_ReservationID IS NOT NULL AND SdTransactions.Conf_ReservationID = SdReservations.ReservationID))";
            // Index 9 uses the same rule but sums expense-type lines.
            pSQL += ",(SELECT SUM(SdTransactions.Amount)  FROM SdTransactions AS SdTransactions WITH (NOLOCK)  WHERE SdTransactions.VenueID = " + GarletorCache.ActiveVenue.VenueID + " AND SdTransactions.Cancel_TransactionID IS NULL AND SdTransactions.ExpenseTypeID IS NOT NULL AND (SdTransactions.Conf_ReservationID IS NULL AND SdTransactions.ReservationID = SdReservations.ReservationID OR SdTransactions.Conf_ReservationID IS NOT NULL AND SdTransactions.Conf_ReservationID = SdReservations.ReservationID))";
            // Index 10 is the product sum net of Tax1; the next line gives index 11, the same net
            // figure for expense lines.
            pSQL += ",(SELECT SUM(SdTransactions.Amount)-SUM(SdTransactions.Tax1)  FROM SdTransactions AS SdTransactions WITH (NOLOCK)  WHERE SdTransactions.VenueID = " + GarletorCache.ActiveVenue.VenueID + " AND SdTransactions.Cancel_TransactionID IS NULL AND SdTransactions.ProductID IS NOT NULL AND (SdTransactions.Conf_ReservationID IS NULL AND SdTransactions.ReservationID = SdReservations.ReservationID OR SdTransactions.Conf_ReservationID IS NOT NULL AND SdTransactions.Conf_ReservationID = SdReservations.ReservationID))";
            pSQL += ",(SELECT SUM(SdTransactions.Amount)-SUM(SdTransactions.Tax1)  FROM SdTransactions AS SdTransactions WITH (NOLOCK)  WHERE SdTransactions.VenueID = " + GarletorCache.ActiveVenue.VenueID + " AND SdTransactions.Cancel_TransactionID IS NULL AND SdTransactions.ExpenseTypeID IS NOT NULL AND (SdTransactions.Conf_ReservationID IS NULL AND SdTransactions.ReservationID = SdReservations.ReservationID OR SdTransactions.Conf_ReservationID IS NOT NULL AND SdTransactions.Conf_ReservationID = SdReservations.ReservationID))";
            // Invoice receipts need an uncancelled invoice that has an account and this
            // ReservationID, an uncancelled allocated payment allocation, and a transaction that
            // is uncancelled, has no ReservationID and is a payment or expense type. ISNULL turns
            // an empty sum into 0.
            string invoiceReceipts = "SELECT ISNULL(SUM(SxInvoiceTransaction.Amount), 0) FROM SxInvoiceTransaction WITH (NOLOCK)  INNER JOIN SdInvoices WITH (NOLOCK) ON SxInvoiceTransaction.InvoiceID = SdInvoices.InvoiceID INNER JOIN SdTransactions WITH (NOLOCK) ON SxInvoiceTransaction.TransactionID = SdTransactions.TransactionID WHERE (SdInvoices.AccountID IS NOT NULL) AND (SdInvoices.ReservationID IS NOT NULL) AND (SdInvoices.ReservationID = SdReservations.ReservationID) AND (SdInvoices.IsCancelled=" + DatabaseHandler.SQLBoolean(false) + ") AND (SxInvoiceTransaction.IsCancelled=" + DatabaseHandler.SQLBoolean(false) + ") AND (SxInvoiceTransaction.IsPayment=" + DatabaseHandler.SQLBoolean(true) + ") AND (SxInvoiceTransaction.IsAllocated=" + DatabaseHandler.SQLBoolean(true) + ") AND (SdTransactions.Cancel_TransactionID IS NULL) AND (SdTransactions.ReservationID IS NULL) AND ((SdTransactions.PaymentTypeID IS NOT NULL) OR (SdTransactions.ExpenseTypeID IS NOT NULL))";
            // Receipts add the venue's payment-type transactions linked to the reservation to the
            // invoice receipts. Both parts are wrapped in ISNULL because in SQL one NULL term
            // would make the whole sum NULL.
            string transReceipts = "((SELECT ISNULL(SUM(SdTransactions.Amount), 0) FROM SdTransactions AS SdTransactions WITH (NOLOCK)  WHERE SdTransactions.VenueID = " + GarletorCache.ActiveVenue.VenueID + " AND SdTransactions.Cancel_TransactionID IS NULL AND SdTransactions.PaymentTypeID IS NOT NULL AND (SdTransactions.Conf_ReservationID IS NULL AND SdTransactions.ReservationID = SdReservations.ReservationID OR SdTransactions.Conf_ReservationID IS NOT NULL AND SdTransactions.Conf_ReservationID = SdReservations.ReservationID)) + (" + invoiceReceipts + "))";
            pSQL += "," + transReceipts;
            // Balance is every uncancelled non-payment transaction linked to the reservation, with
            // no venue filter, plus the receipts. For example, charges of 500 and receipts summing
            // to -200 give 300.
            string pBALANCE = "((SELECT ISNULL(SUM(SdTransactions.Amount), 0) FROM SdTransactions WITH (NOLOCK)  WHERE ((SdTransactions.Conf_ReservationID IS NULL AND SdTransactions.ReservationID = SdReservations.ReservationID) OR (SdTransactions.Conf_ReservationID IS NOT NULL AND SdTransactions.Conf_ReservationID = SdReservations.ReservationID))  AND SdTransactions.PaymentTypeID IS NULL AND SdTransactions.Cancel_TransactionID IS NULL) + " + transReceipts + ")";
            pSQL += "," + pBALANCE;
            pSQL += ",Remarks";
            // The balance expression is repeated in WHERE because a select-list column cannot be
            // referenced there, so the database already drops reservations whose balance is
            // exactly zero.
            pSQL += " FROM SdReservations WITH (NOLOCK) WHERE IsConfRoom=" + DatabaseHandler.SQLBoolean(false) + " AND IsActive=" + DatabaseHandler.SQLBoolean(true) + " AND (" + pBALANCE + " <> 0)";


            // The status value is an int joined straight into the SQL text.
            if (pReservationStatus != -1)
            {
                pSQL += " AND ReservationStatusID=" + pReservationStatus;
            }
            #endregion

            #region send query
            int invoiceNo = -1;

            // First data row; the totals row sums from here.
            int startRow = mRow + 1;
            decimal pPAYMENTS = 0, pINVOICEPAYMENTS = 0;

            // Left empty because every value is already joined into the SQL text.
            List<DBParam> listDBParams = new List<DBParam>();

            DataTable dataTable = (await HelperClass.GetDataSet2(pSQL, listDBParams)).GetDataSetTable();

            foreach (DataRow dataRow in dataTable.Rows)
            {
                // Index 13 is the balance. Rows that GarletorCache.IsZero treats as zero are
                // skipped as well as those the query has already excluded.
                decimal balance = DBUtils.SQLObjectGetDecimal(dataRow[13]);
                if (!GarletorCache.IsZero(balance))
                {
                    mRow++; mCol = 1;

                    mExcelView.setCellValue(mRow, mCol++, Convert.ToInt32(dataRow[0]));
                    // An id that is not positive is shown as n/a.
                    invoiceNo = DBUtils.SQLObjectGetId(dataRow[1]);
                    mExcelView.setCellValue(mRow, mCol++, invoiceNo > 0 ? invoiceNo.ToString() : "n/a");
                    mExcelView.setCellValue(mRow, mCol++, DBUtils.SQLObjectGetDateTime(dataRow[2]));
                    mExcelView.setCellValue(mRow, mCol++, DBUtils.SQLObjectGetDateTime(dataRow[3]));
                    // An empty company name is shown as <Guest>.
                    mExcelView.setCellValue(mRow, mCol++, (DBUtils.SQLObjectGetString(dataRow[4]) == "") ? "<Guest>" : DBUtils.SQLObjectGetString(dataRow[4]));
                    mExcelView.setCellValue(mRow, mCol++, DBUtils.SQLObjectGetString(dataRow[5]));
                    // When SQLObjectGetId returns -1 for the Adults or Children count, the cell is
                    // left blank.
                    mExcelView.setCellValue(mRow, mCol++, DBUtils.SQLObjectGetId(dataRow[6]) == -1 ? "" : Convert.ToInt16(dataRow[6]).ToString());
                    mExcelView.setCellValue(mRow, mCol++, DBUtils.SQLObjectGetId(dataRow[7]) == -1 ? "" : Convert.ToInt16(dataRow[7]).ToString());
                    mExcelView.setCellValue(mRow, mCol++, DBUtils.SQLObjectGetDecimal(dataRow[8]) == 0 ? 0 : DBUtils.SQLObjectGetDecimal(dataRow[8]));
                    mExcelView.setCellValue(mRow, mCol++, DBUtils.SQLObjectGetDecimal(dataRow[9]) == 0 ? 0 : DBUtils.SQLObjectGetDecimal(dataRow[9]));
                    // These two variables hold indexes 10 and 11, the tax-exclusive product and
                    // expense sums. Their total goes in column 11, Gross Profit excluding Tax.
                    pPAYMENTS = DBUtils.SQLObjectGetDecimal(dataRow[10]);
                    pINVOICEPAYMENTS = DBUtils.SQLObjectGetDecimal(dataRow[11]);
                    mExcelView.setCellValue(mRow, mCol++, pPAYMENTS + pINVOICEPAYMENTS);
                    // Arguments are evaluated left to right, so the formula goes in column 12 and
                    // mCol then becomes 13. That makes mCol - 4 equal 9 and mCol - 3 equal 10, so
                    // column 12 sums Sales and Expenses for this row.
                    mExcelView.setCellSumFormula(mRow, mCol++, mRow, mCol - 4, mRow, mCol - 3);
                    // Index 12, the receipts expression, fills Payments Received in column 13.
                    mExcelView.setCellValue(mRow, mCol++, DBUtils.SQLObjectGetDecimal(dataRow[12]));
                    mExcelView.setCellValue(mRow, mCol++, balance);
                    mExcelView.setCellValue(mRow, mCol++, DBUtils.SQLObjectGetString(dataRow[14]));
                }
            }

            // The totals row sits just below the last data row and sums columns 9 to 14 from
            // startRow to mRow - 1. For example, with 3 data rows, rows 2 to 4 are summed on row
            // 5.
            mRow++;
            mExcelView.setRowFontBold(mRow);
            mExcelView.setCellSumFormula(mRow, 9, startRow, 9, mRow - 1, 9);
            mExcelView.setCellSumFormula(mRow, 10, startRow, 10, mRow - 1, 10);
            mExcelView.setCellSumFormula(mRow, 11, startRow, 11, mRow - 1, 11);
            mExcelView.setCellSumFormula(mRow, 12, startRow, 12, mRow - 1, 12);
            mExcelView.setCellSumFormula(mRow, 13, startRow, 13, mRow - 1, 13);
            mExcelView.setCellSumFormula(mRow, 14, startRow, 14, mRow - 1, 14);
            #endregion
            // The method takes no date range, so today's date is passed as both the start and the
            // end of the report period.
            return Converter.ConvertFromExcel(mExcelView, header, description, Methods.GetCurrentDate(), Methods.GetCurrentDate());
        }
    }
}
