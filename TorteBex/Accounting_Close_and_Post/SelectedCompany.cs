/*
 * Builds an accounting export report for one export into a single Excel sheet and returns it as a
 * report model, optionally narrowed to one account. SelectedCompanyReport works out the closed
 * period and stores the account filter in mSelectedAccountID. It then writes the sections top to
 * bottom: invoiced sales, retained credits, deposit and other payments, refunds, gratuity,
 * commission, allocated expenses, credit notes and supplier invoices. The shared mRow/mCol cursor
 * moves down between sections, and getPayments moves it through ref parameters. Every fetched row
 * passes through mayShow, and all sections except supplier invoices add their sum into a debtors
 * total, which with the opening balance gives the closing balance. The payment list is fetched
 * once and read by five sections, each picking rows by payment or expense type, and getPayments
 * groups what it lists into Debtor records through addDebtor.
 */
using ClosedXML.Excel;
using Infrastructure.Common.Enums;
using Infrastructure.Common.Models;
using Logging;
using Newtonsoft.Json.Linq;
using TorteBex.ReportConverter;
using BelraBex;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Threading.Tasks;

namespace TorteBex.Accounting_Close_and_Post
{
    /// <summary>
    /// Keeps the sheet and a row/column cursor as instance fields, so one instance builds one
    /// report at a time. Each SelectedCompanyReport call replaces the sheet and resets the cursor
    /// before writing.
    /// </summary>
    public class SelectedCompany
    {

        /// <summary>
        /// Layout choice for the invoice and credit note sections. Summary drops the Effective Date
        /// column from invoiced sales and uses voucher-level dates and references, while Selected
        /// keeps per-line dates and comments. SelectedCompanyReport only ever assigns Selected or
        /// Summary.
        /// </summary>
        private enum reportType
        {
            Detailed,
            Summary,
            Selected
        }

        /// <summary>
        /// Sheet being written. It is created new at the start of each report and handed to
        /// FromExcelReport at the end.
        /// </summary>
        ClosedXML excelView;
        /// <summary>
        /// One-based column cursor. Each data row resets it to 1, and after the last cell of a row
        /// or header it rests on the final column, which the Total rows rely on.
        /// </summary>
        private int mCol;
        /// <summary>
        /// One-based row cursor shared by every section. getPayments advances it by ref, so after
        /// that call it points at the section's Total row.
        /// </summary>
        private int mRow;
        /// <summary>
        /// Account filter read by mayShow, where zero or less means every account. It is set from
        /// pAccount on every report before any row is fetched or filtered, so a value left from an
        /// earlier call never leaks through.
        /// </summary>
        private int mSelectedAccountID = -1;

        /// <summary>
        /// Grouping mode for addDebtor. All folds reservation-only and casual payments into two
        /// shared buckets and keeps account payments per account. Guests keeps only reservation
        /// payments without an account, one entry per reservation.
        /// </summary>
        private enum debtorType
        {
            All,
            Guests
        }

        /// <summary>
        /// Returns the finished report for export pExportId. pOpenBal is the balance carried in,
        /// and pAccount picks one account, with zero or less meaning all. pSummarise only affects
        /// invoices and retained credits, collapsing them to one row per invoice or per debtor.
        /// pCloseDate splits payments into deposits and other payments and is also passed to the
        /// report wrapper. Failures inside the sheet-building try are rethrown wrapped, but the
        /// close-date lookups before it propagate as they are.
        /// </summary>
        public async Task<ReportModel> SelectedCompanyReport(int pExportId, bool pSummarise, DateTime pCloseDate, decimal pOpenBal, int pAccount)
        {
            // The type always starts as Selected. The account check below may switch it to
            // Summary, and every layout decision after that reads the switched value.
            var pReportType = reportType.Selected;
            var header = "Accounting Exports Report";
            var description = new List<String>();
            description.Add("This report shows all the data that was exported to your accounting system for the selected period that was closed off");
            
            // we need to get closed date
            var closedDate = await GarletorAccountingExports.GetClosedAccountingDate(pExportId, 3); // We need the transfer ToBE date
            // lastCloseDate defaults to the same close date, and export 1 (or any lower id) keeps
            // it, because no earlier export is looked up for them.
            var lastCloseDate = closedDate;

            // For later exports, the previous export's close date marks where this period starts.
            if (pExportId > 1)
                lastCloseDate = await GarletorAccountingExports.GetClosedAccountingDate(pExportId - 1, 3); // We need the transfer ToBE date

            // The period label starts one second after the previous close, so a previous close at
            // 23:59:59 makes the label begin at 00:00:00 the next day. Export 1 has no predecessor
            // and is labelled Up until. pReportType is still Selected when this list is built, so
            // the second label is the detailed one.
            var parameters = new List<String>
            {
                "Period Closed Off : " + (pExportId!=1 ? (lastCloseDate.AddSeconds(1)).ToString() + " to " + closedDate.ToString() : "Up until " + closedDate.ToString()),
                pReportType == reportType.Summary ? "Display As Posted" : "Display Detailed Transactions"
            };

            // A new sheet per report, created with the report header.
            excelView = new ClosedXML(header);
            // The cursor is reset so the export id lands in row 1, column 1.
            mCol = 1;
            mRow = 1;
            var lCurrentExportID = pExportId;
            var lOpenBal = pOpenBal;

            // Starts at 1, and only a call without an account narrows it to the current export id.
            // So an account report passes 1 and pExportId as the two export ids to every fetch
            // below, while an all-accounts report passes pExportId twice.
            var lClosedExportID = 1;

            // pReportType is always Selected at this point, so this branch always runs.
            if (pReportType == reportType.Selected)
            {
                // Stored in the field before any fetch, because both the fetch calls and mayShow
                // read it.
                mSelectedAccountID = pAccount;

                // With no account selected, the report covers only this export and switches to the
                // Summary layout. Example: pAccount 0 with export 7 gives lClosedExportID 7 and
                // Summary, while pAccount 42 keeps lClosedExportID 1 and the Selected layout.
                if (mSelectedAccountID <= 0)
                {
                    lClosedExportID = lCurrentExportID;
                    pReportType = reportType.Summary;
                }
            }
            else
                lClosedExportID = lCurrentExportID;

            // Row 1 holds the export id. The two row advances leave row 2 empty and start the
            // first section on row 3.
            excelView.setRowFontBold(mRow);
            excelView.setCellValue(mRow, mCol, "Export ID : " + lCurrentExportID.ToString());
            mRow++;
            mRow++;

            // Reused per section. It first holds the invoice plus retained credit sum, then is
            // reset to zero at the start of each later section.
            decimal grandTotal = 0;



            // Everything from here to the return runs in one try, so any failure while fetching or
            // writing comes out as the wrapping exception.
            try
            {
                // Section title goes on row 3 and column headers on row 4. Each header cell also
                // sets width, font size, format and alignment for the whole column, and later
                // sections inherit these column settings by index.
                excelView.setRowFontBold(mRow);
                excelView.setCellValue(mRow++, mCol, "Invoiced Sales");
                excelView.setRowFontBold(mRow);
                excelView.setColWidth(mCol, 10);
                excelView.setColFontSize(mCol, 8);

                // The first column is formatted as a dd/MM/yyyy date. In Summary it shows the
                // invoice due date, otherwise the line creation date.
                excelView.setColFormat(mCol, "dd/MM/yyyy");
                excelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Left);
                excelView.setCellValue(mRow, mCol++, pReportType == reportType.Summary ? "Issue Date" : "Created Date");

                // The Effective Date column exists only outside Summary, so Summary has 11 columns
                // and the other layouts 12. Every data row must fill or skip this same slot to
                // keep later columns aligned.
                if (pReportType != reportType.Summary)
                {
                    excelView.setColWidth(mCol, 10);
                    excelView.setColFontSize(mCol, 8);
                    excelView.setColFormat(mCol, "dd/MM/yyyy");
                    excelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Left);
                    excelView.setCellValue(mRow, mCol++, "Effective Date");
                }

