/*
 * Totals accounting transactions and goods-received invoices into the balances used by the day-end
 * report for one ledger line. Most transaction overloads walk ReportData.Transactions (or a
 * BalanceStruct carrying the same list) and skip rows that fail filters for reconciliation range,
 * GL code, tax ID and rate, deposit, levy, credit-note, revenue-centre and expense settings. The
 * rows that pass have Amount and TaxAmount added to out parameters. The shorter overloads pass one
 * reconciliation ID as both the start and the end of the range. The GRV overloads total invoice
 * headers or invoice detail lines, optionally by supplier. Where a try block is used, an exception
 * is logged against SdlCache.ActiveVenue and the outputs keep whatever was summed before the
 * failure.
 */
using Infrastructure.Common.Enums;
using Infrastructure.Common.Structs;
using Logging;
using System;
using System.Collections.Generic;

namespace BelraBex
{
    public partial class DayEndAnalysisClass
    {
        /// <summary>
        /// Sums Amount and TaxAmount for one report row, picked by GL code, invoice ID and the tax
        /// key/rate pair, then narrowed by the sales, payment and expense flags in pTag.
        /// ReportData.Balances.CloseDate is the reference date for the deposit test.
        /// </summary>
        private static void getBalances(string pSelectedGLCode, int pInvoiceID, TagStruct pTag, KeyValuePair<int, double> pTax, AccountingExportStruct ReportData, ReportAccountingType AccountingType,
            int pStartReconID, int pReconID, out decimal balance, out decimal taxBalance)

        {
            // Outputs are zeroed before the try so that a null or empty list, or an exception,
            // still leaves defined totals.
            balance = 0;
            taxBalance = 0;

            try
            {
                if (ReportData.Transactions != null && ReportData.Transactions.Count > 0)
                {
                    for (int i = 0; i < ReportData.Transactions.Count; i++)
                    {
                        // The special-cased accounting type skips the reconciliation-range test,
                        // so its rows from any reconciliation can count.
                        if (AccountingType != ReportAccountingType.Nightsbridge)
                        {
                            // Rows must lie within the inclusive range pStartReconID..pReconID,
                            // but reversals bypass it. With range 5..7, a row with ReconID 4 is
                            // skipped unless IsReversal is set.
                            if ((ReportData.Transactions[i].ReconID < pStartReconID || ReportData.Transactions[i].ReconID > pReconID) && !ReportData.Transactions[i].IsReversal)
                                continue;
                        }

                        // All four keys must match exactly. The tax rate is compared with ==, so a
                        // rate stored as 15.0 will not match one stored as 14.999.
                        if (pSelectedGLCode == ReportData.Transactions[i].GLCode
                            && pInvoiceID == ReportData.Transactions[i].InvoiceID
                            && pTax.Value == ReportData.Transactions[i].TaxPercentage
                            && pTax.Key == ReportData.Transactions[i].TaxID)
                        {
                            if (pTag.IsSalesSection)
                            {
                                // Only rows with a positive ProductID are tested. The row is
                                // dropped when its accommodation status differs from pTag.IsAccom,
                                // so a section for accommodation sales excludes other products and
                                // a non-accommodation section excludes accommodation.
                                if (ReportData.Transactions[i].ProductID > 0 && pTag.IsAccom != SdhProduct.IsAccommodation(ReportData.Transactions[i].ProductID))
                                {
                                    continue;
                                }
                            }

                            if (pTag.IsPayment)
                            {
                                // A payment row counts only when the deposit check on the row,
                                // made against the report close date, agrees with pTag.IsDeposit.
                                if (pTag.IsDeposit != SdlAccountingExports.IsDeposit(ReportData.Transactions[i], ReportData.Balances.CloseDate))
                                {
                                    continue;
                                }

                                if (AccountingType == ReportAccountingType.Nightsbridge)
                                {
                                    if (pTag.IsPaymentMade)
                                    {
                                        // For the special-cased type, payment type 20 rows are
                                        // split by invoice linkage. A payments-made tag drops
                                        // those with an InvoiceID above 0, and any other payment
                                        // tag drops those with an InvoiceID of 0 or below.
                                        if (ReportData.Transactions[i].PaymentTypeID == 20 && ReportData.Transactions[i].InvoiceID > 0)
                                        {
                                            continue;
                                        }
                                    }
                                    else
                                    {
                                        if (ReportData.Transactions[i].PaymentTypeID == 20 && ReportData.Transactions[i].InvoiceID <= 0)
                                        {
                                            continue;
                                        }
                                    }
                                }
                            }

                            if (pTag.IsExpense)
                            {
                                // For expense tags, a row counts only when its ExcludeFromOthers
                                // flag equals pTag.ExcludeOthers.
                                if (pTag.ExcludeOthers != ReportData.Transactions[i].ExcludeFromOthers)
                                {
                                    continue;
                                }
                            }

                            // Every filter above ends in continue, so reaching this point means
                            // the row passed them all.
                            balance += ReportData.Transactions[i].Amount;
                            taxBalance += ReportData.Transactions[i].TaxAmount;
                        }
                    }
                }
            }
            catch (Exception ex)
            { CustomLogger.CreateLog(SdlCache.ActiveVenue.VenueID, LordaliaLogType.Exception, "", ex); }
        }

