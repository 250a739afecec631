/*
 * Builds an invoices-for-tax-return spreadsheet and converts it into a ReportModel. The sheet has
 * a bold row of column titles, one row for each grouped invoice transaction that carries a nonzero
 * first-tax amount, and a closing totals row. GenerateInvoicesForTaxReturnReport creates the sheet
 * and resets the cursors. getDetailedSumInvoices picks the date filter and writes the titles, and
 * getTaxReturn runs the query, sorts each amount into a bucket and hands rows to addTaxRow. Every
 * step writes through mExcelView at mRow and mCol, so each continues on the row the previous step
 * left. Venues listed in isCustomReport get two extra room columns, which shift every later column
 * by two.
 */
using ClosedXML.Excel;
using Infrastructure.Common.Models;
using Infrastructure.Common.Structs;
using TorteBex.ReportConverter;
using BelraBex;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlTypes;
using System.Threading.Tasks;

namespace TorteBex.Month_End
{
    public class InvoicesForTaxReturn
    {
        /// <summary>
        /// Sheet that every method writes into. GenerateInvoicesForTaxReturnReport replaces it for
        /// each report, so it must run before the private methods.
        /// </summary>
        private ClosedXML mExcelView;
        /// <summary>
        /// Column cursor. It is reset to 1 at the start of the header and of each data row, and
        /// advanced after every cell written.
        /// </summary>
        private int mCol;
        /// <summary>
        /// Row cursor. The header goes on row 1, and each data row, the totals row or the no-values
        /// message then advances it by one.
        /// </summary>
        private int mRow;

        /// <summary>
        /// Returns a report covering the whole days from pStartDate to pEndDate. pEffective and
        /// pCreated choose which invoice date is filtered, as resolved in getDetailedSumInvoices.
        /// </summary>
        public async Task<ReportModel> GenerateInvoicesForTaxReturnReport(DateTime pStartDate, DateTime pEndDate, bool pEffective, bool pCreated)
        {
            List<string> description = new List<string>();
            string header = "Invoices";
            description.Add("Invoices");
            description.Add("This report generates a list of all the invoices created, where either the effective or the created date of the invoices falls between the user specified time period.");
            description.Add("Items are sorted according to invoice number.");
            description.Add("The report displays invoice details such as the dates, the guest, all the amounts present on the invoices and the total.");


            mExcelView = new ClosedXML("TaxReturn");
            //starting row
            mCol = 1;
            mRow = 1;

            await getDetailedSumInvoices(pStartDate, pEndDate, pEffective, pCreated);
            // The filled sheet, the header text, the description lines and the caller's unmodified
            // dates are passed on to build the returned model.
            return Converter.ConvertFromExcel(mExcelView, header, description, pStartDate, pEndDate);
        }

        private async Task getDetailedSumInvoices(DateTime pStartDate, DateTime pEndDate, bool pEffective, bool pCreated)
        {
            // Holds a WHERE fragment that names only @StartDate and @EndDate; getTaxReturn binds
            // the real dates as parameters. pEffective false with pCreated true is the only
            // combination that filters on DateCreated.
            string dateStr = "";
            // Effective takes precedence when both flags are set. If neither is set the effective
            // date is used.
            if (pEffective || !pCreated)
                dateStr = " SdInvoices.IssueDate >=@StartDate AND SdInvoices.IssueDate <=@EndDate ";
            else if (pCreated)
                dateStr = " SdInvoices.DateCreated >=@StartDate AND SdInvoices.DateCreated  <=@EndDate ";

            mCol = 1;

            // Marks the current row as bold and as part of the column header range before any
            // titles are written into it.
            mExcelView.setRowFontBold(mRow);
            mExcelView.setPageOrientation(true);
            mExcelView.addRowToColumnHeadersRange(mRow);

            // Each block sets one column's format, font size, width and alignment, writes its
            // title and advances mCol. The titles must stay in the same order in which addTaxRow
            // writes values.
            mExcelView.setColFormat(mCol, "@");
            mExcelView.setColFontSize(mCol, 8);
            mExcelView.setColWidth(mCol, 8);
            mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Left);
            mExcelView.setCellValue(mRow, mCol++, "Inv. No.");

