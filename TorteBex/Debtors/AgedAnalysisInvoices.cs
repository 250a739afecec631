/*
 * Builds the debtors aged analysis spreadsheet. It picks the debtors to report, loads each one's
 * invoices and writes one row per invoice with an outstanding balance, placing that balance in an
 * ageing bucket by invoice date, then adds per-debtor and grand totals before the sheet is
 * converted into a report model. All writers share the mExcelView sheet and the mRow/mCol cursor,
 * so each helper starts where the previous one stopped and leaves the cursor on the next free row.
 * Every written row also gets a key in a trailing sort column; after all debtors are written the
 * sheet is sorted on that key, which groups each debtor's block in name order, and the key column
 * is deleted before the grand totals row is added.
 */
namespace TorteBex.Debtors
{
    using System;
    using System.Collections.Generic;
    using System.Drawing;
    using global::ClosedXML.Excel;
    using Infrastructure.Common.Models;
    using Infrastructure.Common.Structs;
    using Infrastructure.Common.Utilities;
    using ReportConverter;
    using BelraBex;

    /// <summary>
    /// Debtors Aged Analysis Invoices
    /// </summary>
    public class AgedAnalysisInvoices
    {
        /// <summary>
        /// Sheet the whole report is written into; created fresh for each report run and read by
        /// the converter at the end.
        /// </summary>
        private ClosedXML mExcelView;
        /// <summary>
        /// Write cursor shared by every method: mCol is the next column to write and mRow the
        /// current row, both 1-based. Helpers reset mCol to 1 at the start of a row and leave mRow
        /// on the first unwritten row.
        /// </summary>
        private int mCol;
        private int mRow;

        /// <summary>
        /// Account loaded for a debtor's contact lines in the block heading; read only right after
        /// it is loaded.
        /// </summary>
        private SdlAccountModel mAccount;
        /// <summary>
        /// Grand totals across all printed debtors, reset at the start of AgedAnalInvoices, added
        /// to in printAgedInvoicesTotals and written out by printGrandAgedInvoiceTotals. mAllocated
        /// holds payments plus expenses.
        /// </summary>
        private decimal mTotal;
        private decimal mAllocated;
        private decimal mBalance;
        private decimal mCurrentTotal;
        private decimal mDays30Total;
        private decimal mDays60Total;
        private decimal mDays90Total;
        private decimal mDays120Total;
        /// <summary>
        /// Contact loaded for an invoice row; overwritten for each reservation invoice that has a
        /// booking contact.
        /// </summary>
        private SdlContactModel mContact;

        /// <summary>
        /// Aged Analysis with Invoices Report
        /// </summary>
        /// <param name="pBookedBy">Debtor Account ID</param>
        /// <param name="pAll">All Debtors</param>
        /// <param name="pGuest">Guests Only</param>
        /// <param name="pCompany">Company Only</param>
        /// <param name="pInclContact">Include Contacts</param>
        public async System.Threading.Tasks.Task<ReportModel> AgedAnalysisInvoicesReport(int pBookedBy, bool pAll,  bool pGuest, bool pCompany, bool pInclContact)
        {
            // Clears any account left from an earlier run; together with the new workbook and the
            // cursor reset below, this lets the same instance build the report again from an empty
            // sheet.
            mAccount = new SdlAccountModel();
            List<string> description = new List<string>();
            string header = "Aged Analysis with Invoices";
            description.Add("The age analysis report consists of all invoices where an outstanding balance exist after allocation of any payment and/or expense has been processed.");
            description.Add("It also reports on any payments and expenses that have been recorded and not allocated.");
            description.Add("The ageing is done using the invoice creation date as the measure of how old the debt is and includes ageing for current, 30 Days, 60 Days, 90 Days and 120+ Days.");
            description.Add(" Items are sorted in alphabetical order of the entity name. User is given the option to display all entities, guests only or a specific company's outstanding balances on the report.");
            this.mExcelView = new ClosedXML("Aged Analysis with Invoices");
            this.mCol = 1;
            this.mRow = 1;
            // Must finish before conversion, because it writes all rows, sorts them and appends
            // the grand totals.
            await this.AgedAnalInvoices(pBookedBy, pAll, pGuest, pCompany, pInclContact);
            // Converts the filled sheet into the returned report model, passing the heading text,
            // the description lines and the current date for both date arguments.
            return Converter.ConvertFromExcel(this.mExcelView, header, description, Methods.GetCurrentDate(), Methods.GetCurrentDate());
        }

