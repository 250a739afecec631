/*
 * Builds an outstanding-debtors balance report for one closed accounting period and checks closed
 * periods against it. GetReport writes a two-column sheet (debtor, balance) through the excelView
 * cursor. It fills the sheet from getDebtors, which loads the period's exported tax invoices,
 * retained credits, payments, refunds, cost payments, expense allocations and credit notes.
 * getDebtors turns each of these into a signed Debtor amount and merges it into a list through
 * addDebtor. ReportType picks which sources are read and DebtorType picks how entries are grouped;
 * VerifyCloseAndPost calls GetReport per report type for each period and compares the out totals
 * with running totals from the export records.
 */
using ClosedXML.Excel;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Threading.Tasks;
using BelraBex;
using TorteBex.ReportConverter;
using Infrastructure.Common.Enums;
using Infrastructure.Common.Structs;
using Infrastructure.Common.Models;
using Newtonsoft.Json.Linq;

namespace TorteBex.Accounting_Close_and_Post
{
    public class DebtorsReports
    {
        /// <summary>
        /// Picks which export sources getDebtors reads. Charges reads tax invoices and retained
        /// credits, Payments reads deposit payments, other payments and refunds, Other reads cost
        /// payments, expense allocations and credit notes, and All reads every one of them.
        /// </summary>
        public enum ReportType
        {
            All = 0,
            Charges = 1,
            Payments = 2,
            Other = 3,
        }

        /// <summary>
        /// Sheet plus row and column cursor for the report being built. GetReport recreates the
        /// sheet and resets both cursors to 1 on each call, so one instance builds one report at a
        /// time.
        /// </summary>
        private ClosedXML excelView;
        private int mCol;
        private int mRow;

        /// <summary>
        /// Chooses the grouping in addDebtor. All folds reservation-only, casual and deposit
        /// amounts into control rows and keeps each account separate. Guests keeps only reservation
        /// entries without an account, one row per reservation.
        /// </summary>
        public enum DebtorType
        {
            All = 0,
            Guests = 1,
        }

