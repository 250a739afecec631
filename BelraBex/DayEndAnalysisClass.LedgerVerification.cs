/*
 * Reconciles accounting data across day ends. It sums filtered transaction amounts and tax by GL
 * code and tax rate, checks that a period's summary totals equal the sum of its individual day-end
 * summaries, and walks day ends in order checking that each ledger's opening equals the previous
 * opening plus that ledger's movement. Deposit, in-house and debtor openings are carried from one
 * day end to the next through ref parameters, and each day end's report data is passed on as the
 * next one's previous data. The day-end verifiers report failure at the first check that does not
 * match. The multi-ledger check drills into sales and payment details when a total differs. All
 * comparisons go through Compare, mostly after rounding to one or two decimals.
 */
using Infrastructure.Common.Structs;
using Infrastructure.Common.Enums;
using System;
using System.Collections.Generic;




using System.Net.Http;
using Newtonsoft.Json;
using System.Threading.Tasks;
using Logging;


namespace BelraBex
{
    public partial class DayEndAnalysisClass
    {
        #region data transfer methods

        /// <summary>
        /// Sums Amount and TaxAmount of the transactions that match the struct's GL code and tax,
        /// and returns true only if at least one matched. Both outputs start at 0, so a null or
        /// empty list gives false with zero balances. Tax must match on both percentage (Tax.Value)
        /// and ID (Tax.Key). The revenue-centre filter is switched by pDisplayRevCentres, not by a
        /// field of the struct.
        /// </summary>
        static private bool getExpenseBalances(BalanceStruct pBalanceStruct, out decimal balance, out decimal taxBalance, bool pDisplayRevCentres)
        {
            bool ret = false;
            balance = 0;
            taxBalance = 0;
            try
            {
                if (pBalanceStruct.Transactions != null && pBalanceStruct.Transactions.Count > 0)
                {
                    for (int i = 0; i < pBalanceStruct.Transactions.Count; i++)
                    {
                        // Transactions with neither an amount nor tax add nothing, so they are
                        // skipped and cannot set the result to true.
                        if (pBalanceStruct.Transactions[i].Amount == 0 && pBalanceStruct.Transactions[i].TaxAmount == 0) continue;
                        if (pDisplayRevCentres)
                        {
                            if (pBalanceStruct.Transactions[i].PosRevenueID != pBalanceStruct.PosRevenueID) continue;
                        }
                        if (pBalanceStruct.CheckDeposits)
                        {
                            // With CheckDeposits set, only transactions whose deposit status on
                            // CloseDate equals the struct's IsDeposit flag are counted. For
                            // example, IsDeposit true keeps only deposits.
                            if (GarletorAccountingExports.IsDeposit(pBalanceStruct.Transactions[i], pBalanceStruct.CloseDate) != pBalanceStruct.IsDeposit) continue;
                        }
                        if (pBalanceStruct.GLCode != pBalanceStruct.Transactions[i].GLCode) continue;
                        if (pBalanceStruct.Tax.Value != pBalanceStruct.Transactions[i].TaxPercentage) continue;
                        if (pBalanceStruct.Tax.Key != pBalanceStruct.Transactions[i].TaxID) continue;
                        balance = balance + pBalanceStruct.Transactions[i].Amount;
                        taxBalance = taxBalance + pBalanceStruct.Transactions[i].TaxAmount;
                        // Set on the first matching transaction, so true means something was
                        // summed, even if the totals cancel out to zero.
                        ret = true;
                    }
                }
            }
            catch (Exception e)
            {
                // On an exception the error is logged against the active venue, and the totals
                // summed up to that point are returned with the current result flag.
                Logging.CustomLogger.CreateLog(GarletorCache.ActiveVenue.VenueID, Infrastructure.Common.Enums.LordaliaLogType.Error, "", e);
            }
            return ret;
        }

        /// <summary>
        /// Packs the loose parameters into a BalanceStruct, taking CloseDate and the transaction
        /// list from ReportData, and delegates to the struct-based overload so that the filtering
        /// lives in one place.
        /// </summary>
        static private bool getPaymentBalances(string pSelectedGLCode, KeyValuePair<int, double> pTax, out decimal balance, out decimal taxBalance, bool pPaymentsMade, bool pAllTaxes, 
                                            bool pInvoiced, AccountingExportStruct ReportData,
                                                ReportAccountingType AccountingType, int pStartReconID, int pReconID)
        {
            BalanceStruct pBalanceStruct = new BalanceStruct
            {
                GLCode = pSelectedGLCode,
                Tax = pTax,
                AccountingType = AccountingType,
                StartReconID = pStartReconID,
                ReconID = pReconID,
                CloseDate = ReportData.Balances.CloseDate,
                AllTaxes = pAllTaxes,
                PaymentsMade = pPaymentsMade,
                Transactions = ReportData.Transactions,
            };
            return getPaymentBalances(pBalanceStruct, out balance, out taxBalance);
        }

