/*
 * Checks day-end accounting reports for consistency by reconciling balance changes between two
 * reconciliations against the ledger movement found in a list of transactions. The in-house and
 * debtor checks follow the same five passes: accounts, then guests keyed by contact and
 * reservation, each matched in both directions, then transactions whose account or guest is in
 * neither report. Any difference beyond the 0.2 tolerance of Compare ends a check with false.
 * VerifyDayEndSummary walks the listed day ends and carries a running closing balance from one to
 * the next. TrailBalanceReport loads summary data and ledger totals together before handing them
 * to the report builder.
 */
using Infrastructure.Common.Enums;
using Infrastructure.Common.Structs;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using static BelraBex.SdhDebtors;

namespace BelraBex
{
    public partial class DayEndAnalysisClass
    {
        /// <summary>
        /// Returns true only when every in-house balance change between the earlier (PrePrev) and
        /// later (Prev) reconciliation matches the ledger movement that getGuestLedgermovement
        /// computes from pTrans for the same window. It returns false at the first mismatch, so
        /// later passes run only if the earlier ones pass.
        /// </summary>
        private static async Task<bool> CompareInhouseReports(List<AccountingTransStruct> pTrans, DateTime pPrePrevReconDate, int pPrePrevReconID, DateTime pPrevReconDate, int pPrevReconID)
        {
            // The two GetReportData calls are awaited one after the other, so the reports load in
            // sequence.
            AccountingReconStruct lPrevData = await InHouseClosingBalance.GetReportData(pPrevReconID);
            AccountingReconStruct lPrePrevData = await InHouseClosingBalance.GetReportData(pPrePrevReconID);
            // Shared by all passes as the out target of the movement call; the last pass resets it
            // for each transaction.
            decimal lMov = 0;

            // First pass, over accounts in the later report. An account missing from the earlier
            // report counts as an earlier balance of zero, so its whole later balance must be
            // explained by movement.
            for (int lX = 0; lX < lPrevData.Accounts.Count; lX++)
            {
                // Stays 0 when the inner search finds no account with the same AccountID.
                decimal pPrePrevBal = 0;
                for (int lY = 0; lY < lPrePrevData.Accounts.Count; lY++)
                    if (lPrevData.Accounts[lX].AccountID == lPrePrevData.Accounts[lY].AccountID)
                    {
                        pPrePrevBal = lPrePrevData.Accounts[lY].Balance;
                        break;
                    }
                decimal lDeposits;

                // Always passes both recon dates and the later recon ID. Only the entity filter
                // changes between calls: an AccountID here, or -1 with a reservation and contact
                // in the guest passes. The deposits output is not read.
                getGuestLedgermovement(pTrans, pPrePrevReconDate, pPrevReconDate, pPrevReconID, out lMov, out lDeposits, lPrevData.Accounts[lX].AccountID);
                // Either sign of the movement is accepted, so the ledger's sign convention does
                // not matter. Example: later 150, earlier 100, difference 50; a movement of -50.1
                // fails the first test, but 50 against 50.1 differs by 0.1 and passes the second.
                if (!Compare(lPrevData.Accounts[lX].Balance - pPrePrevBal, lMov))
                    if (!Compare(lPrevData.Accounts[lX].Balance - pPrePrevBal, lMov * -1))
                        return false;
            }

            // Second pass, over accounts in the earlier report with the difference reversed.
            // Because both signs are accepted, accounts present in both reports get the same
            // result as in the first pass. The new case is an account that is only in the earlier
            // report: its full earlier balance, set against zero, must match the movement.
            for (int lY = 0; lY < lPrePrevData.Accounts.Count; lY++)
            {
                decimal pPrevBal = 0;
                for (int lX = 0; lX < lPrevData.Accounts.Count; lX++)
                    if (lPrevData.Accounts[lX].AccountID == lPrePrevData.Accounts[lY].AccountID)
                    {
                        pPrevBal = lPrevData.Accounts[lX].Balance;
                        break;
                    }
                decimal lDeposits;

                getGuestLedgermovement(pTrans, pPrePrevReconDate, pPrevReconDate, pPrevReconID, out lMov, out lDeposits, lPrePrevData.Accounts[lY].AccountID);

                if (!Compare(lPrePrevData.Accounts[lY].Balance - pPrevBal, lMov))
                    if (!Compare(lPrePrevData.Accounts[lY].Balance - pPrevBal, lMov * -1))
                        return false;
            }

            // Third pass, the guest version of the first. A guest matches only when both ContactID
            // and ReservationID are equal, so the same contact on another reservation is a
            // separate entry.
            for (int lX = 0; lX < lPrevData.Guests.Count; lX++)
            {
                decimal lPrePrevBal = 0;
                for (int lY = 0; lY < lPrePrevData.Guests.Count; lY++)
                    if (lPrevData.Guests[lX].ContactID == lPrePrevData.Guests[lY].ContactID && lPrevData.Guests[lX].ReservationID == lPrePrevData.Guests[lY].ReservationID)
                    {
                        lPrePrevBal = lPrePrevData.Guests[lY].Balance;
                        break;
                    }
                int lContactID;
                decimal lDeposits;

                // lContactID is assigned inside the argument list and only passes the contact ID
                // on. AccountID -1 selects the reservation/contact form of the movement query.
                getGuestLedgermovement(pTrans, pPrePrevReconDate, pPrevReconDate, pPrevReconID, out lMov, out lDeposits, -1, lPrevData.Guests[lX].ReservationID, lContactID = lPrevData.Guests[lX].ContactID);
                if (!Compare(lPrevData.Guests[lX].Balance - lPrePrevBal, lMov))
                    if (!Compare(lPrevData.Guests[lX].Balance - lPrePrevBal, lMov * -1))
                        return false;
            }

            // Fourth pass, guests from the earlier report. Its role matches the second pass: it
            // catches guests who have dropped out of the later report.
            for (int lY = 0; lY < lPrePrevData.Guests.Count; lY++)
            {
                decimal lPrevBal = 0;
                for (int lX = 0; lX < lPrevData.Guests.Count; lX++)
                    if (lPrevData.Guests[lX].ContactID == lPrePrevData.Guests[lY].ContactID && lPrevData.Guests[lX].ReservationID == lPrePrevData.Guests[lY].ReservationID)
                    {
                        lPrevBal = lPrevData.Guests[lX].Balance;
                        break;
                    }
                int lContactID;
                decimal lDeposits;

                getGuestLedgermovement(pTrans, pPrePrevReconDate, pPrevReconDate, pPrevReconID, out lMov, out lDeposits, -1, lPrePrevData.Guests[lY].ReservationID, lContactID = lPrePrevData.Guests[lY].ContactID);

                if (!Compare(lPrePrevData.Guests[lY].Balance - lPrevBal, lMov))
                    if (!Compare(lPrePrevData.Guests[lY].Balance - lPrevBal, lMov * -1))
                    {
                        return false;
                    }
            }

            // Final pass, over transactions whose account or guest is in neither report. Such a
            // transaction cannot be balanced against any report line, so its entity's movement
            // over the window must be exactly zero. No tolerance is applied here.
            for (int lX = 0; lX < pTrans.Count; lX++)
            {
                bool lFound = false;
                // Reset for each transaction. Without it, a movement left over from an unmatched
                // entity, or from the guest passes, would make transactions of matched entities
                // fail the final check.
                lMov = 0;
                // A positive AccountID takes priority. The reservation branch is reached only when
                // AccountID is zero or negative. A transaction with neither positive keeps lMov at
                // 0 and passes.
                if (pTrans[lX].AccountID > 0)
                {
                    for (int lY = 0; lY < lPrevData.Accounts.Count; lY++)
                        if (lPrevData.Accounts[lY].AccountID == pTrans[lX].AccountID)
                        {
                            lFound = true;
                            break;
                        }

                    // The earlier report is searched only when the later report had no match.
                    if (!lFound)
                        for (int lY = 0; lY < lPrePrevData.Accounts.Count; lY++)
                            if (lPrePrevData.Accounts[lY].AccountID == pTrans[lX].AccountID)
                            {
                                lFound = true;
                                break;
                            }

                    // The movement is computed for the whole account, not this one transaction. An
                    // unmatched account with several transactions is recomputed for each of them
                    // with the same result.
                    if (!lFound)
                    {
                        decimal lDeposits;
                        getGuestLedgermovement(pTrans, pPrePrevReconDate, pPrevReconDate, pPrevReconID, out lMov, out lDeposits, pTrans[lX].AccountID);
                    }
                }
                else if (pTrans[lX].ReservationID > 0)
                {
                    // Guest matching uses the same ContactID plus ReservationID key as the third
                    // and fourth passes.
                    for (int lY = 0; lY < lPrevData.Guests.Count; lY++)
                        if (lPrevData.Guests[lY].ContactID == pTrans[lX].ContactID && lPrevData.Guests[lY].ReservationID == pTrans[lX].ReservationID)
                        {
                            lFound = true;
                            break;
                        }

                    if (!lFound)
                        for (int lY = 0; lY < lPrePrevData.Guests.Count; lY++)
                            if (lPrePrevData.Guests[lY].ContactID == pTrans[lX].ContactID && lPrePrevData.Guests[lY].ReservationID == pTrans[lX].ReservationID)
                            {
                                lFound = true;
                                break;
                            }

                    if (!lFound)
                    {
                        int lContactID;
                        decimal lDeposits;

                        getGuestLedgermovement(pTrans, pPrePrevReconDate, pPrevReconDate, pPrevReconID, out lMov, out lDeposits, -1, pTrans[lX].ReservationID, lContactID = pTrans[lX].ContactID);
                    }
                }

                // Any nonzero movement fails, even 0.01, unlike the 0.2 tolerance used for
                // balances.
                if (lMov != 0)
                    return false;
            }

            // Reached only when all five passes found no mismatch, including when both reports and
            // pTrans are empty.
            return true;
        }

