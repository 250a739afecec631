/*
 * Turns one recon range of day-end accounting data into labels, a flat list of formatted rows and
 * audit totals. The transactions are first split into filtered lists, one per section, and then
 * each revenue centre is walked once. For every section, the first transaction of each GL code
 * goes with a tax pair, the centre and the range to getSalesBalances, getBalances,
 * getExpenseBalances or getPaymentBalances. The rows and subtotals are appended in report order.
 * Per-centre totals restart on every pass, while lmodel, the grand sums and BankTransFee carry
 * across centres into the closing rows.
 */
using Infrastructure.Common.Models;
using Infrastructure.Common.Structs;
using System;
using System.Collections.Generic;
using System.Linq;
using Infrastructure.Common.Enums;

namespace BelraBex
{
    public partial class DayEndAnalysisClass
    {
        #region public Methods

        /// <summary>
        /// Builds the day-end accounting summary rows for the report range pStartReconID..pReconID.
        /// The rows go in this order: a heading per revenue centre, then sales, levies, returns,
        /// expenses, credit notes, deposits and payments for that centre. After all centres come
        /// the optional "Other" section, the grand totals and the supplier goods-received block.
        /// The labels are always filled. Body rows are built only when there are transactions or
        /// GRV invoices. Any exception is rethrown unchanged to the caller.
        /// </summary>
        public static AccountingSummaryExportModel AccountingSummaryExportPrintReport(AccountingExportStruct pReportData, int pStartReconID, int pReconID, ReportAccountingType AccountingType, bool pDisplayRevCentres = false)
        {
            #region Accomodation Tags
            try
            {
                // Every heading, value row, subtotal and blank spacer lands in this one list in
                // the order it is added, and nothing reorders it afterwards. The output is
                // therefore structured by position alone. Moving a block of code moves its rows in
                // the report, and a reader of Rows finds the sections only by their order and the
                // bold text rows.
                List<AccountingSummaryExportRow> lBodyFromPreview = new List<AccountingSummaryExportRow>();
                // lRow is only a holder. Each row is a new object, assigned just before it is
                // filled and added, so reusing the variable leaves the rows already in the list
                // untouched.
                AccountingSummaryExportRow lRow;
                // The labels are returned even when there is no body, so a caller always gets the
                // balances, both dates and the recon number text.
                AccountingSummaryExportLabel lLabels = new AccountingSummaryExportLabel();
                // lmodel is made once, and its totals are raised with += inside the centre loop,
                // so after the loop they hold the sums over every centre. RevenueTotal is the only
                // total set with = after the loop.
                AccountingSummaryExportTotals lmodel = new AccountingSummaryExportTotals();

                // Only the SARS Other section adds to lBankFee. For every other accounting type it
                // stays zero, and the Grand Total Other row that reads it is never printed.
                decimal lBankFee = 0;
                // The labels are filled before the emptiness check, so even an empty report has
                // balances and dates. The dates use the current culture's month names.
                lLabels.OpenBalanceLabel = formatStringForDayEnd(pReportData.Balances.OpeningBalance);
                // formatStringForDayEnd produces the text of every amount and rate column in this
                // report. A change to its format therefore changes balances, rows and totals
                // together.
                lLabels.CloseBalanceLabel = formatStringForDayEnd(pReportData.Balances.ClosingBalance);
                lLabels.CloseDateLabel = pReportData.Balances.CloseDate.ToString("dd MMM yyyy");
                lLabels.FromDateLabel = pReportData.Balances.FromDate.ToString("dd MMM yyyy");

                int Close = pReconID;

                // Under KEMPAY a recon ID of -2 is shown as 0. This changes only the label;
                // pReconID and pStartReconID are passed to the filters unchanged.
                if (AccountingType == ReportAccountingType.KEMPAY && Close == -2)
                {
                    Close = 0;
                }

                // Open gets the same KEMPAY mapping as Close. With both at -2 the label reads just
                // 0, and with a start of -2 and a close of 7 it reads 0 - 7. Under any other type,
                // -2 prints as -2.
                int Open = pStartReconID;
                if (AccountingType == ReportAccountingType.KEMPAY && Open == -2)
                {
                    Open = 0;
                }
                // The label reads "5 - 9" when Open is 5 and Close is 9, and just "9" when both
                // are 9.
                lLabels.CloseNoLabel = (Open == Close ? string.Empty : Open.ToString() + " - ") + Close.ToString();

                // Only transactions or GRV invoices start the body. With nothing but GRV credit
                // notes, no rows are built and only the labels are returned.
                if ((pReportData.Transactions != null && pReportData.Transactions.Count > 0)
                    || (pReportData.GRVInvoices != null && pReportData.GRVInvoices.Count > 0))
                {
                    // The venue is read once here and reused by the deposit and deposit-reversal
                    // blocks, which read the cache again only if this value is null.
                    SdlVenueInfoModel lActiveVenue = SdlCache.ActiveVenue;

                    // These are the distinct (TaxID, percentage) pairs across all transactions.
                    // Every section makes at most one row per GL code per pair, so one tax ID used
                    // at two rates gives two rows.
                    List<KeyValuePair<int, double>> lTaxes = new List<KeyValuePair<int, double>>();
                    List<int> lInvoicesIDs = new List<int>();//invoice no.
                    // The same null-or-empty test is repeated for every filtered list below, so a
                    // null transaction list behaves exactly like an empty one throughout the
                    // method.
                    if (pReportData.Transactions != null && pReportData.Transactions.Count > 0)
                    {
                        // lTaxes keeps the order in which pairs are first seen, and every section
                        // walks it in that order. The rows for one GL code therefore follow the
                        // order in which their rates first appear. Transactions carrying (1, 15),
                        // (1, 15), (2, 0) and (1, 14) give the three pairs (1, 15), (2, 0) and (1,
                        // 14).
                        for (int i = 0; i < pReportData.Transactions.Count; i++)//get taxes and collate for all sales
                        {
                            // Rates are compared as exact doubles, so rates that differ only in
                            // the last digits count as separate entries.
                            if (!lTaxes.Any(K => K.Key == pReportData.Transactions[i].TaxID
                            && K.Value == pReportData.Transactions[i].TaxPercentage))
                                lTaxes.Add(new KeyValuePair<int, double>(pReportData.Transactions[i].TaxID, pReportData.Transactions[i].TaxPercentage));

                            // Invoice IDs are collected only under SARS, once each, and only when
                            // positive.
                            if (AccountingType == ReportAccountingType.SARS)
                            {
                                if (pReportData.Transactions[i].InvoiceID > 0 && !lInvoicesIDs.Contains(pReportData.Transactions[i].InvoiceID))
                                    lInvoicesIDs.Add(pReportData.Transactions[i].InvoiceID);
                            }
                            // Reversals get OrigTranIsDeposit set here, before the filtered lists
                            // below are built from the same list, so every section sees the flag.
                            // A reversal counts as a deposit only when it has a reservation and
                            // its effective date is after the previous close date. Without a
                            // reservation it is always false. This changes
                            // pReportData.Transactions in place, and that list is returned to the
                            // caller as ReportData.
                            if (pReportData.Transactions[i].IsReversal)
                            {
                                // The element is copied out, changed and stored back. For a
                                // value-type element a list indexer only returns a copy, so
                                // changing it in place would be lost or rejected.
                                AccountingTransStruct lReversal = pReportData.Transactions[i];
                                lReversal.OrigTranIsDeposit = lReversal.ReservationID > 0 ? lReversal.EffectiveDate > pReportData.Balances.PrevCloseDate : false;
                                pReportData.Transactions[i] = lReversal;
                            }
                        }
                    }

                    //if no sales exist.
                    if (lTaxes.Count <= 0)
                        lTaxes.Add(new KeyValuePair<int, double>(0, 0));//add no taxes to add all blank values e.g. no sales found

                    //all revenue centres plus unspecified.
                    List<SdlLookupElement> lRevenueCentres = new List<SdlLookupElement>(){new SdlLookupElement(){ID = -1,
                        name = "Unspecified"}};
                    // Without revenue centres the loop runs once, for "Unspecified" (-1). Every
                    // per-centre skip tests pDisplayRevCentres first, so in that case all
                    // transactions fall into the one pass.
                    if (pDisplayRevCentres)
                        lRevenueCentres.AddRange(SdlCache.LuLookupPOSRevenueIDs.List);

                    #region Variables

                    // These lists and totals are assigned again at the top of every centre pass.
                    // Declaring them here only gives them a scope outside the loop; their values
                    // before the first pass are never read.
                    List<AccountingSummaryExportRow> lSales = new List<AccountingSummaryExportRow>();
                    List<AccountingSummaryExportRow> lReturns = new List<AccountingSummaryExportRow>();
                    List<AccountingSummaryExportRow> lSalesIsReversal = new List<AccountingSummaryExportRow>();
                    List<AccountingSummaryExportRow> lLevies = new List<AccountingSummaryExportRow>();
                    List<AccountingSummaryExportRow> lExpenses = new List<AccountingSummaryExportRow>();
                    List<AccountingSummaryExportRow> lCreditNotes = new List<AccountingSummaryExportRow>();
                    // TotalExclCheckSales and TotalTaxCheckSales gather both accommodation and
                    // non-accommodation sales, because both sales blocks add to this same pair.
                    decimal TotalExclCheckSales = 0m;
                    decimal TotalTaxCheckSales = 0m;

                    // Each of these pairs holds the inclusive sum first and its tax part second.
                    // Every subtotal prints the first as incl, the second as tax, and the first
                    // less the second as excl, so 92.00 and 12.00 print as 92.00, 12.00 and 80.00.
                    decimal TotalIncLevies = 0m, TotalTaxLevies = 0m;

                    decimal TotalIncReturns = 0m, TotalTaxReturns = 0m;

                    decimal TotalIncExpenses = 0m, TotalTaxExpenses = 0m;

                    decimal TotalIncCreditNotes = 0m, TotalTaxCreditNotes = 0m;

                    AccountingExportStruct ldts;
                    // Each section gets its own AccountingExportStruct, holding the same Balances
                    // and its own filtered list, because the balance helpers and addDetails are
                    // handed a whole struct rather than a bare list. The lists are filled once,
                    // before the centre loop, and each centre pass picks its transactions from
                    // them.
                    ldts = new AccountingExportStruct();
                    ldts.Balances = pReportData.Balances;
                    ldts.Details = new List<AccountingExportDetailsStruct>();
                    // The sales lists are built once, outside the centre loop, and filtered by
                    // isSales against the report range. Accommodation and other products go into
                    // separate structures so their rows can be tagged IsAccom.
                    ldts.Transactions = pReportData.Transactions != null && pReportData.Transactions.Count > 0 ?
                              pReportData.Transactions.Where(T => isSales(T, pStartReconID, pReconID, AccountingType) && !SdhProduct.IsAccommodation(T.ProductID)).ToList()
                              : new List<AccountingTransStruct>();
                    // Both lists use isSales with the same range, and IsAccommodation splits them.
                    // Every sale in range therefore lands in exactly one of ldts and ldtAccom, and
                    // the two sales blocks never see the same transaction.
                    AccountingExportStruct ldtAccom;
                    ldtAccom = new AccountingExportStruct();
                    ldtAccom.Balances = pReportData.Balances;
                    ldtAccom.Details = new List<AccountingExportDetailsStruct>();
                    ldtAccom.Transactions = pReportData.Transactions != null && pReportData.Transactions.Count > 0 ?
                              pReportData.Transactions.Where(T => isSales(T, pStartReconID, pReconID, AccountingType) && SdhProduct.IsAccommodation(T.ProductID)).ToList()
                              : new List<AccountingTransStruct>();

                    AccountingExportStruct ldtLevies;
                    ldtLevies = new AccountingExportStruct();
                    // Every struct here shares the caller's Balances, which supply the debtor and
                    // close date read further down.
                    ldtLevies.Balances = pReportData.Balances;
                    // The levy list is not range-filtered here; the recon check runs inside the
                    // levy loop.
                    ldtLevies.Transactions = pReportData.Transactions != null && pReportData.Transactions.Count > 0 ?
                              pReportData.Transactions.Where(T => T.LevyID > 0).ToList()
                              : new List<AccountingTransStruct>();

                    // isExpense is given the accounting type and the recon range, so this list is
                    // range-filtered when it is built. The levy and credit-note lists are not;
                    // they pass the range on to getBalances instead.
                    AccountingExportStruct ldtExp;
                    ldtExp = new AccountingExportStruct();
                    ldtExp.Balances = pReportData.Balances;
                    ldtExp.Transactions = pReportData.Transactions != null && pReportData.Transactions.Count > 0 ?
                              pReportData.Transactions.Where(T => isExpense(T, AccountingType, pStartReconID, pReconID))
                              .ToList()
                              : new List<AccountingTransStruct>();

                    AccountingExportStruct ldtCN;
                    ldtCN = new AccountingExportStruct();
                    ldtCN.Balances = pReportData.Balances;
                    // Credit notes are chosen only by CreditNoteID. The range and revenue centre
                    // are applied inside getBalances.
                    ldtCN.Transactions = pReportData.Transactions != null && pReportData.Transactions.Count > 0 ?
                              pReportData.Transactions.Where(T => T.CreditNoteID > 0).ToList()
                              : new List<AccountingTransStruct>();

                    // lDTIDs is made new before each section's loop, so a GL code that produced
                    // rows in one section can still produce rows in the next. Within one section
                    // it allows a single set of rows per code.
                    List<string> lDTIDs;

                    //section payments
                    AccountingExportStruct ldtPayment;
                    ldtPayment = new AccountingExportStruct();
                    ldtPayment.Balances = pReportData.Balances;
                    ldtPayment.Details = new List<AccountingExportDetailsStruct>();
                    // Payments are those with a payment type or a refund flag. This list feeds
                    // deposits, reversals, other payments and payments made.
                    ldtPayment.Transactions = pReportData.Transactions != null && pReportData.Transactions.Count > 0 ?
                              pReportData.Transactions.Where(T => T.PaymentTypeID > 0
                             || T.IsReFund).ToList()
                              : new List<AccountingTransStruct>();

                    // IDs does the same job as lDTIDs for credit notes, deposits, reversals, other
                    // payments, payments made and the Other section. It is made new before each of
                    // those loops for the same reason.
                    List<string> IDs = new List<string>();
                    //to add together at grand total
                    decimal grandTotalExclIncome = 0;
                    decimal grandTotalIncome = 0;
                    // BankTransFee gathers every part of the final "Grand Total" row.
                    decimal BankTransFee = 0;
                    #endregion

                    //per rev centre
                    foreach (SdlLookupElement RevCentre in lRevenueCentres)
                    {
                        // This is set only when a centre heading is written, and it decides
                        // whether a "Total <centre>" row closes the centre.
                        bool revCentreCollated = false;
                        // Everything is reset for each centre. Otherwise the rows and totals of
                        // the previous centre would be printed again under this one.
                        lSales = new List<AccountingSummaryExportRow>();
                        lReturns = new List<AccountingSummaryExportRow>();
                        lSalesIsReversal = new List<AccountingSummaryExportRow>();
                        lLevies = new List<AccountingSummaryExportRow>();
                        lExpenses = new List<AccountingSummaryExportRow>();
                        lCreditNotes = new List<AccountingSummaryExportRow>();
                        IDs = new List<string>();

                        TotalExclCheckSales = 0;
                        TotalTaxCheckSales = 0;

                        TotalIncLevies = 0;
                        TotalTaxLevies = 0;

                        TotalIncReturns = 0;
                        TotalTaxReturns = 0;

                        TotalIncExpenses = 0;
                        TotalTaxExpenses = 0;

                        TotalIncCreditNotes = 0;
                        TotalTaxCreditNotes = 0;

                        #region Sales
                        // Accommodation sales. There is one row per GL code per tax. The balance
                        // covers every transaction with that code, so the first transaction of a
                        // code stands for all of them, and lDTIDs skips the rest.
                        if (ldtAccom.Transactions != null && ldtAccom.Transactions.Count > 0)
                        {
                            // A fresh list for each centre, so the same GL code makes its own rows
                            // in every centre where it has accommodation sales.
                            lDTIDs = new List<string>();
                            for (int pDetails = 0; pDetails < ldtAccom.Transactions.Count; pDetails++)
                            {
                                if (pDisplayRevCentres && ldtAccom.Transactions[pDetails].PosRevenueID != RevCentre.ID)
                                {
                                    continue;//if only this rev centre
                                }
                                // Only transactions that were never returned (ReturnedDate is the
                                // minimum value) count as sales. Returned ones appear under
                                // Returns.
                                if (isDateMinValue(ldtAccom.Transactions[pDetails].ReturnedDate))
                                {
                                    if (!lDTIDs.Contains(ldtAccom.Transactions[pDetails].GLCode))
                                    {
                                        // The code is recorded before the tax loop, so later
                                        // transactions with that code are skipped even when no tax
                                        // pair produced a row for it. Every section below records
                                        // its codes in the same way, before the balance is read.
                                        lDTIDs.Add(ldtAccom.Transactions[pDetails].GLCode);
                                        // Every pair in lTaxes is tried for the code, and only the
                                        // pairs for which the helper returns true make a row. So a
                                        // code gets anything from no rows up to one row per pair.
                                        foreach (KeyValuePair<int, double> pTax in lTaxes)
                                        {
                                            decimal tLineTotalExclTax, tTaxAmount;
                                            // The final argument is true for accommodation and
                                            // false for other sales. The tax pair limits the
                                            // balance to that rate.
                                            if (getSalesBalances(ldtAccom.Transactions[pDetails].GLCode, pTax, out tLineTotalExclTax, out tTaxAmount, ldtAccom, false, RevCentre.ID, pDisplayRevCentres, true))
                                            {

                                                // Under SARS the sign is flipped when the first
                                                // transaction of the GL code has
                                                // AdjustNegativeAmount set.
                                                if (AccountingType == ReportAccountingType.SARS)
                                                {
                                                    if (ldtAccom.Transactions[pDetails].AdjustNegativeAmount)
                                                    {
                                                        // Both parts are negated together, so the excl
                                                        // column, worked out as incl less tax, flips with
                                                        // them. For example, 115.00 and 15.00 become -115.00
                                                        // and -15.00, and the row shows excl -100.00. The
                                                        // same pattern repeats in the levies, returns,
                                                        // expenses and Other sections.
                                                        tLineTotalExclTax *= -1;
                                                        tTaxAmount *= -1;
                                                    }
                                                }
                                                // Despite its name, TotalExclCheckSales holds the
                                                // tax-inclusive amount: the row shows
                                                // tLineTotalExclTax as InclTax and subtracts the tax
                                                // to get ExclTax. For example, 115.00 with 15.00 tax
                                                // gives excl 100.00, tax 15.00 and incl 115.00.
                                                // Every later total that uses this variable relies
                                                // on it being inclusive.
                                                TotalExclCheckSales = TotalExclCheckSales + tLineTotalExclTax;
                                                TotalTaxCheckSales = TotalTaxCheckSales + tTaxAmount;

                                                lRow = new AccountingSummaryExportRow();
                                                // Sales, levy, return, expense, credit-note,
                                                // other-payment, payments-made and Other rows all
                                                // take Debtor from the report balances. Only deposit
                                                // and deposit-reversal rows may use the venue's
                                                // deposit code instead.
                                                lRow.Debtor = pReportData.Balances.Debtor;

                                                //tag is used to uniquely identify each debitor - 
                                                //1.using gl account code
                                                TagStruct TG = new TagStruct()
                                                {
                                                    PosRevenueID = RevCentre.ID,
                                                    TaxPercentage = pTax.Value,
                                                    TaxID = pTax.Key,
                                                    //2.using sales
                                                    ExcludeOthers = true,

                                                    IsExpense = ldtAccom.Transactions[pDetails].ExpenseTypeID > 0,

                                                    GLCode = ldtAccom.Transactions[pDetails].GLCode,

                                                    IsSalesSection = true,

                                                    IsAccom = true

                                                };
                                                // PosRevenueID on the tag is the loop centre. When
                                                // centres are not shown, every row made in the loop
                                                // carries -1, the Unspecified ID, whatever the
                                                // transaction's own PosRevenueID.
                                                lRow.Tag = TG;

                                                // The GL code and description come from the first
                                                // transaction of the code. A later transaction with
                                                // the same code but a different description does not
                                                // change the printed text.
                                                lRow.GLCode = ldtAccom.Transactions[pDetails].GLCode;
                                                lRow.GLDescription = ldtAccom.Transactions[pDetails].GLDescription;
                                                // Folio and the three date columns stay empty on
                                                // every summary row. Only the GL, amount, rate and
                                                // credit columns are ever filled in this method.
                                                lRow.Folio = string.Empty;
                                                lRow.EffectiveDate = string.Empty;
                                                lRow.BankDate = string.Empty;
                                                lRow.CaptureDate = string.Empty;
                                                lRow.ExclTax = formatStringForDayEnd(tLineTotalExclTax - tTaxAmount);
                                                lRow.Tax = formatStringForDayEnd(tTaxAmount);
                                                lRow.InclTax = formatStringForDayEnd(tLineTotalExclTax);
                                                // Convert.ToDecimal keeps at most 15 significant
                                                // digits of the double. Two rates that differ only
                                                // beyond that therefore print alike, although lTaxes
                                                // made separate rows for them.
                                                lRow.TaxPercentage = formatStringForDayEnd(Convert.ToDecimal(pTax.Value));
                                                // Value rows set FontBold false, while headings,
                                                // totals and spacer rows set it true. The supplier
                                                // line in the goods-received block is also bold.
                                                lRow.FontBold = false;


                                                // Accommodation rows with no product go into the
                                                // second list. Both lists print under the same Sales
                                                // heading, this list after the first.
                                                if (ldtAccom.Transactions[pDetails].ProductID <= 0)
                                                    lSalesIsReversal.Add(lRow);
                                                else
                                                    lSales.Add(lRow);

                                                // ldtAccom is passed by ref so that the details
                                                // added to it are kept in this local.
                                                addDetails(ref ldtAccom, ldtAccom.Transactions[pDetails].GLCode
                                                    , tLineTotalExclTax
                                                    , pTax.Value);
                                            }
                                        }
                                    }
                                }
                            }
                        }

                        // Non-accommodation sales. The rules match those of the accommodation
                        // block, but the tag has IsAccom false and every row goes into
                        // lSalesIsReversal.
                        if (ldts.Transactions != null && ldts.Transactions.Count > 0)
                        {
                            // lDTIDs starts empty again, so a GL code already used by
                            // accommodation rows can still make non-accommodation rows in the same
                            // centre. Both kinds print under the one Sales heading.
                            lDTIDs = new List<string>();
                            for (int pDetails = 0; pDetails < ldts.Transactions.Count; pDetails++)
                            {
                                if (pDisplayRevCentres && ldts.Transactions[pDetails].PosRevenueID != RevCentre.ID)
                                {
                                    continue;//if only this rev centre
                                }
                                // This is the same unreturned test as in the accommodation block.
                                // Transactions of this list that fail it are taken up by the
                                // Returns block further down, which scans the same list.
                                if (isDateMinValue(ldts.Transactions[pDetails].ReturnedDate))
                                {
                                    if (!lDTIDs.Contains(ldts.Transactions[pDetails].GLCode))
                                    {
                                        lDTIDs.Add(ldts.Transactions[pDetails].GLCode);
                                        foreach (KeyValuePair<int, double> pTax in lTaxes)
                                        {
                                            decimal tLineTotalExclTax, tTaxAmount;
                                            if (getSalesBalances(ldts.Transactions[pDetails].GLCode, pTax, out tLineTotalExclTax, out tTaxAmount, ldts, false, RevCentre.ID, pDisplayRevCentres, false))
                                            {
                                                if (AccountingType == ReportAccountingType.SARS)
                                                {
                                                    if (ldts.Transactions[pDetails].AdjustNegativeAmount)
                                                    {
                                                        tLineTotalExclTax *= -1;
                                                        tTaxAmount *= -1;
                                                    }
                                                }
                                                TotalExclCheckSales = TotalExclCheckSales + tLineTotalExclTax;
                                                TotalTaxCheckSales = TotalTaxCheckSales + tTaxAmount;

                                                lRow = new AccountingSummaryExportRow();
                                                lRow.Debtor = pReportData.Balances.Debtor;

                                                //tag is used to uniquely identify each debitor - 
                                                //1.using gl account code
                                                TagStruct TG = new TagStruct()
                                                {
                                                    PosRevenueID = RevCentre.ID,
                                                    TaxPercentage = pTax.Value,
                                                    TaxID = pTax.Key,
                                                    //2.using sales
                                                    ExcludeOthers = true,

                                                    IsExpense = ldts.Transactions[pDetails].ExpenseTypeID > 0,

                                                    GLCode = ldts.Transactions[pDetails].GLCode,

                                                    IsSalesSection = true,

                                                    IsAccom = false

                                                };
                                                lRow.Tag = TG;

                                                lRow.GLCode = ldts.Transactions[pDetails].GLCode;
                                                lRow.GLDescription = ldts.Transactions[pDetails].GLDescription;
                                                lRow.Folio = string.Empty;
                                                lRow.EffectiveDate = string.Empty;
                                                lRow.BankDate = string.Empty;
                                                lRow.CaptureDate = string.Empty;
                                                lRow.ExclTax = formatStringForDayEnd(tLineTotalExclTax - tTaxAmount);
                                                lRow.Tax = formatStringForDayEnd(tTaxAmount);
                                                lRow.InclTax = formatStringForDayEnd(tLineTotalExclTax);
                                                lRow.TaxPercentage = formatStringForDayEnd(Convert.ToDecimal(pTax.Value));
                                                lRow.FontBold = false;

                                                // All non-accommodation rows share this list and
                                                // print after the accommodation rows.
                                                lSalesIsReversal.Add(lRow);
                                            }
                                        }
                                    }
                                }
                            }
                        }
                        #endregion

                        #region levies
                        if (ldtLevies.Transactions != null && ldtLevies.Transactions.Count > 0)
                        {
                            lDTIDs = new List<string>();
                            // The levy loop skips by range but not by centre. Every centre pass
                            // scans the whole levy list, and the centre reaches getBalances only
                            // as an argument, together with pDisplayRevCentres.
                            for (int pDetails = 0; pDetails < ldtLevies.Transactions.Count; pDetails++)
                            {
                                // Outside SARS, levies outside the recon range are skipped unless
                                // they are reversals, which are kept whatever their recon. Under
                                // SARS every levy is considered.
                                if (AccountingType != ReportAccountingType.SARS &&
                                    (ldtLevies.Transactions[pDetails].ReconID < pStartReconID ||
                                    ldtLevies.Transactions[pDetails].ReconID > pReconID) && !ldtLevies.Transactions[pDetails].IsReversal)
                                {
                                    continue;
                                }
                                // A levy row needs an unreturned transaction with a positive
                                // LevyID, no payment type, no expense type, and a GL code that
                                // does not end in " (Credit Note)".
                                if (isDateMinValue(ldtLevies.Transactions[pDetails].ReturnedDate)
                                    && ldtLevies.Transactions[pDetails].PaymentTypeID <= 0
                                    && ldtLevies.Transactions[pDetails].ExpenseTypeID <= 0
                                    && !ldtLevies.Transactions[pDetails].GLCode.EndsWith(" (Credit Note)")
                                    && (AccountingType == ReportAccountingType.SARS || ldtLevies.Transactions[pDetails].ExpenseTypeID <= 0)
                                    && (ldtLevies.Transactions[pDetails].LevyID > 0))
                                {
                                    // The first levy transaction that passes the tests above
                                    // stands for its GL code, including its AdjustNegativeAmount
                                    // for the SARS sign. This loop never looks at a later
                                    // transaction of the code.
                                    if (!lDTIDs.Contains(ldtLevies.Transactions[pDetails].GLCode))
                                    {
                                        lDTIDs.Add(ldtLevies.Transactions[pDetails].GLCode);

                                        foreach (KeyValuePair<int, double> pTax in lTaxes)
                                        {
                                            decimal tInc, tExc;
                                            // The levy balance is read per GL code and tax over
                                            // the whole levy list, with the recon range and centre
                                            // passed in.
                                            if (getBalances(ldtLevies.Transactions[pDetails].GLCode, pTax, out tInc, out tExc
                                                , ldtLevies.Transactions[pDetails].ExpenseTypeID > 0, true, true, ldtLevies, AccountingType
                                                , pStartReconID, pReconID, false, RevCentre.ID, pDisplayRevCentres))
                                            {
                                                if (AccountingType == ReportAccountingType.SARS)
                                                {
                                                    if (ldtLevies.Transactions[pDetails].AdjustNegativeAmount)
                                                    {
                                                        tInc *= -1;
                                                        tExc *= -1;
                                                    }
                                                }
                                                // TotalIncLevies and TotalTaxLevies feed the Levies
                                                // subtotal, Net Sales, Total Sales, LeviesTotal and
                                                // the centre and grand totals.
                                                TotalIncLevies += tInc;
                                                TotalTaxLevies += tExc;

                                                lRow = new AccountingSummaryExportRow();
                                                lRow.Debtor = pReportData.Balances.Debtor;

                                                //tag is used to uniquely identify each debitor - 
                                                //1.using gl account code
                                                TagStruct TG = new TagStruct();
                                                // Levy tags set no section flag (neither
                                                // IsSalesSection, IsReturned nor IsExpenseSection)
                                                // and no IsAccom, unlike the tags of the other
                                                // sections.
                                                TG.PosRevenueID = RevCentre.ID;
                                                TG.TaxPercentage = pTax.Value;
                                                TG.TaxID = pTax.Key;
                                                TG.GLCode = ldtLevies.Transactions[pDetails].GLCode;
                                                //2.using sales
                                                TG.ExcludeOthers = true;

                                                TG.IsExpense = ldtLevies.Transactions[pDetails].ExpenseTypeID > 0;

                                                lRow.Tag = TG;

                                                lRow.GLCode = ldtLevies.Transactions[pDetails].GLCode;
                                                lRow.GLDescription = ldtLevies.Transactions[pDetails].GLDescription;
                                                lRow.Folio = string.Empty;
                                                lRow.EffectiveDate = string.Empty;
                                                lRow.BankDate = string.Empty;
                                                lRow.CaptureDate = string.Empty;
                                                // The ExclTax column is inclusive less tax. For
                                                // example, tInc 57.50 and tExc 7.50 give 50.00.
                                                lRow.ExclTax = formatStringForDayEnd(tInc - tExc);
                                                lRow.Tax = formatStringForDayEnd(tExc);
                                                lRow.InclTax = formatStringForDayEnd(tInc);
                                                lRow.TaxPercentage = formatStringForDayEnd(Convert.ToDecimal(pTax.Value));
                                                lRow.FontBold = false;
                                                lLevies.Add(lRow);
                                            }
                                        }
                                    }
                                }
                            }
                        }
                        #endregion

                        #region  returns
                        // Returns use the same non-accommodation list. Here only transactions with
                        // a ReturnedDate count, and getSalesBalances is called with the returns
                        // flag true.
                        if (ldts.Transactions != null && ldts.Transactions.Count > 0)
                        {
                            // A fresh list lets a GL code with sales rows also make returns rows
                            // in the same centre.
                            lDTIDs = new List<string>();
                            for (int pDetails = 0; pDetails < ldts.Transactions.Count; pDetails++)
                            {
                                if (pDisplayRevCentres && ldts.Transactions[pDetails].PosRevenueID != RevCentre.ID)
                                {
                                    continue;//if only this rev centre
                                }
                                // This test is the reverse of the sales test, so each transaction
                                // of ldts is a candidate for Sales or for Returns, never for both.
                                if (!isDateMinValue(ldts.Transactions[pDetails].ReturnedDate))
                                {
                                    if (!lDTIDs.Contains(ldts.Transactions[pDetails].GLCode))
                                    {
                                        lDTIDs.Add(ldts.Transactions[pDetails].GLCode);
                                        foreach (KeyValuePair<int, double> pTax in lTaxes)
                                        {
                                            decimal tTotalExcl, tTotalTax;
                                            // The call matches the non-accommodation sales call
                                            // except for the sixth argument, which is true here.
                                            if (getSalesBalances(ldts.Transactions[pDetails].GLCode, pTax, out tTotalExcl, out tTotalTax, ldts, true, RevCentre.ID, pDisplayRevCentres, false))
                                            {
                                                if (AccountingType == ReportAccountingType.SARS)
                                                {
                                                    if (ldts.Transactions[pDetails].AdjustNegativeAmount)
                                                    {
                                                        tTotalExcl *= -1;
                                                        tTotalTax *= -1;
                                                    }
                                                }
                                                // Returns are added as given, so their sign comes
                                                // from getSalesBalances. "Net Sales" adds them to
                                                // sales and levies.
                                                TotalIncReturns += tTotalExcl;
                                                TotalTaxReturns += tTotalTax;

                                                lRow = new AccountingSummaryExportRow();
                                                lRow.Debtor = pReportData.Balances.Debtor;

                                                //tag is used to uniquely identify each debitor - 
                                                //1.using gl account code
                                                TagStruct TG = new TagStruct()
                                                {
                                                    PosRevenueID = RevCentre.ID,
                                                    TaxPercentage = pTax.Value,
                                                    TaxID = pTax.Key,
                                                    //2.using sales
                                                    ExcludeOthers = true,

                                                    IsExpense = ldts.Transactions[pDetails].ExpenseTypeID > 0,

                                                    GLCode = ldts.Transactions[pDetails].GLCode,

                                                    IsReturned = true,
                                                    IsAccom = false

                                                };
                                                // IsReturned is set and IsSalesSection is not. This
                                                // is where the tag of a returns row differs from the
                                                // tag of a non-accommodation sales row with the same
                                                // GL code and tax pair.
                                                lRow.Tag = TG;

                                                lRow.GLCode = ldts.Transactions[pDetails].GLCode;
                                                lRow.GLDescription = ldts.Transactions[pDetails].GLDescription;
                                                lRow.Folio = string.Empty;
                                                lRow.EffectiveDate = string.Empty;
                                                lRow.BankDate = string.Empty;
                                                lRow.CaptureDate = string.Empty;
                                                lRow.ExclTax = formatStringForDayEnd(tTotalExcl - tTotalTax);
                                                lRow.Tax = formatStringForDayEnd(tTotalTax);
                                                lRow.InclTax = formatStringForDayEnd(tTotalExcl);
                                                lRow.TaxPercentage = formatStringForDayEnd(Convert.ToDecimal(pTax.Value));
                                                lRow.FontBold = false;
                                                lReturns.Add(lRow);
                                            }
                                        }
                                    }
                                }
                            }
                        }
                        #endregion

                        #region expenses
                        if (ldtExp.Transactions != null && ldtExp.Transactions.Count > 0)
                        {
                            // The first transaction of each GL code decides whether the code is
                            // balanced once or twice, because only its PaymentTypeID is tested for
                            // type 31. Later transactions of the code do not change that choice.
                            lDTIDs = new List<string>();
                            for (int pDetails = 0; pDetails < ldtExp.Transactions.Count; pDetails++)
                            {
                                // Expenses are skipped per centre, but the balance itself is still
                                // read over the whole expense list, with the centre passed in.
                                if (pDisplayRevCentres && ldtExp.Transactions[pDetails].PosRevenueID != RevCentre.ID)
                                {
                                    continue;//if only this rev centre
                                }
                                // Unlike sales and returns, expenses have no ReturnedDate test.
                                if (!lDTIDs.Contains(ldtExp.Transactions[pDetails].GLCode))
                                {
                                    lDTIDs.Add(ldtExp.Transactions[pDetails].GLCode);

                                    foreach (KeyValuePair<int, double> pTax in lTaxes)
                                    {
                                        decimal tInc, tTax;
                                        // There is one BalanceStruct per pass, and each pass that
                                        // finds a balance makes its own row. A type-31 code can
                                        // therefore give two rows per tax pair, the first with
                                        // IsDeposit false and the second with it true.
                                        List<BalanceStruct> lExpenseBals = new List<BalanceStruct>();
                                        // Outside SARS, a pay-cash expense (type 31) is balanced
                                        // twice, as non-deposit and as deposit, and each result
                                        // can make its own row. The tag's IsDeposit tells the two
                                        // apart. Under SARS there is always a single pass.
                                        if (AccountingType != ReportAccountingType.SARS && ldtExp.Transactions[pDetails].PaymentTypeID == 31)//pay cash for expense
                                        {
                                            // The two structs differ only in IsDeposit. Both set
                                            // CheckDeposits, which the single-pass struct in the
                                            // else branch leaves false. CloseDate comes from the
                                            // expense struct's Balances, which are the caller's.
                                            lExpenseBals.Add(new BalanceStruct()
                                            {
                                                GLCode = ldtExp.Transactions[pDetails].GLCode,
                                                Tax = pTax,
                                                Transactions = ldtExp.Transactions,
                                                AccountingType = AccountingType,
                                                ReconID = pReconID,
                                                StartReconID = pStartReconID,
                                                IsDeposit = false,
                                                CheckDeposits = true,
                                                CloseDate = ldtExp.Balances.CloseDate,
                                                PosRevenueID = RevCentre.ID
                                            });
                                            lExpenseBals.Add(new BalanceStruct()
                                            {
                                                GLCode = ldtExp.Transactions[pDetails].GLCode,
                                                Tax = pTax,
                                                Transactions = ldtExp.Transactions,
                                                AccountingType = AccountingType,
                                                StartReconID = pStartReconID,
                                                ReconID = pReconID,
                                                IsDeposit = true,
                                                CheckDeposits = true,
                                                CloseDate = ldtExp.Balances.CloseDate,
                                                PosRevenueID = RevCentre.ID
                                            });
                                        }
                                        else
                                        {
                                            lExpenseBals.Add(new BalanceStruct()
                                            {
                                                GLCode = ldtExp.Transactions[pDetails].GLCode,
                                                Tax = pTax,
                                                Transactions = ldtExp.Transactions,
                                                AccountingType = AccountingType,
                                                StartReconID = pStartReconID,
                                                ReconID = pReconID,
                                                IsDeposit = false,
                                                CheckDeposits = false,
                                                CloseDate = ldtExp.Balances.CloseDate,
                                                PosRevenueID = RevCentre.ID
                                            });
                                        }

                                        foreach (BalanceStruct lBalanceStruct in lExpenseBals)
                                        {
                                            // Each pass adds to the expense totals only when a
                                            // balance is found.
                                            if (getExpenseBalances(lBalanceStruct, out tInc, out tTax, pDisplayRevCentres))
                                            {
                                                if (AccountingType == ReportAccountingType.SARS)
                                                {
                                                    if (ldtExp.Transactions[pDetails].AdjustNegativeAmount)
                                                    {
                                                        tInc *= -1;
                                                        tTax *= -1;
                                                    }
                                                }
                                                // Both passes add to the same expense totals, so a
                                                // type-31 code's deposit and non-deposit amounts
                                                // meet in one Total Expenses figure.
                                                TotalIncExpenses += tInc;
                                                TotalTaxExpenses += tTax;

                                                lRow = new AccountingSummaryExportRow();
                                                lRow.Debtor = pReportData.Balances.Debtor;
                                                lRow.Tag = new TagStruct()
                                                {
                                                    GLCode = ldtExp.Transactions[pDetails].GLCode,
                                                    PosRevenueID = RevCentre.ID,
                                                    ExcludeOthers = true,
                                                    IsExpense = ldtExp.Transactions[pDetails].ExpenseTypeID > 0,
                                                    IsDeposit = lBalanceStruct.IsDeposit,
                                                    IsExpenseSection = true,
                                                    TaxPercentage = pTax.Value,
                                                    TaxID = pTax.Key
                                                };
                                                lRow.GLCode = ldtExp.Transactions[pDetails].GLCode;
                                                lRow.GLDescription = ldtExp.Transactions[pDetails].GLDescription;
                                                lRow.Folio = string.Empty;
                                                lRow.EffectiveDate = string.Empty;
                                                lRow.BankDate = string.Empty;
                                                lRow.CaptureDate = string.Empty;
                                                // Expense rows use the same layout as the other
                                                // rows: 345.00 with 45.00 tax shows excl 300.00.
                                                lRow.ExclTax = formatStringForDayEnd(tInc - tTax);
                                                lRow.Tax = formatStringForDayEnd(tTax);
                                                lRow.InclTax = formatStringForDayEnd(tInc);
                                                lRow.TaxPercentage = formatStringForDayEnd(Convert.ToDecimal(pTax.Value));
                                                lRow.FontBold = false;

                                                // The sort by GL code is stable. So the rows of one
                                                // code stay together in the order they were made: by
                                                // tax pair, and within a pair the non-deposit pass
                                                // first.
                                                lExpenses.Add(lRow);
                                            }
                                        }
                                    }
                                }
                            }
                        }
                        #endregion

                        #region credit notes
                        if (ldtCN.Transactions != null && ldtCN.Transactions.Count > 0)
                        {
                            IDs = new List<string>();
                            // Credit notes are not skipped per centre in this loop. Each GL code
                            // is balanced with the centre passed to getBalances.
                            for (int i = 0; i < ldtCN.Transactions.Count; i++)
                            {
                                //if balances doesnt exist for gl account code
                                if (ldtCN.Transactions[i].CreditNoteID > 0 && !IDs.Contains(ldtCN.Transactions[i].GLCode))
                                {
                                    IDs.Add(ldtCN.Transactions[i].GLCode);
                                    //then create it per gl acccount code* per tax
                                    for (int j = 0; j < lTaxes.Count; j++)
                                    {
                                        // After the out values this call passes true, true, false,
                                        // where the levy call passes the expense test, true, true.
                                        // The flag just before the centre is true here and false
                                        // for levies.
                                        decimal tInc, tExc;//inc excl
                                        if (getBalances(ldtCN.Transactions[i].GLCode, lTaxes[j], out tInc, out tExc, true, true, false, ldtCN, AccountingType, pStartReconID, pReconID, true, RevCentre.ID, pDisplayRevCentres))//get balances and update totals
                                        {
                                            // Outside SARS, credit-note amounts are always
                                            // negated. Under SARS they are negated only when the
                                            // first transaction of the GL code has
                                            // AdjustNegativeAmount set. For example, a balance of
                                            // 230.00 with 30.00 tax prints as incl -230.00, tax
                                            // -30.00 and excl -200.00 outside SARS.
                                            if (AccountingType == ReportAccountingType.SARS)
                                            {
                                                if (ldtCN.Transactions[i].AdjustNegativeAmount)
                                                {
                                                    tInc *= -1;
                                                    tExc *= -1;
                                                }
                                            }
                                            else
                                            {
                                                tInc *= -1;
                                                tExc *= -1;
                                            }

                                            // The totals are taken after the sign change. Outside
                                            // SARS, the C/N subtotal and Total Expenses therefore
                                            // see the negated figures.
                                            TotalIncCreditNotes += tInc;
                                            TotalTaxCreditNotes += tExc;

                                            lRow = new AccountingSummaryExportRow();
                                            lRow.Debtor = pReportData.Balances.Debtor;

                                            //tag is used to uniquely identify each debitor - 
                                            //1.using gl account code
                                            TagStruct TG = new TagStruct()
                                            {
                                                GLCode = ldtCN.Transactions[i].GLCode
                                            };
                                            // The credit-note tag sets only the GL code, the tax
                                            // pair and IsCreditNote. It records no PosRevenueID or
                                            // ExcludeOthers, so rows made for different centres
                                            // carry the same tag fields.
                                            TG.TaxPercentage = lTaxes[j].Value;
                                            TG.TaxID = lTaxes[j].Key;

                                            TG.IsCreditNote = true;
                                            lRow.Tag = TG;

                                            lRow.GLCode = ldtCN.Transactions[i].GLCode;
                                            lRow.GLDescription = ldtCN.Transactions[i].GLDescription;
                                            lRow.Folio = string.Empty;
                                            lRow.EffectiveDate = string.Empty;
                                            lRow.BankDate = string.Empty;
                                            lRow.CaptureDate = string.Empty;
                                            lRow.ExclTax = formatStringForDayEnd(tInc - tExc);
                                            lRow.Tax = formatStringForDayEnd(tExc);
                                            lRow.InclTax = formatStringForDayEnd(tInc);
                                            lRow.TaxPercentage = formatStringForDayEnd(Convert.ToDecimal(lTaxes[j].Value));
                                            lRow.FontBold = false;
                                            lCreditNotes.Add(lRow);
                                        }
                                    }
                                }
                            }
                        }
                        #endregion

                        #region add to model rev cent
                        //just to save space at end of listings
                        if ((
                            (lSales.Count > 0)
                            || (lReturns.Count > 0)
                            || (lSalesIsReversal.Count > 0)
                            || (lLevies.Count > 0)
                            || (lExpenses.Count > 0)
                            || (lCreditNotes.Count > 0)))
                        {
                            // The centre heading appears only when centres are shown and the
                            // centre has a name. A blank line separates it from the previous
                            // centre, except at the top of the body.
                            if (pDisplayRevCentres && !string.IsNullOrEmpty(RevCentre.name))
                            {

                                if (lBodyFromPreview.Count > 0)
                                {
                                    lRow = new AccountingSummaryExportRow();
                                    TagStruct t = new TagStruct();
                                    //add a blank line between this and previous rev centre
                                    lRow.Debtor = string.Empty;
                                    t.GLCode = string.Empty;
                                    lRow.Tag = t;
                                    lRow.FontBold = true;
                                    lBodyFromPreview.Add(lRow);
                                }

                                //add heading for so that we know what we're viewing
                                lRow = new AccountingSummaryExportRow();
                                // The heading row puts the centre name in Debtor and sets
                                // RevCentreHeader, with an empty tag GL code. No other row in this
                                // method sets RevCentreHeader.
                                lRow.Debtor = RevCentre.name;
                                lRow.Tag = new TagStruct() { GLCode = string.Empty };
                                lRow.FontBold = true;
                                lRow.RevCentreHeader = true;
                                lBodyFromPreview.Add(lRow);

                                // The flag is set only when the centre has sales, return, levy,
                                // expense or credit-note rows. A centre with payments alone gets
                                // neither a heading nor a Total row. Its payment rows still print,
                                // directly after whatever the body already holds.
                                revCentreCollated = true;
                            }
                        }

                        // Sales, levies and returns print in this fixed order, each with its own
                        // heading and subtotal.
                        if ((lSales.Count > 0
                            || lSalesIsReversal.Count > 0
                            || lReturns.Count > 0
                            || lLevies.Count > 0))
                        {
                            if ((lSales.Count > 0
                                || lSalesIsReversal.Count > 0
                                ))
                            {
                                //section header
                                lRow = new AccountingSummaryExportRow();
                                lRow.Debtor = "Sales";
                                lRow.Tag = new TagStruct() { GLCode = "Sales" };
                                lRow.FontBold = true;
                                lBodyFromPreview.Add(lRow);
                            }
                            //first fill in sales
                            if (lSales.Count > 0)
                            {
                                // OrderBy is stable, so rows with the same GL code stay in tax
                                // order.
                                lSales = lSales.OrderBy(I => I.GLCode).ToList();
                                for (int i = 0; i < lSales.Count; i++)
                                    lBodyFromPreview.Add(lSales[i]);
                            }

                            if (lSalesIsReversal.Count > 0)
                            {
                                // Each list is sorted on its own, so every lSales row prints
                                // before any lSalesIsReversal row, whatever the codes: 4100 in the
                                // first list prints before 4000 in the second. OrderBy compares GL
                                // codes as strings, so 10 sorts before 9.
                                lSalesIsReversal = lSalesIsReversal.OrderBy(I => I.GLCode).ToList();
                                for (int i = 0; i < lSalesIsReversal.Count; i++)
                                    lBodyFromPreview.Add(lSalesIsReversal[i]);
                            }

                            // One Total covers both lists, because both sales blocks added to
                            // TotalExclCheckSales and TotalTaxCheckSales.
                            if ((lSales.Count > 0
                                || lSalesIsReversal.Count > 0
                                ))
                            {
                                //subtotal
                                lRow = new AccountingSummaryExportRow();
                                lRow.Debtor = "Total";
                                lRow.Tag = new TagStruct() { GLCode = "Total" };
                                lRow.FontBold = true;

                                lRow.GLCode = string.Empty;
                                lRow.GLDescription = string.Empty;
                                lRow.Folio = string.Empty;
                                lRow.EffectiveDate = string.Empty;
                                lRow.BankDate = string.Empty;
                                lRow.CaptureDate = string.Empty;
                                // The subtotal shows inclusive less tax as excl. For example,
                                // 1,150.00 with 150.00 tax shows 1,000.00 excl.
                                lRow.ExclTax = formatStringForDayEnd(TotalExclCheckSales - TotalTaxCheckSales);
                                lRow.Tax = formatStringForDayEnd(TotalTaxCheckSales);
                                lRow.InclTax = formatStringForDayEnd(TotalExclCheckSales);
                                lRow.TaxPercentage = string.Empty;
                                lRow.TotalCredit = string.Empty;

                                lBodyFromPreview.Add(lRow);
                            }

                            //now Levies

                            if (lLevies.Count > 0)
                            {
                                //section header
                                lRow = new AccountingSummaryExportRow();
                                lRow.Debtor = "Levies";
                                lRow.Tag = new TagStruct() { GLCode = "Levies" };
                                lRow.FontBold = true;
                                lBodyFromPreview.Add(lRow);


                                lLevies = lLevies.OrderBy(I => I.GLCode).ToList();
                                for (int i = 0; i < lLevies.Count; i++)
                                    lBodyFromPreview.Add(lLevies[i]);


                                //subtotal
                                lRow = new AccountingSummaryExportRow();
                                lRow.Debtor = "Total";
                                lRow.Tag = new TagStruct() { GLCode = "Total" };
                                lRow.FontBold = true;

                                lRow.GLCode = string.Empty;
                                lRow.GLDescription = string.Empty;
                                lRow.Folio = string.Empty;
                                lRow.EffectiveDate = string.Empty;
                                lRow.BankDate = string.Empty;
                                lRow.CaptureDate = string.Empty;
                                lRow.ExclTax = formatStringForDayEnd(TotalIncLevies - TotalTaxLevies);
                                lRow.Tax = formatStringForDayEnd(TotalTaxLevies);
                                lRow.InclTax = formatStringForDayEnd(TotalIncLevies);
                                lRow.TaxPercentage = string.Empty;
                                lRow.TotalCredit = string.Empty;

                                lBodyFromPreview.Add(lRow);
                            }

                            if (lReturns.Count > 0)
                            {
                                //section header
                                lRow = new AccountingSummaryExportRow();
                                lRow.Debtor = "Returns";
                                lRow.Tag = new TagStruct() { GLCode = "Returns" };
                                lRow.FontBold = true;
                                lBodyFromPreview.Add(lRow);

                                //then fill in returns
                                lReturns = lReturns.OrderBy(I => I.GLCode).ToList();
                                for (int i = 0; i < lReturns.Count; i++)
                                    lBodyFromPreview.Add(lReturns[i]);


                                //subtotal
                                lRow = new AccountingSummaryExportRow();
                                // The returns subtotal is labelled Returns Total rather than
                                // Total. A bold blank row follows it, which the Sales and Levies
                                // subtotals do not have.
                                lRow.Debtor = "Returns Total";
                                lRow.Tag = new TagStruct() { GLCode = "Returns Total" };
                                lRow.FontBold = true;

                                lRow.GLCode = string.Empty;
                                lRow.GLDescription = string.Empty;
                                lRow.Folio = string.Empty;
                                lRow.EffectiveDate = string.Empty;
                                lRow.BankDate = string.Empty;
                                lRow.CaptureDate = string.Empty;
                                lRow.ExclTax = formatStringForDayEnd(TotalIncReturns - TotalTaxReturns);
                                lRow.Tax = formatStringForDayEnd(TotalTaxReturns);
                                lRow.InclTax = formatStringForDayEnd(TotalIncReturns);
                                lRow.TaxPercentage = string.Empty;
                                // The returns total carries a zero credit column, while the sales
                                // and levies totals leave it empty.
                                lRow.TotalCredit = formatStringForDayEnd(0m);

                                lBodyFromPreview.Add(lRow);

                                //fill in space
                                lRow = new AccountingSummaryExportRow();
                                TagStruct t = new TagStruct();
                                lRow.Debtor = string.Empty;
                                t.GLCode = string.Empty;
                                lRow.Tag = t;
                                lRow.FontBold = true;

                                lBodyFromPreview.Add(lRow);
                            }

                            //Sales + Levies + Returns
                            if ((TotalExclCheckSales + TotalIncLevies) != 0 && TotalIncReturns != 0)
                            {
                                // "Net Sales" appears only when sales plus levies and returns are
                                // both non-zero. For example, sales 1,150.00 (tax 150.00) and
                                // returns -115.00 (tax -15.00) give excl 900.00, tax 135.00 and
                                // incl 1,035.00.
                                lRow = new AccountingSummaryExportRow();
                                lRow.Debtor = "Net Sales";
                                lRow.Tag = new TagStruct() { GLCode = "Net Sales" };
                                lRow.FontBold = true;

                                lRow.GLCode = string.Empty;
                                lRow.GLDescription = string.Empty;
                                lRow.Folio = string.Empty;
                                lRow.EffectiveDate = string.Empty;
                                lRow.BankDate = string.Empty;
                                lRow.CaptureDate = string.Empty;
                                lRow.ExclTax = formatStringForDayEnd((TotalExclCheckSales - TotalTaxCheckSales)
                                    + (TotalIncLevies - TotalTaxLevies)
                                    + (TotalIncReturns - TotalTaxReturns));
                                lRow.Tax = formatStringForDayEnd(TotalTaxCheckSales + TotalTaxLevies + TotalTaxReturns);
                                // Returns are added as signed values in all three columns, so a
                                // negative returns total lowers incl, tax and excl alike.
                                lRow.InclTax = formatStringForDayEnd(TotalExclCheckSales + TotalIncLevies + TotalIncReturns);
                                lRow.TaxPercentage = string.Empty;
                                lRow.TotalCredit = formatStringForDayEnd(0m);

                                lBodyFromPreview.Add(lRow);

                                //fill in space
                                lRow = new AccountingSummaryExportRow();
                                TagStruct t = new TagStruct();
                                lRow.Debtor = string.Empty;
                                t.GLCode = string.Empty;
                                lRow.Tag = t;
                                lRow.FontBold = true;

                                lBodyFromPreview.Add(lRow);
                            }
                        }

                        // "Total Sales" covers sales and levies, not returns. It depends on the
                        // totals alone, not on the row lists.
                        if (TotalExclCheckSales + TotalIncLevies != 0)
                        {
                            lRow = new AccountingSummaryExportRow();
                            lRow.Debtor = "Total Sales";
                            lRow.Tag = new TagStruct() { GLCode = "Total Sales" };
                            lRow.FontBold = true;

                            lRow.GLCode = string.Empty;
                            lRow.GLDescription = string.Empty;
                            lRow.Folio = string.Empty;
                            lRow.EffectiveDate = string.Empty;
                            lRow.BankDate = string.Empty;
                            lRow.CaptureDate = string.Empty;
                            // With sales of 1,150.00 (tax 150.00) and levies of 57.50 (tax 7.50),
                            // Total Sales shows incl 1,207.50, tax 157.50 and excl 1,050.00.
                            lRow.ExclTax = formatStringForDayEnd(
                                (TotalExclCheckSales + TotalIncLevies) - (TotalTaxCheckSales + TotalTaxLevies));
                            lRow.Tax = formatStringForDayEnd(TotalTaxCheckSales + TotalTaxLevies);
                            lRow.InclTax = formatStringForDayEnd(TotalExclCheckSales + TotalIncLevies);
                            lRow.TaxPercentage = string.Empty;
                            lRow.TotalCredit = string.Empty;

                            lBodyFromPreview.Add(lRow);

                            //fill in space
                            lRow = new AccountingSummaryExportRow();
                            TagStruct t = new TagStruct();
                            lRow.Debtor = string.Empty;
                            t.GLCode = string.Empty;
                            lRow.Tag = t;
                            lRow.FontBold = true;

                            lBodyFromPreview.Add(lRow);
                        }

                        //collate model items
                        lmodel.ReturnsTotal += TotalIncReturns;
                        lmodel.LeviesTotal += TotalIncLevies;
                        lmodel.SalesTotal += TotalExclCheckSales;
                        // ldts is built once, so every centre stores the same sales data here.
                        lmodel.SalesData = ldts;

                        // Expenses have no subtotal of their own. They are totalled together with
                        // credit notes in "Total Expenses".
                        if (lExpenses.Count > 0)
                        {
                            //title
                            lRow = new AccountingSummaryExportRow();
                            lRow.Debtor = "Expenses";
                            lRow.Tag = new TagStruct() { GLCode = "Expenses" };
                            lRow.FontBold = true;
                            lBodyFromPreview.Add(lRow);

                            //actual itmes
                            lExpenses = lExpenses.OrderBy(I => I.GLCode).ToList();
                            for (int i = 0; i < lExpenses.Count; i++)
                                lBodyFromPreview.Add(lExpenses[i]);
                        }

                        if (lCreditNotes.Count > 0)
                        {
                            lRow = new AccountingSummaryExportRow();
                            lRow.Debtor = "C/N";
                            // The printed heading is C/N, while the tag's GLCode is Credit Notes.
                            // Several headings differ in this way, such as Deposits with Deposits
                            // Received and Total Refunds and Cancellations with Total Deposit
                            // Reversals. So the tag text and the printed text are not
                            // interchangeable.
                            lRow.Tag = new TagStruct() { GLCode = "Credit Notes" };
                            lRow.FontBold = true;
                            lBodyFromPreview.Add(lRow);
                            // Credit-note rows are not sorted. They print in the order their GL
                            // codes first appear in the transaction list, and within each code in
                            // lTaxes order.
                            for (int i = 0; i < lCreditNotes.Count; i++)
                                lBodyFromPreview.Add(lCreditNotes[i]);

                            //subtotal
                            lRow = new AccountingSummaryExportRow();
                            lRow.Debtor = "Total C/N";
                            lRow.Tag = new TagStruct() { GLCode = "Total C/N" };
                            lRow.FontBold = true;

                            lRow.GLCode = string.Empty;
                            lRow.GLDescription = string.Empty;
                            lRow.Folio = string.Empty;
                            lRow.EffectiveDate = string.Empty;
                            lRow.BankDate = string.Empty;
                            lRow.CaptureDate = string.Empty;
                            lRow.ExclTax = formatStringForDayEnd(TotalIncCreditNotes - TotalTaxCreditNotes);
                            lRow.Tax = formatStringForDayEnd(TotalTaxCreditNotes);
                            lRow.InclTax = formatStringForDayEnd(TotalIncCreditNotes);

                            lBodyFromPreview.Add(lRow);

                        }

                        // "Total Expenses" joins expenses and credit notes. The model's audit
                        // totals grow only when this sum is non-zero.
                        if ((TotalIncExpenses + TotalIncCreditNotes) != 0)
                        {
                            lRow = new AccountingSummaryExportRow();
                            lRow.Debtor = "Total Expenses";
                            lRow.Tag = new TagStruct() { GLCode = "Total Expenses" };
                            lRow.FontBold = true;

                            lRow.GLCode = string.Empty;
                            lRow.GLDescription = string.Empty;
                            lRow.Folio = string.Empty;
                            lRow.EffectiveDate = string.Empty;
                            lRow.BankDate = string.Empty;
                            lRow.CaptureDate = string.Empty;
                            // With expenses of 345.00 (tax 45.00) and credit notes of -230.00 (tax
                            // -30.00), this row shows incl 115.00, tax 15.00 and excl 100.00.
                            lRow.ExclTax = formatStringForDayEnd(TotalIncExpenses + TotalIncCreditNotes - TotalTaxExpenses - TotalTaxCreditNotes);
                            lRow.Tax = formatStringForDayEnd(TotalTaxExpenses + TotalTaxCreditNotes);
                            lRow.InclTax = formatStringForDayEnd(TotalIncExpenses + TotalIncCreditNotes);


                            lBodyFromPreview.Add(lRow);

                            //for Audit checks
                            lmodel.ExpensesTotal += TotalIncExpenses;
                            lmodel.CNTotal += TotalIncCreditNotes;
                        }
                        #endregion

                        #region Deposits
                        // Both lists are made per centre. lDeposit is reused below, first for
                        // other payments and then for payments made.
                        List<AccountingSummaryExportRow> lDeposit = new List<AccountingSummaryExportRow>();
                        List<AccountingSummaryExportRow> lDepositReversal = new List<AccountingSummaryExportRow>();

                        // BalPay2 adds up deposits and reversals for the centre. BalPay3 and
                        // BalPay4 hold one GL code's deposit and reversal.
                        decimal BalPay2 = 0, BalPay3 = 0, BalPay4 = 0, BalPay5 = 0, BalPay6 = 0;
                        // The deposit and reversal totals are kept apart from BalPay2 so that each
                        // subtotal and the combined row can be printed separately.
                        decimal TotalDeposits = 0, TotalDepositReversals = 0;
                        // Only the payments-made blocks add to these two. They stay zero when a
                        // centre has no type-20 payment without an invoice.
                        decimal TotalPaymentsMade = 0, TotalTaxPaymentsMade = 0;

                        // BalPay and these totals are declared inside the centre loop, so each
                        // centre starts at zero. lmodel.PaymentsTotal carries the running sum
                        // across centres.
                        decimal BalPay = 0;
                        IDs = new List<string>();

                        if (ldtPayment.Transactions != null && ldtPayment.Transactions.Count > 0)
                        {
                            // The deposit loop and the reversal loop apply the same three skips in
                            // the same order: range, centre and payment test. They differ only in
                            // the IsReversal test that follows.
                            for (int i = 0; i < ldtPayment.Transactions.Count; i++)
                            {
                                // Outside SARS, payments outside the recon range are skipped
                                // unless they are reversals. Under SARS the whole list is used.
                                if (AccountingType != ReportAccountingType.SARS &&
                                    (ldtPayment.Transactions[i].ReconID < pStartReconID ||
                                         ldtPayment.Transactions[i].ReconID > pReconID) && !ldtPayment.Transactions[i].IsReversal)
                                {
                                    continue;
                                }
                                if (pDisplayRevCentres && ldtPayment.Transactions[i].PosRevenueID != RevCentre.ID)
                                {
                                    continue;//if only this rev centre
                                }
                                if (ldtPayment.Transactions[i].PaymentTypeID <= 0 && !ldtPayment.Transactions[i].IsReFund)
                                {
                                    continue;
                                }

                                // Deposits are payments that are not reversals, are not type 20
                                // and that IsDeposit accepts against the close date. Reversals are
                                // handled in the next loop.
                                if (!ldtPayment.Transactions[i].IsReversal
                                    && ldtPayment.Transactions[i].PaymentTypeID != 20//not a payment
                                    && SdlAccountingExports.IsDeposit(ldtPayment.Transactions[i], ldtPayment.Balances.CloseDate))
                                {
                                    // The first deposit transaction of a GL code stands for the
                                    // code. Its description goes on the row, and its
                                    // AdjustNegativeAmount decides the SARS sign.
                                    if (!IDs.Contains(ldtPayment.Transactions[i].GLCode))
                                    {
                                        // The deposit rows use the venue's deposit GL code as
                                        // debtor when one is set, and the report debtor otherwise.
                                        string lDebtor = ldtPayment.Balances.Debtor;
                                        if (lActiveVenue == null)
                                            lActiveVenue = SdlCache.ActiveVenue;
                                        if (lActiveVenue != null && !string.IsNullOrEmpty(lActiveVenue.PastelGLDepositCode))
                                            lDebtor = lActiveVenue.PastelGLDepositCode;

                                        // As in the sales blocks, the code is recorded before the
                                        // balance is read, so a code whose balance is not found
                                        // gets no row from a later transaction.
                                        IDs.Add(ldtPayment.Transactions[i].GLCode);
                                        //for deposits the age balances are different to the payment ones
                                        BalPay3 = 0;

                                        BalanceStruct lImplode = new BalanceStruct();
                                        lImplode.Transactions = ldtPayment.Transactions;
                                        lImplode.GLCode = ldtPayment.Transactions[i].GLCode;
                                        // pReportData.Balances and ldtPayment.Balances hold the
                                        // same value, so either one gives the same CloseDate.
                                        lImplode.CloseDate = pReportData.Balances.CloseDate;
                                        lImplode.AccountingType = AccountingType;
                                        lImplode.StartReconID = pStartReconID;
                                        lImplode.ReconID = pReconID;
                                        lImplode.IsPayment = true;
                                        // IsDeposit and IsPayment are set and IsReversal is false.
                                        // Tax and AllTaxes are left unset, and the row shows only
                                        // a credit amount.
                                        lImplode.IsDeposit = true;
                                        lImplode.IsReversal = false;
                                        lImplode.PosRevenueID = RevCentre.ID;
                                        lImplode.DisplayRevCentres = pDisplayRevCentres;
                                        // A row is made only when a balance is found. Under SARS
                                        // its sign follows the first transaction of the code.
                                        if (getBalances(lImplode, out BalPay3))
                                        {
                                            if (AccountingType == ReportAccountingType.SARS)
                                            {
                                                if (ldtPayment.Transactions[i].AdjustNegativeAmount)
                                                {
                                                    BalPay3 *= -1;
                                                }
                                            }
                                            BalPay2 += BalPay3;
                                            // The totals take the SARS-adjusted value. A deposit
                                            // balance of 500.00 with AdjustNegativeAmount set
                                            // under SARS is added as -500.00 to both BalPay2 and
                                            // TotalDeposits.
                                            TotalDeposits += BalPay3;

                                            lRow = new AccountingSummaryExportRow();
                                            lRow.Debtor = lDebtor;
                                            lRow.Tag = new TagStruct()
                                            {
                                                GLCode = ldtPayment.Transactions[i].GLCode,
                                                ExcludeOthers = true,
                                                IsDeposit = true,
                                                IsReversal = false,
                                                IsPayment = true,
                                                TaxID = -1,
                                                PosRevenueID = RevCentre.ID
                                            };
                                            lRow.GLCode = ldtPayment.Transactions[i].GLCode;
                                            lRow.GLDescription = ldtPayment.Transactions[i].GLDescription;
                                            lRow.Folio = string.Empty;
                                            lRow.EffectiveDate = string.Empty;
                                            lRow.BankDate = string.Empty;
                                            lRow.CaptureDate = string.Empty;
                                            lRow.ExclTax = string.Empty;
                                            lRow.Tax = string.Empty;
                                            lRow.InclTax = string.Empty;
                                            lRow.TaxPercentage = string.Empty;
                                            // Payment amounts go in the credit column, while the
                                            // excl, tax, incl and rate columns stay empty.
                                            lRow.TotalCredit = formatStringForDayEnd(BalPay3);
                                            lRow.FontBold = false;
                                            lDeposit.Add(lRow);

                                            //add details for the purpose that not all transactions are shown in details
                                            addDetails(ref ldtPayment, ldtPayment.Transactions[i].GLCode, BalPay3, 0);
                                        }
                                    }
                                }
                            }

                            //deposit reversals
                            lDepositReversal = new List<AccountingSummaryExportRow>();
                            IDs = new List<string>();
                            // IDs is reset so that a GL code that already produced a deposit row
                            // can still produce a deposit-reversal row.
                            for (int i = 0; i < ldtPayment.Transactions.Count; i++)
                            {
                                if (AccountingType != ReportAccountingType.SARS &&
                                (ldtPayment.Transactions[i].ReconID < pStartReconID ||
                                ldtPayment.Transactions[i].ReconID > pReconID) && !ldtPayment.Transactions[i].IsReversal)
                                {
                                    continue;
                                }
                                if (pDisplayRevCentres && ldtPayment.Transactions[i].PosRevenueID != RevCentre.ID)
                                {
                                    continue;//if only this rev centre
                                }
                                if (ldtPayment.Transactions[i].PaymentTypeID <= 0 && !ldtPayment.Transactions[i].IsReFund)
                                {
                                    continue;
                                }

                                // This mirrors the deposit test but keeps only reversals.
                                if (ldtPayment.Transactions[i].IsReversal
                                    && ldtPayment.Transactions[i].PaymentTypeID != 20//not a payment
                                    && SdlAccountingExports.IsDeposit(ldtPayment.Transactions[i], ldtPayment.Balances.CloseDate))
                                {
                                    // The first reversal transaction of each code stands for it,
                                    // as the first deposit did above.
                                    if (!IDs.Contains(ldtPayment.Transactions[i].GLCode))
                                    {
                                        string lDebtor = ldtPayment.Balances.Debtor;
                                        if (lActiveVenue == null)
                                            lActiveVenue = SdlCache.ActiveVenue;
                                        if (lActiveVenue != null && !string.IsNullOrEmpty(lActiveVenue.PastelGLDepositCode))
                                            lDebtor = lActiveVenue.PastelGLDepositCode;

                                        IDs.Add(ldtPayment.Transactions[i].GLCode);
                                        //for deposits the age balances are different to the payment ones
                                        BalPay4 = 0;

                                        BalanceStruct lImplode = new BalanceStruct();
                                        lImplode.Transactions = ldtPayment.Transactions;
                                        lImplode.GLCode = ldtPayment.Transactions[i].GLCode;
                                        lImplode.AccountingType = AccountingType;
                                        lImplode.StartReconID = pStartReconID;
                                        lImplode.ReconID = pReconID;
                                        lImplode.IsPayment = true;
                                        lImplode.IsDeposit = true;
                                        // IsReversal is the only field set differently from the
                                        // deposit struct. CloseDate here comes from
                                        // ldtPayment.Balances, which holds the same value as
                                        // before.
                                        lImplode.IsReversal = true;
                                        lImplode.PosRevenueID = RevCentre.ID;
                                        lImplode.DisplayRevCentres = pDisplayRevCentres;
                                        lImplode.CloseDate = ldtPayment.Balances.CloseDate;
                                        if (getBalances(lImplode, out BalPay4))
                                        {
                                            if (AccountingType == ReportAccountingType.SARS)
                                            {
                                                if (ldtPayment.Transactions[i].AdjustNegativeAmount)
                                                {
                                                    BalPay4 *= -1;
                                                }
                                            }
                                            BalPay2 += BalPay4;
                                            // By the end of this loop BalPay2 equals TotalDeposits
                                            // plus TotalDepositReversals, because both loops add
                                            // to it.
                                            TotalDepositReversals += BalPay4;

                                            lRow = new AccountingSummaryExportRow();
                                            // Reversal rows use the same debtor rule as deposit
                                            // rows.
                                            lRow.Debtor = lDebtor;
                                            lRow.Tag = new TagStruct()
                                            {
                                                GLCode = ldtPayment.Transactions[i].GLCode,
                                                ExcludeOthers = true,
                                                IsDeposit = true,
                                                IsReversal = true,
                                                IsPayment = true,
                                                TaxID = -1,
                                                PosRevenueID = RevCentre.ID
                                            };
                                            lRow.GLCode = ldtPayment.Transactions[i].GLCode;
                                            lRow.GLDescription = ldtPayment.Transactions[i].GLDescription;
                                            lRow.Folio = string.Empty;
                                            lRow.EffectiveDate = string.Empty;
                                            lRow.BankDate = string.Empty;
                                            lRow.CaptureDate = string.Empty;
                                            lRow.ExclTax = string.Empty;
                                            lRow.Tax = string.Empty;
                                            lRow.InclTax = string.Empty;
                                            lRow.TaxPercentage = string.Empty;
                                            lRow.TotalCredit = formatStringForDayEnd(BalPay4);
                                            lRow.FontBold = false;
                                            lDepositReversal.Add(lRow);

                                            //add details for the purpose that not all transactions are shown in details
                                            addDetails(ref ldtPayment, ldtPayment.Transactions[i].GLCode, BalPay4, 0);
                                        }
                                    }
                                }
                            }
                        }
                        #endregion

                        // BalPay starts with deposits plus deposit reversals for this centre.
                        // "Other Payments" are added to it further down.
                        BalPay += BalPay2;
                        // The "Payments" heading must appear once per centre, before whichever
                        // payment list comes first. This flag stops the second check from writing
                        // it again.
                        bool pPaymentsWritten = false;
                        // When deposits and reversals cancel to zero, for example 500.00 and
                        // -500.00, no heading is written here, although their rows and subtotals
                        // still print. The heading may then come after them, from the check below
                        // the other payments.
                        if (BalPay != 0 && !pPaymentsWritten)
                        {

                            lRow = new AccountingSummaryExportRow();
                            lRow.Debtor = string.Empty;
                            lRow.Tag = new TagStruct() { GLCode = string.Empty };
                            lRow.FontBold = true;

                            lBodyFromPreview.Add(lRow);

                            lRow = new AccountingSummaryExportRow();
                            lRow.Debtor = "Payments";
                            lRow.Tag = new TagStruct() { GLCode = "Payments" };
                            lRow.FontBold = true;
                            lBodyFromPreview.Add(lRow);
                            pPaymentsWritten = true;
                        }
                        //add deposits
                        lDeposit = lDeposit.OrderBy(I => I.GLCode).ToList();
                        if (lDeposit.Count > 0)
                        {

                            lRow = new AccountingSummaryExportRow();
                            lRow.Debtor = "Deposits";
                            lRow.Tag = new TagStruct() { GLCode = "Deposits Received" };
                            lRow.FontBold = true;
                            lBodyFromPreview.Add(lRow);

                            for (int i = 0; i < lDeposit.Count; i++)
                                lBodyFromPreview.Add(lDeposit[i]);

                            lRow = new AccountingSummaryExportRow();
                            lRow.Debtor = "Total Deposits";
                            lRow.Tag = new TagStruct() { GLCode = "Total Deposits" };
                            lRow.FontBold = true;

                            lRow.GLCode = string.Empty;
                            lRow.GLDescription = string.Empty;
                            lRow.Folio = string.Empty;
                            lRow.EffectiveDate = string.Empty;
                            lRow.BankDate = string.Empty;
                            lRow.CaptureDate = string.Empty;
                            lRow.ExclTax = string.Empty;
                            lRow.Tax = string.Empty;
                            lRow.InclTax = string.Empty;
                            lRow.TaxPercentage = string.Empty;
                            lRow.TotalCredit = formatStringForDayEnd(TotalDeposits);

                            lBodyFromPreview.Add(lRow);
                        }

                        lDepositReversal = lDepositReversal.OrderBy(I => I.GLCode).ToList();
                        if (lDepositReversal.Count > 0)
                        {
                            lRow = new AccountingSummaryExportRow();
                            lRow.Debtor = "Deposit Reversals";
                            lRow.Tag = new TagStruct() { GLCode = "Deposit Reversals" };
                            lRow.FontBold = true;
                            lBodyFromPreview.Add(lRow);

                            for (int i = 0; i < lDepositReversal.Count; i++)
                                lBodyFromPreview.Add(lDepositReversal[i]);

                            lRow = new AccountingSummaryExportRow();
                            lRow.Debtor = "Total Refunds and Cancellations";
                            lRow.Tag = new TagStruct() { GLCode = "Total Deposit Reversals" };
                            lRow.FontBold = true;

                            lRow.GLCode = string.Empty;
                            lRow.GLDescription = string.Empty;
                            lRow.Folio = string.Empty;
                            lRow.EffectiveDate = string.Empty;
                            lRow.BankDate = string.Empty;
                            lRow.CaptureDate = string.Empty;
                            lRow.ExclTax = string.Empty;
                            lRow.Tax = string.Empty;
                            lRow.InclTax = string.Empty;
                            lRow.TaxPercentage = string.Empty;
                            // Only TotalDepositReversals feeds this total. Deposits are in Total
                            // Deposits, and the two meet in the combined row below.
                            lRow.TotalCredit = formatStringForDayEnd(TotalDepositReversals);

                            lBodyFromPreview.Add(lRow);
                        }

                        // The combined deposit row is printed when either deposits or reversals
                        // are non-zero. For example, 500.00 and -120.00 give 380.00.
                        if (TotalDeposits != 0 || TotalDepositReversals != 0)
                        {
                            lRow = new AccountingSummaryExportRow();
                            lRow.Debtor = "Total";
                            lRow.Tag = new TagStruct() { GLCode = "Total Deposit Payments" };
                            lRow.FontBold = true;

                            lRow.GLCode = string.Empty;
                            lRow.GLDescription = string.Empty;
                            lRow.Folio = string.Empty;
                            lRow.EffectiveDate = string.Empty;
                            lRow.BankDate = string.Empty;
                            lRow.CaptureDate = string.Empty;
                            lRow.ExclTax = string.Empty;
                            lRow.Tax = string.Empty;
                            lRow.InclTax = string.Empty;
                            lRow.TaxPercentage = string.Empty;
                            lRow.TotalCredit = formatStringForDayEnd(TotalDeposits + TotalDepositReversals);

                            lBodyFromPreview.Add(lRow);

                            //1.collate for audit
                            lmodel.DepositsTotal += TotalDeposits + TotalDepositReversals;
                            //2. fill in space
                            lRow = new AccountingSummaryExportRow();
                            TagStruct t = new TagStruct();
                            lRow.Debtor = string.Empty;
                            t.GLCode = string.Empty;
                            lRow.Tag = t;
                            lRow.FontBold = true;

                            lBodyFromPreview.Add(lRow);
                        }

                        #region Age Payments
                        // lDeposit is reused for the other-payment rows and then for the
                        // payments-made rows. It is made new before each use, so no row is printed
                        // twice.
                        lDeposit = new List<AccountingSummaryExportRow>();
                        IDs = new List<string>();
                        // BalPay2 now collects this centre's other payments; deposits and
                        // reversals are already in BalPay.
                        BalPay2 = 0;

                        if (ldtPayment.Transactions != null && ldtPayment.Transactions.Count > 0)
                        {
                            for (int i = 0; i < ldtPayment.Transactions.Count; i++)
                            {
                                // These skips match the deposit loop, except that the type-20 test
                                // here drops type 20 without an invoice. Deposits and reversals
                                // are then left out by the IsDeposit test below.
                                if (AccountingType != ReportAccountingType.SARS &&
                                    (ldtPayment.Transactions[i].ReconID < pStartReconID ||
                                    ldtPayment.Transactions[i].ReconID > pReconID) && !ldtPayment.Transactions[i].IsReversal)
                                {
                                    continue;
                                }
                                if (pDisplayRevCentres && ldtPayment.Transactions[i].PosRevenueID != RevCentre.ID)
                                {
                                    continue;//if only this rev centre
                                }
                                // Payment type 20 without an invoice is left out of "Other
                                // Payments". Those transactions are exactly the ones listed under
                                // "Payments Made" below, so the two sections split type 20 by
                                // InvoiceID.
                                if (ldtPayment.Transactions[i].PaymentTypeID == 20 && ldtPayment.Transactions[i].InvoiceID <= 0)
                                {
                                    continue;
                                }
                                if (ldtPayment.Transactions[i].PaymentTypeID <= 0 && !ldtPayment.Transactions[i].IsReFund)
                                {
                                    continue;
                                }

                                // Only non-deposit payments count here; deposits were listed
                                // above. A GL code must also pass CanPostToAccountingSystem for
                                // the venue's accounting system before it gets a row.
                                if (!SdlAccountingExports.IsDeposit(ldtPayment.Transactions[i], ldtPayment.Balances.CloseDate))
                                {
                                    // IDs.Add runs only when CanPostToAccountingSystem accepts the
                                    // transaction. So a GL code whose first transaction is refused
                                    // can still get its row from a later transaction that is
                                    // accepted. The venue here is read straight from the cache,
                                    // not through lActiveVenue.
                                    if (!IDs.Contains(ldtPayment.Transactions[i].GLCode)
                                        && SdlAccountingExports.CanPostToAccountingSystem(SdlCache.ActiveVenue.AccountingSystem, ldtPayment.Transactions[i], ldtPayment.Balances.CloseDate))
                                    {
                                        IDs.Add(ldtPayment.Transactions[i].GLCode);

                                        BalanceStruct lImplode = new BalanceStruct();
                                        lImplode.Transactions = ldtPayment.Transactions;
                                        lImplode.GLCode = ldtPayment.Transactions[i].GLCode;
                                        // Other payments are read across all taxes, so a neutral
                                        // tax pair is passed and AllTaxes is set.
                                        lImplode.Tax = new KeyValuePair<int, double>(0, 0);
                                        lImplode.AccountingType = AccountingType;
                                        lImplode.StartReconID = pStartReconID;
                                        lImplode.ReconID = pReconID;
                                        lImplode.CloseDate = ldtPayment.Balances.CloseDate;
                                        lImplode.AllTaxes = true;
                                        lImplode.PaymentsMade = false;
                                        lImplode.PosRevenueID = RevCentre.ID;
                                        lImplode.DisplayRevCentres = pDisplayRevCentres;

                                        // BalPay5 is the inclusive amount and BalPay6 its tax
                                        // part, as the payments-made rows below show.
                                        if (getPaymentBalances(lImplode, out BalPay5, out BalPay6))
                                        {
                                            // Only the inclusive amount counts toward payments;
                                            // the tax part is not used in this section.
                                            BalPay2 += BalPay5;

                                            lRow = new AccountingSummaryExportRow();
                                            // Other-payment rows always use the report debtor,
                                            // never the venue's deposit code.
                                            lRow.Debtor = ldtPayment.Balances.Debtor;
                                            // IsInvoiced true and IsPaymentMade false tell these
                                            // rows apart from payments-made rows, whose tags set
                                            // the reverse.
                                            lRow.Tag = new TagStruct()
                                            {
                                                GLCode = ldtPayment.Transactions[i].GLCode,
                                                IsDeposit = false,
                                                IsPayment = true,
                                                IsInvoiced = true,
                                                IsPaymentMade = false,
                                                ExcludeOthers = true,
                                                TaxID = -1,
                                                PosRevenueID = RevCentre.ID
                                            };
                                            lRow.GLCode = ldtPayment.Transactions[i].GLCode;
                                            lRow.GLDescription = ldtPayment.Transactions[i].GLDescription;
                                            lRow.Folio = string.Empty;
                                            lRow.EffectiveDate = string.Empty;
                                            lRow.BankDate = string.Empty;
                                            lRow.CaptureDate = string.Empty;
                                            lRow.ExclTax = string.Empty;
                                            lRow.Tax = string.Empty;
                                            lRow.InclTax = string.Empty;
                                            lRow.TaxPercentage = string.Empty;
                                            lRow.TotalCredit = formatStringForDayEnd(BalPay5);
                                            lRow.FontBold = false;

                                            lDeposit.Add(lRow);

                                            //add details for the purpose that not all transactions are shown in details
                                            addDetails(ref ldtPayment, ldtPayment.Transactions[i].GLCode, BalPay5, 0);
                                        }
                                    }
                                }
                            }
                        }
                        //recalc total payments
                        BalPay += BalPay2;

                        // This covers a centre that has other payments but no deposits.
                        if (BalPay != 0 && !pPaymentsWritten)
                        {

                            lRow = new AccountingSummaryExportRow();
                            lRow.Debtor = string.Empty;
                            lRow.Tag = new TagStruct() { GLCode = string.Empty };
                            lRow.FontBold = true;

                            lBodyFromPreview.Add(lRow);

                            lRow = new AccountingSummaryExportRow();
                            lRow.Debtor = "Payments";
                            lRow.Tag = new TagStruct() { GLCode = "Payments" };
                            lRow.FontBold = true;
                            lBodyFromPreview.Add(lRow);
                            pPaymentsWritten = true;
                        }
                        if (lDeposit.Count > 0)
                        {
                            lDeposit = lDeposit.OrderBy(I => I.GLCode).ToList();
                            lRow = new AccountingSummaryExportRow();
                            lRow.Debtor = "Other Payments";
                            lRow.Tag = new TagStruct() { GLCode = "Other Payments Received" };
                            lRow.FontBold = true;
                            lBodyFromPreview.Add(lRow);
                            for (int i = 0; i < lDeposit.Count; i++)
                                lBodyFromPreview.Add(lDeposit[i]);

                            lRow = new AccountingSummaryExportRow();
                            lRow.Debtor = "Total";
                            lRow.Tag = new TagStruct() { GLCode = "Total Other Payments" };
                            lRow.FontBold = true;

                            lRow.GLCode = string.Empty;
                            lRow.GLDescription = string.Empty;
                            lRow.Folio = string.Empty;
                            lRow.EffectiveDate = string.Empty;
                            lRow.BankDate = string.Empty;
                            lRow.CaptureDate = string.Empty;
                            lRow.ExclTax = string.Empty;
                            lRow.Tax = string.Empty;
                            lRow.InclTax = string.Empty;
                            lRow.TaxPercentage = string.Empty;
                            // This total prints BalPay2, the sum of this block only, not BalPay.
                            lRow.TotalCredit = formatStringForDayEnd(BalPay2);

                            lBodyFromPreview.Add(lRow);

                            //2. fill in space
                            lRow = new AccountingSummaryExportRow();
                            TagStruct t = new TagStruct();
                            lRow.Debtor = string.Empty;
                            t.GLCode = string.Empty;
                            lRow.Tag = t;
                            lRow.FontBold = true;

                            lBodyFromPreview.Add(lRow);
                        }

                        // Per-centre payments (deposits, reversals and other payments) are added
                        // to the model, and from there to "Grand Total Payments".
                        lmodel.PaymentsTotal += BalPay;
                        lDeposit = new List<AccountingSummaryExportRow>();
                        // Total Payments prints BalPay. Deposits of 500.00, reversals of -120.00
                        // and other payments of 700.00 give 1,080.00; payments made are not part
                        // of it.
                        if (BalPay != 0)
                        {
                            lRow = new AccountingSummaryExportRow();
                            lRow.Debtor = "Total Payments";
                            lRow.Tag = new TagStruct() { GLCode = "Total Payments" };
                            lRow.FontBold = true;

                            lRow.GLCode = string.Empty;
                            lRow.GLDescription = string.Empty;
                            lRow.Folio = string.Empty;
                            lRow.EffectiveDate = string.Empty;
                            lRow.BankDate = string.Empty;
                            lRow.CaptureDate = string.Empty;
                            lRow.ExclTax = string.Empty;
                            lRow.Tax = string.Empty;
                            lRow.InclTax = string.Empty;
                            lRow.TaxPercentage = string.Empty;
                            lRow.TotalCredit = formatStringForDayEnd(BalPay);

                            lBodyFromPreview.Add(lRow);

                            //2. fill in space
                            lRow = new AccountingSummaryExportRow();
                            TagStruct t = new TagStruct();
                            lRow.Debtor = string.Empty;
                            t.GLCode = string.Empty;
                            lRow.Tag = t;
                            lRow.FontBold = true;

                            lBodyFromPreview.Add(lRow);
                        }

                        // ldtPayment lives outside the centre loop. So the value stored here after
                        // the last centre carries what addDetails added to it in every pass.
                        lmodel.PaymentData = ldtPayment;
                        // Payments made are listed in both modes, but in different ways. Under
                        // SARS the rows are sorted, a Total row follows, and the amount goes into
                        // the final Grand Total. Otherwise the rows are listed in transaction
                        // order with no Total row, and only PaymentsMadeTotal is recorded. In both
                        // modes TotalPaymentsMade enters the centre and grand totals.
                        if (AccountingType == ReportAccountingType.SARS)
                        {

                            //do the same thing for age payments made
                            IDs = new List<string>();
                            if (ldtPayment.Transactions != null && ldtPayment.Transactions.Count > 0)
                            {
                                for (int i = 0; i < ldtPayment.Transactions.Count; i++)
                                {
                                    if (AccountingType != ReportAccountingType.SARS &&
                                        (ldtPayment.Transactions[i].ReconID < pStartReconID ||
                                        ldtPayment.Transactions[i].ReconID > pReconID) && !ldtPayment.Transactions[i].IsReversal)
                                    {
                                        continue;
                                    }
                                    if (pDisplayRevCentres && ldtPayment.Transactions[i].PosRevenueID != RevCentre.ID)
                                    {
                                        continue;//if only this rev centre
                                    }
                                    // This takes only payment type 20 with no invoice, the
                                    // opposite of the filter used for "Other Payments", so no
                                    // transaction is listed in both sections.
                                    if (ldtPayment.Transactions[i].PaymentTypeID != 20 || ldtPayment.Transactions[i].InvoiceID > 0)
                                    {
                                        continue;
                                    }
                                    // Each payments-made GL code is balanced once per centre, from
                                    // its first type-20 transaction without an invoice.
                                    if (!IDs.Contains(ldtPayment.Transactions[i].GLCode))
                                    {
                                        IDs.Add(ldtPayment.Transactions[i].GLCode);

                                        BalanceStruct lImplode = new BalanceStruct();
                                        lImplode.Transactions = ldtPayment.Transactions;
                                        lImplode.GLCode = ldtPayment.Transactions[i].GLCode;
                                        lImplode.Tax = new KeyValuePair<int, double>(0, 0);
                                        lImplode.AccountingType = AccountingType;
                                        lImplode.StartReconID = pStartReconID;
                                        lImplode.ReconID = pReconID;
                                        lImplode.CloseDate = ldtPayment.Balances.CloseDate;
                                        // Payments made pass AllTaxes false and PaymentsMade true,
                                        // the reverse of other payments. The neutral (0, 0) tax
                                        // pair is still given.
                                        lImplode.AllTaxes = false;
                                        lImplode.PaymentsMade = true;
                                        lImplode.PosRevenueID = RevCentre.ID;
                                        lImplode.DisplayRevCentres = pDisplayRevCentres;
                                        if (getPaymentBalances(lImplode, out BalPay5, out BalPay6))
                                        {
                                            // Both the inclusive amount and the tax are kept here,
                                            // unlike for other payments, because payments-made
                                            // rows show all three amount columns.
                                            TotalPaymentsMade += BalPay5;
                                            TotalTaxPaymentsMade += BalPay6;

                                            lRow = new AccountingSummaryExportRow();
                                            lRow.Debtor = ldtPayment.Balances.Debtor;
                                            lRow.Tag = new TagStruct()
                                            {
                                                GLCode = ldtPayment.Transactions[i].GLCode,
                                                IsPayment = true,
                                                IsInvoiced = false,
                                                IsPaymentMade = true,
                                                PosRevenueID = RevCentre.ID,
                                                TaxID = -1
                                            };
                                            lRow.GLCode = ldtPayment.Transactions[i].GLCode;
                                            lRow.GLDescription = ldtPayment.Transactions[i].GLDescription;
                                            lRow.Folio = string.Empty;
                                            lRow.EffectiveDate = string.Empty;
                                            lRow.BankDate = string.Empty;
                                            lRow.CaptureDate = string.Empty;
                                            // Payments made show inclusive less tax as excl, with
                                            // the rate column at 0. For example, 230.00 with 30.00
                                            // tax shows 200.00 excl.
                                            lRow.ExclTax = formatStringForDayEnd(BalPay5 - BalPay6);
                                            lRow.Tax = formatStringForDayEnd(BalPay6);
                                            lRow.InclTax = formatStringForDayEnd(BalPay5);
                                            // The rate column shows the formatted zero, whereas
                                            // other payment rows leave it empty.
                                            lRow.TaxPercentage = formatStringForDayEnd(0m);
                                            lRow.FontBold = false;

                                            lDeposit.Add(lRow);
                                        }
                                    }
                                }
                            }

                            if (lDeposit.Count > 0)
                            {
                                lRow = new AccountingSummaryExportRow();
                                lRow.Debtor = "Payments Made";
                                lRow.Tag = new TagStruct() { GLCode = "Payments Made" };
                                lRow.FontBold = true;
                                lBodyFromPreview.Add(lRow);
                                lDeposit = lDeposit.OrderBy(I => I.GLCode).ToList();
                                for (int i = 0; i < lDeposit.Count; i++)
                                    lBodyFromPreview.Add(lDeposit[i]);
                                lDeposit = new List<AccountingSummaryExportRow>();
                                //subtotal
                                lRow = new AccountingSummaryExportRow();
                                lRow.Debtor = "Total";
                                lRow.Tag = new TagStruct() { GLCode = "Total Payments Made" };
                                lRow.FontBold = true;

                                lRow.GLCode = string.Empty;
                                lRow.GLDescription = string.Empty;
                                lRow.Folio = string.Empty;
                                lRow.EffectiveDate = string.Empty;
                                lRow.BankDate = string.Empty;
                                lRow.CaptureDate = string.Empty;
                                lRow.ExclTax = string.Empty;
                                lRow.Tax = string.Empty;
                                // The SARS total fills only InclTax; TotalTaxPaymentsMade is not
                                // printed on this row.
                                lRow.InclTax = formatStringForDayEnd(TotalPaymentsMade);

                                lBodyFromPreview.Add(lRow);

                                //2. fill in space
                                lRow = new AccountingSummaryExportRow();
                                TagStruct t = new TagStruct();
                                lRow.Debtor = string.Empty;
                                t.GLCode = string.Empty;
                                lRow.Tag = t;
                                lRow.FontBold = true;

                                lBodyFromPreview.Add(lRow);

                                // Under SARS, payments made are added to the final Grand Total
                                // here as well as to grandTotalExclIncome below.
                                BankTransFee += TotalPaymentsMade;
                            }
                        }
                        else
                        {
                            IDs = new List<string>();
                            if (ldtPayment.Transactions != null && ldtPayment.Transactions.Count > 0)
                            {
                                for (int i = 0; i < ldtPayment.Transactions.Count; i++)
                                {
                                    // This branch runs only outside SARS, so the recon range is
                                    // applied without testing the accounting type.
                                    if ((ldtPayment.Transactions[i].ReconID < pStartReconID ||
                                          ldtPayment.Transactions[i].ReconID > pReconID) && !ldtPayment.Transactions[i].IsReversal)
                                    {
                                        continue;
                                    }
                                    if (pDisplayRevCentres && ldtPayment.Transactions[i].PosRevenueID != RevCentre.ID)
                                    {
                                        continue;//if only this rev centre
                                    }
                                    // This is the same filter as in the SARS branch: only payment
                                    // type 20 with no invoice.
                                    if (ldtPayment.Transactions[i].PaymentTypeID != 20 || ldtPayment.Transactions[i].InvoiceID > 0)
                                    {
                                        continue;
                                    }

                                    if (!IDs.Contains(ldtPayment.Transactions[i].GLCode))
                                    {
                                        IDs.Add(ldtPayment.Transactions[i].GLCode);

                                        BalanceStruct lImplode = new BalanceStruct();
                                        lImplode.Transactions = ldtPayment.Transactions;
                                        lImplode.GLCode = ldtPayment.Transactions[i].GLCode;
                                        lImplode.Tax = new KeyValuePair<int, double>(0, 0);
                                        lImplode.AccountingType = AccountingType;
                                        lImplode.StartReconID = pStartReconID;
                                        lImplode.ReconID = pReconID;
                                        lImplode.CloseDate = ldtPayment.Balances.CloseDate;
                                        lImplode.AllTaxes = false;
                                        lImplode.PaymentsMade = true;
                                        lImplode.PosRevenueID = RevCentre.ID;
                                        lImplode.DisplayRevCentres = pDisplayRevCentres;
                                        if (getPaymentBalances(lImplode, out BalPay5, out BalPay6))
                                        {
                                            TotalPaymentsMade += BalPay5;
                                            TotalTaxPaymentsMade += BalPay6;

                                            lRow = new AccountingSummaryExportRow();
                                            lRow.Debtor = ldtPayment.Balances.Debtor;
                                            lRow.Tag = new TagStruct()
                                            {
                                                GLCode = ldtPayment.Transactions[i].GLCode,
                                                IsPayment = true,
                                                IsInvoiced = false,
                                                IsPaymentMade = true,
                                                PosRevenueID = RevCentre.ID,
                                                TaxID = -1
                                            };
                                            lRow.GLCode = ldtPayment.Transactions[i].GLCode;
                                            lRow.GLDescription = ldtPayment.Transactions[i].GLDescription;
                                            lRow.Folio = string.Empty;
                                            lRow.EffectiveDate = string.Empty;
                                            lRow.BankDate = string.Empty;
                                            lRow.CaptureDate = string.Empty;
                                            lRow.ExclTax = formatStringForDayEnd(BalPay5 - BalPay6);
                                            lRow.Tax = formatStringForDayEnd(BalPay6);
                                            lRow.InclTax = formatStringForDayEnd(BalPay5);
                                            lRow.TaxPercentage = formatStringForDayEnd(0m);
                                            lRow.FontBold = false;

                                            lDeposit.Add(lRow);
                                        }
                                    }
                                }
                            }

                            // The Payments Made heading and rows print only when at least one row
                            // was made. The spacer row after them is the only closing line.
                            if (lDeposit.Count > 0)
                            {
                                lRow = new AccountingSummaryExportRow();
                                lRow.Debtor = "Payments Made";
                                lRow.Tag = new TagStruct() { GLCode = "Payments Made" };
                                lRow.FontBold = true;
                                lBodyFromPreview.Add(lRow);
                                for (int i = 0; i < lDeposit.Count; i++)
                                    lBodyFromPreview.Add(lDeposit[i]);


                                lDeposit = new List<AccountingSummaryExportRow>();
                                //for audit checks
                                lmodel.PaymentsMadeTotal += TotalPaymentsMade;


                                //2. fill in space
                                lRow = new AccountingSummaryExportRow();
                                TagStruct t = new TagStruct();
                                lRow.Debtor = string.Empty;
                                t.GLCode = string.Empty;
                                lRow.Tag = t;
                                lRow.FontBold = true;

                                lBodyFromPreview.Add(lRow);
                            }
                        }

                        #endregion

                        #region  sub total for revenue
                        // Per-centre grand figures. lGrandIncl is the inclusive sum of every
                        // section, including payments (BalPay) and payments made. lGrandExcl is
                        // the sum of the tax parts only, despite its name. For example, incl
                        // 2,300.00 and tax 300.00 print as excl 2,000.00, tax 300.00, incl
                        // 2,300.00.
                        decimal lGrandIncl = TotalExclCheckSales + TotalIncLevies + TotalIncReturns + TotalIncExpenses + TotalIncCreditNotes + BalPay + TotalPaymentsMade;
                        // lGrandExcl adds the tax parts of the same sections. BalPay has no tax
                        // part and adds nothing here.
                        decimal lGrandExcl = TotalTaxCheckSales + TotalTaxLevies + TotalTaxReturns + TotalTaxExpenses + TotalTaxCreditNotes + TotalTaxPaymentsMade;
                        // The single & here gives the same result as && for these bools.
                        if (pDisplayRevCentres & revCentreCollated)
                        {
                            lRow = new AccountingSummaryExportRow();
                            lRow.Debtor = "Total " + RevCentre.name;
                            lRow.Tag = new TagStruct() { GLCode = "Total " + RevCentre.name };
                            lRow.FontBold = true;

                            lRow.GLCode = string.Empty;
                            lRow.GLDescription = string.Empty;
                            lRow.Folio = string.Empty;
                            lRow.EffectiveDate = string.Empty;
                            lRow.BankDate = string.Empty;
                            lRow.CaptureDate = string.Empty;
                            // With sales of 1,150.00 (tax 150.00) and payments of 1,150.00, the
                            // centre row shows incl 2,300.00, tax 150.00 and excl 2,150.00,
                            // because payments carry no tax part.
                            lRow.ExclTax = formatStringForDayEnd(lGrandIncl - lGrandExcl);
                            lRow.Tax = formatStringForDayEnd(lGrandExcl);
                            lRow.InclTax = formatStringForDayEnd(lGrandIncl);
                            lRow.TaxPercentage = string.Empty;
                            lRow.TotalCredit = string.Empty;

                            lBodyFromPreview.Add(lRow);
                        }

                        //collate for audit checks
                        grandTotalExclIncome += TotalExclCheckSales + TotalIncLevies + TotalIncReturns + TotalIncExpenses + TotalIncCreditNotes + TotalPaymentsMade;
                        grandTotalIncome += TotalTaxCheckSales + TotalTaxLevies + TotalTaxReturns + TotalTaxExpenses + TotalTaxCreditNotes + TotalTaxPaymentsMade;

                        #endregion

                    }//end Revenue Centre

                    //overall section spacing
                    lRow = new AccountingSummaryExportRow();
                    lRow.Debtor = string.Empty;
                    TagStruct lSpaceTag = new TagStruct();
                    lSpaceTag.GLCode = string.Empty;
                    lRow.FontBold = true;
                    lRow.Tag = lSpaceTag;
                    lBodyFromPreview.Add(lRow);
                    //end space

                    bool pOtherHeaderDone = false;
                    // The "Other" section is SARS only. It is built once for all transactions,
                    // after the centre loop, with no centre filter, from expense transactions not
                    // marked ExcludeFromOthers.
                    if (AccountingType == ReportAccountingType.SARS)
                    {
                        // Under SARS every transaction in this list is considered. The recon range
                        // reaches only getBalances, through the BalanceStruct.
                        AccountingExportStruct lallReceipts2 = new AccountingExportStruct();
                        lallReceipts2.Balances = pReportData.Balances;
                        lallReceipts2.Transactions = pReportData.Transactions != null && pReportData.Transactions.Count > 0 ?
                                  pReportData.Transactions.Where(T => T.ExpenseTypeID > 0 && !T.ExcludeFromOthers).ToList()
                                  : new List<AccountingTransStruct>();

                        List<AccountingSummaryExportRow> lOther = new List<AccountingSummaryExportRow>();
                        IDs = new List<string>();
                        decimal lOtherIncl = 0;
                        decimal lOtherTax = 0;

                        if (lallReceipts2.Transactions != null && lallReceipts2.Transactions.Count > 0)
                        {
                            for (int i = 0; i < lallReceipts2.Transactions.Count; i++)
                            {
                                if (AccountingType != ReportAccountingType.SARS &&
                                    (lallReceipts2.Transactions[i].ReconID < pStartReconID ||
                                         lallReceipts2.Transactions[i].ReconID > pReconID) && !lallReceipts2.Transactions[i].IsReversal)
                                {
                                    continue;
                                }
                                if (lallReceipts2.Transactions[i].ExpenseTypeID > 0 && !lallReceipts2.Transactions[i].ExcludeFromOthers)
                                {

                                    // The first expense transaction of a GL code stands for it.
                                    // Its refund and type-31 tests decide whether every tax pair
                                    // gets one pass or two.
                                    if (!IDs.Contains(lallReceipts2.Transactions[i].GLCode))
                                    {

                                        IDs.Add(lallReceipts2.Transactions[i].GLCode);

                                        for (int j = 0; j < lTaxes.Count; j++)
                                        {
                                            // These BalPay and BalPay2 are new locals holding one
                                            // balance's inclusive amount and tax part. They have
                                            // nothing to do with the per-centre payment totals of
                                            // the same names.
                                            decimal BalPay, BalPay2;
                                            List<BalanceStruct> lDepositBals = new List<BalanceStruct>();
                                            // A refund or pay-cash expense is balanced twice, as
                                            // non-deposit and as deposit. Anything else is
                                            // balanced once.
                                            if (lallReceipts2.Transactions[i].IsReFund || SdlPaymentType.IsRefund(lallReceipts2.Transactions[i].PaymentTypeID) || lallReceipts2.Transactions[i].PaymentTypeID == 31)//pay cash for expense
                                            {
                                                // No PosRevenueID or DisplayRevCentres is set on
                                                // these structs, and OnlyCreditNote, IsLevies and
                                                // ExludeOthers are all false.
                                                lDepositBals.Add(new BalanceStruct()
                                                {
                                                    GLCode = lallReceipts2.Transactions[i].GLCode,
                                                    Tax = lTaxes[j],
                                                    Transactions = lallReceipts2.Transactions,
                                                    AccountingType = AccountingType,
                                                    ReconID = pReconID,
                                                    StartReconID = pStartReconID,
                                                    IsDeposit = false,
                                                    CheckDeposits = true,
                                                    CloseDate = lallReceipts2.Balances.CloseDate,
                                                    IsExpense = lallReceipts2.Transactions[i].ExpenseTypeID > 0,
                                                    IsLevies = false,
                                                    OnlyCreditNote = false,
                                                    ExludeOthers = false
                                                });
                                                lDepositBals.Add(new BalanceStruct()
                                                {
                                                    GLCode = lallReceipts2.Transactions[i].GLCode,
                                                    Tax = lTaxes[j],
                                                    Transactions = lallReceipts2.Transactions,
                                                    AccountingType = AccountingType,
                                                    StartReconID = pStartReconID,
                                                    ReconID = pReconID,
                                                    IsDeposit = true,
                                                    CheckDeposits = true,
                                                    CloseDate = lallReceipts2.Balances.CloseDate,
                                                    IsExpense = lallReceipts2.Transactions[i].ExpenseTypeID > 0,
                                                    IsLevies = false,
                                                    OnlyCreditNote = false,
                                                    ExludeOthers = false
                                                });
                                            }
                                            else
                                            {
                                                lDepositBals.Add(new BalanceStruct()
                                                {
                                                    GLCode = lallReceipts2.Transactions[i].GLCode,
                                                    Tax = lTaxes[j],
                                                    Transactions = lallReceipts2.Transactions,
                                                    AccountingType = AccountingType,
                                                    StartReconID = pStartReconID,
                                                    ReconID = pReconID,
                                                    IsDeposit = false,
                                                    CheckDeposits = false,
                                                    CloseDate = lallReceipts2.Balances.CloseDate,
                                                    IsExpense = lallReceipts2.Transactions[i].ExpenseTypeID > 0,
                                                    IsLevies = false,
                                                    OnlyCreditNote = false,
                                                    ExludeOthers = false
                                                });
                                            }

                                            foreach (BalanceStruct lBalanceStruct in lDepositBals)
                                            {

                                                // This getBalances overload takes the struct and
                                                // returns the inclusive amount and the tax part.
                                                if (getBalances(lBalanceStruct, out BalPay, out BalPay2))
                                                {

                                                    // Under SARS the sign follows the first transaction
                                                    // of the GL code.
                                                    if (AccountingType == ReportAccountingType.SARS)
                                                    {
                                                        if (lallReceipts2.Transactions[i].AdjustNegativeAmount)
                                                        {
                                                            BalPay *= -1;
                                                            BalPay2 *= -1;
                                                        }
                                                    }
                                                    lOtherIncl += BalPay;
                                                    lOtherTax += BalPay2;

                                                    lRow = new AccountingSummaryExportRow();
                                                    // Other rows take the report debtor through
                                                    // lallReceipts2, whose Balances are the caller's.
                                                    lRow.Debtor = lallReceipts2.Balances.Debtor;
                                                    // Other tags set ExcludeOthers false and no centre,
                                                    // whereas expense-section tags set ExcludeOthers
                                                    // true and the centre ID.
                                                    lRow.Tag = new TagStruct()
                                                    {
                                                        GLCode = lallReceipts2.Transactions[i].GLCode,
                                                        ExcludeOthers = false,
                                                        IsExpense = lallReceipts2.Transactions[i].ExpenseTypeID > 0,
                                                        IsDeposit = lBalanceStruct.IsDeposit,
                                                        TaxPercentage = lTaxes[j].Value,
                                                        TaxID = lTaxes[j].Key

                                                    };
                                                    lRow.GLCode = lallReceipts2.Transactions[i].GLCode;
                                                    lRow.GLDescription = lallReceipts2.Transactions[i].GLDescription;
                                                    lRow.Folio = string.Empty;
                                                    lRow.EffectiveDate = string.Empty;
                                                    lRow.BankDate = string.Empty;
                                                    lRow.CaptureDate = string.Empty;
                                                    lRow.ExclTax = formatStringForDayEnd(BalPay - BalPay2);
                                                    lRow.Tax = formatStringForDayEnd(BalPay2);
                                                    lRow.InclTax = formatStringForDayEnd(BalPay);
                                                    lRow.TaxPercentage = formatStringForDayEnd(Convert.ToDecimal(lTaxes[j].Value));
                                                    lRow.FontBold = false;

                                                    lOther.Add(lRow);
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                        }

                        //add it to main payments
                        if (lOther.Count > 0)
                        {
                            //title
                            lRow = new AccountingSummaryExportRow();
                            lRow.Debtor = "Other";
                            lRow.Tag = new TagStruct() { GLCode = "Other" };
                            lRow.FontBold = true;
                            lBodyFromPreview.Add(lRow);



                            //actual itmes
                            for (int i = 0; i < lOther.Count; i++)
                                lBodyFromPreview.Add(lOther[i]);
                            lOther = new List<AccountingSummaryExportRow>();
                            //other sub total
                            lRow = new AccountingSummaryExportRow();
                            lRow.Debtor = "Total Other";
                            lRow.Tag = new TagStruct() { GLCode = "Total Other" };
                            lRow.FontBold = true;

                            lRow.GLCode = string.Empty;
                            lRow.GLDescription = string.Empty;
                            lRow.Folio = string.Empty;
                            lRow.EffectiveDate = string.Empty;
                            lRow.BankDate = string.Empty;
                            lRow.CaptureDate = string.Empty;
                            // With Other rows of 115.00 and 57.50 and taxes of 15.00 and 7.50,
                            // Total Other shows incl 172.50, tax 22.50 and excl 150.00.
                            lRow.ExclTax = formatStringForDayEnd(lOtherIncl - lOtherTax);
                            lRow.Tax = formatStringForDayEnd(lOtherTax);
                            lRow.InclTax = formatStringForDayEnd(lOtherIncl);

                            lBodyFromPreview.Add(lRow);

                            //for Audit checks
                            lmodel.OtherTotal += lOtherIncl;
                            // lBankFee carries the tax part of "Other" for the "Grand Total Other"
                            // row.
                            lBankFee += lOtherTax;
                            pOtherHeaderDone = true;

                            //2. fill in space
                            lRow = new AccountingSummaryExportRow();
                            TagStruct t = new TagStruct();
                            lRow.Debtor = string.Empty;
                            t.GLCode = string.Empty;
                            lRow.Tag = t;
                            lRow.FontBold = true;

                            lBodyFromPreview.Add(lRow);
                        }

                        // This adds the "Other" amount to the final Grand Total whether or not any
                        // rows were written; it is zero when there were none.
                        BankTransFee += lOtherIncl;

                        // This spacer is added under SARS even when there are no Other rows, so
                        // such reports have two blank rows before the grand totals.
                        lRow = new AccountingSummaryExportRow();
                        lRow.Debtor = string.Empty;
                        TagStruct lOtherSpaceTag = new TagStruct();
                        lRow.FontBold = true;
                        lOtherSpaceTag.GLCode = string.Empty;
                        lRow.Tag = lOtherSpaceTag;
                        lBodyFromPreview.Add(lRow);
                    }
                    //grand total
                    lRow = new AccountingSummaryExportRow();
                    lRow.Debtor = "Grand Total Sales and Expenses";
                    lRow.Tag = new TagStruct() { GLCode = "Grand Total Sales and Expenses" };
                    lRow.FontBold = true;

                    lRow.GLCode = string.Empty;
                    lRow.GLDescription = string.Empty;
                    lRow.Folio = string.Empty;
                    lRow.EffectiveDate = string.Empty;
                    lRow.BankDate = string.Empty;
                    lRow.CaptureDate = string.Empty;
                    // With 1,035.00 inclusive and 135.00 tax gathered over all centres, this row
                    // shows excl 900.00, tax 135.00 and incl 1,035.00.
                    lRow.ExclTax = formatStringForDayEnd(grandTotalExclIncome
                        - grandTotalIncome);
                    lRow.Tax = formatStringForDayEnd(grandTotalIncome);
                    lRow.InclTax = formatStringForDayEnd(grandTotalExclIncome);

                    lBodyFromPreview.Add(lRow);

                    // RevenueTotal is the inclusive total of sales and expenses for all centres.
                    lmodel.RevenueTotal = grandTotalExclIncome;
                    // BankTransFee gets the inclusive grand total; the tax columns of the final
                    // Grand Total stay empty.
                    BankTransFee += grandTotalExclIncome;
                    //total payments
                    lRow = new AccountingSummaryExportRow();
                    lRow.Debtor = "Grand Total Payments";
                    lRow.Tag = new TagStruct() { GLCode = "Grand Total Payments" };
                    lRow.FontBold = true;

                    lRow.GLCode = string.Empty;
                    lRow.GLDescription = string.Empty;
                    lRow.Folio = string.Empty;
                    lRow.EffectiveDate = string.Empty;
                    lRow.BankDate = string.Empty;
                    lRow.CaptureDate = string.Empty;
                    lRow.ExclTax = string.Empty;
                    lRow.Tax = string.Empty;
                    // Grand Total Payments is the sum of every centre's BalPay, that is, deposits,
                    // reversals and other payments. Payments made are not in it.
                    lRow.InclTax = formatStringForDayEnd(lmodel.PaymentsTotal);

                    lBodyFromPreview.Add(lRow);

                    // Outside SARS only this sum and the grand total above reach BalPay, so sales
                    // and expenses of 1,000.00 with payments of 1,200.00 give a final Grand Total
                    // of 2,200.00.
                    BankTransFee += lmodel.PaymentsTotal;

                    //other
                    if (pOtherHeaderDone)
                    {
                        //subtotal
                        lRow = new AccountingSummaryExportRow();
                        lRow.Debtor = "Grand Total Other";
                        lRow.Tag = new TagStruct() { GLCode = "Grand Total Other" };
                        lRow.FontBold = true;

                        lRow.GLCode = string.Empty;
                        lRow.GLDescription = string.Empty;
                        lRow.Folio = string.Empty;
                        lRow.EffectiveDate = string.Empty;
                        lRow.BankDate = string.Empty;
                        lRow.CaptureDate = string.Empty;
                        // "Grand Total Other" appears only when the "Other" section had rows. Its
                        // excl column is the total less the tax from lBankFee.
                        lRow.ExclTax = formatStringForDayEnd(lmodel.OtherTotal - lBankFee);
                        lRow.Tax = formatStringForDayEnd(lBankFee);
                        lRow.InclTax = formatStringForDayEnd(lmodel.OtherTotal);

                        lBodyFromPreview.Add(lRow);
                    }
                    //grand total
                    lRow = new AccountingSummaryExportRow();
                    // The final Grand Total fills only InclTax.
                    lRow.Debtor = "Grand Total";
                    lRow.Tag = new TagStruct() { GLCode = "Grand Total" };
                    lRow.FontBold = true;
                    lRow.FontBold = true;

                    lRow.GLCode = string.Empty;
                    lRow.GLDescription = string.Empty;
                    lRow.Folio = string.Empty;
                    lRow.EffectiveDate = string.Empty;
                    lRow.BankDate = string.Empty;
                    lRow.CaptureDate = string.Empty;
                    lRow.ExclTax = string.Empty;
                    lRow.Tax = string.Empty;
                    // The final Grand Total is everything gathered in BankTransFee: payments made
                    // and "Other" (both SARS only), the grand total of sales and expenses, and all
                    // payments. For example, with sales and expenses of 1,000.00, payments of
                    // 1,200.00, other of 50.00 and payments made of 30.00, it prints 2,280.00.
                    lRow.InclTax = formatStringForDayEnd(BankTransFee);

                    lBodyFromPreview.Add(lRow);

                    //blank line
                    lRow = new AccountingSummaryExportRow();
                    lRow.Debtor = string.Empty;
                    lSpaceTag = new TagStruct();
                    lSpaceTag.GLCode = string.Empty;
                    lRow.Tag = lSpaceTag;
                    lRow.FontBold = true;
                    // A bold blank row separates the grand totals from the goods-received block.
                    // It is added even when that block is empty.
                    lBodyFromPreview.Add(lRow);

                    // All goods-received figures start at zero. When the block below is skipped,
                    // every one of them stays zero and no supplier rows are written.
                    decimal lGrvGRVExcl = 0m, lGrvInvExcl = 0m,
                         lGrvGRVExclRev = 0m, lGrvInvExclRev = 0m,
                         lGRVTax = 0m, lGrvInvTax = 0m;

                    decimal lGrvInvDelExcl = 0m, lGrvInvDelTax = 0m,
                        lGrvInvDiscountExcl = 0m, lGrvInvDiscountTax = 0m;

                    decimal lGrvGrandTotalExc = 0m;

                    decimal lCnGRVExcl = 0m, lCnInvExcl = 0m,
                        lCnGRVExclRev = 0m, lCnInvExclRev = 0m,
                        lCnGRVTax = 0m, lCnInvTax = 0m,
                        lCnDelExcl = 0m, lCnDelTax = 0m,
                        lCnDiscountExcl = 0m, lCnDiscountTax = 0m;

                    // lGrvTotalGRVCNExcl holds the credit-note total only. It is added to
                    // lGrvGrandTotalExc and has no row of its own.
                    decimal lGrvTotalGRVCNExcl = 0m;

                    // Inside the body this block runs for invoices or credit notes. With
                    // transactions but no GRV data it is skipped.
                    if ((pReportData.GRVInvoices != null && pReportData.GRVInvoices.Count > 0) || (pReportData.GRVCreditNotes != null && pReportData.GRVCreditNotes.Count > 0))
                    {
                        // The first three calls use the range-aware overload, with the credit-note
                        // list passed in. The last two use the other overload.
                        getGRVBalances(false, pReportData.GRVInvoices, AccountingType, pStartReconID, pReconID, false, string.Empty, out lGrvGRVExcl, out lGrvInvExcl, pReportData.GRVCreditNotes);
                        getGRVBalances(false, pReportData.GRVInvoices, AccountingType, pStartReconID, pReconID, true, string.Empty, out lGrvGRVExclRev, out lGrvInvExclRev, pReportData.GRVCreditNotes);
                        getGRVBalances(true, pReportData.GRVInvoices, AccountingType, pStartReconID, pReconID, false, string.Empty, out lGRVTax, out lGrvInvTax, pReportData.GRVCreditNotes);
                        // These two calls take no accounting type or recon range, and each returns
                        // its own pair of amounts.
                        getGRVBalances(true, false, string.Empty, pReportData.GRVInvoices, out lGrvInvDelExcl, out lGrvInvDelTax);
                        getGRVBalances(false, true, string.Empty, pReportData.GRVInvoices, out lGrvInvDiscountExcl, out lGrvInvDiscountTax);

                        // Goods-received total for invoices: the GRV amount, plus the reversal
                        // amount less its invoice part, plus the tax-flagged amount, delivery and
                        // discount. For example, 500 + (200 - 50) + 80 + 20 + (-10) = 740.
                        lGrvGrandTotalExc = lGrvGRVExcl + (lGrvGRVExclRev - lGrvInvExclRev) + lGRVTax + lGrvInvDelExcl + lGrvInvDiscountExcl;

                        // The same five calls run over the credit notes, with no second list
                        // passed.
                        getGRVBalances(false, pReportData.GRVCreditNotes, AccountingType, pStartReconID, pReconID, false, string.Empty, out lCnGRVExcl, out lCnInvExcl, null);
                        getGRVBalances(false, pReportData.GRVCreditNotes, AccountingType, pStartReconID, pReconID, true, string.Empty, out lCnGRVExclRev, out lCnInvExclRev, null);
                        getGRVBalances(true, pReportData.GRVCreditNotes, AccountingType, pStartReconID, pReconID, false, string.Empty, out lCnGRVTax, out lCnInvTax, null);
                        getGRVBalances(true, false, string.Empty, pReportData.GRVCreditNotes, out lCnDelExcl, out lCnDelTax);
                        getGRVBalances(false, true, string.Empty, pReportData.GRVCreditNotes, out lCnDiscountExcl, out lCnDiscountTax);

                        // The credit-note total is worked out the same way and added to the grand
                        // total before the credit-note parts are folded into the invoice figures
                        // below. Folding first would count credit notes twice in
                        // lGrvGrandTotalExc.
                        lGrvTotalGRVCNExcl = lCnGRVExcl + (lCnGRVExclRev - lCnInvExclRev) + lCnGRVTax + lCnDelExcl + lCnDiscountExcl;
                        lGrvGrandTotalExc += lGrvTotalGRVCNExcl;

                        // From here on each goods-received figure holds invoices plus credit notes
                        // together, so each row below shows the combined amount.
                        lGrvGRVExcl += lCnGRVExcl;
                        lGrvInvExcl += lCnInvExcl;

                        lGrvGRVExclRev += lCnGRVExclRev;
                        lGrvInvExclRev += lCnInvExclRev;

                        lGRVTax += lCnGRVTax;
                        lGrvInvTax += lCnInvTax;

                        lGrvInvDelExcl += lCnDelExcl;
                        lGrvInvDelTax += lCnDelTax;

                        lGrvInvDiscountExcl += lCnDiscountExcl;
                        lGrvInvDiscountTax += lCnDiscountTax;

                        // The supplier line comes first and only when the combined total is
                        // non-zero. Each line after it appears only when its own amount is
                        // non-zero.
                        if (lGrvGrandTotalExc != 0)
                        {
                            lRow = new AccountingSummaryExportRow();
                            // The supplier line prints mSuppliersGLCode as its debtor. Every
                            // goods-received row's tag carries that code with an empty
                            // SupplierName, so these rows are totals over all suppliers.
                            lRow.Debtor = mSuppliersGLCode;
                            lRow.Tag = new TagStruct() { GLCode = mSuppliersGLCode, SupplierName = string.Empty };
                            lRow.FontBold = true;

                            lRow.GLCode = string.Empty;
                            lRow.GLDescription = string.Empty;
                            lRow.Folio = string.Empty;
                            lRow.EffectiveDate = string.Empty;
                            lRow.BankDate = string.Empty;
                            lRow.CaptureDate = string.Empty;
                            lRow.ExclTax = string.Empty;
                            lRow.Tax = string.Empty;
                            lRow.InclTax = string.Empty;
                            lRow.TaxPercentage = string.Empty;
                            lRow.TotalCredit = formatStringForDayEnd(lGrvGrandTotalExc);

                            lBodyFromPreview.Add(lRow);
                        }

                        // The credit amounts of the lines below add up to the supplier line. With
                        // the figures used above, 500.00, 150.00, 80.00, 20.00 and -10.00 make
                        // 740.00, and a zero line that is left out changes nothing.
                        if (lGrvGRVExcl != 0)
                        {
                            lRow = new AccountingSummaryExportRow();
                            lRow.Debtor = "C.O.S. (Incl.)";
                            lRow.Tag = new TagStruct() { GLCode = mSuppliersGLCode, SupplierName = string.Empty };
                            lRow.FontBold = false;

                            lRow.GLCode = string.Empty;
                            lRow.GLDescription = string.Empty;
                            lRow.Folio = string.Empty;
                            lRow.EffectiveDate = string.Empty;
                            lRow.BankDate = string.Empty;
                            lRow.CaptureDate = string.Empty;
                            lRow.ExclTax = string.Empty;
                            // The first out value goes in the credit column and the second in the
                            // tax column.
                            lRow.Tax = formatStringForDayEnd(lGrvInvExcl);
                            lRow.InclTax = string.Empty;
                            lRow.TaxPercentage = string.Empty;
                            lRow.TotalCredit = formatStringForDayEnd(lGrvGRVExcl);

                            lBodyFromPreview.Add(lRow);
                        }
                        if (lGrvGRVExclRev != 0)
                        {
                            lRow = new AccountingSummaryExportRow();
                            lRow.Debtor = "C.O.S. (Excl.)";
                            lRow.Tag = new TagStruct() { GLCode = mSuppliersGLCode, SupplierName = string.Empty };
                            lRow.FontBold = false;

                            lRow.GLCode = string.Empty;
                            lRow.GLDescription = string.Empty;
                            lRow.Folio = string.Empty;
                            lRow.EffectiveDate = string.Empty;
                            lRow.BankDate = string.Empty;
                            lRow.CaptureDate = string.Empty;
                            lRow.ExclTax = string.Empty;
                            // The excl line has no tax figure, so a fixed "0.00" is shown.
                            lRow.Tax = "0.00";
                            lRow.InclTax = string.Empty;
                            lRow.TaxPercentage = string.Empty;
                            // The reversal amount is shown less its invoice part. For example,
                            // 200.00 - 50.00 = 150.00.
                            lRow.TotalCredit = formatStringForDayEnd(lGrvGRVExclRev - lGrvInvExclRev);

                            lBodyFromPreview.Add(lRow);
                        }

                        if (lGRVTax != 0)
                        {
                            lRow = new AccountingSummaryExportRow();
                            lRow.Debtor = "General Expenses";
                            lRow.Tag = new TagStruct() { GLCode = mSuppliersGLCode, SupplierName = string.Empty };

                            // General Expenses shows the third call's figures, with the first out
                            // value as credit and the second as tax.
                            lRow.GLCode = string.Empty;
                            lRow.GLDescription = string.Empty;
                            lRow.Folio = string.Empty;
                            lRow.EffectiveDate = string.Empty;
                            lRow.BankDate = string.Empty;
                            lRow.CaptureDate = string.Empty;
                            lRow.ExclTax = string.Empty;
                            lRow.Tax = formatStringForDayEnd(lGrvInvTax);
                            lRow.InclTax = string.Empty;
                            lRow.TaxPercentage = string.Empty;
                            lRow.TotalCredit = formatStringForDayEnd(lGRVTax);
                            lRow.FontBold = false;

                            lBodyFromPreview.Add(lRow);
                        }

                        if (lGrvInvDelExcl != 0)
                        {
                            lRow = new AccountingSummaryExportRow();
                            lRow.Debtor = "Delivery Fee";
                            lRow.Tag = new TagStruct() { GLCode = mSuppliersGLCode, SupplierName = string.Empty };

                            lRow.GLCode = string.Empty;
                            lRow.GLDescription = string.Empty;
                            lRow.Folio = string.Empty;
                            lRow.EffectiveDate = string.Empty;
                            lRow.BankDate = string.Empty;
                            lRow.CaptureDate = string.Empty;
                            lRow.ExclTax = string.Empty;
                            // Delivery Fee and Discount follow the same layout, with the first out
                            // value as credit and the second as tax.
                            lRow.Tax = formatStringForDayEnd(lGrvInvDelTax);
                            lRow.InclTax = string.Empty;
                            lRow.TaxPercentage = string.Empty;
                            lRow.TotalCredit = formatStringForDayEnd(lGrvInvDelExcl);
                            lRow.FontBold = false;

                            lBodyFromPreview.Add(lRow);
                        }


                        if (lGrvInvDiscountExcl != 0)
                        {
                            lRow = new AccountingSummaryExportRow();
                            lRow.Debtor = "Discount";
                            lRow.Tag = new TagStruct() { GLCode = mSuppliersGLCode, SupplierName = string.Empty };

                            lRow.GLCode = string.Empty;
                            lRow.GLDescription = string.Empty;
                            lRow.Folio = string.Empty;
                            lRow.EffectiveDate = string.Empty;
                            lRow.BankDate = string.Empty;
                            lRow.CaptureDate = string.Empty;
                            lRow.ExclTax = string.Empty;
                            lRow.Tax = formatStringForDayEnd(lGrvInvDiscountTax);
                            lRow.InclTax = string.Empty;
                            lRow.TaxPercentage = string.Empty;
                            lRow.TotalCredit = formatStringForDayEnd(lGrvInvDiscountExcl);
                            lRow.FontBold = false;

                            lBodyFromPreview.Add(lRow);
                        }
                    }
                }
                #endregion

                #region Collate Headers and Body

                // When the body was skipped, Rows is the empty list and Totals is the lmodel made
                // at the top, never added to.
                AccountingSummaryExportModel lExports = new AccountingSummaryExportModel();
                lExports.Labels = lLabels;
                lExports.Rows = lBodyFromPreview;
                // ReportData is the caller's data, including the reversal flags set above.
                lExports.ReportData = pReportData;
                lExports.Totals = lmodel;
                return lExports;
                #endregion
            }
            catch (Exception)
            {

                // A bare throw keeps the original stack trace.
                throw;
            }
        }

        #endregion
    }
}
