/*
 * Builds the drill-down sub-rows shown under one row of the day-end accounting summary export. The
 * public entry points take or fetch an AccountingExportStruct for a reconciliation range. The main
 * builder then walks its transactions and filters them by the parent row's TagStruct: GL code,
 * section flags, deposit, payment, tax and revenue-centre rules. It emits one
 * AccountingSummaryExportRow per invoice (POS mode), payment, expense or sales transaction, or,
 * for the suppliers GL code, one row per supplier from each GRV list. The getBalances helpers sum
 * amount and tax per GL code and invoice, and errors are logged with the rows built so far still
 * returned.
 */
using System;
using System.Collections.Generic;

using Logging;
using Infrastructure.Common.Enums;
using Infrastructure.Common.Models;
using Infrastructure.Common.Structs;

namespace BelraBex
{
    public partial class DayEndAnalysisClass
    {
        /// <summary>
        /// Merges an amount into pData.Details keyed on the pair (GL code, tax percentage). If a
        /// matching entry exists its Amount grows, otherwise a new entry starts with this balance.
        /// Adding 100 then 50 for GL "4000" at 15.0 gives one entry of 150, while the same GL at
        /// 0.0 stays a separate entry.
        /// </summary>
        private static void addDetails(ref AccountingExportStruct pData, string pGLCode, decimal balance, double pTaxPerc)
        {
            // The tax percentage is compared as an exact double, so 15.0 and 15.0000001 land in
            // different entries; FindIndex returns -1 when nothing matches, which sends control to
            // the Add branch.
            int myRow = pData.Details.FindIndex(P => P.GLCode == pGLCode && P.TaxPerc == pTaxPerc);
            if (myRow >= 0)
            {
                // The entry is copied into a local, changed and written back to the same index.
                // Without the write-back, the change would be lost whenever the list holds
                // value-type elements.
                AccountingExportDetailsStruct myRec = pData.Details[myRow];
                myRec.Amount += balance;
                pData.Details[myRow] = myRec;
            }
            else
            {
                pData.Details.Add(new AccountingExportDetailsStruct { GLCode = pGLCode, Amount = balance, TaxPerc = pTaxPerc });
            }
        }

        /// <summary>
        /// Treats a date as unset when it equals either SqlDateTime.MinValue cast to DateTime or
        /// DateTime.MinValue. This covers values read back from SQL Server as well as values never
        /// assigned in .NET.
        /// </summary>
        private static Boolean isDateMinValue(DateTime pDate)
        {
            // Both sentinels are checked because the SQL minimum is later than DateTime.MinValue,
            // so a check against one would miss dates defaulted to the other.
            return (pDate == ((DateTime)System.Data.SqlTypes.SqlDateTime.MinValue) || pDate == DateTime.MinValue);
        }

        /// <summary>
        /// Entry point for the close-and-post screen. It packs the supplied opening/closing
        /// balances, dates and debtor into an AccountingExportBalances object and asks
        /// GarletorAccountingExports for the export data of the single reconciliation pReconID. It
        /// then builds sub-rows in POS account-code mode from that prefetched data.
        /// </summary>
        public static List<AccountingSummaryExportRow> GetCloseAndPostAccountingSummarySubItems(AccountingSummaryExportRow pItem, int pReconID, DateTime pCloseDate, decimal pClosingBalance, string pDebtor, decimal pOpeningBalance, DateTime pPrevCloseDate, DateTime pDateExported, Boolean pDisplayRevCentres)
        {
            AccountingExportBalances myBalances = new AccountingExportBalances();
            myBalances.CloseDate = pCloseDate;
            myBalances.ClosingBalance = pClosingBalance;
            myBalances.Debtor = pDebtor;
            myBalances.OpeningBalance = pOpeningBalance;
            myBalances.PrevCloseDate = pPrevCloseDate;

            // pDateExported is passed through so the fetched data matches that export; the
            // returned struct carries these balances, and later the builder reads
            // Balances.CloseDate and Balances.Debtor from it.
            AccountingExportStruct myData = GarletorAccountingExports.GetAccountingExportData(pReconID, myBalances, pDateExported);

            // POS mode makes the builder use myData as given rather than fetching month-end data,
            // and it turns on invoice grouping and the AdjustNegativeAmount sign handling.
            ReportAccountingType myAccountingType = ReportAccountingType.POSAccountCodes;

            return AccountingSummaryExportPrintReportSubItems(pItem, pReconID, myAccountingType, pDisplayRevCentres, myData);
        }

        /// <summary>
        /// Single-reconciliation overload: it forwards pReconID as both the start and the end of
        /// the range, so the range filter keeps only transactions of that one reconciliation (plus
        /// reversals).
        /// </summary>
        public static List<AccountingSummaryExportRow> AccountingSummaryExportPrintReportSubItems(AccountingSummaryExportRow pItem, int pReconID, ReportAccountingType AccountingType, Boolean pDisplayRevCentres, AccountingExportStruct pReportData = new AccountingExportStruct())
        {
            return AccountingSummaryExportPrintReportSubItems(pItem, pReconID, pReconID, AccountingType, pDisplayRevCentres, pReportData);
        }

