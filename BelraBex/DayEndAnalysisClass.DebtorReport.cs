/*
 * Builds the day-end debtor ledger report as a list of display rows in three blocks: amounts
 * transferred from the deposit ledger, from the guest ledger, and to debtors (AR) from the current
 * day-end. Each block sums transaction amounts chosen by Section and other flags, splitting them
 * by sign so that non-negative amounts are credits (CR) and negative ones debits (DR). Grand
 * total, movement and closing balance rows follow the blocks. The same per-block sums are also
 * returned through an out LedgerMovements for callers that need the figures without the rows. The
 * private helpers work out a payment's amount net of refunds that point at it and a refund's
 * amount with levy proportioning; transferredToDebtorsAR decides whether a related payment's
 * refunded-now amount counts toward AR.
 */
using System;
using System.Collections.Generic;
using System.Web;
using System.Linq;
using System.Data.SqlClient;
using Infrastructure.Common.Structs;
using Infrastructure.Common.Enums;

namespace BelraBex
{
    public partial class DayEndAnalysisClass
    {
        /// <summary>
        /// True exactly when the transaction's Section is 7, the same section that
        /// DebtorprintReport sums into the AR block's Payments and Payments Adjustments rows; the
        /// result depends only on pTran.Section.
        /// </summary>
        private static bool isInHousePayment(List<AccountingTransStruct> pTrans, AccountingTransStruct pTran, int pReconID)
        {
            return pTran.Section == 7;
        }

        /// <summary>
        /// Returns the transaction's Amount, enlarged by qualifying refunds that point at it when
        /// the payment belongs to the recon being reported and has a nonzero refunded amount; in
        /// every other case the raw Amount comes back unchanged.
        /// </summary>
        private static decimal getPaymentAmount(List<AccountingTransStruct> pTrans, AccountingTransStruct pTran, int pReconID, DateTime pPrevReconDate, DateTime pReconDate)
        {
            decimal lAmount = pTran.Amount;

            // Both conditions must hold: a payment from another recon, or one with nothing
            // refunded, skips the refund search entirely.
            if ((pTran.RefundedAmount != (decimal)0) && (pTran.ReconID == pReconID))
            {
                // Collects every transaction whose RefundID names this payment; an empty list
                // leaves the amount as it is.
                List<AccountingTransStruct> lRefunds = pTrans.FindAll(T => T.RefundID == pTran.TransactionID);

                for (int i = 0; i < lRefunds.Count; i++)
                {
                    // Only refunds that refundInHouseToAR accepts for this recon and the window
                    // between the previous and current recon dates are folded in.
                    if (refundInHouseToAR(pTrans, lRefunds[i], pReconID, pPrevReconDate, pReconDate))
                    {
                        // The sign test reads the running amount, so each refund pushes the total
                        // further from zero in the payment's own direction: a payment of -100 with
                        // an accepted refund of 30 gives -130, and a payment of 100 with the same
                        // refund gives 130.
                        if (lAmount >= 0)
                            lAmount += lRefunds[i].Amount;
                        else
                            lAmount -= lRefunds[i].Amount;
                    }
                }
            }

            return lAmount;
        }

        /// <summary>
        /// Overload for callers that only need the rows: the movement totals are computed and then
        /// dropped, and pCheckMinReconID is passed as true.
        /// </summary>
        public static DebtorLedgerModel DebtorprintReport(AccountingReconStruct pReportData, int pReconID)
        {
            LedgerMovements l;

            return DebtorprintReport(pReportData, pReconID, out l, true);
        }