        private async System.Threading.Tasks.Task AgedAnalInvoices(int pBookedBy, bool pAll,  bool pGuest, bool pCompany, bool pInclContact)
        {
            bool runRecord = true;
            // Grand totals start at zero on every run and grow only through
            // printAgedInvoicesTotals.
            this.mTotal = this.mAllocated = this.mBalance = this.mCurrentTotal = this.mDays30Total = this.mDays60Total = this.mDays90Total = this.mDays120Total = decimal.Zero;

            var debtors = new List<DebtorAgeing>();
            var debtor = new DebtorAgeing();
            bool canPrintHeader = true;
            bool hasData = false;

            // A specific account skips the ageing lookup: a single entry is built with that
            // account ID and a balance of one, so the zero-balance check below lets it through.
            // Its other properties stay as the constructor leaves them.
            if(pBookedBy > 0)
            {
                debtor.AccountID = pBookedBy;
                debtor.Balance = decimal.One;
                debtors.Add(debtor);
            }
            else
            {
                // Otherwise the debtor list comes from the ageing analysis, with the negation of
                // pCompany as the first argument.
                debtors = await SdhDebtor.GetDebtorAgeingAnalysis(!pCompany, Methods.GetCurrentDate(), true, false, true, false);
            }

            for (int z = 0; z < debtors.Count; z++)
            {
                debtor = debtors[z];

                runRecord = true;

                // The guest filter wins over the company filter. pGuest keeps only entries with no
                // account (AccountID zero or below), and pCompany keeps only entries with an
                // account. With neither set, every entry passes.
                if (pGuest)
                {
                    runRecord = debtor.AccountID <= 0;
                }
                else if (pCompany)
                {
                    runRecord = debtor.AccountID > 0;
                }

                // Debtors whose ageing balance is zero are skipped, whatever the filters say.
                if(SdlCache.IsZero(debtor.Balance))
                {
                    runRecord = false;
                }

                if(runRecord)
                {
                    // Both the account and reservation IDs are passed; for guest entries the
                    // account ID is zero or below.
                    var invoiceArray = await SdhDebtor.LoadInvoices(debtor.AccountID, debtor.ReservationID, Methods.GetCurrentDate());

                    // A null list skips the debtor entirely: no heading, no rows and no totals.
                    if (invoiceArray != null)
                    {
                        // Per-debtor state: the heading prints before the first invoice with a
                        // balance, and hasData records that at least one row was written. A debtor
                        // whose invoices all have a zero balance therefore leaves nothing on the
                        // sheet.
                        hasData = false;
                        canPrintHeader = true;
                        decimal days120Total = decimal.Zero;
                        decimal days90Total = decimal.Zero;
                        decimal days60Total = decimal.Zero;
                        decimal days30Total = decimal.Zero;
                        decimal currentTotal = decimal.Zero;
                        decimal balance = decimal.Zero;
                        decimal allocated = decimal.Zero;
                        decimal total = decimal.Zero;

                        for (int i = 0; i < invoiceArray.Count; i++)
                        {
                            // Fully settled invoices are not listed and add to no total.
                            if (!SdlCache.IsZero(invoiceArray[i].mBalance))
                            {
                                if (canPrintHeader)
                                {
                                    hasData = true;
                                    canPrintHeader = false;
                                    await this.printAgedInvoicesHeader(debtor, pInclContact);
                                }

                                // Invoice row layout is 1 date, 2 folio, 3 invoice, 4 voucher, 5
                                // description, 6 charges, 7 allocated, 8 balance, 9 to 13 ageing
                                // buckets, 14 to 17 stay details and 18 to 21 contact when
                                // included. Cells are skipped by advancing mCol, not by writing
                                // blanks, so each value stays under its heading.
                                this.mCol = 1;
                                this.mExcelView.setCellValue(this.mRow, this.mCol++, invoiceArray[i].mDate.ToString());
                                // Invoices without a reservation leave the folio column empty.
                                if (invoiceArray[i].mReservationID > 0)
                                {
                                    this.mExcelView.setCellValue(this.mRow, this.mCol++, invoiceArray[i].mReservationID.ToString());
                                }
                                else
                                {
                                    this.mCol++;
                                }

                                this.mExcelView.setCellValue(this.mRow, this.mCol++, invoiceArray[i].mInvoiceID.ToString());
                                this.mExcelView.setCellValue(this.mRow, this.mCol++, invoiceArray[i].mVoucher);
                                this.mExcelView.setCellValue(this.mRow, this.mCol++, invoiceArray[i].mDescription);

                                // Subtotals for this debtor; allocated is payments plus expenses,
                                // the same value written in column 7.
                                total += invoiceArray[i].mCharges;
                                allocated = allocated + invoiceArray[i].mPayments + invoiceArray[i].mExpenses;
                                balance = balance + invoiceArray[i].mBalance;

                                this.mExcelView.setCellValue(this.mRow, this.mCol++, invoiceArray[i].mCharges);
                                this.mExcelView.setCellValue(this.mRow, this.mCol++, (invoiceArray[i].mPayments + invoiceArray[i].mExpenses));
                                this.mExcelView.setCellValue(this.mRow, this.mCol++, invoiceArray[i].mBalance);
                                
                                // Ageing compares the invoice date with today minus whole months,
                                // and the first match wins. Example with today 15 May: 20 April is
                                // on or after 15 April, so Current; 10 April is on or after 15
                                // March, so 30 Days; 20 February lands in 60 Days; 20 January in
                                // 90 Days; 14 January is before 15 January, so 120+ Days. The
                                // chosen bucket gets the balance and adds it to its subtotal, and
                                // the other four cells get the text "0.00".
                                if (invoiceArray[i].mDate >= Methods.GetCurrentDate().AddMonths(-1))
                                {
                                    currentTotal = currentTotal + invoiceArray[i].mBalance;
                                    this.mExcelView.setCellValue(this.mRow, this.mCol++, invoiceArray[i].mBalance);
                                    this.mExcelView.setCellValue(this.mRow, this.mCol++, "0.00");
                                    this.mExcelView.setCellValue(this.mRow, this.mCol++, "0.00");
                                    this.mExcelView.setCellValue(this.mRow, this.mCol++, "0.00");
                                    this.mExcelView.setCellValue(this.mRow, this.mCol++, "0.00");
                                }
                                else if (invoiceArray[i].mDate >= Methods.GetCurrentDate().AddMonths(-2))
                                {
                                    this.mExcelView.setCellValue(this.mRow, this.mCol++, "0.00");
                                    this.mExcelView.setCellValue(this.mRow, this.mCol++, invoiceArray[i].mBalance);
                                    this.mExcelView.setCellValue(this.mRow, this.mCol++, "0.00");
                                    this.mExcelView.setCellValue(this.mRow, this.mCol++, "0.00");
                                    this.mExcelView.setCellValue(this.mRow, this.mCol++, "0.00");
                                    days30Total += invoiceArray[i].mBalance;
                                }
                                else if (invoiceArray[i].mDate >= Methods.GetCurrentDate().AddMonths(-3))
                                {
                                    this.mExcelView.setCellValue(this.mRow, this.mCol++, "0.00");
                                    this.mExcelView.setCellValue(this.mRow, this.mCol++, "0.00");
                                    this.mExcelView.setCellValue(this.mRow, this.mCol++, invoiceArray[i].mBalance);
                                    this.mExcelView.setCellValue(this.mRow, this.mCol++, "0.00");
                                    this.mExcelView.setCellValue(this.mRow, this.mCol++, "0.00");
                                    days60Total += invoiceArray[i].mBalance;
                                }
                                else if (invoiceArray[i].mDate >= Methods.GetCurrentDate().AddMonths(-4))
                                {
                                    this.mExcelView.setCellValue(this.mRow, this.mCol++, "0.00");
                                    this.mExcelView.setCellValue(this.mRow, this.mCol++, "0.00");
                                    this.mExcelView.setCellValue(this.mRow, this.mCol++, "0.00");
                                    this.mExcelView.setCellValue(this.mRow, this.mCol++, invoiceArray[i].mBalance);
                                    this.mExcelView.setCellValue(this.mRow, this.mCol++, "0.00");
                                    days90Total += invoiceArray[i].mBalance;
                                }
                                else if (invoiceArray[i].mDate < Methods.GetCurrentDate().AddMonths(-4))
                                {
                                    this.mExcelView.setCellValue(this.mRow, this.mCol++, "0.00");
                                    this.mExcelView.setCellValue(this.mRow, this.mCol++, "0.00");
                                    this.mExcelView.setCellValue(this.mRow, this.mCol++, "0.00");
                                    this.mExcelView.setCellValue(this.mRow, this.mCol++, "0.00");
                                    this.mExcelView.setCellValue(this.mRow, this.mCol++, invoiceArray[i].mBalance);
                                    days120Total += invoiceArray[i].mBalance;
                                }

                                // Stay details exist only for reservation invoices, and an empty
                                // pay-responsible name is shown as <Guest>. Other invoices skip
                                // the four columns, so any contact cells still start at column 18.
                                if (invoiceArray[i].mReservationID > 0)
                                {
                                    this.mExcelView.setCellValue(this.mRow, this.mCol++, invoiceArray[i].mArrivalDate.ToString());
                                    this.mExcelView.setCellValue(this.mRow, this.mCol++, invoiceArray[i].mDateDeparture.ToString());
                                    this.mExcelView.setCellValue(this.mRow, this.mCol++, invoiceArray[i].mPayResp == "" ? "<Guest>" : invoiceArray[i].mPayResp);
                                    this.mExcelView.setCellValue(this.mRow, this.mCol++, invoiceArray[i].mGuestName);
                                }
                                else
                                {
                                    this.mCol++;
                                    this.mCol++;
                                    this.mCol++;
                                    this.mCol++;
                                }

                                // Contact cells are filled only for reservation invoices, from the
                                // contact that booked the reservation, which costs one reservation
                                // load and one contact load per such row. Without a booking
                                // contact a single note goes in column 18 and columns 19 to 21
                                // stay empty.
                                if (pInclContact && invoiceArray[i].mReservationID > 0)
                                {
                                    var sdhReservationModel = await SdhReservation.Load(invoiceArray[i].mReservationID);
                                    if(sdhReservationModel.BookedByContactID > 0)
                                    {
                                        this.mContact = await SdlContact.Load(sdhReservationModel.BookedByContactID);
                                        this.mExcelView.setCellValue(this.mRow, this.mCol++, SdlContact.ContactDisplayName(this.mContact));
                                        this.mExcelView.setCellValue(this.mRow, this.mCol++, this.mContact.TelNumberWork);
                                        this.mExcelView.setCellValue(this.mRow, this.mCol++, this.mContact.FaxNumberWork);
                                        this.mExcelView.setCellValue(this.mRow, this.mCol++, this.mContact.EmailAddress);
                                    }
                                    else
                                    {
                                        this.mExcelView.setCellValue(this.mRow, this.mCol++, "No contact selected!");
                                    }
                                }

                                // Tags the row with order 3, so it sorts after this debtor's
                                // heading rows (1 and 2) and before its totals (4).
                                this.addAgedAnalInvoicesSortCol(debtor, 3, pInclContact);
                                this.mRow++;
                            }
                        }

                        // Only debtors that printed at least one invoice row get a totals row and
                        // add to the grand totals.
                        if (hasData)
                        {
                            this.printAgedInvoicesTotals(total, allocated, balance, currentTotal, days30Total, days60Total, days90Total, days120Total);
                            // The totals row gets order 4. Order 5 goes on the following row,
                            // which otherwise stays empty, so a blank separator line follows each
                            // debtor after sorting.
                            this.addAgedAnalInvoicesSortCol(debtor, 4, pInclContact);
                            this.mRow++;
                            this.addAgedAnalInvoicesSortCol(debtor, 5, pInclContact);
                            this.mRow++;
                        }
                    }
                }
            }

            // Runs once after all debtors: it sorts the collected rows, drops the key column and
            // appends the grand totals. With no printed debtors it still writes a Grand Totals row
            // of zeros on row 2.
            this.printGrandAgedInvoiceTotals(pInclContact);
        }