        /// <summary>
        /// Sums the amount and tax of payment transactions that pass a chain of filters, and
        /// returns true if any transaction reached the totals. A transaction must have a payment
        /// type or be a refund. It must also pass the revenue-centre filter, be postable to the
        /// venue's accounting system on CloseDate and carry the selected GL code. Errors are logged
        /// and the partial totals are returned.
        /// </summary>
        static private bool getPaymentBalances(BalanceStruct pBalanceStruct, out decimal balance, out decimal taxBalance)
        {
            bool ret = false;
            balance = 0;
            taxBalance = 0;
            try
            {
                if (pBalanceStruct.Transactions != null && pBalanceStruct.Transactions.Count > 0)
                {
                    for (int i = 0; i < pBalanceStruct.Transactions.Count; i++)
                    {
                        if (pBalanceStruct.Transactions[i].Amount == 0 && pBalanceStruct.Transactions[i].TaxAmount == 0) continue;
                        // Outside Export mode, only transactions whose ReconID lies in
                        // StartReconID..ReconID count, plus reversals from any range. For example,
                        // with StartReconID 10 and ReconID 12, a payment at ReconID 9 is skipped
                        // while a reversal at ReconID 9 is still counted.
                        if (pBalanceStruct.AccountingType != ReportAccountingType.Export)
                        {
                            if (pBalanceStruct.Transactions[i].ReconID < pBalanceStruct.StartReconID || pBalanceStruct.Transactions[i].ReconID > pBalanceStruct.ReconID)
                            {
                                if (!pBalanceStruct.Transactions[i].IsReversal) continue;
                            }
                        }
                        // A PaymentTypeID of zero or below is accepted only when the transaction
                        // is a refund.
                        if (pBalanceStruct.Transactions[i].PaymentTypeID <= 0 && !pBalanceStruct.Transactions[i].IsReFund) continue;
                        if (pBalanceStruct.DisplayRevCentres)
                        {
                            if (pBalanceStruct.Transactions[i].PosRevenueID != pBalanceStruct.PosRevenueID) continue;
                        }
                        // Only transactions that the active venue's accounting system can take on
                        // CloseDate reach the summing below; the rest are left out without being
                        // logged.
                        if (GarletorAccountingExports.CanPostToAccountingSystem(GarletorCache.ActiveVenue.AccountingSystem, pBalanceStruct.Transactions[i], pBalanceStruct.CloseDate))
                        {
                            if (pBalanceStruct.GLCode != pBalanceStruct.Transactions[i].GLCode) continue;
                            if (pBalanceStruct.AllTaxes == false)
                            {
                                // Unlike the expense filter, this one skips a transaction only
                                // when both tax percentage and tax ID differ, so matching either
                                // one is enough. AllTaxes bypasses the tax filter entirely.
                                if (pBalanceStruct.Tax.Value != pBalanceStruct.Transactions[i].TaxPercentage
                                    && pBalanceStruct.Tax.Key != pBalanceStruct.Transactions[i].TaxID) continue;
                            }
                            // PaymentsMade selects only COM payments that are not tied to an
                            // invoice (InvoiceID of zero or less).
                            if (pBalanceStruct.PaymentsMade)
                            {
                                if (pBalanceStruct.Transactions[i].InvoiceID > 0) continue;

                                if (pBalanceStruct.Transactions[i].PaymentTypeID != (int)PosPaymentType.COM) continue;
                            }

                            else
                            {
                                // Without PaymentsMade the complement applies: uninvoiced COM
                                // payments are excluded, and so are transactions that count as
                                // deposits on CloseDate.
                                if (pBalanceStruct.Transactions[i].PaymentTypeID == (int)PosPaymentType.COM
                                    && pBalanceStruct.Transactions[i].InvoiceID <= 0)
                                {
                                    continue;
                                }

                                if (GarletorAccountingExports.IsDeposit(pBalanceStruct.Transactions[i], pBalanceStruct.CloseDate)) continue;
                            }
                            if (pBalanceStruct.AccountingType == ReportAccountingType.Export)
                            {
                                // In Export mode, transactions flagged AdjustNegativeAmount are
                                // subtracted. For example, amounts 50 and 20, with the second
                                // flagged, give a balance of 30. Other modes always add.
                                if (pBalanceStruct.Transactions[i].AdjustNegativeAmount)
                                {
                                    balance = balance - pBalanceStruct.Transactions[i].Amount;
                                    taxBalance = taxBalance - pBalanceStruct.Transactions[i].TaxAmount;
                                }
                                else
                                {
                                    balance = balance + pBalanceStruct.Transactions[i].Amount;
                                    taxBalance = taxBalance + pBalanceStruct.Transactions[i].TaxAmount;
                                }
                            }
                            else
                            {
                                balance = balance + pBalanceStruct.Transactions[i].Amount;
                                taxBalance = taxBalance + pBalanceStruct.Transactions[i].TaxAmount;
                            }
                            // Reached only after every filter has passed, so false means no
                            // transaction was summed, not that the sum is zero.
                            ret = true;
                        }
                    }
                }
            }
            catch (Exception e)
            {
                // Errors are logged under the active venue, and whatever was summed before the
                // exception is returned.
                Logging.CustomLogger.CreateLog(GarletorCache.ActiveVenue.VenueID, Infrastructure.Common.Enums.LordaliaLogType.Error, "", e);
            }
            return ret;
        }
        #endregion