        /// <summary>
        /// Emits rows in a fixed order numbered 1 to 30. Rows 2, 7, 16, 25, 27 and 29 are bold
        /// blank spacers. Adjustment rows 5, 12, 14, 21 and 23 are added only when their sum is
        /// nonzero, so when one is missing its number is simply skipped and the later rows are not
        /// renumbered. Throughout, non-negative sums go to CR and negative sums to DR, so DR
        /// figures are negative values.
        /// </summary>
        public static DebtorLedgerModel DebtorprintReport(AccountingReconStruct pReportData, int pReconID, out LedgerMovements pMovement, bool pCheckMinReconID = true)
        {
            try
            {
                // Created before any row is built, so the out parameter is set on every normal
                // return; its fields are filled in block by block below.
                pMovement = new LedgerMovements();
                List<DebtorLedgerRow> lRows = new List<DebtorLedgerRow>(); ;
                DebtorLedgerRow lRow = new DebtorLedgerRow();
                DebtorLedgerLabel lLabels = new DebtorLedgerLabel();
                // A recon ID of -2 is printed as 0; every other value, -1 included, is printed as
                // it is.
                lLabels.GuestLabel = (pReconID == -2 ? 0 : pReconID).ToString();
                // In a .NET custom format the '/' is replaced by the current culture's date
                // separator, so the printed separator follows the culture.
                lLabels.Date = pReportData.ReconDate.ToString("dd/MM/yyyy");

                // Grand totals across the three blocks; each block adds its DR and CR here right
                // after its Total row, and the pair is rounded only once, before the Grand Total
                // row.
                decimal lTotalDR = new decimal();
                decimal lTotalCR = new decimal();

                lRow = new DebtorLedgerRow();
                lRow.Header = "Opening Balance";
                lRow.RowNumber = 1;
                lRow.Description = "Opening Balance";
                lRow.FontBold = true;
                TagStruct lTag = new TagStruct();
                lTag.Description = "Opening Balance";
                lRow.Tag = lTag;
                lRow.Folio = string.Empty;
                lRow.EffectiveDate = string.Empty;
                // Only a strictly positive opening balance goes to CR; zero and negative balances
                // go to DR, so a zero opening prints in the DR column.
                if (pReportData.DebtorLedgerOpening > (decimal)0)
                {
                    lRow.DR = string.Empty;
                    lRow.CR = formatStringForDayEnd(pReportData.DebtorLedgerOpening);
                }
                else
                {
                    lRow.DR = formatStringForDayEnd(pReportData.DebtorLedgerOpening);
                    lRow.CR = string.Empty;
                }
                lRows.Add(lRow);

                lRow = new DebtorLedgerRow();
                lRow.RowNumber = 2;
                lRow.FontBold = true;
                lRows.Add(lRow);

                // Heading of the deposit block; its figures come only from Section 1 transactions.
                lRow = new DebtorLedgerRow();
                lRow.Header = "Transferred from Deposit Ledger";
                lRow.RowNumber = 3;
                lRow.Description = "Transferred from deposit Ledger";
                lTag = new TagStruct();
                lTag.Description = "Transferred from Deposit Ledger";
                lRow.Tag = lTag;
                lRow.FontBold = true;
                lRows.Add(lRow);

                // Block subtotals, reused by all three blocks and reset to zero before the guest
                // and AR blocks so that each block's Total row shows only its own sums.
                decimal lDR = new decimal();
                decimal lCR = new decimal();

                decimal lDepositsApplied = 0;
                decimal lDepositsApplied_Adj = 0;

                // When Transactions is null or empty, every loop in this method is skipped, so all
                // sums stay zero and every unconditional row still appears with zero figures.
                if (pReportData.Transactions != null && pReportData.Transactions.Count > 0)
                {
                    for (int i = 0; i < pReportData.Transactions.Count; i++)
                    {
                        // Section 1 amounts are split by sign: negatives are deposits applied
                        // (DR), and non-negatives are adjustments (CR).
                        if (pReportData.Transactions[i].Section == 1)
                        {
                            decimal lAmount = pReportData.Transactions[i].Amount;
                            if (lAmount >= (decimal)0)
                            {
                                lDepositsApplied_Adj += lAmount;
                            }
                            else
                            {
                                lDepositsApplied += lAmount;
                            }
                        }
                    }
                }

                // Key holds the applied (DR) sum and Value the adjustments (CR) sum; the other
                // movement pairs below keep the same Key = DR, Value = CR order.
                pMovement.DepositsApplied = new KeyValuePair<decimal, decimal>(lDepositsApplied, lDepositsApplied_Adj);

                lRow = new DebtorLedgerRow();
                lRow.RowNumber = 4;
                lRow.Header = "Deposits Applied";
                lRow.Description = "Deposits Applied";
                lTag = new TagStruct();
                lTag.Description = "Deposits Applied";
                lTag.IsReversal = false;
                lTag.DepositsApplied = true;
                lRow.Tag = lTag;
                lRow.Folio = string.Empty;
                lRow.EffectiveDate = string.Empty;
                // Written even when nothing was applied; for example, Section 1 amounts of -200
                // and -50 give -250 here.
                lRow.DR = formatStringForDayEnd(lDepositsApplied);
                lRow.FontBold = false;
                lRows.Add(lRow);

                lDR += lDepositsApplied;

                // Zero amounts add nothing, so this row appears only when the positive Section 1
                // amounts sum to a nonzero value.
                if (lDepositsApplied_Adj != (decimal)0)
                {
                    lRow = new DebtorLedgerRow();
                    lRow.RowNumber = 5;
                    lRow.Header = "Deposits Applied Adjustments";
                    lRow.Description = "Deposits Applied Adjustments";
                    lTag = new TagStruct();
                    lTag.Description = "Deposits Applied Adjustments";
                    lTag.IsReversal = true;
                    lTag.DepositsApplied = true;
                    lRow.FontBold = false;
                    lRow.Tag = lTag;
                    lRow.Folio = string.Empty;
                    lRow.EffectiveDate = string.Empty;
                    lRow.DR = string.Empty;
                    lRow.CR = formatStringForDayEnd(lDepositsApplied_Adj);
                    lRows.Add(lRow);

                    lCR += lDepositsApplied_Adj;
                }
                lDepositsApplied = 0;
                lDepositsApplied_Adj = 0;

                lRow = new DebtorLedgerRow();
                lRow.RowNumber = 6;
                lRow.Header = "Total";
                lRow.Description = "Total";
                lTag = new TagStruct();
                lTag.Description = "Total";
                lRow.Tag = lTag;
                lRow.Folio = string.Empty;
                lRow.EffectiveDate = string.Empty;
                lRow.DR = formatStringForDayEnd(lDR);
                lRow.CR = formatStringForDayEnd(lCR);
                lRow.FontBold = true;
                lRows.Add(lRow);

                // The deposit block's totals join the grand totals before lDR and lCR are cleared
                // for the next block.
                lTotalDR += lDR;
                lTotalCR += lCR;

                lRow = new DebtorLedgerRow();
                lRow.RowNumber = 7;
                lRow.FontBold = true;
                lRows.Add(lRow);

                // Heading of the guest block; each of its four categories looks only at Sections 5
                // and 6.
                lRow = new DebtorLedgerRow();
                lRow.Header = "Transferred from Guest Ledger";
                lRow.RowNumber = 8;
                lRow.Description = "Transferred from Guest Ledger";
                lTag = new TagStruct();
                lTag.Description = "Transferred from Guest Ledger";
                lRow.FontBold = true;
                lRow.Tag = lTag;
                lRows.Add(lRow);

                lDR = new decimal();
                lCR = new decimal();

                decimal lSalesCR = 0;
                decimal lSalesDR = 0;

                if (pReportData.Transactions != null && pReportData.Transactions.Count > 0)
                {
                    for (int i = 0; i < pReportData.Transactions.Count; i++)
                    {
                        // Sales in this block are transactions that transIsSales accepts,
                        // restricted to Sections 5 and 6.
                        if (transIsSales(pReportData.Transactions[i]) && (pReportData.Transactions[i].Section == 5
                                                                       || pReportData.Transactions[i].Section == 6))
                        {
                            decimal lAmount = pReportData.Transactions[i].Amount;
                            if (lAmount >= (decimal)0)
                            {
                                lSalesCR += lAmount;
                            }
                            else
                            {
                                lSalesDR += lAmount;
                            }
                        }
                    }
                }
                lRow = new DebtorLedgerRow();
                lRow.Header = "Sales";
                lRow.RowNumber = 9;
                lRow.Description = "Sales";
                lRow.FontBold = false;
                lTag = new TagStruct();
                lTag.Description = "Sales";
                lTag.IsSalesSection = true;
                lRow.Tag = lTag;
                lRow.Folio = string.Empty;
                lRow.EffectiveDate = string.Empty;
                lRow.DR = formatStringForDayEnd(lSalesDR);
                lRow.CR = formatStringForDayEnd(lSalesCR);
                lRows.Add(lRow);

                lCR += lSalesCR;
                lDR += lSalesDR;

                decimal lExpensesCR = 0;
                decimal lExpensesDR = 0;

                if (pReportData.Transactions != null && pReportData.Transactions.Count > 0)
                {
                    for (int i = 0; i < pReportData.Transactions.Count; i++)
                    {
                        // Expenses use isExpenses with the same section filter; the category tests
                        // run in separate loops, each over the whole list.
                        if (isExpenses(pReportData.Transactions[i]))
                        {
                            if (pReportData.Transactions[i].Section == 5
                                || pReportData.Transactions[i].Section == 6)
                            {
                                decimal lAmount = pReportData.Transactions[i].Amount;

                                if (lAmount >= (decimal)0)
                                    lExpensesCR += lAmount;
                                else
                                    lExpensesDR += lAmount;
                            }
                        }
                    }
                }

                lRow = new DebtorLedgerRow();
                lRow.Header = "Expenses";
                lRow.RowNumber = 10;
                lRow.Description = "Expenses";
                lTag = new TagStruct();
                lTag.Description = "Expenses";
                lTag.IsExpenseSection = true;
                lTag.IsExpense = true;
                lRow.Tag = lTag;
                lRow.FontBold = false;
                lRow.Folio = string.Empty;
                lRow.EffectiveDate = string.Empty;
                lRow.DR = formatStringForDayEnd(lExpensesDR);
                lRow.CR = formatStringForDayEnd(lExpensesCR);
                lRows.Add(lRow);

                lCR += lExpensesCR;
                lDR += lExpensesDR;

                decimal lPaymentsCR = 0;
                decimal lPaymentsDR = 0;

                if (pReportData.Transactions != null && pReportData.Transactions.Count > 0)
                {
                    for (int i = 0; i < pReportData.Transactions.Count; i++)
                    {
                        // Payments here need a positive PaymentTypeID and must not be refunds;
                        // refunds are summed by the next loop instead, so a transaction's IsReFund
                        // flag decides which of these two loops can count it.
                        if (pReportData.Transactions[i].PaymentTypeID > 0 && (!pReportData.Transactions[i].IsReFund))
                        {
                            decimal lAmount = pReportData.Transactions[i].Amount;

                            if (pReportData.Transactions[i].Section == 5 ||
                                pReportData.Transactions[i].Section == 6)
                            {
                                if (lAmount >= (decimal)0)
                                    lPaymentsCR += lAmount;
                                else
                                    lPaymentsDR += lAmount;
                            }
                        }
                    }
                }
                lRow = new DebtorLedgerRow();
                lRow.Header = "Payments";
                lRow.RowNumber = 11;
                lRow.Description = "Payments";
                lTag = new TagStruct();
                lTag.Description = "Payments";
                lRow.FontBold = false;
                lTag.IsReversal = false;
                lRow.Tag = lTag;
                lRow.Folio = string.Empty;
                lRow.EffectiveDate = string.Empty;
                // Only the negative payment sum is shown on this row; the non-negative sum goes to
                // the adjustments row below, and that row appears only when it is nonzero.
                lRow.DR = formatStringForDayEnd(lPaymentsDR);
                lRows.Add(lRow);

                lDR += lPaymentsDR;

                if (lPaymentsCR != (decimal)0)
                {
                    lRow = new DebtorLedgerRow();
                    lRow.RowNumber = 12;
                    lRow.Header = "Payments Adjustments";
                    lRow.Description = "Payments Adjustments";
                    lTag = new TagStruct();
                    lTag.Description = "Payments Adjustments";
                    lRow.FontBold = false;
                    lTag.IsReversal = true;
                    lRow.Tag = lTag;
                    lRow.Folio = string.Empty;
                    lRow.EffectiveDate = string.Empty;
                    lRow.DR = string.Empty;
                    lRow.CR = formatStringForDayEnd(lPaymentsCR);
                    lRows.Add(lRow);

                    lCR += lPaymentsCR;
                }

                decimal lRefundsCR = 0;
                decimal lRefundsDR = 0;

                if (pReportData.Transactions != null && pReportData.Transactions.Count > 0)
                {
                    for (int i = 0; i < pReportData.Transactions.Count; i++)
                    {
                        // Refunds are chosen by IsReFund alone, still restricted to Sections 5 and
                        // 6.
                        if (pReportData.Transactions[i].IsReFund)
                        {
                            decimal lAmount = pReportData.Transactions[i].Amount;
                            if (pReportData.Transactions[i].Section == 5 ||
                                pReportData.Transactions[i].Section == 6)
                            {
                                if (lAmount >= (decimal)0)
                                    lRefundsCR += lAmount;
                                else
                                    lRefundsDR += lAmount;
                            }
                        }
                    }
                }

                lRow = new DebtorLedgerRow();
                lRow.Header = "Refunds";
                lRow.RowNumber = 13;
                lRow.Description = "Refunds";
                lTag = new TagStruct();
                lTag.Description = "Refunds";
                lTag.IsExpense = true;
                lRow.Tag = lTag;
                lRow.FontBold = false;
                lRow.Folio = string.Empty;
                lRow.EffectiveDate = string.Empty;
                lRow.DR = string.Empty;
                // The layout is the reverse of Payments: the non-negative refund sum always shows
                // in CR, and a negative sum gets its own DR adjustment row only when nonzero.
                lRow.CR = formatStringForDayEnd(lRefundsCR);
                lRows.Add(lRow);

                lCR += lRefundsCR;

                if (lRefundsDR != 0)
                {
                    lRow = new DebtorLedgerRow();
                    lRow.RowNumber = 14;
                    lRow.Header = "Refunds Adjustments";
                    lRow.Description = "Refunds Adjustments";
                    lTag = new TagStruct();
                    lTag.Description = "Refunds Adjustments";
                    lRow.FontBold = false;
                    lTag.IsExpense = true;
                    lRow.Tag = lTag;
                    lRow.Folio = string.Empty;
                    lRow.EffectiveDate = string.Empty;
                    lRow.DR = formatStringForDayEnd(lRefundsDR);
                    lRow.CR = string.Empty;
                    lRows.Add(lRow);

                    lDR += lRefundsDR;
                }
                // Taken after all four categories and before the Total row, so TransfToDebtors
                // holds the same DR and CR figures that the guest block's Total row prints.
                pMovement.TransfToDebtors = new KeyValuePair<decimal, decimal>(lDR, lCR);

                lRow = new DebtorLedgerRow();
                lRow.RowNumber = 15;
                lRow.Header = "Total";
                lRow.Description = "Total";
                lTag = new TagStruct();
                lTag.Description = "Total";
                lRow.FontBold = true;
                lRow.Tag = lTag;
                lRow.Folio = string.Empty;
                lRow.EffectiveDate = string.Empty;
                lRow.DR = formatStringForDayEnd(lDR);
                lRow.CR = formatStringForDayEnd(lCR);
                lRows.Add(lRow);

                lTotalDR += lDR;
                lTotalCR += lCR;

                lRow = new DebtorLedgerRow();
                lRow.RowNumber = 16;
                lRow.FontBold = true;
                lRows.Add(lRow);

                // The AR block's heading and rows carry pReconID in their tags; the guest and
                // deposit rows do not set it.
                lRow = new DebtorLedgerRow();
                lRow.Header = "Transferred to Debtors (AR) from current Day-end";
                lRow.RowNumber = 17;
                lRow.Description = "Transferred to Debtors (AR) from current Day-end";
                lTag = new TagStruct();
                lTag.Description = "Transferred to Debtors (AR)";
                lRow.FontBold = true;
                lTag.ReconID = pReconID;
                lRow.Tag = lTag;
                lRows.Add(lRow);

                lDR = new decimal();
                lCR = new decimal();

                lSalesCR = 0;
                lSalesDR = 0;

                // Sales in the AR block are simply Section 3 amounts, with no transIsSales test;
                // expenses, payments and refunds below likewise use Sections 4, 7 and 8 alone.
                if (pReportData.Transactions != null && pReportData.Transactions.Count > 0)
                {
                    for (int i = 0; i < pReportData.Transactions.Count; i++)
                    {
                        if (pReportData.Transactions[i].Section == 3)
                        {
                            if (pReportData.Transactions[i].Amount >= (decimal)0)
                                lSalesCR += pReportData.Transactions[i].Amount;
                            else
                                lSalesDR += pReportData.Transactions[i].Amount;
                        }
                    }
                }
                lRow = new DebtorLedgerRow();
                lRow.Header = "Sales";
                lRow.RowNumber = 18;
                lRow.Description = "Sales";
                lRow.FontBold = false;
                lTag = new TagStruct();
                lTag.Description = "Sales";
                lTag.ReconID = pReconID;
                lTag.IsSalesSection = true;
                lRow.Tag = lTag;
                lRow.Folio = string.Empty;
                lRow.EffectiveDate = string.Empty;

                lRow.DR = formatStringForDayEnd(lSalesDR);
                lRow.CR = formatStringForDayEnd(lSalesCR);
                lRows.Add(lRow);

                lCR += lSalesCR;
                lDR += lSalesDR;
                // pMovement.Sales and pMovement.Expenses report only the AR block's figures, not
                // the guest block's sums for the same categories.
                pMovement.Sales = new KeyValuePair<decimal, decimal>(lSalesDR, lSalesCR);

                lExpensesCR = 0;
                lExpensesDR = 0;

                if (pReportData.Transactions != null && pReportData.Transactions.Count > 0)
                {
                    for (int i = 0; i < pReportData.Transactions.Count; i++)
                    {
                        if (pReportData.Transactions[i].Section == 4)
                        {
                            if (pReportData.Transactions[i].Amount >= (decimal)0)
                                lExpensesCR += pReportData.Transactions[i].Amount;
                            else
                                lExpensesDR += pReportData.Transactions[i].Amount;
                        }
                    }
                }

                lRow = new DebtorLedgerRow();
                lRow.Header = "Expenses";
                lRow.RowNumber = 19;
                lRow.Description = "Expenses";
                lRow.FontBold = false;
                lTag = new TagStruct();
                lTag.Description = "Expenses";
                lTag.IsExpenseSection = true;
                lTag.IsExpense = true;
                lTag.ReconID = pReconID;
                lRow.Tag = lTag;
                lRow.Folio = string.Empty;
                lRow.EffectiveDate = string.Empty;

                lRow.DR = formatStringForDayEnd(lExpensesDR);
                lRow.CR = formatStringForDayEnd(lExpensesCR);
                lRows.Add(lRow);

                lDR += lExpensesDR;
                lCR += lExpensesCR;
                pMovement.Expenses = new KeyValuePair<decimal, decimal>(lExpensesDR, lExpensesCR);

                // Separate totals that combine the Payments, Refunds and both adjustment rows of
                // the AR block into pMovement.Payments.
                decimal lPaymentsTotalDR = 0;
                decimal lPaymentsTotalCR = 0;
                lPaymentsDR = 0;
                lPaymentsCR = 0;

                if (pReportData.Transactions != null && pReportData.Transactions.Count > 0)
                {
                    for (int i = 0; i < pReportData.Transactions.Count; i++)
                    {
                        if (pReportData.Transactions[i].Section == 7)
                        {
                            if (pReportData.Transactions[i].Amount >= (decimal)0)
                                lPaymentsCR += pReportData.Transactions[i].Amount;
                            else
                                lPaymentsDR += pReportData.Transactions[i].Amount;
                        }
                    }
                }
                lRow = new DebtorLedgerRow();
                lRow.RowNumber = 20;
                lRow.Header = "Payments";
                lRow.Description = "Payments";
                lRow.FontBold = false;
                lTag = new TagStruct();
                lTag.Description = "Payments";
                lTag.ReconID = pReconID;
                lTag.IsReversal = false;
                lRow.Tag = lTag;
                lRow.Folio = string.Empty;
                lRow.EffectiveDate = string.Empty;
                lRow.DR = formatStringForDayEnd(lPaymentsDR);
                lRows.Add(lRow);

                lDR += lPaymentsDR;
                // Payments DR counts toward both the block total and the combined payments total.
                lPaymentsTotalDR += lPaymentsDR;

                if (lPaymentsCR != (decimal)0)
                {
                    lRow = new DebtorLedgerRow();
                    lRow.RowNumber = 21;
                    lRow.Header = "Payments Adjustments";
                    lRow.Description = "Payments Adjustments";
                    lRow.FontBold = false;
                    lTag = new TagStruct();
                    lTag.Description = "Payments Adjustments";
                    lTag.ReconID = pReconID;
                    lTag.IsReversal = true;
                    lRow.Tag = lTag;
                    lRow.Folio = string.Empty;
                    lRow.EffectiveDate = string.Empty;
                    lRow.DR = string.Empty;
                    lRow.CR = formatStringForDayEnd(lPaymentsCR);
                    lRows.Add(lRow);

                    lCR += lPaymentsCR;
                    lPaymentsTotalCR += lPaymentsCR;
                }

                // The payment sums are already in lDR, lCR and the combined totals, so they are
                // cleared before the refund loop.
                lPaymentsCR = 0;
                lPaymentsDR = 0;

                lRefundsCR = 0;
                lRefundsDR = 0;

                if (pReportData.Transactions != null && pReportData.Transactions.Count > 0)
                {
                    for (int i = 0; i < pReportData.Transactions.Count; i++)
                    {
                        if (pReportData.Transactions[i].Section == 8)
                        {
                            if (pReportData.Transactions[i].Amount >= (decimal)0)
                                lRefundsCR += pReportData.Transactions[i].Amount;
                            else
                                lRefundsDR += pReportData.Transactions[i].Amount;
                        }
                    }
                }
                lRow = new DebtorLedgerRow();
                lRow.RowNumber = 22;
                lRow.Header = "Refunds";
                lRow.Description = "Refunds";
                lRow.FontBold = false;
                lTag = new TagStruct();
                lTag.Description = "Refunds";
                lTag.IsExpense = true;
                lTag.IsReversal = false;
                lTag.ReconID = pReconID;
                lRow.Tag = lTag;
                lRow.Folio = string.Empty;
                lRow.EffectiveDate = string.Empty;
                lRow.DR = string.Empty;
                lRow.CR = formatStringForDayEnd(lRefundsCR);
                lRows.Add(lRow);

                lCR += lRefundsCR;
                // Refund credits count toward the combined payments total as well; for example,
                // payments of -500, a payment adjustment of 20 and refunds of 30 give a Payments
                // movement of (-500, 50).
                lPaymentsTotalCR += lRefundsCR;

                if (lRefundsDR != (decimal)0)
                {
                    lRow = new DebtorLedgerRow();
                    lRow.RowNumber = 23;
                    lRow.Header = "Refunds Adjustments";
                    lRow.Description = "Refunds Adjustments";
                    lTag = new TagStruct();
                    lTag.Description = "Refunds Adjustments";
                    lRow.FontBold = false;
                    lTag.IsExpense = true;
                    lTag.IsReversal = true;
                    lTag.ReconID = pReconID;
                    lRow.Tag = lTag;
                    lRow.Folio = string.Empty;
                    lRow.EffectiveDate = string.Empty;
                    lRow.DR = formatStringForDayEnd(lRefundsDR);
                    lRows.Add(lRow);

                    lDR += lRefundsDR;
                    lPaymentsTotalDR += lRefundsDR;
                }

                lRow = new DebtorLedgerRow();
                lRow.Header = "Total";
                lRow.RowNumber = 24;
                lRow.Description = "Total";
                lTag = new TagStruct();
                lTag.Description = "Total";
                lRow.FontBold = true;
                lTag.ReconID = pReconID;
                lRow.Tag = lTag;
                lRow.Folio = string.Empty;
                lRow.EffectiveDate = string.Empty;
                lRow.DR = formatStringForDayEnd(lDR);
                lRow.CR = formatStringForDayEnd(lCR);
                lRows.Add(lRow);
                lTotalDR += lDR;
                lTotalCR += lCR;

                // Set after the refund rows so that the pair includes both payments and refunds of
                // the AR block.
                pMovement.Payments = new KeyValuePair<decimal, decimal>(lPaymentsTotalDR, lPaymentsTotalCR);

                //Line
                lRow = new DebtorLedgerRow();
                lRow.RowNumber = 25;
                lRow.FontBold = true;
                lRows.Add(lRow);

                // Rounded to two places, away from zero, only after all three blocks are summed:
                // 12.345 becomes 12.35 and -12.345 becomes -12.35. The block Total rows above
                // print unrounded sums.
                lTotalDR = Math.Round(lTotalDR, 2, MidpointRounding.AwayFromZero);
                lTotalCR = Math.Round(lTotalCR, 2, MidpointRounding.AwayFromZero);

                lRow = new DebtorLedgerRow();
                lRow.RowNumber = 26;
                lRow.Header = "Grand Total";
                lRow.Description = "Grand Total";
                lRow.FontBold = true;
                lTag = new TagStruct();
                lTag.Description = "Grand Total";
                lTag.ReconID = pReconID;
                lRow.Folio = string.Empty;
                lRow.EffectiveDate = string.Empty;
                lRow.DR = formatStringForDayEnd(lTotalDR);
                lRow.CR = formatStringForDayEnd(lTotalCR);
                lRows.Add(lRow);

                lRow = new DebtorLedgerRow();
                lRow.RowNumber = 27;
                lRow.FontBold = true;
                lRows.Add(lRow);

                // Net movement is the rounded DR sum (negative) plus the rounded CR sum; for
                // example, -300 and 120 give -180, shown in DR. A zero net prints in CR.
                lRow = new DebtorLedgerRow();
                lRow.RowNumber = 28;
                lRow.FontBold = true;
                lRow.Header = "Movement";
                lRow.Description = "Movement";
                lTag = new TagStruct();
                lTag.Description = "Movement";
                lTag.ReconID = pReconID;
                lRow.Folio = string.Empty;
                lRow.EffectiveDate = string.Empty;
                if ((lTotalDR + lTotalCR) >= (decimal)0)
                {
                    lRow.DR = string.Empty;
                    lRow.CR = formatStringForDayEnd(lTotalDR + lTotalCR);
                }
                else
                {
                    lRow.DR = formatStringForDayEnd(lTotalDR + lTotalCR);
                    lRow.CR = string.Empty;
                }
                lRows.Add(lRow);

                lRow = new DebtorLedgerRow();
                lRow.RowNumber = 29;
                lRow.FontBold = true;
                lRows.Add(lRow);

                // Closing balance is the opening balance plus the net movement; an opening of 1000
                // with a movement of -180 gives 820, shown in CR. The opening balance itself is
                // not rounded here.
                lRow = new DebtorLedgerRow();
                lRow.RowNumber = 30;
                lRow.Header = "Closing Balance";
                lRow.Description = "Closing Balance";
                lRow.FontBold = true;
                lTag = new TagStruct();
                lTag.Description = "Closing Balance";
                lTag.ReconID = pReconID;
                lRow.Folio = string.Empty;
                lRow.EffectiveDate = string.Empty;
                if ((pReportData.DebtorLedgerOpening + lTotalDR + lTotalCR) >= (decimal)0)
                {
                    lRow.DR = string.Empty;
                    lRow.CR = formatStringForDayEnd(pReportData.DebtorLedgerOpening + lTotalDR + lTotalCR);
                }
                else
                {
                    lRow.DR = formatStringForDayEnd(pReportData.DebtorLedgerOpening + lTotalDR + lTotalCR);
                    lRow.CR = string.Empty;
                }
                // The same rounded net that the Movement row prints.
                pMovement.Movement = lTotalDR + lTotalCR;
                lRows.Add(lRow);

                // ErrorMessage is empty on success; failures reach the caller as exceptions
                // instead of through this field.
                DebtorLedgerModel lModel = new DebtorLedgerModel();
                lModel.Labels = lLabels;
                lModel.Rows = lRows;
                lModel.ErrorMessage = string.Empty;

                return lModel;
            }
            catch (Exception)
            {
                // Rethrows with the original stack trace, so any exception raised while building
                // rows reaches the caller unchanged.
                throw;
            }
        }