                excelView.setColWidth(mCol, 10);
                excelView.setColFontSize(mCol, 8);
                excelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Right);
                excelView.setCellValue(mRow, mCol++, "Invoice Nr");

                excelView.setColWidth(mCol, 11);
                excelView.setColFontSize(mCol, 8);
                excelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Right);
                excelView.setCellValue(mRow, mCol++, "Folio Nr");

                excelView.setColWidth(mCol, 24);
                excelView.setColFontSize(mCol, 8);
                excelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Left);
                excelView.setCellValue(mRow, mCol++, "Debtor");

                excelView.setColWidth(mCol, 20);
                excelView.setColFontSize(mCol, 8);
                excelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Left);
                excelView.setCellValue(mRow, mCol++, "GL Code");
                excelView.setColWidth(mCol, 26);
                excelView.setColFontSize(mCol, 8);
 
                excelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Left);
                excelView.setCellValue(mRow, mCol++, "GL Description");
                excelView.setColWidth(mCol, 26);
                excelView.setColFontSize(mCol, 8);

                excelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Left);
                excelView.setCellValue(mRow, mCol++, "Comments");

                excelView.setColWidth(mCol, 11);
                excelView.setColFontSize(mCol, 8);

                excelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Right);
                excelView.setCellValue(mRow, mCol++, "Quantity");
                excelView.setColWidth(mCol, 15);
                excelView.setColFontSize(mCol, 8);

                // '0.00' applies to the Tax column, and the two amount columns after it get the
                // sheet's currency format.
                excelView.setColFormat(mCol, "0.00");

                excelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Right);
                excelView.setCellValue(mRow, mCol++, "Tax");
                excelView.setColWidth(mCol, 15);
                excelView.setColFontSize(mCol, 8);

                excelView.setColFormat(mCol, excelView.getCurrencyFormat());

                excelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Right);
                excelView.setCellValue(mRow, mCol++, "Amount (Excl.)");

                excelView.setColWidth(mCol, 15);
                excelView.setColFontSize(mCol, 8);

                excelView.setColFormat(mCol, excelView.getCurrencyFormat());

                excelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Right);
                // There is no increment after the last header, so mCol ends on the Amount (Incl.)
                // column, which the section Total row relies on.
                excelView.setCellValue(mRow, mCol, "Amount (Incl.)");

                // folioNr only satisfies the out argument of each fetch and is not read
                // afterwards.
                var folioNr = "";
                var invoices = new List<JObject>();

                // Fills invoices by ref. The flag after the list is true outside Summary, and the
                // account id is also passed in, while mayShow still filters whatever comes back.
                GarletorAccountingExports.TaxInvoices(false, ref invoices, pReportType != reportType.Summary, lClosedExportID, pExportId, out folioNr, mSelectedAccountID);

                // Summarising needs both the caller's flag and a layout other than Detailed.
                // Because the layout here is Selected or Summary, this always equals pSummarise.
                var lSummarise = pReportType != reportType.Detailed && pSummarise;

                // Vouchers hidden by mayShow, meaning supplier-posted rows or other accounts,
                // produce no rows and add nothing to the total.
                foreach (var voucher in invoices.Where(ip => mayShow(ip)))
                {
                    // The Folio Nr cell shows ResID only when it is positive and is left empty
                    // otherwise.
                    var lResId = Convert.ToInt32(voucher["ResID"]);

                    // Summarised mode writes one row per voucher on its first line and then
                    // breaks. A voucher with no lines writes nothing and does not advance mRow.
                    foreach (var item in voucher["Lines"])
                    {
                        // Each row restarts at column 1 on a new row.
                        mCol = 1;
                        mRow++;

                        if (lSummarise)
                        {
                            decimal tax;
                            decimal excl;
                            decimal total;

                            // Sums all of the voucher's lines, not just the first one. Example:
                            // lines with totals 115 and 230 give one row with total 345.
                            getOneLine(voucher["Lines"], out tax, out excl, out total);

                            // Dates come from the first line when it has a Created value.
                            // Otherwise the voucher due date fills the first column and the
                            // Effective Date slot is skipped empty, so the later columns still
                            // line up.
                            if (item["Created"] != null)
                            {
                                excelView.setCellValue(mRow, mCol++, pReportType == reportType.Summary ? Convert.ToDateTime(voucher["DueDate"]).ToString("dd/MM/yyyy") : Convert.ToDateTime(item["Created"]).ToString("dd/MM/yyyy"));

                                if (pReportType != reportType.Summary)
                                    excelView.setCellValue(mRow, mCol++, Convert.ToDateTime(item["Effective"]).ToString("dd/MM/yyyy"));
                            }
                            else
                            {
                                excelView.setCellValue(mRow, mCol++, Convert.ToDateTime(voucher["DueDate"]).ToString("dd/MM/yyyy"));

                                if (pReportType != reportType.Summary)
                                    mCol++;
                            }

                            // Invoice and folio cells are formatted as text before their values
                            // are written.
                            excelView.setCellFormatText(mRow, mCol);
                            excelView.setCellValue(mRow, mCol++, Convert.ToInt32(voucher["InvoiceID"]));

                            excelView.setCellFormatText(mRow, mCol);
                            excelView.setCellValue(mRow, mCol++, lResId > 0 ? lResId.ToString() : "");

                            // The debtor is written wrapped in literal double-quote characters, as
                            // are the text cells below it, and an empty debtor shows as Casual
                            // Sale.
                            excelView.setCellValue(mRow, mCol++, "\"" + getDebtor(voucher["Debtor"].ToString()) + "\"");

                            // GL Code, GL Description, Comments and Quantity stay empty on a
                            // summarised row; only tax and the two amounts carry the merged line
                            // totals.
                            excelView.setCellValue(mRow, mCol++, "");
                            excelView.setCellValue(mRow, mCol++, "");
                            excelView.setCellValue(mRow, mCol++, "");
                            excelView.setCellValue(mRow, mCol++, "");
                            excelView.setCellValue(mRow, mCol++, tax);
                            excelView.setCellValue(mRow, mCol++, excl);
                            excelView.setCellValue(mRow, mCol, total);

                            // The merged voucher total is added once, and break ends the line loop
                            // so the same voucher is not added again for its other lines.
                            grandTotal += total;
                            break;
                        }
                        else
                        {
                            // Detailed mode writes one row per line, using the same date rules as
                            // the summarised branch.
                            if (item["Created"] != null)
                            {
                                excelView.setCellValue(mRow, mCol++, pReportType == reportType.Summary ? Convert.ToDateTime(voucher["DueDate"]).ToString("dd/MM/yyyy") : Convert.ToDateTime(item["Created"]).ToString("dd/MM/yyyy"));

                                if (pReportType != reportType.Summary)
                                    excelView.setCellValue(mRow, mCol++, Convert.ToDateTime(item["Effective"]).ToString("dd/MM/yyyy"));
                            }
                            else
                            {
                                excelView.setCellValue(mRow, mCol++, Convert.ToDateTime(voucher["DueDate"]).ToString("dd/MM/yyyy"));

                                if (pReportType != reportType.Summary)
                                    mCol++;
                            }

                            excelView.setCellFormatText(mRow, mCol);
                            excelView.setCellValue(mRow, mCol++, Convert.ToInt32(voucher["InvoiceID"]));

                            excelView.setCellFormatText(mRow, mCol);
                            excelView.setCellValue(mRow, mCol++, lResId > 0 ? lResId.ToString() : "");

                            excelView.setCellValue(mRow, mCol++, "\"" + getDebtor(voucher["Debtor"].ToString()) + "\"");

                            // For export 1 the GL Code cell is left blank; later exports show the
                            // line's code.
                            excelView.setCellValue(mRow, mCol++, lCurrentExportID == 1 ? "" : "\"" + item["Code"]?.ToString() + "\"");
                            excelView.setCellValue(mRow, mCol++, "\"" + item["Description"]?.ToString() + "\"");
                            // Outside Summary the Comments column holds the line comment, blank
                            // for export 1. In Summary it holds the voucher Reference instead.
                            excelView.setCellValue(mRow, mCol++, pReportType != reportType.Summary ? (lCurrentExportID == 1 ? "" : "\"" + item["Comments"]?.ToString() + "\"") : "\"" + voucher["Reference"]?.ToString() + "\"");
                            // Quantity is written as an integer, while tax and amounts stay
                            // decimal.
                            excelView.setCellValue(mRow, mCol++, Convert.ToInt32(item["Quantity"]));
                            excelView.setCellValue(mRow, mCol++, Convert.ToDecimal(item["Tax"]));
                            excelView.setCellValue(mRow, mCol++, Convert.ToDecimal(item["Exclusive"]));
                            excelView.setCellValue(mRow, mCol, Convert.ToDecimal(item["Total"]));

                            // Every line's Total adds to the section sum; this branch skips no
                            // lines.
                            grandTotal += Convert.ToDecimal(item["Total"]);
                        }
                    }
                }

                // Retained Credits (Advance Deposits)
                folioNr = "";
                // The list is replaced before each new fetch rather than appended to, so sections
                // never see each other's rows.
                invoices = new List<JObject>();
                GarletorAccountingExports.RetainedCredits(false, ref invoices, lClosedExportID, pExportId, out folioNr, mSelectedAccountID);

                // Debtor names already written in summarised mode, so each name gets only one row.
                var printedOutDebtors = new List<String>();

                foreach (var voucher in invoices.Where(ip => mayShow(ip)))
                {
                    var lResId = Convert.ToInt32(voucher["ResID"]);

                    mCol = 1;
                    mRow++;

                    // Summarised retained credits are grouped by debtor name rather than by
                    // voucher.
                    if (lSummarise)
                    {
                        decimal tax = 0;
                        decimal excl = 0;
                        decimal total = 0;

                        var lDebtor = getDebtor(voucher["Debtor"].ToString());

                        // A later voucher for a name already written contributes nothing here,
                        // because its amounts were already included in the first row for that
                        // name.
                        if (printedOutDebtors.Contains(lDebtor))
                            continue;

                        printedOutDebtors.Add(lDebtor);

                        // The sum covers every shown retained credit for this debtor in the list,
                        // not just this voucher.
                        foreach (var line in invoices.Where(ip => mayShow(ip) && getDebtor(ip["Debtor"].ToString()) == lDebtor))
                        {
                            tax += Convert.ToDecimal(line["ReportTax"]);
                            // Exclusive is derived as ReportTotal minus ReportTax. Example:
                            // credits of 115 (tax 15) and 230 (tax 30) for one debtor give tax 45,
                            // excl 300 and total 345.
                            excl += Convert.ToDecimal(line["ReportTotal"]) - Convert.ToDecimal(line["ReportTax"]);
                            total += Convert.ToDecimal(line["ReportTotal"]);
                        }

                        // The dates, invoice number and folio on the grouped row come from the
                        // first shown voucher for that debtor. When DateCreated is missing, the
                        // voucher Date is used and the Effective slot is left empty.
                        if (voucher["DateCreated"] != null)
                        {
                            excelView.setCellValue(mRow, mCol++, pReportType == reportType.Summary ? Convert.ToDateTime(voucher["Date"]).ToString("dd/MM/yyyy") : Convert.ToDateTime(voucher["DateCreated"]).ToString("dd/MM/yyyy"));

                            if (pReportType != reportType.Summary)
                                excelView.setCellValue(mRow, mCol++, Convert.ToDateTime(voucher["DateEffective"]).ToString("dd/MM/yyyy"));
                        }
                        else
                        {
                            excelView.setCellValue(mRow, mCol++, Convert.ToDateTime(voucher["Date"]).ToString("dd/MM/yyyy"));

                            if (pReportType != reportType.Summary)
                                mCol++;
                        }

                        excelView.setCellFormatText(mRow, mCol);
                        excelView.setCellValue(mRow, mCol++, Convert.ToInt32(voucher["InvoiceID"]));

                        excelView.setCellFormatText(mRow, mCol);
                        excelView.setCellValue(mRow, mCol++, lResId > 0 ? lResId.ToString() : "");

                        // lDebtor has already passed through getDebtor, so it is written directly.
                        excelView.setCellValue(mRow, mCol++, "\"" + lDebtor + "\"");

                        excelView.setCellValue(mRow, mCol++, "");
                        excelView.setCellValue(mRow, mCol++, "");
                        excelView.setCellValue(mRow, mCol++, "");
                        excelView.setCellValue(mRow, mCol++, "");
                        excelView.setCellValue(mRow, mCol++, tax);
                        excelView.setCellValue(mRow, mCol++, excl);
                        excelView.setCellValue(mRow, mCol, total);

                        grandTotal += total;
                    }
                    else
                    {
                        // Detailed mode writes one row per retained credit voucher, reading fields
                        // from the voucher itself instead of from Lines.
                        if (voucher["DateCreated"] != null)
                        {
                            excelView.setCellValue(mRow, mCol++, pReportType == reportType.Summary ? Convert.ToDateTime(voucher["Date"]).ToString("dd/MM/yyyy") : Convert.ToDateTime(voucher["DateCreated"]).ToString("dd/MM/yyyy"));

                            if (pReportType != reportType.Summary)
                                excelView.setCellValue(mRow, mCol++, Convert.ToDateTime(voucher["DateEffective"]).ToString("dd/MM/yyyy"));
                        }
                        else
                        {
                            excelView.setCellValue(mRow, mCol++, Convert.ToDateTime(voucher["Date"]).ToString("dd/MM/yyyy"));

                            if (pReportType != reportType.Summary)
                                mCol++;
                        }

                        excelView.setCellFormatText(mRow, mCol);
                        excelView.setCellValue(mRow, mCol++, Convert.ToInt32(voucher["InvoiceID"]));

                        excelView.setCellFormatText(mRow, mCol);
                        excelView.setCellValue(mRow, mCol++, lResId > 0 ? lResId.ToString() : "");

                        excelView.setCellValue(mRow, mCol++, "\"" + getDebtor(voucher["Debtor"].ToString()) + "\"");

                        // Export 1 blanks the GL Code here as well, and its comment when the
                        // layout is not Summary.
                        excelView.setCellValue(mRow, mCol++, lCurrentExportID == 1 ? "" : "\"" + voucher["GLCode"]?.ToString() + "\"");
                        excelView.setCellValue(mRow, mCol++, "\"" + voucher["Description"]?.ToString() + "\"");
                        excelView.setCellValue(mRow, mCol++, pReportType != reportType.Summary ? (lCurrentExportID == 1 ? "" : "\"" + voucher["Comments"]?.ToString() + "\"") : "\"" + voucher["Reference"]?.ToString() + "\"");
                        excelView.setCellValue(mRow, mCol++, Convert.ToInt32(voucher["Qty"]));
                        excelView.setCellValue(mRow, mCol++, Convert.ToDecimal(voucher["ReportTax"]));
                        // Excl. is ReportTotal minus ReportTax, the same as in the summarised
                        // branch.
                        excelView.setCellValue(mRow, mCol++, Convert.ToDecimal(voucher["ReportTotal"]) - Convert.ToDecimal(voucher["ReportTax"]));
                        excelView.setCellValue(mRow, mCol, Convert.ToDecimal(voucher["ReportTotal"]));

                        grandTotal += Convert.ToDecimal(voucher["ReportTotal"]);
                    }
                }

                // The debtors total starts from invoices plus retained credits. Every later
                // section except supplier invoices adds its own sum into it.
                var lDebtorsTotal = grandTotal;

                // For the Total row, mCol still points at Amount (Incl.), so stepping back one
                // puts the label under Amount (Excl.) and the value under Amount (Incl.).
                mRow++;
                mCol--;
                excelView.setRowFontBold(mRow);
                excelView.setCellValue(mRow, mCol++, "Total");
                excelView.setCellValue(mRow, mCol, grandTotal);

                // Three row advances leave two empty rows between sections.
                mRow++;
                mRow++;
                mRow++;

                // Deposits Received

                invoices = new List<JObject>();
                // This single payment list feeds the deposit, other payment, refund, gratuity and
                // commission sections. It is not replaced until the allocated expenses fetch.
                GarletorAccountingExports.Payments(false, ref invoices, lClosedExportID, pExportId, out folioNr, mSelectedAccountID);

                // The deposit pass and the other pass split the payment rows between them by
                // reservation and effective date. Each adds its sum into lDebtorsTotal through the
                // ref argument and leaves mRow on its Total row.
                getPayments(true, ref mRow, ref mCol, excelView, invoices, ref lDebtorsTotal, pCloseDate);

                mRow++;
                mRow++;
                mRow++;

                // Other Payments

                getPayments(false, ref mRow, ref mCol, excelView, invoices, ref lDebtorsTotal, pCloseDate);

                mRow++;
                mRow++;
                mRow++;


                // Refunds
                mCol = 1;
                // Refunds use a fixed 12-column layout regardless of the invoice layout, with the
                // date columns in positions 1 and 2.
                excelView.setRowFontBold(mRow);
                excelView.setCellValue(mRow++, mCol, "Refunds");

                excelView.setRowFontBold(mRow);
                excelView.setColFormat(mCol, "dd/MM/yyyy");
                excelView.setCellValue(mRow, mCol++, "Created Date");

                excelView.setColFormat(mCol, "dd/MM/yyyy");
                excelView.setCellValue(mRow, mCol++, "Effective Date");

                excelView.setCellValue(mRow, mCol++, "Invoice Nr");
                excelView.setCellValue(mRow, mCol++, "Folio Nr");
                excelView.setCellValue(mRow, mCol++, "Debtor");
                excelView.setCellValue(mRow, mCol++, "GL Code");
                excelView.setCellValue(mRow, mCol++, "GL Description");
                excelView.setCellValue(mRow, mCol++, "Comments");

                excelView.setCellValue(mRow, mCol++, "Quantity");
                excelView.setCellValue(mRow, mCol++, "Tax");
                excelView.setCellValue(mRow, mCol++, "Amount (Excl.)");
                excelView.setCellValue(mRow, mCol, "Amount (Incl.)");

                // Payment type of the current row. The same variable is reused by the gratuity and
                // commission loops.
                int lPaymentTypeID = -1;
                grandTotal = 0;

                // Refund rows come from the same payment list as the two payment sections.
                foreach (var expense in invoices.Where(ip => mayShow(ip)))
                {
                    lPaymentTypeID = Convert.ToInt32(expense["PaymentTypeID"]);

                    // Only types that GarletorPaymentType reports as refunds are listed here.
                    if (!GarletorPaymentType.IsRefund(lPaymentTypeID))
                        continue;

                    if (lPaymentTypeID == 31)
                    { // Transfer Payment using "Payments" as Refund
                        // Type 31 rows are split by sign. A negative Total, shown as a positive
                        // amount, is a refund here, while getPayments keeps type 31 rows whose
                        // Total is zero or positive. Example: Total -200 shows 200 here, and Total
                        // 150 stays with payments.
                        if ((-1 * Convert.ToDecimal(expense["Total"])) <= 0)
                            continue;
                    }

                    mRow++;
                    mCol = 1;

                    var lResId = Convert.ToInt32(expense["ResID"]);

                    // Refund rows have no invoice number, so that cell is written empty but still
                    // formatted as text.
                    excelView.setCellValue(mRow, mCol++, Convert.ToDateTime(expense["DateCreated"]).ToString("dd/MM/yyyy"));
                    excelView.setCellValue(mRow, mCol++, Convert.ToDateTime(expense["DateEffective"]).ToString("dd/MM/yyyy"));

                    excelView.setCellFormatText(mRow, mCol);
                    excelView.setCellValue(mRow, mCol++, "");
                    excelView.setCellFormatText(mRow, mCol);
                    excelView.setCellValue(mRow, mCol++, lResId > 0 ? lResId.ToString() : "");

                    excelView.setCellValue(mRow, mCol++, "\"" + getDebtor(expense["Debtor"].ToString()) + "\"");

                    excelView.setCellValue(mRow, mCol++, "\"" + expense["GLCode"]?.ToString() + "\"");
                    excelView.setCellValue(mRow, mCol++, "\"" + expense["GLDesc"]?.ToString() + "\"");
                    excelView.setCellValue(mRow, mCol++, "\"" + expense["Reference"]?.ToString() + "\"");
                    excelView.setCellValue(mRow, mCol++, Convert.ToInt32(expense["Qty"]));
                    // Tax and Amount (Excl.) are left empty; only the inclusive amount is shown.
                    excelView.setCellValue(mRow, mCol++, "");
                    excelView.setCellValue(mRow, mCol++, "");
                    // Stored totals are negated for display, so a Total of -80 shows as 80 and
                    // adds 80 to the section sum.
                    excelView.setCellValue(mRow, mCol, -1 * Convert.ToDecimal(expense["Total"]));

                    grandTotal += (Convert.ToDecimal(expense["Total"]) * -1);
                }

                // Refunds add into the debtors total with the same negated sign.
                lDebtorsTotal += grandTotal;

                mRow++;
                // mCol rests on column 12 after either the header or a row, so the label goes in
                // column 11.
                mCol--;
                excelView.setRowFontBold(mRow);
                excelView.setCellValue(mRow, mCol++, "Total");
                excelView.setCellValue(mRow, mCol, grandTotal);

                mRow++;
                mRow++;
                mRow++;

                // Gratuity reuses the payment list and keeps only rows with no payment type.
                grandTotal = 0;

                var lExpenseTypeID = -1;
                // The gratuity heading is written lazily, only when the first matching row is
                // found.
                var lGratuityHeaderShown = false;

                foreach (var expense in invoices.Where(ip => mayShow(ip)))
                {
                    lExpenseTypeID = Convert.ToInt32(expense["ExpenseTypeID"]);

                    lPaymentTypeID = Convert.ToInt32(expense["PaymentTypeID"]);

                    if (lPaymentTypeID > 0) // Check if this is a payment expense
                        continue; // skip that expense

                    // Only ExpenseTypeID 17, 18 and 19 are listed under Gratuity Paid.
                    if ((lExpenseTypeID != 18) && (lExpenseTypeID != 19) && (lExpenseTypeID != 17))
                        continue;

                    // The heading and column headers take two rows starting at the current mRow,
                    // and the first data row follows after the next increment.
                    if (!lGratuityHeaderShown)
                    {
                        lGratuityHeaderShown = true;

                        //header
                        mCol = 1;
                        excelView.setRowFontBold(mRow);
                        excelView.setCellValue(mRow++, mCol, "Gratuity Paid");
                        excelView.setRowFontBold(mRow);
                        excelView.setColFormat(mCol, "dd/MM/yyyy");
                        excelView.setCellValue(mRow, mCol++, "Created Date");

                        excelView.setColFormat(mCol, "dd/MM/yyyy");
                        excelView.setCellValue(mRow, mCol++, "Effective Date");

                        excelView.setCellValue(mRow, mCol++, "Invoice Nr");
                        excelView.setCellValue(mRow, mCol++, "Folio Nr");
                        excelView.setCellValue(mRow, mCol++, "Debtor");
                        excelView.setCellValue(mRow, mCol++, "GL Code");
                        excelView.setCellValue(mRow, mCol++, "GL Description");
                        excelView.setCellValue(mRow, mCol++, "Comments");

                        excelView.setCellValue(mRow, mCol++, "Quantity");
                        excelView.setCellValue(mRow, mCol++, "Tax");
                        excelView.setCellValue(mRow, mCol++, "Amount (Excl.)");
                        excelView.setCellValue(mRow, mCol, "Amount (Incl.)");
                    }

                    mRow++;
                    mCol = 1;

                    var lResId = Convert.ToInt32(expense["ResID"]);

                    excelView.setCellValue(mRow, mCol++, Convert.ToDateTime(expense["DateCreated"]).ToString("dd/MM/yyyy"));
                    excelView.setCellValue(mRow, mCol++, Convert.ToDateTime(expense["DateEffective"]).ToString("dd/MM/yyyy"));

                    excelView.setCellFormatText(mRow, mCol);
                    excelView.setCellValue(mRow, mCol++, "");
                    excelView.setCellFormatText(mRow, mCol);
                    excelView.setCellValue(mRow, mCol++, lResId > 0 ? lResId.ToString() : "");

                    excelView.setCellValue(mRow, mCol++, "\"" + getDebtor(expense["Debtor"].ToString()) + "\"");

                    excelView.setCellValue(mRow, mCol++, "\"" + expense["GLCode"]?.ToString() + "\"");
                    excelView.setCellValue(mRow, mCol++, "\"" + expense["GLDesc"]?.ToString() + "\"");
                    excelView.setCellValue(mRow, mCol++, "\"" + expense["Reference"]?.ToString() + "\"");
                    excelView.setCellValue(mRow, mCol++, Convert.ToInt32(expense["Qty"]));
                    excelView.setCellValue(mRow, mCol++, "");
                    excelView.setCellValue(mRow, mCol++, "");
                    // Amounts are negated for display and in the sum, as with refunds.
                    excelView.setCellValue(mRow, mCol, -1 * Convert.ToDecimal(expense["Total"]));

                    grandTotal += (Convert.ToDecimal(expense["Total"]) * -1);
                }

                // When no gratuity row matched, no heading appears but this Total row of 0 is
                // still written. Its label lands in column 11, from the cursor the refund section
                // left behind.
                lDebtorsTotal += grandTotal;

                mRow++;
                mCol--;
                excelView.setRowFontBold(mRow);
                excelView.setCellValue(mRow, mCol++, "Total");
                excelView.setCellValue(mRow, mCol, grandTotal);

                mRow++;
                mRow++;
                mRow++;

                // Commission Paid

                mCol = 1;
                // Commission Paid always writes its heading, unlike the gratuity section.
                excelView.setRowFontBold(mRow);
                excelView.setCellValue(mRow++, mCol, "Commission Paid");

                excelView.setRowFontBold(mRow);
                excelView.setColFormat(mCol, "dd/MM/yyyy");
                excelView.setCellValue(mRow, mCol++, "Created Date");

                excelView.setColFormat(mCol, "dd/MM/yyyy");
                excelView.setCellValue(mRow, mCol++, "Effective Date");

                excelView.setCellValue(mRow, mCol++, "Invoice Nr");
                excelView.setCellValue(mRow, mCol++, "Folio Nr");
                excelView.setCellValue(mRow, mCol++, "Debtor");
                excelView.setCellValue(mRow, mCol++, "GL Code");
                excelView.setCellValue(mRow, mCol++, "GL Description");
                excelView.setCellValue(mRow, mCol++, "Comments");

                excelView.setCellValue(mRow, mCol++, "Quantity");
                excelView.setCellValue(mRow, mCol++, "Tax");
                excelView.setCellValue(mRow, mCol++, "Amount (Excl.)");
                excelView.setCellValue(mRow, mCol, "Amount (Incl.)");

                grandTotal = 0;

                foreach (var expense in invoices.Where(ip => mayShow(ip)))
                {
                    lExpenseTypeID = Convert.ToInt32(expense["ExpenseTypeID"]);

                    lPaymentTypeID = Convert.ToInt32(expense["PaymentTypeID"]);

                    if (lPaymentTypeID > 0) // Check if this is a payment expense
                        continue; // skip that expense

                    // Only ExpenseTypeID 6 rows without a payment type are listed here.
                    if (lExpenseTypeID != 6)
                        continue;

                    mRow++;
                    mCol = 1;

                    var lResId = Convert.ToInt32(expense["ResID"]);

                    excelView.setCellValue(mRow, mCol++, Convert.ToDateTime(expense["DateCreated"]).ToString("dd/MM/yyyy"));
                    excelView.setCellValue(mRow, mCol++, Convert.ToDateTime(expense["DateEffective"]).ToString("dd/MM/yyyy"));

                    excelView.setCellFormatText(mRow, mCol);
                    excelView.setCellValue(mRow, mCol++, "");
                    excelView.setCellFormatText(mRow, mCol);
                    excelView.setCellValue(mRow, mCol++, lResId > 0 ? lResId.ToString() : "");

                    excelView.setCellValue(mRow, mCol++, "\"" + getDebtor(expense["Debtor"].ToString()) + "\"");

                    excelView.setCellValue(mRow, mCol++, "\"" + expense["GLCode"]?.ToString() + "\"");
                    excelView.setCellValue(mRow, mCol++, "\"" + expense["GLDesc"]?.ToString() + "\"");
                    excelView.setCellValue(mRow, mCol++, "\"" + expense["Reference"]?.ToString() + "\"");
                    excelView.setCellValue(mRow, mCol++, Convert.ToInt32(expense["Qty"]));
                    excelView.setCellValue(mRow, mCol++, "");
                    excelView.setCellValue(mRow, mCol++, "");
                    excelView.setCellValue(mRow, mCol, -1 * Convert.ToDecimal(expense["Total"]));

                    grandTotal += (Convert.ToDecimal(expense["Total"]) * -1);
                }
                // Commission sums add into the debtors total.
                lDebtorsTotal += grandTotal;

                mRow++;
                mCol--;
                excelView.setRowFontBold(mRow);
                excelView.setCellValue(mRow, mCol++, "Total");
                excelView.setCellValue(mRow, mCol, grandTotal);

                mRow++;
                mRow++;
                mRow++;

                //Allocated Expenses
                mCol = 1;
                excelView.setRowFontBold(mRow);
                // Allocated expenses use a 7-column layout: date, invoice, folio, debtor, GL code,
                // GL description and inclusive amount.
                excelView.setCellValue(mRow++, mCol, "Allocated Expenses from previous closes");

                excelView.setRowFontBold(mRow);
                excelView.setColFormat(mCol, "dd/MM/yyyy");
                excelView.setCellValue(mRow, mCol++, "Created Date");

                excelView.setCellValue(mRow, mCol++, "Invoice Nr");
                excelView.setCellValue(mRow, mCol++, "Folio Nr");
                excelView.setCellValue(mRow, mCol++, "Debtor");
                excelView.setCellValue(mRow, mCol++, "GL Code");
                excelView.setCellValue(mRow, mCol++, "GL Description");
                excelView.setCellValue(mRow, mCol, "Amount (Incl.)");

                invoices = new List<JObject>();
                // Replaces the payment list. This section's totals are added as stored, not
                // negated.
                GarletorAccountingExports.ExpenseAllocations(false, ref invoices, lClosedExportID, pExportId, out folioNr, mSelectedAccountID);
                grandTotal = 0;

                foreach (var voucher in invoices.Where(ip => mayShow(ip)))
                {
                    var lResId = Convert.ToInt32(voucher["ResID"]);

                    mRow++;
                    mCol = 1;

                    // There is only one date column here, taken from the voucher Date.
                    excelView.setCellValue(mRow, mCol++, Convert.ToDateTime(voucher["Date"]).ToString("dd/MM/yyyy"));

                    excelView.setCellFormatText(mRow, mCol);
                    excelView.setCellValue(mRow, mCol++, Convert.ToInt32(voucher["InvoiceID"]));

                    excelView.setCellFormatText(mRow, mCol);
                    excelView.setCellValue(mRow, mCol++, lResId > 0 ? lResId.ToString() : "");

                    excelView.setCellValue(mRow, mCol++, "\"" + getDebtor(voucher["Debtor"].ToString()) + "\"");

                    // Export 1 blanks both the GL code and the GL description.
                    excelView.setCellValue(mRow, mCol++, lCurrentExportID == 1 ? "" : "\"" + voucher["GLCode"]?.ToString() + "\"");
                    excelView.setCellValue(mRow, mCol++, lCurrentExportID == 1 ? "" : "\"" + voucher["GLDesc"]?.ToString() + "\"");

                    excelView.setCellValue(mRow, mCol, Convert.ToDecimal(voucher["Total"]));

                    grandTotal += Convert.ToDecimal(voucher["Total"]);
                }

                lDebtorsTotal += grandTotal;

                mRow++;
                // mCol ends on column 7, so the Total label lands in column 6.
                mCol--;
                excelView.setRowFontBold(mRow);
                excelView.setCellValue(mRow, mCol++, "Total");
                excelView.setCellValue(mRow, mCol, grandTotal);


                // Six row advances leave five empty rows before Credit Notes, wider than the
                // two-row gap used elsewhere.
                mRow++;
                mRow++;
                mRow++;
                mRow++;
                mRow++;
                mRow++;

                // Credit Notes

                mCol = 1;
                excelView.setRowFontBold(mRow);
                excelView.setCellValue(mRow++, mCol, "Credit Notes");

                excelView.setRowFontBold(mRow);
                // Credit notes use the fixed 12-column layout even in Summary, where the Effective
                // Date cell is written empty.
                excelView.setColFormat(mCol, "dd/MM/yyyy");
                excelView.setCellValue(mRow, mCol++, "Created Date");

                excelView.setColFormat(mCol, "dd/MM/yyyy");
                excelView.setCellValue(mRow, mCol++, "Effective Date");

                excelView.setCellValue(mRow, mCol++, "Invoice Nr");
                excelView.setCellValue(mRow, mCol++, "Folio Nr");
                excelView.setCellValue(mRow, mCol++, "Debtor");
                excelView.setCellValue(mRow, mCol++, "GL Code");
                excelView.setCellValue(mRow, mCol++, "GL Description");
                excelView.setCellValue(mRow, mCol++, "Comments");

                excelView.setCellValue(mRow, mCol++, "Quantity");
                excelView.setCellValue(mRow, mCol++, "Tax");
                excelView.setCellValue(mRow, mCol++, "Amount (Excl.)");
                excelView.setCellValue(mRow, mCol, "Amount (Incl.)");

                invoices = new List<JObject>();

                // lCreds is a second list the fetch fills by ref; only invoices is read
                // afterwards.
                var lCreds = new List<JObject>();

                // As with invoiced sales, the flag after the lists is true outside Summary.
                GarletorAccountingExports.CreditNotes(false, ref invoices, ref lCreds, pReportType != reportType.Summary, lClosedExportID, pExportId, out folioNr, mSelectedAccountID);

                grandTotal = 0;

                foreach (var voucher in invoices.Where(ip => mayShow(ip)))
                {
                    // One row per credit note line; a note without lines writes nothing.
                    foreach (var item in voucher["Lines"])
                    {
                        var lResId = Convert.ToInt32(voucher["ResID"]);

                        mCol = 1;
                        mRow++;

                        // Summary shows the note's Date and an empty Effective cell, while other
                        // layouts show the line's Created and Effective dates.
                        excelView.setCellValue(mRow, mCol++, pReportType == reportType.Summary ? Convert.ToDateTime(voucher["Date"]).ToString("dd/MM/yyyy") : Convert.ToDateTime(item["Created"]).ToString("dd/MM/yyyy"));
                        excelView.setCellValue(mRow, mCol++, pReportType == reportType.Summary ? "" : Convert.ToDateTime(item["Effective"]).ToString("dd/MM/yyyy"));

                        excelView.setCellFormatText(mRow, mCol);
                        excelView.setCellValue(mRow, mCol++, Convert.ToInt32(voucher["InvoiceID"]));

                        excelView.setCellFormatText(mRow, mCol);
                        excelView.setCellValue(mRow, mCol++, lResId > 0 ? lResId.ToString() : "");

                        excelView.setCellValue(mRow, mCol++, "\"" + getDebtor(voucher["Debtor"].ToString()) + "\"");

                        // Unlike invoiced sales, the GL code and comments are shown for export 1
                        // too.
                        excelView.setCellValue(mRow, mCol++, "\"" + item["Code"]?.ToString() + "\"");
                        excelView.setCellValue(mRow, mCol++, "\"" + item["Description"]?.ToString() + "\"");
                        excelView.setCellValue(mRow, mCol++, "\"" + item["Comments"]?.ToString() + "\"");
                        excelView.setCellValue(mRow, mCol++, Convert.ToInt32(item["Quantity"]));
                        // Tax, exclusive and inclusive amounts are negated, so a line Total of 115
                        // appears as -115 and lowers the section sum.
                        excelView.setCellValue(mRow, mCol++, Convert.ToDecimal(item["Tax"]) * -1);
                        excelView.setCellValue(mRow, mCol++, Convert.ToDecimal(item["Exclusive"]) * -1);
                        excelView.setCellValue(mRow, mCol, Convert.ToDecimal(item["Total"]) * -1);

                        grandTotal += Convert.ToDecimal(item["Total"]) * -1;
                    }
                }

                // With positive line totals, the negated credit note sum reduces the debtors
                // total.
                lDebtorsTotal += grandTotal;

                mRow++;
                mCol--;
                excelView.setRowFontBold(mRow);
                excelView.setCellValue(mRow, mCol++, "Total");
                excelView.setCellValue(mRow, mCol, grandTotal);

                mRow++;
                mRow++;
                mRow++;

                // Supplier Invoices

                mCol = 1;
                // Supplier invoices are kept out of the debtors total and reported as a separate
                // figure at the end.
                excelView.setRowFontBold(mRow);
                excelView.setCellValue(mRow++, mCol, "Supplier Invoices");

                excelView.setRowFontBold(mRow);
                excelView.setColFormat(mCol, "dd/MM/yyyy");
                excelView.setCellValue(mRow, mCol++, "Created Date");

                // Column 3 has an empty header, which keeps Supplier Name in the Debtor column
                // position and the amounts in columns 9 to 11.
                excelView.setCellValue(mRow, mCol++, "Order Number");
                excelView.setCellValue(mRow, mCol++, "");
                excelView.setCellValue(mRow, mCol++, "Supplier Name");
                excelView.setCellValue(mRow, mCol++, "GL Code");
                excelView.setCellValue(mRow, mCol++, "GL Description");
                excelView.setCellValue(mRow, mCol++, "Comments");

                excelView.setCellValue(mRow, mCol++, "Quantity");
                excelView.setCellValue(mRow, mCol++, "Tax");
                excelView.setCellValue(mRow, mCol++, "Amount (Excl.)");
                excelView.setCellValue(mRow, mCol, "Amount (Incl.)");

                invoices = new List<JObject>();
                // Replaces the list with supplier invoices, filtered by mayShow as usual.
                GarletorAccountingExports.SupplierInvoices(false, ref invoices, lClosedExportID, pExportId, out folioNr, mSelectedAccountID);
                grandTotal = 0;

                foreach (var voucher in invoices.Where(ip => mayShow(ip)))
                {
                    mRow++;
                    mCol = 1;

                    // Each supplier invoice becomes one row holding the sums of its lines. A
                    // voucher with no lines still writes a row of zeros, because mRow has already
                    // advanced.
                    decimal lTotal = 0;
                    decimal lExc = 0;
                    decimal lTax = 0;

                    foreach (var item in voucher["Lines"])
                    {
                        lTotal += Convert.ToDecimal(item["Total"]);
                        lExc += Convert.ToDecimal(item["Exclusive"]);
                        lTax += Convert.ToDecimal(item["Tax"]);
                    }

                    excelView.setCellValue(mRow, mCol++, Convert.ToDateTime(voucher["Date"]).ToString("dd/MM/yyyy"));

                    excelView.setCellFormatText(mRow, mCol);
                    // The order number is written as quoted text in a text-formatted cell.
                    excelView.setCellValue(mRow, mCol++, "\"" + voucher["OrderNumber"]?.ToString() + "\"");

                    excelView.setCellFormatText(mRow, mCol);
                    excelView.setCellValue(mRow, mCol++, "");
                    excelView.setCellValue(mRow, mCol++, "\"" + voucher["SupplierName"]?.ToString() + "\"");

                    excelView.setCellValue(mRow, mCol++, "");
                    excelView.setCellValue(mRow, mCol++, "");
                    excelView.setCellValue(mRow, mCol++, "");
                    excelView.setCellValue(mRow, mCol++, "");
                    excelView.setCellValue(mRow, mCol++, lTax);
                    excelView.setCellValue(mRow, mCol++, lExc);
                    excelView.setCellValue(mRow, mCol, lTotal);

                    var lInvoiceTotal = lTotal;

                    // The invoice total adds to the supplier sum only.
                    grandTotal += lInvoiceTotal;
                }

                var lSupplierTotal = grandTotal;
                mRow++;
                // mCol is stepped back once and then held. So the Total label, Grand Total,
                // Closing Balance and Suppliers Total all sit in column 10, with their values in
                // column 11.
                mCol--;
                excelView.setRowFontBold(mRow);
                excelView.setCellValue(mRow, mCol, "Total");
                excelView.setCellValue(mRow, mCol + 1, grandTotal);

                mRow++;
                mRow++;
                mRow++;
                excelView.setRowFontBold(mRow);
                // Grand Total is the debtors total accumulated across all sections except supplier
                // invoices.
                excelView.setCellValue(mRow, mCol, "Grand Total");
                excelView.setCellValue(mRow++, mCol + 1, lDebtorsTotal);

                excelView.setRowFontBold(mRow);
                excelView.setCellValue(mRow, mCol, "Closing Balance");
                // Closing Balance adds the caller's opening balance. Example: opening 1000 and a
                // debtors total of 250 give 1250.
                excelView.setCellValue(mRow++, mCol + 1, lOpenBal + lDebtorsTotal);

                excelView.setRowFontBold(mRow);
                excelView.setCellValue(mRow, mCol, "Suppliers Total");
                excelView.setCellValue(mRow, mCol + 1, lSupplierTotal);

                // The sheet, header, labels and description are passed to FromExcelReport with
                // pCloseDate for both date arguments. The viewer model it returns is what the
                // caller receives.
                var lReportModel = new FromExcelReport(excelView, header, parameters, description, pCloseDate, pCloseDate, false);
                return lReportModel.GetReportViewer();
            }
            catch (Exception ex)
            {
                // Any failure in the try, including a missing or unconvertible JSON field,
                // surfaces as this exception with the cause kept as the inner exception.
                throw new Exception("Could not generate report", ex);
            }
        }

        /// <summary>
        /// Decides whether a fetched row is shown and counted. A true PostSupplierPayment hides it
        /// outright. Otherwise every row is shown when no account is selected (mSelectedAccountID
        /// zero or less), and when one is selected the row's AccID must match. A missing AccID
        /// counts as -1, so with account 42 selected a row without AccID is hidden.
        /// </summary>
        private bool mayShow(JObject pObj)
        {
            if (pObj["PostSupplierPayment"] != null)
            {
                if (Convert.ToBoolean(pObj["PostSupplierPayment"]))
                    return false;
            }

            var lAcc = -1;

            if (pObj["AccID"] != null)
                lAcc = Convert.ToInt32(pObj["AccID"]);

            if (mSelectedAccountID <= 0)
                return true;

            return mSelectedAccountID == lAcc;
        }

        /// <summary>
        /// Sums Tax, Exclusive and Total over every line of one voucher into the out values, giving
        /// three zeros for no lines. The summarised invoice branch uses it to collapse a voucher
        /// into one row.
        /// </summary>
        private void getOneLine(JToken pLines, out decimal tax, out decimal excl, out decimal total)
        {
            tax = 0;
            excl = 0;
            total = 0;

            foreach (var line in pLines)
            {
                tax = tax + Convert.ToDecimal(line["Tax"]);
                excl = excl + Convert.ToDecimal(line["Exclusive"]);
                total = total + Convert.ToDecimal(line["Total"]);
            }
        }
        
        /// <summary>
        /// Maps a null or empty debtor name to Casual Sale and returns any other name unchanged. It
        /// is applied wherever a debtor cell is written and to the retained-credit grouping key, so
        /// all nameless rows group together.
        /// </summary>
        private string getDebtor(string pDebtor)
        {
            if (string.IsNullOrEmpty(pDebtor))
                return "Casual Sale";

            return pDebtor;
        }

        /// <summary>
        /// Overload that builds an empty Debtor list, groups in All mode and drops the list when
        /// done. Callers get only the written rows, the cursor movement and the added total.
        /// </summary>
        private void getPayments(bool pIsDeposit, ref int pRow, ref int pCol, ClosedXML pExcelView, List<JObject> pObjList, ref decimal pAccGrandTotal, DateTime pCloseDate) 
        {
            var lDebtors = new List<Debtor>();

            getPayments(pIsDeposit, ref pRow, ref pCol, pExcelView, pObjList, ref pAccGrandTotal, ref lDebtors, debtorType.All, pCloseDate);
        }

        /// <summary>
        /// Writes one payment section and adds its sum into pAccGrandTotal. pIsDeposit chooses
        /// which half of the payment rows to list, leaving the other half for the call with the
        /// opposite flag. pRow and pCol are the caller's cursor by ref, so the caller continues
        /// from this section's Total row. With a null pExcelView nothing is written and the cursor
        /// is untouched, but filtering, totals and debtor grouping still run.
        /// </summary>
        private void getPayments(bool pIsDeposit, ref int pRow, ref int pCol, ClosedXML pExcelView, List<JObject> pObjList, ref decimal pAccGrandTotal, ref List<Debtor> pDebtors, debtorType pDebtorType, DateTime pCloseDate)
        {
            if (pExcelView != null)
            {
                pCol = 1;

                pExcelView.setRowFontBold(pRow);
                // 14-column layout: this section adds Bank Date and Invoice Date after the two
                // usual date columns.
                pExcelView.setCellValue(pRow++, pCol, (pIsDeposit ? "Deposit" : "Other") + " Payments Received");

                pExcelView.setRowFontBold(pRow);
                pExcelView.setColFormat(pCol, "dd/MM/yyyy");
                pExcelView.setCellValue(pRow, pCol++, "Created Date");

                pExcelView.setColFormat(pCol, "dd/MM/yyyy");
                pExcelView.setCellValue(pRow, pCol++, "Effective Date");

                pExcelView.setColFormat(pCol, "dd/MM/yyyy");
                pExcelView.setCellValue(pRow, pCol++, "Bank Date");

                pExcelView.setColFormat(pCol, "dd/MM/yyyy");
                pExcelView.setCellValue(pRow, pCol++, "Invoice Date");

                pExcelView.setCellValue(pRow, pCol++, "Invoice Nr");
                pExcelView.setCellValue(pRow, pCol++, "Folio Nr");
                pExcelView.setCellValue(pRow, pCol++, "Debtor");
                pExcelView.setCellValue(pRow, pCol++, "GL Code");
                pExcelView.setCellValue(pRow, pCol++, "GL Description");
                pExcelView.setCellValue(pRow, pCol++, "Comments");

                pExcelView.setCellValue(pRow, pCol++, "Quantity");
                pExcelView.setCellValue(pRow, pCol++, "Tax");
                pExcelView.setCellValue(pRow, pCol++, "Amount (Excl.)");
                pExcelView.setCellValue(pRow, pCol, "Amount (Incl.)");
            }

            // Section sum, added to pAccGrandTotal only after every row has been processed.
            var lGrandTotal = 0m;
            var lPaymentTypeID = -1;

            foreach (var payment in pObjList.Where(ip => mayShow(ip)))
            {
                lPaymentTypeID = Convert.ToInt32(payment["PaymentTypeID"]);

                // we are ignoring these as they are transfer payments so has nothing to do with an accrual accounting system
                if (lPaymentTypeID <= 0)
                    continue;

                // Refund types go to the Refunds section, except type 31, which the sign test
                // below decides.
                if (lPaymentTypeID != 31 && GarletorPaymentType.IsRefund(lPaymentTypeID))
                    continue;

                if (lPaymentTypeID == 31)
                { // Transfer Payment using "Payments" as Refund
                    // A type 31 row with a negative Total is left to the Refunds section; zero or
                    // positive totals are listed here.
                    if ((-1 * Convert.ToDecimal(payment["Total"])) > 0)
                        continue;
                }

                // The effective date is compared with pCloseDate to split deposits from other
                // payments.
                var lPaymentDate = Convert.ToDateTime(payment["DateEffective"]);

                var lResIDInternal = Convert.ToInt32(payment["ResID"]);

                // The two branches are exact complements. A row is a deposit only when ResID > 0
                // and its effective date is after pCloseDate, and it is an other payment in every
                // other case, so each row appears in exactly one of the two sections. Example:
                // ResID 12 paid after the close is a deposit, while ResID 12 paid on or before it,
                // or ResID 0 at any date, is an other payment.
                if (pIsDeposit)
                {
                    // a deposit must have a reservation id
                    if (lResIDInternal <= 0)
                        continue;

                    // only deposits paid after the close date are added
                    if (lPaymentDate <= Convert.ToDateTime(pCloseDate))
                        continue;
                }
                else
                {
                    // I cannot add other payments that has a reservation ID as its a deposit
                    if ((lResIDInternal > 0) && (lPaymentDate > Convert.ToDateTime(pCloseDate)))
                        continue;
                }

                // An InvoiceID of zero or less shows as an empty Invoice Nr.
                var lInvoiceID = Convert.ToInt32(payment["InvoiceID"]);

                if (pExcelView != null)
                {
                    // The row only advances when writing, so a null view leaves pRow where it was.
                    pRow += 1;
                    pCol = 1;

                    pExcelView.setCellValue(pRow, pCol++, Convert.ToDateTime(payment["DateCreated"]).ToString("dd/MM/yyyy"));
                    pExcelView.setCellValue(pRow, pCol++, Convert.ToDateTime(payment["DateEffective"]).ToString("dd/MM/yyyy"));
                    pExcelView.setCellValue(pRow, pCol++, Convert.ToDateTime(payment["BankDate"]).ToString("dd/MM/yyyy"));
                    // The Invoice Date column takes the IssueDateString token as given, unlike the
                    // three parsed date columns.
                    pExcelView.setCellValue(pRow, pCol++, payment["IssueDateString"]);

                    pExcelView.setCellFormatText(pRow, pCol);
                    pExcelView.setCellValue(pRow, pCol++, lInvoiceID > 0 ? lInvoiceID.ToString() : "");
                    pExcelView.setCellFormatText(pRow, pCol);
                    pExcelView.setCellValue(pRow, pCol++, lResIDInternal > 0 ? lResIDInternal.ToString() : "");

                    pExcelView.setCellValue(pRow, pCol++, "\"" + getDebtor(payment["Debtor"].ToString()) + "\"");

                    pExcelView.setCellValue(pRow, pCol++, "\"" + payment["GLCode"]?.ToString() + "\"");
                    pExcelView.setCellValue(pRow, pCol++, "\"" + payment["GLDesc"]?.ToString() + "\"");
                    pExcelView.setCellValue(pRow, pCol++, "\"" + payment["Reference"]?.ToString() + "\"");
                    // Quantity is written as the raw token here, not converted to an integer.
                    pExcelView.setCellValue(pRow, pCol++, payment["Qty"]);
                    pExcelView.setCellValue(pRow, pCol++, "");
                    pExcelView.setCellValue(pRow, pCol++, "");
                    // Payment totals are negated for display and for the sum, so a stored Total of
                    // -500 appears as 500.
                    pExcelView.setCellValue(pRow, pCol, (Convert.ToDecimal(payment["Total"]) * -1));
                }

                lGrandTotal += (Convert.ToDecimal(payment["Total"]) * -1);

                // Every listed payment also becomes a Debtor record with the same negated amount,
                // which addDebtor merges into pDebtors.
                var lDebtor = new Debtor();
                lDebtor.Balance = Convert.ToDecimal(payment["Total"]) * -1;

                lDebtor.Name = getDebtor(payment["Debtor"].ToString());
                lDebtor.ReservationID = Convert.ToInt32(payment["ResID"]);
                lDebtor.AccountID = Convert.ToInt32(payment["AccID"]);

                addDebtor(ref pDebtors, lDebtor, pDebtorType);
            }

            pAccGrandTotal += lGrandTotal;

            if (pExcelView != null)
            {
                pRow += 1;
                // pCol ends on column 14 after the header or a row, so the Total label goes in
                // column 13 and the value in column 14.
                pCol -= 1;

                pExcelView.setRowFontBold(pRow);
                pExcelView.setCellValue(pRow, pCol++, "Total");
                pExcelView.setCellValue(pRow, pCol, lGrandTotal);
            }
        }

        /// <summary>
        /// Merges one payment into the debtor list by key, adding its Balance to an existing entry
        /// or appending a new one. All mode renames nameless keys first, and Guests mode keeps only
        /// reservation payments without an account, each named with its reservation id. pDebtors is
        /// passed by ref so a null list can be replaced with a new one.
        /// </summary>
        private void addDebtor(ref List<Debtor> pDebtors, Debtor pDebtor, debtorType pDebtorType)
        {
            if(pDebtorType == debtorType.Guests)
            {
                // Guests mode drops account payments, and payments with no reservation, before
                // anything is added.
                if (pDebtor.AccountID > 0)
                    return;

                if (pDebtor.ReservationID <= 0)
                    return;
                   
                // Example: Casual Sale with reservation 15 becomes Casual Sale - 15.
                pDebtor.Name = pDebtor.Name + " - " + pDebtor.ReservationID.ToString();
            }
            else if(pDebtorType == debtorType.All)
            {
                // All mode names entries by ids, not by the incoming name. No account and no
                // reservation gives Casual Sales, a reservation without an account gives Guest
                // Control, and account payments keep their own name.
                if(pDebtor.AccountID <= 0 && pDebtor.ReservationID <= 0)
                    pDebtor.Name = "Casual Sales";
                else if (pDebtor.AccountID <= 0 && pDebtor.ReservationID > 0)
                    pDebtor.Name = "Guest Control";
            }

            // A null list is replaced, and the caller sees the new list through the ref parameter.
            if (pDebtors == null)
                pDebtors = new List<Debtor>();

            // The first entry is added without searching.
            if (pDebtors.Count <= 0)
            {
                pDebtors.Add(pDebtor);
                return;
            }

            var lExists = false;

            // I need to make sure all casual payments are grouped as one and On Account payments per account
            for (var i = 0; i < pDebtors.Count; i++)
            {
                // Match rules by key. Account payments match on AccountID. Reservation-only
                // payments match any Guest Control entry in All mode, or the same ReservationID in
                // Guests mode. Payments with neither match an entry that also has neither.
                if (pDebtor.AccountID > 0)
                {
                    if (pDebtors[i].AccountID != pDebtor.AccountID)
                        continue;
                }
                else if(pDebtor.ReservationID > 0)
                {
                    if(pDebtorType == debtorType.All)
                    {
                        if (pDebtors[i].Name != "Guest Control")
                            continue;
                    }
                    else
                    {
                        if (pDebtors[i].ReservationID != pDebtor.ReservationID)
                            continue;
                    }
                }
                else
                {
                    // A casual payment skips every entry tied to an account or a reservation, so
                    // all casual payments merge into one entry.
                    if (pDebtors[i].AccountID > 0 || pDebtors[i].ReservationID > 0)
                        continue;
                }
                
                // Only the first matching entry is updated. Reading the element, changing it and
                // storing it back keeps the update in the list whether Debtor is a class or a
                // struct. Example: in All mode, reservation payments of 100 and 50 give one Guest
                // Control entry of 150.
                var lDeb = pDebtors[i];

                lExists = true;

                lDeb.Balance = lDeb.Balance + pDebtor.Balance;

                pDebtors[i] = lDeb;

                break;
            }

            if (lExists)
                return;

            // When nothing matched, the payment starts a new entry.
            pDebtors.Add(pDebtor);
        }

    }
}