        /// <summary>
        /// Debtor counterpart of CompareInhouseReports with the same five passes and return rules.
        /// It runs synchronously, loads reports by recon ID together with the recon date, and takes
        /// movements from getDebtorsLedgerMovement instead of the guest ledger.
        /// </summary>
        private static bool CompareDebtorReports(List<AccountingTransStruct> pTrans, DateTime pPrePrevReconDate, int pPrePrevReconID, DateTime pPrevReconDate, int pPrevReconID)
        {
            // Unlike the in-house loader, this call receives each recon's date along with its ID.
            AccountingReconStruct lPrevData = DebtorsClosingBalance.GetReportData(pPrevReconID, pPrevReconDate);
            AccountingReconStruct lPrePrevData = DebtorsClosingBalance.GetReportData(pPrePrevReconID, pPrePrevReconDate);
            decimal lMov = 0;

            for (int lX = 0; lX < lPrevData.Accounts.Count; lX++)
            {
                decimal pPrePrevBal = 0;
                for (int lY = 0; lY < lPrePrevData.Accounts.Count; lY++)
                    if (lPrevData.Accounts[lX].AccountID == lPrePrevData.Accounts[lY].AccountID)
                    {
                        pPrePrevBal = lPrePrevData.Accounts[lY].Balance;
                        break;
                    }
                decimal lDeposits;
                // Same argument pattern as the in-house passes: both dates and the later recon ID,
                // filtered here by account.
                getDebtorsLedgerMovement(pTrans, pPrePrevReconDate, pPrevReconDate, pPrevReconID, out lMov, out lDeposits, lPrevData.Accounts[lX].AccountID);
                if (!Compare(lPrevData.Accounts[lX].Balance - pPrePrevBal, lMov))
                    if (!Compare(lPrevData.Accounts[lX].Balance - pPrePrevBal, lMov * -1))
                        return false;
            }

            // Reverse account pass; as in the in-house check, its new case is an account found
            // only in the earlier report.
            for (int lY = 0; lY < lPrePrevData.Accounts.Count; lY++)
            {
                decimal pPrevBal = 0;
                for (int lX = 0; lX < lPrevData.Accounts.Count; lX++)
                    if (lPrevData.Accounts[lX].AccountID == lPrePrevData.Accounts[lY].AccountID)
                    {
                        pPrevBal = lPrevData.Accounts[lX].Balance;
                        break;
                    }
                decimal lDeposits;
                getDebtorsLedgerMovement(pTrans, pPrePrevReconDate, pPrevReconDate, pPrevReconID, out lMov, out lDeposits, lPrePrevData.Accounts[lY].AccountID);

                if (!Compare(lPrePrevData.Accounts[lY].Balance - pPrevBal, lMov))
                    if (!Compare(lPrePrevData.Accounts[lY].Balance - pPrevBal, lMov * -1))
                        return false;
            }

            // Guest passes match on both ContactID and ReservationID, the same as in the in-house
            // check.
            for (int lX = 0; lX < lPrevData.Guests.Count; lX++)
            {
                decimal lPrePrevBal = 0;
                for (int lY = 0; lY < lPrePrevData.Guests.Count; lY++)
                    if (lPrevData.Guests[lX].ContactID == lPrePrevData.Guests[lY].ContactID && lPrevData.Guests[lX].ReservationID == lPrePrevData.Guests[lY].ReservationID)
                    {
                        lPrePrevBal = lPrePrevData.Guests[lY].Balance;
                        break;
                    }
                int lContactID;
                decimal lDeposits;

                getDebtorsLedgerMovement(pTrans, pPrePrevReconDate, pPrevReconDate, pPrevReconID, out lMov, out lDeposits, -1, lPrevData.Guests[lX].ReservationID, lContactID = lPrevData.Guests[lX].ContactID);

                if (!Compare(lPrevData.Guests[lX].Balance - lPrePrevBal, lMov))
                    if (!Compare(lPrevData.Guests[lX].Balance - lPrePrevBal, lMov * -1))
                        return false;
            }

            // Reverse guest pass, for guests that appear only in the earlier debtor report.
            for (int lY = 0; lY < lPrePrevData.Guests.Count; lY++)
            {
                decimal lPrevBal = 0;
                for (int lX = 0; lX < lPrevData.Guests.Count; lX++)
                    if (lPrevData.Guests[lX].ContactID == lPrePrevData.Guests[lY].ContactID && lPrevData.Guests[lX].ReservationID == lPrePrevData.Guests[lY].ReservationID)
                    {
                        lPrevBal = lPrevData.Guests[lX].Balance;
                        break;
                    }
                int lContactID;
                decimal lDeposits;

                getDebtorsLedgerMovement(pTrans, pPrePrevReconDate, pPrevReconDate, pPrevReconID, out lMov, out lDeposits, -1, lPrePrevData.Guests[lY].ReservationID, lContactID = lPrePrevData.Guests[lY].ContactID);

                if (!Compare(lPrePrevData.Guests[lY].Balance - lPrevBal, lMov))
                    if (!Compare(lPrePrevData.Guests[lY].Balance - lPrevBal, lMov * -1))
                    {
                        return false;
                    }
            }

            // Transactions whose account or guest is in neither debtor report must have zero
            // movement for their entity.
            for (int lX = 0; lX < pTrans.Count; lX++)
            {
                bool lFound = false;
                // Reset for each transaction so only unmatched entities can produce a nonzero
                // value.
                lMov = 0;
                if (pTrans[lX].AccountID > 0)
                {
                    for (int lY = 0; lY < lPrevData.Accounts.Count; lY++)
                        if (lPrevData.Accounts[lY].AccountID == pTrans[lX].AccountID)
                        {
                            lFound = true;
                            break;
                        }

                    if (!lFound)
                        for (int lY = 0; lY < lPrePrevData.Accounts.Count; lY++)
                            if (lPrePrevData.Accounts[lY].AccountID == pTrans[lX].AccountID)
                            {
                                lFound = true;
                                break;
                            }

                    if (!lFound)
                    {
                        decimal lDeposits;
                        getDebtorsLedgerMovement(pTrans, pPrePrevReconDate, pPrevReconDate, pPrevReconID, out lMov, out lDeposits, pTrans[lX].AccountID);
                    }
                }
                else if (pTrans[lX].ReservationID > 0)
                {
                    for (int lY = 0; lY < lPrevData.Guests.Count; lY++)
                        if (lPrevData.Guests[lY].ContactID == pTrans[lX].ContactID && lPrevData.Guests[lY].ReservationID == pTrans[lX].ReservationID)
                        {
                            lFound = true;
                            break;
                        }

                    if (!lFound)
                        for (int lY = 0; lY < lPrePrevData.Guests.Count; lY++)
                            if (lPrePrevData.Guests[lY].ContactID == pTrans[lX].ContactID && lPrePrevData.Guests[lY].ReservationID == pTrans[lX].ReservationID)
                            {
                                lFound = true;
                                break;
                            }

                    if (!lFound)
                    {
                        int lContactID;
                        decimal lDeposits;

                        getDebtorsLedgerMovement(pTrans, pPrePrevReconDate, pPrevReconDate, pPrevReconID, out lMov, out lDeposits, -1, pTrans[lX].ReservationID, lContactID = pTrans[lX].ContactID);
                    }
                }

                // Exact zero is required here, with no tolerance.
                if (lMov != 0)
                    return false;
            }

            return true;
        }