        /// <summary>
        /// Writes a debtor's block heading: the name line, optional account contact lines and the
        /// column heading row, leaving mRow on the first invoice row. Called once per debtor, just
        /// before its first invoice with a balance, so these rows carry sort orders 1 and 2.
        /// </summary>
        private async System.Threading.Tasks.Task printAgedInvoicesHeader(DebtorAgeing pDebtor, bool pInclContact)
        {
            this.mCol = 1;
            this.mExcelView.setRowFontBold(this.mRow);
            this.addAgedAnalInvoicesSortCol(pDebtor, 1, pInclContact);
            // Guest entries show their reservation ID in brackets, the same form as their sort
            // key. The row index is read before the post-increment, so the sort key written above
            // and the name share a row.
            this.mExcelView.setCellValue(this.mRow++, this.mCol, pDebtor.AccountID <= 0 ? pDebtor.DebtorName + " (" + pDebtor.ReservationID.ToString() + ")" : pDebtor.DebtorName);

            // Account contact lines are added only for entries with an account; guests get just
            // the name line.
            if (pInclContact && pDebtor.AccountID > 0)
            {
                this.mAccount = await SdlAccount.Load(pDebtor.AccountID);

                this.addAgedAnalInvoicesSortCol(pDebtor, 1, pInclContact);
                this.mExcelView.setCellValue(this.mRow, this.mCol++, "Tel No. : ");
                // The label goes in column 1 and the value in column 2. The post-decrement sends
                // mCol back to 1 and mRow moves on, so the next label line again starts at column
                // 1.
                this.mExcelView.setCellValue(this.mRow++, this.mCol--, this.mAccount.TelNo);

                this.addAgedAnalInvoicesSortCol(pDebtor, 1, pInclContact);
                this.mExcelView.setCellValue(this.mRow, this.mCol++, "Fax No. : ");
                this.mExcelView.setCellValue(this.mRow++, this.mCol--, this.mAccount.FaxNo);

                this.addAgedAnalInvoicesSortCol(pDebtor, 1, pInclContact);
                this.mExcelView.setCellValue(this.mRow, this.mCol++, "Email : ");
                this.mExcelView.setCellValue(this.mRow++, this.mCol--, this.mAccount.EmailAddress);
            }
            
            // Column heading row. Formats, alignment and widths apply to whole columns and are set
            // just before each heading is written, so each setting targets the column that heading
            // names. They are applied again with the same values for every debtor.
            this.mCol = 1;
            this.mExcelView.setRowFontBold(this.mRow);
            this.mExcelView.setRowWrapText(this.mRow);
            this.mExcelView.setRowHeight(this.mRow, 23);
            this.mExcelView.setColFormat(this.mCol, "dd/MM/yyyy");
            this.mExcelView.setCellValue(this.mRow, this.mCol++, "Issued");
            this.mExcelView.setCellValue(this.mRow, this.mCol++, "Folio No.");
            this.mExcelView.setCellValue(this.mRow, this.mCol++, "Invoice No.");
            this.mExcelView.setCellValue(this.mRow, this.mCol++, "Voucher No.");
            // mCol is 5 here, so the left alignment applies to the description column.
            this.mExcelView.setColAlignment(this.mCol, XLDrawingHorizontalAlignment.Left);
            this.mExcelView.setCellValue(this.mRow, this.mCol++, "Invoice Description");
            // Columns 6 to 13, the amount and ageing columns, each get right alignment, the
            // sheet's currency format and a width of 12.
            this.mExcelView.setColAlignment(this.mCol, XLDrawingHorizontalAlignment.Right);
            this.mExcelView.setColFormat(this.mCol, this.mExcelView.getCurrencyFormat());
            this.mExcelView.setColWidth(this.mCol, 12);
            this.mExcelView.setCellValue(this.mRow, this.mCol++, "Invoice Total");
            this.mExcelView.setColAlignment(this.mCol, XLDrawingHorizontalAlignment.Right);
            this.mExcelView.setColFormat(this.mCol, this.mExcelView.getCurrencyFormat());
            this.mExcelView.setColWidth(this.mCol, 12);
            this.mExcelView.setCellValue(this.mRow, this.mCol++, "Payments Allocated");
            this.mExcelView.setColAlignment(this.mCol, XLDrawingHorizontalAlignment.Right);
            this.mExcelView.setColFormat(this.mCol, this.mExcelView.getCurrencyFormat());
            this.mExcelView.setColWidth(this.mCol, 12);
            this.mExcelView.setCellValue(this.mRow, this.mCol++, "Invoice Balance");
            this.mExcelView.setColAlignment(this.mCol, XLDrawingHorizontalAlignment.Right);
            this.mExcelView.setColFormat(this.mCol, this.mExcelView.getCurrencyFormat());
            this.mExcelView.setColWidth(this.mCol, 12);
            this.mExcelView.setCellValue(this.mRow, this.mCol++, "Current");
            this.mExcelView.setColAlignment(this.mCol, XLDrawingHorizontalAlignment.Right);
            this.mExcelView.setColFormat(this.mCol, this.mExcelView.getCurrencyFormat());
            this.mExcelView.setColWidth(this.mCol, 12);
            this.mExcelView.setCellValue(this.mRow, this.mCol++, "30 Days");
            this.mExcelView.setColAlignment(this.mCol, XLDrawingHorizontalAlignment.Right);
            this.mExcelView.setColFormat(this.mCol, this.mExcelView.getCurrencyFormat());
            this.mExcelView.setColWidth(this.mCol, 12);
            this.mExcelView.setCellValue(this.mRow, this.mCol++, "60 Days");
            this.mExcelView.setColAlignment(this.mCol, XLDrawingHorizontalAlignment.Right);
            this.mExcelView.setColFormat(this.mCol, this.mExcelView.getCurrencyFormat());
            this.mExcelView.setColWidth(this.mCol, 12);
            this.mExcelView.setCellValue(this.mRow, this.mCol++, "90 Days");
            this.mExcelView.setColAlignment(this.mCol, XLDrawingHorizontalAlignment.Right);
            this.mExcelView.setColFormat(this.mCol, this.mExcelView.getCurrencyFormat());
            this.mExcelView.setColWidth(this.mCol, 12);
            this.mExcelView.setCellValue(this.mRow, this.mCol++, "120+ Days");
            // Column 14 (Arrival) gets the same day/month/year format as column 1.
            this.mExcelView.setColFormat(this.mCol, "dd/MM/yyyy");
            this.mExcelView.setCellValue(this.mRow, this.mCol++, "Arrival");
            this.mExcelView.setCellValue(this.mRow, this.mCol++, "Departure");
            this.mExcelView.setCellValue(this.mRow, this.mCol++, "Pay Resp.");
            this.mExcelView.setCellValue(this.mRow, this.mCol++, "Client");
            // Contact headings take columns 18 to 21 only when contacts are included, which is why
            // the sort key sits in column 22 in that case and in 18 otherwise.
            if (pInclContact)
            {
                this.mExcelView.setCellValue(this.mRow, this.mCol++, "Contact Person");
                this.mExcelView.setCellValue(this.mRow, this.mCol++, "Work Tel No.");
                this.mExcelView.setCellValue(this.mRow, this.mCol++, "Work Fax No.");
                this.mExcelView.setCellValue(this.mRow, this.mCol++, "Email");
            }

            // The heading row carries sort order 2, between the name lines (1) and the invoice
            // rows (3).
            this.addAgedAnalInvoicesSortCol(pDebtor, 2, pInclContact);
            this.mRow++;
        }

