/*
 * Builds the day-end trial balance for one reconciliation. It first prunes the transactions to
 * those tied to the given recon ID, then walks them section by section: sales and levies, expenses
 * and credit notes, deposits and other payments, and finally ledger movements. For each section it
 * appends display rows with figures per GL code and per tax rate, followed by section totals.
 * Amounts come from the class's filtering helpers (getProductTransactions, getLevyTransactions,
 * getExpenseTransactions, getPaymentTransactions), are summed by getBalances and are formatted by
 * formatStringForDayEnd. A handful of locals carry running totals from one section into the next
 * in a fixed order, so reordering sections changes every total that follows. The out flag reports
 * whether grand credits equal grand debits with the sign reversed, and the returned model carries
 * the rows, the heading labels and the pruned report data.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Infrastructure.Common.Models;
using Infrastructure.Common.Structs;
using Infrastructure.Common.Enums;
using Infrastructure.Common.Extensions;
using Newtonsoft.Json;

namespace BelraBex
{
    public partial class DayEndAnalysisClass
    {
        #region Report Section
        /// <summary>
        /// Returns the rows of the trial balance for reconciliation pReconID. depMovement,
        /// inhMovement and debMovement are ledger movements supplied by the caller; they only feed
        /// the Ledger Movement block and its totals, and are never derived from the transactions.
        /// AccountingType changes three things: ExternalAccountant drops the credit note section,
        /// flips the sign of flagged payment grosses, and makes the loop collect invoice IDs.
        /// pBalancing is true either when there is nothing to report or when the final credit and
        /// debit totals cancel.
        /// </summary>
        public static TrailBalanceModel TrailBalanceReport(AccountingExportStruct reportdata, int pReconID, ReportAccountingType AccountingType, decimal depMovement, decimal inhMovement, decimal debMovement, out bool pBalancing)
        {
            #region Declarations
            // Defaults to not balanced. Only the empty-input branch or the final grand total
            // comparison sets it to true.
            pBalancing = false;
            List<TrailBalanceRow> rows = new List<TrailBalanceRow>();
            TrailBalanceRow totalRow = new TrailBalanceRow();
            TrailBalanceLabel Label = new TrailBalanceLabel();
            // The slashes in a custom DateTime format are replaced by the current culture's date
            // separator, so the printed date can differ by machine even though the pattern is
            // fixed.
            Label.Date = reportdata.Balances.CloseDate.ToString("dd/MM/yyyy");
            // A recon ID of -2 is printed as "0" in the heading. Any other value, including other
            // negatives, is printed as it is.
            Label.CloseNumber = pReconID == -2 ? "0" : pReconID.ToString();
            #endregion
            try
            {
                // Entry guard. With no transactions at all, no rows are built, pBalancing becomes
                // true, and the model further down is returned with the "No data to display"
                // message.
                if (reportdata.Transactions != null && reportdata.Transactions.Count > 0)
                {
                    #region Declarations
                    decimal GrandBal = 0, GrandCred = 0, GrandDeb = 0, GrandCrd = 0;
                    List<double> TaxPercentagelist = new List<double>();
                    #region Invoice Ref - for legacy where same invoice is in 2 ledgers resulting in duplicate invoice ref"s - Speical exception that returns unique invoice ids - used by Pastel exports only
                    List<int> InvoiceIDList = new List<int>();

                    // Read once up front. In the shown code it is used only to replace the Debtor
                    // label on deposit rows.
                    var VenueInfo = GarletorCache.ActiveVenue;
                    #endregion
                    #endregion

                    #region Cleanup ExpenseTransactions (Invoice Deletion Case)
                    // Keeps only transactions whose ReconID or ReverseReconID equals pReconID.
                    // This prunes the list object held by reportdata in place, so the ReportData
                    // placed in the result carries the filtered list. If every transaction is
                    // removed, the sections below still render their headers, zero totals and
                    // ledger rows, because only the inner loops are guarded.
                    reportdata.Transactions.RemoveAll(T => T.ReconID != pReconID && T.ReverseReconID != pReconID);
                    #endregion

                    // Checked again after pruning, since RemoveAll may have emptied the list.
                    if (reportdata.Transactions != null && reportdata.Transactions.Count > 0)
                    {
                        for (int i = 0; i < reportdata.Transactions.Count; i++)
                        {
                            // Collects each distinct tax rate in order of first appearance. For
                            // example, rates 15, 0, 15 give the list [15, 0]. Every GL code is
                            // then queried once per rate, so each code can produce one row per
                            // rate.
                            if (!TaxPercentagelist.Contains(reportdata.Transactions[i].TaxPercentage))
                                TaxPercentagelist.Add(reportdata.Transactions[i].TaxPercentage);

                            #region Invoice Ref - for legacy where same invoice is in 2 ledgers resulting in duplicate invoice ref"s - Speical exception that returns unique invoice ids - used by Pastel exports only
                            if (AccountingType == ReportAccountingType.ExternalAccountant)
                            {
                                if (reportdata.Transactions[i].InvoiceID > 0)
                                {
                                    if (!InvoiceIDList.Contains(reportdata.Transactions[i].InvoiceID))
                                        InvoiceIDList.Add(reportdata.Transactions[i].InvoiceID);
                                }
                            }
                            #endregion
                        }
                    }

                    // With no rates collected (all transactions pruned), a single 0 rate is added
                    // so the per-rate loops below still run once instead of being skipped.
                    if (TaxPercentagelist.Count <= 0)
                        TaxPercentagelist.Add(0);

                    List<TrailBalanceRow> SectionRow = new List<TrailBalanceRow>();
                    // Used as a staging buffer that is shared in turn by credit notes, deposits
                    // and other payments. Each section is appended to rows only if it holds more
                    // than its fixed header and total rows, and it is cleared before the next
                    // section reuses it. Skipping a Clear would leak rows into the next section.
                    List<TrailBalanceRow> CreditNoteSectionRow = new List<TrailBalanceRow>();

                    #region Sales
                    // Leading bold spacer row with an empty tag, so the report opens with a blank
                    // line before the Sales header.
                    totalRow = new TrailBalanceRow();
                    totalRow.GLCode = string.Empty;
                    TagStruct tConsolTag = new TagStruct();
                    totalRow.Tag = tConsolTag;
                    totalRow.FontBold = true;
                    rows.Add(totalRow);

                    // RowEnding and RowEndingCredit collect the gross and tax of sales, levies,
                    // expenses and credit notes for the Total Revenue and Totals rows. GrandCome
                    // adds the payment gross on top of that for the Grand Total's InclTax.
                    decimal RowEnding = 0, RowEndingCredit = 0, GrandCome = 0;

                    // On header and total rows the tag's GLCode holds the section label, not a
                    // ledger code. Only data rows carry a real GL code in their tag.
                    totalRow = new TrailBalanceRow();
                    totalRow.Debtor = "Sales";
                    TagStruct ttag = new TagStruct();
                    ttag.GLCode = "Sales";
                    totalRow.Tag = ttag;
                    totalRow.FontBold = true;
                    rows.Add(totalRow);

                    // currentAccounts makes sure each GL code is handled once per section.
                    // compareCurrentNet, compareCurrentTax and compareCurrentGross collect a
                    // section's gross, tax and payment gross for its Total row.
                    List<string> currentAccounts = new List<string>();
                    decimal compareCurrentNet = 0;
                    decimal compareCurrentTax = 0;
                    decimal compareCurrentGross = 0;
                    if (reportdata.Transactions != null && reportdata.Transactions.Count > 0)
                    {
                        for (int i = 0; i < reportdata.Transactions.Count; i++)
                        {
                            // A GL code is processed only at its first occurrence. The helper then
                            // re-scans all transactions for that code, so later transactions with
                            // the same code add nothing here. Row order follows the order in which
                            // codes first appear.
                            if (!currentAccounts.Contains(reportdata.Transactions[i].GLCode))
                            {
                                currentAccounts.Add(reportdata.Transactions[i].GLCode);
                                // One balance query per tax rate for this code. Rates that have no
                                // matching transactions yield all-zero balances and are dropped by
                                // the test below.
                                for (int j = 0; j < TaxPercentagelist.Count; j++)
                                {
                                    decimal percentageBal, percentageBalCredit, debitBal, creditBal;

                                    // Note the out order: creditBal comes before debitBal.
                                    // percentageBal is used as the tax-inclusive gross and
                                    // percentageBalCredit as the tax portion.
                                    getBalances(getProductTransactions(reportdata.Transactions[i].GLCode, TaxPercentagelist[j], reportdata, pReconID), out percentageBal, out percentageBalCredit, out creditBal, out debitBal);

                                    // A row is emitted when the gross or either trial balance side
                                    // is non-zero. A combination whose only non-zero figure is tax
                                    // produces no row, and its tax is not added to the totals.
                                    if (percentageBal != 0 || debitBal != 0 || creditBal != 0)
                                    {
                                        // These accumulators are not reset before Levies, so the
                                        // Total row after the Levies loop covers Sales and Levies
                                        // together.
                                        compareCurrentNet += percentageBal;
                                        compareCurrentTax += percentageBalCredit;

                                        totalRow = new TrailBalanceRow();
                                        // Data rows show the report's Debtor from Balances, while
                                        // header and total rows show their section label in this
                                        // column.
                                        totalRow.Debtor = reportdata.Balances.Debtor;
                                        var ftag = new TagStruct();
                                        // The tag records the GL code and tax rate this row was
                                        // computed for. ExcludeOthers is set on sales, levy and
                                        // expense rows, but not on credit note rows.
                                        ftag.TaxPercentage = TaxPercentagelist[j];
                                        ftag.ExcludeOthers = true;
                                        ftag.IsExpense = false;
                                        ftag.GLCode = reportdata.Transactions[i].GLCode;
                                        totalRow.Tag = ftag;
                                        totalRow.FontBold = false;
                                        totalRow.GLCode = reportdata.Transactions[i].GLCode;
                                        totalRow.GLDescription = reportdata.Transactions[i].GLDescription;
                                        totalRow.Folio = string.Empty;
                                        totalRow.EffectiveDate = string.Empty;
                                        totalRow.BankDate = string.Empty;
                                        totalRow.CaptureDate = string.Empty;
                                        // Excluding-tax amount is derived as gross minus tax. For
                                        // example, a gross of 115 with tax of 15 shows ExclTax
                                        // 100, Tax 15 and InclTax 115.
                                        totalRow.ExclTax = formatStringForDayEnd(percentageBal - percentageBalCredit);
                                        totalRow.Tax = formatStringForDayEnd(percentageBalCredit);
                                        totalRow.InclTax = formatStringForDayEnd(percentageBal);
                                        // The rate is stored as a double on the transaction.
                                        // Convert.ToDecimal throws OverflowException for NaN,
                                        // infinity, or values outside the decimal range.
                                        totalRow.TaxPercentage = formatStringForDayEnd(Convert.ToDecimal(TaxPercentagelist[j]));
                                        totalRow.TrailBalanceDR = formatStringForDayEnd(debitBal);
                                        totalRow.TrailBalanceCR = formatStringForDayEnd(creditBal);
                                        // GrandCred and GrandDeb keep summing across Sales and
                                        // Levies. They are rolled into GrandBal and GrandCrd and
                                        // reset only after the combined Total row.
                                        GrandCred += creditBal;
                                        GrandDeb += debitBal;
                                        rows.Add(totalRow);
                                    }
                                }
                            }
                        }
                    }

                    if (SectionRow.Count > 2)
                    {
                        for (int i = 0; i < SectionRow.Count; i++)
                        {
                            rows.Add(SectionRow[i]);
                        }
                    }
                    SectionRow.Clear();
                    #endregion

                    #region Levy
                    // The Levies header is always added, even when no levy rows follow it.
                    totalRow = new TrailBalanceRow();
                    totalRow.Debtor = "Levies";
                    TagStruct ltag = new TagStruct();
                    ltag.GLCode = "Levies";
                    totalRow.Tag = ltag;
                    totalRow.FontBold = true;
                    rows.Add(totalRow);

                    // A fresh set, so every GL code is considered again for levies even though
                    // Sales already visited it.
                    currentAccounts = new List<string>();
                    if (reportdata.Transactions != null && reportdata.Transactions.Count > 0)
                    {
                        for (int i = 0; i < reportdata.Transactions.Count; i++)
                        {
                            if (!currentAccounts.Contains(reportdata.Transactions[i].GLCode))
                            {
                                currentAccounts.Add(reportdata.Transactions[i].GLCode);
                                for (int j = 0; j < TaxPercentagelist.Count; j++)
                                {
                                    decimal percentageBal, percentageBalCredit, debitBal, creditBal;

                                    // Same per-code, per-rate pattern as Sales, but the
                                    // transactions are filtered by getLevyTransactions.
                                    getBalances(getLevyTransactions(reportdata.Transactions[i].GLCode, TaxPercentagelist[j], reportdata, pReconID), out percentageBal, out percentageBalCredit, out creditBal, out debitBal);

                                    // Unlike Sales and Expenses
                                    // (which also accept DR/CR-only rows), a levy row appears only
                                    // when the gross is non-zero. Any DR/CR values in a skipped
                                    // combination are not added to the totals.
                                    if (percentageBal != 0)
                                    {
                                        compareCurrentNet += percentageBal;
                                        compareCurrentTax += percentageBalCredit;


                                        totalRow = new TrailBalanceRow();
                                        totalRow.Debtor = reportdata.Balances.Debtor;
                                        var ftag = new TagStruct();
                                        ftag.TaxPercentage = TaxPercentagelist[j];
                                        ftag.GLCode = reportdata.Transactions[i].GLCode;
                                        ftag.ExcludeOthers = true;
                                        ftag.IsExpense = false;
                                        totalRow.Tag = ftag;
                                        totalRow.FontBold = false;
                                        totalRow.GLCode = reportdata.Transactions[i].GLCode;
                                        totalRow.GLDescription = reportdata.Transactions[i].GLDescription;
                                        totalRow.Folio = string.Empty;
                                        totalRow.EffectiveDate = string.Empty;
                                        totalRow.BankDate = string.Empty;
                                        totalRow.CaptureDate = string.Empty;
                                        totalRow.ExclTax = formatStringForDayEnd(percentageBal - percentageBalCredit);
                                        totalRow.Tax = formatStringForDayEnd(percentageBalCredit);
                                        totalRow.InclTax = formatStringForDayEnd(percentageBal);
                                        totalRow.TaxPercentage = formatStringForDayEnd(Convert.ToDecimal(TaxPercentagelist[j]));
                                        totalRow.TrailBalanceDR = formatStringForDayEnd(debitBal);
                                        totalRow.TrailBalanceCR = formatStringForDayEnd(creditBal);
                                        GrandCred += creditBal;
                                        GrandDeb += debitBal;
                                        rows.Add(totalRow);
                                    }
                                }
                            }
                        }
                    }

                    // Captures the combined Sales and Levies gross and tax into the revenue
                    // accumulators before the conditional block below resets compareCurrentNet and
                    // compareCurrentTax.
                    RowEnding += compareCurrentNet;
                    RowEndingCredit += compareCurrentTax;
                    if (SectionRow.Count > 1)
                    {
                        for (int i = 0; i < SectionRow.Count; i++)
                        {
                            rows.Add(SectionRow[i]);
                        }
                    }
                    SectionRow.Clear();

                    #endregion

                    // The combined Total row for Sales and Levies appears only when the gross or
                    // either trial balance side is non-zero. The accumulators are cleared only
                    // inside this block, and Expenses resets them again in any case.
                    if (compareCurrentNet != 0 || GrandDeb != 0 || GrandCred != 0)
                    {
                        #region Total
                        totalRow = new TrailBalanceRow();
                        totalRow.Debtor = "Total";
                        var ttag1 = new TagStruct();
                        ttag1.GLCode = "Total Sales";
                        totalRow.Tag = ttag1;
                        totalRow.FontBold = true;
                        totalRow.GLCode = string.Empty;
                        totalRow.GLDescription = string.Empty;
                        totalRow.Folio = string.Empty;
                        totalRow.EffectiveDate = string.Empty;
                        totalRow.BankDate = string.Empty;
                        totalRow.CaptureDate = string.Empty;
                        totalRow.ExclTax = formatStringForDayEnd(compareCurrentNet - compareCurrentTax);
                        totalRow.Tax = formatStringForDayEnd(compareCurrentTax);
                        totalRow.InclTax = formatStringForDayEnd(compareCurrentNet);
                        totalRow.TaxPercentage = string.Empty;
                        totalRow.TrailBalanceDR = formatStringForDayEnd(GrandDeb);
                        totalRow.TrailBalanceCR = formatStringForDayEnd(GrandCred);
                        rows.Add(totalRow);
                        compareCurrentNet = 0;
                        compareCurrentTax = 0;
                        #endregion
                    }

                    #region Totals
                    // GrandBal and GrandCrd are the report-wide debit and credit totals. GrandDeb
                    // and GrandCred are zeroed so Expenses starts its own section totals from
                    // zero.
                    GrandBal += GrandDeb;
                    GrandCrd += GrandCred;
                    GrandDeb = 0;
                    GrandCred = 0;

                    // Blank row
                    totalRow = new TrailBalanceRow();
                    totalRow.GLCode = string.Empty;
                    totalRow.FontBold = true;
                    rows.Add(totalRow);
                    #endregion

                    #region Expenses
                    // The Expenses header is added directly to rows and is always present,
                    // whatever follows it.
                    totalRow = new TrailBalanceRow();
                    totalRow.Debtor = "Expenses";
                    var ttag2 = new TagStruct();
                    ttag2.GLCode = "Expenses";
                    totalRow.Tag = ttag2;
                    totalRow.FontBold = true;
                    rows.Add(totalRow);

                    currentAccounts = new List<string>();
                    // Reset so the Total Expenses row covers only expenses and credit notes, not
                    // the sales figures already captured in RowEnding.
                    compareCurrentNet = 0;
                    compareCurrentTax = 0;
                    if (reportdata.Transactions != null && reportdata.Transactions.Count > 0)
                    {
                        for (int i = 0; i < reportdata.Transactions.Count; i++)
                        {
                            if (!currentAccounts.Contains(reportdata.Transactions[i].GLCode))
                            {
                                currentAccounts.Add(reportdata.Transactions[i].GLCode);
                                for (int j = 0; j < TaxPercentagelist.Count; j++)
                                {
                                    decimal percentageBal, percentageBalCredit, debitBal, creditBal;

                                    // Same per-code, per-rate pattern, with transactions filtered
                                    // by getExpenseTransactions.
                                    getBalances(getExpenseTransactions(reportdata.Transactions[i].GLCode, TaxPercentagelist[j], reportdata, pReconID), out percentageBal, out percentageBalCredit, out creditBal, out debitBal);

                                    if (percentageBal != 0 || debitBal != 0 || creditBal != 0)
                                    {
                                        compareCurrentNet += percentageBal;
                                        compareCurrentTax += percentageBalCredit;

                                        totalRow = new TrailBalanceRow();
                                        totalRow.Debtor = reportdata.Balances.Debtor;
                                        totalRow.FontBold = false;
                                        var ftag = new TagStruct();
                                        ftag.GLCode = reportdata.Transactions[i].GLCode;
                                        ftag.ExcludeOthers = true;
                                        // IsExpense is taken from the first transaction seen with
                                        // this GL code, not from every transaction summed into the
                                        // row.
                                        ftag.IsExpense = reportdata.Transactions[i].ExpenseTypeID > 0;
                                        ftag.TaxPercentage = TaxPercentagelist[j];
                                        totalRow.Tag = ftag;
                                        totalRow.GLCode = reportdata.Transactions[i].GLCode;
                                        totalRow.GLDescription = reportdata.Transactions[i].GLDescription;
                                        totalRow.Folio = string.Empty;
                                        totalRow.EffectiveDate = string.Empty;
                                        totalRow.BankDate = string.Empty;
                                        totalRow.CaptureDate = string.Empty;
                                        totalRow.ExclTax = formatStringForDayEnd(percentageBal - percentageBalCredit);
                                        totalRow.Tax = formatStringForDayEnd(percentageBalCredit);
                                        totalRow.InclTax = formatStringForDayEnd(percentageBal);
                                        totalRow.TaxPercentage = formatStringForDayEnd(Convert.ToDecimal(TaxPercentagelist[j]));
                                        totalRow.TrailBalanceDR = formatStringForDayEnd(debitBal);
                                        totalRow.TrailBalanceCR = formatStringForDayEnd(creditBal);
                                        // Expense debits and credits build on the zeroed section
                                        // totals. Credit notes below add to the same totals, so
                                        // both end up in Total Expenses.
                                        GrandDeb += debitBal;
                                        GrandCred += creditBal;
                                        rows.Add(totalRow);
                                    }
                                }
                            }
                        }
                    }
                    #endregion

                    #region Credit Notes
                    #region activeID
                    // For ExternalAccountant the whole credit note section is skipped, and its
                    // amounts are left out of Total Expenses, Total Revenue and the grand totals.
                    if (AccountingType != ReportAccountingType.ExternalAccountant)
                    {
                        totalRow = new TrailBalanceRow();
                        totalRow.Debtor = "C/N";
                        var ttag3 = new TagStruct();
                        ttag3.GLCode = "Credit Notes";
                        totalRow.Tag = ttag3;
                        totalRow.FontBold = true;
                        // The header is staged, not added to rows, so it appears only if at least
                        // one credit note row follows it.
                        CreditNoteSectionRow.Add(totalRow);

                        currentAccounts = new List<string>();
                        if (reportdata.Transactions != null && reportdata.Transactions.Count > 0)
                        {
                            for (int i = 0; i < reportdata.Transactions.Count; i++)
                            {
                                // Among the pruned transactions, only those booked in this recon
                                // or marked as reversals count here. A transaction kept only
                                // because its ReverseReconID matched, and which is not flagged
                                // IsReversal, is skipped.
                                if (reportdata.Transactions[i].ReconID == pReconID || reportdata.Transactions[i].IsReversal)
                                {
                                    // Only transactions with ExpenseTypeID 24 take part in this
                                    // section.
                                    if (reportdata.Transactions[i].ExpenseTypeID == 24)
                                    {
                                        // A GL code is registered only once a qualifying
                                        // transaction has been reached. A code that appears
                                        // earlier on a non-qualifying transaction does not block
                                        // it here.
                                        if (!currentAccounts.Contains(reportdata.Transactions[i].GLCode))
                                        {
                                            currentAccounts.Add(reportdata.Transactions[i].GLCode);
                                            for (int j = 0; j < TaxPercentagelist.Count; j++)
                                            {
                                                decimal percentageBal, percentageBalCredit, debitBal, creditBal;

                                                // This getBalances overload takes the GL code, rate,
                                                // two flags, the report data and the recon ID
                                                // directly, instead of a prefiltered transaction
                                                // list.
                                                getBalances(reportdata.Transactions[i].GLCode, TaxPercentagelist[j], out percentageBal, out percentageBalCredit, true, true, out creditBal, out debitBal, reportdata, pReconID);

                                                if (percentageBal != 0 || debitBal != 0 || creditBal != 0)
                                                {
                                                    // These add onto the expense accumulators instead of
                                                    // separate ones, which is why the Total Expenses row
                                                    // includes credit notes.
                                                    compareCurrentNet += percentageBal;
                                                    compareCurrentTax += percentageBalCredit;


                                                    totalRow = new TrailBalanceRow();
                                                    totalRow.Debtor = reportdata.Balances.Debtor;
                                                    totalRow.FontBold = false;
                                                    // The tag carries only the GL code and tax rate.
                                                    // ExcludeOthers and IsExpense keep their default
                                                    // values.
                                                    var ftag = new TagStruct();
                                                    ftag.GLCode = reportdata.Transactions[i].GLCode;
                                                    ftag.TaxPercentage = TaxPercentagelist[j];
                                                    totalRow.Tag = ftag;
                                                    totalRow.GLCode = reportdata.Transactions[i].GLCode;
                                                    totalRow.GLDescription = reportdata.Transactions[i].GLDescription;
                                                    totalRow.Folio = string.Empty;
                                                    totalRow.EffectiveDate = string.Empty;
                                                    totalRow.BankDate = string.Empty;
                                                    totalRow.CaptureDate = string.Empty;
                                                    totalRow.ExclTax = formatStringForDayEnd(percentageBal - percentageBalCredit);
                                                    totalRow.Tax = formatStringForDayEnd(percentageBalCredit);
                                                    totalRow.InclTax = formatStringForDayEnd(percentageBal);
                                                    totalRow.TaxPercentage = formatStringForDayEnd(Convert.ToDecimal(TaxPercentagelist[j]));
                                                    totalRow.TrailBalanceDR = formatStringForDayEnd(debitBal);
                                                    totalRow.TrailBalanceCR = formatStringForDayEnd(creditBal);
                                                    GrandDeb += debitBal;
                                                    GrandCred += creditBal;
                                                    CreditNoteSectionRow.Add(totalRow);
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                        }

                        // Count > 1 means the header plus at least one data row. A header with
                        // nothing under it is discarded.
                        if (CreditNoteSectionRow.Count > 1)
                        {
                            for (int i = 0; i < CreditNoteSectionRow.Count; i++)
                            {
                                rows.Add(CreditNoteSectionRow[i]);
                            }
                        }
                        // Cleared so the deposit section starts with an empty buffer. In the
                        // ExternalAccountant path nothing was staged, so the buffer is already
                        // empty.
                        CreditNoteSectionRow.Clear();
                    }
                    #endregion

                    if (SectionRow.Count > 2)
                    {
                        for (int i = 0; i < SectionRow.Count; i++)
                        {
                            rows.Add(SectionRow[i]);
                        }
                    }
                    SectionRow.Clear();
                    #endregion

                    // RowEnding now holds the gross of Sales, Levies, Expenses and credit notes.
                    // It stays unchanged until the Ledger Movement block, so the Totals row reuses
                    // these figures.
                    RowEnding += compareCurrentNet;
                    RowEndingCredit += compareCurrentTax;

                    #region Total Exp
                    // Like the Sales total, this row is omitted when the gross and both trial
                    // balance sides are all zero.
                    if (compareCurrentNet != 0 || GrandDeb != 0 || GrandCred != 0)
                    {
                        totalRow = new TrailBalanceRow();
                        totalRow.Debtor = "Total";
                        var ttag4 = new TagStruct();
                        ttag4.GLCode = "Total Expenses";
                        totalRow.Tag = ttag4;
                        totalRow.FontBold = true;
                        totalRow.GLCode = string.Empty;
                        totalRow.GLDescription = string.Empty;
                        totalRow.Folio = string.Empty;
                        totalRow.EffectiveDate = string.Empty;
                        totalRow.BankDate = string.Empty;
                        totalRow.CaptureDate = string.Empty;
                        totalRow.ExclTax = formatStringForDayEnd(compareCurrentNet - compareCurrentTax);
                        totalRow.Tax = formatStringForDayEnd(compareCurrentTax);
                        totalRow.InclTax = formatStringForDayEnd(compareCurrentNet);
                        totalRow.TaxPercentage = string.Empty;
                        totalRow.TrailBalanceDR = formatStringForDayEnd(GrandDeb);
                        totalRow.TrailBalanceCR = formatStringForDayEnd(GrandCred);
                        rows.Add(totalRow);
                    }
                    #endregion

                    // Expense and credit note debits and credits are rolled into the report
                    // totals, then zeroed for the payment sections.
                    GrandBal += GrandDeb;
                    GrandCrd += GrandCred;
                    GrandDeb = 0;
                    GrandCred = 0;

                    // Blank row
                    totalRow = new TrailBalanceRow();
                    totalRow.GLCode = string.Empty;
                    totalRow.FontBold = true;
                    rows.Add(totalRow);

                    #region Total Revenue
                    // Always emitted. It shows the combined gross and tax of the revenue and
                    // expense sections, while DR and CR show the cumulative GrandBal and GrandCrd.
                    // For example, sales DR 0 / CR 500 and expenses DR -200 / CR 0 give DR -200
                    // and CR 500.
                    var ttag18 = new TagStruct();
                    ttag18.GLCode = "Total Revenue";
                    totalRow = new TrailBalanceRow();
                    totalRow.Debtor = "Total Revenue";
                    totalRow.Tag = ttag18;
                    totalRow.FontBold = true;
                    totalRow.GLCode = string.Empty;
                    totalRow.GLDescription = string.Empty;
                    totalRow.Folio = string.Empty;
                    totalRow.EffectiveDate = string.Empty;
                    totalRow.BankDate = string.Empty;
                    totalRow.CaptureDate = string.Empty;
                    totalRow.ExclTax = formatStringForDayEnd(RowEnding - RowEndingCredit);
                    totalRow.Tax = formatStringForDayEnd(RowEndingCredit);
                    totalRow.InclTax = formatStringForDayEnd(RowEnding);
                    totalRow.TaxPercentage = string.Empty;
                    totalRow.TrailBalanceDR = formatStringForDayEnd(GrandBal);
                    totalRow.TrailBalanceCR = formatStringForDayEnd(GrandCrd);
                    rows.Add(totalRow);
                    #endregion

                    // Starts the Grand Total's InclTax with the combined revenue and expense
                    // gross. The payment gross is added later.
                    GrandCome += RowEnding;

                    #region spacer
                    totalRow = new TrailBalanceRow();
                    totalRow.GLCode = string.Empty;
                    totalRow.FontBold = true;
                    rows.Add(totalRow);
                    #endregion

                    #region Payments & Income
                    // tempGrandDeb and tempGrandCred sum the deposit and other payment totals for
                    // the Total Payments row. PaymentTotal sums their possibly sign-adjusted gross
                    // for GrandCome.
                    decimal tempGrandCred = 0;
                    decimal tempGrandDeb = 0;
                    decimal PaymentTotal = 0;


                    // The Payments header goes straight into rows and is always shown, even when
                    // both payment subsections are hidden.
                    totalRow = new TrailBalanceRow();
                    totalRow.FontBold = true;
                    totalRow.Debtor = "Payments";
                    var ttag5 = new TagStruct();
                    ttag5.GLCode = "Payments";
                    totalRow.Tag = ttag5;
                    rows.Add(totalRow);

                    // The Deposits header is staged in the shared buffer and appears only if the
                    // section has data rows.
                    totalRow = new TrailBalanceRow();
                    totalRow.Debtor = "Deposits";
                    var ttag6 = new TagStruct();
                    ttag6.GLCode = "Deposits Received";
                    totalRow.Tag = ttag6;
                    totalRow.FontBold = true;
                    CreditNoteSectionRow.Add(totalRow);

                    currentAccounts = new List<string>();
                    compareCurrentNet = 0;
                    compareCurrentTax = 0;
                    compareCurrentGross = 0;
                    if (reportdata.Transactions != null && reportdata.Transactions.Count > 0)
                    {
                        for (int i = 0; i < reportdata.Transactions.Count; i++)
                        {
                            // Deposits consider every GL code in the pruned list. Other Payments,
                            // by contrast, only considers transactions with a positive
                            // PaymentTypeID.
                            if (!currentAccounts.Contains(reportdata.Transactions[i].GLCode))
                            {
                                // The deposit rows' Debtor label is replaced by the venue's
                                // PastelGLDepositCode when the venue is cached and that code is
                                // non-empty; otherwise the report Debtor is used.
                                string DepositDebtor = reportdata.Balances.Debtor;
                                if (VenueInfo != null && !string.IsNullOrEmpty(VenueInfo.PastelGLDepositCode))
                                    DepositDebtor = VenueInfo.PastelGLDepositCode;

                                currentAccounts.Add(reportdata.Transactions[i].GLCode);
                                decimal percentageBal, percentageBalCredit, debitBal, creditBal;

                                // getPaymentTransactions is called with true and an empty
                                // key/value pair of (0, 0), which separates this call from the
                                // Other Payments call that passes false. Tax rate is not part of
                                // the filter, so there is one row per GL code.
                                getBalances(getPaymentTransactions(reportdata.Transactions[i].GLCode, true, new KeyValuePair<int, double>(0, 0), reportdata, pReconID), out percentageBal, out percentageBalCredit, out creditBal, out debitBal);

                                if (percentageBal != 0 || debitBal != 0 || creditBal != 0)
                                {
                                    // For ExternalAccountant the gross is negated when the first
                                    // transaction with this GL code has AdjustNegativeAmount. This
                                    // changes only PaymentTotal and GrandCome; the DR and CR shown
                                    // and summed below are unchanged.
                                    if (AccountingType == ReportAccountingType.ExternalAccountant)
                                    {
                                        if (reportdata.Transactions[i].AdjustNegativeAmount)
                                        {
                                            percentageBal = percentageBal * -1;
                                        }
                                    }

                                    compareCurrentGross += percentageBal;


                                    totalRow = new TrailBalanceRow();
                                    totalRow.Debtor = DepositDebtor;
                                    totalRow.FontBold = false;
                                    var ftag = new TagStruct();
                                    ftag.GLCode = reportdata.Transactions[i].GLCode;
                                    ftag.IsDeposit = true;
                                    ftag.IsPayment = true;
                                    totalRow.Tag = ftag;
                                    totalRow.GLCode = reportdata.Transactions[i].GLCode;
                                    totalRow.GLDescription = reportdata.Transactions[i].GLDescription;
                                    totalRow.Folio = string.Empty;
                                    totalRow.EffectiveDate = string.Empty;
                                    totalRow.BankDate = string.Empty;
                                    totalRow.CaptureDate = string.Empty;
                                    // Payment rows leave the tax columns blank and show only trial
                                    // balance debits and credits.
                                    totalRow.ExclTax = string.Empty;
                                    totalRow.Tax = string.Empty;
                                    totalRow.InclTax = string.Empty;
                                    totalRow.TaxPercentage = string.Empty;
                                    totalRow.TrailBalanceDR = formatStringForDayEnd(debitBal);
                                    totalRow.TrailBalanceCR = formatStringForDayEnd(creditBal);
                                    GrandDeb += debitBal;
                                    GrandCred += creditBal;
                                    CreditNoteSectionRow.Add(totalRow);
                                }
                            }
                        }
                    }

                    // Total Deposits is always staged, so the buffer holds a header plus this
                    // total even when no data rows were found. That is why the flush below
                    // requires more than two rows.
                    totalRow = new TrailBalanceRow();
                    totalRow.Debtor = "Total";
                    var ttag7 = new TagStruct();
                    ttag7.GLCode = "Total Deposits";
                    totalRow.Tag = ttag7;
                    totalRow.FontBold = true;
                    totalRow.GLCode = string.Empty;
                    totalRow.GLDescription = string.Empty;
                    totalRow.Folio = string.Empty;
                    totalRow.EffectiveDate = string.Empty;
                    totalRow.BankDate = string.Empty;
                    totalRow.CaptureDate = string.Empty;
                    totalRow.ExclTax = string.Empty;
                    totalRow.Tax = string.Empty;
                    totalRow.InclTax = string.Empty;
                    totalRow.TaxPercentage = string.Empty;
                    totalRow.TrailBalanceDR = formatStringForDayEnd(GrandDeb);
                    totalRow.TrailBalanceCR = formatStringForDayEnd(GrandCred);
                    CreditNoteSectionRow.Add(totalRow);
                    // Deposit totals go into the report totals and also into the payment-only
                    // totals behind Total Payments.
                    GrandBal += GrandDeb;
                    GrandCrd += GrandCred;
                    tempGrandCred += GrandCred;
                    tempGrandDeb += GrandDeb;
                    GrandCred = 0;
                    GrandDeb = 0;

                    PaymentTotal += compareCurrentGross;

                    #region Break

                    // More than two rows means header, total and at least one deposit row.
                    // Otherwise the whole Deposits block, including its total, is dropped.
                    if (CreditNoteSectionRow.Count > 2)
                    {
                        for (int i = 0; i < CreditNoteSectionRow.Count; i++)
                        {
                            rows.Add(CreditNoteSectionRow[i]);
                        }
                    }
                    CreditNoteSectionRow.Clear();

                    // Reuses the cleared buffer for the Other Payments section, staged the same
                    // way as deposits.
                    totalRow = new TrailBalanceRow();
                    totalRow.Debtor = "Other Payments";
                    var ttag8 = new TagStruct();
                    ttag8.GLCode = "Other Payments Received";
                    totalRow.Tag = ttag8;
                    totalRow.FontBold = true;
                    CreditNoteSectionRow.Add(totalRow);

                    currentAccounts = new List<string>();
                    compareCurrentNet = 0;
                    compareCurrentTax = 0;
                    compareCurrentGross = 0;
                    if (reportdata.Transactions != null && reportdata.Transactions.Count > 0)
                    {
                        for (int i = 0; i < reportdata.Transactions.Count; i++)
                        {

                            // Only transactions with a positive PaymentTypeID are considered, and
                            // only they register GL codes. A code seen first on a non-payment
                            // transaction can still be picked up later here.
                            if (reportdata.Transactions[i].PaymentTypeID > 0 && !currentAccounts.Contains(reportdata.Transactions[i].GLCode))
                            {
                                currentAccounts.Add(reportdata.Transactions[i].GLCode);

                                decimal percentageBal, percentageBalCredit, debitBal, creditBal;

                                // Passing false selects the non-deposit filtering inside
                                // getPaymentTransactions; everything else mirrors the deposit
                                // block.
                                getBalances(getPaymentTransactions(reportdata.Transactions[i].GLCode, false, new KeyValuePair<int, double>(0, 0), reportdata, pReconID), out percentageBal, out percentageBalCredit, out creditBal, out debitBal);

                                if (percentageBal != 0 || debitBal != 0 || creditBal != 0)
                                {
                                    if (AccountingType == ReportAccountingType.ExternalAccountant)
                                    {
                                        if (reportdata.Transactions[i].AdjustNegativeAmount)
                                        {
                                            percentageBal = percentageBal * -1;
                                        }
                                    }

                                    compareCurrentGross += percentageBal;


                                    totalRow = new TrailBalanceRow();
                                    totalRow.Debtor = reportdata.Balances.Debtor;
                                    totalRow.FontBold = false;
                                    var ftag = new TagStruct();
                                    ftag.GLCode = reportdata.Transactions[i].GLCode;
                                    ftag.IsDeposit = false;
                                    ftag.IsPayment = true;
                                    totalRow.Tag = ftag;
                                    totalRow.GLCode = reportdata.Transactions[i].GLCode;
                                    totalRow.GLDescription = reportdata.Transactions[i].GLDescription;
                                    totalRow.Folio = string.Empty;
                                    totalRow.EffectiveDate = string.Empty;
                                    totalRow.BankDate = string.Empty;
                                    totalRow.CaptureDate = string.Empty;
                                    totalRow.ExclTax = string.Empty;
                                    totalRow.Tax = string.Empty;
                                    totalRow.InclTax = string.Empty;
                                    totalRow.TaxPercentage = string.Empty;
                                    totalRow.TrailBalanceDR = formatStringForDayEnd(debitBal);
                                    totalRow.TrailBalanceCR = formatStringForDayEnd(creditBal);
                                    GrandDeb += debitBal;
                                    GrandCred += creditBal;
                                    CreditNoteSectionRow.Add(totalRow);
                                }
                            }
                        }
                    }

                    // Total Other Payments is always staged, with the same header-plus-total
                    // threshold as deposits.
                    totalRow = new TrailBalanceRow();
                    totalRow.Debtor = "Total";
                    var ttag9 = new TagStruct();
                    ttag9.GLCode = "Total Other Payments";
                    totalRow.Tag = ttag9;
                    totalRow.FontBold = true;
                    totalRow.GLCode = string.Empty;
                    totalRow.GLDescription = string.Empty;
                    totalRow.Folio = string.Empty;
                    totalRow.EffectiveDate = string.Empty;
                    totalRow.BankDate = string.Empty;
                    totalRow.CaptureDate = string.Empty;
                    totalRow.ExclTax = string.Empty;
                    totalRow.Tax = string.Empty;
                    totalRow.InclTax = string.Empty;
                    totalRow.TaxPercentage = string.Empty;
                    totalRow.TrailBalanceDR = formatStringForDayEnd(GrandDeb);
                    totalRow.TrailBalanceCR = formatStringForDayEnd(GrandCred);
                    CreditNoteSectionRow.Add(totalRow);
                    GrandBal += GrandDeb;
                    GrandCrd += GrandCred;
                    tempGrandCred += GrandCred;
                    tempGrandDeb += GrandDeb;
                    GrandCred = 0;
                    GrandDeb = 0;

                    // PaymentTotal now holds the adjusted gross of deposits and other payments.
                    PaymentTotal += compareCurrentGross;

                    // Same rule as deposits: the block is shown only when at least one data row
                    // sits between its header and total.
                    if (CreditNoteSectionRow.Count > 2)
                    {
                        if (SectionRow.Count > 1)
                        {
                            // Blank row
                            totalRow = new TrailBalanceRow();
                            totalRow.GLCode = string.Empty;
                            totalRow.FontBold = true;
                            rows.Add(totalRow);
                        }

                        for (int i = 0; i < CreditNoteSectionRow.Count; i++)
                        {
                            rows.Add(CreditNoteSectionRow[i]);
                        }
                    }
                    CreditNoteSectionRow.Clear();

                    // Always emitted, summing the deposit and other payment totals even when both
                    // subsections were dropped. In that case it shows zeros.
                    totalRow = new TrailBalanceRow();
                    totalRow.Debtor = "Total Payments";
                    var ttag10 = new TagStruct();
                    ttag10.GLCode = "Total Payments";
                    totalRow.Tag = ttag10;
                    totalRow.FontBold = true;
                    totalRow.GLCode = string.Empty;
                    totalRow.GLDescription = string.Empty;
                    totalRow.Folio = string.Empty;
                    totalRow.EffectiveDate = string.Empty;
                    totalRow.BankDate = string.Empty;
                    totalRow.CaptureDate = string.Empty;
                    totalRow.ExclTax = string.Empty;
                    totalRow.Tax = string.Empty;
                    totalRow.InclTax = string.Empty;
                    totalRow.TaxPercentage = string.Empty;
                    totalRow.TrailBalanceDR = formatStringForDayEnd(tempGrandDeb);
                    totalRow.TrailBalanceCR = formatStringForDayEnd(tempGrandCred);
                    rows.Add(totalRow);

                    // The Grand Total's InclTax becomes the revenue and expense gross plus the
                    // payment gross.
                    GrandCome += PaymentTotal;
                    #endregion
                    #endregion

                    if (SectionRow.Count > 2)
                    {
                        for (int i = 0; i < SectionRow.Count; i++)
                        {
                            rows.Add(SectionRow[i]);
                        }
                    }
                    SectionRow.Clear();

                    #region Total Balance
                    // Blank separator before the Totals row.
                    totalRow = new TrailBalanceRow();
                    totalRow.GLCode = string.Empty;
                    totalRow.FontBold = true;
                    rows.Add(totalRow);

                    // ExclTax, Tax and InclTax repeat the Total Revenue figures, since RowEnding
                    // has not changed since the expense section. DR and CR now also include
                    // deposits and other payments.
                    totalRow = new TrailBalanceRow();
                    totalRow.Debtor = "Totals";
                    var ttag11 = new TagStruct();
                    ttag11.GLCode = "Totals";
                    totalRow.Tag = ttag11;
                    totalRow.FontBold = true;
                    totalRow.GLCode = string.Empty;
                    totalRow.GLDescription = string.Empty;
                    totalRow.Folio = string.Empty;
                    totalRow.EffectiveDate = string.Empty;
                    totalRow.BankDate = string.Empty;
                    totalRow.CaptureDate = string.Empty;
                    totalRow.ExclTax = formatStringForDayEnd(RowEnding - RowEndingCredit);
                    totalRow.Tax = formatStringForDayEnd(RowEndingCredit);
                    totalRow.InclTax = formatStringForDayEnd(RowEnding);
                    totalRow.TaxPercentage = string.Empty;
                    totalRow.TrailBalanceDR = formatStringForDayEnd(GrandBal);
                    totalRow.TrailBalanceCR = formatStringForDayEnd(GrandCrd);
                    rows.Add(totalRow);
                    #endregion

                    #region Ledger Movement
                    totalRow = new TrailBalanceRow();
                    totalRow.GLCode = string.Empty;
                    totalRow.FontBold = true;
                    rows.Add(totalRow);

                    // Only the section totals are cleared. GrandBal and GrandCrd keep the report
                    // totals so the Grand Total can add the ledger movements to them.
                    GrandDeb = 0;
                    GrandCred = 0;


                    totalRow = new TrailBalanceRow();
                    totalRow.Debtor = "Ledger Movement";
                    var ttag12 = new TagStruct();
                    ttag12.GLCode = "Ledger Movement";
                    totalRow.Tag = ttag12;
                    totalRow.FontBold = true;
                    rows.Add(totalRow);

                    // RowEnding is reused here to hold a single ledger movement at a time; its
                    // revenue figure is no longer needed.
                    RowEnding = depMovement;

                    totalRow = new TrailBalanceRow();
                    totalRow.Debtor = "Deposit Ledger";
                    var ttag13 = new TagStruct();
                    ttag13.GLCode = "Deposit Ledger";
                    totalRow.Tag = ttag13;
                    totalRow.FontBold = true;
                    totalRow.GLCode = string.Empty;
                    totalRow.GLDescription = string.Empty;
                    totalRow.Folio = string.Empty;
                    totalRow.EffectiveDate = string.Empty;
                    totalRow.BankDate = string.Empty;
                    totalRow.CaptureDate = string.Empty;
                    totalRow.ExclTax = string.Empty;
                    totalRow.Tax = string.Empty;
                    // InclTax shows the movement with its original sign, before the sign handling
                    // below.
                    totalRow.InclTax = formatStringForDayEnd(RowEnding);
                    totalRow.TaxPercentage = string.Empty;

                    // Zero or negative movements are shown as a positive credit; positive
                    // movements are shown as a negated debit. For example, -250 gives CR 250 and
                    // adds 250 to GrandCred, while 300 gives DR -300 and adds -300 to GrandDeb. A
                    // zero movement shows CR 0.
                    if (RowEnding <= 0)
                    {
                        totalRow.TrailBalanceDR = string.Empty;
                        RowEnding = RowEnding * -1;
                        GrandCred += RowEnding;
                        totalRow.TrailBalanceCR = formatStringForDayEnd(RowEnding);
                    }
                    else
                    {
                        RowEnding = RowEnding * -1;
                        GrandDeb += RowEnding;
                        totalRow.TrailBalanceDR = formatStringForDayEnd(RowEnding); ;
                    }
                    rows.Add(totalRow);

                    // Cleared before the next ledger's movement is loaded.
                    RowEnding = 0;
                    RowEndingCredit = 0;

                    // The guest ledger movement follows the same sign rule as the deposit ledger.
                    RowEnding = inhMovement;

                    totalRow = new TrailBalanceRow();
                    totalRow.Debtor = "Guest Ledger";
                    var ttag14 = new TagStruct();
                    ttag14.GLCode = "Guest Ledger";
                    totalRow.Tag = ttag14;
                    totalRow.FontBold = true;
                    totalRow.GLCode = string.Empty;
                    totalRow.GLDescription = string.Empty;
                    totalRow.Folio = string.Empty;
                    totalRow.EffectiveDate = string.Empty;
                    totalRow.BankDate = string.Empty;
                    totalRow.CaptureDate = string.Empty;
                    totalRow.ExclTax = string.Empty;
                    totalRow.Tax = string.Empty;
                    totalRow.InclTax = formatStringForDayEnd(RowEnding);
                    totalRow.TaxPercentage = string.Empty;

                    // Same rule: -80 gives CR 80; 120 gives DR -120.
                    if (RowEnding <= 0)
                    {
                        totalRow.TrailBalanceDR = string.Empty;
                        RowEnding *= -1;
                        GrandCred += RowEnding;
                        totalRow.TrailBalanceCR = formatStringForDayEnd(RowEnding);
                    }
                    else
                    {
                        RowEnding = RowEnding * -1;
                        GrandDeb += RowEnding;
                        totalRow.TrailBalanceDR = formatStringForDayEnd(RowEnding);
                    }

                    rows.Add(totalRow);

                    RowEnding = 0;
                    RowEndingCredit = 0;


                    // The AR ledger movement uses the same sign handling as the other two ledgers.
                    RowEnding = debMovement;

                    totalRow = new TrailBalanceRow();
                    totalRow.Debtor = "AR Ledger";
                    var ttag15 = new TagStruct();
                    ttag15.GLCode = "AR Ledger";
                    totalRow.Tag = ttag15;
                    totalRow.FontBold = true;
                    totalRow.GLCode = string.Empty;
                    totalRow.GLDescription = string.Empty;
                    totalRow.Folio = string.Empty;
                    totalRow.EffectiveDate = string.Empty;
                    totalRow.BankDate = string.Empty;
                    totalRow.CaptureDate = string.Empty;
                    totalRow.ExclTax = string.Empty;
                    totalRow.Tax = string.Empty;
                    totalRow.InclTax = formatStringForDayEnd(RowEnding);
                    totalRow.TaxPercentage = string.Empty;

                    // Same rule as the two ledgers above, adding into the ledger section's
                    // GrandDeb or GrandCred.
                    if (RowEnding <= 0)
                    {
                        totalRow.TrailBalanceDR = string.Empty;
                        RowEnding *= -1;
                        GrandCred += RowEnding;
                        totalRow.TrailBalanceCR = formatStringForDayEnd(RowEnding);
                    }
                    else
                    {
                        RowEnding = RowEnding * -1;
                        GrandDeb += RowEnding;
                        totalRow.TrailBalanceDR = formatStringForDayEnd(RowEnding);
                    }
                    rows.Add(totalRow);

                    // Totals of the three ledger rows only. Their debit total is zero or negative
                    // by construction, because positive movements were negated.
                    totalRow = new TrailBalanceRow();
                    totalRow.Debtor = "Total";
                    var ttag16 = new TagStruct();
                    ttag16.GLCode = "Total";
                    totalRow.Tag = ttag16;
                    totalRow.FontBold = true;
                    totalRow.GLCode = string.Empty;
                    totalRow.GLDescription = string.Empty;
                    totalRow.Folio = string.Empty;
                    totalRow.EffectiveDate = string.Empty;
                    totalRow.BankDate = string.Empty;
                    totalRow.CaptureDate = string.Empty;
                    totalRow.ExclTax = string.Empty;
                    totalRow.Tax = string.Empty;
                    totalRow.InclTax = string.Empty;
                    totalRow.TaxPercentage = string.Empty;
                    totalRow.TrailBalanceDR = formatStringForDayEnd(GrandDeb);
                    totalRow.TrailBalanceCR = formatStringForDayEnd(GrandCred);
                    rows.Add(totalRow);
                    #endregion

                    #region Grand Total Balance
                    // Blank separator before the Grand Total.
                    totalRow = new TrailBalanceRow();
                    totalRow.GLCode = string.Empty;
                    totalRow.FontBold = true;
                    rows.Add(totalRow);

                    // The final row combines the report totals with the ledger movement totals.
                    totalRow = new TrailBalanceRow();
                    totalRow.Debtor = "Grand Total";
                    var ttag17 = new TagStruct();
                    ttag17.GLCode = "Grand Total";
                    totalRow.Tag = ttag17;
                    totalRow.FontBold = true;
                    totalRow.GLCode = string.Empty;
                    totalRow.GLDescription = string.Empty;
                    totalRow.Folio = string.Empty;
                    totalRow.EffectiveDate = string.Empty;
                    totalRow.BankDate = string.Empty;
                    totalRow.CaptureDate = string.Empty;
                    totalRow.ExclTax = string.Empty;
                    totalRow.Tax = string.Empty;
                    // Shows the revenue and expense gross plus the adjusted payment gross gathered
                    // in GrandCome.
                    totalRow.InclTax = formatStringForDayEnd(GrandCome);
                    totalRow.TaxPercentage = string.Empty;
                    // DR adds the ledger debits to the report debits, and CR adds the ledger
                    // credits to the report credits.
                    totalRow.TrailBalanceDR = formatStringForDayEnd(GrandDeb + GrandBal);
                    totalRow.TrailBalanceCR = formatStringForDayEnd(GrandCred + GrandCrd);
                    rows.Add(totalRow);

                    // Balanced when total credits equal total debits with the sign reversed, which
                    // matches debits being carried as negative figures, as the ledger rows above
                    // do. For example, DR -1000 and CR 1000 balance, but DR 1000 and CR 1000 do
                    // not. The comparison is exact decimal equality, with no tolerance.
                    pBalancing = ((GrandCred + GrandCrd) == (GrandDeb + GrandBal) * -1);
                    #endregion
                }
                else
                {
                    pBalancing = true;
                }
            }
            catch (Exception)
            {
                throw;
            }


            // rows is empty only when the entry guard found no transactions. Any non-empty input
            // produces headers and totals even if pruning removed everything.
            if (rows.Count > 0)
            {
                TrailBalanceModel results = new TrailBalanceModel();
                results.Labels = Label;
                results.Rows = rows;
                results.ReportData = reportdata;
                return results;
            }
            else
            {
                TrailBalanceModel results = new TrailBalanceModel();
                results.Labels = Label;
                results.Rows = rows;
                results.ReportData = reportdata;
                // The message is set only in this branch. In that case pBalancing has already been
                // set to true.
                results.ErrorMessage = "No data to display";
                return results;
            }
        }

        #endregion
    }
}