        /// <summary>
        /// Throws NotImplementedException for any accounting type other than Inhouse or Debtors.
        /// The check happens after the day-end list has already been fetched.
        /// </summary>
        public static async Task VerifyDayEndSummary(ReportAccountingType pReportAccountingType)
        {
            ReportAccountingType pMode;

            // Day ends are handled in the order this list returns them, and the running balance
            // depends on that order.
            List<DayEndModel> days = await GarletorMonthEnds.ListDayEnds();

            switch (pReportAccountingType)
            {
                case ReportAccountingType.Inhouse:
                    pMode = ReportAccountingType.Inhouse;
                    break;
                case ReportAccountingType.Debtors:
                    pMode = ReportAccountingType.Debtors;
                    break;
                default:
                    throw new NotImplementedException();
            }

            // Running closing balance carried from one day end to the next. It starts at zero, so
            // a first day end with a nonzero opening balance stops the loop at once.
            decimal PrevClosingBalance = 0;

            foreach (DayEndModel de in days)
            {
                // Both the summary data and the printed model are built for each day end. Balances
                // come from reportData and movement totals from model.
                AccountingExportStruct reportData = GarletorMonthEnds.GetAcountingSummaryData(pMode, de.No);
                AccountingSummaryExportModel model = AccountingSummaryExportPrintReport(reportData, de.No, pMode, true);

                // A zero opening balance resets the running balance to zero, which treats that day
                // end as a fresh start instead of a mismatch.
                if (reportData.Balances.OpeningBalance == 0)
                    PrevClosingBalance = reportData.Balances.OpeningBalance;

                // Stops at the first day end whose opening balance is more than 0.2 away from the
                // carried closing balance.
                if (!Compare(PrevClosingBalance, reportData.Balances.OpeningBalance))
                    break;

                // Adds all five movement totals as they are, so payment and other totals must
                // already carry their own signs. Example: running 1000 plus revenue 200 and
                // payments -150, other totals zero, gives 1050.
                PrevClosingBalance += model.Totals.RevenueTotal + model.Totals.DepositsTotal + model.Totals.PaymentsTotal + model.Totals.PaymentsMadeTotal + model.Totals.OtherTotal;

                // Stops when the computed closing balance is more than 0.2 away from the reported
                // closing balance.
                if (!Compare(PrevClosingBalance, reportData.Balances.ClosingBalance))
                    break;
            }
        }