        /// <summary>
        /// Sums non-payment rows for one reconciliation with a matching GL code and tax rate.
        /// pIsExpenseType picks rows with an expense type when true and rows without one when
        /// false. The total is also split into credit (non-negative) and debit (negative) parts.
        /// </summary>
        private static void getBalances(string pSelectedGLCode, double pTax, out decimal balance, out decimal taxBalance, bool pIsExpenseType, bool pExludeOthers, out decimal pCR, out decimal pDR, AccountingExportStruct reportdata, int pReconID)
        {
            pCR = 0;
            pDR = 0;
            balance = 0;
            taxBalance = 0;

            try
            {
                if (reportdata.Transactions != null && reportdata.Transactions.Count > 0)
                {
                    for (int i = 0; i < reportdata.Transactions.Count; i++)
                    {
                        // Only rows with exactly pReconID are kept here, not a range; reversals
                        // are kept whatever their ReconID.
                        if (reportdata.Transactions[i].ReconID != pReconID && !reportdata.Transactions[i].IsReversal)
                            continue;

                        // A positive PaymentTypeID marks a payment row, and payment rows are never
                        // part of this total.
                        if (reportdata.Transactions[i].PaymentTypeID > 0)
                            continue;

                        if (pSelectedGLCode == reportdata.Transactions[i].GLCode && pTax == reportdata.Transactions[i].TaxPercentage
                            && ((pIsExpenseType && reportdata.Transactions[i].ExpenseTypeID > 0) || (!pIsExpenseType && reportdata.Transactions[i].ExpenseTypeID <= 0)))
                        {
                            balance += reportdata.Transactions[i].Amount;
                            taxBalance += reportdata.Transactions[i].TaxAmount;
                            // Zero amounts fall into pCR. For example, amounts 100, -30 and 0 give
                            // pCR 100, pDR -30 and balance 70, so pDR is never positive and
                            // balance always equals pCR + pDR.
                            if (reportdata.Transactions[i].Amount >= 0)
                                pCR += reportdata.Transactions[i].Amount;
                            else
                                pDR += reportdata.Transactions[i].Amount;
                        }
                    }
                }
            }
            catch (Exception ex)
            { CustomLogger.CreateLog(SdlCache.ActiveVenue.VenueID, LordaliaLogType.Exception, "", ex); }
        }

        /// <summary>
        /// Totals a list the caller has already filtered, without any filtering of its own,
        /// splitting amounts into credit and debit the same way as the overload above. A null or
        /// empty list returns all zeros.
        /// </summary>
        private static void getBalances(List<AccountingTransStruct> pTrans, out decimal balance, out decimal taxBalance, out decimal pCR, out decimal pDR)
        {
            pCR = 0;
            pDR = 0;
            balance = 0;
            taxBalance = 0;

            // This overload has no try block, so nothing here is caught and logged.
            if (pTrans == null || pTrans.Count <= 0)
                return;
            for (int i = 0; i < pTrans.Count; i++)
            {
                decimal amt = pTrans[i].Amount;
                decimal taxamt = pTrans[i].TaxAmount;

                balance += amt;
                taxBalance += taxamt;
                if (amt >= 0)
                    pCR += amt;
                else
                    pDR += amt;
            }
        }

        /// <summary>
        /// Totals GRV invoice headers for one of three figures: the delivery fee with its tax, the
        /// discount with its tax, or the plain amount without tax. A null or empty pSupplierName
        /// includes every supplier.
        /// </summary>
        private static void getGRVBalances(bool pDeliveryFee, bool pDiscount, string pSupplierName, List<AccountingGRVInvoices> pGRVInvoices, out decimal pBalance, out decimal pTaxBalance)
        {
            pTaxBalance = pBalance = 0;

            try
            {
                if (pGRVInvoices != null && pGRVInvoices.Count > 0)
                {
                    for (int i = 0; i < pGRVInvoices.Count; i++)
                    {
                        // Any non-empty supplier name must match exactly, including case.
                        if (!String.IsNullOrEmpty(pSupplierName) && pSupplierName != pGRVInvoices[i].SupplierName)
                            continue;
                        // pDeliveryFee takes precedence. When both flags are true, only delivery
                        // fees are summed and pDiscount is ignored.
                        if (pDeliveryFee)
                        {
                            pBalance += pGRVInvoices[i].DeliveryFee;
                            pTaxBalance += pGRVInvoices[i].DeliveryFeeTax;
                        }
                        else if (pDiscount)
                        {
                            pBalance += pGRVInvoices[i].Discount;

                            // Discount tax is added only for invoices flagged DiscountIncTax,
                            // using SdhTaxes.CalcTax on the discount and the invoice tax
                            // percentage. Other discounts leave pTaxBalance unchanged.
                            if (pGRVInvoices[i].DiscountIncTax)
                                pTaxBalance += SdhTaxes.CalcTax(pGRVInvoices[i].Discount, pGRVInvoices[i].TaxPerc);
                        }
                        else
                        {
                            // The plain-amount path adds nothing to pTaxBalance.
                            pBalance += pGRVInvoices[i].Amount;
                        }
                    }
                }

            }
            catch (Exception ex)
            { CustomLogger.CreateLog(SdlCache.ActiveVenue.VenueID, LordaliaLogType.Exception, "", ex); }
        }