        #region Verify Legder
        /// <summary>
        /// Checks that the totals of a whole reconciliation range equal the summed totals of each
        /// day end inside it. The full-range summary is built once, and each day end from
        /// pStartReconID to pReconID inclusive gets its own summary. Nothing is returned, so any
        /// findings come only from what Compare itself does.
        /// </summary>
        public async static Task VerifyMultiLedgers(int pStartReconID, int pReconID)
        {
            var reportData = GarletorMonthEnds.GetAcountingSummaryData(ReportAccountingType.Final, pStartReconID, pReconID);
            AccountingSummaryExportModel fullReportData = AccountingSummaryExportPrintReport(reportData, pStartReconID, pReconID, ReportAccountingType.Final);

            var DayEndsForPeriod = await GarletorMonthEnds.ListDayEnds();


            var dayEndsReportDatas = new List<AccountingSummaryExportModel>();
            foreach (var dayEnd in DayEndsForPeriod)
            {
                // Skipping, then breaking, relies on ListDayEnds returning day ends in ascending
                // No order. The first day end numbered above pReconID ends the loop.
                if (dayEnd.No < pStartReconID)
                {
                    //Ignore day ends before the opening day end
                    continue;
                }
                else if (dayEnd.No > pReconID)
                {
                    //break if this day end is after the close day end
                    break;
                }

                var reportDataDayEnd = GarletorMonthEnds.GetAcountingSummaryData(ReportAccountingType.Final, dayEnd.No);
                dayEndsReportDatas.Add(AccountingSummaryExportPrintReport(reportDataDayEnd, dayEnd.No, ReportAccountingType.Final));
            }

            // Running totals over the day ends in range, one per summary total, compared against
            // the full-range report below.
            decimal fullRevenueTot = 0;
            decimal fullSalesTot = 0;
            decimal fullReturnTot = 0;
            decimal fullLeveyTot = 0;
            decimal fullExpensesTot = 0;
            decimal fullCNTot = 0;
            decimal fullPaymentTot = 0;
            decimal fullOtherBalanceTot = 0;

            foreach (var dayEnd in dayEndsReportDatas)
            {
                fullRevenueTot += dayEnd.Totals.RevenueTotal;
                fullSalesTot += dayEnd.Totals.SalesTotal;
                fullReturnTot += dayEnd.Totals.ReturnsTotal;
                fullLeveyTot += dayEnd.Totals.LeviesTotal;
                fullExpensesTot += dayEnd.Totals.ExpensesTotal;
                fullCNTot += dayEnd.Totals.CNTotal;
                fullPaymentTot += dayEnd.Totals.PaymentsTotal;
                // Deposits are folded into the payment total here, which is why the full report's
                // payments and deposits are added together before the comparison below.
                fullPaymentTot += dayEnd.Totals.DepositsTotal;
                fullOtherBalanceTot += dayEnd.Totals.OtherTotal;
            }

            // When revenue differs, sales are compared first. Returns, levies, expenses and credit
            // notes are then compared inside this branch only.
            if (!Compare(fullRevenueTot, fullReportData.Totals.RevenueTotal))
            {
                // When the sales total also differs, each sales detail line of the full report is
                // re-added across all day ends and compared on its own.
                if (!Compare(fullSalesTot, fullReportData.Totals.SalesTotal))
                {
                    var salesReport = fullReportData.Totals.SalesData;
                    foreach (var dataDetail in salesReport.Details)
                    {
                        decimal individualSalesTot = 0;
                        foreach (var dayEnd in dayEndsReportDatas)
                        {
                            var salesReportDayEnd = dayEnd.Totals.SalesData;
                            foreach (var dataDetailDayEnd in salesReportDayEnd.Details)
                            {
                                // Detail lines are matched on both GL code and tax percentage. For
                                // example, a GL code at 15% is summed apart from the same code at
                                // 0%.
                                if (dataDetailDayEnd.GLCode == dataDetail.GLCode && dataDetailDayEnd.TaxPerc == dataDetail.TaxPerc)
                                {
                                    individualSalesTot += dataDetailDayEnd.Amount;
                                }
                            }
                        }
                        // The result of this and the other drill-down comparisons does not change
                        // the flow; every detail is compared in turn.
                        Compare(individualSalesTot, dataDetail.Amount);
                    }
                }
                Compare(fullReturnTot, fullReportData.Totals.ReturnsTotal);
                Compare(fullLeveyTot, fullReportData.Totals.LeviesTotal);
                Compare(fullExpensesTot, fullReportData.Totals.ExpensesTotal);
                Compare(fullCNTot, fullReportData.Totals.CNTotal);
            }
            // Payments and deposits are compared together on both sides. A mismatch drills into
            // payment details, as is done for sales.
            if (!Compare(fullPaymentTot, fullReportData.Totals.PaymentsTotal + fullReportData.Totals.DepositsTotal))
            {
                var paymentReport = fullReportData.Totals.PaymentData;
                foreach (var dataDetail in paymentReport.Details)
                {
                    decimal individualPaymentsTot = 0;
                    foreach (var dayEnd in dayEndsReportDatas)
                    {
                        var paymentReportDayEnd = dayEnd.Totals.PaymentData;
                        foreach (var dataDetailDayEnd in paymentReportDayEnd.Details)
                        {
                            // Payment details are matched on GL code only, so every tax variant of
                            // a code is added into one total.
                            if (dataDetailDayEnd.GLCode == dataDetail.GLCode)
                            {
                                individualPaymentsTot += dataDetailDayEnd.Amount;
                            }
                        }
                    }
                    Compare(individualPaymentsTot, dataDetail.Amount);
                }
            }
            // The other-balance total is compared whatever the revenue and payment results were.
            Compare(fullOtherBalanceTot, fullReportData.Totals.OtherTotal);
        }

