/*
 * Turns one AccountingExportStruct into a flat list of AccountingLineItem ledger lines for a
 * single recon. DoSummaryTotals first works out the distinct tax pairs in the transactions and a
 * revenue-centre list headed by an Unspecified entry. It then walks pReportData.Transactions once
 * per section, and each section keeps its own processedGLS list of GL codes that have already
 * produced lines. Grouped sections build BalanceStruct requests, pass them to the balancing
 * helpers and add a line for each non-zero answer, while the payment sections mostly copy one
 * transaction's own amounts. Which rows qualify, the signs and the dates all depend on
 * pAccountingType and on the active venue settings read from GarletorCache.
 */
using AutoMapper;
using Infrastructure.Common.Enums;
using Infrastructure.Common.Models;
using Infrastructure.Common.Structs;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics.Eventing.Reader;
using System.IO.Compression;
using System.Linq;
using System.Net.Http;
using System.Security.Cryptography;
using System.Security.Policy;
using Twilio;
using Twilio.Exceptions;
using Twilio.Rest.Api.V2010.Account;
using Twilio.TwiML;
using Twilio.TwiML.Voice;
using Twilio.Types;

namespace BelraBex
{
    public partial class SdlAccountingExports
    {
        /// <summary>
        /// Builds summary ledger lines from pReportData for one recon. Sections are appended in a
        /// fixed order: accommodation sales, other sales, levies, returns, expenses, credit notes,
        /// refunds and reversals, deposits, payments, payments made, and expense returns. Any
        /// exception is logged and then rethrown, so a caller never receives an incomplete list.
        /// </summary>
        public static List<AccountingLineItem> DoSummaryTotals(AccountingExportStruct pReportData,
            ReportAccountingType pAccountingType, int pReconID)
        {
            // Lines accumulate in section order. Inside a grouped section they follow the order in
            // which GL codes first appear in Transactions, then the order of taxList, then the
            // order of lookups. For example, codes A then B with two pairs and no revenue-centre
            // split give A-pair1, A-pair2, B-pair1, B-pair2, less any pairs whose balance is zero.
            List<AccountingLineItem> result = new List<AccountingLineItem>();

            // The try wraps every step from building taxList to the last section. An exception
            // from any helper such as isSales, getBalances or IsDeposit, or from reading a
            // transaction's fields, therefore ends the whole call and discards the lines built so
            // far.
            try
            {
                // Collects the distinct (TaxID, TaxPercentage) pairs in order of first appearance,
                // comparing the doubles exactly. For example, rows (1, 15.0), (1, 15.0) and (2,
                // 0.0) give two pairs. Each grouped section emits at most one line per pair.
                List<KeyValuePair<int, double>> taxList = new List<KeyValuePair<int, double>>();
                // When Transactions is null or empty, this guard and the matching guard in every
                // section below skip all their loops. taxList then holds only the (0, 0) pair,
                // lookups is still built from the cache, and the method returns an empty list
                // without calling any balancing helper.
                if ((pReportData.Transactions != null) && (pReportData.Transactions.Count > 0))
                {
                    // Rows are visited in list order, so the first row carrying a pair fixes that
                    // pair's place in taxList, and that place fixes the tax order of every grouped
                    // section's lines. The Any scan walks taxList once per row, so the work grows
                    // with the number of rows times the number of distinct pairs.
                    for (int i = 0; i < pReportData.Transactions.Count; i++)
                    {
                        if (
                            !taxList.Any(
                                K =>
                                    K.Key == pReportData.Transactions[i].TaxID &&
                                    K.Value == pReportData.Transactions[i].TaxPercentage))
                        {
                            // Key holds the TaxID and Value holds the TaxPercentage. Later
                            // sections copy them back into each line's TaxID and TaxPerc. The
                            // per-transaction payment paths compare them against a row's own TaxID
                            // and TaxPercentage to pick the single pair that row reports under.
                            taxList.Add(new KeyValuePair<int, double>(pReportData.Transactions[i].TaxID,
                                pReportData.Transactions[i].TaxPercentage));
                        }
                    }
                }

                // Keeps taxList from ever being empty. The (0, 0) pair is added only when there
                // are no transactions.
                if (taxList.Count <= 0)
                {
                    // Any non-empty Transactions list yields at least one pair from its rows, even
                    // when that pair is itself (0, 0). This fallback therefore matters only in the
                    // empty case, where no section loop runs.
                    taxList.Add(new KeyValuePair<int, double>(0, 0));
                }

                // Revenue centre -1, "Unspecified", comes first, so it is the first line per GL
                // code and tax pair when centres are mapped. It also matches the -1 used when they
                // are not mapped.
                List<GarletorLookupElement> lookups = new List<GarletorLookupElement>()
                {
                    new GarletorLookupElement()
                    {
                        ID = -1,
                        name = "Unspecified"
                    }
                };
                // The cached revenue centres follow Unspecified in the cache's own order. lookups
                // is built on every call, but only branches where MapRevCentres is on read it,
                // walking it once per GL code and tax pair. A cache with three entries makes
                // lookups four long.
                lookups.AddRange(GarletorCache.LuLookupPOSRevenueIDs.List);

                #region "Sales"

                // Each section has its own set of GL codes, so a code can yield lines in several
                // sections but only once per section. The first qualifying transaction for a code
                // supplies GLDescription, IsWriteOff and IsExpenseType for all of that code's
                // lines.
                List<string> processedGLS = new List<string>();
                // Each section repeats this guard on the same list, so all of them agree on
                // whether any loop runs.
                if ((pReportData.Transactions != null) && (pReportData.Transactions.Count > 0))
                {
                    // The row at index only labels lines. Its GLCode, GLDescription and
                    // ExpenseTypeID, together with Balances.Debtor, are copied onto every line for
                    // its code. Each request hands the whole Transactions list to the balancing
                    // helper, along with the code, the tax pair and the revenue centre.
                    for (int index = 0; index < pReportData.Transactions.Count; index++)
                    {
                        // Accommodation sales are emitted in their own pass before other sales.
                        // The set is reset at 170, so a GL code used by both kinds of product gets
                        // lines in both passes, told apart by IsAccom.
                        bool isAccom = SdhProduct.IsAccommodation(pReportData.Transactions[index].ProductID);
                        // Non-accommodation rows are passed over here and picked up by the second
                        // sales pass. The split between the two passes rests entirely on
                        // SdhProduct.IsAccommodation for each row's ProductID.
                        if (isAccom)
                        {
                            // isSales receives the row, the accounting type and the recon ID. A
                            // row that fails it, or that has a ReturnedDate, never claims its GL
                            // code in this pass, so a later row with the same code that does
                            // qualify can still claim it.
                            if (isSales(pReportData.Transactions[index], pAccountingType, pReconID))
                            {
                                // Only rows without a ReturnedDate count as sales. Returned rows
                                // go to the Returned Sales section, which tests the inverse.
                                if (isDateMinValue(pReportData.Transactions[index].ReturnedDate))
                                {
                                    // The code is claimed before any balance is asked for. Even
                                    // when every request for it comes back zero, later rows with
                                    // the same GLCode are passed over in this pass, and the code
                                    // adds no accommodation sales line.
                                    if (!(processedGLS.Contains(pReportData.Transactions[index].GLCode)))
                                    {
                                        processedGLS.Add(pReportData.Transactions[index].GLCode);
                                        // Each tax pair goes into its own request through the Tax
                                        // field. A code with activity at only one rate is still
                                        // asked about every other pair in taxList, and those
                                        // requests add nothing when their balance comes back zero.
                                        for (int t = 0; t < taxList.Count; t++)
                                        {
                                            // bal and tax are only starting values. Every
                                            // getSalesBalances call below writes both through its
                                            // out parameters before they are read, so nothing
                                            // carries over between pairs.
                                            decimal bal = 0;
                                            decimal tax = 0;
                                            // toBalance is rebuilt for each tax pair, so each
                                            // request in it carries exactly one pair and the loop
                                            // below never mixes rates. It holds one request
                                            // without MapRevCentres and one per lookups entry with
                                            // it.
                                            List<BalanceStruct> toBalance = new List<BalanceStruct>();
                                            // With MapRevCentres on there is one balance request
                                            // per revenue centre plus Unspecified; otherwise a
                                            // single request with -1. For example, 3 cached
                                            // centres and 2 tax pairs give up to 8 lines per GL
                                            // code.
                                            if (GarletorCache.ActiveVenue.MapRevCentres)
                                            {
                                                foreach (GarletorLookupElement el in lookups)
                                                {
                                                    // Requests for one code and pair differ only in
                                                    // PosRevenueID. ExcludeOthers is true and IsReturns
                                                    // is false in every sales request. IsExpenseType
                                                    // comes from the claiming row's ExpenseTypeID being
                                                    // above zero, so that one row's value applies to the
                                                    // whole code.
                                                    toBalance.Add(new BalanceStruct()
                                                    {
                                                        Transactions = pReportData.Transactions,
                                                        GLCode = pReportData.Transactions[index].GLCode,
                                                        IsExpenseType = pReportData.Transactions[index].ExpenseTypeID >
                                                                        0,
                                                        ExcludeOthers = true,
                                                        ReconID = pReconID,
                                                        AccountingType = pAccountingType,
                                                        Tax = taxList[t],
                                                        IsReturns = false,
                                                        PosRevenueID = el.ID,
                                                        IsAccom = isAccom,
                                                    });
                                                }
                                            }
                                            else
                                            {
                                                // Without MapRevCentres a single request covers the
                                                // code and pair. The line it yields reports
                                                // PosRevenueID -1, the same value the Unspecified
                                                // entry gives in the mapped branch.
                                                toBalance.Add(new BalanceStruct()
                                                {
                                                    Transactions = pReportData.Transactions,
                                                    GLCode = pReportData.Transactions[index].GLCode,
                                                    IsExpenseType = pReportData.Transactions[index].ExpenseTypeID > 0,
                                                    ExcludeOthers = true,
                                                    ReconID = pReconID,
                                                    AccountingType = pAccountingType,
                                                    Tax = taxList[t],
                                                    IsReturns = false,
                                                    PosRevenueID = -1,
                                                    IsAccom = isAccom,
                                                });
                                            }

                                            // Each request yields at most one line. bal and tax
                                            // are overwritten by every getSalesBalances call, so a
                                            // line never carries values from an earlier revenue
                                            // centre. With four lookups entries and only two
                                            // non-zero balances, two lines are added for that
                                            // pair.
                                            foreach (BalanceStruct s in toBalance)
                                            {
                                                // getSalesBalances takes the request and returns the
                                                // gross balance and its tax through out parameters.
                                                // The two sales passes and the Returned Sales
                                                // section are the parts of this method that call it.
                                                // The other grouped sections use getBalances or
                                                // getExpenseBalances.
                                                getSalesBalances(s, out bal, out tax);
                                                // A zero balance adds no line.
                                                if (bal != 0)
                                                {
                                                    // AmountExl is the amount net of tax, for example
                                                    // bal 115 and tax 15 give 100.
                                                    result.Add(new AccountingLineItem()
                                                    {
                                                        GLCode = pReportData.Transactions[index].GLCode,
                                                        GLDescription = pReportData.Transactions[index].GLDescription,
                                                        Debtor = pReportData.Balances.Debtor,
                                                        IsWriteOff = pReportData.Transactions[index].ExpenseTypeID == 14,
                                                        IsRefund = false,
                                                        IsReturns = false,
                                                        IsCreditNote = false,
                                                        TransIds = new List<AccountingTransStruct>(),
                                                        Amount = bal,
                                                        AmountExl = bal - tax,
                                                        TaxAmount = tax,
                                                        TaxPerc = taxList[t].Value,
                                                        TaxID = taxList[t].Key,
                                                        PosRevenueID = s.PosRevenueID,
                                                        IsAccom = isAccom
                                                    });
                                                }
                                            }

                                        }
                                    }
                                }
                            }
                        }
                    }
                }

                #region NonAccommodation_Sales

                // A new list frees the GL codes claimed by the accommodation pass. That pass only
                // claimed codes of accommodation rows, so a code here is claimed by its first
                // qualifying non-accommodation row, even if an accommodation row with the same
                // code came earlier.
                processedGLS = new List<string>();
                if ((pReportData.Transactions != null) && (pReportData.Transactions.Count > 0))
                {
                    for (int index = 0; index < pReportData.Transactions.Count; index++)
                    {
                        bool isAccom = SdhProduct.IsAccommodation(pReportData.Transactions[index].ProductID);
                        // This pass repeats the accommodation pass with the product test inverted,
                        // so every request here carries IsAccom false and every line it adds
                        // reports IsAccom false. The remaining filters, claim rules and line
                        // fields match the accommodation pass exactly.
                        if (!isAccom)
                        {
                            if (isSales(pReportData.Transactions[index], pAccountingType, pReconID))
                            {
                                // As in the accommodation pass, a row with a ReturnedDate leaves
                                // its code unclaimed here. It can still claim the same code in the
                                // Returned Sales section, which keeps its own list.
                                if (isDateMinValue(pReportData.Transactions[index].ReturnedDate))
                                {
                                    if (!(processedGLS.Contains(pReportData.Transactions[index].GLCode)))
                                    {
                                        processedGLS.Add(pReportData.Transactions[index].GLCode);
                                        for (int t = 0; t < taxList.Count; t++)
                                        {
                                            decimal bal = 0;
                                            decimal tax = 0;
                                            List<BalanceStruct> toBalance = new List<BalanceStruct>();
                                            // The venue setting is read once per tax pair, so both
                                            // sales passes split by revenue centre in the same way
                                            // within one call.
                                            if (GarletorCache.ActiveVenue.MapRevCentres)
                                            {
                                                foreach (GarletorLookupElement el in lookups)
                                                {
                                                    toBalance.Add(new BalanceStruct()
                                                    {
                                                        Transactions = pReportData.Transactions,
                                                        GLCode = pReportData.Transactions[index].GLCode,
                                                        IsExpenseType = pReportData.Transactions[index].ExpenseTypeID >
                                                                        0,
                                                        ExcludeOthers = true,
                                                        ReconID = pReconID,
                                                        AccountingType = pAccountingType,
                                                        Tax = taxList[t],
                                                        IsReturns = false,
                                                        PosRevenueID = el.ID,
                                                        IsAccom = isAccom,
                                                    });
                                                }
                                            }
                                            else
                                            {
                                                toBalance.Add(new BalanceStruct()
                                                {
                                                    Transactions = pReportData.Transactions,
                                                    GLCode = pReportData.Transactions[index].GLCode,
                                                    IsExpenseType = pReportData.Transactions[index].ExpenseTypeID > 0,
                                                    ExcludeOthers = true,
                                                    ReconID = pReconID,
                                                    AccountingType = pAccountingType,
                                                    Tax = taxList[t],
                                                    IsReturns = false,
                                                    PosRevenueID = -1,
                                                    IsAccom = isAccom,
                                                });
                                            }

                                            foreach (BalanceStruct s in toBalance)
                                            {
                                                // A zero balance for one revenue centre skips only
                                                // that centre's line. Other centres for the same
                                                // code and pair are still asked and added.
                                                getSalesBalances(s, out bal, out tax);
                                                if (bal != 0)
                                                {
                                                    // Lines from both sales passes set IsReturns false,
                                                    // matching the IsReturns false in their requests,
                                                    // and set IsRefund false whatever the row holds.
                                                    // Only the Returned Sales section sets IsReturns
                                                    // true on both the request and the line.
                                                    result.Add(new AccountingLineItem()
                                                    {
                                                        GLCode = pReportData.Transactions[index].GLCode,
                                                        GLDescription = pReportData.Transactions[index].GLDescription,
                                                        Debtor = pReportData.Balances.Debtor,
                                                        IsWriteOff = pReportData.Transactions[index].ExpenseTypeID == 14,
                                                        IsRefund = false,
                                                        IsReturns = false,
                                                        IsCreditNote = false,
                                                        TransIds = new List<AccountingTransStruct>(),
                                                        Amount = bal,
                                                        AmountExl = bal - tax,
                                                        TaxAmount = tax,
                                                        TaxPerc = taxList[t].Value,
                                                        TaxID = taxList[t].Key,
                                                        PosRevenueID = s.PosRevenueID,
                                                        IsAccom = isAccom
                                                    });
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                }

                #endregion

                #endregion

                #region "Levies"

                // Levy lines use their own claimed-code list. A GL code that already produced
                // sales lines can therefore produce levy lines as well, labelled from the first
                // row that passes the levy tests.
                processedGLS = new List<string>();

                #region NonAccommodation_LEVIES_
                
                if ((pReportData.Transactions != null) && (pReportData.Transactions.Count > 0))
                {
                    for (int index = 0; index < pReportData.Transactions.Count; index++)
                    {
                        // IndividualTransaction takes every transaction. Other modes take only
                        // rows of this recon, plus reversals from any recon.
                        if ((pAccountingType == ReportAccountingType.IndividualTransaction) ||
                            (pReportData.Transactions[index].ReconID == pReconID) ||
                            (pReportData.Transactions[index].IsReversal))
                        {
                            // Rows with a ReturnedDate are passed over before any other levy test,
                            // so a returned row never supplies a levy line's GL code, description
                            // or IsRefund flag.
                            if (isDateMinValue(pReportData.Transactions[index].ReturnedDate))
                            {
                                // Levies come only from non-payment rows, those with PaymentTypeID
                                // <= 0. In IndividualTransaction mode ExpenseTypeID 26 is also
                                // allowed, and GL codes ending in " (Credit Note)" are excluded.
                                // In other modes only rows with ExpenseTypeID <= 0 qualify. A null
                                // GLCode reaching the EndsWith test throws, and the catch at the
                                // end then logs the error and rethrows it.
                                if ((pReportData.Transactions[index].PaymentTypeID <= 0) && ((pAccountingType == ReportAccountingType.IndividualTransaction) ? (((pReportData.Transactions[index].ExpenseTypeID <= 0) || (pReportData.Transactions[index].ExpenseTypeID == 26)) && (!(pReportData.Transactions[index].GLCode.EndsWith(" (Credit Note)")))) : (pReportData.Transactions[index].ExpenseTypeID <= 0)))
                                {
                                    // Only rows with LevyID > 0 produce levy lines.
                                    if (pReportData.Transactions[index].LevyID > 0)
                                    {
                                        // A row claims its code here only after passing the recon,
                                        // ReturnedDate, payment, expense-type and LevyID tests in
                                        // turn. The first such row therefore supplies the
                                        // description, IsWriteOff and IsRefund for every levy line
                                        // of that code.
                                        if (!(processedGLS.Contains(pReportData.Transactions[index].GLCode)))
                                        {
                                            processedGLS.Add(pReportData.Transactions[index].GLCode);

                                            // As in the sales passes, every tax pair is asked
                                            // about for the claimed code, and a pair adds a line
                                            // only when its balance is non-zero.
                                            for (int t = 0; t < taxList.Count; t++)
                                            {
                                                decimal bal = 0;
                                                decimal tax = 0;
                                                List<BalanceStruct> toBalance = new List<BalanceStruct>();
                                                if (GarletorCache.ActiveVenue.MapRevCentres)
                                                {
                                                    foreach (GarletorLookupElement el in lookups)
                                                    {
                                                        // Levy requests set IsLevies true and IsCreditNotes
                                                        // false and do not set IsReturns or IsAccom. Tax and
                                                        // PosRevenueID are the only fields that change
                                                        // between requests for one code.
                                                        toBalance.Add(new BalanceStruct()
                                                        {
                                                            Transactions = pReportData.Transactions,
                                                            GLCode = pReportData.Transactions[index].GLCode,
                                                            IsExpenseType =
                                                                pReportData.Transactions[index].ExpenseTypeID > 0,
                                                            ExcludeOthers = true,
                                                            ReconID = pReconID,
                                                            AccountingType = pAccountingType,
                                                            Tax = taxList[t],
                                                            IsLevies = true,
                                                            IsCreditNotes = false,
                                                            PosRevenueID = el.ID
                                                        });
                                                    }
                                                }
                                                else
                                                {
                                                    // The unmapped levy request uses PosRevenueID -1.
                                                    // The last argument to getBalances is the
                                                    // MapRevCentres setting, so the call below also
                                                    // receives false in this branch.
                                                    toBalance.Add(new BalanceStruct()
                                                    {
                                                        Transactions = pReportData.Transactions,
                                                        GLCode = pReportData.Transactions[index].GLCode,
                                                        IsExpenseType =
                                                            pReportData.Transactions[index].ExpenseTypeID > 0,
                                                        ExcludeOthers = true,
                                                        ReconID = pReconID,
                                                        AccountingType = pAccountingType,
                                                        Tax = taxList[t],
                                                        IsLevies = true,
                                                        IsCreditNotes = false,
                                                        PosRevenueID = -1
                                                    });
                                                }

                                                foreach (BalanceStruct s in toBalance)
                                                {
                                                    List<AccountingTransStruct> toBalanceIds;
                                                    // The line's TransIds stays an empty list. Amounts
                                                    // come from getBalances split by revenue centre when
                                                    // MapRevCentres is on.
                                                    getBalances(s, out bal, out tax, out toBalanceIds, GarletorCache.ActiveVenue.MapRevCentres);
                                                    // A zero levy balance adds nothing. bal and tax from
                                                    // getBalances go straight into Amount and TaxAmount
                                                    // with no sign change in any accounting mode, so a
                                                    // balance of 30 with tax 3.91 gives AmountExl 26.09.
                                                    if (bal != 0)
                                                    {
                                                        // Unlike the sales lines, IsRefund here copies the
                                                        // claiming row's IsReFund. IsReturns and IsAccom are
                                                        // not set on levy lines.
                                                        result.Add(new AccountingLineItem()
                                                        {
                                                            GLCode = pReportData.Transactions[index].GLCode,
                                                            GLDescription = pReportData.Transactions[index].GLDescription,
                                                            Debtor = pReportData.Balances.Debtor,
                                                            IsWriteOff =
                                                                pReportData.Transactions[index].ExpenseTypeID == 14,
                                                            IsRefund = pReportData.Transactions[index].IsReFund,
                                                            IsCreditNote = false,
                                                            TransIds = new List<AccountingTransStruct>(),
                                                            Amount = bal,
                                                            AmountExl = bal - tax,
                                                            TaxAmount = tax,
                                                            TaxPerc = taxList[t].Value,
                                                            TaxID = taxList[t].Key,
                                                            PosRevenueID = s.PosRevenueID
                                                        });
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

                #endregion

                #endregion

                #region "Returned Sales"

                // Returns cover accommodation and other products in one pass, and their lines are
                // always marked IsAccom false.
                processedGLS = new List<string>();
                if ((pReportData.Transactions != null) && (pReportData.Transactions.Count > 0))
                {
                    for (int index = 0; index < pReportData.Transactions.Count; index++)
                    {
                        // Returned rows pass through the same isSales test as sales, with the same
                        // accounting type and recon. The two sections accept the same rows and
                        // differ only in whether ReturnedDate is set.
                        if (isSales(pReportData.Transactions[index], pAccountingType, pReconID))
                        {
                            if (!(isDateMinValue(pReportData.Transactions[index].ReturnedDate)))
                            {
                                // Accommodation and other products share this pass, so a GL code
                                // used by both is claimed once, by whichever qualifying returned
                                // row comes first. The product kind of that row does not change
                                // the line.
                                if (!(processedGLS.Contains(pReportData.Transactions[index].GLCode)))
                                {
                                    processedGLS.Add(pReportData.Transactions[index].GLCode);

                                    // Returns are asked about every tax pair, as in the sales
                                    // passes, and the requests for one pair differ only in
                                    // PosRevenueID.
                                    for (int t = 0; t < taxList.Count; t++)
                                    {
                                        decimal bal = 0;
                                        decimal tax = 0;
                                        List<BalanceStruct> toBalance = new List<BalanceStruct>();
                                        if (GarletorCache.ActiveVenue.MapRevCentres)
                                        {
                                            foreach (GarletorLookupElement el in lookups)
                                            {
                                                // Return requests set IsReturns true and leave
                                                // IsAccom unset, so getSalesBalances is not told
                                                // which kind of product the code belongs to.
                                                toBalance.Add(new BalanceStruct()
                                                {
                                                    Transactions = pReportData.Transactions,
                                                    GLCode = pReportData.Transactions[index].GLCode,
                                                    IsExpenseType = pReportData.Transactions[index].ExpenseTypeID > 0,
                                                    ExcludeOthers = true,
                                                    ReconID = pReconID,
                                                    AccountingType = pAccountingType,
                                                    Tax = taxList[t],
                                                    IsReturns = true,
                                                    PosRevenueID = el.ID
                                                });
                                            }
                                        }
                                        else
                                        {
                                            // The unmapped return request uses PosRevenueID -1, as
                                            // the sales passes do.
                                            toBalance.Add(new BalanceStruct()
                                            {
                                                Transactions = pReportData.Transactions,
                                                GLCode = pReportData.Transactions[index].GLCode,
                                                IsExpenseType = pReportData.Transactions[index].ExpenseTypeID > 0,
                                                ExcludeOthers = true,
                                                ReconID = pReconID,
                                                AccountingType = pAccountingType,
                                                Tax = taxList[t],
                                                IsReturns = true,
                                                PosRevenueID = -1
                                            });
                                        }

                                        foreach (BalanceStruct s in toBalance)
                                        {
                                            // The returned balance and tax are used as given. This
                                            // section never flips a sign, so the sign of a return
                                            // line is whatever getSalesBalances reports for an
                                            // IsReturns request.
                                            getSalesBalances(s, out bal, out tax);
                                            if (bal != 0)
                                            {
                                                // Return lines always set IsReturns true and
                                                // IsRefund false. IsWriteOff still follows the
                                                // claiming row's ExpenseTypeID being 14.
                                                result.Add(new AccountingLineItem()
                                                {
                                                    GLCode = pReportData.Transactions[index].GLCode,
                                                    GLDescription = pReportData.Transactions[index].GLDescription,
                                                    Debtor = pReportData.Balances.Debtor,
                                                    IsWriteOff = pReportData.Transactions[index].ExpenseTypeID == 14,
                                                    IsRefund = false,
                                                    IsReturns = true,
                                                    IsCreditNote = false,
                                                    TransIds = new List<AccountingTransStruct>(),
                                                    Amount = bal,
                                                    AmountExl = bal - tax,
                                                    TaxAmount = tax,
                                                    TaxPerc = taxList[t].Value,
                                                    TaxID = taxList[t].Key,
                                                    PosRevenueID = s.PosRevenueID,
                                                    IsAccom = false
                                                });
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
                #endregion

                #region "Expenses"

                // Expenses keep their own claimed-code list, separate from the sales, levy and
                // return lists, so a code can appear in this section as well as in those.
                processedGLS = new List<string>();
                if ((pReportData.Transactions != null) && (pReportData.Transactions.Count > 0))
                {
                    for (int index = 0; index < pReportData.Transactions.Count; index++)
                    {
                        // isExpense receives the row, the accounting type and the recon ID. Rows
                        // it rejects neither claim a GL code nor supply any field of an expense
                        // line.
                        if (isExpense(pReportData.Transactions[index], pAccountingType, pReconID))
                        {
                            if (!(processedGLS.Contains(pReportData.Transactions[index].GLCode)))
                            {
                                // The claiming row alone decides isPayment, IsRefund, DateCreated
                                // and ExpenseTypeID for every line of its code. When a GL code
                                // mixes expense types, the first qualifying row's kind governs
                                // both the revenue-centre split and the sign flip below.
                                processedGLS.Add(pReportData.Transactions[index].GLCode);

                                // Payment-type expenses are never split by revenue centre, even
                                // when MapRevCentres is on. Their BalanceStruct carries IsPayment
                                // instead of PosRevenueID and IsReturns.
                                bool isPayment = pReportData.Transactions[index].ExpenseTypeID == 6 ||
                                                 pReportData.Transactions[index].ExpenseTypeID == 19 ||
                                                 pReportData.Transactions[index].ExpenseTypeID == 17 ||
                                                 pReportData.Transactions[index].ExpenseTypeID == 18;
                                for (int t = 0; t < taxList.Count; t++)
                                {
                                    decimal bal = 0;
                                    decimal tax = 0;
                                    List<BalanceStruct> toBalance = new List<BalanceStruct>();
                                    if (GarletorCache.ActiveVenue.MapRevCentres && !isPayment)
                                    {
                                        foreach (GarletorLookupElement el in lookups)
                                        {
                                            // Split expense requests set IsReturns false and leave
                                            // IsPayment unset, which fits the branch condition
                                            // that isPayment is false here.
                                            toBalance.Add(new BalanceStruct()
                                            {
                                                Transactions = pReportData.Transactions,
                                                GLCode = pReportData.Transactions[index].GLCode,
                                                IsExpenseType = pReportData.Transactions[index].ExpenseTypeID > 0,
                                                ExcludeOthers = true,
                                                ReconID = pReconID,
                                                AccountingType = pAccountingType,
                                                Tax = taxList[t],
                                                IsReturns = false,
                                                PosRevenueID = el.ID
                                            });
                                        }
                                    }
                                    else
                                    {
                                        // This request leaves PosRevenueID at whatever default
                                        // BalanceStruct gives it, instead of the -1 used
                                        // elsewhere, and the line copies that default. IsPayment
                                        // carries the claiming row's kind to getExpenseBalances.
                                        toBalance.Add(new BalanceStruct()
                                        {
                                            Transactions = pReportData.Transactions,
                                            GLCode = pReportData.Transactions[index].GLCode,
                                            IsExpenseType = pReportData.Transactions[index].ExpenseTypeID > 0,
                                            ExcludeOthers = true,
                                            ReconID = pReconID,
                                            AccountingType = pAccountingType,
                                            Tax = taxList[t],
                                            IsPayment = isPayment
                                        });
                                    }

                                    foreach (BalanceStruct s in toBalance)
                                    {
                                        // getExpenseBalances returns the balance and tax for one
                                        // request through out parameters. In this method only the
                                        // expense section calls it.
                                        getExpenseBalances(s, out bal, out tax);
                                        // The test is the same as bal != 0. A zero balance adds no
                                        // line for that request, while the other requests for the
                                        // code are still checked.
                                        if ((bal < 0) || (bal > 0))
                                        {
                                            // Outside IndividualTransaction, payment-type expenses
                                            // and refunds are negated before AmountExl is
                                            // computed, so the three amounts stay consistent. For
                                            // example, bal -50 and tax -6.52 become 50 and 6.52,
                                            // giving AmountExl 43.48.
                                            if ((pAccountingType != ReportAccountingType.IndividualTransaction) &&
                                                (isPayment || pReportData.Transactions[index].IsReFund))
                                            {
                                                bal = -1 * bal;
                                                tax = -1 * tax;
                                            }

                                            // Lines are grouped by code, so a balance summed
                                            // across rows still takes DateCreated, ExpenseTypeID
                                            // and IsRefund from the claiming row alone. In
                                            // IndividualTransaction mode nothing here is negated,
                                            // so refund and payment-type lines keep the sign the
                                            // helper gave.
                                            result.Add(new AccountingLineItem()
                                            {
                                                GLCode = pReportData.Transactions[index].GLCode,
                                                GLDescription = pReportData.Transactions[index].GLDescription,
                                                Debtor = pReportData.Balances.Debtor,
                                                IsWriteOff = pReportData.Transactions[index].ExpenseTypeID == 14,
                                                IsPayment = isPayment,
                                                DateCreated = pReportData.Transactions[index].CreatedDate,
                                                ExpenseTypeID = pReportData.Transactions[index].ExpenseTypeID,
                                                IsRefund = pReportData.Transactions[index].IsReFund,
                                                IsCreditNote = false,
                                                TransIds = new List<AccountingTransStruct>(),
                                                Amount = bal,
                                                AmountExl = bal - tax,
                                                TaxAmount = tax,
                                                TaxPerc = taxList[t].Value,
                                                TaxID = taxList[t].Key,
                                                PosRevenueID = s.PosRevenueID
                                            });
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
                // Outside IndividualTransaction, credit notes with ExpenseTypeID 24 get their own
                // lines here. In IndividualTransaction mode they are emitted by the Expense
                // Returns/NCS section at the end instead.
                if (pAccountingType != ReportAccountingType.IndividualTransaction)
                {
                    // Credit notes keep their own claimed-code list, so a GL code that produced
                    // expense lines above can produce credit-note lines too.
                    processedGLS = new List<string>();
                    if ((pReportData.Transactions != null) && (pReportData.Transactions.Count > 0))
                    {
                        for (int index = 0; index < pReportData.Transactions.Count; index++)
                        {
                            // Inside this branch pAccountingType is never IndividualTransaction.
                            // The first test is therefore always false, and rows qualify only by
                            // matching the recon or by being reversals.
                            if ((pAccountingType == ReportAccountingType.IndividualTransaction) ||
                                (pReportData.Transactions[index].ReconID == pReconID) ||
                                (pReportData.Transactions[index].IsReversal))
                            {
                                // Only ExpenseTypeID 24 counts here. A GL code ending in " (Credit
                                // Note)" on any other expense type is not taken by this section.
                                if (pReportData.Transactions[index].ExpenseTypeID == 24)
                                {
                                    if (!(processedGLS.Contains(pReportData.Transactions[index].GLCode)))
                                    {
                                        processedGLS.Add(pReportData.Transactions[index].GLCode);
                                        // There is a single request per tax pair, so a code yields
                                        // at most one credit-note line per pair. Two pairs with
                                        // non-zero balances give two lines.
                                        for (int t = 0; t < taxList.Count; t++)
                                        {
                                            decimal bal = 0;
                                            decimal tax = 0;
                                            List<BalanceStruct> toBalance = new List<BalanceStruct>();
                                            // This starting list is replaced by getBalances's out
                                            // parameter before anything reads it.
                                            List<AccountingTransStruct> toBalanceIds =
                                                new List<AccountingTransStruct>();
                                            // Credit notes are balanced with IsExpenseType forced
                                            // true and no revenue-centre split, whatever
                                            // MapRevCentres says.
                                            toBalance.Add(new BalanceStruct()
                                            {
                                                Transactions = pReportData.Transactions,
                                                GLCode = pReportData.Transactions[index].GLCode,
                                                IsExpenseType = true,
                                                ExcludeOthers = true,
                                                ReconID = pReconID,
                                                AccountingType = pAccountingType,
                                                Tax = taxList[t],
                                                IsLevies = false,
                                                IsCreditNotes = true,
                                            });

                                            foreach (BalanceStruct s in toBalance)
                                            {
                                                // getBalances fills bal, tax and toBalanceIds. The
                                                // ids it returns are not attached to the line;
                                                // TransIds is filled from getCreditNoteTransactions
                                                // instead.
                                                getBalances(s, out bal, out tax, out toBalanceIds, false);
                                                if (bal != 0)
                                                {
                                                    // Credit-note lines set IsWriteOff and IsRefund
                                                    // false whatever the row holds, and set no
                                                    // PosRevenueID, IsAccom or DateCreated. Amount and
                                                    // TaxAmount keep the sign getBalances reports, with
                                                    // no negation in this section.
                                                    AccountingLineItem it = new AccountingLineItem()
                                                    {
                                                        GLCode = pReportData.Transactions[index].GLCode,
                                                        GLDescription = pReportData.Transactions[index].GLDescription,
                                                        Debtor = pReportData.Balances.Debtor,
                                                        IsWriteOff = false,
                                                        IsRefund = false,
                                                        IsCreditNote = true,
                                                        TransIds = new List<AccountingTransStruct>(),
                                                        Amount = bal,
                                                        AmountExl = bal - tax,
                                                        TaxAmount = tax,
                                                        TaxPerc = taxList[t].Value,
                                                        TaxID = taxList[t].Key,
                                                    };
                                                    // getCreditNoteTransactions takes the finished item,
                                                    // so TransIds can only be filled after the item is
                                                    // built.
                                                    it.TransIds.AddRange(getCreditNoteTransactions(s, it));
                                                    // The line is added only after its TransIds is
                                                    // filled, so the result never holds a credit note
                                                    // whose ids are still pending.
                                                    result.Add(it);
                                                }
                                            }
                                        }
                                    }
                                }

                            }
                        }
                    }
                }

                #endregion

                #region "Payments"

                // Although the list is reset, this section never reads or records GL codes, so
                // every qualifying row adds its own line. Two refunds on one code give two lines.
                processedGLS = new List<string>();
                if ((pReportData.Transactions != null) && (pReportData.Transactions.Count > 0))
                {
                    for (int index = 0; index < pReportData.Transactions.Count; index++)
                    {
                        if ((pAccountingType == ReportAccountingType.IndividualTransaction) ||
                            (pReportData.Transactions[index].ReconID == pReconID) ||
                            (pReportData.Transactions[index].IsReversal))
                        {
                            // Rows with PaymentTypeID zero or below are ignored by this section
                            // and by the deposit and payments sections that follow.
                            if (pReportData.Transactions[index].PaymentTypeID > 0)
                            {
                                // This section keeps only refunds, PaymentTypeID 31 rows and,
                                // under AccountingSystem.Pastel, reversals. Ordinary payments
                                // continue here and are emitted later, by the deposit section or
                                // by the payments section.
                                if ((!(pReportData.Transactions[index].IsReFund)) &&
                                (pReportData.Transactions[index].PaymentTypeID != 31) &&
                                ((GarletorCache.ActiveVenue.AccountingSystem != (int) AccountingSystem.Pastel) || (!(pReportData.Transactions[index].IsReversal))))
                                {
                                    // The skip records nothing, so the row is still seen by the
                                    // deposit and payments sections, which test refunds and
                                    // PaymentTypeID again on their own terms.
                                    continue;
                                }

                                // A refund under AccountingSystem.Pastel is dropped when it has a
                                // non-zero OrigTranAmount and the negated original is below the
                                // refund amount. For example, OrigTranAmount 100 with Amount -80
                                // is skipped because -100 < -80, while Amount -100 or -120 is
                                // kept. A zero OrigTranAmount never triggers this skip.
                                if ((GarletorCache.ActiveVenue.AccountingSystem == (int)AccountingSystem.Pastel) && pReportData.Transactions[index].IsReFund &&
                                    (pReportData.Transactions[index].OrigTranAmount != 0 && -1 * pReportData.Transactions[index].OrigTranAmount < pReportData.Transactions[index].Amount))
                                {
                                    continue;
                                }

                                // pAmt and PtaxAmt start as this row's own Amount and TaxAmount.
                                // Nothing in this section sums across rows, so each line reflects
                                // exactly one transaction.
                                decimal pAmt = pReportData.Transactions[index].Amount;
                                decimal PtaxAmt = pReportData.Transactions[index].TaxAmount;
                                // transactionIds receives exactly one entry per surviving row,
                                // from either the reversal branch or the other branch, and that
                                // list becomes the line's TransIds.
                                List<AccountingTransStruct> transactionIds =
                                    new List<AccountingTransStruct>();

                                // AccountingSystem.Pastel reversals are posted here as payment
                                // lines, which is why the later payment sections skip them.
                                // wasDeposit tests the effective date against the original close
                                // date, and isDepositNow tests it against this export's CloseDate.
                                // A reversal goes on only when neither test marks it a deposit and
                                // the venue has PostPaymentReversals on. For example,
                                // EffectiveDate after CloseDate makes isDepositNow true, so the
                                // row is skipped.
                                if ((GarletorCache.ActiveVenue.AccountingSystem == (int)AccountingSystem.Pastel) && pReportData.Transactions[index].IsReversal)
                                {
                                    // For example, a reversal with ReservationID 5 whose
                                    // EffectiveDate is after OrigTranCloseDate but not after
                                    // CloseDate has wasDeposit true and isDepositNow false. The
                                    // two differ, so it is skipped. A reversal with ReservationID
                                    // 0 has both false and depends only on PostPaymentReversals.
                                    bool wasDeposit = pReportData.Transactions[index].ReservationID > 0 &&
                                                      pReportData.Transactions[index].EffectiveDate >
                                                      pReportData.Transactions[index].OrigTranCloseDate;
                                    bool isDepositNow = pReportData.Transactions[index].ReservationID > 0 &&
                                                        pReportData.Transactions[index].EffectiveDate >
                                                        pReportData.Balances.CloseDate;
                                    // Once isDepositNow is false, the first test reduces to
                                    // wasDeposit. Together the three tests skip the row whenever
                                    // wasDeposit or isDepositNow holds or the setting is off.
                                    if ((wasDeposit != isDepositNow) || isDepositNow ||
                                        !GarletorCache.ActiveVenue.PostPaymentReversals)
                                    {
                                        continue;
                                    }

                                    // For a reversal both RefundID and TransactionID hold the
                                    // reversal's own TransactionID. OrigTranIsDeposit is always
                                    // false here, since deposit reversals were skipped just above.
                                    transactionIds.Add(new AccountingTransStruct()
                                    {
                                        RefundID = pReportData.Transactions[index].TransactionID,
                                        TransactionID = pReportData.Transactions[index].TransactionID,
                                        Amount = pReportData.Transactions[index].Amount,
                                        OrigTranIsDeposit = isDepositNow,
                                        IsReversal = pReportData.Transactions[index].IsReversal,
                                        OrigTranReconID = pReportData.Transactions[index].ReconID,
                                        OrigTranCloseDate = pReportData.Transactions[index].OrigTranCloseDate
                                    });
                                }
                                else
                                {
                                    // The amount stored in TransIds is negated on its own rule:
                                    // AccountingSystem.Pastel outside IndividualTransaction. This
                                    // is separate from the flip of pAmt below, so the line Amount
                                    // and the TransIds amount can carry different signs.
                                    decimal amount = pReportData.Transactions[index].Amount;
                                    if (GarletorCache.ActiveVenue.AccountingSystem ==
                                        (int) AccountingSystem.Pastel &&
                                        pAccountingType != ReportAccountingType.IndividualTransaction)
                                    {
                                        amount = amount * -1;
                                    }

                                    // OrigTranIsDeposit compares OrigTranEffectiveDate, not
                                    // EffectiveDate, with CloseDate and needs ReservationID above
                                    // zero, so a row with ReservationID 0 always gets false.
                                    // IsReversal is false even for reversals under other
                                    // accounting systems, which also take this branch.
                                    transactionIds.Add(new AccountingTransStruct()
                                    {
                                        RefundID = pReportData.Transactions[index].RefundID,
                                        TransactionID = pReportData.Transactions[index].TransactionID,
                                        Amount = amount,
                                        OrigTranIsDeposit = pReportData.Transactions[index].ReservationID > 0 &&
                                                     pReportData.Transactions[index].OrigTranEffectiveDate >
                                                     pReportData.Balances.CloseDate,
                                        IsReversal = false,
                                        OrigTranEffectiveDate =
                                            pReportData.Transactions[index].OrigTranEffectiveDate,
                                        OrigTranCloseDate = pReportData.Transactions[index].OrigTranCloseDate
                                    });
                                }

                                // A zero Amount adds no line, even though the TransIds list has
                                // already been built.
                                if (pAmt != 0)
                                {
                                    // Sign rules for this line. Outside IndividualTransaction,
                                    // Amount and TaxAmount are negated for ExpenseTypeID 6, 17, 18
                                    // or 19, and for refunds whose PaymentTypeID is not 31. In
                                    // IndividualTransaction mode they are negated only for
                                    // PaymentTypeID 31 rows with AdjustNegativeAmount set. For
                                    // example, a refund of 115 with tax 15 outside
                                    // IndividualTransaction becomes -115 and -15, so AmountExl is
                                    // -100.
                                    if (pAccountingType != ReportAccountingType.IndividualTransaction)
                                    {
                                        if (pReportData.Transactions[index].ExpenseTypeID == 6 ||
                                            pReportData.Transactions[index].ExpenseTypeID == 19 ||
                                            pReportData.Transactions[index].ExpenseTypeID == 17 ||
                                            pReportData.Transactions[index].ExpenseTypeID == 18 ||
                                            (pReportData.Transactions[index].IsReFund &&
                                             pReportData.Transactions[index].PaymentTypeID != 31))
                                        {
                                            // For example, an ExpenseTypeID 6 row reaching this
                                            // point outside IndividualTransaction with Amount 300
                                            // and tax 39.13 becomes -300 and -39.13, giving
                                            // AmountExl -260.87.
                                            pAmt = -1 * pAmt;
                                            PtaxAmt = -1 * PtaxAmt;
                                        }
                                    }
                                    else if (pReportData.Transactions[index].AdjustNegativeAmount &&
                                             pReportData.Transactions[index].PaymentTypeID == 31)
                                    {
                                        pAmt = -1 * pAmt;
                                        PtaxAmt = -1 * PtaxAmt;
                                    }

                                    bool isRefund = false;

                                    // IsRefund is read from the stored Amount, not the possibly
                                    // negated pAmt. A PaymentTypeID 31 refund with Amount zero or
                                    // below is not marked as a refund.
                                    if ((pReportData.Transactions[index].PaymentTypeID != 31 || pReportData.Transactions[index].Amount > 0) && pReportData.Transactions[index].IsReFund)
                                    {
                                        isRefund = true;
                                    }

                                    bool isDeposit = false;

                                    // IsDeposit receives the row and the export's CloseDate. Its
                                    // answer only sets IsDepositPayment and does not decide
                                    // whether the line is added in this section, unlike in the two
                                    // sections that follow.
                                    isDeposit = IsDeposit(pReportData.Transactions[index],
                                        pReportData.Balances.CloseDate);

                                    // Tax fields come from the row rather than from taxList, so a
                                    // refund's line reports the refund's own TaxID and
                                    // TaxPercentage. IsPayment is true only for
                                    // AccountingSystem.Pastel reversals; every other line here
                                    // carries false.
                                    result.Add(new AccountingLineItem()
                                    {
                                        GLCode = pReportData.Transactions[index].GLCode,
                                        GLDescription = pReportData.Transactions[index].GLDescription,
                                        Debtor = pReportData.Balances.Debtor,
                                        IsWriteOff = pReportData.Transactions[index].ExpenseTypeID == 14,
                                        IsPayment = GarletorCache.ActiveVenue.AccountingSystem == (int) AccountingSystem.Pastel ? pReportData.Transactions[index].IsReversal : false,
                                        IsRefund = isRefund,
                                        IsCreditNote = false,
                                        IsDepositPayment = isDeposit,
                                        TransIds = transactionIds,
                                        Amount = pAmt,
                                        AmountExl = pAmt - PtaxAmt,
                                        TaxAmount = PtaxAmt,
                                        TaxPerc = pReportData.Transactions[index].TaxPercentage,
                                        TaxID = pReportData.Transactions[index].TaxID,
                                        EffectiveDate = pReportData.Transactions[index].EffectiveDate,
                                        DateCreated =
                                            GarletorCache.ActiveVenue.AccountingSystem ==
                                            (int) AccountingSystem.Pastel &&
                                            pReportData.Transactions[index].IsReversal
                                                ? pReportData.Transactions[index].DateChanged
                                                : pReportData.Transactions[index].CreatedDate,
                                        PaymentTypeID = pReportData.Transactions[index].PaymentTypeID
                                    });
                                }
                            }
                        }
                    }
                }

                #endregion

#region "RWbugfix/pastel"
                processedGLS = new List<string>();
                if ((pReportData.Transactions != null) && (pReportData.Transactions.Count > 0))
                {
                    for (int index = 0; index < pReportData.Transactions.Count; index++)
                    {
                        if ((pAccountingType == ReportAccountingType.IndividualTransaction) ||
                            (pReportData.Transactions[index].ReconID == pReconID) ||
                            (pReportData.Transactions[index].IsReversal))
                        {
                            if (pReportData.Transactions[index].PaymentTypeID > 0)
                            {
                                // Refunds and PaymentTypeID 31 rows were considered by the
                                // previous section and are left out here, so every row that
                                // reaches the deposit test is a plain payment.
                                if ((!(pReportData.Transactions[index].IsReFund)) &&
                                    (pReportData.Transactions[index].PaymentTypeID != 31)) 
                                {
                                    // PaymentTypeID 20 rows with no InvoiceID never produce a
                                    // deposit line.
                                    if (
                                        (pReportData.Transactions[index].PaymentTypeID == 20) &&
                                        (pReportData.Transactions[index].InvoiceID <= 0)
                                        )
                                    {
                                        // This skip comes before IsDeposit is asked, so such a row
                                        // never claims a GL code in this section either.
                                        continue;
                                    }
#region "BookingDeposit_Pastel"
                                    // Deposits and non-deposits are both decided by IsDeposit
                                    // against the same CloseDate. So each plain payment lands in
                                    // exactly one of this section or the payments section at 902.
                                    if (IsDeposit(pReportData.Transactions[index],pReportData.Balances.CloseDate))
                                    {
                                        // With PostPaymentsSummary on, the first deposit seen for
                                        // a GL code produces one aggregated line, and later
                                        // deposits on that code are skipped. With it off, every
                                        // deposit gets its own line, and the list is recorded but
                                        // never consulted.
                                        if (GarletorCache.ActiveVenue.PostPaymentsSummary)
                                        {
                                            if (processedGLS.Contains(pReportData.Transactions[index].GLCode))
                                            {
                                                continue;
                                            }
                                        }
                                        // The reversal test comes after the processed check but
                                        // before the GL code is recorded. A reversal therefore
                                        // never claims a GL code and never blocks the summary line
                                        // of a later deposit on that code.
                                        if (pReportData.Transactions[index].IsReversal)
                                        {
                                            // This skip applies in summary and per-transaction
                                            // modes alike, so reversals never produce a deposit
                                            // line in this section.
                                            continue;
                                        }
                                        processedGLS.Add(pReportData.Transactions[index].GLCode);


                                        // amt and transactionIds are set by exactly one of the two
                                        // branches below before the zero check reads them.
                                        decimal amt = 0;
                                        List<AccountingTransStruct> transactionIds = new List<AccountingTransStruct>();
                                        
                                       
                                       DateTime postDate;
                                        
                                        if (GarletorCache.ActiveVenue.PostPaymentsSummary)
                                        {
                                            // Summary lines are dated by the export CloseDate.
                                            // Per-transaction lines are dated by the transaction's
                                            // CreatedDate.
                                            postDate = pReportData.Balances.CloseDate;
                                            // The summary request passes IsDeposit true and the
                                            // export CloseDate but no Tax. This getBalances call
                                            // returns only an amount and ids, so one deposit total
                                            // per code spans every tax rate.
                                            getBalances(new BalanceStruct()
                                            {
                                                Transactions = pReportData.Transactions,
                                                GLCode = pReportData.Transactions[index].GLCode,
                                                IsDeposit = true,
                                                ReconID = pReconID,
                                                AccountingType = pAccountingType,
                                                CloseDate = pReportData.Balances.CloseDate,
                                                IsLevies = false
                                            }, out amt, out transactionIds);
                                        }
                                        else
                                        {
                                            postDate = pReportData.Transactions[index].CreatedDate;

                                            // A per-transaction deposit uses the row's own Amount.
                                            // Its single TransIds entry sets only RefundID, Amount
                                            // and TransactionID, leaving OrigTranIsDeposit,
                                            // IsReversal and the dates unset.
                                            amt = pReportData.Transactions[index].Amount;
                                            transactionIds = new List<AccountingTransStruct>();
                                            transactionIds.Add(new AccountingTransStruct()
                                            {
                                                RefundID = pReportData.Transactions[index].RefundID,
                                                Amount = pReportData.Transactions[index].Amount,
                                                TransactionID = pReportData.Transactions[index].TransactionID
                                            });
                                        }

                                        // A zero amount, summed or single, adds no line. In
                                        // summary mode the GL code stays claimed anyway, so later
                                        // deposits on that code are still skipped and the code
                                        // gets no deposit line at all.
                                        if (amt != 0)
                                        {
                                            // Outside IndividualTransaction the deposit amount is
                                            // negated, for example 500 becomes -500. Deposit lines
                                            // carry no tax amount, tax rate or tax ID.
                                            if (pAccountingType != ReportAccountingType.IndividualTransaction)
                                            {
                                                amt = amt * -1;
                                            }

                                            // IsPaymentMade is true only for
                                            // PaymentCodes.INV_Payment rows, while IsPayment and
                                            // IsDepositPayment are true on every deposit line. In
                                            // per-transaction mode outside IndividualTransaction,
                                            // a deposit of 500 shows -500 on the line but 500 in
                                            // its TransIds entry.
                                            result.Add(new AccountingLineItem()
                                            {
                                                GLCode = pReportData.Transactions[index].GLCode,
                                                GLDescription = pReportData.Transactions[index].GLDescription,
                                                Debtor = pReportData.Balances.Debtor,
                                                IsWriteOff = false,
                                                IsRefund = false,
                                                IsCreditNote = false,
                                                TransIds = transactionIds,
                                                Amount = amt,
                                                IsDepositPayment = true,
                                                IsPaymentMade = pReportData.Transactions[index].PaymentTypeID == (int)PaymentCodes.INV_Payment,
                                                PaymentTypeID = pReportData.Transactions[index].PaymentTypeID,
                                                IsPayment = true,
                                                DateCreated = postDate
                                            });
                                        }
                                    }
#endregion
                                }
                            }
                        }
                    }
                }

#endregion

                #region "Payments & InvoicedPayments"
                // Non-deposit payments get their own claimed-code list, so a GL code that produced
                // a deposit line can also produce a payment line.
                processedGLS = new List<string>();
                if ((pReportData.Transactions != null) && (pReportData.Transactions.Count > 0))
                {
                    for (int index = 0; index < pReportData.Transactions.Count; index++)
                    {
                        if ((pAccountingType == ReportAccountingType.IndividualTransaction) ||
                            (pReportData.Transactions[index].ReconID == pReconID) ||
                            (pReportData.Transactions[index].IsReversal))
                        {
                            if (pReportData.Transactions[index].PaymentTypeID > 0)
                            {
                                // Refunds and PaymentCodes.Balance_Adjust rows never produce a
                                // line in this section.
                                if ((!(pReportData.Transactions[index].IsReFund)) &&
                                    (pReportData.Transactions[index].PaymentTypeID !=  (int) PaymentCodes.Balance_Adjust))
                                {
                                    
                                    // AccountingSystem.Pastel reversals were posted in the refunds
                                    // and reversals section above, so they are skipped here to
                                    // avoid a second line.
                                    if (GarletorCache.ActiveVenue.AccountingSystem == (int)AccountingSystem.Pastel && pReportData.Transactions[index].IsReversal)
                                    {
                                        continue;
                                    }
                                    // INV_Payment rows without an InvoiceID are left to the
                                    // PaymentMade section, whose filter requires InvoiceID <= 0.
                                    if (
                                        (pReportData.Transactions[index].PaymentTypeID == (int) PaymentCodes.INV_Payment) &&
                                        (pReportData.Transactions[index].InvoiceID <= 0)
                                        )
                                    {
                                        continue;
                                    }
                                    if (
                                        !IsDeposit(pReportData.Transactions[index],pReportData.Balances.CloseDate)) {
                                        if (GarletorCache.ActiveVenue.PostPaymentsSummary)
                                        {
                                            if (processedGLS.Contains(pReportData.Transactions[index].GLCode))
                                            {
                                                continue;
                                            }
                                        }
                                             // The GL code is recorded even when
                                             // PostPaymentsSummary is off. Only the summary branch
                                             // reads it.
                                             processedGLS.Add(pReportData.Transactions[index].GLCode);


                                        decimal amt = 0;
                                        decimal atax = 0;
                                        List<AccountingTransStruct> transactionIds = new List<AccountingTransStruct>();
                                        
                                        
                                        DateTime postDate;
                                        if (GarletorCache.ActiveVenue.PostPaymentsSummary) {
                                            // Summary lines are dated by the export CloseDate, as
                                            // in the deposit section, so every summary payment
                                            // line of one call shares a date.
                                            postDate = pReportData.Balances.CloseDate;
                                            // AllTaxes is true, so one summary line per GL code
                                            // spans every tax rate. The line therefore carries no
                                            // tax fields.
                                            getPaymentBalances(new BalanceStruct()
                                            {
                                                Transactions = pReportData.Transactions,
                                                GLCode = pReportData.Transactions[index].GLCode,
                                                IsDeposit = false,
                                                ReconID = pReconID,
                                                AccountingType = pAccountingType,
                                                CloseDate = pReportData.Balances.CloseDate,
                                                PaymentsMade = false,
                                                AllTaxes = true,
                                                Invoiced = false
                                            }, out amt, out atax, out transactionIds);
                                        }
                                        else
                                        {
                                            postDate = pReportData.Transactions[index].CreatedDate;
                                            // Non-Pastel reversals reach this branch and are dated
                                            // by the change date rather than the creation date.
                                            if (pReportData.Transactions[index].IsReversal)
                                            {
                                                postDate = pReportData.Transactions[index].DateChanged;
                                            }

                                            // A single payment uses the row's own Amount. Its
                                            // TransIds entry records the stored Amount, which the
                                            // negation below does not touch, so the two differ in
                                            // sign outside IndividualTransaction.
                                            amt = pReportData.Transactions[index].Amount;
                                            atax = pReportData.Transactions[index].TaxAmount;
                                            transactionIds = new List<AccountingTransStruct>();
                                            transactionIds.Add(new AccountingTransStruct()
                                            {
                                                RefundID = pReportData.Transactions[index].RefundID,
                                                Amount = pReportData.Transactions[index].Amount,
                                                TransactionID = pReportData.Transactions[index].TransactionID
                                            });
                                        }

                                        // A zero amount adds no line. In summary mode the GL code
                                        // still stays claimed, so no other payment line for that
                                        // code follows in this section.
                                        if (amt != 0)
                                        {
                                            // Outside IndividualTransaction the payment amount is
                                            // negated, for example 250 becomes -250.
                                            if (pAccountingType != ReportAccountingType.IndividualTransaction)
                                            {
                                                amt = amt * -1;
                                            }

                                            // These lines set no tax fields and no
                                            // IsDepositPayment. IsPaymentMade can be true here
                                            // only for INV_Payment rows with an InvoiceID above
                                            // zero, since the others were skipped above.
                                            result.Add(new AccountingLineItem()
                                            {
                                                GLCode = pReportData.Transactions[index].GLCode,
                                                GLDescription = pReportData.Transactions[index].GLDescription,
                                                Debtor = pReportData.Balances.Debtor,
                                                IsWriteOff = false,
                                                IsRefund = false,
                                                IsCreditNote = false,
                                                TransIds = transactionIds,
                                                Amount = amt,
                                                IsPaymentMade = pReportData.Transactions[index].PaymentTypeID == (int)PaymentCodes.INV_Payment,
                                                PaymentTypeID = pReportData.Transactions[index].PaymentTypeID,
                                                IsPayment = true,
                                                DateCreated = postDate
                                            });
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
                #endregion

                #region "PaymentMade"
                // In IndividualTransaction mode every INV_Payment row without an InvoiceID is
                // taken, with no recon filter, and its sign is kept. The else branch limits rows
                // to this recon or reversals and negates them.
                if (pAccountingType == ReportAccountingType.IndividualTransaction)
                {
                    processedGLS = new List<string>();
                    if ((pReportData.Transactions != null) && (pReportData.Transactions.Count > 0))
                    {
                        for (int index = 0; index < pReportData.Transactions.Count; index++)
                        {
                            // Only PaymentCodes.INV_Payment rows without an InvoiceID qualify,
                            // which are the rows the payments section passed over. This filter has
                            // no refund test, so an INV_Payment refund without an InvoiceID is
                            // also taken.
                            if (pReportData.Transactions[index].PaymentTypeID == (int)PaymentCodes.INV_Payment)
                            {
                                if ((pReportData.Transactions[index].InvoiceID <= 0))
                                {
                                    if ( GarletorCache.ActiveVenue.AccountingSystem == (int)AccountingSystem.Pastel && pReportData.Transactions[index].IsReversal) {
                                        continue;
                                    }

                                    if (GarletorCache.ActiveVenue.PostPaymentsSummary) {
                                        if (processedGLS.Contains(pReportData.Transactions[index].GLCode)) {
                                            continue;
                                        }
                                    }

                                    // The code is recorded in both modes, but only the summary
                                    // check reads the list, so per-transaction mode still adds a
                                    // line for every qualifying row.
                                    processedGLS.Add(pReportData.Transactions[index].GLCode);

                                    // In summary mode getPaymentBalances is asked once per tax
                                    // pair. Otherwise only the pair equal to the transaction's
                                    // TaxID and TaxPercentage produces a line, so each transaction
                                    // yields one line.
                                    for (int t = 0; t < taxList.Count; t++)
                                    {
                                        // amt and atax are set per pair. In per-transaction mode a
                                        // non-matching pair continues before they are read, so
                                        // only the row's own pair reaches the zero check.
                                        decimal amt = 0;
                                        decimal atax = 0;
                                        List<AccountingTransStruct> transactionIds = new List<AccountingTransStruct>();

                                        DateTime postDate;
                                        if (GarletorCache.ActiveVenue.PostPaymentsSummary)
                                        {
                                            postDate = pReportData.Balances.CloseDate;
                                            // Summary requests set PaymentsMade true and AllTaxes
                                            // false, so getPaymentBalances is asked about each tax
                                            // pair separately. This differs from the single
                                            // AllTaxes request of the payments section, and two
                                            // pairs can give two lines for one code.
                                            getPaymentBalances(new BalanceStruct()
                                            {
                                                Transactions = pReportData.Transactions,
                                                GLCode = pReportData.Transactions[index].GLCode,
                                                IsExpenseType = false,
                                                ExcludeOthers = true,
                                                ReconID = pReconID,
                                                AccountingType = pAccountingType,
                                                CloseDate = pReportData.Balances.CloseDate,
                                                Tax = taxList[t],
                                                PaymentsMade = true,
                                                AllTaxes = false,
                                                Invoiced = false
                                            }, out amt, out atax, out transactionIds);
                                        }
                                        else
                                        {
                                            if (taxList[t].Key != pReportData.Transactions[index].TaxID ||
                                                taxList[t].Value != pReportData.Transactions[index].TaxPercentage)
                                            {
                                                continue;
                                            }
                                            postDate = pReportData.Transactions[index].CreatedDate;
                                            // The row's stored Amount and TaxAmount are used with
                                            // their sign kept. For example, 200 with tax 26.09
                                            // gives AmountExl 173.91.
                                            amt = pReportData.Transactions[index].Amount;
                                            atax = pReportData.Transactions[index].TaxAmount;

                                            transactionIds = new List<AccountingTransStruct>();
                                            transactionIds.Add(new AccountingTransStruct()
                                            {
                                                RefundID = pReportData.Transactions[index].RefundID,
                                                Amount = pReportData.Transactions[index].Amount,
                                                TransactionID = pReportData.Transactions[index].TransactionID
                                            });
                                        }


                                        // In summary mode a pair whose summed amount is zero adds
                                        // nothing, and later pairs for the same code are still
                                        // asked.
                                        if (amt != 0)
                                        {
                                            // These lines set TaxPerc but no TaxID, and never set
                                            // IsDepositPayment or PaymentTypeID, unlike the
                                            // payments section's lines.
                                            result.Add(new AccountingLineItem()
                                            {
                                                GLCode = pReportData.Transactions[index].GLCode,
                                                GLDescription = pReportData.Transactions[index].GLDescription,
                                                Debtor = pReportData.Balances.Debtor,
                                                IsWriteOff = false,
                                                IsRefund = false,
                                                IsCreditNote = false,
                                                TransIds = transactionIds,
                                                Amount = amt,
                                                AmountExl = amt - atax,
                                                TaxAmount = atax,
                                                TaxPerc = taxList[t].Value,
                                                IsPaymentMade = true,
                                                IsPayment = true,
                                                DateCreated = postDate
                                            });
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
                else
                {
                    processedGLS = new List<string>();
                    if ((pReportData.Transactions != null) && (pReportData.Transactions.Count > 0))
                    {
                        for (int index = 0; index < pReportData.Transactions.Count; index++)
                        {
                            // Here rows must belong to this recon or be reversals. The filter has
                            // no IndividualTransaction test because this branch runs only in the
                            // other modes.
                            if ((pReportData.Transactions[index].ReconID == pReconID) ||
                                (pReportData.Transactions[index].IsReversal))
                            {
                                if (pReportData.Transactions[index].PaymentTypeID == (int)PaymentCodes.INV_Payment)
                                {
                                    if ((pReportData.Transactions[index].InvoiceID <= 0))
                                    {
                                        if (GarletorCache.ActiveVenue.AccountingSystem ==
                                            (int)AccountingSystem.Pastel && pReportData.Transactions[index].IsReversal)
                                        {
                                            continue;
                                        }

                                        if (GarletorCache.ActiveVenue.PostPaymentsSummary)
                                        {
                                            if (processedGLS.Contains(pReportData.Transactions[index].GLCode))
                                            {
                                                continue;
                                            }
                                        }

                                        processedGLS.Add(pReportData.Transactions[index].GLCode);

                                        for (int t = 0; t < taxList.Count; t++)
                                        {
                                            decimal amt = 0;
                                            decimal atax = 0;
                                            List<AccountingTransStruct> transactionIds =
                                                new List<AccountingTransStruct>();

                                            DateTime postDate;

                                            if (GarletorCache.ActiveVenue.PostPaymentsSummary)
                                            {
                                                postDate = pReportData.Balances.CloseDate;
                                                // The summary request matches the one in the
                                                // IndividualTransaction branch field for field; only
                                                // the sign of the result differs afterwards.
                                                getPaymentBalances(new BalanceStruct()
                                                {
                                                    Transactions = pReportData.Transactions,
                                                    GLCode = pReportData.Transactions[index].GLCode,
                                                    IsExpenseType = false,
                                                    ExcludeOthers = true,
                                                    ReconID = pReconID,
                                                    AccountingType = pAccountingType,
                                                    CloseDate = pReportData.Balances.CloseDate,
                                                    Tax = taxList[t],
                                                    PaymentsMade = true,
                                                    AllTaxes = false,
                                                    Invoiced = false
                                                }, out amt, out atax, out transactionIds);
                                            }
                                            else
                                            {
                                                // Per-transaction rows yield a line only for the tax
                                                // pair equal to their own TaxID and TaxPercentage,
                                                // so each such row adds at most one line.
                                                if (taxList[t].Key != pReportData.Transactions[index].TaxID ||
                                                    taxList[t].Value != pReportData.Transactions[index].TaxPercentage)
                                                {
                                                    continue;
                                                }
                                                postDate = pReportData.Transactions[index].CreatedDate;
                                                amt = pReportData.Transactions[index].Amount;
                                                atax = pReportData.Transactions[index].TaxAmount;
                                                transactionIds = new List<AccountingTransStruct>();
                                                transactionIds.Add(new AccountingTransStruct()
                                                {
                                                    RefundID = pReportData.Transactions[index].RefundID,
                                                    Amount = pReportData.Transactions[index].Amount,
                                                    TransactionID = pReportData.Transactions[index].TransactionID
                                                });
                                            }
                                            if (amt != 0)
                                            {
                                                // Outside IndividualTransaction both amounts are
                                                // negated. For example, 200 with tax 26.09 becomes
                                                // -200 and -26.09, giving AmountExl -173.91.
                                                amt = amt * -1;
                                                atax = atax * -1;
                                                // The line carries the negated amount, while a
                                                // per-transaction TransIds entry keeps the stored
                                                // Amount, so the two show opposite signs.
                                                result.Add(new AccountingLineItem()
                                                {
                                                    GLCode = pReportData.Transactions[index].GLCode,
                                                    GLDescription = pReportData.Transactions[index].GLDescription,
                                                    Debtor = pReportData.Balances.Debtor,
                                                    IsWriteOff = false,
                                                    IsRefund = false,
                                                    IsCreditNote = false,
                                                    TransIds = transactionIds,
                                                    Amount = amt,
                                                    AmountExl = amt - atax,
                                                    TaxAmount = atax,
                                                    TaxPerc = taxList[t].Value,
                                                    IsPaymentMade = true,
                                                    IsPayment = true,
                                                    DateCreated = postDate
                                                });
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                }

                #endregion

                #region "Expense Returns/NCS"

                // Outside IndividualTransaction this section adds nothing. Credit notes in those
                // modes come from the ExpenseTypeID 24 pass after the expense section.
                if (pAccountingType == ReportAccountingType.IndividualTransaction)
                {
                    processedGLS = new List<string>();
                    {
                        if ((pReportData.Transactions != null) && (pReportData.Transactions.Count > 0))
                        {
                            // This filter has no recon or reversal test, so in this mode every
                            // transaction in the list is considered, not only those of pReconID.
                            for (int index = 0; index < pReportData.Transactions.Count; index++)
                            {
                                // A row qualifies when it is an expense, is not ExcludeFromOthers,
                                // and has PaymentTypeID other than 31. Refunds pass only when they
                                // are credit notes, meaning ExpenseTypeID 24 or a GL code ending
                                // in " (Credit Note)". In IndividualTransaction mode this is the
                                // only section that emits credit notes.
                                if ((pReportData.Transactions[index].ExpenseTypeID > 0) &&
                                    (!(pReportData.Transactions[index].ExcludeFromOthers)) &&
                                    (pReportData.Transactions[index].PaymentTypeID != 31) && (
                                        (!(pReportData.Transactions[index].IsReFund)) ||
                                        ((pReportData.Transactions[index].ExpenseTypeID == 24) ||
                                         pReportData.Transactions[index].GLCode.EndsWith(" (Credit Note)"))))
                                {
                                    if (!(processedGLS.Contains(pReportData.Transactions[index].GLCode)))
                                    {
                                        // isPayment uses the same four expense types as the
                                        // expense section and is taken from the row that reached
                                        // this point.
                                        bool isPayment = pReportData.Transactions[index].ExpenseTypeID == 17 ||
                                                         pReportData.Transactions[index].ExpenseTypeID == 19 ||
                                                         pReportData.Transactions[index].ExpenseTypeID == 18 ||
                                                         pReportData.Transactions[index].ExpenseTypeID == 6;

                                        // Payment-type expenses, ExpenseTypeID 6, 17, 18 or 19,
                                        // are grouped by GL code only when PostPaymentsSummary is
                                        // on. Otherwise the GL code is not recorded, so each such
                                        // transaction gets its own line.
                                        if (!(isPayment) || GarletorCache.ActiveVenue.PostPaymentsSummary)
                                        {
                                            processedGLS.Add(pReportData.Transactions[index].GLCode);
                                        }

                                        for (int t = 0; t < taxList.Count; t++)
                                        {
                                            decimal bal = 0;
                                            decimal tax = 0;
                                            List<AccountingTransStruct> toBalanceIds = new List<AccountingTransStruct>();
                                            // s starts at its default and keeps it on the
                                            // per-transaction path. There it is still handed to
                                            // getCreditNoteTransactions if that row's line counts
                                            // as a credit note.
                                            BalanceStruct s = new BalanceStruct();
                                            // Grouped rows are balanced through getBalances with
                                            // ExcludeOthers false. Per-transaction payment rows
                                            // take their own Amount and TaxAmount, leave s at its
                                            // default, and yield a line only for the tax pair that
                                            // matches the row.
                                            if (!(isPayment) ||
                                                GarletorCache.ActiveVenue.PostPaymentsSummary)
                                            {
                                                s = new BalanceStruct()
                                                {
                                                    Transactions = pReportData.Transactions,
                                                    GLCode = pReportData.Transactions[index].GLCode,
                                                    IsExpenseType = pReportData.Transactions[index].ExpenseTypeID >
                                                                    0,
                                                    ExcludeOthers = false,
                                                    ReconID = pReconID,
                                                    AccountingType = pAccountingType,
                                                    Tax = taxList[t],
                                                    IsCreditNotes = false
                                                };
                                                // Grouped rows pass false for the revenue-centre
                                                // argument, so this section never splits by revenue
                                                // centre. getBalances's ids land in toBalanceIds for
                                                // payment-type lines to use.
                                                getBalances(s, out bal, out tax, out toBalanceIds, false);
                                            }
                                            else
                                            {
                                                if (taxList[t].Key != pReportData.Transactions[index].TaxID ||
                                                    taxList[t].Value != pReportData.Transactions[index].TaxPercentage)
                                                {
                                                    continue;
                                                }

                                                // The row's own amounts are used unchanged at this
                                                // point; any sign change is left to
                                                // adjustAmountNegative after the line is built.
                                                bal = pReportData.Transactions[index].Amount;
                                                tax = pReportData.Transactions[index].TaxAmount;
                                                toBalanceIds = new List<AccountingTransStruct>();
                                                toBalanceIds.Add(new AccountingTransStruct()
                                                {
                                                    RefundID = pReportData.Transactions[index].RefundID,
                                                    Amount = pReportData.Transactions[index].Amount,
                                                    TransactionID = pReportData.Transactions[index].TransactionID
                                                });
                                            }
                                            if (bal != 0)
                                            {
                                                // IsCreditNote tests Contains, while the row filter
                                                // tested EndsWith, and IsRefund copies the row's
                                                // IsReFund. DateCreated and ExpenseTypeID come from
                                                // the row that reached this point, which for a
                                                // grouped code is the claiming row.
                                                AccountingLineItem it = new AccountingLineItem()
                                                {
                                                    GLCode = pReportData.Transactions[index].GLCode,
                                                    GLDescription = pReportData.Transactions[index].GLDescription,
                                                    Debtor = pReportData.Balances.Debtor,
                                                    IsWriteOff = false,
                                                    IsRefund = pReportData.Transactions[index].IsReFund,
                                                    IsCreditNote = ((pReportData.Transactions[index].ExpenseTypeID ==
                                                                     24)
                                                                    ||
                                                                    (pReportData.Transactions[index].GLCode
                                                                        .Contains(
                                                                            " (Credit Note)"))),
                                                    TransIds = new List<AccountingTransStruct>(),
                                                    Amount = bal,
                                                    AmountExl = bal - tax,
                                                    TaxAmount = tax,
                                                    TaxPerc = taxList[t].Value,
                                                    ExpenseTypeID = pReportData.Transactions[index].ExpenseTypeID,
                                                    DateCreated = pReportData.Transactions[index].CreatedDate,
                                                    TaxID = taxList[t].Key,
                                                    IsAllocation = false,
                                                    IsPayment = isPayment
                                                };

                                                // Credit notes take their TransIds from
                                                // getCreditNoteTransactions, and payment-type rows
                                                // take the ids from balancing. Every other line
                                                // keeps an empty list.
                                                if (it.IsCreditNote)
                                                {
                                                    it.TransIds.AddRange(getCreditNoteTransactions(s, it));
                                                }
                                                else if (it.IsPayment)
                                                    it.TransIds = toBalanceIds;

                                                // adjustAmountNegative runs last, after TransIds is
                                                // filled, and its return value replaces it. The
                                                // assignment is what carries its sign changes into
                                                // the result.
                                                it = adjustAmountNegative(pAccountingType, it);

                                                result.Add(it);
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                }

                #endregion
            }
            catch (Exception ex)
            {
                // The error is logged against the active venue and then rethrown.
                Logging.CustomLogger.CreateLog(GarletorCache.ActiveVenue.VenueID, LordaliaLogType.Error, "", ex, false, LordaliaLogCategory.General);
                // A bare throw rethrows the same exception object with its original stack trace,
                // after the log entry is written.
                throw;
            }
            // Reached only when no section threw. The list is empty when no row qualified or when
            // every balance and amount was zero.
            return result;
        }
    }
}