        /// <summary>
        /// Walks every closed period in export-ID order and rebuilds each report type to compare it
        /// with running totals. Period 1 seeds the running totals from the reports themselves.
        /// Every later period adds its recorded Sales, Payments and Expenses to them. The walk
        /// stops at the first period where any comparison fails and returns false, so later
        /// periods are not checked; true means every period matched.
        /// </summary>
        public static async System.Threading.Tasks.Task<Boolean> VerifyCloseAndPost()
        {
            // Sorted by export ID because the running totals below carry from one period into the
            // next.
            var xList = (await GarletorAccountingExports.loadAccountsExported(-1)).OrderBy(C => C.AccountingExportID).ToList();
            Decimal chargesAmount = 0;
            Decimal paymentsAmount = 0;
            Decimal otherAmount = 0;
            foreach (AccountingExportData xData in xList)
            {
                // A new instance per period gives each report pass fresh sheet and cursor state.
                DebtorsReports xReport = new DebtorsReports();
                // For the first period the running totals are taken straight from the rebuilt
                // reports, so its charge, payment and other comparisons compare a report with the
                // same report.
                if (xData.AccountingExportID == 1)
                {
                    xReport.GetReport(DebtorType.All, false, xData.AccountingExportID, xData.DateClosed, ReportType.Charges, out chargesAmount);
                    xReport.GetReport(DebtorType.All, false, xData.AccountingExportID, xData.DateClosed, ReportType.Payments, out paymentsAmount);
                    xReport.GetReport(DebtorType.All, false, xData.AccountingExportID, xData.DateClosed, ReportType.Other, out otherAmount);
                }
                else
                {
                    // Example: if period 2 starts with running charges of 1,000 and its export
                    // record has Sales of 250, the period 2 charges report must total 1,250 within
                    // 0.2.
                    chargesAmount += xData.Sales;
                    paymentsAmount += xData.Payments;
                    otherAmount += xData.Expenses;
                }

                Decimal xChargesTotal;
                // The charges report is rebuilt for every period, including period 1, and only its
                // out total is used here.
                xReport.GetReport(DebtorType.All, false, xData.AccountingExportID, xData.DateClosed, ReportType.Charges, out xChargesTotal);
                if (!Compare(xChargesTotal, chargesAmount))
                {
                    return false;
                }

                Decimal xPaymentsTotal;
                xReport.GetReport(DebtorType.All, false, xData.AccountingExportID, xData.DateClosed, ReportType.Payments, out xPaymentsTotal);
                if (!Compare(xPaymentsTotal, paymentsAmount))
                {
                    return false;
                }

                Decimal xOtherTotal;
                xReport.GetReport(DebtorType.All, false, xData.AccountingExportID, xData.DateClosed, ReportType.Other, out xOtherTotal);
                // Besides the other-total check, the three report totals together must match the
                // period's recorded CloseBalance. For example, 1,250 + (-900) + (-50) = 300 must
                // be within 0.2 of CloseBalance.
                if (!Compare(xOtherTotal, otherAmount) || !Compare((xChargesTotal + xPaymentsTotal + xOtherTotal), xData.CloseBalance))
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// True when the two values differ by at most 0.2 either way, ends included. For example,
        /// 100.15 against 100.00 passes and 100.25 against 100.00 fails.
        /// </summary>
        private static Boolean Compare(Decimal pVal1, Decimal pVal2)
        {
            if ((pVal1 - pVal2) > (Decimal)0.2)
                return false;
            if ((pVal1 - pVal2) < (Decimal)(-0.2))
                return false;
            return true;
        }

        /// <summary>
        /// Convenience overload that builds the full report from every source and drops the
        /// computed total.
        /// </summary>
        public ReportModel GetReport(DebtorType pDebtorType, Boolean pExcludeDeposits, int pExportId, DateTime pCloseDate)
        {
            Decimal xTotal;
            return GetReport(pDebtorType, pExcludeDeposits, pExportId, pCloseDate, ReportType.All, out xTotal);
        }

        /// <summary>
        /// Builds the report sheet and sets total to the sum of every non-zero debtor balance
        /// written to it, which is also the value on the Total row. Any failure is wrapped in a new
        /// exception with the original as inner exception.
        /// </summary>
        public ReportModel GetReport(DebtorType pDebtorType, Boolean pExcludeDeposits, int pExportId, DateTime pCloseDate, ReportType pReportType, out Decimal total)
        {
            Boolean xHasNotices = false;
            total = 0;

            // The close date is replaced by its ToEndOfDay value before use. The period note, the
            // report dates and the deposit cut-off in getDebtors all see that value.
            pCloseDate = pCloseDate.ToEndOfDay();
            // .Result blocks this thread until the previous close date is loaded; that date is
            // used only in the period note.
            DateTime xPreviousExportDate = GarletorAccountingExports.GetPreviousExportCloseDate(pExportId).Result;
            String xReportName = "Outstanding Debtors"; // DebtorType.All
            if (pDebtorType == DebtorType.Guests) xReportName = "Outstanding Guest Debtors"; // DebtorType.Guests
            else if (pDebtorType == DebtorType.All) xReportName = "Outstanding Debtors";
            List<String> xNotes = new List<String>();
            xNotes.Add("This report displays all " + xReportName.ToLower() + " that appear on any of the selected and older closed periods");
            // Period 1 is described as everything up to the close date. Later periods start one
            // second after the previous close, so a previous close at 23:59:59 gives a start of
            // 00:00:00 the next day.
            xNotes.Add("Period Closed Off : " + (pExportId == 1 ? "Up until " + pCloseDate.ToString() : xPreviousExportDate.AddSeconds(1).ToString() + " to " + pCloseDate.ToString()));

            this.excelView = new ClosedXML(xReportName);
            this.mCol = 1;
            this.mRow = 1;
            Int32 xTotalRow = -1;

            try
            {
                // Row 1 is the bold header; column 1 holds debtor names and column 2
                // currency-formatted balances.
                excelView.setRowFontBold(mRow);

                excelView.setColWidth(mCol, 24);
                excelView.setColFontSize(mCol, 8);
                excelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Left);
                excelView.setCellValue(mRow, mCol++, "Debtor");

                excelView.setColWidth(mCol, 15);
                excelView.setColFontSize(mCol, 8);
                excelView.setColFormat(mCol, excelView.getCurrencyFormat());
                excelView.setColAlignment(mCol, XLDrawingHorizontalAlignment.Right);
                excelView.setCellValue(mRow, mCol++, "Balance");

                List<Debtor> xDebtors = new List<Debtor>();

                foreach (var xRow in getDebtors(pDebtorType, pExcludeDeposits, pExportId, pCloseDate, pReportType))
                {
                    // Debtors whose merged balance IsZero gives true get no row and add nothing to
                    // total.
                    if (!(GarletorCache.IsZero(xRow.Balance)))
                    {
                        mCol = 1;
                        mRow = mRow + 1;
                        // Remembers the first data row so the sort below starts under the header.
                        if (xTotalRow <= 0) xTotalRow = this.mRow;

                        excelView.setCellValue(mRow, mCol++, xRow.Name.Trim());
                        excelView.setCellValue(mRow, mCol++, xRow.Balance);

                        total += xRow.Balance;
                    }
                }

                // Last data row, captured before the cursor moves to the Total row so the sort
                // leaves the total out. If no rows were written it is still 1.
                Int32 xToRow = this.mRow;

                //Totals
                mRow = mRow + 1;
                mCol = 1;
                excelView.setRowFontBold(mRow);
                excelView.setCellValue(mRow, mCol++, "Total");
                excelView.setCellValue(mRow, mCol, total);

                // Sorting runs only when at least one debtor row exists. With none, the sheet
                // holds just the header and a zero Total row.
                if (xTotalRow > 0) excelView.Sort(xTotalRow, 1, xToRow, 2, 1);
                // The report's start and end dates are both the close date; the notes carry the
                // period description.
                var xReport = new FromExcelReport(this.excelView, xReportName, new List<String>(), xNotes, pCloseDate, pCloseDate, xHasNotices);
                return xReport.GetReportViewer();
            }
            catch(Exception exc)
            {
                throw new Exception("Could not generate report", exc);
            }
        }

        /// <summary>
        /// Collects signed amounts from the export sources chosen by pReportType and merges them
        /// through addDebtor into one list. Tax invoice totals keep their sign, while payments,
        /// refunds, cost payments and credit notes are negated, so a payment Total of 100 enters as
        /// -100. Retained credits and expense allocations keep the sign of their source value.
        /// </summary>
        private List<Debtor> getDebtors(DebtorType pDebtorType, Boolean pExcludeDeposits, int pExportId, DateTime pCloseDate, ReportType pReportType)
        {
            // Account filter passed to every export load. At its starting value of -1, mayShow
            // lets every payment through.
            int xAccountId = mSelectedAccountID;
            Int32 xExportId = Convert.ToInt32(pExportId);

            String xFilename = "";

            List<JObject> xObjList;
            Int32 xExpenseTypeID = -1;

            List<Debtor> xDebtors = new List<Debtor>();
            Debtor xDebtor;

            try
            {
                //TAX INVOICES
                if (pReportType == ReportType.All || pReportType == ReportType.Charges)
                {
                    xObjList = new List<JObject>();
                    // Each tax invoice becomes one debtor amount: the sum of its line totals from
                    // getOneLine, which leaves out deposit-flagged lines when pExcludeDeposits is
                    // set.
                    GarletorAccountingExports.TaxInvoices(false, ref xObjList, false, 1, xExportId, out xFilename, xAccountId);
                    foreach (JObject xProperty in xObjList)
                    {
                        Decimal xTax;
                        Decimal xExcl;
                        Decimal xTotal;
                        getOneLine(xProperty["Lines"], out xTax, out xExcl, out xTotal, pExcludeDeposits);
                        xDebtor = new Debtor()
                        {
                            Balance = xTotal,
                            Name = getDebtor(xProperty["Debtor"].ToString()),
                            ReservationID = Convert.ToInt32(xProperty["ResID"]),
                            AccountID = Convert.ToInt32(xProperty["AccID"]),
                        };

                        addDebtor(ref xDebtors, xDebtor, pDebtorType);
                    }

                    //RETAINED CREDITS
                    xFilename = "";
                    xObjList = new List<JObject>();
                    GarletorAccountingExports.RetainedCredits(false, ref xObjList, 1, xExportId, out xFilename, xAccountId);
                    foreach (JObject xProperty in xObjList)
                    {
                        // Because && binds tighter than ||, a credit counts as a deposit when its
                        // source transaction is flagged as one, or when its ReportTotal is
                        // negative and it takes effect after the close date. With pExcludeDeposits
                        // such credits are skipped; otherwise the flag sends them to the Deposit
                        // Control row in All mode.
                        Boolean xIsDeposit = xProperty["OrigTranIsDeposit"] != null && (Boolean)xProperty["OrigTranIsDeposit"] || Convert.ToDecimal(xProperty["ReportTotal"]) < 0 && Convert.ToDateTime(xProperty["DateEffective"]) > pCloseDate;
                        if (!(pExcludeDeposits && xIsDeposit))
                        {
                            xDebtor = new Debtor()
                            {
                                Name = getDebtor(xProperty["ReportDebtor"].ToString()), //Debtor
                                Balance = Convert.ToDecimal(xProperty["ReportTotal"]),
                                ReservationID = Convert.ToInt32(xProperty["ResID"]),
                                AccountID = Convert.ToInt32(xProperty["AccID"]),
                            };

                            addDebtor(ref xDebtors, xDebtor, pDebtorType, xIsDeposit);
                        }
                    }
                }

                {
                    //PAYMENTS
                    xFilename = "";
                    xObjList = new List<JObject>();
                    // Payments are loaded for Other as well, because the cost-payment loops below
                    // read this same list. For a Charges-only report no payments are loaded.
                    if (pReportType == ReportType.All || pReportType == ReportType.Payments || pReportType == ReportType.Other)
                        GarletorAccountingExports.Payments(false, ref xObjList, 1, xExportId, out xFilename, xAccountId);

                    if (pReportType == ReportType.All || pReportType == ReportType.Payments)
                    {
                        //Deposit
                        if (!pExcludeDeposits)
                        {
                            // getPayments splits deposit and other payments by reservation and
                            // effective date against the close date, so the two calls never take
                            // the same payment. With pExcludeDeposits only the non-deposit half is
                            // added.
                            getPayments(true, xObjList, ref xDebtors, pDebtorType, pCloseDate);

                        }

                        //Other Payments
                        getPayments(false, xObjList, ref xDebtors, pDebtorType, pCloseDate);

                        //REFUND PAYMENTS
                        foreach (var xProperty in xObjList)
                        {
                            // getPayments skips refunds, so they are added here as negated Totals.
                            // When deposits are excluded, refunds whose source transaction is
                            // flagged as a deposit are left out.
                            if (GarletorPaymentType.IsRefund(Convert.ToInt32(xProperty["PaymentTypeID"])))
                            {
                                if (!pExcludeDeposits || xProperty["OrigTranIsDeposit"] == null || !Convert.ToBoolean(xProperty["OrigTranIsDeposit"]))
                                {
                                    xDebtor = new Debtor()
                                    {
                                        Balance = Convert.ToDecimal(xProperty["Total"]) * -1,
                                        Name = getDebtor(xProperty["Debtor"].ToString()),
                                        ReservationID = Convert.ToInt32(xProperty["ResID"]),
                                        AccountID = Convert.ToInt32(xProperty["AccID"]),
                                    };

                                    addDebtor(ref xDebtors, xDebtor, pDebtorType);
                                }
                            }
                        }
                    }
                }

                {
                    if (pReportType == ReportType.All || pReportType == ReportType.Other)
                    {
                        //COST PAYMENTS
                        foreach (var xProperty in xObjList)
                        {
                            xExpenseTypeID = Convert.ToInt32(xProperty["ExpenseTypeID"]);
                            // Rows without a positive PaymentTypeID and with one of the listed
                            // expense type IDs count as cost payments and are negated like
                            // payments.
                            if (Convert.ToInt32(xProperty["PaymentTypeID"]) <= 0 && (xExpenseTypeID == 18 || xExpenseTypeID == 19 || xExpenseTypeID == 17))
                            {
                                xDebtor = new Debtor()
                                {
                                    Balance = Convert.ToDecimal(xProperty["Total"]) * -1,
                                    Name = getDebtor(xProperty["Debtor"].ToString()),
                                    ReservationID = Convert.ToInt32(xProperty["ResID"]),
                                    AccountID = Convert.ToInt32(xProperty["AccID"]),
                                };

                                addDebtor(ref xDebtors, xDebtor, pDebtorType);
                            }
                        }

                        //COST PAYMENTS
                        foreach (var xProperty in xObjList)
                        {
                            xExpenseTypeID = Convert.ToInt32(xProperty["ExpenseTypeID"]);
                            // A second pass picks expense type 6 with the same payment-type rule
                            // and the same sign.
                            if (Convert.ToInt32(xProperty["PaymentTypeID"]) <= 0 && (xExpenseTypeID == 6))
                            {
                                xDebtor = new Debtor()
                                {
                                    Balance = Convert.ToDecimal(xProperty["Total"]) * -1,
                                    Name = getDebtor(xProperty["Debtor"].ToString()),
                                    ReservationID = Convert.ToInt32(xProperty["ResID"]),
                                    AccountID = Convert.ToInt32(xProperty["AccID"]),
                                };

                                addDebtor(ref xDebtors, xDebtor, pDebtorType);
                            }
                        }

                        //EXPENSE ALLOCATIONS
                        xFilename = "";
                        // Reassigning the list here ends use of the payments list, so both
                        // cost-payment loops must stay above this line.
                        xObjList = new List<JObject>();
                        GarletorAccountingExports.ExpenseAllocations(false, ref xObjList, 1, xExportId, out xFilename, xAccountId);
                        foreach (var xProperty in xObjList)
                        {
                            xDebtor = new Debtor()
                            {
                                Balance = Convert.ToDecimal(xProperty["Total"]),
                                Name = getDebtor(xProperty["Debtor"].ToString()),
                                ReservationID = Convert.ToInt32(xProperty["ResID"]),
                                AccountID = Convert.ToInt32(xProperty["AccID"]),
                            };

                            addDebtor(ref xDebtors, xDebtor, pDebtorType);
                        }

                        //CREDIT NOTES
                        xFilename = "";
                        xObjList = new List<JObject>();
                        List<JObject> xObjGuestList = new List<JObject>();
                        // CreditNotes fills two lists. In the first, each line of a note becomes
                        // its own negated amount; in the guest list, each entry's Total is
                        // negated.
                        GarletorAccountingExports.CreditNotes(false, ref xObjList, ref xObjGuestList, false, 1, xExportId, out xFilename, xAccountId);
                        foreach (var lProperty in xObjList)
                        {
                            foreach (var lLine in lProperty["Lines"])
                            {
                                xDebtor = new Debtor()
                                {
                                    Balance = Convert.ToDecimal(lLine["Total"]) * -1,
                                    Name = getDebtor(lProperty["Debtor"].ToString()),
                                    ReservationID = Convert.ToInt32(lProperty["ResID"]),
                                    AccountID = Convert.ToInt32(lProperty["AccID"]),
                                };

                                addDebtor(ref xDebtors, xDebtor, pDebtorType);
                            }
                        }

                        foreach (var xProperty in xObjGuestList)
                        {
                            xDebtor = new Debtor()
                            {
                                Balance = Convert.ToDecimal(xProperty["Total"]) * -1,
                                Name = getDebtor(xProperty["Debtor"].ToString()),
                                ReservationID = Convert.ToInt32(xProperty["ResID"]),
                                AccountID = Convert.ToInt32(xProperty["AccID"]),
                            };

                            addDebtor(ref xDebtors, xDebtor, pDebtorType);
                        }
                    }
                }

                return xDebtors;
            }
            catch (Exception exc)
            {
                throw new Exception("Could not generate debtors", exc);
            }
        }

        /// <summary>
        /// Sums Tax, Exclusive and Total over every line. When pExcludeDeposits is true, a line is
        /// skipped only if its OrigTranIsDeposit flag is present and true. Example: lines of 100
        /// and a deposit-flagged 40 give a total of 140, or 100 with the exclusion on.
        /// </summary>
        private void getOneLine(JToken pLines, out Decimal tax, out Decimal excl, out Decimal total, Boolean pExcludeDeposits)
        {
            tax = 0; excl = 0; total = 0;
            foreach (var xProperty in pLines)
            {
                if (!pExcludeDeposits || xProperty["OrigTranIsDeposit"] == null || !Convert.ToBoolean(xProperty["OrigTranIsDeposit"]))
                {
                    tax += Convert.ToDecimal(xProperty["Tax"]);
                    excl += Convert.ToDecimal(xProperty["Exclusive"]);
                    total += Convert.ToDecimal(xProperty["Total"]);
                }
            }
        }

        /// <summary>
        /// Empty debtor text is shown as Casual Sale.
        /// </summary>
        private String getDebtor(String pDebtor)
        {
            if (String.IsNullOrEmpty(pDebtor))
                return "Casual Sale";
            return pDebtor;
        }

        /// <summary>
        /// Account filter for the export loads and for mayShow. A value of zero or less means
        /// mayShow filters nothing.
        /// </summary>
        private Int32 mSelectedAccountID = -1;

        /// <summary>
        /// Renames pDebtor according to pDebtorType, then either adds its Balance to the first
        /// matching entry or appends it. Matching is checked in this order: deposits join the
        /// Deposit Control row, and entries with an account join the row with the same AccountID.
        /// Reservation-only entries join Guest Control in All mode or the same ReservationID in
        /// Guests mode. Entries with neither join the first row that has no account, no reservation
        /// and a name other than Deposit Control.
        /// </summary>
        private void addDebtor(ref List<Debtor> pDebtors, Debtor pDebtor, DebtorType pDebtorType, Boolean pIsDeposit = false)
        {
            if (pDebtorType == DebtorType.Guests)
            {
                // Guests mode drops any entry with an account or without a reservation, then
                // labels the rest with their reservation number, for example "Name - 42".
                if (pDebtor.AccountID > 0 || pDebtor.ReservationID <= 0)
                    return;
                pDebtor.Name = pDebtor.Name + " - " + pDebtor.ReservationID.ToString();
            }
            else if (pDebtorType == DebtorType.All)
            {
                if (pIsDeposit)
                {
                    // Deposit entries get IDs of -1, so they never match by account or reservation
                    // and are found by name only.
                    pDebtor.Name = "Deposit Control";
                    pDebtor.AccountID = -1;
                    pDebtor.ReservationID = -1;
                }
                else if (pDebtor.AccountID <= 0 && pDebtor.ReservationID <= 0)
                {
                    // Example: two casual amounts of 50 and 30 end up as one Casual Sales row of
                    // 80.
                    pDebtor.Name = "Casual Sales";
                }
                else if (pDebtor.AccountID <= 0 && pDebtor.ReservationID > 0)
                {
                    pDebtor.Name = "Guest Control";
                }
            }

            if (pDebtors == null)
                pDebtors = new List<Debtor>();

            // The first entry is added as it is; later ones go through the search below.
            if (pDebtors.Count <= 0)
            {
                pDebtors.Add(pDebtor);
                return;
            }

            Boolean xFound = false;
            Debtor xDebtor;
            for (int xLoop = 0; xLoop < pDebtors.Count; xLoop++)
            {
                if (pDebtorType == DebtorType.All && pIsDeposit)
                {
                    if (pDebtors[xLoop].Name != "Deposit Control")
                        continue;
                }
                else if (pDebtor.AccountID > 0)
                {
                    if (pDebtors[xLoop].AccountID != pDebtor.AccountID)
                        continue;
                }
                else if (pDebtor.ReservationID > 0)
                {
                    if (pDebtorType == DebtorType.All)
                    {
                        if (pDebtors[xLoop].Name != "Guest Control")
                            continue;
                    }
                    else
                    {
                        if (pDebtors[xLoop].ReservationID != pDebtor.ReservationID)
                            continue;
                    }
                }
                else if (!(pDebtors[xLoop].AccountID <= 0 && pDebtors[xLoop].ReservationID <= 0 && pDebtors[xLoop].Name != "Deposit Control"))
                    continue;

                // Reached only when the current row matches. Its balance absorbs the new amount
                // and is stored back at the same index.
                xDebtor = pDebtors[xLoop];
                xFound = true;
                xDebtor.Balance = xDebtor.Balance + pDebtor.Balance;
                pDebtors[xLoop] = xDebtor;
                break;
            }

            if (!xFound)
                pDebtors.Add(pDebtor);
        }

        /// <summary>
        /// Entry point used by getDebtors. It runs the payment pass with no sheet, so only the
        /// debtor list is updated and the row, column and grand-total counters are discarded.
        /// </summary>
        private void getPayments(Boolean pIsDeposit, List<JObject> pObjList, ref List<Debtor> pDebtors, DebtorType pDebtorType, DateTime pCloseDate)
        {
            Int32 xRow = 0;
            Int32 xCol = 0;
            Decimal xAccGrandTotal = 0;
            getPayments(pIsDeposit, ref xRow, ref xCol, null, pObjList, ref xAccGrandTotal, ref pDebtors, pDebtorType, pCloseDate);
        }

        /// <summary>
        /// With a sheet, it also writes a section of a bold title row, a bold column header row,
        /// one row per selected payment and a Total row. pAccGrandTotal gains this section's sum.
        /// Selection skips rows mayShow rejects, rows without a positive PaymentTypeID and refunds.
        /// It then keeps deposits (reservation set and effective after pCloseDate) or everything
        /// else, depending on pIsDeposit.
        /// </summary>
        private void getPayments(Boolean pIsDeposit, ref Int32 pRow, ref Int32 pCol, ClosedXML pExcelView, List<JObject> pObjList, ref Decimal pAccGrandTotal, ref List<Debtor> pDebtors, DebtorType pDebtorType, DateTime pCloseDate)
        {
            if (pExcelView != null)
            {
                pCol = 1;
                pExcelView.setRowFontBold(pRow);
                // pRow++ puts the column headers on the row after the title.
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

            int xInvoiceId;
            int xResId;
            Debtor xDebtor;

            Decimal xGrandTotal = 0;
            foreach (var xProperty in pObjList)
            {
                if (!mayShow(xProperty))
                    continue;

                if (Convert.ToInt32(xProperty["PaymentTypeID"]) <= 0 || GarletorPaymentType.IsRefund(Convert.ToInt32(xProperty["PaymentTypeID"])))
                {
                    continue;
                }

                DateTime xDateEffective = Convert.ToDateTime(xProperty["DateEffective"]);
                xResId = Convert.ToInt32(xProperty["ResID"]);
                if (pIsDeposit)
                {
                    // Example: a reservation payment effective two days after the close is a
                    // deposit. One effective before the close, or any payment without a
                    // reservation, falls to the other pass.
                    if (xResId <= 0 || xDateEffective <= Convert.ToDateTime(pCloseDate))
                        continue;
                }
                else
                {
                    if (xResId > 0 && xDateEffective > Convert.ToDateTime(pCloseDate))
                        continue;
                }

                xInvoiceId = Convert.ToInt32(xProperty["InvoiceID"]);

                if (pExcelView != null)
                {
                    pRow = pRow + 1;
                    pCol = 1;
                    pExcelView.setCellValue(pRow, pCol++, Convert.ToDateTime(xProperty["DateCreated"]).ToString("dd/MM/yyyy"));
                    pExcelView.setCellValue(pRow, pCol++, Convert.ToDateTime(xProperty["DateEffective"]).ToString("dd/MM/yyyy"));
                    pExcelView.setCellValue(pRow, pCol++, Convert.ToDateTime(xProperty["BankDate"]).ToString("dd/MM/yyyy"));
                    pExcelView.setCellValue(pRow, pCol++, xProperty["IssueDateString"]);
                    // Invoice and folio numbers are written as text, left empty when zero or less.
                    pExcelView.setCellFormatText(pRow, pCol);
                    pExcelView.setCellValue(pRow, pCol++, xInvoiceId > 0 ? xInvoiceId.ToString() : "");
                    pExcelView.setCellFormatText(pRow, pCol);
                    pExcelView.setCellValue(pRow, pCol++, xResId > 0 ? xResId.ToString() : "");
                    // Text fields are wrapped in double quotes before they are written.
                    pExcelView.setCellValue(pRow, pCol++, "\"" + getDebtor(xProperty["Debtor"].ToString()) + "\"");
                    pExcelView.setCellValue(pRow, pCol++, "\"" + xProperty["GLCode"] + "\"");
                    pExcelView.setCellValue(pRow, pCol++, "\"" + xProperty["GLDesc"] + "\"");
                    pExcelView.setCellValue(pRow, pCol++, "\"" + xProperty["Reference"] + "\"");
                    pExcelView.setCellValue(pRow, pCol++, xProperty["Qty"]);
                    pExcelView.setCellValue(pRow, pCol++, "");
                    pExcelView.setCellValue(pRow, pCol++, "");
                    // Tax and exclusive columns stay blank; the inclusive amount is the negated
                    // Total.
                    pExcelView.setCellValue(pRow, pCol, Convert.ToDecimal(xProperty["Total"]) * -1);
                }

                xGrandTotal += Convert.ToDecimal(xProperty["Total"]) * -1;



                xDebtor = new Debtor()
                {
                    Balance = Convert.ToDecimal(xProperty["Total"]) * -1,
                    Name = getDebtor(xProperty["Debtor"].ToString()),
                    ReservationID = Convert.ToInt32(xProperty["ResID"]),
                    AccountID = Convert.ToInt32(xProperty["AccID"]),
                };


                addDebtor(ref pDebtors, xDebtor, pDebtorType);
            }
            // Adds to the caller's running total even when no sheet is written.
            pAccGrandTotal += xGrandTotal;

            if (pExcelView != null)
            {
                pRow = pRow + 1;
                // After the header or row loop, pCol sits on the last column (14), so the Total
                // label goes in column 13 and the sum in column 14.
                pCol = pCol - 1;
                pExcelView.setRowFontBold(pRow);
                pExcelView.setCellValue(pRow, pCol++, "Total");
                pExcelView.setCellValue(pRow, pCol, xGrandTotal);
            }
        }

        /// <summary>
        /// Keeps a row when no account is selected (mSelectedAccountID zero or less). Otherwise it
        /// keeps only rows whose AccID equals the selected account, reading a missing AccID as -1.
        /// </summary>
        private Boolean mayShow(JObject pObj)
        {
            Int32 xAccountId = -1;
            if (pObj["AccID"] != null) xAccountId = Convert.ToInt32(pObj["AccID"]);

            if (mSelectedAccountID <= 0)
                return true;
            return mSelectedAccountID == xAccountId;
        }
    }
}