        /// <summary>
        /// Totals GRV detail lines rather than invoice headers, valuing each line from its units
        /// and unit price. Credit-note returns for the same order are folded in. Lines are then
        /// sorted into general-expense and other stock through a product lookup on ProductID.
        /// </summary>
        private static void getGRVBalances(bool pGeneralExpense, bool pExclTax, string pSupplierName, out decimal pBalance, out decimal pTaxBalance,
                                           List<AccountingGRVInvoices> pGRVInvoices, List<AccountingGRVInvoices> pGRVCredNotes = null)
        {
            decimal subtotal = 0;
            decimal total = 0;
            decimal credUnits = 0;

            pBalance = 0;
            pTaxBalance = 0;

            try
            {
                if (pGRVInvoices != null && pGRVInvoices.Count > 0)
                {
                    for (int i = 0; i < pGRVInvoices.Count; i++)
                    {
                        if (!String.IsNullOrEmpty(pSupplierName) && pSupplierName != pGRVInvoices[i].SupplierName)
                            continue;
                        // Details is read without a null check, so an invoice with null Details
                        // throws here, and the exception is caught and logged below.
                        for (int j = 0; j < pGRVInvoices[i].Details.Count; j++)
                        {
                            // Starts from net units on the invoice line. For example, 5 received
                            // and 1 returned give 4.
                            credUnits = pGRVInvoices[i].Details[j].UnitsReceived - pGRVInvoices[i].Details[j].UnitsReturned;

                            if (pGRVCredNotes != null && pGRVCredNotes.Count > 0)
                            {
                                for (int k = 0; k < pGRVCredNotes.Count; k++)
                                {
                                    // Only the first credit note whose OrderNumber matches is
                                    // read, because of the break below. Every detail on it with
                                    // the same GoodsID adds its UnitsReturned to credUnits, so 2
                                    // units returned there take the example from 4 to 6.
                                    if (pGRVCredNotes[k].OrderNumber == pGRVInvoices[i].OrderNumber)
                                    {
                                        for (int l = 0; l < pGRVCredNotes[k].Details.Count; l++)
                                        {
                                            if (pGRVCredNotes[k].Details[l].GoodsID == pGRVInvoices[i].Details[j].GoodsID)
                                                credUnits += pGRVCredNotes[k].Details[l].UnitsReturned;
                                        }
                                        break;
                                    }
                                }
                            }

                            // Line value excluding tax is unit price times credUnits plus the line
                            // discount. With a unit price of 10, credUnits 6 and discount 0,
                            // subtotal is 60.
                            subtotal = (pGRVInvoices[i].Details[j].UnitPrice * credUnits) + pGRVInvoices[i].Details[j].Discount;
                            // The tax factor (100 + TaxPercentage) / 100 is computed before
                            // conversion to decimal, and total is subtotal scaled by that factor.
                            // The tax part reported below is total minus subtotal.
                            total = subtotal * Convert.ToDecimal((100 + pGRVInvoices[i].Details[j].TaxPercentage) / 100);
                            bool isGeneralExpense = SdhProduct.IsGeneralExpense(pGRVInvoices[i].Details[j].ProductID);
                            // General-expense lines are counted at any tax rate, including the tax
                            // part. Non-general lines are counted only when their rate fits
                            // pExclTax, as below.
                            if (pGeneralExpense && isGeneralExpense)
                            {
                                pBalance += total;
                                pTaxBalance += (total - subtotal);
                            }
                            else if (!pGeneralExpense && !isGeneralExpense)
                            {
                                // When pExclTax is true, only zero-rated non-general lines count,
                                // at their subtotal. When it is false, only taxed lines count, at
                                // total plus tax. Each non-general line therefore lands in exactly
                                // one of the two calls.
                                if (pExclTax)
                                {
                                   if(pGRVInvoices[i].Details[j].TaxPercentage == 0)
                                        pBalance += subtotal;
                                }
                                else
                                {
                                    if (pGRVInvoices[i].Details[j].TaxPercentage != 0)
                                    {
                                        pBalance += total;
                                        pTaxBalance += (total - subtotal);
                                    }
                                }
                            }
                        }
                    }
                }

            }
            catch (Exception ex)
            { CustomLogger.CreateLog(SdlCache.ActiveVenue.VenueID, LordaliaLogType.Exception, "", ex); }
        }