        /// <summary>
        /// Writes the sort key for the current row into column 22 with contacts or 18 without, the
        /// first column past the data. The key is the debtor name plus the order number, with the
        /// reservation ID inside the brackets for guests. Example: account debtor Alpha gives
        /// Alpha.1 for heading lines, Alpha.3 for invoices and Alpha.5 for the separator, while
        /// guest Beta on reservation 42 gives Beta (42.3) for an invoice row. Every row of a debtor
        /// shares the same prefix, so an ascending sort keeps its block together in order 1 to 5.
        /// </summary>
        private void addAgedAnalInvoicesSortCol(DebtorAgeing pDebtor, int pOrder, bool pInclContact)
        {
            //// Sorts report by alphabetical order of entity name
            this.mExcelView.setCellValue(this.mRow, pInclContact ? 22 : 18, pDebtor.AccountID > 0 ? pDebtor.DebtorName + "." + pOrder.ToString() : pDebtor.DebtorName + " (" + pDebtor.ReservationID.ToString() + "." + pOrder.ToString() + ")");
        }

        /// <summary>
        /// Writes a debtor's totals row with Totals in column 5 and the eight sums in columns 6 to
        /// 13, in line with the invoice columns, then adds those sums to the grand totals. It does
        /// not advance mRow; the caller does that after tagging the row.
        /// </summary>
        private void printAgedInvoicesTotals(decimal pTotal, decimal pAllocated, decimal pBalance, decimal pCurrentTotal, decimal pDays30Total, decimal pDays60Total, decimal pDays90Total, decimal pDays120Total)
        {
            this.mCol = 1;
            this.mExcelView.setRowFontBold(this.mRow);
            this.mCol++;
            this.mCol++;
            this.mCol++;
            this.mCol++;
            this.mExcelView.setCellAlignment(this.mRow, this.mCol, XLDrawingHorizontalAlignment.Right);
            this.mExcelView.setCellValue(this.mRow, this.mCol++, "Totals");
            this.mExcelView.setCellValue(this.mRow, this.mCol++, pTotal);
            this.mExcelView.setCellValue(this.mRow, this.mCol++, pAllocated);
            this.mExcelView.setCellValue(this.mRow, this.mCol++, pBalance);
            this.mExcelView.setCellValue(this.mRow, this.mCol++, pCurrentTotal);
            this.mExcelView.setCellValue(this.mRow, this.mCol++, pDays30Total);
            this.mExcelView.setCellValue(this.mRow, this.mCol++, pDays60Total);
            this.mExcelView.setCellValue(this.mRow, this.mCol++, pDays90Total);
            this.mExcelView.setCellValue(this.mRow, this.mCol++, pDays120Total);

            // Grand totals therefore include only debtors that printed a totals row.
            this.mTotal += pTotal;
            this.mAllocated += pAllocated;
            this.mBalance += pBalance;
            this.mCurrentTotal += pCurrentTotal;
            this.mDays30Total += pDays30Total;
            this.mDays60Total += pDays60Total;
            this.mDays90Total += pDays90Total;
            this.mDays120Total += pDays120Total;
        }

