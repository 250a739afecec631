/*
 * Works out day-end ledger movements by summing amount and tax over a list of accounting
 * transactions for one reconciliation, once for the guest ledger and once for the debtors ledger.
 * Each ledger method walks the list once, can narrow it by account, reservation or contact, and
 * sorts each transaction with predicate helpers such as TransIsDebtor, TransIsInHouse and
 * CheckPayment. The first branch that matches adds a signed amount and tax to the out totals and
 * then moves on with continue, so the order of the checks decides which rule wins. A public trial
 * balance overload supplies an empty export struct and hands off to its ref overload.
 */
using System;
using System.Collections.Generic;
using Infrastructure.Common.Structs;
using System.Xml.Serialization;
using System.Data.SqlClient;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json;
using AutoMapper;
using Infrastructure.Common.Enums;

namespace BelraBex
{
    public partial class DayEndAnalysisClass
    {

        /// <summary>
        /// Returns the guest ledger movement for reconciliation pReconID as total and totalTax. The
        /// filter parameters default to -1, and a filter counts only when its value is above zero.
        /// A transaction that matches no branch adds nothing.
        /// </summary>
        private static void getGuestLedgermovement(List<AccountingTransStruct> pTrans, DateTime pPrevReconDate, DateTime pReconDate, int pReconID, out decimal total, out decimal totalTax, int pAccountID = -1, int pResID = -1, int pContactID =-1)
        {
            // The out values start at zero, so an empty list or one with every transaction skipped
            // gives 0 and 0.
            total = 0;
            totalTax = 0;

            for (int tra = 0; tra < pTrans.Count; tra++)
            {
                // Passing 0 or a negative value leaves this filter off, the same as the default.
                if (pAccountID > 0)
                {
                    if (pAccountID != pTrans[tra].AccountID)
                        continue;
                }

                if (pResID > 0)
                {
                    if (pResID != pTrans[tra].ReservationID)
                        continue;
                }

                if (pContactID > 0)
                {
                    if (pContactID != pTrans[tra].ContactID)
                        continue;
                }

                // Deposits received are left out of the guest ledger entirely.
                if (TransIsDepositReceived(pTrans[tra], pReconID))
                    continue;

                //Ignore CityLedger adjustments - They need net off
                if (TransIsDebtor(pTrans[tra], true, pReconID))
                {
                    // Debtor transactions stay out unless refundInHouseToAR or
                    // RefundedToGuestLedger ties them back to the guest ledger.
                    if (!refundInHouseToAR(pTrans, pTrans[tra], pReconID, pPrevReconDate, pReconDate) && !RefundedToGuestLedger(pTrans, pTrans[tra], pReconID))
                        continue;
                }

                //Refund process - outstandingitems
                if (pTrans[tra].RefundID > 0)
                {
                    // Transactions that carry a RefundID pass the same test as debtor transactions
                    // before any later branch can count them.
                    if (!refundInHouseToAR(pTrans, pTrans[tra], pReconID, pPrevReconDate, pReconDate) && !RefundedToGuestLedger(pTrans, pTrans[tra], pReconID))
                        continue;
                }
                // Items from the deposits ledger are skipped unless TransIsDebtor with the false
                // flag also holds for them.
                if (IsFromDepositsLedger(pTrans, pTrans[tra], pReconID) && !TransIsDebtor(pTrans[tra], false, pReconID))
                    continue;

                // A transfer to debtors takes money out of the guest ledger, so here the amount
                // and tax are normally added with their sign reversed.
                if (transTransfToDebtorsAR(pTrans, pTrans[tra], pReconID, pPrevReconDate, pReconDate))
                {
                    decimal tranAmount = pTrans[tra].Amount;
                    if (pTrans[tra].PaymentTypeID > 0)
                    {
                        // Refunds are netted toward zero. Both RefundedAmount and
                        // RefundedNowAmount are taken off a positive amount and added to a
                        // negative one. Example: Amount 100, RefundedAmount 20, RefundedNowAmount
                        // 5 gives 75, and the else branch at the end then takes 75 off total.
                        if (pTrans[tra].RefundedAmount > 0)
                        {
                            if (tranAmount > 0)
                                tranAmount -= (pTrans[tra].RefundedAmount + pTrans[tra].RefundedNowAmount);
                            else
                                tranAmount += (pTrans[tra].RefundedAmount + pTrans[tra].RefundedNowAmount);
                        }
                    }

                    if (refundInHouseToAR(pTrans, pTrans[tra], pReconID, pPrevReconDate, pReconDate))
                    {
                        // True when Amount is nonzero, OrigTranAmount is nonzero and Amount is
                        // larger in size than -OrigTranAmount, or when the row is a levy. Example:
                        // Amount 100 with OrigTranAmount -60 gives 100 > 60, so the negated refund
                        // amount replaces the netted figure. The result is then added as it stands
                        // and not reversed again.
                        if ((pTrans[tra].Amount > 0 && ((pTrans[tra].OrigTranAmount != 0) && pTrans[tra].Amount > (-1 * pTrans[tra].OrigTranAmount))) ||
                            (pTrans[tra].Amount < 0 && ((pTrans[tra].OrigTranAmount != 0) && pTrans[tra].Amount < (-1 * pTrans[tra].OrigTranAmount))) ||
                            pTrans[tra].LevySourceTranID > 0)

                            tranAmount = (-1) * GetRefundAmount(pTrans, pTrans[tra]);
                        total = total + tranAmount;
                    }
                    else
                        total = total + ((-1) * tranAmount);
                    // Tax is reversed in both sub-cases, even when the refund amount replaced the
                    // amount above.
                    totalTax = totalTax + ((-1) * pTrans[tra].TaxAmount);

                    continue;
                }

                // In-house sales, and in-house expenses below, add their amount and tax as they
                // stand.
                if (transIsSales(pTrans[tra]) && TransIsInHouse(pTrans[tra], pReconID))
                {
                    total = total + pTrans[tra].Amount;
                    totalTax = totalTax + pTrans[tra].TaxAmount;
                    continue;
                }

                // Sales refunded back to the guest ledger are also added without a sign change.
                if (transIsSales(pTrans[tra]) && RefundedToGuestLedger(pTrans, pTrans[tra], pReconID))
                {
                    total = total + pTrans[tra].Amount;
                    totalTax = totalTax + pTrans[tra].TaxAmount;
                    continue;
                }

                if (isExpenses(pTrans[tra]) && TransIsInHouse(pTrans[tra], pReconID))
                {
                    total = total + pTrans[tra].Amount;
                    totalTax = totalTax + pTrans[tra].TaxAmount;
                    continue;
                }

                // Deposits applied count here only if they are not from the deposits ledger and
                // were not moved to debtors, because those cases are handled above.
                if (TransIsDepositApplied(pTrans, pTrans[tra], pReconID) && !IsFromDepositsLedger(pTrans, pTrans[tra], pReconID) &&
                    !transTransfToDebtorsAR(pTrans, pTrans[tra], pReconID, pPrevReconDate, pReconDate))
                {
                    // Reversals are left out. Rows flagged IsReFund pass only when their payment
                    // type is Refund.
                    if (!pTrans[tra].IsReversal && (pTrans[tra].PaymentTypeID == (int)payment_types_Enum.Refund || !pTrans[tra].IsReFund))
                    {
                        decimal tranAmount = pTrans[tra].Amount;
                        if (pTrans[tra].PaymentTypeID > 0)
                        {
                            if (pTrans[tra].RefundedAmount > 0)
                            {
                                if (tranAmount > 0)
                                    tranAmount -= (pTrans[tra].RefundedAmount + pTrans[tra].RefundedNowAmount);
                                else
                                    tranAmount += (pTrans[tra].RefundedAmount + pTrans[tra].RefundedNowAmount);
                            }
                        }

                        total = total + tranAmount;
                        totalTax = totalTax + pTrans[tra].TaxAmount;
                        continue;
                    }
                }

                // Refunds are counted as they stand. The payment branch below is tried only when
                // the row is not a refund.
                if (TransIsRefund(pTrans[tra], pReconID))
                {
                    total = total + pTrans[tra].Amount;
                    totalTax = totalTax + pTrans[tra].TaxAmount;
                    continue;
                }
                else if (CheckPayment(pTrans, pTrans[tra], false, pReconID, pReconDate, pPrevReconDate))
                {
                    decimal tranAmount = pTrans[tra].Amount;
                    decimal taxAmount = pTrans[tra].TaxAmount;
                    // This netting differs from the one above: it takes off RefundedAmount less
                    // RefundedNowAmount. Example: Amount 100, RefundedAmount 30, RefundedNowAmount
                    // 10 gives 100 - 20 = 80.
                    if (pTrans[tra].PaymentTypeID > 0 && pTrans[tra].RefundedAmount > 0)
                    {
                        decimal refundAmount = pTrans[tra].RefundedAmount;
                        if (pTrans[tra].RefundedNowAmount > 0)
                            refundAmount -= pTrans[tra].RefundedNowAmount;
                        if (tranAmount > 0)
                            tranAmount = tranAmount - refundAmount;
                        else
                            tranAmount = tranAmount + refundAmount;
                    }
                    else if (RefundedToGuestLedger(pTrans, pTrans[tra], pReconID))
                    {
                        // A payment refunded to the guest ledger with no RefundedAmount of its own
                        // has both its amount and tax reversed.
                        tranAmount = (-1) * tranAmount;
                        taxAmount = (-1) * taxAmount;
                    }

                    total = total + tranAmount;
                    totalTax = totalTax + taxAmount;
                    continue;
                }
            }
        }