        /// <summary>
        /// Single-reconciliation form of isSales, using pReconID as both ends of the range.
        /// </summary>
        private static bool isSales(AccountingTransStruct pTran, int pReconID, ReportAccountingType pAccountingType)
        {
            return isSales(pTran, pReconID, pReconID, pAccountingType);
        }

        /// <summary>
        /// Reports whether one transaction is a sales row. Payments, expenses, GL codes ending in "
        /// (Credit Note)" and levies are rejected, and outside the special-cased type so is any
        /// non-reversal outside the reconciliation range.
        /// </summary>
        private static bool isSales(AccountingTransStruct pTran, int pStartReconID, int pReconID, ReportAccountingType pAccountingType)
        {
            if (pAccountingType != ReportAccountingType.Nightsbridge)
            {
                if ((pTran.ReconID < pStartReconID || pTran.ReconID > pReconID) && !pTran.IsReversal)
                    return false;
            }

            if (pTran.PaymentTypeID > 0)
                return false;

            // GLCode is read without a null check. There is no try block here, so a null GLCode
            // throws to the caller.
            if (pTran.ExpenseTypeID > 0 || pTran.GLCode.EndsWith(" (Credit Note)"))
                return false;

            if (pTran.LevyID > 0)
                return false;

            return true;
        }

        /// <summary>
        /// Sums Amount and TaxAmount for rows matching a GL code and tax key/rate, split into
        /// returned and unreturned sales by ReturnedDate. It returns true when at least one row
        /// matched, so callers can tell "no rows" from "rows summing to zero".
        /// </summary>
        private static bool getSalesBalances(string pSelectedGLCode, KeyValuePair<int, double> pTax, out decimal balance, out decimal taxBalance, AccountingExportStruct ReportData, bool pIsReturns, int pPosRevenueID, bool pDisplayRevCentres, bool pIsAccom)
        {
            bool ret = false;

            balance = 0;
            taxBalance = 0;


            try
            {
                if (ReportData.Transactions != null && ReportData.Transactions.Count > 0)
                {
                    for (int i = 0; i < ReportData.Transactions.Count; i++)
                    {
                        // Rows with both Amount and TaxAmount at zero are skipped. They change no
                        // total, and they would otherwise set the return value to true.
                        if (ReportData.Transactions[i].Amount == 0 && ReportData.Transactions[i].TaxAmount == 0)
                            continue;

                        // The revenue-centre filter applies only when pDisplayRevCentres is set;
                        // otherwise pPosRevenueID is ignored.
                        if (pDisplayRevCentres && ReportData.Transactions[i].PosRevenueID != pPosRevenueID)
                            continue;

                        // Returns mode keeps only rows whose ReturnedDate is not the minimum value
                        // according to isDateMinValue, and normal mode keeps only rows whose date
                        // is. Every row therefore belongs to exactly one of the two modes.
                        if (pIsReturns)
                        {
                            if (isDateMinValue(ReportData.Transactions[i].ReturnedDate))
                                continue;
                        }
                        else
                        {
                            if (!isDateMinValue(ReportData.Transactions[i].ReturnedDate))
                                continue;
                        }

                        // No reconciliation-range test is made here, so every row in
                        // ReportData.Transactions is a candidate.
                        if (pSelectedGLCode == ReportData.Transactions[i].GLCode
                            && pTax.Value == ReportData.Transactions[i].TaxPercentage
                            && pTax.Key == ReportData.Transactions[i].TaxID)
                        {
                            balance += ReportData.Transactions[i].Amount;
                            taxBalance += ReportData.Transactions[i].TaxAmount;
                            ret = true;
                        }
                    }
                }
            }
            catch (Exception ex)
            { CustomLogger.CreateLog(SdlCache.ActiveVenue.VenueID, LordaliaLogType.Exception, "", ex); }

            return ret;
        }

        /// <summary>
        /// Same filtering as the long AccountingExportStruct overload below, with the options read
        /// from a BalanceStruct. It adds an optional deposit test controlled by CheckDeposits, and
        /// it returns true when any row matched.
        /// </summary>
        private static bool getBalances(BalanceStruct pBalanceStruct, out decimal balance, out decimal taxBalance)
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
                        if (pBalanceStruct.Transactions[i].Amount == 0 && pBalanceStruct.Transactions[i].TaxAmount == 0)
                            continue;