            mExcelView.setColFormat(mCol, "dd/MM/yyyy");
            mExcelView.setColFontSize(mCol, 8);
            mExcelView.setColWidth(mCol, 10);
            mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Left);
            mExcelView.setCellValue(mRow, mCol++, "Effective");

            mExcelView.setColFormat(mCol, "dd/MM/yyyy");
            mExcelView.setColFontSize(mCol, 8);
            mExcelView.setColWidth(mCol, 10);
            mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Left);
            mExcelView.setCellValue(mRow, mCol++, "Created");

            mExcelView.setColFormat(mCol, "@");
            mExcelView.setColFontSize(mCol, 8);
            mExcelView.setColWidth(mCol, 10);
            mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Left);
            mExcelView.setCellValue(mRow, mCol++, "Created By");

            mExcelView.setColFormat(mCol, "@");
            mExcelView.setColFontSize(mCol, 8);
            mExcelView.setColWidth(mCol, 7);
            mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Left);
            mExcelView.setCellValue(mRow, mCol++, "Folio");

            mExcelView.setColFormat(mCol, "dd/MM/yyyy");
            mExcelView.setColFontSize(mCol, 8);
            mExcelView.setColWidth(mCol, 10);
            mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Left);
            mExcelView.setCellValue(mRow, mCol++, "Arrival");

            mExcelView.setColFormat(mCol, "dd/MM/yyyy");
            mExcelView.setColFontSize(mCol, 8);
            mExcelView.setColWidth(mCol, 10);
            mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Left);
            mExcelView.setCellValue(mRow, mCol++, "Departure");

            mExcelView.setColFormat(mCol, "@");
            mExcelView.setColFontSize(mCol, 8);
            mExcelView.setColWidth(mCol, 6);
            mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Left);
            mExcelView.setCellValue(mRow, mCol++, "Nights");

            mExcelView.setColFormat(mCol, "@");
            mExcelView.setColFontSize(mCol, 8);
            mExcelView.setColWidth(mCol, 15);
            mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Left);
            mExcelView.setCellValue(mRow, mCol++, "Guest");

            mExcelView.setColFormat(mCol, "@");
            mExcelView.setColFontSize(mCol, 8);
            mExcelView.setColWidth(mCol, 17);
            mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Left);
            mExcelView.setCellValue(mRow, mCol++, "Account");

            // Room Name and Room Description become columns 11 and 12 only for listed venues. This
            // pushes Charges through Tax from columns 11–15 to 13–17, and the totals in
            // getTaxReturn rely on those exact positions.
            if (isCustomReport())
            {
                mExcelView.setColFormat(mCol, "@");
                mExcelView.setColFontSize(mCol, 8);
                mExcelView.setColWidth(mCol, 15);
                mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Left);
                mExcelView.setCellValue(mRow, mCol++, "Room Name");
                mExcelView.setColFormat(mCol, "@");
                mExcelView.setColFontSize(mCol, 8);
                mExcelView.setColWidth(mCol, 15);
                mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Left);
                mExcelView.setCellValue(mRow, mCol++, "Room Description");
            }

            // Money columns take the sheet's currency format and right alignment, while Tax %
            // stays a text column.
            mExcelView.setColFormat(mCol, mExcelView.getCurrencyFormat());
            mExcelView.setColFontSize(mCol, 8);
            mExcelView.setColWidth(mCol, 11);
            mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Right);
            mExcelView.setCellValue(mRow, mCol++, "Charges");

            mExcelView.setColFormat(mCol, mExcelView.getCurrencyFormat());
            mExcelView.setColFontSize(mCol, 8);
            mExcelView.setColWidth(mCol, 11);
            mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Right);
            mExcelView.setCellValue(mRow, mCol++, "Expenses");

            mExcelView.setColFormat(mCol, mExcelView.getCurrencyFormat());
            mExcelView.setColFontSize(mCol, 8);
            mExcelView.setColWidth(mCol, 11);
            mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Right);
            mExcelView.setCellValue(mRow, mCol++, "Payments");

            mExcelView.setColFormat(mCol, "@");
            mExcelView.setColFontSize(mCol, 8);
            mExcelView.setColWidth(mCol, 8);
            mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Right);
            mExcelView.setCellValue(mRow, mCol++, "Tax %");

            mExcelView.setColFormat(mCol, mExcelView.getCurrencyFormat());
            mExcelView.setColFontSize(mCol, 8);
            mExcelView.setColWidth(mCol, 11);
            mExcelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Right);
            mExcelView.setCellValue(mRow, mCol++, "Tax");

            // Moves past the header so the first data row lands on row 2.
            mRow++;

            await getTaxReturn(pStartDate, pEndDate, dateStr);

        }


        /// <summary>
        /// True when the active venue's ID from SdlCache is in the list below. The list is rebuilt
        /// and checked on every call, so the header, each data row and the totals each read the
        /// active venue at the moment they run.
        /// </summary>
        private bool isCustomReport()
        {
            List<int> customVenues = new List<int>()
            {
                5,
                18237,
                18506,
                18524,
                18516,
                18495,
                18507,
                18509,
                18508,
                18525,
                18494,
                18514,
                18537
            };

            return customVenues.Contains(SdlCache.ActiveVenue.VenueID);
        }

        private async Task getTaxReturn(DateTime pStartDate, DateTime pEndDate, string pDateStr)
        {
            // The running totals include only rows that are actually written, meaning rows with a
            // nonzero tax1.
            decimal totalCharges = 0, totalExpenses = 0, totalPayments = 0, totaltax = 0;
            // Set by the first returned row, even one later skipped for zero tax. A result made up
            // only of untaxed rows therefore prints a totals row of zeros instead of the no-values
            // message.
            bool canPrintTotals = false;
            try
            {
                // Joins transactions to invoices through SxInvoiceTransaction and drops cancelled
                // transactions, cancelled links and cancelled invoices. It groups by invoice and
                // transaction fields, so one row returns per distinct combination, ordered by
                // invoice ID. Subqueries add the creating user's first name, the reservation
                // arrival and departure, the contact as Lastname - Firstname and the account name,
                // with shared tables named through SdlCache.GetSharedTableName. Column 15 backs
                // tax out of the tax-inclusive link amount: 115 at 15% gives 115*15/115 = 15.
                string sql = " SELECT SdInvoices.InvoiceID,SdInvoices.IssueDate,SdInvoices.DateCreated,(SELECT SdUsers.Firstname FROM SdUsers WITH (NOLOCK) WHERE SdUsers.UserID=SdInvoices.UserID),SdInvoices.ReservationID,(SELECT SdReservations.DateArrival FROM SdReservations WITH (NOLOCK) WHERE SdReservations.ReservationID = SdInvoices.ReservationID),(SELECT SdReservations.DateDepart FROM SdReservations WITH (NOLOCK) WHERE SdReservations.ReservationID = SdInvoices.ReservationID),(SELECT (" + SdlCache.GetSharedTableName("SdContacts") + ".Lastname + ' - '  + " + SdlCache.GetSharedTableName("SdContacts") + ".Firstname) FROM " + SdlCache.GetSharedTableName("SdContacts") + " WITH (NOLOCK) WHERE " + SdlCache.GetSharedTableName("SdContacts") + ".Contactid= (SELECT SdReservations.ContactID FROM SdReservations WITH (NOLOCK) WHERE SdReservations.ReservationID = SdInvoices.ReservationID)),(SELECT " + SdlCache.GetSharedTableName("SdAccounts") + ".Name FROM " + SdlCache.GetSharedTableName("SdAccounts") + " WITH (NOLOCK) WHERE " + SdlCache.GetSharedTableName("SdAccounts") + ".AccountID=SdInvoices.AccountID) AS Account,SdTransactions.ProductID,SdTransactions.LevyID,SdTransactions.ExpenseTypeID,SdTransactions.PaymentTypeID,SUM(SxInvoiceTransaction.Amount),SUM(SdTransactions.Amount),SUM(((SxInvoiceTransaction.Amount*SdTransactions.Tax1Perc)/(100 + SdTransactions.Tax1Perc))),SUM(SdTransactions.Tax2),SUM(SdTransactions.Tax3),SUM(SdTransactions.Tax4),SUM(SdTransactions.Tax5),SdTransactions.Tax1Perc,SdTransactions.Tax2Perc,SdTransactions.Tax3Perc,SdTransactions.Tax4Perc,SdTransactions.Tax5Perc FROM SdTransactions WITH (NOLOCK) INNER JOIN SxInvoiceTransaction WITH (NOLOCK) ON SdTransactions.TransactionID = SxInvoiceTransaction.TransactionID INNER JOIN SdInvoices WITH (NOLOCK) ON SxInvoiceTransaction.InvoiceID = SdInvoices.InvoiceID WHERE " + pDateStr + " AND SdTransactions.Cancel_TransactionID IS NULL AND SxInvoiceTransaction.IsCancelled = " + DatabaseHandlers.DatabaseHandler.SQLBoolean(false) + " AND SdInvoices.IsCancelled = " + DatabaseHandlers.DatabaseHandler.SQLBoolean(false) +
                    "GROUP BY SdInvoices.InvoiceID, SdInvoices.IssueDate, SdInvoices.DateCreated, SdInvoices.UserID, SdInvoices.ReservationID, SdInvoices.AccountID," +
                    "SdTransactions.ProductID, SdTransactions.LevyID, SdTransactions.ExpenseTypeID, SdTransactions.PaymentTypeID, SxInvoiceTransaction.Amount," +
                    "SdTransactions.Amount, SdTransactions.Tax1Perc, SdTransactions.Tax2Perc, SdTransactions.Tax3Perc, SdTransactions.Tax4Perc, SdTransactions.Tax5Perc," +
                    "SdTransactions.Tax1, SdTransactions.Tax2, SdTransactions.Tax3, SdTransactions.Tax4, SdTransactions.Tax5 " +
                    " ORDER BY SdInvoices.InvoiceID";
                List<DBParam> parameters = new List<DBParam>();
                parameters.Add(new DBParam { Name = "@StartDate", DBType = DbType.DateTime, Value = pStartDate.Date });
                // The end date is stretched to the last second of its day so the range includes
                // that whole day. Day D becomes D 23:59:59, while the start is cut back to
                // midnight.
                parameters.Add(new DBParam { Name = "@EndDate", DBType = DbType.DateTime, Value = pEndDate.Date.AddDays(1).AddSeconds(-1) });

                var ds = await HelperClass.GetDataSet2(sql, parameters);
                DataTable tab = HelperClass.GetDataSetTable(ds);

                // Values are read by position, so changing the SELECT's column order also means
                // changing every index below.
                foreach (DataRow dr in tab.Rows)
                {
                    canPrintTotals = true;
                    int invoiceID = DBUtils.SQLObjectGetId(dr[0]);
                    DateTime issueDate = DBUtils.SQLObjectGetDateTime(dr[1]);
                    DateTime dateCreated = DBUtils.SQLObjectGetDateTime(dr[2]);
                    string user = DBUtils.SQLObjectGetString(dr[3]);
                    int reservationID = DBUtils.SQLObjectGetId(dr[4]);
                    DateTime dateArrival = DBUtils.SQLObjectGetDateTime(dr[5]);
                    DateTime dateDepart = DBUtils.SQLObjectGetDateTime(dr[6]);
                    // A blank contact name is shown as POS, and a blank account name as Guest.
                    string guest = DBUtils.SQLObjectGetString(dr[7]) == "" ? "POS" : DBUtils.SQLObjectGetString(dr[7]);
                    string account = DBUtils.SQLObjectGetString(dr[8]) == "" ? "Guest" : DBUtils.SQLObjectGetString(dr[8]);
                    int productID = DBUtils.SQLObjectGetId(dr[9]);
                    int levyID = DBUtils.SQLObjectGetId(dr[10]);
                    int expenseTypeID = DBUtils.SQLObjectGetId(dr[11]);
                    int paymentTypeID = DBUtils.SQLObjectGetId(dr[12]);
                    decimal transAmount = DBUtils.SQLObjectGetDecimal(dr[13]);
                    decimal transAmountEx = DBUtils.SQLObjectGetDecimal(dr[14]);
                    decimal tax1 = DBUtils.SQLObjectGetDecimal(dr[15]);
                    decimal tax2 = DBUtils.SQLObjectGetDecimal(dr[16]);
                    decimal tax3 = DBUtils.SQLObjectGetDecimal(dr[17]);
                    decimal tax4 = DBUtils.SQLObjectGetDecimal(dr[18]);
                    decimal tax5 = DBUtils.SQLObjectGetDecimal(dr[19]);
                    double tax1Perc = DBUtils.SQLGetDouble(dr[20]);
                    double tax2Perc = DBUtils.SQLGetDouble(dr[21]);
                    double tax3Perc = DBUtils.SQLGetDouble(dr[22]);
                    double tax4Perc = DBUtils.SQLGetDouble(dr[23]);
                    double tax5Perc = DBUtils.SQLGetDouble(dr[24]);

                    decimal charges = 0, expenses = 0, payments = 0;

                    string rmName = "";
                    string rmDesc = "";

                    // Exactly one bucket receives the amount, checked in the order product, levy,
                    // expense type, payment type. Products and levies both count as charges. A row
                    // with none of these IDs above zero leaves all three buckets at zero.
                    if (productID > 0)
                    {
                        charges = transAmount;
                        // Room name and description are looked up only for accommodation products
                        // at listed venues; otherwise both stay empty.
                        if (isCustomReport() && SdhProduct.IsAccommodation(productID))
                        {
                            SdhProductModel sdhProduct = SdhProduct.GetProduct(productID);
                            rmName = sdhProduct.Name;
                            rmDesc = sdhProduct.Description;
                        }
                    }
                    else if (levyID > 0)
                    {
                        charges = transAmount;
                    }
                    else if (expenseTypeID > 0)
                    {
                        expenses = transAmount;
                    }
                    else if (paymentTypeID > 0)
                    {
                        payments = transAmount;
                    }

                    // Only rows with a nonzero first-tax amount are written and added to the
                    // totals, and they report the first tax percentage.
                    if (tax1 != 0)
                    {
                        addTaxRow(invoiceID, issueDate, dateCreated, user, reservationID, dateArrival, dateDepart, guest, account, rmName, rmDesc, charges, expenses, payments, tax1Perc, tax1);
                        totaltax += tax1;
                        totalCharges += charges;
                        totalExpenses += expenses;
                        totalPayments += payments;
                    }
                }


                if (canPrintTotals)
                {
                    // The totals row takes the next free row after the last written data row.
                    mExcelView.setRowFontBold(mRow);
                    mExcelView.setCellValue(mRow, 1, "Total");

                    //number of columns with possible totals differ depending on if the custom report is used
                    if (isCustomReport())
                    {
                        // Totals go under Charges, Expenses, Payments and Tax, while column 16
                        // (Tax %) is left empty.
                        mExcelView.setCellValue(mRow, 13, totalCharges.ToString());
                        mExcelView.setCellValue(mRow, 14, totalExpenses.ToString());
                        mExcelView.setCellValue(mRow, 15, totalPayments.ToString());
                        mExcelView.setCellValue(mRow, 17, totaltax.ToString());
                    }
                    else
                    {
                        // Same layout shifted left by the two missing room columns, with column 14
                        // (Tax %) left empty.
                        mExcelView.setCellValue(mRow, 11, totalCharges.ToString());
                        mExcelView.setCellValue(mRow, 12, totalExpenses.ToString());
                        mExcelView.setCellValue(mRow, 13, totalPayments.ToString());
                        mExcelView.setCellValue(mRow, 15, totaltax.ToString());
                    }
                    mRow++;
                }
                else
                {
                    // With no rows returned at all, only this message is written in column 1, and
                    // it takes up one row.
                    mExcelView.setCellValue(mRow++, 1, "No Values were returned.");
                }

            }
            catch (Exception ex)
            {
                // Wraps any failure in a new Exception with the same message and the original as
                // its inner exception.
                throw new Exception(ex.Message, ex);
            }
        }

        /// <summary>
        /// Writes one data row in the header's column order, starting at column 1. Dates and
        /// amounts are written as strings produced by ToString.
        /// </summary>
        private void addTaxRow(int invoiceID, DateTime issueDate, DateTime dateCreated, string user, int reservationID, DateTime dateArrival, DateTime dateDepart, string guest, string account, string rmName, string rmDesc, decimal charges, decimal expenses, decimal payments, double taxPerc, decimal taxAmount)
        {
            mCol = 1;
            mExcelView.setCellValue(mRow, mCol++, invoiceID);

            mExcelView.setCellValue(mRow, mCol++, issueDate.ToString());
            mExcelView.setCellValue(mRow, mCol++, dateCreated.ToString());
            mExcelView.setCellValue(mRow, mCol++, user);
            // Folio shows the reservation ID, or stays empty when the ID is zero or less.
            mExcelView.setCellValue(mRow, mCol++, reservationID > 0 ? reservationID.ToString() : "");
            // Arrival, departure and nights are filled only when both dates differ from
            // SqlDateTime.MinValue. Otherwise all three cells are written blank so the later
            // columns keep their positions. Nights counts whole days: arrival on day 1 and
            // departure on day 4 gives 3.
            if (dateArrival != SqlDateTime.MinValue.Value && dateDepart != SqlDateTime.MinValue.Value)
            {
                mExcelView.setCellValue(mRow, mCol++, dateArrival.ToString());
                mExcelView.setCellValue(mRow, mCol++, dateDepart.ToString());
                mExcelView.setCellValue(mRow, mCol++, (dateDepart - dateArrival).Days.ToString());
            }
            else
            {
                mExcelView.setCellValue(mRow, mCol++, "");
                mExcelView.setCellValue(mRow, mCol++, "");
                mExcelView.setCellValue(mRow, mCol++, "");
            }
            mExcelView.setCellValue(mRow, mCol++, guest);
            mExcelView.setCellValue(mRow, mCol++, account);

            // This must give the same answer as the header's check, or every following value would
            // sit under the wrong title.
            if (isCustomReport())
            {
                mExcelView.setCellValue(mRow, mCol++, rmName);
                mExcelView.setCellValue(mRow, mCol++, rmDesc);
            }

            mExcelView.setCellValue(mRow, mCol++, charges.ToString());
            mExcelView.setCellValue(mRow, mCol++, expenses.ToString());
            mExcelView.setCellValue(mRow, mCol++, payments.ToString());
            mExcelView.setCellValue(mRow, mCol++, taxPerc.ToString());
            // The last cell also advances mRow, so the next data row or the totals start on the
            // following line.
            mExcelView.setCellValue(mRow++, mCol++, taxAmount.ToString());
        }
    }
}