        /// <summary>
        /// Overload for callers with no recon context: pReconID of -1 makes the refund step below
        /// skip transferredToDebtorsAR, so the empty AccountingReconStruct is never read.
        /// </summary>
        private static decimal GetRefundAmount(List<AccountingTransStruct> pTrans, AccountingTransStruct pTran)
        {
            return GetRefundAmount(pTrans, pTran, -1, new AccountingReconStruct());
        }

        /// <summary>
        /// Starts from OrigTranAmount and may replace it twice, first with a cancellation share and
        /// then with a levy amount, then may add an amount refunded now. Later steps overwrite
        /// earlier ones, so a transaction that is both cancelled and a levy ends up with the levy
        /// result.
        /// </summary>
        private static decimal GetRefundAmount(List<AccountingTransStruct> pTrans, AccountingTransStruct pTran, int pReconID, AccountingReconStruct pReportData)
        {
            decimal lAmount = pTran.OrigTranAmount;

            // For a cancellation, the amount becomes this transaction's share of the total
            // demanded. That total is its own Amount plus every transaction whose LevySourceTranID
            // points at it, and the share is applied to OrigTranAmount.
            if (pTran.CancellationID > 0)
            {
                List<AccountingTransStruct> lVaillins = pTrans.FindAll(T => T.LevySourceTranID == pTran.TransactionID);
                
                if (!lVaillins.ListIsNullOrEmpty())
                {
                    decimal lTotalDemanded = pTran.Amount;
                    for (int i = 0; i < lVaillins.Count; i++)
                    {
                        lTotalDemanded += lVaillins[i].Amount;
                    }

                    // Example: Amount 80 with linked amounts of 20 gives a total of 100, and an
                    // OrigTranAmount of 150 gives 80 / 100 * 150 = 120. The result is not rounded,
                    // and a total of zero makes the decimal division throw DivideByZeroException.
                    lAmount = pTran.Amount / lTotalDemanded * pTran.OrigTranAmount;  
                }
            }

            //Check Vaillins: Levies could have been generated before the refund
            if (pTran.LevyID > 0 && pTran.LevySourceTranID > 0)
            {
                // Default for a levy: its own amount negated, so an Amount of 12 gives -12.
                lAmount = -1 * pTran.Amount;
                // The source is the transaction this levy was raised on; it is read for the extra
                // check below.
                AccountingTransStruct lLevySource = pTrans.Find(T => T.TransactionID == pTran.LevySourceTranID);

                //Additional check (remainingAmount - was included in the previously demanded amount)
                if (lLevySource.ProductID == 3 && lLevySource.Amount > 0
                    && lLevySource.OrigTranAmount != 0
                    && lLevySource.Amount < -1 * lLevySource.OrigTranAmount)
                {
                    // Reached only when the source has ProductID 3, a positive Amount, a nonzero
                    // OrigTranAmount, and an Amount below the negated OrigTranAmount, which means
                    // OrigTranAmount is negative and larger in size than Amount. The list holds
                    // every levy on that source, including pTran when it is in pTrans.
                    List<AccountingTransStruct> lVaillins = pTrans.FindAll(T => T.LevySourceTranID == lLevySource.TransactionID);

                    if (!lVaillins.ListIsNullOrEmpty())
                    {
                        decimal lTotalDemanded = lLevySource.Amount;
                        for (int i = 0; i < lVaillins.Count; i++)
                        {
                            lTotalDemanded += lVaillins[i].Amount;
                        }

                        // Example: source Amount 50, OrigTranAmount -80, levies of 10 and 15,
                        // giving a total of 75; the levy of 10 gets 10 / 75 * -80, about -10.67,
                        // in place of -10.
                        lAmount = pTran.Amount / lTotalDemanded * lLevySource.OrigTranAmount;
                    }
                }
            }

            if (pTran.RefundID > 0)
            {
                // Looks up the transaction that this one's RefundID refers to.
                AccountingTransStruct lRefund = pTrans.Find(T => T.TransactionID == pTran.RefundID);

                //Add reversed amounts if they were transferred to AR (without Deposits)
                if (pReconID != -1 && transferredToDebtorsAR(lRefund, pReconID, pReportData) && lRefund.RefundedNowAmount != (decimal)0)
                    lAmount += lRefund.RefundedNowAmount;
            }  

            return lAmount;
        }

