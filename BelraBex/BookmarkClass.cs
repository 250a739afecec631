/*
 * Renders a debtor statement as one HTML table string by walking the invoices, payments, expenses,
 * allocations and paid commissions held on an SdhDebtorModel. Each cell comes from getTableData.
 * Amounts go through getExchangeValue when the venue's foreign currency is active and local rates
 * are not shown, and mayNotShow decides row by row whether a row is dropped by date or by balance
 * for the statement type. A running balance threads through the invoice, unallocated payment and
 * uninvoiced expense sections in that order; the later allocation and commission sections print
 * amounts without changing it. Allocations are tied to invoices by invoice ID and to payments or
 * expenses by transaction ID, so the one allocation list is scanned many times.
 */
using System;
using System.Collections.Generic;
using System.Data;
using Infrastructure.Common;
using Infrastructure.Common.Models;
using Infrastructure.Common.Structs;
using Infrastructure.Common.Enums;
using System.Data.SqlTypes;

namespace BelraBex
{
    public partial class BookmarkClass
    {
        /// <summary>
        /// Builds the statement table as one HTML string: invoices with their allocations, then
        /// unallocated payments, then uninvoiced expenses, then (unless the statement is summary
        /// only) invoices with allocated payments or expenses, then paid commissions. pBalance and
        /// pUnAllocated give the caller the statement's balance and its unallocated total. With a
        /// null pDebtor only the header row is written, and the closing tbody and table tags are
        /// not added.
        /// </summary>
        private string getStatementTransactions(HTMLDocType pHTMLDocType, List<sTransDispInfo> pTrans, out decimal pBalance, out decimal pUnAllocated, SdhDebtorModel pDebtor, DateTime pStartDate, DateTime pEndDate, StatementType pStatementType)
        {
            // format statement rows
            string lHTMLStyle = "##000000";
            // The table and tbody open here on every path but close only inside the pDebtor !=
            // null branch at the end, so any new branch or early exit has to keep the opening and
            // closing tags paired.
            string lStrHTML = "<table border=\"0\" cellpadding=\"3\" cellspacing=\"1\" style=\"table-layout: fixed;  width:100%\">";
            lStrHTML += "<tbody>";

            // set up headers
            lStrHTML += "<tr style=\"border-bottom: 2px;\">";
            // The five header cells have widths of 20, 14, 34, 16 and 16 percent, which sum to 100
            // under the fixed table layout. Every full data row below writes exactly five cells to
            // line up with them, so adding or removing a column means changing every row builder
            // in this method.
            lStrHTML += "<th style=\"background-color:" + lHTMLStyle + "; font-family: Arial, Helvetica, sans-serif; text-align:left; vertical-align:middle; width:20%\"><span style=\"color:" + lHTMLStyle + "\">Date</span></th>";
            lStrHTML += "<th style=\"background-color:" + lHTMLStyle + "; font-family: Arial, Helvetica, sans-serif; text-align:left; vertical-align:middle; width:14%\"><span style=\"color:" + lHTMLStyle + "\">Invoice #</span></th>";
            lStrHTML += "<th style=\"background-color:" + lHTMLStyle + "; font-family: Arial, Helvetica, sans-serif; text-align:left; vertical-align:middle; width:34%\"><span style=\"color:" + lHTMLStyle + "\">Description</span></th>";
            {
                lStrHTML += "<th style=\"background-color:" + lHTMLStyle + "; font-family: Arial, Helvetica, sans-serif; text-align:right; vertical-align:middle; width:16%\"><span style=\"color:" + lHTMLStyle + "\">Amount</span></th>";
                lStrHTML += "<th style=\"background-color:" + lHTMLStyle + "; font-family: Arial, Helvetica, sans-serif; text-align:right; vertical-align:middle; width:16%\"><span style=\"color:" + lHTMLStyle + "\">Balance</span></th>";
            }
            lStrHTML += "</tr>";

            // start totals
            pBalance = 0M;
            // Both out values are set before any branch, so a null debtor or a debtor with no rows
            // that pass the filters returns zero for each.
            pUnAllocated = 0M;

            // Scratch sum shared by the payment, expense and allocation loops. Each loop resets it
            // to zero for each transaction before summing, so no value carries from one
            // transaction to the next.
            decimal lTransAllocations = 0M;

            // process invoices first
            if (pDebtor != null)
            {
                // Marks whether the current section's caption has been written. It is reset before
                // each section and set by the first row that passes that section's filters, so a
                // section with no qualifying rows gets no caption at all.
                bool lWriteAction = false;

                // store invoices with allocations
                List<int> lInvoicesWithAllocations = new List<int>();

                // Balance shown in the last column. It builds up through the invoice, unallocated
                // payment and uninvoiced expense sections in that order, so each row's figure
                // depends on every row printed before it.
                decimal lRunningBalance = 0.0M;

                // With no invoice list the whole invoice section is skipped, but the payment,
                // expense and commission sections still run.
                if (pDebtor.DebtorInvoices != null)
                    // loop through them
                    for (int i = 0; i < pDebtor.DebtorInvoices.Count; i++)
                    {
                        // set invoice to a variable
                        DebtorInvoice lInvoice = pDebtor.DebtorInvoices[i];

                        // account debtors also hold the customer history, which may not show
                        if (pDebtor.AccountID > 0 && pDebtor.ReservationID <= 0)
                        {
                            // Only a debtor with an account and no reservation passes the invoice
                            // balance and statement type to mayNotShow. A true result drops the
                            // invoice together with its allocation rows and its share of pBalance.
                            if (mayNotShow(lInvoice.mBalance, pStatementType))
                                continue;
                        }

                        // The date filter applies to every kind of debtor. A skipped invoice adds
                        // nothing to the running balance or to pBalance.
                        if (mayNotShow(lInvoice.mDate, pStartDate, pEndDate, pStatementType))
                            continue;

                        // Invoices with a zero or negative ID are dropped here, after the date
                        // check. The later allocated-invoice section does not repeat this check.
                        if (lInvoice.mInvoiceID <= 0)
                            continue;

                        // set up holder for the allocations
                        decimal lInvoicedAllocations = 0M;

                        // check if any allocations exist and find them for this invoice
                        if (pDebtor.PaymentAllocations != null)
                            foreach (DebtorTrans lAllocation in pDebtor.PaymentAllocations)
                                if (lAllocation.mInvoiceID == lInvoice.mInvoiceID)
                                    lInvoicedAllocations += lAllocation.mAmount;


                        // account debtors show the invoice total less its allocations
                        decimal lVarianceAmount = lInvoice.mTotal;
                        // For an account debtor the amount column shows the total minus the summed
                        // allocations, and the allocation rows below add each allocation back, so
                        // the running balance rises by exactly the invoice total. Example with a
                        // total of 100 and allocations summing to -30: an account debtor shows 130
                        // and then -30, a net of +100; any other debtor shows 100 and then -30, a
                        // net of +70.
                        if (pDebtor.AccountID > 0 && pDebtor.ReservationID <= 0)
                        {
                            lVarianceAmount = lVarianceAmount - lInvoicedAllocations;
                        }

                        // add this invoice to the balance
                        lRunningBalance += lVarianceAmount;


                        // show the lines
                        lStrHTML += "<tr>";
                        // A separate one-cell row carries the invoice caption above the invoice's
                        // detail row.
                        lStrHTML += getTableData("Invoice " + lInvoice.mInvoiceID.ToString(), true, "left", 1); // invoice number heading here
                        lStrHTML += "</tr>";
                        lStrHTML += "<tr>";
                        // A date equal to SqlDateTime.MinValue counts as unset and leaves the cell
                        // empty. Any other date is written as a two-digit day, the full month name
                        // and a two-digit year.
                        lStrHTML += getTableData(lInvoice.mDate!=SqlDateTime.MinValue.Value?lInvoice.mDate.ToString("dd MMMM yy"):"", true, "left", 1); // Date here
                        lStrHTML += getTableData(lInvoice.mInvoiceID.ToString(), true, "center", 1); // invoice number here
                            // The voucher is added in parentheses only when it is non-empty. For
                            // example, description Stay with voucher AB1 becomes Stay (AB1).
                            lStrHTML += getTableData(lInvoice.mDescription + (String.IsNullOrEmpty(lInvoice.mVoucher)?"":" (" + lInvoice.mVoucher + ")"), true, "left", 1); // description and voucher here
                        // Amounts go through getExchangeValue only when the venue has foreign
                        // currency active and local rates are not requested; otherwise they print
                        // with two decimal places, so 1234.5 shows as 1234.50. These invoice rows
                        // pass true as the second argument, while allocation, payment, expense and
                        // commission rows pass false.
                        if (this.mActiveVenue.ActivateForeignCurrency && !mShowLocalRates)
                        {
                            lStrHTML += getTableData(getExchangeValue(lVarianceAmount, true), true, "right", 1); // amount paid or invoice amount here
                            lStrHTML += getTableData(getExchangeValue(lRunningBalance, true), true, "right", 1); // running balance
                        }
                        else
                        {
                            lStrHTML += getTableData(lVarianceAmount.ToString("0.00"), true, "right", 1); // amount paid or invoice amount here
                            lStrHTML += getTableData(lRunningBalance.ToString("0.00"), true, "right", 1); // running balance 
                        }
                      
                        lStrHTML += "</tr>";

                        // add sub lines for allocations
                        {
                            // Allocations are matched here by invoice ID alone, so every
                            // allocation against this invoice is listed in list order, whatever
                            // payment or expense it came from. After this, pBalance adds the
                            // invoice's stored mBalance rather than any displayed figure, so the
                            // statement total can differ from the last running balance shown.
                            if (pDebtor.PaymentAllocations != null)
                                foreach (DebtorTrans lAllocation in pDebtor.PaymentAllocations)
                                    if (lAllocation.mInvoiceID == lInvoice.mInvoiceID)
                                    {
                                        // add this allocation to the balance
										lRunningBalance += lAllocation.mAmount;

                                        // Each allocation row leaves the invoice number cell
                                        // empty, and its balance cell shows the running balance
                                        // after that allocation has been added.
                                        lStrHTML += "<tr>";
                                        lStrHTML += getTableData(lAllocation.mDate!=SqlDateTime.MinValue.Value?lAllocation.mDate.ToString("dd MMMM yy"):"", true, "left", 1);
                                        lStrHTML += getTableData("", true, "center", 1);
                                        lStrHTML += getTableData(lAllocation.mDescription, true, "left", 1);
                                        if (this.mActiveVenue.ActivateForeignCurrency && !mShowLocalRates)
                                        {
                                            lStrHTML += getTableData(getExchangeValue(lAllocation.mAmount, false), true, "right", 1); // amount paid or invoice amount here
                                            lStrHTML += getTableData(getExchangeValue(lRunningBalance, false), true, "right", 1); // running balance
                                        }
                                        else
                                        {
                                            lStrHTML += getTableData(lAllocation.mAmount.ToString("0.00"), true, "right", 1);
                                            lStrHTML += getTableData(lRunningBalance.ToString("0.00"), true, "right", 1);
                                        }
                                        lStrHTML += "</tr>";

                                    }
                        }
                        // add this to the total balance for this statement
                        pBalance += lInvoice.mBalance;
                    }


                // start unallocated payments
                lWriteAction = false;

                // only payments not completely allocated
                if (pDebtor.DebtorPayments != null || pDebtor.DebtorExpenses != null)
                {
                    // The enclosing check also lets this block run when only expenses exist, so
                    // the payment list is tested again here before it is indexed.
                    if (pDebtor.DebtorPayments != null)
                    {
                        // This row of five empty cells separates invoices from payments. It is
                        // written whenever an invoice list exists, even if no invoice row was
                        // printed.
                        if (pDebtor.DebtorInvoices!=null)
                        {
                        lStrHTML += "<tr>";
                        lStrHTML += "<td></td>";
                        lStrHTML += "<td></td>";
                        lStrHTML += "<td></td>";
                        lStrHTML += "<td></td>";
                        lStrHTML += "<td></td>";
                        lStrHTML += "</tr>";
                        }

                        // process unallocated first
                        for (int i = 0; i < pDebtor.DebtorPayments.Count; i++)
                        {
                            // set up this payment
                            DebtorTrans lPayment = pDebtor.DebtorPayments[i];

                            // if this payment actually is the overpayment for a credit note ignore it..
                            // this will stop it coming up twice (once as a '-ve payment' and once as a 'CN' reduction
                            if (lPayment.mCreditNotePaid == true)
                                continue;

                            // allocations for this payment
                            lTransAllocations = 0M;
                            // Allocations are matched here by transaction ID alone, across all
                            // invoices, so the sum is everything allocated from this payment,
                            // including allocations to invoices that the filters above dropped.
                            // The fully-allocated check runs before the date check.
                            if (pDebtor.PaymentAllocations != null)
                                for (int j = 0; j < pDebtor.PaymentAllocations.Count; j++)
                                    if (pDebtor.PaymentAllocations[j].mTransactionID == lPayment.mTransactionID)
                                        lTransAllocations += pDebtor.PaymentAllocations[j].mAmount;

                            // if fully allocated there's no point showing
                            if (lTransAllocations == lPayment.mAmount)
                                continue;

                            // don't print if outside date range
                            if (mayNotShow(lPayment.mDate, pStartDate, pEndDate, pStatementType))
                                continue;


                            // print out header
                            if (lWriteAction == false)
                            {
                                // The caption is written just before the first payment that passes
                                // every filter.
                                lWriteAction = true;
                                lStrHTML += "<tr>";
                                lStrHTML += getTableData("Unallocated Payments", true, "left", 1);
                                lStrHTML += "</tr>";
                            }

                            // add unallocated total
                            lRunningBalance += lPayment.mAmount - lTransAllocations;

                            // Only the unallocated remainder is shown and counted. For example, a
                            // payment of 200 with allocations totalling 150 prints 50 and raises
                            // the running balance, pBalance and pUnAllocated by 50 each. A payment
                            // with allocations of exactly 200 is skipped by the equality check,
                            // while one with allocations of 250 shows as -50.
                            lStrHTML += "<tr>";
                            // An unset date again leaves the cell blank.
                            lStrHTML += getTableData(lPayment.mDate !=SqlDateTime.MinValue.Value?lPayment.mDate.ToString("dd MMMM yy"):"", true, "left", 1);
                            lStrHTML += getTableData("", true, "center", 1);
                            lStrHTML += getTableData(lPayment.mDescription, true, "left", 1);
                            if (this.mActiveVenue.ActivateForeignCurrency && !mShowLocalRates)
                            {
                                // The remainder, not the full payment, is converted. The running
                                // balance passed next already includes that remainder.
                                lStrHTML += getTableData(getExchangeValue(lPayment.mAmount - lTransAllocations, false), true, "right", 1);
                                lStrHTML += getTableData(getExchangeValue(lRunningBalance, false), true, "right", 1);
                            }
                            else
                            {
                                lStrHTML += getTableData((lPayment.mAmount - lTransAllocations).ToString("0.00"), true, "right", 1);
                                lStrHTML += getTableData(lRunningBalance.ToString("0.00"), true, "right", 1);
                            }
                            lStrHTML += "</tr>";

                            // update overall balances
                            pBalance += lPayment.mAmount - lTransAllocations;
                            // pUnAllocated collects only these payment remainders and the expense
                            // remainders below; invoices never add to it.
                            pUnAllocated += lPayment.mAmount - lTransAllocations;
                        }
                    }
                    // start uninvoiced expenses
                    lWriteAction = false;

                    // only expenses not completely allocated
                    if (pDebtor.DebtorExpenses != null)
                    {
                        // Unlike the payment spacer, this empty five-cell row is written whenever
                        // an expense list exists, even if no expense passes the filters below.
                        lStrHTML += "<tr>";
                        lStrHTML += "<td></td>";
                        lStrHTML += "<td></td>";
                        lStrHTML += "<td></td>";
                        lStrHTML += "<td></td>";
                        lStrHTML += "<td></td>";
                        lStrHTML += "</tr>";

                        // process unallocated first
                        for (int i = 0; i < pDebtor.DebtorExpenses.Count; i++)
                        {
                            // set up this expense
                            DebtorTrans lExpense = pDebtor.DebtorExpenses[i];

                            // allocations for this expense
                            lTransAllocations = 0M;
                            // Matching works as it does for payments: the sum covers every
                            // allocation made from this expense to any invoice, and an expense
                            // whose allocations equal its amount is skipped before its date is
                            // checked.
                            if (pDebtor.PaymentAllocations != null)
                                for (int j = 0; j < pDebtor.PaymentAllocations.Count; j++)
                                    if (pDebtor.PaymentAllocations[j].mTransactionID == lExpense.mTransactionID)
                                        lTransAllocations += pDebtor.PaymentAllocations[j].mAmount;

                            // if fully allocated there's no point showing
                            if (lTransAllocations == lExpense.mAmount)
                                continue;

                            // don't print if outside date range
                            if (mayNotShow(lExpense.mDate, pStartDate, pEndDate, pStatementType))
                                continue;



                            // print out header
                            if (lWriteAction == false)
                            {
                                // The caption is written just before the first expense that passes
                                // every filter.
                                lWriteAction = true;
                                lStrHTML += "<tr>";
                                lStrHTML += getTableData("Uninvoiced Expenses", true, "left", 1);
                                lStrHTML += "</tr>";
                            }

                            // add unallocated total
                            lRunningBalance += lExpense.mAmount - lTransAllocations;

                            // Expense remainders continue the same running balance after the
                            // payments. The last balance in this section therefore covers the
                            // shown invoices, unallocated payments and uninvoiced expenses
                            // together.
                            lStrHTML += "<tr>";
                            lStrHTML += getTableData(lExpense.mDate != SqlDateTime.MinValue.Value ? lExpense.mDate.ToString("dd MMMM yy") : "", true, "left", 1);
                            lStrHTML += getTableData("", true, "center", 1);
                            lStrHTML += getTableData(lExpense.mDescription, true, "left", 1);
                            if (this.mActiveVenue.ActivateForeignCurrency && !mShowLocalRates)
                            {
                                lStrHTML += getTableData(getExchangeValue(lExpense.mAmount - lTransAllocations, false), true, "right", 1); // amount paid or invoice amount here
                                lStrHTML += getTableData(getExchangeValue(lRunningBalance, false), true, "right", 1); // running balance
                            }
                            else
                            {
                                // As with payments, only the remainder is printed, with its sign
                                // kept, so over-covering allocations give a negative amount.
                                lStrHTML += getTableData((lExpense.mAmount - lTransAllocations).ToString("0.00"), true, "right", 1);
                                lStrHTML += getTableData(lRunningBalance.ToString("0.00"), true, "right", 1);
                            }
                            lStrHTML += "</tr>";

                            // update overall balances
                            pBalance += lExpense.mAmount - lTransAllocations;
                            // Expense remainders count toward pUnAllocated just as payment
                            // remainders do, so that total mixes both kinds.
                            pUnAllocated += lExpense.mAmount - lTransAllocations;
                        }
                    }
                }
                // an account summary leaves out the allocation details
                if (pStatementType != StatementType.AccountSummaryOnly)
                {
                    // start invoices with allocations
                    lWriteAction = false;

                    // print any payment or expense allocations not printed
                    if (pDebtor.DebtorInvoices != null)
                        for (int i = 0; i < pDebtor.DebtorInvoices.Count; i++)
                        {
                            // set up invoice
                            DebtorInvoice lInvoice = pDebtor.DebtorInvoices[i];
                            // The payment and expense loops below share this flag, so an invoice
                            // with both allocated payments and allocated expenses gets one header
                            // row, printed before the first one that qualifies. This section
                            // applies neither the invoice ID check nor the invoice date check;
                            // rows are filtered only by the date of the payment or expense itself.
                            bool lPrintedInvoice = false;

                            // pull out any payments for this invoice
                            if (pDebtor.DebtorPayments != null)
                                for (int j = 0; j < pDebtor.DebtorPayments.Count; j++)
                                {
                                    // sum the allocations of this payment to this invoice
                                    DebtorTrans lPayment = pDebtor.DebtorPayments[j];
                                    // Here an allocation has to match both the payment's
                                    // transaction ID and this invoice's ID, which gives the part
                                    // of the payment applied to this invoice. A payment whose
                                    // matching allocations net to zero is skipped just like a
                                    // payment with none.
                                    lTransAllocations = 0M;
                                    if (pDebtor.PaymentAllocations != null)
                                        for (int k = 0; k < pDebtor.PaymentAllocations.Count; k++)
                                            if (pDebtor.PaymentAllocations[k].mTransactionID == lPayment.mTransactionID
                                                && lInvoice.mInvoiceID == pDebtor.PaymentAllocations[k].mInvoiceID)
                                                lTransAllocations += pDebtor.PaymentAllocations[k].mAmount;

                                    // skip if nothing is allocated to this invoice
                                    if (lTransAllocations == 0)
                                        continue;


                                    // don't print if outside date range
                                    if (mayNotShow(lPayment.mDate, pStartDate, pEndDate, pStatementType))
                                        continue;

                                    // print the header for this group
                                    if (lWriteAction == false)
                                    {
                                        // The expense loop below shares this flag, so the caption
                                        // appears once for the whole section, before the first
                                        // invoice that qualifies.
                                        lWriteAction = true;
                                        lStrHTML += "<tr>";
                                        lStrHTML += getTableData("Invoices with allocated Payments or Expenses", true, "left", 1);
                                        lStrHTML += "</tr>";
                                    }

                                    // add this invoice to the list printed if not already existing
                                    if (lInvoicesWithAllocations.Contains(lInvoice.mInvoiceID) == false)
                                        lInvoicesWithAllocations.Add(lInvoice.mInvoiceID);

                                    // print the invoice header
                                    if (lPrintedInvoice == false)
                                    {
                                        lPrintedInvoice = true;

                                        // The invoice header shows the full invoice total, not the
                                        // allocated part, and leaves the balance cell blank.
                                        // Nothing in this section changes the running balance,
                                        // pBalance or pUnAllocated.
                                        lStrHTML += "<tr>";
                                        lStrHTML += getTableData(lInvoice.mDate !=SqlDateTime.MinValue.Value ? lInvoice.mDate.ToString("dd MMMM yy") : "", true, "left", 1);
                                        lStrHTML += getTableData(lInvoice.mInvoiceID.ToString(), true, "center", 1);
                                        lStrHTML += getTableData(lInvoice.mDescription + (String.IsNullOrEmpty(lInvoice.mVoucher)?"":" (" + lInvoice.mVoucher + ")"), true, "left", 1);
                                        if (this.mActiveVenue.ActivateForeignCurrency && !mShowLocalRates)
                                        {
                                            lStrHTML += getTableData(getExchangeValue(lInvoice.mTotal, false), true, "right", 1); // amount paid or invoice amount here
                                        }
                                        else
                                        {
                                            lStrHTML += getTableData(lInvoice.mTotal.ToString("0.00"), true, "right", 1);
                                        }
                                        lStrHTML += getTableData("", true, "right", 1);
                                        lStrHTML += "</tr>";
                                    }

                                    // print payment information
                                    lStrHTML += "<tr>";
                                    // The payment row shows the payment's whole amount, so a
                                    // payment split across invoices is printed again under each of
                                    // them. For example, a payment of 200 allocated 120 to invoice
                                    // 7 and 80 to invoice 9 shows 200 under both, with sub-rows of
                                    // -120 and -80.
                                    lStrHTML += getTableData(lPayment.mDate != SqlDateTime.MinValue.Value ? lPayment.mDate.ToString("dd MMMM yy") : "", true, "left", 1);
                                    lStrHTML += getTableData("", true, "center", 1);
                                    lStrHTML += getTableData(lPayment.mDescription, true, "left", 1);
                                    if (this.mActiveVenue.ActivateForeignCurrency && !mShowLocalRates)
                                    {
                                        lStrHTML += getTableData(getExchangeValue(lPayment.mAmount, false), true, "right", 1); // amount paid or invoice amount here
                                    }
                                    else
                                    {
                                        lStrHTML += getTableData(lPayment.mAmount.ToString("0.00"), true, "right", 1);
                                    }
                                    lStrHTML += getTableData("", true, "right", 1);
                                    lStrHTML += "</tr>";
                                    // add sub lines for allocations
                                    if (pDebtor.PaymentAllocations != null)
                                        for (int k = 0; k < pDebtor.PaymentAllocations.Count; k++)
                                            if (pDebtor.PaymentAllocations[k].mTransactionID == lPayment.mTransactionID
                                                && lInvoice.mInvoiceID == pDebtor.PaymentAllocations[k].mInvoiceID)
                                            {
                                                lStrHTML += "<tr>";
                                                lStrHTML += getTableData("", true, "left", 1);
                                                lStrHTML += getTableData("", true, "center", 1);

                                                // Only allocations to this invoice pass the filter,
                                                // so the label always names the invoice being
                                                // listed.
                                                lStrHTML += getTableData("Allocated to Invoice " + pDebtor.PaymentAllocations[k].mInvoiceID.ToString(), true, "left", 1);
                                                if (this.mActiveVenue.ActivateForeignCurrency && !mShowLocalRates)
                                                {
                                                    // Allocation amounts are negated for display.
                                                    // Example: a stored 120 prints as -120.
                                                    lStrHTML += getTableData(getExchangeValue(pDebtor.PaymentAllocations[k].mAmount * -1, false), true, "right", 1); // amount paid or invoice amount here
                                                }
                                                else
                                                {
                                                    lStrHTML += getTableData((pDebtor.PaymentAllocations[k].mAmount * -1).ToString("0.00"), true, "right", 1);
                                                }
                                                lStrHTML += getTableData("", true, "right", 1);
                                                lStrHTML += "</tr>";
                                            }
                                }

                            // pull out any expenses for this invoice
                            if (pDebtor.DebtorExpenses != null)
                                for (int j = 0; j < pDebtor.DebtorExpenses.Count; j++)
                                {
                                    // sum the allocations of this expense to this invoice
                                    DebtorTrans lExpense = pDebtor.DebtorExpenses[j];
                                    // Expenses follow the same rules as payments above: an
                                    // allocation has to match both the transaction and this
                                    // invoice, a zero net sum skips the expense, and the expense's
                                    // own date is filtered.
                                    lTransAllocations = 0M;
                                    if (pDebtor.PaymentAllocations != null)
                                        for (int k = 0; k < pDebtor.PaymentAllocations.Count; k++)
                                            if (pDebtor.PaymentAllocations[k].mTransactionID == lExpense.mTransactionID
                                                && lInvoice.mInvoiceID == pDebtor.PaymentAllocations[k].mInvoiceID)
                                                lTransAllocations += pDebtor.PaymentAllocations[k].mAmount;

                                    // skip if nothing is allocated to this invoice
                                    if (lTransAllocations == 0)
                                        continue;


                                    // don't print if outside date range
                                    if (mayNotShow(lExpense.mDate, pStartDate, pEndDate, pStatementType))
                                        continue;

                                    // print the header for this group
                                    if (lWriteAction == false)
                                    {
                                        // The caption is written here only if no payment in this
                                        // section has written it already.
                                        lWriteAction = true;
                                        lStrHTML += "<tr>";
                                        lStrHTML += getTableData("Invoices with allocated Payments or Expenses", true, "left", 1);
                                        lStrHTML += "</tr>";
                                    }

                                    // add this invoice to the list printed if not already existing
                                    if (lInvoicesWithAllocations.Contains(lInvoice.mInvoiceID) == false)
                                        lInvoicesWithAllocations.Add(lInvoice.mInvoiceID);

                                    // print the invoice header
                                    if (lPrintedInvoice == false)
                                    {
                                        // If a payment already printed this invoice's header, the
                                        // flag is still set and the expense rows appear under that
                                        // header with no second one.
                                        lPrintedInvoice = true;

                                        lStrHTML += "<tr>";
                                        lStrHTML += getTableData(lInvoice.mDate !=SqlDateTime.MinValue.Value ? lInvoice.mDate.ToString("dd MMMM yy") : "", true, "left", 1);
                                        lStrHTML += getTableData(lInvoice.mInvoiceID.ToString(), true, "center", 1);
                                        lStrHTML += getTableData(lInvoice.mDescription + (String.IsNullOrEmpty(lInvoice.mVoucher)?"":" (" + lInvoice.mVoucher + ")"), true, "left", 1);
                                        if (this.mActiveVenue.ActivateForeignCurrency && !mShowLocalRates)
                                        {
                                            lStrHTML += getTableData(getExchangeValue(lInvoice.mTotal, false), true, "right", 1); // amount paid or invoice amount here
                                        }
                                        else
                                        {
                                            lStrHTML += getTableData(lInvoice.mTotal.ToString("0.00"), true, "right", 1);
                                        }
                                        lStrHTML += getTableData("", true, "right", 1);
                                        lStrHTML += "</tr>";
                                    }

                                    // print expense information
                                    lStrHTML += "<tr>";
                                    // Like the payment row above, the expense row shows its full
                                    // amount with a blank balance cell, and its sub-rows show each
                                    // allocation to this invoice negated.
                                    lStrHTML += getTableData(lExpense.mDate != SqlDateTime.MinValue.Value ? lExpense.mDate.ToString("dd MMMM yy") : "", true, "left", 1);
                                    lStrHTML += getTableData("", true, "center", 1);
                                    lStrHTML += getTableData(lExpense.mDescription, true, "left", 1);
                                    if (this.mActiveVenue.ActivateForeignCurrency && !mShowLocalRates)
                                    {
                                        lStrHTML += getTableData(getExchangeValue(lExpense.mAmount, false), true, "right", 1); // amount paid or invoice amount here
                                    }
                                    else
                                    {
                                        lStrHTML += getTableData(lExpense.mAmount.ToString("0.00"), true, "right", 1);
                                    }
                                    lStrHTML += getTableData("", true, "right", 1);
                                    lStrHTML += "</tr>";
                                    // add sub lines for allocations
                                    if (pDebtor.PaymentAllocations != null)
                                        for (int k = 0; k < pDebtor.PaymentAllocations.Count; k++)
                                            if (pDebtor.PaymentAllocations[k].mTransactionID == lExpense.mTransactionID
                                                && lInvoice.mInvoiceID == pDebtor.PaymentAllocations[k].mInvoiceID)
                                            {
                                                lStrHTML += "<tr>";
                                                lStrHTML += getTableData("", true, "left", 1);
                                                lStrHTML += getTableData("", true, "center", 1);

                                                lStrHTML += getTableData("Allocated to Invoice " + pDebtor.PaymentAllocations[k].mInvoiceID.ToString(), true, "left", 1);
                                                if (this.mActiveVenue.ActivateForeignCurrency && !mShowLocalRates)
                                                {
                                                    lStrHTML += getTableData(getExchangeValue(pDebtor.PaymentAllocations[k].mAmount * -1, false), true, "right", 1); // amount paid or invoice amount here
                                                }
                                                else
                                                {
                                                    lStrHTML += getTableData((pDebtor.PaymentAllocations[k].mAmount * -1).ToString("0.00"), true, "right", 1);
                                                }
                                                lStrHTML += getTableData("", true, "right", 1);
                                                lStrHTML += "</tr>";
                                            }
                                }
                        }

                    // show commissions that have been paid
                    lWriteAction = false;
                    // Paid commissions are listed apart from invoices and allocations. Rows not
                    // flagged as paid are skipped, and the caption appears only once a paid
                    // commission passes the date filter.
                    if (pDebtor.DebtorCommisionsPaid != null)
                        for (int i = 0; i < pDebtor.DebtorCommisionsPaid.Count; i++)
                        {
                            DebtorCommTrans lCommTrx = pDebtor.DebtorCommisionsPaid[i];

                            if (!lCommTrx.mIsPaid)
                                continue;

                            // The filter uses the paid date, but the row below shows mDate, so the
                            // displayed date can differ from the one that decided inclusion.
                            if (mayNotShow(lCommTrx.mDatePaid, pStartDate, pEndDate, pStatementType))
                                continue;

                            if (lWriteAction == false)
                            {
                                lWriteAction = true;
                                lStrHTML += "<tr>";
                                lStrHTML += getTableData("Commission Transactions Paid", true, "left", 1);
                                lStrHTML += "</tr>";
                            }

                            // Commission rows show an amount and a blank balance cell, and add
                            // nothing to the running balance or to either out total.
                            lStrHTML += "<tr>";
                            lStrHTML += getTableData(lCommTrx.mDate != SqlDateTime.MinValue.Value ? lCommTrx.mDate.ToString("dd MMMM yy") : "", true, "left", 1);
                            lStrHTML += getTableData("", true, "center", 1);
                            lStrHTML += getTableData(lCommTrx.mDescription, true, "left", 1);
                            if (this.mActiveVenue.ActivateForeignCurrency && !mShowLocalRates)
                            {
                                lStrHTML += getTableData(getExchangeValue(lCommTrx.mAmount, false), true, "right", 1); // amount paid or invoice amount here
                            }
                            else
                            {
                                lStrHTML += getTableData(lCommTrx.mAmount.ToString("0.00"), true, "left", 1);
                            }
                            lStrHTML += getTableData("", true, "left", 1);
                            lStrHTML += "</tr>";
                        }
                }
                // These closing tags come after every section and only on the non-null debtor
                // path, matching the tbody and table opened at the top.
                lStrHTML += "</tbody>";
                lStrHTML += "</table>";
            }
            // Both out totals have been set on every path by this point. The returned markup is
            // built purely by string concatenation, with no escaping of descriptions or vouchers
            // applied in this method.
            return lStrHTML;
        }
    }
}