        /// <summary>
        /// Returns the debtors ledger movement up to reconciliation pReconID. It uses the same
        /// filter rules as the guest ledger method, but it also drops transactions from later
        /// reconciliations.
        /// </summary>
        private static void getDebtorsLedgerMovement(List<AccountingTransStruct> pTrans, DateTime pPrevReconDate, DateTime pReconDate, int pReconID, out decimal total, out decimal totalTax, int pAccountID = -1, int pResID = -1, int pContactID =-1)
        {
            total = 0;
            totalTax = 0;

            for (int tra = 0; tra < pTrans.Count; tra++)
            {
                if (pAccountID > 0)
                {
                    if (pAccountID != pTrans[tra].AccountID)
                        continue;
                }

                if (pResID > 0)
                {
                    if (pResID != pTrans[tra].ReservationID)
                        continue;
                }

                if (pContactID > 0)
                {
                    if (pContactID != pTrans[tra].ContactID)
                        continue;
                }

                // Rows that belong to a later day end than pReconID are not counted yet.
                if (pTrans[tra].ReconID > pReconID)
                    continue;

                if (pTrans[tra].RefundID > 0 ||
                    pTrans[tra].CancellationID > 0 || pTrans[tra].LevySourceTranID > 0)
                {
                    // A levy row is judged by the transaction it was raised from, found by
                    // matching TransactionID to LevySourceTranID. The amounts that are added still
                    // come from the levy row itself.
                    AccountingTransStruct tran = pTrans[tra];
                    if (pTrans[tra].LevySourceTranID > 0)
                        tran = pTrans.Find(T => T.TransactionID == tran.LevySourceTranID);

                    if (tran.RefundID > 0 || tran.CancellationID > 0)
                    {
                        // A refund or cancellation that came from the guest ledger counts only
                        // when it is larger in size than its original, using the same test as the
                        // guest ledger method. In that case the refund amount and the row amount
                        // are both added; otherwise the row is skipped.
                        if (IsFromGuestLedger(pTrans, tran, pReconID, pPrevReconDate, pReconDate))
                        {
                            if ((tran.Amount > 0 && ((tran.OrigTranAmount != 0) && tran.Amount > (-1 * tran.OrigTranAmount))) ||
                                (tran.Amount < 0 && ((tran.OrigTranAmount != 0) && tran.Amount < (-1 * tran.OrigTranAmount))) 
                                )
                            {
                                decimal refAmount = GetRefundAmount(pTrans, pTrans[tra]);
                                total = total + refAmount;
                                total = total + pTrans[tra].Amount;
                                totalTax = totalTax + pTrans[tra].TaxAmount;
                                continue;
                            }
                            continue;
                        }
                        else if (TransIsDepositApplied(pTrans, tran, pReconID) ||
                            (tran.IsReversal && RefundedToDepositLedger(pTrans, tran, pReconID)))
                            continue;
                        else if(pTrans[tra].LevySourceTranID > 0 && !TransIsDebtor(tran, true, pReconID) && (!TransIsDebtor(tran, false, pReconID) || TransIsDepositReceived(tran, pReconID)))
                            continue;


                    }
                }

                // Debtor transactions under the false flag add their amount plus RefundedAmount,
                // which adds back any refund already taken off.
                if (TransIsDebtor(pTrans[tra], false, pReconID))
                {
                    total = total + (pTrans[tra].Amount + pTrans[tra].RefundedAmount);
                    totalTax = totalTax + pTrans[tra].TaxAmount;
                    continue;
                }
                // Three separate cases lead in here: a debtor under the true flag that is not a
                // deposit received; a payment in this day end with a refund that is recorded but
                // not refunded now; and a refund reversal that did not go to the deposit ledger.
                if (TransIsDebtor(pTrans[tra], true, pReconID) && !TransIsDepositReceived(pTrans[tra], pReconID) ||
                    pTrans[tra].PaymentTypeID > 0 && pTrans[tra].ReconID == pReconID && pTrans[tra].RefundedAmount > 0 && pTrans[tra].RefundedNowAmount <= 0 ||
                    pTrans[tra].RefundID > 0 && pTrans[tra].IsReversal && !RefundedToDepositLedger(pTrans, pTrans[tra], pReconID))
                {
                    if ((pTrans[tra].RefundID > 0 || pTrans[tra].CancellationID > 0) && pTrans[tra].IsReversal)
                    {
                        // Reversals whose original transaction reached debtors in a later day end
                        // are left for that day end.
                        if (pTrans[tra].OrigTranDebtorsDayEnd > pReconID)
                            continue;
                    }

                    // The branches go from most specific to least: refund reversals are taken off,
                    // pending refunds take off only RefundedAmount, debtor payments add the plain
                    // amount, and the rest add amount plus RefundedAmount.
                    if (pTrans[tra].IsReversal && pTrans[tra].IsReFund)
                    {
                        total = total - pTrans[tra].Amount;
                    }
                    else if (pTrans[tra].PaymentTypeID > 0 && pTrans[tra].ReconID == pReconID && pTrans[tra].RefundedAmount > 0 && pTrans[tra].RefundedNowAmount <= 0)
                    {
                        total = total - pTrans[tra].RefundedAmount;
                    }
                    else if (pTrans[tra].PaymentTypeID > 0 && TransIsDebtor(pTrans[tra], true, pReconID))
                    {
                        total = total + pTrans[tra].Amount;
                    }
                    else
                    {
                        total = total + (pTrans[tra].Amount + pTrans[tra].RefundedAmount);
                    }

                    totalTax = totalTax + pTrans[tra].TaxAmount;
                    continue;
                }
            }
        }

        /// <summary>
        /// Public entry for trial balance sub-items when the caller has no export struct of its
        /// own.
        /// </summary>
        public static List<TrailBalanceRow> TrailBalancePrintReportSubItems(TrailBalanceRow pItem, int pReconID, ReportAccountingType AccountingType)
        {
            // Passes a new struct by ref, so whatever the overload writes into it is thrown away
            // when this call returns.
            AccountingExportStruct accExpStructNo;
            accExpStructNo = new AccountingExportStruct();
            return TrailBalancePrintReportSubItems(pItem, pReconID, AccountingType, ref accExpStructNo);
        }
    }

}