                        // In credit-note-only mode the reconciliation range is not applied, so
                        // credit notes from any reconciliation can be included.
                        if (!pBalanceStruct.OnlyCreditNote && pBalanceStruct.AccountingType != ReportAccountingType.Nightsbridge)
                        {
                            if ((pBalanceStruct.Transactions[i].ReconID < pBalanceStruct.StartReconID || pBalanceStruct.Transactions[i].ReconID > pBalanceStruct.ReconID) && !pBalanceStruct.Transactions[i].IsReversal)
                                continue;
                        }

                        // Outside credit-note-only mode, a row is skipped when its levy status
                        // (LevyID > 0) differs from IsLevies. For the special-cased type, GL codes
                        // ending in " (Credit Note)" are exempt from this test. For example, with
                        // IsLevies false and LevyID 3, the row is dropped unless it is such a
                        // credit-note row under that type.
                        if (!pBalanceStruct.OnlyCreditNote && ((pBalanceStruct.AccountingType != ReportAccountingType.Nightsbridge || !pBalanceStruct.Transactions[i].GLCode.EndsWith(" (Credit Note)")) && pBalanceStruct.IsLevies != (pBalanceStruct.Transactions[i].LevyID > 0)))
                            continue;

                        // Credit-note-only mode keeps only rows with a positive CreditNoteID.
                        if (pBalanceStruct.OnlyCreditNote && pBalanceStruct.Transactions[i].CreditNoteID <= 0)
                            continue;

