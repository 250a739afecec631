/*
 * Builds the detail rows shown beneath one row of the day-end trial balance, working from the
 * accounting summary for one recon and accounting type. The public method loads that summary into
 * the caller's struct the first time it is needed. It then walks either the summary's transactions
 * or its goods-received invoices and turns each match into a TrailBalanceRow whose Tag describes
 * that child. Transactions are filtered by recon, GL code, tax rate and payment, deposit or
 * expense kind, and TransferCloud invoices are totalled once each. The private get...Transactions
 * helpers apply the same recon, GL and tax filter to one kind of transaction each, and the last
 * method is a shorter overload of AccountingSummaryDeposits.
 */
using Infrastructure.Common.Enums;
using Infrastructure.Common.Structs;
using System.Data;
using Infrastructure.Common;
using Logging;
using System;
using System.Linq;
using System.Collections.Generic;
using Infrastructure.Common.Models;

namespace BelraBex
{
    public partial class DayEndAnalysisClass
    {
        #region Constants...
        #endregion 

        #region Functions...	
        /// <summary>
        /// Returns the detail rows shown beneath one trial-balance row. The row's Tag decides which
        /// branch runs: supplier goods-received rows grouped by supplier, TransferCloud invoice
        /// rows with one row per invoice, or single payment, expense and sales transactions.
        /// Returns an empty list when the row has no Tag.
        /// </summary>
        public static List<TrailBalanceRow> TrailBalancePrintReportSubItems(TrailBalanceRow pItem, int pReconID, ReportAccountingType AccountingType, ref AccountingExportStruct reportdata)
        {
            // Holds the folio text for transaction rows. Every branch resets it to empty before
            // use, so a reservation number from an earlier row never carries over to the next one.
            var vPostedSalesType = string.Empty;
            // Every path that returns a value returns this list. When nothing matches, callers get
            // an empty list rather than null.
            List<TrailBalanceRow> vSubRowsData = new List<TrailBalanceRow>();
            // A new instance is made just before each child row is filled and added, so no row
            // already in the list is changed afterwards.
            TrailBalanceRow vTrailBalanceRow;
            // Holds the invoice IDs that have already produced a child row. It is created inside
            // the try, before either branch uses it.
            List<Int32> vProcessedAccountingIDs;

            // Stays null unless a deposit payment row is being built.
            GarletorVenueInfoModel VenueInfo = null;

            // A row without a Tag has nothing to expand, so the empty list is returned before any
            // data is loaded.
            if (pItem.Tag == null) { return vSubRowsData; }

            // The catch at the end rethrows with throw;, which keeps the original stack trace. Any
            // failure in loading, parsing or formatting therefore reaches the caller, and no
            // partial list is returned.
            try
            {
                if (pItem.Tag == null) { return vSubRowsData; }

                // A default ExportDate is taken to mean the summary has not been loaded yet; it is
                // then fetched for this recon and written back through ref, so later calls with
                // the same struct skip the fetch.
                if (reportdata.ExportDate <= System.Data.SqlTypes.SqlDateTime.MinValue.Value)
                {
                    // Only ExportDate is tested. A struct that already has an ExportDate is used
                    // as given, so a struct passed in must either be default or already hold the
                    // data for pReconID and AccountingType.
                    reportdata = GarletorMonthEnds.GetAcountingSummaryData(AccountingType, pReconID);
                }

                var vParentRow = pItem.Tag;
                // Replaced by a new TagStruct for every child row. Fields that a branch does not
                // set start from a fresh TagStruct rather than from the previous child's values.
                TagStruct vInvoiceRow = new TagStruct();

                // Used only by the TransferCloud invoice branch, to stop a second row being made
                // for the same invoice.
                vProcessedAccountingIDs = new List<int>();

                // Stays at zero when the row has no tax percentage or the text fails to convert.
                // The empty catch means bad text gives 0 and no error.
                Double vTaxPercentage = 0;
                try
                {
                    if (pItem.TaxPercentage != null && !string.IsNullOrEmpty(pItem.TaxPercentage))
                    {
                        vTaxPercentage = Convert.ToDouble(pItem.TaxPercentage);
                    }
                }
                catch { }

                // This is the same Tag as vParentRow, so the GL code and tax comparisons just
                // below always match. In practice the filtering is done by the flag checks and by
                // each transaction's own fields.
                var SelectedPostedTypeDepositsSalesRow = pItem.Tag;

                // Every nested test down to the GL split must pass before any child row is built.
                // If one fails, nothing is added and the empty list is returned.
                if (SelectedPostedTypeDepositsSalesRow.GLCode == vParentRow.GLCode &&
                    vParentRow.TaxPercentage == SelectedPostedTypeDepositsSalesRow.TaxPercentage)
                {
                    // Non-payment rows always pass. Payment rows pass only when their deposit flag
                    // matches the parent's.
                    if (!SelectedPostedTypeDepositsSalesRow.IsPayment || (SelectedPostedTypeDepositsSalesRow.IsPayment && SelectedPostedTypeDepositsSalesRow.IsDeposit == vParentRow.IsDeposit))
                    {
                        // Lets a row coded to the Suppliers GL through only when the parent is
                        // also coded to Suppliers. For any other GL code the test passes at once.
                        if (SelectedPostedTypeDepositsSalesRow.GLCode != mSuppliersGLCode || vParentRow.GLCode == mSuppliersGLCode)
                        {
                            // For TransferCloud, the ExcludeOthers flags must agree. For other
                            // accounting types this check is skipped.
                            if (AccountingType != ReportAccountingType.TransferCloud || (SelectedPostedTypeDepositsSalesRow.ExcludeOthers && vParentRow.ExcludeOthers) || (!SelectedPostedTypeDepositsSalesRow.ExcludeOthers && !vParentRow.ExcludeOthers))
                            {
                                // Expense rows are expanded only against an expense parent, and
                                // non-expense rows only against a non-expense parent.
                                if (SelectedPostedTypeDepositsSalesRow.IsExpense == vParentRow.IsExpense)
                                {
                                    // Rows tagged with the Suppliers GL code take the
                                    // goods-received branch below; all other rows take the
                                    // transaction branch here.
                                    if (SelectedPostedTypeDepositsSalesRow.GLCode != mSuppliersGLCode)
                                    {
                                        // Collects the invoice IDs seen so far in this pass. It is
                                        // kept apart from vProcessedAccountingIDs, which records
                                        // only the invoices that have already produced a row.
                                        var vProcessedAccountingInvoiceIDs = new List<int>();

                                        // When the summary has no transactions, a non-supplier row
                                        // gets an empty list.
                                        if (reportdata.Transactions != null && reportdata.Transactions.Count > 0)
                                        {
                                            // For TransferCloud, every transaction with an invoice
                                            // is added to the invoice list before the recon and GL
                                            // filters run. That is why the Contains test below
                                            // holds for any invoiced transaction.
                                            for (int i = 0; i < reportdata.Transactions.Count; i++)
                                            {
                                                if (AccountingType == ReportAccountingType.TransferCloud)
                                                {
                                                    if (reportdata.Transactions[i].InvoiceID > 0)
                                                    {
                                                        // The Contains test keeps each invoice ID in the
                                                        // list only once.
                                                        if (!vProcessedAccountingInvoiceIDs.Contains(reportdata.Transactions[i].InvoiceID))
                                                        {
                                                            vProcessedAccountingInvoiceIDs.Add(reportdata.Transactions[i].InvoiceID);
                                                        }
                                                    }
                                                }

                                                // Reversals are kept even when they belong to
                                                // another recon, matching the filter used by the
                                                // get...Transactions helpers.
                                                if (reportdata.Transactions[i].ReconID == pReconID || reportdata.Transactions[i].IsReversal)
                                                {
                                                    // Only transactions posted to the same GL code as
                                                    // the selected row go any further.
                                                    if (reportdata.Transactions[i].GLCode == SelectedPostedTypeDepositsSalesRow.GLCode)
                                                    {
                                                        // TransferCloud invoices are summed per invoice.
                                                        // Every other case, and transactions without an
                                                        // invoice, is listed one transaction per row in the
                                                        // else branch.
                                                        if (reportdata.Transactions[i].InvoiceID > 0 && AccountingType == ReportAccountingType.TransferCloud)
                                                        {
                                                            if (vProcessedAccountingInvoiceIDs != null && vProcessedAccountingInvoiceIDs.Count > 0)
                                                            {
                                                                if (vProcessedAccountingInvoiceIDs.Contains(reportdata.Transactions[i].InvoiceID))
                                                                {
                                                                    if (SelectedPostedTypeDepositsSalesRow.IsPayment)
                                                                    {
                                                                        // A payment whose deposit status at the close date
                                                                        // differs from the selected row is skipped before
                                                                        // its invoice is marked as processed, so a later
                                                                        // transaction on the same invoice can still produce
                                                                        // the row.
                                                                        if (SelectedPostedTypeDepositsSalesRow.IsDeposit != GarletorAccountingExports.IsDeposit(reportdata.Transactions[i], reportdata.Balances.CloseDate))
                                                                        {
                                                                            continue;
                                                                        }
                                                                    }

                                                                    // Only the first matching transaction of each
                                                                    // invoice creates a row. getBalances totals the
                                                                    // whole invoice, so adding later transactions would
                                                                    // count it twice.
                                                                    if (!vProcessedAccountingIDs.Contains(reportdata.Transactions[i].InvoiceID))
                                                                    {
                                                                        // The invoice is marked before getBalances runs. An
                                                                        // invoice whose total comes back as zero is
                                                                        // therefore still marked, and later transactions on
                                                                        // that invoice are not tried again.
                                                                        vProcessedAccountingIDs.Add(reportdata.Transactions[i].InvoiceID);

                                                                        decimal vTotalValue, vTotalValueTax;
                                                                        // getBalances receives the invoice and GL code
                                                                        // together with the selected row's payment, deposit,
                                                                        // expense and ExcludeOthers flags and the parsed tax
                                                                        // rate. Its two outputs are used below as the
                                                                        // inclusive total and the tax contained in it.
                                                                        getBalances(reportdata.Transactions[i].GLCode, reportdata.Transactions[i].InvoiceID,
                                                                            SelectedPostedTypeDepositsSalesRow.IsPayment, SelectedPostedTypeDepositsSalesRow.IsDeposit,
                                                                            vTaxPercentage, out vTotalValue, out vTotalValueTax,
                                                                            SelectedPostedTypeDepositsSalesRow.IsExpense, SelectedPostedTypeDepositsSalesRow.ExcludeOthers, reportdata);

                                                                        // Invoices that total zero are left out of the
                                                                        // detail.
                                                                        if (vTotalValue != decimal.Zero)
                                                                        {
                                                                            if (AccountingType == ReportAccountingType.TransferCloud)
                                                                            {
                                                                                // AdjustNegativeAmount flips the sign of both the
                                                                                // total and the tax so they keep the same sign. For
                                                                                // example, a total of 115 with tax of 15 becomes
                                                                                // -115 and -15, so excl. tax is -100.
                                                                                if (reportdata.Transactions[i].AdjustNegativeAmount)
                                                                                {
                                                                                    vTotalValue *= (-1);
                                                                                    vTotalValueTax *= (-1);
                                                                                }
                                                                            }

                                                                            // One row is built per invoice, not per transaction.
                                                                            vTrailBalanceRow = new TrailBalanceRow();

                                                                            // The Debtor text is the invoice ID, a spaced dash
                                                                            // and the invoice date, for example "1042 - "
                                                                            // followed by the date in dd/MM/yyyy form.
                                                                            vTrailBalanceRow.Debtor = reportdata.Transactions[i].InvoiceID.ToString() + " - " + reportdata.Transactions[i].InvoiceDate.ToString("dd/MM/yyyy");

                                                                            vInvoiceRow = new TagStruct();
                                                                            vInvoiceRow.GLCode = SelectedPostedTypeDepositsSalesRow.GLCode;
                                                                            vInvoiceRow.InvoiceID = reportdata.Transactions[i].InvoiceID;
                                                                            // Only payment transactions mark the child's Tag as
                                                                            // a payment. For sales and expense invoices,
                                                                            // IsPayment and IsDeposit keep the values a new
                                                                            // TagStruct starts with.
                                                                            if (reportdata.Transactions[i].PaymentTypeID > 0)
                                                                            {
                                                                                vInvoiceRow.IsPayment = true;
                                                                                vInvoiceRow.IsDeposit = SelectedPostedTypeDepositsSalesRow.IsDeposit;
                                                                            }
                                                                            // ExcludeOthers and IsExpense are copied from the
                                                                            // selected row, so the child Tag carries the same
                                                                            // flags as the row it came from.
                                                                            vInvoiceRow.ExcludeOthers = SelectedPostedTypeDepositsSalesRow.ExcludeOthers;
                                                                            vInvoiceRow.IsExpense = SelectedPostedTypeDepositsSalesRow.IsExpense;
                                                                            // Uses the parent row's parsed tax percentage rather
                                                                            // than the transaction's, so a child row's tax
                                                                            // matches the row it expands.
                                                                            vInvoiceRow.TaxPercentage = vTaxPercentage;

                                                                            vTrailBalanceRow.Tag = vInvoiceRow;

                                                                            // The GL code is taken from the transaction. Because
                                                                            // of the filter above, it equals the selected row's
                                                                            // code.
                                                                            vTrailBalanceRow.GLCode = reportdata.Transactions[i].GLCode.ToString();
                                                                            // Invoice rows use GLDescription, while the
                                                                            // single-transaction rows further down use the
                                                                            // transaction's Description.
                                                                            vTrailBalanceRow.GLDescription = reportdata.Transactions[i].GLDescription.ToString();
                                                                            // The folio and all date columns stay blank because
                                                                            // this row stands for a whole invoice, not for a
                                                                            // single transaction.
                                                                            vTrailBalanceRow.Folio = string.Empty;
                                                                            vTrailBalanceRow.EffectiveDate = string.Empty;
                                                                            vTrailBalanceRow.BankDate = string.Empty;
                                                                            vTrailBalanceRow.CaptureDate = string.Empty;
                                                                            // Excl. tax is the total minus the tax, worked out
                                                                            // after any sign flip so both parts carry the same
                                                                            // sign. For example, 230 - 30 = 200.
                                                                            vTrailBalanceRow.ExclTax = formatStringForDayEnd(vTotalValue - vTotalValueTax);
                                                                            vTrailBalanceRow.Tax = formatStringForDayEnd(vTotalValueTax);
                                                                            vTrailBalanceRow.InclTax = formatStringForDayEnd(vTotalValue);
                                                                            // The double rate is turned into a decimal so it
                                                                            // goes through the same formatStringForDayEnd call
                                                                            // as the amounts.
                                                                            vTrailBalanceRow.TaxPercentage = formatStringForDayEnd(Convert.ToDecimal(vTaxPercentage));
                                                                            // The CR or DR column is chosen by the sign of this
                                                                            // transaction's raw Amount, not by the invoice
                                                                            // total. In the DR case TrailBalanceCR is never set.
                                                                            if (reportdata.Transactions[i].Amount > decimal.Zero)
                                                                            {
                                                                                vTrailBalanceRow.TrailBalanceDR = string.Empty;
                                                                                vTrailBalanceRow.TrailBalanceCR = formatStringForDayEnd(vTotalValue);
                                                                            }
                                                                            else
                                                                            {
                                                                                // The DR column gets the total with its sign
                                                                                // unchanged, and nothing here makes it positive. For
                                                                                // example, with an Amount of -40 and an invoice
                                                                                // total of -460, DR receives -460.
                                                                                vTrailBalanceRow.TrailBalanceDR = formatStringForDayEnd(vTotalValue);
                                                                            }

                                                                            // The type is chosen in the order payment, expense,
                                                                            // sales. A transaction with both a payment type and
                                                                            // an expense type is therefore listed as a payment.
                                                                            if (reportdata.Transactions[i].PaymentTypeID > 0)
                                                                            {
                                                                                vTrailBalanceRow.TransTypeID = tranType.PaymentTransaction;
                                                                            }
                                                                            else if (reportdata.Transactions[i].ExpenseTypeID > 0)
                                                                            {
                                                                                vTrailBalanceRow.TransTypeID = tranType.ExceptExpenseTransaction;
                                                                            }
                                                                            else
                                                                            {
                                                                                vTrailBalanceRow.TransTypeID = tranType.SalesTransaction;
                                                                            }

                                                                            // The drop-down name and GL code link the child row
                                                                            // back to the invoice it came from.
                                                                            vTrailBalanceRow.SubRowDropDownName = vTrailBalanceRow.Debtor;
                                                                            vTrailBalanceRow.SubRowDropDownGLCode = vTrailBalanceRow.GLCode;

                                                                            // Invoices are added in the order their first
                                                                            // qualifying transaction appears in
                                                                            // reportdata.Transactions.
                                                                            vSubRowsData.Add(vTrailBalanceRow);
                                                                        }
                                                                    }
                                                                }
                                                            }
                                                        }
                                                        else
                                                        {
                                                            // Non-TransferCloud transactions, and TransferCloud
                                                            // ones with no invoice, are sorted here by kind:
                                                            // payment first, then expense, then everything else.
                                                            // The first kind that matches decides the branch, so
                                                            // a payment transaction under a non-payment row adds
                                                            // nothing and does not fall through to the sales
                                                            // branch.
                                                            if (reportdata.Transactions[i].PaymentTypeID > 0)
                                                            {
                                                                if (SelectedPostedTypeDepositsSalesRow.IsPayment)
                                                                {
                                                                    // A payment row is listed only when the
                                                                    // transaction's deposit status at the close date
                                                                    // matches the selected row. Both payments and
                                                                    // deposits go through this single check.
                                                                    if (SelectedPostedTypeDepositsSalesRow.IsDeposit == GarletorAccountingExports.IsDeposit(reportdata.Transactions[i], reportdata.Balances.CloseDate))
                                                                    {
                                                                        // Only the credit value gets the sign flip. The
                                                                        // CR/DR column is still chosen from the unflipped
                                                                        // Amount below.
                                                                        decimal vTrailBalanceCR = reportdata.Transactions[i].Amount;

                                                                        // Under TransferCloud with AdjustNegativeAmount set,
                                                                        // an Amount of 80 becomes -80 in the printed value.
                                                                        // It still goes in the CR column, because the raw 80
                                                                        // is above zero.
                                                                        if (AccountingType == ReportAccountingType.TransferCloud)
                                                                        {
                                                                            if (reportdata.Transactions[i].AdjustNegativeAmount)
                                                                            {
                                                                                vTrailBalanceCR *= (-1);
                                                                            }
                                                                        }

                                                                        // The folio shows the reservation number, or stays
                                                                        // blank when there is no reservation.
                                                                        vPostedSalesType = string.Empty;
                                                                        // A ReservationID of zero or less leaves the folio
                                                                        // empty.
                                                                        if (reportdata.Transactions[i].ReservationID > 0)
                                                                        {
                                                                            vPostedSalesType = reportdata.Transactions[i].ReservationID.ToString();
                                                                        }

                                                                        // Starts from the balance debtor held in the
                                                                        // summary, which is the value used for ordinary
                                                                        // payments.
                                                                        var accountingDebtor = reportdata.Balances.Debtor;
                                                                        // For deposits, the venue's deposit GL code replaces
                                                                        // the balance debtor when one is set. Otherwise the
                                                                        // balance debtor is used.
                                                                        if (SelectedPostedTypeDepositsSalesRow.IsDeposit)
                                                                        {
                                                                            // The active venue is read from the cache once for
                                                                            // each deposit transaction. VenueInfo keeps
                                                                            // whichever value was read last.
                                                                            VenueInfo = GarletorCache.ActiveVenue;
                                                                            // A null venue and an empty deposit code both fall
                                                                            // back to the balance debtor.
                                                                            if (VenueInfo != null && !string.IsNullOrEmpty(VenueInfo.PastelGLDepositCode))
                                                                                accountingDebtor = VenueInfo.PastelGLDepositCode;
                                                                        }

                                                                        vTrailBalanceRow = new TrailBalanceRow();

                                                                        vTrailBalanceRow.Debtor = accountingDebtor;

                                                                        vInvoiceRow = new TagStruct();
                                                                        vInvoiceRow.GLCode = SelectedPostedTypeDepositsSalesRow.GLCode;
                                                                        // The child Tag carries the transaction, reservation
                                                                        // and account IDs instead of an invoice ID, so it
                                                                        // points at this one payment.
                                                                        vInvoiceRow.TransactionID = reportdata.Transactions[i].TransactionID;
                                                                        vInvoiceRow.ReservationID = reportdata.Transactions[i].ReservationID;
                                                                        vInvoiceRow.AccountID = reportdata.Transactions[i].AccountID;
                                                                        // Set to true here whatever the selected row holds,
                                                                        // since only payment transactions reach this branch.
                                                                        vInvoiceRow.IsPayment = true;
                                                                        // Works out the deposit status again from the
                                                                        // transaction rather than copying the selected row's
                                                                        // flag. Because of the check above, the two are
                                                                        // equal here.
                                                                        vInvoiceRow.IsDeposit = GarletorAccountingExports.IsDeposit(reportdata.Transactions[i], reportdata.Balances.CloseDate);

                                                                        vTrailBalanceRow.Tag = vInvoiceRow;

                                                                        vTrailBalanceRow.GLCode = reportdata.Transactions[i].GLCode;
                                                                        vTrailBalanceRow.GLDescription = reportdata.Transactions[i].Description;
                                                                        vTrailBalanceRow.Folio = vPostedSalesType;
                                                                        // The dates use the custom pattern dd/MM/yyyy. In
                                                                        // .NET, the slash in a custom format is the
                                                                        // culture's date separator, so the printed separator
                                                                        // follows the current culture.
                                                                        vTrailBalanceRow.EffectiveDate = reportdata.Transactions[i].EffectiveDate.ToString("dd/MM/yyyy");
                                                                        vTrailBalanceRow.BankDate = reportdata.Transactions[i].BankDate.ToString("dd/MM/yyyy");
                                                                        vTrailBalanceRow.CaptureDate = reportdata.Transactions[i].CreatedDate.ToString("dd/MM/yyyy");
                                                                        // Payment rows leave every tax column blank and show
                                                                        // only the CR or DR amount.
                                                                        vTrailBalanceRow.ExclTax = string.Empty;
                                                                        vTrailBalanceRow.Tax = string.Empty;
                                                                        vTrailBalanceRow.InclTax = string.Empty;
                                                                        vTrailBalanceRow.TaxPercentage = string.Empty;
                                                                        if (reportdata.Transactions[i].Amount > decimal.Zero)
                                                                        {
                                                                            vTrailBalanceRow.TrailBalanceDR = string.Empty;
                                                                            vTrailBalanceRow.TrailBalanceCR = formatStringForDayEnd(vTrailBalanceCR);
                                                                        }
                                                                        else
                                                                        {
                                                                            vTrailBalanceRow.TrailBalanceDR = formatStringForDayEnd(vTrailBalanceCR);
                                                                        }

                                                                        // Payment rows are always typed as payment
                                                                        // transactions, whether or not they are deposits.
                                                                        vTrailBalanceRow.TransTypeID = tranType.PaymentTransaction;

                                                                        vTrailBalanceRow.SubRowDropDownName = vTrailBalanceRow.Debtor;
                                                                        vTrailBalanceRow.SubRowDropDownGLCode = vTrailBalanceRow.GLCode;

                                                                        vSubRowsData.Add(vTrailBalanceRow);
                                                                    }
                                                                }
                                                            }
                                                            else if (reportdata.Transactions[i].ExpenseTypeID > 0)
                                                            {
                                                                // An expense transaction under a non-expense row
                                                                // adds nothing, because the else-if chain ends here
                                                                // and does not fall through to the sales branch.
                                                                if (SelectedPostedTypeDepositsSalesRow.IsExpense)
                                                                {
                                                                    vPostedSalesType = string.Empty;
                                                                    if (reportdata.Transactions[i].ReservationID > 0)
                                                                    {
                                                                        vPostedSalesType = reportdata.Transactions[i].ReservationID.ToString();
                                                                    }

                                                                    // When the parent row has no tax percentage, every
                                                                    // expense transaction on this GL is listed with its
                                                                    // inclusive amount only and no tax split. Otherwise
                                                                    // only expenses at the parent's tax rate are listed.
                                                                    if (pItem.TaxPercentage == null || string.IsNullOrEmpty(pItem.TaxPercentage))
                                                                    {
                                                                        // Amount is treated as the inclusive value, and
                                                                        // TaxAmount is never read in this branch. Unlike
                                                                        // getExpenseTransactions, no expense type is left
                                                                        // out here.
                                                                        decimal TrailBalanceCR = reportdata.Transactions[i].Amount;

                                                                        if (AccountingType == ReportAccountingType.TransferCloud)
                                                                        {
                                                                            if (reportdata.Transactions[i].AdjustNegativeAmount)
                                                                            {
                                                                                TrailBalanceCR *= (-1);
                                                                            }
                                                                        }

                                                                        vTrailBalanceRow = new TrailBalanceRow();

                                                                        // Expense rows always use the balance debtor, with
                                                                        // no venue override.
                                                                        vTrailBalanceRow.Debtor = reportdata.Balances.Debtor;

                                                                        vInvoiceRow = new TagStruct();
                                                                        vInvoiceRow.GLCode = SelectedPostedTypeDepositsSalesRow.GLCode;
                                                                        vInvoiceRow.TransactionID = reportdata.Transactions[i].TransactionID;
                                                                        vInvoiceRow.ReservationID = reportdata.Transactions[i].ReservationID;
                                                                        vInvoiceRow.AccountID = reportdata.Transactions[i].AccountID;
                                                                        vInvoiceRow.ExcludeOthers = SelectedPostedTypeDepositsSalesRow.ExcludeOthers;
                                                                        vInvoiceRow.IsExpense = SelectedPostedTypeDepositsSalesRow.IsExpense;
                                                                        // The Tag keeps the transaction's own tax rate.
                                                                        // Because this branch does not filter by rate, that
                                                                        // rate can differ from one child row to the next.
                                                                        vInvoiceRow.TaxPercentage = reportdata.Transactions[i].TaxPercentage;

                                                                        vTrailBalanceRow.Tag = vInvoiceRow;

                                                                        vTrailBalanceRow.GLCode = reportdata.Transactions[i].GLCode;
                                                                        vTrailBalanceRow.GLDescription = reportdata.Transactions[i].Description;
                                                                        vTrailBalanceRow.Folio = vPostedSalesType;
                                                                        vTrailBalanceRow.EffectiveDate = reportdata.Transactions[i].EffectiveDate.ToString("dd/MM/yyyy");
                                                                        // Expense rows have no bank date; only the effective
                                                                        // and capture dates are shown.
                                                                        vTrailBalanceRow.BankDate = string.Empty;
                                                                        vTrailBalanceRow.CaptureDate = reportdata.Transactions[i].CreatedDate.ToString("dd/MM/yyyy");
                                                                        vTrailBalanceRow.ExclTax = string.Empty;
                                                                        vTrailBalanceRow.Tax = string.Empty;
                                                                        // Only the inclusive column is filled, carrying the
                                                                        // same signed value as the CR or DR column.
                                                                        vTrailBalanceRow.InclTax = formatStringForDayEnd(TrailBalanceCR);
                                                                        vTrailBalanceRow.TaxPercentage = string.Empty;
                                                                        if (reportdata.Transactions[i].Amount > decimal.Zero)
                                                                        {
                                                                            vTrailBalanceRow.TrailBalanceDR = string.Empty;
                                                                            vTrailBalanceRow.TrailBalanceCR = formatStringForDayEnd(TrailBalanceCR);
                                                                        }
                                                                        else
                                                                        {
                                                                            vTrailBalanceRow.TrailBalanceDR = formatStringForDayEnd(TrailBalanceCR);
                                                                        }

                                                                        // This expense branch sets no drop-down name or GL
                                                                        // code, unlike the taxed expense branch.
                                                                        vTrailBalanceRow.TransTypeID = tranType.ExceptExpenseTransaction;

                                                                        vSubRowsData.Add(vTrailBalanceRow);
                                                                    }
                                                                    else if (reportdata.Transactions[i].TaxPercentage == SelectedPostedTypeDepositsSalesRow.TaxPercentage)
                                                                    {
                                                                        decimal TrailBalanceCR = reportdata.Transactions[i].Amount;
                                                                        // TaxAmount is taken from the transaction as stored,
                                                                        // not worked out from the rate.
                                                                        decimal TaxAmount = reportdata.Transactions[i].TaxAmount;
                                                                        if (AccountingType == ReportAccountingType.TransferCloud)
                                                                        {
                                                                            if (reportdata.Transactions[i].AdjustNegativeAmount)
                                                                            {
                                                                                TrailBalanceCR *= (-1);
                                                                                // The tax is flipped together with the amount so the
                                                                                // excl. tax difference keeps its sign. For example,
                                                                                // -57.50 and -7.50 give -50.
                                                                                TaxAmount *= (-1);
                                                                            }
                                                                        }

                                                                        vTrailBalanceRow = new TrailBalanceRow();

                                                                        vTrailBalanceRow.Debtor = reportdata.Balances.Debtor;

                                                                        vInvoiceRow = new TagStruct();
                                                                        vInvoiceRow.GLCode = SelectedPostedTypeDepositsSalesRow.GLCode;
                                                                        vInvoiceRow.TransactionID = reportdata.Transactions[i].TransactionID;
                                                                        vInvoiceRow.ReservationID = reportdata.Transactions[i].ReservationID;
                                                                        vInvoiceRow.AccountID = reportdata.Transactions[i].AccountID;
                                                                        // This Tag sets no ExcludeOthers or IsExpense,
                                                                        // unlike the untaxed expense branch above, so those
                                                                        // fields keep a new TagStruct's starting values.
                                                                        vInvoiceRow.TaxPercentage = reportdata.Transactions[i].TaxPercentage;

                                                                        vTrailBalanceRow.Tag = vInvoiceRow;

                                                                        vTrailBalanceRow.GLCode = reportdata.Transactions[i].GLCode;
                                                                        vTrailBalanceRow.GLDescription = reportdata.Transactions[i].Description;
                                                                        vTrailBalanceRow.Folio = vPostedSalesType;
                                                                        vTrailBalanceRow.EffectiveDate = reportdata.Transactions[i].EffectiveDate.ToString("dd/MM/yyyy");
                                                                        vTrailBalanceRow.BankDate = string.Empty;
                                                                        vTrailBalanceRow.CaptureDate = reportdata.Transactions[i].CreatedDate.ToString("dd/MM/yyyy");
                                                                        vTrailBalanceRow.ExclTax = formatStringForDayEnd(TrailBalanceCR - TaxAmount);
                                                                        vTrailBalanceRow.Tax = formatStringForDayEnd(TaxAmount);
                                                                        vTrailBalanceRow.InclTax = formatStringForDayEnd(TrailBalanceCR);
                                                                        // Shows the transaction's own rate, which here
                                                                        // equals the selected row's rate.
                                                                        vTrailBalanceRow.TaxPercentage = formatStringForDayEnd(Convert.ToDecimal(reportdata.Transactions[i].TaxPercentage));
                                                                        if (reportdata.Transactions[i].Amount > decimal.Zero)
                                                                        {
                                                                            vTrailBalanceRow.TrailBalanceDR = string.Empty;
                                                                            vTrailBalanceRow.TrailBalanceCR = formatStringForDayEnd(TrailBalanceCR);
                                                                        }
                                                                        else
                                                                        {
                                                                            vTrailBalanceRow.TrailBalanceDR = formatStringForDayEnd(TrailBalanceCR);
                                                                        }
                                                                        // Taxed and untaxed expense rows share one
                                                                        // transaction type, so only the filled columns tell
                                                                        // them apart.
                                                                        vTrailBalanceRow.TransTypeID = tranType.ExceptExpenseTransaction;

                                                                        vTrailBalanceRow.SubRowDropDownName = vTrailBalanceRow.Debtor;
                                                                        vTrailBalanceRow.SubRowDropDownGLCode = vTrailBalanceRow.GLCode;

                                                                        vSubRowsData.Add(vTrailBalanceRow);
                                                                    }
                                                                }
                                                            }
                                                            else if (SelectedPostedTypeDepositsSalesRow.IsExpense == false)
                                                            {
                                                                // Transactions at any other rate are skipped, using
                                                                // the same exact double comparison as the taxed
                                                                // expense branch.
                                                                if (reportdata.Transactions[i].TaxPercentage == SelectedPostedTypeDepositsSalesRow.TaxPercentage)
                                                                {
                                                                    vPostedSalesType = string.Empty;
                                                                    if (reportdata.Transactions[i].ReservationID > 0)
                                                                    {
                                                                        vPostedSalesType = reportdata.Transactions[i].ReservationID.ToString();
                                                                    }

                                                                    vTrailBalanceRow = new TrailBalanceRow();

                                                                    // Sales rows always use the balance debtor; there is
                                                                    // no venue override as there is for deposits.
                                                                    vTrailBalanceRow.Debtor = reportdata.Balances.Debtor;

                                                                    vInvoiceRow = new TagStruct();
                                                                    vInvoiceRow.GLCode = SelectedPostedTypeDepositsSalesRow.GLCode;
                                                                    vInvoiceRow.TransactionID = reportdata.Transactions[i].TransactionID;
                                                                    vInvoiceRow.ReservationID = reportdata.Transactions[i].ReservationID;
                                                                    vInvoiceRow.AccountID = reportdata.Transactions[i].AccountID;
                                                                    // As in the taxed expense branch, only the IDs and
                                                                    // the rate are set on this Tag.
                                                                    vInvoiceRow.TaxPercentage = reportdata.Transactions[i].TaxPercentage;

                                                                    vTrailBalanceRow.Tag = vInvoiceRow;

                                                                    vTrailBalanceRow.GLCode = reportdata.Transactions[i].GLCode;
                                                                    vTrailBalanceRow.GLDescription = reportdata.Transactions[i].Description;
                                                                    vTrailBalanceRow.Folio = vPostedSalesType;
                                                                    vTrailBalanceRow.EffectiveDate = reportdata.Transactions[i].EffectiveDate.ToString("dd/MM/yyyy");
                                                                    vTrailBalanceRow.BankDate = string.Empty;
                                                                    vTrailBalanceRow.CaptureDate = reportdata.Transactions[i].CreatedDate.ToString("dd/MM/yyyy");
                                                                    // Sales amounts are shown without the TransferCloud
                                                                    // sign flip that the payment and expense branches
                                                                    // apply.
                                                                    vTrailBalanceRow.ExclTax = formatStringForDayEnd(reportdata.Transactions[i].Amount - reportdata.Transactions[i].TaxAmount);
                                                                    vTrailBalanceRow.Tax = formatStringForDayEnd(reportdata.Transactions[i].TaxAmount);
                                                                    // Inclusive, tax and excl. tax all come straight
                                                                    // from the transaction, so excl. tax is Amount -
                                                                    // TaxAmount, for example 345 - 45 = 300.
                                                                    vTrailBalanceRow.InclTax = formatStringForDayEnd(reportdata.Transactions[i].Amount);
                                                                    vTrailBalanceRow.TaxPercentage = formatStringForDayEnd(Convert.ToDecimal(reportdata.Transactions[i].TaxPercentage));
                                                                    if (reportdata.Transactions[i].Amount > decimal.Zero)
                                                                    {
                                                                        vTrailBalanceRow.TrailBalanceDR = string.Empty;
                                                                        vTrailBalanceRow.TrailBalanceCR = formatStringForDayEnd(reportdata.Transactions[i].Amount);
                                                                    }
                                                                    else
                                                                    {
                                                                        vTrailBalanceRow.TrailBalanceDR = formatStringForDayEnd(reportdata.Transactions[i].Amount);
                                                                    }

                                                                    // Every row from this branch is typed as a sales
                                                                    // transaction, whatever kind of line produced it.
                                                                    vTrailBalanceRow.TransTypeID = tranType.SalesTransaction;

                                                                    vTrailBalanceRow.SubRowDropDownName = vTrailBalanceRow.Debtor;
                                                                    vTrailBalanceRow.SubRowDropDownGLCode = vTrailBalanceRow.GLCode;

                                                                    vSubRowsData.Add(vTrailBalanceRow);
                                                                }
                                                            }
                                                        }
                                                    }
                                                }
                                            }
                                        }
                                    }
                                    else
                                    {
                                        // Goods-received invoices are grouped by supplier name, so
                                        // each supplier appears once. The first invoice seen for a
                                        // supplier triggers a balance over all of that supplier's
                                        // invoices.
                                        var processedGRVInvoiceAccountCodes = new List<string>();
                                        // An empty or missing goods-received list gives no rows
                                        // for a Suppliers row.
                                        if (reportdata.GRVInvoices != null && reportdata.GRVInvoices.Count > 0)
                                        {
                                            for (int i = 0; i < reportdata.GRVInvoices.Count; i++)
                                            {
                                                // Supplier names are matched exactly. Names that
                                                // differ only in case or spacing count as different
                                                // suppliers, and each gets its own row.
                                                if (!processedGRVInvoiceAccountCodes.Contains(reportdata.GRVInvoices[i].SupplierName))
                                                {
                                                    // The name is recorded before its balance is worked
                                                    // out. A supplier whose balance comes back as zero
                                                    // is therefore never tried again in this pass.
                                                    processedGRVInvoiceAccountCodes.Add(reportdata.GRVInvoices[i].SupplierName);

                                                    // pItem.Debtor must not be null on this branch.
                                                    // Calling Contains on null throws, and the outer
                                                    // catch passes the exception on.
                                                    decimal pTrailBalanceCR = decimal.Zero;
                                                    // string.Contains is ordinal and case-sensitive. A
                                                    // label such as "C.O.S. Discount" takes the C.O.S.
                                                    // branch because that test runs first, while
                                                    // "general expenses" in lower case matches no label
                                                    // at all.
                                                    decimal pTrailBalanceTax = decimal.Zero;
                                                    // The parent row's Debtor text chooses which balance
                                                    // is used. The checks run in order, so the first
                                                    // matching substring wins. A Debtor that matches
                                                    // none leaves both totals at zero, and no row is
                                                    // added.
                                                    if (pItem.Debtor.Contains("General Expenses"))
                                                    {
                                                        // Only the supplier name and the full list are
                                                        // passed, never the index. Invoice i just triggers
                                                        // the call, and the balance is taken from the whole
                                                        // list.
                                                        getGRVBalances(true, false, reportdata.GRVInvoices[i].SupplierName, out pTrailBalanceCR, out pTrailBalanceTax,
                                                            reportdata.GRVInvoices);
                                                    }
                                                    else if (pItem.Debtor.Contains("C.O.S."))
                                                    {
                                                        // The C.O.S. balance is split into excl. or incl.
                                                        // tax when the label contains "EXCL", compared
                                                        // without regard to case.
                                                        getGRVBalances(false, pItem.Debtor.ToUpper().Contains("EXCL"), reportdata.GRVInvoices[i].SupplierName, out pTrailBalanceCR, out pTrailBalanceTax,
                                                            reportdata.GRVInvoices);
                                                    }
                                                    else if (pItem.Debtor.Contains("Delivery Fee"))
                                                    {
                                                        // This overload passes the invoice list before the
                                                        // out parameters, so it is a different
                                                        // getGRVBalances from the one used above.
                                                        getGRVBalances(true, false, reportdata.GRVInvoices[i].SupplierName,
                                                            reportdata.GRVInvoices, out pTrailBalanceCR, out pTrailBalanceTax);
                                                    }
                                                    else if (pItem.Debtor.Contains("Discount"))
                                                    {
                                                        // Uses the same argument order as the Delivery Fee
                                                        // call, with the two flags reversed.
                                                        getGRVBalances(false, true, reportdata.GRVInvoices[i].SupplierName,
                                                            reportdata.GRVInvoices, out pTrailBalanceCR, out pTrailBalanceTax);
                                                    }

                                                    // Only a nonzero CR total adds a row. A supplier
                                                    // whose tax is nonzero but whose CR total is zero is
                                                    // still left out.
                                                    if (pTrailBalanceCR != decimal.Zero)
                                                    {
                                                        vTrailBalanceRow = new TrailBalanceRow();

                                                        // The Debtor is left empty; the supplier name is
                                                        // shown in the description column instead.
                                                        vTrailBalanceRow.Debtor = string.Empty;

                                                        vInvoiceRow = new TagStruct();
                                                        // Tagging the child with the Suppliers GL code means
                                                        // expanding it again returns nothing from this
                                                        // method, because its empty Debtor matches none of
                                                        // the balance labels.
                                                        vInvoiceRow.GLCode = mSuppliersGLCode;
                                                        // The supplier name on the Tag identifies which
                                                        // supplier this child row totals.
                                                        vInvoiceRow.SupplierName = reportdata.GRVInvoices[i].SupplierName;
                                                        // Keeps the parent label so a later drill-down can
                                                        // tell which category (expenses, C.O.S., delivery
                                                        // fee or discount) this supplier row belongs to.
                                                        vInvoiceRow.Parent = pItem.Debtor;

                                                        vTrailBalanceRow.Tag = vInvoiceRow;

                                                        // The GL code is blank, so the SubRowDropDownGLCode
                                                        // set below is blank as well.
                                                        vTrailBalanceRow.GLCode = string.Empty;
                                                        vTrailBalanceRow.GLDescription = reportdata.GRVInvoices[i].SupplierName;
                                                        vTrailBalanceRow.Folio = string.Empty;
                                                        vTrailBalanceRow.EffectiveDate = string.Empty;
                                                        vTrailBalanceRow.BankDate = string.Empty;
                                                        vTrailBalanceRow.CaptureDate = string.Empty;
                                                        vTrailBalanceRow.ExclTax = string.Empty;
                                                        // Only the tax and the CR or DR amount are filled;
                                                        // the excl. and incl. tax columns stay blank.
                                                        vTrailBalanceRow.Tax = formatStringForDayEnd(pTrailBalanceTax);
                                                        vTrailBalanceRow.InclTax = string.Empty;
                                                        vTrailBalanceRow.TaxPercentage = string.Empty;
                                                        // For example, a total of 1200 goes to CR, and a
                                                        // total of -1200 goes to DR with its minus sign.
                                                        if (pTrailBalanceCR > decimal.Zero)
                                                        {
                                                            vTrailBalanceRow.TrailBalanceDR = string.Empty;
                                                            vTrailBalanceRow.TrailBalanceCR = formatStringForDayEnd(pTrailBalanceCR);
                                                        }
                                                        else
                                                        {
                                                            vTrailBalanceRow.TrailBalanceDR = formatStringForDayEnd(pTrailBalanceCR);
                                                        }

                                                        // Unlike the transaction rows, the drop-down name is
                                                        // the parent's label, since this row's own Debtor is
                                                        // empty.
                                                        vTrailBalanceRow.SubRowDropDownName = pItem.Debtor;
                                                        vTrailBalanceRow.SubRowDropDownGLCode = vTrailBalanceRow.GLCode;

                                                        // Supplier rows are added in the order each
                                                        // supplier's name first appears in GRVInvoices.
                                                        vSubRowsData.Add(vTrailBalanceRow);
                                                    }
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception)
            {
                // Rethrowing with throw; keeps the original stack trace, and the partly built list
                // is discarded.
                throw;
            }

            // Reached when no exception occurred; the list holds whatever the chosen branch added,
            // possibly nothing.
            return vSubRowsData;
        }

        /// <summary>
        /// Product sale transactions for one GL code and tax rate, in this recon or any reversal.
        /// Returns null, not an empty list, when there are no transactions at all.
        /// </summary>
        private static List<AccountingTransStruct> getProductTransactions(string pSelectedGLCode, double pTax, AccountingExportStruct reportdata, int pReconID)
        {
            // A summary whose transactions include none that match gives an empty list, while a
            // summary with no transactions gives null, so callers must handle both cases.
            if (reportdata.Transactions != null && reportdata.Transactions.Count > 0)
            {
                // Reversals from any recon are included. The tax rate is compared as doubles with
                // ==, so it must match exactly.
                return reportdata.Transactions.Where(T => (T.ReconID == pReconID || T.IsReversal)
                    && T.ProductID > 0 && pSelectedGLCode == T.GLCode && pTax == T.TaxPercentage).ToList();
            }
            return null;
        }

        /// <summary>
        /// Levy transactions filtered the same way as products. Returns null when the summary has
        /// no transactions.
        /// </summary>
        private static List<AccountingTransStruct> getLevyTransactions(string pSelectedGLCode, double pTax, AccountingExportStruct reportdata, int pReconID)
        {
            if (reportdata.Transactions != null && reportdata.Transactions.Count > 0)
            {
                // Same filter shape as the product filter, with LevyID in place of ProductID. A
                // transaction with both IDs set would appear in both lists.
                return reportdata.Transactions.Where(T => (T.ReconID == pReconID || T.IsReversal)
                    && T.LevyID > 0 && pSelectedGLCode == T.GLCode && pTax == T.TaxPercentage).ToList();
            }
            return null;
        }

        /// <summary>
        /// Expense transactions for the GL code and tax rate, leaving out expense type 24. Returns
        /// null when there are no transactions.
        /// </summary>
        private static List<AccountingTransStruct> getExpenseTransactions(string pSelectedGLCode, double pTax, AccountingExportStruct reportdata, int pReconID)
        {
            if (reportdata.Transactions != null && reportdata.Transactions.Count > 0)
            {
                // Besides the ID field, the type 24 test is the only difference from the product
                // and levy filters.
                return reportdata.Transactions.Where(T => (T.ReconID == pReconID || T.IsReversal)
                    && T.ExpenseTypeID > 0 && T.ExpenseTypeID != 24 && pSelectedGLCode == T.GLCode && pTax == T.TaxPercentage).ToList();
            }
            return null;
        }

        /// <summary>
        /// Payment transactions whose deposit status at the close date equals pIsDeposits. Only the
        /// Value of pTax, the tax rate, is compared; the Key is not used.
        /// </summary>
        private static List<AccountingTransStruct> getPaymentTransactions(string pSelectedGLCode, bool pIsDeposits,
            KeyValuePair<int, double> pTax, AccountingExportStruct reportdata, int pReconID)
        {
            if (reportdata.Transactions != null && reportdata.Transactions.Count > 0)
            {
                // The && tests short-circuit, so IsDeposit runs only for transactions that have
                // already passed the recon, payment type and GL tests. It is given the close date
                // from the same summary.
                return reportdata.Transactions.Where(T => (T.ReconID == pReconID || T.IsReversal)
                    && T.PaymentTypeID > 0 && pSelectedGLCode == T.GLCode &&
                        pIsDeposits == GarletorAccountingExports.IsDeposit(T, reportdata.Balances.CloseDate) && pTax.Value == T.TaxPercentage).ToList();
            }
            return null;
        }

        /// <summary>
        /// Convenience overload that throws away the out value of the full
        /// AccountingSummaryDeposits.
        /// </summary>
        public static List<AccountingSummaryDepositsModel> AccountingSummaryDeposits(
            AccountingExportStruct ReportData,
            AccountingSummaryDepositsReportType pReportType,
            Infrastructure.Common.Enums.ReportAccountingType pAccountingType,
            int pReconID)
        {
            // Receives the out value from the five-argument overload, which is then discarded;
            // only the list is returned to the caller.
            decimal ignore;
            return AccountingSummaryDeposits(ReportData, pReportType, pAccountingType, pReconID, out ignore);
        }
        #endregion 
    }
}