        /// <summary>
        /// True when the two values differ by at most 0.2 either way, with both limits inclusive.
        /// Example: 10.00 against 10.20 gives -0.20, which is not below -0.2, so true; 10.00
        /// against 10.21 gives -0.21, so false.
        /// </summary>
        private static bool Compare(decimal pVal1, decimal pVal2)
        {
            if (pVal1 - pVal2 > 0.2m)
                return false;

            if (pVal1 - pVal2 < -0.2m)
                return false;

            return true;
        }

        /// <summary>
        /// Convenience overload that throws away the loaded summary data.
        /// </summary>
        public static TrailBalanceModel TrailBalanceReport(int pReconID, ReportAccountingType AccountingType)
        {
            AccountingExportStruct reportData;
            return TrailBalanceReport(pReconID, AccountingType, out reportData);
        }
        /// <summary>
        /// Runs the summary load on the thread pool while the ledger totals are read on the calling
        /// thread, then combines both.
        /// </summary>
        public static TrailBalanceModel TrailBalanceReport(int pReconID, ReportAccountingType AccountingType, out AccountingExportStruct reportdata)
        {
            // Started before GetLedgerMovements so the two reads can overlap.
            var ret = Task.Run(() => GarletorMonthEnds.GetAcountingSummaryData(AccountingType, pReconID));
            decimal movementsum;
            decimal depositsum;
            decimal paymentsum;
            // Fills the movement, deposit and payment sums that are passed to the report builder
            // below.
            GarletorMonthEnds.GetLedgerMovements(pReconID, out movementsum, out depositsum, out paymentsum);
            // Blocks until the summary load finishes. If that load faulted, Wait throws an
            // AggregateException before reportdata is assigned.
            ret.Wait();

            reportdata = ret.Result;
            bool pAVErr;
            // The builder's pAVErr flag is not returned to callers of this overload.
            return TrailBalanceReport(reportdata, pReconID, AccountingType, movementsum, depositsum, paymentsum, out pAVErr);
        }
    }
}