        /// <summary>
        /// Sorting comes first, while mRow is the row after the last written one. The grand totals
        /// row is written afterwards and gets no sort key, so it stays at the bottom.
        /// </summary>
        private void printGrandAgedInvoiceTotals(bool pInclContact)
        {
            this.sortAgedAnalInvoices(pInclContact);
            // Leaves one more empty row before the grand totals, after the last debtor's blank
            // separator row.
            this.mRow++;
            this.mCol = 1;
            this.mExcelView.setRowFontBold(this.mRow);
            this.mCol++;
            this.mCol++;
            this.mCol++;
            this.mCol++;
            this.mExcelView.setCellAlignment(this.mRow, this.mCol, XLDrawingHorizontalAlignment.Right);
            this.mExcelView.setCellValue(this.mRow, this.mCol++, "Grand Totals");
            // Borders are set on the cells of columns 6 to 13 before each value is written; the
            // Grand Totals label cell gets none.
            this.mExcelView.setCellBorders(this.mRow, this.mCol, Color.Black);
            this.mExcelView.setCellValue(this.mRow, this.mCol++, this.mTotal);
            this.mExcelView.setCellBorders(this.mRow, this.mCol, Color.Black);
            this.mExcelView.setCellValue(this.mRow, this.mCol++, this.mAllocated);
            this.mExcelView.setCellBorders(this.mRow, this.mCol, Color.Black);
            this.mExcelView.setCellValue(this.mRow, this.mCol++, this.mBalance);
            this.mExcelView.setCellBorders(this.mRow, this.mCol, Color.Black);
            this.mExcelView.setCellValue(this.mRow, this.mCol++, this.mCurrentTotal);
            this.mExcelView.setCellBorders(this.mRow, this.mCol, Color.Black);
            this.mExcelView.setCellValue(this.mRow, this.mCol++, this.mDays30Total);
            this.mExcelView.setCellBorders(this.mRow, this.mCol, Color.Black);
            this.mExcelView.setCellValue(this.mRow, this.mCol++, this.mDays60Total);
            this.mExcelView.setCellBorders(this.mRow, this.mCol, Color.Black);
            this.mExcelView.setCellValue(this.mRow, this.mCol++, this.mDays90Total);
            this.mExcelView.setCellBorders(this.mRow, this.mCol, Color.Black);
            this.mExcelView.setCellValue(this.mRow, this.mCol++, this.mDays120Total);
        }

        /// <summary>
        /// Calls Sort with row 1, mRow and the key column, then deletes the key column so the keys
        /// do not appear in the output. The column must match the one addAgedAnalInvoicesSortCol
        /// uses for the same pInclContact value.
        /// </summary>
        private void sortAgedAnalInvoices(bool pInclContact)
        {
            if (pInclContact)
            {
                this.mExcelView.Sort(1, 1, this.mRow, 22, 22, true);
                this.mExcelView.DeleteCol(22);
            }
            else
            {
                this.mExcelView.Sort(1, 1, this.mRow, 18, 18, true);
                this.mExcelView.DeleteCol(18);
            }
        }
    }
}