                        // The deposit comparison against CloseDate runs only when CheckDeposits is
                        // set; when it is clear, rows pass regardless of deposit status.
                        if (!(pBalanceStruct.CheckDeposits && SdlAccountingExports.IsDeposit(pBalanceStruct.Transactions[i], pBalanceStruct.CloseDate) != pBalanceStruct.IsDeposit))
                        {

                            if (pBalanceStruct.GLCode == pBalanceStruct.Transactions[i].GLCode
                                && pBalanceStruct.Tax.Value == pBalanceStruct.Transactions[i].TaxPercentage
                                && pBalanceStruct.Tax.Key == pBalanceStruct.Transactions[i].TaxID)
                            {
                                // The ExcludeFromOthers match on expense rows is applied only
                                // under the special-cased accounting type.
                                if (pBalanceStruct.AccountingType == ReportAccountingType.Nightsbridge)
                                {
                                    if (pBalanceStruct.IsExpense)
                                    {
                                        if (pBalanceStruct.ExludeOthers != pBalanceStruct.Transactions[i].ExcludeFromOthers)
                                        {
                                            continue;
                                        }
                                    }
                                }
                                balance += pBalanceStruct.Transactions[i].Amount;
                                taxBalance += pBalanceStruct.Transactions[i].TaxAmount;
                                ret = true;
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            { CustomLogger.CreateLog(SdlCache.ActiveVenue.VenueID, LordaliaLogType.Exception, "", ex); }

            return ret;
        }

        /// <summary>
        /// Single-reconciliation form of the overload below, passing pReconID as both the start and
        /// the end of the range.
        /// </summary>
        private static bool getBalances(string pSelectedGLCode, KeyValuePair<int, double> pTax, out decimal balance, out decimal taxBalance, bool pIsExpenseType, bool pExludeOthers, bool pIsLevies, AccountingExportStruct ReportData, ReportAccountingType AccountingType, int pReconID, bool pOnlyCreditNote, int pPosRevenueID, bool pDisplayRevCentres)
        {
            return getBalances(pSelectedGLCode, pTax, out balance, out taxBalance, pIsExpenseType, pExludeOthers, pIsLevies, ReportData, AccountingType, pReconID, pReconID, pOnlyCreditNote, pPosRevenueID, pDisplayRevCentres);
        }

        /// <summary>
        /// Sums rows matching a GL code and tax key/rate, with filters for reconciliation range,
        /// levy, credit note, revenue centre and expense exclusion. It returns true when at least
        /// one row matched.
        /// </summary>
        private static bool getBalances(string pSelectedGLCode, KeyValuePair<int, double> pTax, out decimal balance, out decimal taxBalance, bool pIsExpenseType,
            bool pExludeOthers, bool pIsLevies, AccountingExportStruct ReportData, ReportAccountingType AccountingType, int pStartReconID, int pReconID, bool pOnlyCreditNote, int pPosRevenueID, bool pDisplayRevCentres)

        {
            bool ret = false;

            balance = 0;
            taxBalance = 0;

            try
            {
                if (ReportData.Transactions != null && ReportData.Transactions.Count > 0)
                {
                    for (int i = 0; i < ReportData.Transactions.Count; i++)
                    {
                        if (ReportData.Transactions[i].Amount == 0 && ReportData.Transactions[i].TaxAmount == 0)
                            continue;

                        // pOnlyCreditNote turns off both the range test and the levy test, leaving
                        // a positive CreditNoteID as the only row-type condition.
                        if (!pOnlyCreditNote && AccountingType != ReportAccountingType.Nightsbridge)
                        {
                            if ((ReportData.Transactions[i].ReconID < pStartReconID || ReportData.Transactions[i].ReconID > pReconID) && !ReportData.Transactions[i].IsReversal)
                                continue;
                        }
                        
                        // A row is dropped when its levy status does not match pIsLevies. Under
                        // the special-cased type, rows whose GL code ends in " (Credit Note)" skip
                        // this test and can appear in both levy and non-levy totals.
                        if (!pOnlyCreditNote && ((AccountingType != ReportAccountingType.Nightsbridge || !ReportData.Transactions[i].GLCode.EndsWith(" (Credit Note)")) && pIsLevies != (ReportData.Transactions[i].LevyID > 0)))
                            continue;

                        if (pOnlyCreditNote && ReportData.Transactions[i].CreditNoteID <= 0)
                            continue;

                        // With pDisplayRevCentres set, only rows from pPosRevenueID count.
                        if (pDisplayRevCentres && pPosRevenueID != ReportData.Transactions[i].PosRevenueID)
                            continue;

                        if (pSelectedGLCode == ReportData.Transactions[i].GLCode
                            && pTax.Value == ReportData.Transactions[i].TaxPercentage
                            && pTax.Key == ReportData.Transactions[i].TaxID)
                        {

                            if (AccountingType == ReportAccountingType.Nightsbridge)
                            {
                                if (pIsExpenseType)
                                {
                                    // Under the special-cased type, expense totals keep only rows
                                    // whose ExcludeFromOthers equals pExludeOthers. Other types
                                    // ignore that flag.
                                    if (pExludeOthers != ReportData.Transactions[i].ExcludeFromOthers)
                                    {
                                        continue;
                                    }
                                }
                            }

                            balance += ReportData.Transactions[i].Amount;
                            taxBalance += ReportData.Transactions[i].TaxAmount;
                            ret = true;
                        }
                    }
                }
            }
            catch (Exception ex)
            { CustomLogger.CreateLog(SdlCache.ActiveVenue.VenueID, LordaliaLogType.Exception, "", ex); }

            return ret;
        }

        /// <summary>
        /// Single-reconciliation form that returns an amount total only, with no tax, for a GL
        /// code. It can optionally limit the total to payments of one deposit status.
        /// </summary>
        private static bool getBalances(string pSelectedGLCode, AccountingExportStruct ReportData, ReportAccountingType AccountingType, int pReconID, out decimal balance,
            bool pIsPayment = false, bool pIsDeposit = false)
        {
          return  getBalances(pSelectedGLCode, ReportData, AccountingType, pReconID, pReconID, out balance, pIsPayment, pIsDeposit);
        }

        private static bool getBalances(string pSelectedGLCode, AccountingExportStruct ReportData, ReportAccountingType AccountingType, int pStartReconID, int pReconID, out decimal balance,
            bool pIsPayment = false, bool pIsDeposit = false, bool pIsReversal = false)
        {
            // Builds a BalanceStruct with revenue centres turned off, taking CloseDate from
            // ReportData.Balances so the deposit test uses the report's close date.
            BalanceStruct _bal = new BalanceStruct()
            {
                Transactions = ReportData.Transactions,
                GLCode = pSelectedGLCode,
                AccountingType = AccountingType,
                StartReconID = pStartReconID,
                ReconID = pReconID,
                IsDeposit = pIsDeposit,
                IsPayment = pIsPayment,
                IsReversal = pIsReversal,
                CloseDate = ReportData.Balances.CloseDate,
                DisplayRevCentres = false
            };

            return getBalances(_bal, out balance);
        }

        /// <summary>
        /// Sums Amount only, with no tax, for rows whose GL code matches. Filters for revenue
        /// centre, reconciliation range and payment deposit status come from the struct, and the
        /// method returns true when any row matched.
        /// </summary>
        private static bool getBalances(BalanceStruct pBalanceStruct,  out decimal balance)
        {
            bool ret = false;

            balance = 0;

            try
            {
                if (pBalanceStruct.Transactions != null && pBalanceStruct.Transactions.Count > 0)
                {
                    for (int i = 0; i < pBalanceStruct.Transactions.Count; i++)
                    {
                        // All-zero rows are skipped so that they cannot make the result true.
                        if (pBalanceStruct.Transactions[i].Amount == 0 && pBalanceStruct.Transactions[i].TaxAmount == 0)
                            continue;

                        if (pBalanceStruct.DisplayRevCentres && pBalanceStruct.Transactions[i].PosRevenueID != pBalanceStruct.PosRevenueID)
                            continue;

                        if (pBalanceStruct.AccountingType != ReportAccountingType.Nightsbridge)
                        {
                            if ((pBalanceStruct.Transactions[i].ReconID < pBalanceStruct.StartReconID || pBalanceStruct.Transactions[i].ReconID > pBalanceStruct.ReconID) && !pBalanceStruct.Transactions[i].IsReversal)
                                continue;
                        }
                        
                        // Tax keys are not compared in this overload, so every tax rate under the
                        // GL code is combined into one figure.
                        if (pBalanceStruct.IsPayment)
                        {
                            if (pBalanceStruct.IsDeposit != SdlAccountingExports.IsDeposit(pBalanceStruct.Transactions[i], pBalanceStruct.CloseDate))
                                continue;

                            // For deposit payments, a row must also match the requested reversal
                            // status. For example, with IsReversal false, a reversed deposit is
                            // excluded even though the range test let it through.
                            if (pBalanceStruct.IsDeposit)
                            {
                                if (pBalanceStruct.IsReversal != pBalanceStruct.Transactions[i].IsReversal)
                                    continue;
                            }
                        }

                        if (pBalanceStruct.GLCode == pBalanceStruct.Transactions[i].GLCode)
                        {
                            balance += pBalanceStruct.Transactions[i].Amount;
                            ret = true;
                        }
                    }
                }
            }
            catch (Exception ex)
            { CustomLogger.CreateLog(SdlCache.ActiveVenue.VenueID, LordaliaLogType.Exception, "", ex); }

            return ret;
        }

        /// <summary>
        /// Single-reconciliation form of the header-level GRV total that returns the figure
        /// directly.
        /// </summary>
        private static decimal getGRVBalances(bool pDeliveryFee, bool pDiscount, string pSupplierName, AccountingExportStruct ReportData, ReportAccountingType AccountingType, int pReconID)
        {
            return getGRVBalances(pDeliveryFee, pDiscount, pSupplierName, ReportData, AccountingType, pReconID, pReconID);
        }

        /// <summary>
        /// Returns the sum of GRV invoice delivery fees, discounts or amounts, with delivery fee
        /// taking precedence over discount. No tax is calculated, and the invoices come from
        /// ReportData.GRVInvoices, optionally filtered by supplier.
        /// </summary>
        private static decimal getGRVBalances(bool pDeliveryFee, bool pDiscount, string pSupplierName, AccountingExportStruct ReportData, ReportAccountingType AccountingType, int pStartReconID, int pReconID)
        {
            decimal balance = 0;

            try
            {
                if (ReportData.GRVInvoices != null && ReportData.GRVInvoices.Count > 0)
                {
                    for (int i = 0; i < ReportData.GRVInvoices.Count; i++)
                    {
                        if (!String.IsNullOrEmpty(pSupplierName) && pSupplierName != ReportData.GRVInvoices[i].SupplierName)
                            continue;
                        // If an exception occurs, the partial balance summed so far is returned
                        // after logging.
                        if (pDeliveryFee)
                        {
                            balance += ReportData.GRVInvoices[i].DeliveryFee;
                        }
                        else if (pDiscount)
                        {
                            balance += ReportData.GRVInvoices[i].Discount;
                        }
                        else
                        {
                            balance += ReportData.GRVInvoices[i].Amount;
                        }
                    }
                }

            }
            catch (Exception ex)
            { CustomLogger.CreateLog(SdlCache.ActiveVenue.VenueID, LordaliaLogType.Exception, "", ex); }

            return balance;
        }

        /// <summary>
        /// Single-reconciliation form of the detail-level GRV total below.
        /// </summary>
        private static void getGRVBalances(bool pGeneralExpense, List<AccountingGRVInvoices> pGRVInvoices, ReportAccountingType AccountingType, int pReconID,
            bool pExclTax, string pSupplierName, out decimal pBalance, out decimal pTaxBalance)
        { 
          getGRVBalances(pGeneralExpense, pGRVInvoices, AccountingType, pReconID, pReconID, pExclTax, pSupplierName, out pBalance, out pTaxBalance);
        }

        /// <summary>
        /// Detail-level GRV total with the same arithmetic as the earlier list-based overload.
        /// General-expense status is read from each detail's IsGeneralExpense flag instead of a
        /// product lookup.
        /// </summary>
        private static void getGRVBalances(bool pGeneralExpense, List<AccountingGRVInvoices> pGRVInvoices, ReportAccountingType AccountingType, int pStartReconID, int pReconID,
            bool pExclTax, string pSupplierName, out decimal pBalance, out decimal pTaxBalance, List<AccountingGRVInvoices> pGRVCredNotes = null)
        {
            decimal subtotal = 0;
            decimal total = 0;
            decimal credUnits = 0;

            pBalance = 0;
            pTaxBalance = 0;

            try
            {
                if (pGRVInvoices != null && pGRVInvoices.Count > 0)
                {
                    for (int i = 0; i < pGRVInvoices.Count; i++)
                    {
                        if (!String.IsNullOrEmpty(pSupplierName) && pSupplierName != pGRVInvoices[i].SupplierName)
                            continue;
                        for (int j = 0; j < pGRVInvoices[i].Details.Count; j++)
                        {
                            // Net units start at received minus returned, then increase by
                            // matching UnitsReturned on the first credit note for the same order,
                            // as traced in the earlier overload.
                            credUnits = pGRVInvoices[i].Details[j].UnitsReceived - pGRVInvoices[i].Details[j].UnitsReturned;

                            if (pGRVCredNotes != null && pGRVCredNotes.Count > 0)
                            {
                                for (int k = 0; k < pGRVCredNotes.Count; k++)
                                {
                                    if (pGRVCredNotes[k].OrderNumber == pGRVInvoices[i].OrderNumber)
                                    {
                                        for (int l = 0; l < pGRVCredNotes[k].Details.Count; l++)
                                        {
                                            if (pGRVCredNotes[k].Details[l].GoodsID == pGRVInvoices[i].Details[j].GoodsID)
                                                credUnits += pGRVCredNotes[k].Details[l].UnitsReturned;
                                        }
                                        break;
                                    }
                                }
                            }

                            // Subtotal excludes tax, and total scales it by (100 + TaxPercentage)
                            // / 100. The tax part recorded is the difference between the two.
                            subtotal = (pGRVInvoices[i].Details[j].UnitPrice * credUnits) + pGRVInvoices[i].Details[j].Discount;
                            total = subtotal * Convert.ToDecimal((100 + pGRVInvoices[i].Details[j].TaxPercentage) / 100);

                            if (pGeneralExpense && pGRVInvoices[i].Details[j].IsGeneralExpense)
                            {
                                pBalance += total;
                                pTaxBalance += (total - subtotal);
                            }
                            else if (!pGeneralExpense && !pGRVInvoices[i].Details[j].IsGeneralExpense)
                            {
                                // With pExclTax set, only zero-rated non-general lines are added,
                                // at subtotal. Otherwise only taxed non-general lines are added,
                                // at total with their tax.
                                if (pExclTax)
                                {
                                    if (pGRVInvoices[i].Details[j].TaxPercentage == 0)
                                        pBalance += subtotal;
                                }
                                else
                                {
                                    if (pGRVInvoices[i].Details[j].TaxPercentage != 0)
                                    {
                                        pBalance += total;
                                        pTaxBalance += (total - subtotal);
                                    }
                                }
                            }
                        }
                    }
                }

            }
            catch (Exception ex)
            { CustomLogger.CreateLog(SdlCache.ActiveVenue.VenueID, LordaliaLogType.Exception, "", ex); }
        }

        /// <summary>
        /// Single-reconciliation form of isExpense.
        /// </summary>
        private static bool isExpense(AccountingTransStruct pTran, ReportAccountingType AccountingType, int pReconID)
        {
            return isExpense(pTran, AccountingType, pReconID, pReconID);
        }

        /// <summary>
        /// Reports whether one transaction counts as an expense. It needs a positive ExpenseTypeID
        /// and no payment type, and it rejects refunds, expense type 24 and GL codes ending in "
        /// (Credit Note)". Outside the special-cased type, non-reversals outside the range are also
        /// rejected.
        /// </summary>
        private static bool isExpense(AccountingTransStruct pTran, ReportAccountingType AccountingType, int pStartReconID, int pReconID)
        {
            if (AccountingType != ReportAccountingType.Nightsbridge)
            {
                if ((pTran.ReconID < pStartReconID || pTran.ReconID > pReconID) && !pTran.IsReversal)
                    return false;
            }

            if (pTran.ExpenseTypeID <= 0 || pTran.PaymentTypeID > 0)
                return false;

            if (pTran.IsReFund)
                return false;

            // The special-cased type also requires ExcludeFromOthers to be set and rejects expense
            // type 6.
            if (AccountingType == ReportAccountingType.Nightsbridge)
            {
                if (pTran.GLCode.EndsWith(" (Credit Note)") || !pTran.ExcludeFromOthers || pTran.IsReFund || pTran.ExpenseTypeID == 6)
                    return false;
            }

            // This check applies to every accounting type. GLCode is read without a null check,
            // and with no try block a null GLCode throws to the caller.
            if (pTran.ExpenseTypeID == 24 || pTran.GLCode.EndsWith(" (Credit Note)"))
                return false;

            return true;
        }
    }
}