        /// <summary>
        /// Builds the sub-rows for parent row pItem over reconciliations pStartReconID to pReconID
        /// inclusive. The parent's Tag decides which transactions belong under it. The result can
        /// be empty, and on an exception it holds whatever was added before the failure.
        /// </summary>
        public static List<AccountingSummaryExportRow> AccountingSummaryExportPrintReportSubItems(AccountingSummaryExportRow pItem, int pStartReconID, int pReconID, ReportAccountingType AccountingType, Boolean pDisplayRevCentres, AccountingExportStruct pReportData = new AccountingExportStruct())
        {
            AccountingExportStruct ReportData;
            // Picks the data source. POS mode always uses pReportData, even the empty default
            // struct, which then yields no transaction rows. Every other mode fetches month-end
            // summary data for the range unless the caller already supplied transactions.
            switch (AccountingType)
            {
                case ReportAccountingType.POSAccountCodes:
                    ReportData = pReportData;
                    break;
                default:
                    if (GarletorCache.ListIsNullOrEmpty(pReportData.Transactions))
                    {
                        ReportData = GarletorMonthEnds.GetAcountingSummaryData(AccountingType, pStartReconID, pReconID);
                    }
                    else
                    {
                        ReportData = pReportData;
                    }
                    break;
            }

            // Folio text, reset before each payment, expense or sales row so a reservation number
            // from an earlier transaction is never carried over to the next row.
            String xTransNr = string.Empty;
            List<AccountingSummaryExportRow> SubItems = new List<AccountingSummaryExportRow>();
            
            // All row building runs inside this try; any exception is logged in the catch below
            // and SubItems is still returned with the rows added so far.
            try
            {
                AccountingSummaryExportRow myItem;
                // The parent row's tag is the filter template. Its GLCode, section flags (sales,
                // expense, payment, deposit, credit note, returned, accommodation), TaxID,
                // TaxPercentage and PosRevenueID are matched against each transaction below.
                TagStruct myTag = pItem.Tag;
                TagStruct myItemTag = new TagStruct();

                // Invoice IDs that already produced (or were checked for) a grouped invoice row in
                // this call, so each invoice appears at most once under the parent.
                List<int> myPostedInvoices = new List<int>();
                // Distinct positive invoice IDs present in the data; it is filled only in POS
                // mode, so the grouped-invoice path below runs only then.
                List<int> myInvoices = new List<int>();

                GarletorVenueInfoModel xIsDepositVenue = null;

                double xTaxPercentage = 0.0;

                try
                {
                    if (!string.IsNullOrEmpty(pItem.TaxPercentage))
                    {
                        xTaxPercentage = Convert.ToDouble(pItem.TaxPercentage);
                    }
                }
                catch { }

                // First pass over the transactions, collecting invoice IDs before any row is built
                // so the second pass can check membership.
                if (ReportData.Transactions != null && ReportData.Transactions.Count > 0)
                {
                    for (int i = 0; i < ReportData.Transactions.Count; i++)
                    {
                        if (AccountingType == ReportAccountingType.POSAccountCodes)
                        {
                            if (ReportData.Transactions[i].InvoiceID > 0)
                            {
                                if (!myInvoices.Contains(ReportData.Transactions[i].InvoiceID))
                                {
                                    myInvoices.Add(ReportData.Transactions[i].InvoiceID);
                                }
                            }
                        }
                    }
                }

                // Parent rows on any GL code other than the suppliers code are built from
                // transactions; the suppliers code is built from GRV invoices and credit notes in
                // the else branch.
                if (myTag.GLCode != mSuppliersGLCode)
                {
                    if (ReportData.Transactions != null && ReportData.Transactions.Count > 0)
                    {
                        for (int i = 0; i < ReportData.Transactions.Count; i++)
                        {
                            // Outside POS mode the transactions come from a month-end range and
                            // must be narrowed first. A credit-note parent keeps only transactions
                            // with a CreditNoteID. Any other parent drops credit notes and drops
                            // transactions outside the range unless they are reversals.
                            if (AccountingType != ReportAccountingType.POSAccountCodes)
                            {
                                if (myTag.IsCreditNote)
                                {
                                    if (ReportData.Transactions[i].CreditNoteID <= 0)
                                    {
                                        continue;
                                    }
                                }
                                else
                                {
                                    // Range check with start 10 and end 12: a ReconID of 9 or 13
                                    // is skipped unless IsReversal is set, while 10, 11 and 12
                                    // pass on to the credit-note test.
                                    if (ReportData.Transactions[i].ReconID < pStartReconID || ReportData.Transactions[i].ReconID > pReconID)
                                    {
                                        if (!ReportData.Transactions[i].IsReversal)
                                        {
                                            continue;
                                        }
                                    }

                                    if (ReportData.Transactions[i].CreditNoteID > 0)
                                    {
                                        continue;
                                    }
                                }
                            }

                            // Only transactions posted to the parent's GL code go further; all
                            // remaining filters are nested under this match.
                            if (ReportData.Transactions[i].GLCode == myTag.GLCode)
                            {
                                if (!myTag.IsCreditNote)
                                {
                                    // For non-credit-note parents, a returned transaction always
                                    // passes here. Others pass only when isSales for the range
                                    // agrees with whether the parent is a sales section, so sales
                                    // rows and non-sales rows on the same GL code do not mix.
                                    if (!(ReportData.Transactions[i].IsReturned || myTag.IsSalesSection == isSales(ReportData.Transactions[i], pStartReconID, pReconID, AccountingType)))
                                    {
                                        continue;
                                    }
                                }

                                // With revenue centres shown, each parent row stands for one
                                // centre, so transactions from other PosRevenueID values are
                                // skipped; without them every centre is pooled.
                                if (pDisplayRevCentres)
                                {
                                    if (ReportData.Transactions[i].PosRevenueID != myTag.PosRevenueID)
                                    {
                                        continue;
                                    }
                                }

                                // Within a non-returned sales section, a product-linked
                                // transaction must match the parent's accommodation flag,
                                // splitting accommodation sales from other product sales.
                                // Transactions with no ProductID skip this test.
                                if (myTag.IsSalesSection && !myTag.IsReturned)
                                {
                                    if (ReportData.Transactions[i].ProductID > 0)
                                    {
                                        if (myTag.IsAccom != SdhProduct.IsAccommodation(ReportData.Transactions[i].ProductID))
                                        {
                                            continue;
                                        }
                                    }
                                }

                                // In a sales section only transactions whose ReturnedDate is unset
                                // (either minimum sentinel) go on; non-sales sections ignore the
                                // returned date.
                                if ((isDateMinValue(ReportData.Transactions[i].ReturnedDate) || !myTag.IsSalesSection))
                                {
                                    // The transaction's expense classification for the range must
                                    // agree with the parent's IsExpenseSection, otherwise nothing
                                    // is emitted for it.
                                    if (myTag.IsExpenseSection == isExpense(ReportData.Transactions[i], AccountingType, pStartReconID, pReconID))
                                    {
                                        if (myTag.IsExpenseSection)
                                        {
                                            // Expense-section parents are split into deposit and
                                            // non-deposit rows; the deposit test is evaluated
                                            // against the reconciliation close date.
                                            if (myTag.IsDeposit != GarletorAccountingExports.IsDeposit(ReportData.Transactions[i], ReportData.Balances.CloseDate))
                                            {
                                                continue;
                                            }
                                        }

                                        // In POS mode the same deposit split applies to every
                                        // parent not flagged ExcludeOthers. An expense-section
                                        // parent in POS mode is therefore tested twice with the
                                        // same outcome.
                                        if (AccountingType == ReportAccountingType.POSAccountCodes)
                                        { 
                                            if (!myTag.ExcludeOthers)
                                            {
                                                if (myTag.IsDeposit != GarletorAccountingExports.IsDeposit(ReportData.Transactions[i], ReportData.Balances.CloseDate))
                                                {
                                                    continue;
                                                }
                                            }
                                        }

                                        // A transaction counts as a payment when it has a payment
                                        // type or is a refund, and this must agree with the
                                        // parent's IsPayment. This decides which of the branches
                                        // below can produce a row.
                                        if (myTag.IsPayment == (ReportData.Transactions[i].PaymentTypeID > 0 || ReportData.Transactions[i].IsReFund))
                                        {
                                            if (myTag.IsPayment)
                                            {
                                                // Payment transactions that the active venue's
                                                // accounting system cannot post as of the close date
                                                // are left out of the drill-down.
                                                if (!GarletorAccountingExports.CanPostToAccountingSystem(GarletorCache.ActiveVenue.AccountingSystem, ReportData.Transactions[i], ReportData.Balances.CloseDate))
                                                {
                                                    continue;
                                                }
                                            }
                                            
                                            // Grouped invoice path, POS mode only. A transaction
                                            // with an invoice produces at most one row per
                                            // invoice, totalled across all matching transactions
                                            // by getBalances. This path excludes the
                                            // single-transaction payment branch for that
                                            // transaction even when no row is emitted.
                                            if (ReportData.Transactions[i].InvoiceID > 0 && AccountingType == ReportAccountingType.POSAccountCodes)
                                            {
                                                if (!myTag.IsPaymentMade)
                                                {
                                                    // Parents flagged IsPaymentMade never show grouped
                                                    // invoice rows. An invoice already in
                                                    // myPostedInvoices is skipped, so later transactions
                                                    // of the same invoice add nothing.
                                                    if (!myPostedInvoices.Contains(ReportData.Transactions[i].InvoiceID) && !GarletorCache.ListIsNullOrEmpty(myInvoices))
                                                    {
                                                        if (myInvoices.Contains(ReportData.Transactions[i].InvoiceID))
                                                        {
                                                            if (myTag.IsPayment)
                                                            {
                                                                // For payment parents the transaction must match the
                                                                // parent's deposit status, and deposit parents must
                                                                // also match its reversal flag, before the invoice
                                                                // is claimed.
                                                                if (myTag.IsDeposit != GarletorAccountingExports.IsDeposit(ReportData.Transactions[i], ReportData.Balances.CloseDate))
                                                                {
                                                                    continue;
                                                                }

                                                                if (myTag.IsDeposit)
                                                                {
                                                                    if (myTag.IsReversal != ReportData.Transactions[i].IsReversal)
                                                                    {
                                                                        continue;
                                                                    }
                                                                }
                                                            }

                                                            // The invoice is marked as posted before its total
                                                            // is known, so an invoice whose total is zero is
                                                            // still not looked at again for this parent.
                                                            myPostedInvoices.Add(ReportData.Transactions[i].InvoiceID);

                                                            decimal xInclTax;
                                                            decimal xTaxAmount;

                                                            // Sums the including-tax amount and the tax of this
                                                            // GL code and invoice. The tax key pairs the
                                                            // parent's TaxID with its parsed percentage, and the
                                                            // full reconciliation range is passed along.
                                                            getBalances(ReportData.Transactions[i].GLCode, ReportData.Transactions[i].InvoiceID, myTag, new KeyValuePair<int, double>(myTag.TaxID, xTaxPercentage), ReportData, AccountingType, pStartReconID, pReconID, out xInclTax, out xTaxAmount);

                                                            // Invoices that total zero produce no row. For
                                                            // example, a sale of 115 and a matching reversal of
                                                            // -115 cancel out and the invoice is silently
                                                            // dropped.
                                                            if (xInclTax != 0)
                                                            {
                                                                if (AccountingType == ReportAccountingType.POSAccountCodes)
                                                                {
                                                                    // AdjustNegativeAmount flips both figures in POS
                                                                    // mode, so 115 incl and 15 tax are shown as -115 and
                                                                    // -15.
                                                                    if (ReportData.Transactions[i].AdjustNegativeAmount)
                                                                    {
                                                                        xInclTax *= -1M;
                                                                        xTaxAmount *= -1M;
                                                                    }
                                                                }

                                                                myItem = new AccountingSummaryExportRow();
                                                                // The debtor column becomes an indented label of
                                                                // invoice number and invoice date, for example
                                                                // invoice 1234 gives "  1234 - " followed by the
                                                                // date in dd/MM/yyyy form.
                                                                myItem.Debtor = "  " + ReportData.Transactions[i].InvoiceID.ToString() + " - " + ReportData.Transactions[i].InvoiceDate.ToString("dd/MM/yyyy");

                                                                myItemTag = new TagStruct();
                                                                myItemTag.GLCode = myTag.GLCode;
                                                                myItemTag.InvoiceID = ReportData.Transactions[i].InvoiceID;

                                                                // Payment flags are copied only when the transaction
                                                                // has a payment type, so a refund without one yields
                                                                // a tag with IsPayment left false.
                                                                if (ReportData.Transactions[i].PaymentTypeID > 0)
                                                                {
                                                                    myItemTag.IsPayment = true;
                                                                    myItemTag.IsDeposit = myTag.IsDeposit;
                                                                    myItemTag.IsPaymentMade = myTag.IsPaymentMade;
                                                                    myItemTag.IsInvoiced = myTag.IsInvoiced;
                                                                }

                                                                myItemTag.ExcludeOthers = myTag.ExcludeOthers;
                                                                myItemTag.IsExpense = myTag.IsExpense;
                                                                myItemTag.IsSalesSection = myTag.IsSalesSection;
                                                                myItemTag.IsAccom = myTag.IsAccom;
                                                                myItemTag.TaxPercentage = xTaxPercentage;
                                                                myItemTag.TaxID = myTag.TaxID;
                                                                myItemTag.PosRevenueID = myTag.PosRevenueID;

                                                                myItem.Tag = myItemTag;
                                                                myItem.GLCode = ReportData.Transactions[i].GLCode.ToString();
                                                                myItem.GLDescription = ReportData.Transactions[i].GLDescription.ToString();
                                                                myItem.Folio = string.Empty;
                                                                myItem.EffectiveDate = string.Empty;
                                                                myItem.BankDate = string.Empty;
                                                                myItem.CaptureDate = string.Empty;
                                                                // Excluding-tax is derived rather than stored: 115
                                                                // incl with 15 tax gives 100.
                                                                myItem.ExclTax = formatStringForDayEnd(xInclTax - xTaxAmount);
                                                                myItem.Tax = formatStringForDayEnd(xTaxAmount);
                                                                myItem.InclTax = formatStringForDayEnd(xInclTax);
                                                                // The percentage shown is the parent's parsed value,
                                                                // not the transaction's own TaxPercentage.
                                                                myItem.TaxPercentage = formatStringForDayEnd(Convert.ToDecimal(xTaxPercentage));
                                                                // Type precedence is payment, then expense, then
                                                                // sales, so a transaction carrying both a payment
                                                                // type and an expense type is reported as a payment.
                                                                if (ReportData.Transactions[i].PaymentTypeID > 0)
                                                                {
                                                                    myItem.TransTypeID = tranType.Payment;
                                                                }
                                                                else if (ReportData.Transactions[i].ExpenseTypeID > 0)
                                                                {
                                                                    myItem.TransTypeID = tranType.Expense;
                                                                }
                                                                else
                                                                {
                                                                    myItem.TransTypeID = tranType.Sales;
                                                                }

                                                                // The drop-down name is read from the tag only after
                                                                // the tag is assigned to the row, so it reflects the
                                                                // fields set above.
                                                                myItem.SubRowDropDownName = myItem.Tag.Description;
                                                                SubItems.Add(myItem);
                                                            }
                                                        }
                                                    }
                                                }
                                            }
                                            else if (ReportData.Transactions[i].PaymentTypeID > 0)
                                            {
                                                if (myTag.IsPayment)
                                                {
                                                    // The transaction's deposit status must equal the
                                                    // parent's. Deposit parents are further split by
                                                    // reversal flag, so a deposit and its reversal show
                                                    // under different rows.
                                                    if (myTag.IsDeposit == GarletorAccountingExports.IsDeposit(ReportData.Transactions[i], ReportData.Balances.CloseDate))
                                                    {
                                                        if (myTag.IsDeposit)
                                                        {
                                                            if (myTag.IsReversal != ReportData.Transactions[i].IsReversal)
                                                            {
                                                                continue;
                                                            }
                                                        }

                                                        // Payment-made parents accept only discrepancy
                                                        // payments with no invoice. Every other payment
                                                        // parent rejects exactly those, so an uninvoiced
                                                        // discrepancy appears under payment-made rows only.
                                                        if (myTag.IsPaymentMade)
                                                        {
                                                            if (ReportData.Transactions[i].InvoiceID > 0 || ReportData.Transactions[i].PaymentTypeID != (int)Venue_Payment_Types.Discrepancys)
                                                            {
                                                                continue;
                                                            }
                                                        }
                                                        else if (ReportData.Transactions[i].PaymentTypeID == (int)Venue_Payment_Types.Discrepancys && ReportData.Transactions[i].InvoiceID <= 0)
                                                        {
                                                            continue;
                                                        }

                                                        // Payment amount taken as stored; in POS mode
                                                        // AdjustNegativeAmount flips it, so 200 becomes
                                                        // -200.
                                                        decimal myXAmount = ReportData.Transactions[i].Amount;

                                                        if (AccountingType == ReportAccountingType.POSAccountCodes)
                                                        {
                                                            if (ReportData.Transactions[i].AdjustNegativeAmount)
                                                            {
                                                                myXAmount *= -1;
                                                            }
                                                        }

                                                        xTransNr = string.Empty;
                                                        // The folio shows the reservation number only when
                                                        // the transaction has one; otherwise it stays empty
                                                        // from the reset above.
                                                        if (ReportData.Transactions[i].ReservationID > 0)
                                                        {
                                                            xTransNr = ReportData.Transactions[i].ReservationID.ToString();
                                                        }

                                                        // The debtor defaults to the balances' debtor. For
                                                        // deposit parents it becomes the active venue's
                                                        // PastelGLDepositCode when that code is set, and
                                                        // stays the default when the venue or code is
                                                        // missing.
                                                        String xDebtor = ReportData.Balances.Debtor;

                                                        if (myTag.IsDeposit)
                                                        {
                                                            xIsDepositVenue = GarletorCache.ActiveVenue;
                                                            if (xIsDepositVenue != null && !string.IsNullOrEmpty(xIsDepositVenue.PastelGLDepositCode))
                                                            {
                                                                xDebtor = xIsDepositVenue.PastelGLDepositCode;
                                                            }
                                                        }

                                                        myItem = new AccountingSummaryExportRow();
                                                        myItem.Debtor = "  " + xDebtor;

                                                        myItemTag = new TagStruct();
                                                        myItemTag.GLCode = myTag.GLCode;
                                                        myItemTag.TransactionID = ReportData.Transactions[i].TransactionID;
                                                        myItemTag.ReservationID = ReportData.Transactions[i].ReservationID;
                                                        myItemTag.AccountID = ReportData.Transactions[i].AccountID;
                                                        myItemTag.IsPayment = true;
                                                        // Recomputed from the transaction; the deposit test
                                                        // above guarantees it equals the parent's IsDeposit.
                                                        myItemTag.IsDeposit = GarletorAccountingExports.IsDeposit(ReportData.Transactions[i], ReportData.Balances.CloseDate);
                                                        myItemTag.IsPaymentMade = myTag.IsPaymentMade;
                                                        myItemTag.IsInvoiced = myTag.IsInvoiced;
                                                        myItem.Tag = myItemTag;

                                                        myItem.GLCode = ReportData.Transactions[i].GLCode;
                                                        myItem.GLDescription = ReportData.Transactions[i].Description;
                                                        myItem.Folio = xTransNr;
                                                        myItem.EffectiveDate = ReportData.Transactions[i].EffectiveDate.ToString("dd/MM/yyyy");
                                                        myItem.BankDate = ReportData.Transactions[i].BankDate.ToString("dd/MM/yyyy");
                                                        myItem.CaptureDate = ReportData.Transactions[i].CreatedDate.ToString("dd/MM/yyyy");
                                                        myItem.ExclTax = string.Empty;
                                                        myItem.Tax = string.Empty;
                                                        myItem.InclTax = string.Empty;
                                                        myItem.TaxPercentage = string.Empty;
                                                        // Payments report only a credit total; the tax
                                                        // columns stay blank because no tax split is made
                                                        // for them.
                                                        myItem.TotalCredit = formatStringForDayEnd(myXAmount);
                                                        myItem.TransTypeID = tranType.Payment;
                                                        myItem.SubRowDropDownName = myItem.Tag.Description;
                                                        SubItems.Add(myItem);
                                                    }
                                                }
                                            }
                                            else if (ReportData.Transactions[i].ExpenseTypeID > 0)
                                            {
                                                if (AccountingType == ReportAccountingType.POSAccountCodes)
                                                {
                                                    // In POS mode the transaction's ExcludeFromOthers
                                                    // flag must equal the parent's ExcludeOthers,
                                                    // keeping excluded and ordinary expenses under
                                                    // separate rows.
                                                    if (myTag.ExcludeOthers != ReportData.Transactions[i].ExcludeFromOthers)
                                                    {
                                                        continue;
                                                    }
                                                }

                                                xTransNr = string.Empty;
                                                if (ReportData.Transactions[i].ReservationID > 0)
                                                {
                                                    xTransNr = ReportData.Transactions[i].ReservationID.ToString();
                                                }

                                                // When the parent row has no tax percentage text,
                                                // every surviving expense transaction gets a row
                                                // with only a credit total and no tax columns.
                                                if (string.IsNullOrEmpty(pItem.TaxPercentage))
                                                {
                                                    decimal myXamount = ReportData.Transactions[i].Amount;

                                                    // Sign rule: POS mode flips only when
                                                    // AdjustNegativeAmount is set. Other modes flip
                                                    // every amount under a credit-note parent, so a 50
                                                    // credit note line shows as -50.
                                                    if (AccountingType == ReportAccountingType.POSAccountCodes)
                                                    {
                                                        if (ReportData.Transactions[i].AdjustNegativeAmount)
                                                        {
                                                            myXamount *= -1M;
                                                        }
                                                    }
                                                    else if(myTag.IsCreditNote)
                                                    {
                                                        myXamount *= -1M;
                                                    }

                                                    myItem = new AccountingSummaryExportRow();
                                                    myItem.Debtor = "  " + ReportData.Balances.Debtor;

                                                    myItemTag = new TagStruct();
                                                    myItemTag.GLCode = myTag.GLCode;
                                                    myItemTag.TransactionID = ReportData.Transactions[i].TransactionID;
                                                    myItemTag.ReservationID = ReportData.Transactions[i].ReservationID;
                                                    myItemTag.AccountID = ReportData.Transactions[i].AccountID;
                                                    myItemTag.ExcludeOthers = myTag.ExcludeOthers;
                                                    myItemTag.IsExpense = myTag.IsExpense;
                                                    myItemTag.TaxPercentage = ReportData.Transactions[i].TaxPercentage;
                                                    myItem.Tag = myItemTag;
                                                    myItem.GLCode = ReportData.Transactions[i].GLCode;
                                                    myItem.GLDescription = ReportData.Transactions[i].Description;
                                                    myItem.Folio = xTransNr;
                                                    myItem.EffectiveDate = ReportData.Transactions[i].EffectiveDate.ToString("dd/MM/yyyy");
                                                    myItem.BankDate = string.Empty;
                                                    myItem.CaptureDate = ReportData.Transactions[i].CreatedDate.ToString("dd/MM/yyyy");
                                                    myItem.ExclTax = string.Empty;
                                                    myItem.Tax = string.Empty;
                                                    myItem.TotalCredit = formatStringForDayEnd(myXamount);
                                                    myItem.TransTypeID = tranType.Expense;
                                                    myItem.SubRowDropDownName = myItem.Tag.Description;
                                                    SubItems.Add(myItem);
                                                }
                                                else if (ReportData.Transactions[i].TaxPercentage == myTag.TaxPercentage)
                                                {
                                                    if (ReportData.Transactions[i].TaxID == myTag.TaxID)
                                                    {
                                                        decimal myXamount = ReportData.Transactions[i].Amount;
                                                        decimal myXtaxamount = ReportData.Transactions[i].TaxAmount;

                                                        // Amount and tax are flipped together under the same
                                                        // sign rule as above, so ExclTax below stays
                                                        // consistent: -115 and -15 give -100.
                                                        if (AccountingType == ReportAccountingType.POSAccountCodes)
                                                        {
                                                            if (ReportData.Transactions[i].AdjustNegativeAmount)
                                                            {
                                                                myXamount *= -1M;
                                                                myXtaxamount *= -1M;
                                                            }
                                                        }
                                                        else if (myTag.IsCreditNote)
                                                        {
                                                            myXamount *= -1M;
                                                            myXtaxamount *= -1M;
                                                        }

                                                        myItem = new AccountingSummaryExportRow();
                                                        myItem.Debtor = "  " + ReportData.Balances.Debtor;

                                                        myItemTag = new TagStruct();
                                                        myItemTag.GLCode = myTag.GLCode;
                                                        myItemTag.TransactionID = ReportData.Transactions[i].TransactionID;
                                                        myItemTag.ReservationID = ReportData.Transactions[i].ReservationID;
                                                        myItemTag.AccountID = ReportData.Transactions[i].AccountID;
                                                        myItemTag.TaxPercentage = ReportData.Transactions[i].TaxPercentage;
                                                        myItemTag.TaxID = ReportData.Transactions[i].TaxID;
                                                        myItem.Tag = myItemTag;
                                                        myItem.GLCode = ReportData.Transactions[i].GLCode;
                                                        myItem.GLDescription = ReportData.Transactions[i].Description;
                                                        myItem.Folio = xTransNr;
                                                        myItem.EffectiveDate = ReportData.Transactions[i].EffectiveDate.ToString("dd/MM/yyyy");
                                                        myItem.BankDate = string.Empty;
                                                        myItem.CaptureDate = ReportData.Transactions[i].CreatedDate.ToString("dd/MM/yyyy");
                                                        myItem.ExclTax = formatStringForDayEnd(myXamount - myXtaxamount);
                                                        myItem.Tax = formatStringForDayEnd(myXtaxamount);
                                                        myItem.InclTax = formatStringForDayEnd(myXamount);
                                                        myItem.TaxPercentage = formatStringForDayEnd(Convert.ToDecimal(ReportData.Transactions[i].TaxPercentage));
                                                        myItem.TransTypeID = tranType.Expense;
                                                        myItem.SubRowDropDownName = myItem.Tag.Description;
                                                        SubItems.Add(myItem);
                                                    }
                                                }
                                            }
                                            else if (ReportData.Transactions[i].TaxPercentage == myTag.TaxPercentage)
                                            {
                                                if (ReportData.Transactions[i].TaxID == myTag.TaxID)
                                                {
                                                    xTransNr = string.Empty;
                                                    if (ReportData.Transactions[i].ReservationID > 0)
                                                    {
                                                        xTransNr = ReportData.Transactions[i].ReservationID.ToString();
                                                    }

                                                    decimal myXamount = ReportData.Transactions[i].Amount;
                                                    decimal myXtaxamount = ReportData.Transactions[i].TaxAmount;

                                                    // Sales amounts are flipped only for credit-note
                                                    // parents outside POS mode; AdjustNegativeAmount is
                                                    // not consulted in this branch.
                                                    if (myTag.IsCreditNote && AccountingType != ReportAccountingType.POSAccountCodes)
                                                    {
                                                        myXamount *= -1M;
                                                        myXtaxamount *= -1M;
                                                    }

                                                    myItem = new AccountingSummaryExportRow();
                                                    myItem.Debtor = "  " + ReportData.Balances.Debtor;

                                                    myItemTag = new TagStruct();
                                                    myItemTag.GLCode = myTag.GLCode;
                                                    myItemTag.TransactionID = ReportData.Transactions[i].TransactionID;
                                                    myItemTag.ReservationID = ReportData.Transactions[i].ReservationID;
                                                    myItemTag.AccountID = ReportData.Transactions[i].AccountID;
                                                    myItemTag.TaxPercentage = ReportData.Transactions[i].TaxPercentage;
                                                    myItemTag.TaxID = ReportData.Transactions[i].TaxID;
                                                    myItem.Tag = myItemTag;
                                                    myItem.GLCode = ReportData.Transactions[i].GLCode;
                                                    myItem.GLDescription = ReportData.Transactions[i].Description;
                                                    myItem.Folio = xTransNr;
                                                    myItem.EffectiveDate = ReportData.Transactions[i].EffectiveDate.ToString("dd/MM/yyyy");
                                                    myItem.BankDate = string.Empty;
                                                    myItem.CaptureDate = ReportData.Transactions[i].CreatedDate.ToString("dd/MM/yyyy");
                                                    // As with invoices, excluding-tax is amount minus
                                                    // tax, and the percentage shown is the transaction's
                                                    // own.
                                                    myItem.ExclTax = formatStringForDayEnd(myXamount - myXtaxamount);
                                                    myItem.Tax = formatStringForDayEnd(myXtaxamount);
                                                    myItem.InclTax = formatStringForDayEnd(myXamount);
                                                    myItem.TaxPercentage = formatStringForDayEnd(Convert.ToDecimal(ReportData.Transactions[i].TaxPercentage));
                                                    myItem.TransTypeID = tranType.Sales;
                                                    myItem.SubRowDropDownName = myItem.Tag.Description;
                                                    SubItems.Add(myItem);
                                                }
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
                    // Suppliers already reported from the GRV invoice list, so each supplier gets
                    // at most one row from it however many invoices it has.
                    List<string> xSupplierList = new List<string>();
                    if (ReportData.GRVInvoices != null && ReportData.GRVInvoices.Count > 0)
                    {
                        decimal myBalance;
                        decimal myTaxBalance;
                        for (int i = 0; i < ReportData.GRVInvoices.Count; i++)
                        {
                            if (!xSupplierList.Contains(ReportData.GRVInvoices[i].SupplierName))
                            {
                                xSupplierList.Add(ReportData.GRVInvoices[i].SupplierName);
                                myBalance = 0M;
                                myTaxBalance = 0M;

                                // The parent's debtor label picks the calculation, first match
                                // winning: "General Expenses", "C.O.S." (with the EXCL variant
                                // detected case-insensitively), "Delivery Fee", then "Discount". A
                                // label matching none leaves the balance at 0 and no row is added.
                                if (pItem.Debtor.Contains("General Expenses"))
                                {
                                    // These two calls pass the balances before the invoice and
                                    // credit-note lists; the Delivery Fee and Discount calls use
                                    // the overload that takes only the invoice list and returns
                                    // the balances last.
                                    getGRVBalances(true, false, ReportData.GRVInvoices[i].SupplierName, out myBalance, out myTaxBalance, ReportData.GRVInvoices, ReportData.GRVCreditNotes);

                                }
                                else if (pItem.Debtor.Contains("C.O.S."))
                                {
                                    getGRVBalances(false, pItem.Debtor.ToUpper().Contains("EXCL"), ReportData.GRVInvoices[i].SupplierName, out myBalance, out myTaxBalance, ReportData.GRVInvoices, ReportData.GRVCreditNotes);
                                }
                                else if (pItem.Debtor.Contains("Delivery Fee"))
                                {
                                    getGRVBalances(true, false, ReportData.GRVInvoices[i].SupplierName, ReportData.GRVInvoices, out myBalance, out myTaxBalance);
                                }
                                else if (pItem.Debtor.Contains("Discount"))
                                {
                                    getGRVBalances(false, true, ReportData.GRVInvoices[i].SupplierName, ReportData.GRVInvoices, out myBalance, out myTaxBalance);
                                }

                                // A supplier whose selected balance is zero is left out entirely.
                                if (myBalance != 0)
                                {
                                    myItem = new AccountingSummaryExportRow();
                                    myItem.Debtor = string.Empty;

                                    myItemTag = new TagStruct();
                                    // The tag records the suppliers GL code, the supplier name and
                                    // the parent's label, which is the information a further
                                    // drill-down needs to identify this supplier row.
                                    myItemTag.GLCode = mSuppliersGLCode;
                                    myItemTag.SupplierName = ReportData.GRVInvoices[i].SupplierName;
                                    myItemTag.Parent = pItem.Debtor;
                                    myItem.Tag = myItemTag;

                                    myItem.GLCode = string.Empty;
                                    myItem.GLDescription = ReportData.GRVInvoices[i].SupplierName;
                                    myItem.Folio = string.Empty;
                                    myItem.EffectiveDate = string.Empty;
                                    myItem.BankDate = string.Empty;
                                    myItem.CaptureDate = string.Empty;
                                    myItem.ExclTax = string.Empty;
                                    myItem.Tax = formatStringForDayEnd(myTaxBalance);
                                    myItem.InclTax = string.Empty;
                                    myItem.TaxPercentage = string.Empty;
                                    // Supplier rows show only the tax and credit totals; all date,
                                    // folio and other amount columns are blank.
                                    myItem.TotalCredit = formatStringForDayEnd(myBalance);
                                    myItem.SubRowDropDownName = myItem.Tag.Description;
                                    SubItems.Add(myItem);
                                }
                            }
                        }
                    }

                    // The supplier list is cleared for the credit-note pass, so a supplier present
                    // in both lists gets one row from each.
                    xSupplierList = new List<string>();
                    if (ReportData.GRVCreditNotes != null && ReportData.GRVCreditNotes.Count > 0)
                    {
                        decimal myBalance;
                        decimal myTaxBalance;
                        for (int i = 0; i < ReportData.GRVCreditNotes.Count; i++)
                        {
                            if (!xSupplierList.Contains(ReportData.GRVCreditNotes[i].SupplierName))
                            {
                                xSupplierList.Add(ReportData.GRVCreditNotes[i].SupplierName);
                                myBalance = 0M;
                                myTaxBalance = 0M;

                                if (pItem.Debtor.Contains("General Expenses"))
                                {
                                    // For credit notes the credit-note list is passed in the
                                    // invoice position and null in the credit-note position, so
                                    // only the credit notes themselves are summed.
                                    getGRVBalances(true, false, ReportData.GRVCreditNotes[i].SupplierName, out myBalance, out myTaxBalance, ReportData.GRVCreditNotes, null);

                                }
                                else if (pItem.Debtor.Contains("C.O.S."))
                                {
                                    getGRVBalances(false, pItem.Debtor.ToUpper().Contains("EXCL"), ReportData.GRVCreditNotes[i].SupplierName, out myBalance, out myTaxBalance, ReportData.GRVCreditNotes, null);
                                }
                                else if (pItem.Debtor.Contains("Delivery Fee"))
                                {
                                    getGRVBalances(true, false, ReportData.GRVCreditNotes[i].SupplierName, ReportData.GRVCreditNotes, out myBalance, out myTaxBalance);
                                }
                                else if (pItem.Debtor.Contains("Discount"))
                                {
                                    getGRVBalances(false, true, ReportData.GRVCreditNotes[i].SupplierName, ReportData.GRVCreditNotes, out myBalance, out myTaxBalance);
                                }

                                if (myBalance != 0)
                                {
                                    myItem = new AccountingSummaryExportRow();
                                    myItem.Debtor = string.Empty;

                                    myItemTag = new TagStruct();
                                    myItemTag.GLCode = mSuppliersGLCode;
                                    myItemTag.SupplierName = ReportData.GRVCreditNotes[i].SupplierName;
                                    myItemTag.Parent = pItem.Debtor;
                                    myItem.Tag = myItemTag;

                                    myItem.GLCode = string.Empty;
                                    myItem.GLDescription = ReportData.GRVCreditNotes[i].SupplierName;
                                    myItem.Folio = string.Empty;
                                    myItem.EffectiveDate = string.Empty;
                                    myItem.BankDate = string.Empty;
                                    myItem.CaptureDate = string.Empty;
                                    myItem.ExclTax = string.Empty;
                                    myItem.Tax = formatStringForDayEnd(myTaxBalance);
                                    myItem.InclTax = string.Empty;
                                    myItem.TaxPercentage = string.Empty;
                                    myItem.TotalCredit = formatStringForDayEnd(myBalance);
                                    myItem.SubRowDropDownName = myItem.Tag.Description;
                                    SubItems.Add(myItem);
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Logged as an error against the active venue; the method then falls through and
                // returns the rows collected before the failure.
                CustomLogger.CreateLog(GarletorCache.ActiveVenue.VenueID, LordaliaLogType.Error, "", ex, false, LordaliaLogCategory.Unassigned);
            }

            return SubItems;
        }

        /// <summary>
        /// Sums Amount into balance and TaxAmount into taxBalance over transactions matching the GL
        /// code, invoice ID and an exact tax percentage. A payment query also requires a matching
        /// deposit status, and an expense query a matching ExcludeFromOthers flag. Two matching
        /// lines of 115/15 and 57.5/7.5 give 172.5 and 22.5; no match or no transactions gives zero
        /// for both.
        /// </summary>
        private static void getBalances(string pSelectedGLCode, int pInvoiceID, Boolean pIsPayment, Boolean pIsDeposit, double pTax, out decimal balance, out decimal taxBalance, Boolean pIsExpenseType, Boolean pExludeOthers, AccountingExportStruct reportData)
        {
            // Outputs start at zero so that early exit, empty data or an exception still leaves
            // them assigned, as out parameters require.
            balance = 0M;
            taxBalance = 0M;

            try
            {
                if (reportData.Transactions != null && reportData.Transactions.Count > 0)
                {
                    for (int i = 0; i < reportData.Transactions.Count; i++)
                    {
                        if (pIsPayment)
                        {
                            // The deposit filter runs before the GL match, so a payment query
                            // drops every transaction of the other deposit status regardless of
                            // its GL code or invoice.
                            if (pIsDeposit != GarletorAccountingExports.IsDeposit(reportData.Transactions[i], reportData.Balances.CloseDate))
                            {
                                continue;
                            }
                        }

                        if (pSelectedGLCode == reportData.Transactions[i].GLCode)
                        {
                            if (pInvoiceID == reportData.Transactions[i].InvoiceID)
                            {
                                if (pTax == reportData.Transactions[i].TaxPercentage)
                                {
                                    if (pIsExpenseType)
                                    {
                                        if (pExludeOthers != reportData.Transactions[i].ExcludeFromOthers)
                                        {
                                            continue;
                                        }
                                    }
                                    balance = balance + reportData.Transactions[i].Amount;
                                    taxBalance = taxBalance + reportData.Transactions[i].TaxAmount;
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Errors are logged and swallowed; the outputs keep whatever partial sums were
                // reached, which the caller cannot tell apart from a complete total.
                CustomLogger.CreateLog(GarletorCache.ActiveVenue.VenueID, LordaliaLogType.Error, "", ex, false, LordaliaLogCategory.Unassigned);
            }
        }

        /// <summary>
        /// Single-reconciliation form: it passes pReconID as both the start and the end of the
        /// range to the range-based overload, so only that reconciliation's transactions are
        /// summed.
        /// </summary>
        private static void getBalances(string pSelectedGLCode, int pInvoiceID, TagStruct pTag, KeyValuePair<int, double> pTax, AccountingExportStruct ReportData, ReportAccountingType AccountingType, int pReconID, out decimal balance, out decimal taxBalance)
        {
            getBalances(pSelectedGLCode, pInvoiceID, pTag, pTax, ReportData, AccountingType, pReconID, pReconID, out balance, out taxBalance);
        }
    }
}