        /// <summary>
        /// Verifies every listed day end in order and stops at the first one that fails. It carries
        /// the three ledger openings and the previous day end's report data from each day end to
        /// the next. Before any day end is processed, the openings are 0 and the previous report
        /// data are new empty structs.
        /// </summary>
        static public async Task VerifyDayEndLedgers()
        {
            var DayEnds = await GarletorMonthEnds.ListDayEnds();
            decimal depositLedgerOpening = 0;
            decimal inHouseLedgerOpening = 0;
            decimal debtorLedgerOpening = 0;
            // Day ends numbered below startDayEnd only advance the history window. The one
            // numbered exactly startDayEnd has its openings seeded from its reports instead of
            // compared.
            int startDayEnd = -2;

            // Placeholder with No -1 and DateTime.MinValue, used as the previous day end for the
            // first one verified.
            DayEndModel previousDayEnd = new DayEndModel()
            {
                No = -1,
                Date = DateTime.MinValue,
                
            };

            DayEndModel prePreviousDayEnd = new DayEndModel()
            {
                No = -1,
                Date = DateTime.MinValue,
            };

            AccountingReconStruct prevGuestLedgerReportData = new AccountingReconStruct();
            AccountingReconStruct prevDebtorsLedgerReportData = new AccountingReconStruct();
            AccountingExportStruct prevReportData = new AccountingExportStruct();


            foreach (var dayEnd in DayEnds)
            {
                if (dayEnd.No < startDayEnd)
                {
                    prePreviousDayEnd = previousDayEnd;
                    previousDayEnd = dayEnd;
                    continue;
                }


                AccountingExportStruct reportData;
                AccountingReconStruct guestLedgerReportData;
                AccountingReconStruct debtorsLedgerReportData;



                // The ref openings come back holding this day end's closings, which become the
                // next day end's expected openings. The out report data are kept below as the next
                // iteration's previous data.
                if (!VerifyDayEndLedgers(dayEnd, previousDayEnd, prePreviousDayEnd, prevReportData,
                        prevGuestLedgerReportData, prevDebtorsLedgerReportData,
                        ref depositLedgerOpening, ref inHouseLedgerOpening, ref debtorLedgerOpening,
                        out reportData, out guestLedgerReportData, out debtorsLedgerReportData, startDayEnd))
                {
                    return;
                }


                // Shifting only after a passed check keeps previousDayEnd one behind, and
                // prePreviousDayEnd two behind, the next day end.
                prePreviousDayEnd = previousDayEnd;
                previousDayEnd = dayEnd;
                prevGuestLedgerReportData = guestLedgerReportData;
                prevDebtorsLedgerReportData = debtorsLedgerReportData;
                prevReportData = reportData;
            }
        }