        /// <summary>
        /// Decides whether a transaction counts as moved to debtors (AR) for this recon. The
        /// deposit exclusions are checked before the debtor test, so a transaction that passes
        /// TransIsDebtor still yields false if any deposit check matches.
        /// </summary>
        private static bool transferredToDebtorsAR(AccountingTransStruct pTran, int pReconID, AccountingReconStruct pReportData)
        {
            // A zero or negative PaymentTypeID returns false before any helper is called.
            if (pTran.PaymentTypeID <= 0) //must have payment type we are transferring here all payments 
                return false;

            //Do not return deposits: wont go to AR
            if (IsFromDepositsLedger(pReportData.Transactions, pTran, pReconID))
                return false;

            //Do not return deposits applied: wont go to AR
            if (TransIsDepositApplied(pReportData.Transactions, pTran, pReconID))
                return false;

            //Do not return been added deposits
            if (TransIsDepositReceived(pTran, pReconID))
                return false;

            // After the exclusions, the transaction is accepted when TransIsDebtor passes with
            // true; a reversal gets a second chance with false, and anything else falls through to
            // false.
            if (TransIsDebtor(pTran, true, pReconID)
                || (pTran.IsReversal && TransIsDebtor(pTran, false, pReconID)))
                return true;

            return false;
        }
    }
}