        /// <summary>
        /// Verifies one day end, the first numbered at or above pReconID, by rebuilding its
        /// expected openings from the day end before it. Returns false when any ledger check fails.
        /// </summary>
        static public async Task<bool> VerifyDayEndLedgers(int pReconID)
        {
            var DayEndsForPeriod = await GarletorMonthEnds.ListDayEnds();
            DayEndModel previousDayEnd = new DayEndModel()
            {
                No = -1,
                Date = DateTime.MinValue,

            };

            DayEndModel prePreviousDayEnd = new DayEndModel()
            {
                No = -1,
                Date = DateTime.MinValue,
            };

            DayEndModel dayEnd = new DayEndModel()
            {
                No = -1,
                Date = DateTime.MinValue,
            };

            // Each step shifts a three-slot window. On break, dayEnd is the first numbered at or
            // above pReconID, with previousDayEnd and prePreviousDayEnd the two before it. If none
            // reaches pReconID, dayEnd is the last listed. Unfilled slots keep the No -1
            // placeholder.
            foreach (var dayEndCheck in DayEndsForPeriod)
            {
                prePreviousDayEnd = previousDayEnd;
                previousDayEnd = dayEnd;
                dayEnd = dayEndCheck;

                if (dayEndCheck.No >= pReconID)
                {
                    break;
                }
            }
            //Deposits
            AccountingReconStruct depositLedgerReportData = GarletorMonthEnds.GetDepositLedgerReportData(previousDayEnd.No, previousDayEnd.Date, prePreviousDayEnd.No, prePreviousDayEnd.Date, out DayEndAnalysisClass.LedgerMovements depositLedgerMovements);
            // InHouse
            AccountingReconStruct guestLedgerReportData = GarletorMonthEnds.GetGuestLedgerReportData(previousDayEnd.No, previousDayEnd.Date, prePreviousDayEnd.No, prePreviousDayEnd.Date, out DayEndAnalysisClass.LedgerMovements guestLedgerMovements);
            //Debtors
            AccountingReconStruct debtorLedgerReportData = GarletorMonthEnds.GetDebtorLedgerReportData(previousDayEnd.No, previousDayEnd.Date, prePreviousDayEnd.No, prePreviousDayEnd.Date, out DayEndAnalysisClass.LedgerMovements debtorLedgerMovements);


            // The previous day end's summary is passed down as prevReportData so that its
            // remaining deposits can be compared with those of the verified day end.
            AccountingExportStruct reportData = GarletorMonthEnds.GetAcountingSummaryData(ReportAccountingType.Final, previousDayEnd.No);

            // Openings start at the previous day end's opening balances. Adding that day's
            // movements below gives its closing, which is the opening the verified day end must
            // show.
            decimal depositLedgerOpening = depositLedgerReportData.DepositLedgerOpening;
            decimal inHouseLedgerOpening = guestLedgerReportData.InHouseLedgerOpening;
            // The debtor opening is seeded from its opening field, like the deposit and
            // in-house openings.
            decimal debtorLedgerOpening = debtorLedgerReportData.DebtorLedgerOpening;

            // Movements are taken from the print reports, called with the final flag false. For
            // example, a deposit opening of 500 and a movement of -120 give 380, which must equal
            // the verified day end's deposit opening.
            DepositLedgerPrintReport(depositLedgerReportData, previousDayEnd.No, out LedgerMovements depositLedgerMovements2, false);
            depositLedgerOpening += depositLedgerMovements2.Movement;

            GuestLedgerPrintReport(guestLedgerReportData, previousDayEnd.No, out LedgerMovements guestLedgerMovements2,false);
            inHouseLedgerOpening += guestLedgerMovements2.Movement;

            DebtorprintReport(debtorLedgerReportData, previousDayEnd.No, out LedgerMovements debtorLedgerMovements2, false);
            debtorLedgerOpening += debtorLedgerMovements2.Movement;

            AccountingExportStruct prevReportData;
            AccountingReconStruct prevGuestLedgerReportData, prevDebtorsLedgerReportData;
            // startDayEnd takes its default of -2 here, so the openings are compared rather than
            // seeded unless the verified day end is itself numbered -2.
            if (!VerifyDayEndLedgers(dayEnd, previousDayEnd, prePreviousDayEnd, reportData, guestLedgerReportData, debtorLedgerReportData, ref depositLedgerOpening, ref inHouseLedgerOpening, ref debtorLedgerOpening,
                out prevReportData, out prevGuestLedgerReportData, out prevDebtorsLedgerReportData))
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Runs every ledger check for one day end and returns false at the first mismatch. The
        /// order is: deposit opening, deposits applied, remaining deposits, in-house opening,
        /// debtor opening, transfers, sales, expenses, trial balance, then the day-end total. Each
        /// ref opening is replaced by its closing (opening plus movement) once that ledger's
        /// opening passes. On success, all three therefore hold the next day end's expected
        /// openings.
        /// </summary>
        private static bool VerifyDayEndLedgers(DayEndModel pDayEnd, DayEndModel pPrevDayEnd, DayEndModel pPrePrevDayEnd, AccountingExportStruct prevReportData, 
            AccountingReconStruct prevGuestLedgerReportData, AccountingReconStruct prevDebtorsLedgerReportData,
            ref decimal depositLedgerOpening, ref decimal inHouseLedgerOpening, ref decimal debtorLedgerOpening, 
            out AccountingExportStruct reportdata, out AccountingReconStruct guestLedgerReportData,
            out AccountingReconStruct debtorLedgerReportData, int startDayEnd = -2)
        {
            // The out parameters are assigned first because the method can return at several
            // points before they are filled.
            guestLedgerReportData = new AccountingReconStruct();
            debtorLedgerReportData = new AccountingReconStruct();
            reportdata = new AccountingExportStruct();

            // reportdata is filled here and later replaced by the accounting summary for the same
            // day end.
            TrailBalanceReport(pDayEnd.No, ReportAccountingType.Final,out reportdata);
            #region deposits balance check
            //Deposits balance check
            AccountingReconStruct depositLedgerReportData = GarletorMonthEnds.GetDepositLedgerReportData(pDayEnd.No, pDayEnd.Date, pPrevDayEnd.No, pPrevDayEnd.Date, out DayEndAnalysisClass.LedgerMovements depositLedgerMovements);
            // On the start day end, the deposit opening is taken from the report. On any other day
            // end, it must equal the carried opening at two decimals, with midpoints rounded away
            // from zero.
            if (pDayEnd.No == startDayEnd)
            {
                depositLedgerOpening = depositLedgerReportData.DepositLedgerOpening;
            }
            else if (!Compare(Math.Round(depositLedgerReportData.DepositLedgerOpening,2,MidpointRounding.AwayFromZero), Math.Round(depositLedgerOpening,2, MidpointRounding.AwayFromZero)))
            {
                return false;
            }

            //Calc new deposit ledger opening
            depositLedgerOpening = depositLedgerOpening + depositLedgerMovements.Movement;
            //Check total deposits applied balance
            reportdata = GarletorMonthEnds.GetAcountingSummaryData(ReportAccountingType.Final, pDayEnd.No);
            // Only the out total of applied deposits is needed, so the returned list is discarded.
            _ = AccountingSummaryDeposits(reportdata, AccountingSummaryDepositsReportType.Applied, ReportAccountingType.Final, pDayEnd.No, out decimal depositsAppliedTotal);
            
            // Compared at one decimal after negating the summary total, since the two carry
            // opposite signs. For example, a total of 250.04 becomes -250.0 and matches a ledger
            // value of -249.96, which also rounds to -250.0.
            if (!Compare(Math.Round(depositLedgerMovements.DepositsApplied.Value,1, MidpointRounding.AwayFromZero), Math.Round((-1 * depositsAppliedTotal),1, MidpointRounding.AwayFromZero)))
            {
                return false;
            }

            List<AccountingSummaryDepositsModel> remainingDeposits = AccountingSummaryDeposits(reportdata, AccountingSummaryDepositsReportType.Remaining, ReportAccountingType.Final, pDayEnd.No, out decimal depositsRemainingTotal);
            // A zero remaining total skips this check. Otherwise it must equal the new deposit
            // closing at two decimals, and a mismatch leads into the block below, which always
            // ends in false.
            if (depositsRemainingTotal != 0 && !Compare(Math.Round(depositsRemainingTotal,2, MidpointRounding.AwayFromZero), Math.Round(depositLedgerOpening,2, MidpointRounding.AwayFromZero)))
            {
                // The day end's remaining deposits are matched by Tag against the previous day
                // end's list, to find deposits that appeared or disappeared between the two.
                List<AccountingSummaryDepositsModel> prevRemainingDeposits = AccountingSummaryDeposits(prevReportData, AccountingSummaryDepositsReportType.Remaining, ReportAccountingType.Final, pPrevDayEnd.No, out decimal prevDepositsRemainingTotal);
                decimal prevRemDepositsTotal = 0;
                decimal depositsPaymentsTotal = 0;
                List<int> ids = new List<int>();
                for (int i = 0; i < remainingDeposits.Count; i++)
                {
                    bool foundDeposit = false;
                    // Only remaining deposits whose Tag is an integer are examined in this pass.
                    if (remainingDeposits[i].Tag.IsInt())
                    {
                        
                        for (int j = 0; j < prevRemainingDeposits.Count; j++)
                        {
                            if (remainingDeposits[i].Tag == prevRemainingDeposits[j].Tag)
                            {
                                if (!string.IsNullOrEmpty(remainingDeposits[i].Amount))
                                {
                                    // Removing commas and minus signs parses the magnitude. For
                                    // example, "-1,250.00" is read as 1250.00.
                                    decimal val1 = Convert.ToDecimal(remainingDeposits[i].Amount.Replace(",", "").Replace("-", ""));
                                    decimal val2 = Convert.ToDecimal(prevRemainingDeposits[j].Amount.Replace(",", "").Replace("-", ""));
                                }
                                foundDeposit = true;
                            }
                        }
                        if(!foundDeposit)
                        {
                            // A deposit absent from the previous day end is new. Its magnitude is
                            // subtracted from prevRemDepositsTotal, and its refund and
                            // cancellation fee are added to depositsPaymentsTotal.
                            ids.Add(Convert.ToInt32(remainingDeposits[i].Tag));
                            if (!string.IsNullOrEmpty(remainingDeposits[i].Amount))
                            {
                                prevRemDepositsTotal -= Convert.ToDecimal(remainingDeposits[i].Amount.Replace(",", "").Replace("-", ""));
                            }
                            if (!string.IsNullOrEmpty(remainingDeposits[i].RefundAmount))
                            {
                                depositsPaymentsTotal += Convert.ToDecimal(remainingDeposits[i].RefundAmount.Replace(",", ""));
                            }
                            if (!string.IsNullOrEmpty(remainingDeposits[i].CancellationFee))
                            {
                                depositsPaymentsTotal += Convert.ToDecimal(remainingDeposits[i].CancellationFee.Replace(",", ""));
                            }
                        }
                    }
                }
                // Exact comparison, without rounding or Compare. For example, one new deposit of
                // 300 gives -300, which must equal Payments.Key of the deposit movements.
                if(prevRemDepositsTotal != (depositLedgerMovements.Payments.Key ))
                {
                    return false;
                }
                // A second pass finds deposits that were remaining at the previous day end but are
                // no longer remaining. Each one's magnitude is subtracted from
                // depositsPaymentsTotal, and its refund and cancellation fee are added.
                for (int k = 0; k < prevRemainingDeposits.Count; k++)
                {
                    bool foundDeposit = false;
                    for (int m = 0; m < remainingDeposits.Count; m++)
                    {
                        if (remainingDeposits[m].Tag == prevRemainingDeposits[k].Tag)
                        {
                            foundDeposit = true;
                        }
                    }
                    if (!foundDeposit)
                    {
                        ids.Add(Convert.ToInt32(prevRemainingDeposits[k].Tag));
                        if (!string.IsNullOrEmpty(prevRemainingDeposits[k].Amount))
                        {
                            depositsPaymentsTotal -= Convert.ToDecimal(prevRemainingDeposits[k].Amount.Replace(",", "").Replace("-", ""));
                        }
                        if (!string.IsNullOrEmpty(prevRemainingDeposits[k].RefundAmount))
                        {
                            depositsPaymentsTotal += Convert.ToDecimal(prevRemainingDeposits[k].RefundAmount.Replace(",", ""));
                        }
                        if (!string.IsNullOrEmpty(prevRemainingDeposits[k].CancellationFee))
                        {
                            depositsPaymentsTotal += Convert.ToDecimal(prevRemainingDeposits[k].CancellationFee.Replace(",", ""));
                        }
                    }
                }
                // Reaching here means the remaining total did not match, so the day end fails even
                // though the payments check passed.
                return false;
            }
            #endregion

            // check InHouse balance
            guestLedgerReportData = GarletorMonthEnds.GetGuestLedgerReportData(pDayEnd.No, pDayEnd.Date, pPrevDayEnd.No, pPrevDayEnd.Date, out DayEndAnalysisClass.LedgerMovements guestLedgerMovements);
            // The in-house opening follows the same seed-or-compare rule, but at one decimal
            // instead of the two used for deposits and debtors.
            if (pDayEnd.No == startDayEnd)
            {
                inHouseLedgerOpening = guestLedgerReportData.InHouseLedgerOpening;
            }
            else if (!Compare(Math.Round(guestLedgerReportData.InHouseLedgerOpening,1, MidpointRounding.AwayFromZero), Math.Round(inHouseLedgerOpening,1, MidpointRounding.AwayFromZero)))
            {
                return false;
            }
            // The in-house closing is carried forward before the debtor checks run, so it is
            // already updated if a later check fails.
            inHouseLedgerOpening = inHouseLedgerOpening + guestLedgerMovements.Movement;

            //Debtors Balance check
            debtorLedgerReportData = GarletorMonthEnds.GetDebtorLedgerReportData(pDayEnd.No, pDayEnd.Date, pPrevDayEnd.No, pPrevDayEnd.Date, out DayEndAnalysisClass.LedgerMovements debtorLedgerMovements);
            // The debtor opening is seeded on the start day end and otherwise compared at two
            // decimals.
            if (pDayEnd.No == startDayEnd)
            {
                debtorLedgerOpening = debtorLedgerReportData.DebtorLedgerOpening;
            }
            else if (!Compare(Math.Round(debtorLedgerReportData.DebtorLedgerOpening,2, MidpointRounding.AwayFromZero), Math.Round(debtorLedgerOpening,2, MidpointRounding.AwayFromZero)))
            {
                return false;
            }

            debtorLedgerOpening = debtorLedgerOpening + debtorLedgerMovements.Movement;

            //Check In-house and Debtors balance
            if (!Compare(Math.Round(debtorLedgerMovements.TransfToDebtors.Key,2, MidpointRounding.AwayFromZero), Math.Round(-1 * guestLedgerMovements.TransfToDebtors.Value,2, MidpointRounding.AwayFromZero)))
            {
                return false;
            }

            // Together with the check above, this cross-checks transfers between the two ledgers.
            // The debtor key is checked against the negated in-house value, and here the debtor
            // value against the negated in-house key. An amount leaving one ledger must therefore
            // enter the other with the opposite sign.
            if (!Compare(Math.Round(debtorLedgerMovements.TransfToDebtors.Value,2, MidpointRounding.AwayFromZero), Math.Round(-1 * guestLedgerMovements.TransfToDebtors.Key,2, MidpointRounding.AwayFromZero)))
            {
                return false;
            }

            // Day-end sales must equal the sum of the keys and values of both the in-house and
            // debtor sales movements, at two decimals. For example, 600 + 100 + 250 + 50 requires
            // a TotalSales of 1000.
            if (!Compare(Math.Round(pDayEnd.TotalSales,2, MidpointRounding.AwayFromZero), Math.Round(guestLedgerMovements.Sales.Key + guestLedgerMovements.Sales.Value + debtorLedgerMovements.Sales.Key + debtorLedgerMovements.Sales.Value,2, MidpointRounding.AwayFromZero)))
            {
                return false;
            }
            // Expenses are checked the same way against TotalExpenses.
            if (!Compare(Math.Round(pDayEnd.TotalExpenses,2, MidpointRounding.AwayFromZero), Math.Round(guestLedgerMovements.Expenses.Key + guestLedgerMovements.Expenses.Value + debtorLedgerMovements.Expenses.Key + debtorLedgerMovements.Expenses.Value,2, MidpointRounding.AwayFromZero)))
            {
                return false;
            }

            

            // Runs the trial balance from this day end's summary and the three ledger movements,
            // and reports through isInBalance whether it balances.
            TrailBalanceReport(reportdata,pDayEnd.No, ReportAccountingType.Final, depositLedgerMovements.Movement, guestLedgerMovements.Movement, debtorLedgerMovements.Movement, out bool isInBalance);
            // An unbalanced trial balance always ends in false; the steps inside only narrow down
            // where the difference lies.
            if (!isInBalance)
            {
                // Debtor transactions are compared over the earlier window, from the pre-previous
                // day end to the previous one.
                if (!CompareDebtorReports(debtorLedgerReportData.Transactions, pPrePrevDayEnd.Date, pPrePrevDayEnd.No, pPrevDayEnd.Date, pPrevDayEnd.No))
                {
                    return false;
                }
                // .Result waits on the in-house comparison so that this method can stay
                // synchronous. It covers the window from the previous day end to the current one.
                if (!CompareInhouseReports(guestLedgerReportData.Transactions, pPrevDayEnd.Date, pPrevDayEnd.No, pDayEnd.Date, pDayEnd.No).Result)
                {
                    return false;
                }
                // Here the day-end total is compared with the negated sum of the movements. On a
                // mismatch, the summary's transactions are run through the debtor comparison
                // between its previous and current close dates before failing.
                if (!Compare(pDayEnd.DayEndTotal, -1 * (depositLedgerMovements.Movement + guestLedgerMovements.Movement + debtorLedgerMovements.Movement)))
                {
                    CompareDebtorReports(reportdata.Transactions, reportdata.Balances.PrevCloseDate, pPrevDayEnd.No, reportdata.Balances.CloseDate, pDayEnd.No);
                    return false;
                }
                // The un-negated sum is compared as well, and the day end still fails.
                Compare(pDayEnd.DayEndTotal, depositLedgerMovements.Movement + guestLedgerMovements.Movement + debtorLedgerMovements.Movement);
                return false;
            }
            // With the trial balance in balance, the day-end total must equal the plain sum of the
            // three movements. For example, movements of -100, 250 and 50 require a DayEndTotal of
            // 200.
            if (!Compare(pDayEnd.DayEndTotal,  depositLedgerMovements.Movement + guestLedgerMovements.Movement + debtorLedgerMovements.Movement))
            {
                return false;
            }
            // True means every check passed, and the ref openings now hold this day end's
            // closings.
            return true;
        }
        #endregion
    }
}
