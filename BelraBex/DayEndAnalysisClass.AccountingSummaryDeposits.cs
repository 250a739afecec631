/*
 * Builds the rows of the deposits section of the day-end accounting summary as display models and
 * returns the matching total through an out parameter. The report type and accounting type choose
 * one of four paths. The first lists preloaded payments that fall across the close date. The
 * second groups ledger transactions into applied, reversal and refund sections. The third merges
 * the current and previous deposit ledgers for automation. The fourth queries the transactions
 * table with generated SQL. Each path turns qualifying transactions into detail rows with
 * day/month/year dates and amounts formatted by formatStringForDayEnd, then appends bold summary
 * rows, mostly with an empty model before them as a spacer.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlTypes;
using DatabaseHandlers;
using DatabaseHandlers.DatabaseInterface;
using Infrastructure.Common.Enums;
using Infrastructure.Common.Structs;
using Logging;
using BelraBex;
using System.Linq;

namespace BelraBex
{
    public partial class DayEndAnalysisClass
    {
        /// <summary>
        /// ReportData supplies the close and previous close dates and, for the application path,
        /// the preloaded transactions. pReconID is the reconciliation being reported and is
        /// compared against stored export ids. On a normal return, total equals the figure shown in
        /// the last bold total row of the chosen path.
        /// </summary>
        public static List<AccountingSummaryDepositsModel> AccountingSummaryDeposits(AccountingExportStruct ReportData, AccountingSummaryDepositsReportType pReportType, ReportAccountingType pAccountingType, int pReconID, out decimal total)
        {
            var result = new List<AccountingSummaryDepositsModel>();
            // total is zeroed first so it is assigned even if an exception is thrown before any
            // row is summed.
            total = 0;

            // Refund and cancellation-fee sums are kept apart from total so the total rows can
            // show them in their own columns. reservation_amount is reused for each row of the SQL
            // path.
            decimal reservation_amount, refund_amount, cancel_amount;
            reservation_amount = refund_amount = cancel_amount = 0;

            try
            {
                AccountingSummaryDepositsModel m;
                int i;

                AccountingTransStruct Trans;
                string Folio;
                int TransactionID;
                // This path reads the transactions already held in ReportData instead of querying.
                // When that list is null or empty it writes nothing, not even the balance row.
                if (pReportType == AccountingSummaryDepositsReportType.ApplicationTransactions)
                {
                    if (ReportData.Transactions != null && ReportData.Transactions.Count > 0)
                    {
                        for (i = 0; i < ReportData.Transactions.Count; i++)
                        {
                            // A row qualifies when it is a payment (PaymentTypeID above zero)
                            // banked on or before the close date but effective after it. Example:
                            // with a close date of 31/01, a payment banked 28/01 and effective
                            // 05/02 is listed, while one effective 30/01 is not.
                            if ((pReportType == AccountingSummaryDepositsReportType.ApplicationTransactions && ReportData.Transactions[i].PaymentTypeID > 0 && (ReportData.Transactions[i].EffectiveDate > ReportData.Balances.CloseDate && ReportData.Transactions[i].BankDate <= ReportData.Balances.CloseDate)) || (pReportType == AccountingSummaryDepositsReportType.Transactions && ReportData.Transactions[i].PaymentTypeID > 0 && ReportData.Transactions[i].EffectiveDate <= ReportData.Balances.CloseDate && ReportData.Transactions[i].BankDate < ReportData.Transactions[i].EffectiveDate))
                            { //PREV, Should only be payments OUTSIDE the period range i.e. advance or late payment!
                                // Summed before the row is built, so every listed payment counts
                                // towards the Deposit Account Balance row written after the loop.
                                total += ReportData.Transactions[i].Amount;
                                Folio = "";
                                // Folio stays empty for rows without a positive reservation id;
                                // otherwise it is that id as text.
                                if (ReportData.Transactions[i].ReservationID > 0)
                                {
                                    Trans = ReportData.Transactions[i];
                                    TransactionID = Trans.ReservationID;
                                    Folio = TransactionID.ToString();
                                }
                                m = new AccountingSummaryDepositsModel();

                                m.Folio = Folio;

                                // Tag carries the transaction id, so the detail row can be traced
                                // back to its transaction.
                                Trans = ReportData.Transactions[i];
                                TransactionID = Trans.TransactionID;
                                m.Tag = TransactionID.ToString();

                                m.EffectiveDate = ReportData.Transactions[i].EffectiveDate.ToString("dd/MM/yyyy");
                                m.BankDate = ReportData.Transactions[i].BankDate.ToString("dd/MM/yyyy");
                                m.CaptureDate = ReportData.Transactions[i].CreatedDate.ToString("dd/MM/yyyy");
                                
                                m.PaymentDescription = ReportData.Transactions[i].Description;
                                
                                // A row shows either the company name or the guest name, never
                                // both. The guest name is used only when the company name is null
                                // or empty.
                                if (!string.IsNullOrEmpty(ReportData.Transactions[i].CompanyName)) m.CompanyName = ReportData.Transactions[i].CompanyName;
                                else m.GuestName = ReportData.Transactions[i].GuestName;
                                
                                // Amount is the display string and AmountNumber keeps the same
                                // value as a decimal.
                                m.Amount = formatStringForDayEnd(ReportData.Transactions[i].Amount);
                                m.AmountNumber = ReportData.Transactions[i].Amount;
                                m.FontBold = false;

                                result.Add(m);
                            }
                        }

                        //ADD PREVIOUS BALANCE                        
                        result.Add(new AccountingSummaryDepositsModel());

                        // The balance row follows an empty spacer model and shows the summed
                        // total. Its text fields are set to empty strings so no column is left
                        // null.
                        m = new AccountingSummaryDepositsModel();

                        m.Folio = "Deposit Account Balance";
                        m.Tag = "Deposit Account Balance";
                        m.FontBold = true;

                        m.Amount = formatStringForDayEnd(total);
                        m.EffectiveDate = ""; m.BankDate = ""; m.CaptureDate = ""; m.PaymentDescription = ""; m.CompanyName = ""; m.GuestName = "";
                        result.Add(m);
                    }
                }
                else if (pReportType == AccountingSummaryDepositsReportType.Transactions)
                {
                    // Rows are split into three lists so the output can list applied rows first,
                    // then reversals and refunds in their own headed sections, each with a
                    // subtotal. Applied rows go straight into result.
                    var resultSales = new List<AccountingSummaryDepositsModel>();
                    var resultReverses = new List<AccountingSummaryDepositsModel>();
                    var resultRefunds = new List<AccountingSummaryDepositsModel>();
                    decimal sales_total, reversal_total;
                    sales_total = reversal_total = 0;

                    // Loads the deposit ledger for this reconciliation between the previous and
                    // current close dates. The returned data also carries PrevReconDate and
                    // ReconDate, which the filter below uses instead of the ReportData balances.
                    // The ledger movements output is not read in this path.
                    var reportedRepnData = GarletorMonthEnds.GetDepositLedgerReportData(pReconID, ReportData.Balances.CloseDate, -1, ReportData.Balances.PrevCloseDate, out BelraBex.DayEndAnalysisClass.LedgerMovements LedgerMovements, (int)pAccountingType, 4);
                    var Transactions = reportedRepnData.Transactions;

                    for (i = 0; i < Transactions.Count; i++)
                    {
                        // The whole condition says when to skip a row. Under Automation accounting
                        // it rests only on TransIsDepositApplied. Otherwise a row is kept only if
                        // it is a payment or PaymentProtection product tied to a reservation and
                        // already reconciled. Ordinary payments must come from a reconciliation
                        // before pReconID, while refunds and PaymentProtection rows must come from
                        // this one and point back to a deposit. The effective date must be after
                        // PrevReconDate, and ordinary payments must also be effective on or before
                        // ReconDate.
                        if (
                            (pAccountingType == ReportAccountingType.Automation && !TransIsDepositApplied(Transactions, Transactions[i], pReconID)) || 
                            (pAccountingType != ReportAccountingType.Automation && !((Transactions[i].PaymentTypeID > 0 || Transactions[i].ProductID == (int)ProductClass.PaymentProtection) && Transactions[i].ReservationID > 0 && 
                            (Transactions[i].ReconID > 0 && 
                            (!(Transactions[i].IsReFund || Transactions[i].ProductID == (int)ProductClass.PaymentProtection) && Transactions[i].ReconID < pReconID || 
                            ((Transactions[i].IsReFund || Transactions[i].ProductID == (int)ProductClass.PaymentProtection) && Transactions[i].ReconID == pReconID)) && 
                            (!(Transactions[i].IsReFund || Transactions[i].ProductID == (int)ProductClass.PaymentProtection) || 
                            Transactions[i].OrigTranIsDeposit) && 
                            Transactions[i].EffectiveDate > reportedRepnData.PrevReconDate && 
                            (Transactions[i].IsReFund || Transactions[i].ProductID == (int) ProductClass.PaymentProtection || 
                            Transactions[i].EffectiveDate <= reportedRepnData.ReconDate)))))
                            continue;

                        // Ledger amounts are sign-flipped for display. When the row refers to a
                        // refund or cancellation, the value getPaymentAmounts returns for it is
                        // added. Example: Amount 500 becomes -500, and if getPaymentAmounts
                        // returns 200 the row shows -300.
                        var amount = -1 * Transactions[i].Amount;
                        if (Transactions[i].RefundID > 0 || Transactions[i].CancellationID > 0)
                            amount += getPaymentAmounts(Transactions, Transactions[i], pReconID);

                        var folio = Transactions[i].ReservationID;
                        m = new AccountingSummaryDepositsModel();
                        // Folio is blank when the reservation id is zero or negative.
                        m.Folio = folio > 0 ? folio.ToString() : "";

                        var tid = Transactions[i].TransactionID;
                        m.Tag = tid.ToString();

                        m.EffectiveDate = Transactions[i].EffectiveDate.ToString("dd/MM/yyyy");
                        m.BankDate = Transactions[i].BankDate.ToString("dd/MM/yyyy");
                        m.CaptureDate = Transactions[i].CreatedDate.ToString("dd/MM/yyyy");

                        m.PaymentDescription = Transactions[i].Description;
                        m.GuestName = Transactions[i].GuestName;
                        m.CompanyName = Transactions[i].CompanyName;

                        // total takes every kept row whatever its section, while each section
                        // subtotal below only sees its own rows.
                        total += amount;
                        m.Amount = formatStringForDayEnd(amount);
                        // AmountNumber keeps the unflipped ledger amount. It therefore differs in
                        // sign from the displayed Amount and ignores the getPaymentAmounts
                        // adjustment.
                        m.AmountNumber = Transactions[i].Amount;
                        m.FontBold = false;

                        // RefundID is tested first, so a row that is both a refund and a reversal
                        // lands only in the refunds section.
                        if (Transactions[i].RefundID > 0)
                        {
                            refund_amount += amount;
                            resultRefunds.Add(m);
                        }
                        else if (Transactions[i].IsReversal)
                        {
                            reversal_total += amount;
                            resultReverses.Add(m);
                        }
                        else
                        {
                            sales_total += amount;
                            result.Add(m);
                        }
                    }

                    // The applied subtotal comes right after the applied rows and holds
                    // sales_total only. It is written even when no applied rows were kept, showing
                    // a formatted zero.
                    m = new AccountingSummaryDepositsModel();
                    m.Folio = "Total Applied";
                    m.Tag = "Total Applied";
                    m.FontBold = true;
                    m.EffectiveDate = m.BankDate = m.CaptureDate = m.PaymentDescription = m.CompanyName= m.GuestName = string.Empty;
                    m.Amount = formatStringForDayEnd(sales_total); result.Add(m);
                    
                    // The reversal heading, rows and subtotal are emitted only when at least one
                    // reversal was kept. The same holds for the refund section below.
                    if (resultReverses.Count > 0)
                    {
                        result.Add(new AccountingSummaryDepositsModel());
                        m = new AccountingSummaryDepositsModel();
                        m.Folio = "Reversals";
                        m.Tag = "Reversals";
                        m.FontBold = true;
                        m.EffectiveDate = m.BankDate = m.CaptureDate = m.PaymentDescription = m.CompanyName = m.GuestName = string.Empty;
                        result.Add(m);
                        result.AddRange(resultReverses);

                        m = new AccountingSummaryDepositsModel();
                        m.Folio = "Total Reversals";
                        m.Tag = "Total Reversals";
                        m.FontBold = true;
                        m.EffectiveDate = m.BankDate = m.CaptureDate = m.PaymentDescription = m.CompanyName = m.GuestName = string.Empty;
                        m.Amount = formatStringForDayEnd(reversal_total); result.Add(m);
                    }

                    // refund_amount serves as the refund subtotal in this path. It is only ever
                    // raised by rows placed in resultRefunds.
                    if (resultRefunds.Count > 0)
                    {
                        result.Add(new AccountingSummaryDepositsModel());
                        m = new AccountingSummaryDepositsModel();
                        m.Folio = "Refunds";
                        m.Tag = "Refunds";
                        m.FontBold = true;
                        m.EffectiveDate = m.BankDate = m.CaptureDate = m.PaymentDescription = m.CompanyName = m.GuestName = string.Empty;
                        result.Add(m);
                        result.AddRange(resultRefunds);

                        m = new AccountingSummaryDepositsModel();
                        m.Folio = "Total Refunds";
                        m.Tag = "Total Refunds";
                        m.FontBold = true;
                        m.Amount = formatStringForDayEnd(refund_amount);
                        m.EffectiveDate = m.BankDate = m.CaptureDate = m.PaymentDescription = m.CompanyName = m.GuestName = string.Empty;
                        result.Add(m);
                    }

                    // The closing Total row reports total. Every kept row added its amount to
                    // total and to exactly one of sales_total, reversal_total and refund_amount,
                    // so total equals their sum.
                    result.Add(new AccountingSummaryDepositsModel());
                    m = new AccountingSummaryDepositsModel();
                    m.Folio = "Total";
                    m.Tag = "Total Sales";
                    m.FontBold = true;
                    m.EffectiveDate = m.BankDate = m.CaptureDate = m.PaymentDescription = m.CompanyName = m.GuestName = string.Empty;
                    m.Amount = formatStringForDayEnd(total); result.Add(m);
                }
                else if (pAccountingType == ReportAccountingType.Automation)
                {
                    //// Transactions
                    DateTime ReconDate, PrevReconDate; int PrevReconID;
                    // This path is reached when the report type is neither of the two above and
                    // accounting is Automation. It looks up the current reconciliation date and
                    // the previous reconciliation's id and date.
                    GarletorMonthEnds.GetDayEndDates(pReconID, out ReconDate, out PrevReconID, out PrevReconDate);
                    int PrevReconID2 = -1;

                    // The lower bound for the previous ledger starts at the earliest value SQL
                    // Server datetime accepts. When a previous reconciliation exists, it is
                    // replaced by the close date of the reconciliation before that one.
                    var DateFrom = SqlDateTime.MinValue.Value;
                    if (PrevReconID > 0)
                        GarletorMonthEnds.GetDayEndDates(PrevReconID, out DateTime dt, out PrevReconID2, out DateFrom);
                    // Both ledger calls write into this same variable, so afterwards it holds the
                    // current period's movements. It is not read further in this path.
                    var LedgerMovements = new BelraBex.DayEndAnalysisClass.LedgerMovements();
                    // With a previous id of -1 the previous ledger is an empty list, and no
                    // earlier payments can be carried forward.
                    var PrevDeposits = PrevReconID == -1 ? new List<AccountingTransStruct>() : GarletorMonthEnds.GetLedgerTransactions(PrevReconID, LedgerType.Deposits, PrevReconID2, DateFrom, out LedgerMovements, true, true);
                    // The current ledger covers the span from the previous reconciliation date up
                    // to pReconID.
                    var Deposits = GarletorMonthEnds.GetLedgerTransactions(pReconID, LedgerType.Deposits, PrevReconID, PrevReconDate, out LedgerMovements, false, true);
                    // transactions from current
                    var trans = Deposits.Where(T => T.Section == (int)ReservationSection.Folio || (T.Section == (int)ReservationSection.Records && (T.IsReFund || T.ProductID == (int)ProductClass.PaymentProtection || T.LevySourceTranID > 0))).ToList();
                    // add transactions from last month that were not refunded last month and are now
                    var prevTrans = PrevDeposits.Where(P => P.Section == (int)ReservationSection.Folio && P.TransactionID > 0 && P.PaymentTypeID > 0 && !P.IsReFund && !trans.Any(T => T.Section == (int)ReservationSection.Folio && T.TransactionID == P.TransactionID) && trans.Any(T => T.Section != (int)ReservationSection.Folio && (T.RefundID == P.TransactionID || T.CancellationID == P.TransactionID))).ToList();
                    // Adds previous-period payments that the current list lacks. Each must be a
                    // Folio payment that is not itself a refund and is not already among the
                    // current Folio rows. It must also be referenced through RefundID or
                    // CancellationID by a current non-Folio row. A refund made now can then be
                    // netted against the payment it refunds.
                    trans.AddRange(prevTrans);
                    // order
                    trans = trans.OrderBy(T => T.ReservationID).ThenBy(T => T.TransactionID).ToList();

                    // Sorting by reservation and then transaction id above keeps each
                    // reservation's rows together in the output.
                    for (i = 0; i < trans.Count; i++)
                    {
                        // Keeps Folio rows, plus Records rows that belong to this export (ReconID
                        // equal to ReportData.ExportID) and are refunds, PaymentProtection
                        // products or levies with a source transaction. Every other row is
                        // skipped, though it can still be found by the refund search below.
                        if(trans[i].Section != (int)ReservationSection.Folio && (trans[i].Section != (int)ReservationSection.Records || trans[i].ReconID != ReportData.ExportID || (!trans[i].IsReFund && trans[i].ProductID != (int)ProductClass.PaymentProtection && trans[i].LevySourceTranID <= 0))) continue;
                        var amount = -1 * trans[i].Amount;
                        // For a Section 0 payment that is not itself a refund, each Records row in
                        // trans whose RefundID or CancellationID points at it is added back.
                        // Example: Amount 500 gives -500, a linked Records row of 200 makes it
                        // -300, and the flip below shows 300.
                        if (trans[i].Section == 0 && trans[i].PaymentTypeID > 0 && !trans[i].IsReFund)
                        {
                            // FindAll scans the whole combined list, so rows carried in from the
                            // previous ledger and rows skipped by the filter above are matched
                            // too. Only Records rows among the matches change the amount.
                            var refundTrans = trans.FindAll(T => T.RefundID == trans[i].TransactionID || T.CancellationID == trans[i].TransactionID);

                            for (int n = 0; n < refundTrans.Count; n++)
                                if (refundTrans[n].Section == (int)ReservationSection.Records) amount += refundTrans[n].Amount;
                        }
                            

                        var folio = trans[i].ReservationID;
                        m = new AccountingSummaryDepositsModel();
                        m.Folio = folio > 0 ? folio.ToString() : "";

                        var tid = trans[i].TransactionID;
                        m.Tag = tid.ToString();

                        m.EffectiveDate = trans[i].EffectiveDate.ToString("dd/MM/yyyy");
                        m.BankDate = trans[i].BankDate.ToString("dd/MM/yyyy");
                        m.CaptureDate = trans[i].CreatedDate.ToString("dd/MM/yyyy");

                        m.PaymentDescription = trans[i].Description;
                        m.GuestName = trans[i].GuestName;
                        m.CompanyName = trans[i].CompanyName;

                        // Restores the stored sign after netting, so a payment with no linked rows
                        // shows its own Amount.
                        amount *= -1;

                        // Each row's value goes to exactly one column: PaymentProtection or levy
                        // rows to CancellationFee, refunds to RefundAmount and all others to
                        // Amount. Only the last of these adds to total.
                        if (trans[i].ProductID == (int)ProductClass.PaymentProtection || trans[i].LevySourceTranID > 0)
                        {
                            cancel_amount += amount;
                            m.CancellationFee = formatStringForDayEnd(amount);
                        }
                        else if (trans[i].IsReFund)
                        {
                            refund_amount += amount;
                            m.RefundAmount = formatStringForDayEnd(amount);
                        }
                        else
                        {
                            m.Amount = formatStringForDayEnd(amount); 
                            total += amount;
                        }

                        // AmountNumber holds the raw stored amount, not the netted and re-flipped
                        // display value.
                        m.AmountNumber = trans[i].Amount;
                        m.FontBold = false;
                        result.Add(m);
                    }

                    result.Add(new AccountingSummaryDepositsModel());
                    // The Total row shows the three sums side by side. At this point total still
                    // excludes refunds and fees.
                    m = new AccountingSummaryDepositsModel();
                    m.Folio = "Total";
                    m.Tag = "Total Sales";
                    m.FontBold = true;
                    m.EffectiveDate = m.BankDate = m.CaptureDate = m.PaymentDescription = m.CompanyName = m.GuestName = string.Empty;
                    m.Amount = formatStringForDayEnd(total);
                    m.CancellationFee = formatStringForDayEnd(cancel_amount);
                    m.RefundAmount = formatStringForDayEnd(refund_amount);
                    result.Add(m);

                    // From here total includes refunds and cancellation fees, so the balance row
                    // and the out parameter differ from the Total row's Amount. Example: sales
                    // 1000, refunds -200 and fees 50 give a Total Amount of 1000 and a balance of
                    // 850.
                    total += (refund_amount + cancel_amount);

                    //ADD PREVIOUS BALANCE
                    result.Add(new AccountingSummaryDepositsModel());
                    m = new AccountingSummaryDepositsModel();
                    m.Folio = "Deposit Account Balance";
                    m.Tag = "Deposit Account Balance";
                    m.FontBold = true;
                    m.EffectiveDate = m.BankDate = m.CaptureDate = m.PaymentDescription = m.CompanyName = m.GuestName = string.Empty;
                    m.Amount = formatStringForDayEnd(total);
                    result.Add(m);
                }
                else
                {
                    // Chooses the transactions-table column that holds the export id for the
                    // accounting type. It is spliced into the generated subqueries and stays empty
                    // for accounting types not listed.
                    string strExportIDCol = string.Empty;
                    if (pAccountingType == ReportAccountingType.Automation)
                    {
                        strExportIDCol = "SalesReconID";
                    }
                    else if (pAccountingType == ReportAccountingType.Payments)
                    {
                        strExportIDCol = "MonthEndID";
                    }
                    else if (pAccountingType == ReportAccountingType.Pastel)
                    {
                        strExportIDCol = "Pastel_ExportID";
                    }

                    // Columns 0 to 8 are read by position in the reader loop, so their order must
                    // be kept. They are reservation, transaction, effective, bank and created
                    // dates, comments, account name, contact name and amount. Names come from
                    // correlated subqueries on the shared account and contact tables.
                    string strSql = " SELECT T.ReservationID,T.TransactionID,T.DateEffective,T.BankDate,T.DateCreated,T.Comments," +
                        "(SELECT ISNULL(A.Name,'') FROM " + GarletorCache.GetSharedTableName("SdAccounts") + " A WITH (NOLOCK) WHERE A.AccountID=T.AccountID)," +
                        "(SELECT ISNULL(FirstName,'') + ' ' + ISNULL(LastName,'') FROM " + GarletorCache.GetSharedTableName("SdContacts") + " C WITH (NOLOCK) WHERE C.ContactID=T.ContactID)," +
                        "T.Amount";

                    // SQL predicate for PaymentProtection product rows, reused in the WHERE
                    // clause.
                    var strIsCancellationOrRefundFee = "(T.ProductID=" + (int)ProductClass.PaymentProtection + ")";
                    // For report types other than Transactions, columns 9 to 11 are added: the
                    // payment type id, a summed earlier fee amount for rows matching
                    // GetIsRefundString(false, ...) (zero otherwise), and a 0/1 refund flag.
                    if (pReportType != AccountingSummaryDepositsReportType.Transactions)
                    {
                        // The fee sum adds T3 rows of the same reservation and the same account or
                        // contact that were exported before pReconID and, except for Pastel, not
                        // reversed by then. The T3 rows are linked to T by refund, cancellation or
                        // a levy on its cancellation, or are unlinked fee, levy or payment rows.
                        // The COUNT subqueries further narrow the rows by counting earlier
                        // exported rows of the reservation. ISNULL turns an empty sum into 0.
                        strSql += ",T.PaymentTypeID," +
                            "(CASE WHEN (" + GarletorMonthEnds.GetIsRefundString(false, "T", "P") + ") THEN (SELECT (ISNULL((SELECT SUM(T3.Amount) FROM " + GarletorCache.GetSharedTableName("SdTransactions") + " T3 WITH (NOLOCK) WHERE" +
                                string.Format(" (T3.{0} IS NOT NULL AND T3.{1} < {2})", strExportIDCol, strExportIDCol, pReconID) +
                                (pAccountingType == ReportAccountingType.Pastel ? "" : string.Format(" AND (T3.Reversed_{0} IS NULL OR T3.Reversed_{1} > {2})", strExportIDCol, strExportIDCol, pReconID)) +
                                " AND T3.ReservationID =T.ReservationID AND ((T.AccountID IS NOT NULL AND T3.AccountID=T.AccountID) OR (T.ContactID IS NOT NULL AND T3.ContactID=T.ContactID)) AND ((T3.Refund_TransactionID IS NOT NULL AND T3.Refund_TransactionID=T.TransactionID) OR (T3.Cancellation_TransactionID IS NOT NULL AND T3.Cancellation_TransactionID=T.TransactionID) OR (T3.LevySource_TransactionID IS NOT NULL AND ((SELECT CF.TransactionID FROM " + GarletorCache.GetSharedTableName("SdTransactions") + " CF WITH (NOLOCK) WHERE CF.TransactionID=T3.LevySource_TransactionID AND CF.Cancellation_TransactionID IS NOT NULL AND CF.Cancellation_TransactionID=T.TransactionID) IS NOT NULL)) OR (((T3.Refund_TransactionID IS NULL AND T3.Cancellation_TransactionID IS NULL)) AND (" +
                                string.Format("(T3.ProductID={0})", (int)ProductClass.PaymentProtection) + string.Format(" OR (T3.LevySource_TransactionID IS NOT NULL AND ((SELECT CF.ProductID FROM {0} CF WITH (NOLOCK) WHERE CF.TransactionID=T3.LevySource_TransactionID)={1}))", GarletorCache.GetSharedTableName("SdTransactions"), (int)ProductClass.PaymentProtection) + " OR (T3.PaymentTypeID IS NOT NULL AND ((T3.DateCreated<T.DateCreated) OR (" + GarletorMonthEnds.GetIsRefundString(true, "T3") + ")))" +
                                ") AND " +
                                "((SELECT COUNT(*) FROM " + GarletorCache.GetSharedTableName("SdTransactions") + " T2 WITH (NOLOCK)" +
                                string.Format(" WHERE (T2.{0} IS NOT NULL AND T2.{1} < {2}) AND T2.TransactionID<>T3.TransactionID AND T2.ReservationID =T3.ReservationID AND ((T3.AccountID IS NOT NULL AND T2.AccountID=T3.AccountID) OR (T3.ContactID IS NOT NULL AND T2.ContactID=T3.ContactID))", strExportIDCol, strExportIDCol, pReconID) +
                                " AND ((T2.Refund_TransactionID IS NOT NULL AND T2.Refund_TransactionID=T.TransactionID) OR (T2.Cancellation_TransactionID IS NOT NULL AND T2.Cancellation_TransactionID=T.TransactionID))" +
                                ") <= 0)))" +
                                " AND " +
                                "((SELECT COUNT(*) FROM " + GarletorCache.GetSharedTableName("SdTransactions") + " T2 WITH (NOLOCK)" +
                                string.Format(" WHERE (T2.{0} IS NOT NULL AND T2.{1} < {2}) AND T2.ReservationID =T3.ReservationID AND ((T3.AccountID IS NOT NULL AND T2.AccountID=T3.AccountID) OR (T3.ContactID IS NOT NULL AND T2.ContactID=T3.ContactID))", strExportIDCol, strExportIDCol, pReconID) +
                                " AND (" + string.Format("(T2.ProductID={0})", (int)ProductClass.PaymentProtection) + " OR (T2.LevySource_TransactionID IS NOT NULL AND ((SELECT CF.TransactionID FROM " + GarletorCache.GetSharedTableName("SdTransactions") + " CF WITH (NOLOCK) WHERE CF.TransactionID=T2.LevySource_TransactionID AND CF.Cancellation_TransactionID IS NOT NULL AND CF.Cancellation_TransactionID=T.TransactionID) IS NOT NULL)) OR (" + GarletorMonthEnds.GetIsRefundString(true, "T2") + "))" +
                                ") > 0)),0))) ELSE (SELECT 0) END)";

                        // Column 11 is 1 when the refund predicate GetIsRefundString(true, ...)
                        // holds and 0 otherwise. It is read as is_refund below.
                        strSql += ",(CASE WHEN " + GarletorMonthEnds.GetIsRefundString(true, "T", "P") + " THEN (SELECT 1) ELSE (SELECT 0) END)";
                    }

                    strSql += " FROM " + GarletorCache.GetSharedTableName("SdTransactions") + " T WITH (NOLOCK)";

                    if (pReportType != AccountingSummaryDepositsReportType.Transactions)
                    {
                        // The join brings in the payment type row under alias P, the prefix the
                        // refund-string helpers above were given.
                        strSql += " FULL OUTER JOIN GarletorPaymentTypes P WITH (NOLOCK) ON P.PaymentTypeID=T.PaymentTypeID";
                    }

                    // Only payment or PaymentProtection rows tied to a reservation are considered.
                    // The date conditions that follow extend this WHERE clause.
                    strSql += " WHERE ((T.PaymentTypeID IS NOT NULL) OR (" + strIsCancellationOrRefundFee + ")) AND ReservationID IS NOT NULL AND ";

                    if (pReportType == AccountingSummaryDepositsReportType.Transactions)
                    {
                        // Effective dates after @StartDate, or without a lower bound when
                        // @StartDate is NULL, up to and including @Date. All comparisons use dates
                        // without time through SQLSetDateNoTimeStr.
                        strSql += "(" +
                            "@StartDate IS NULL OR ( (@StartDate IS NOT NULL) AND " + SQLSetDateNoTimeStr("T.DateEffective") + ">" + SQLSetDateNoTimeStr("@StartDate") + ") " +
                            ")" +
                            " AND " + SQLSetDateNoTimeStr("T.DateEffective") + "<=" + SQLSetDateNoTimeStr("@Date");
                    }
                    else
                    {
                        // A row qualifies either by taking effect after @Date and matching the
                        // refund predicate, or by belonging to this export as a positive deposit,
                        // a non-deposit refund or a PaymentProtection fee. It must also pass the
                        // ISNULL test on the latest related transaction's effective date. When no
                        // related row is found ISNULL substitutes @Date, and @Date > @Date is
                        // false.
                        strSql += "(((" + SQLSetDateNoTimeStr("T.DateEffective") + ">" + SQLSetDateNoTimeStr("@Date") + ") AND ((" + GarletorMonthEnds.GetIsRefundString(false) + "))) OR " +
                            string.Format("((((T.PaymentTypeID={0}) AND T.ReservationID IS NOT NULL AND T.Amount > 0) OR ((T.PaymentTypeID<>{1}) AND {2}) OR ({3}))", (int)PaymentTypeClass.Deposit, (int)PaymentTypeClass.Deposit, GarletorMonthEnds.GetIsRefundString(true), strIsCancellationOrRefundFee) +
                            string.Format(" AND T.{0}={1}", strExportIDCol, pReconID) +
                            " AND (ISNULL((SELECT TOP 1 " + SQLSetDateNoTimeStr("T2.DateEffective") + " FROM " + GarletorCache.GetSharedTableName("SdTransactions") + " T2 WITH (NOLOCK) WHERE (T2.TransactionID<>T.TransactionID) AND (T2.ReservationID=T.ReservationID)" +
                            string.Format(" AND ((T2.PaymentTypeID={0} AND (T2.Amount < 0)) OR ((SELECT P.ShowRefund FROM GarletorPaymentTypes P WITH (NOLOCK) WHERE P.PaymentTypeID=T2.PaymentTypeID) = {1}))", (int)PaymentTypeClass.Deposit, DatabaseHandler.SQLBoolean(false)) +
                            " AND (((" + strIsCancellationOrRefundFee + ") AND (" + GarletorMonthEnds.GetCancellationIDString() + "=T2.TransactionID)) OR ((" + GarletorMonthEnds.GetIsRefundString(true) + ") AND (" + GarletorMonthEnds.GetRefundIDString() + "=T2.TransactionID)) ) ORDER BY " + SQLSetDateNoTimeStr("T2.DateEffective") + " DESC)," + SQLSetDateNoTimeStr("@Date") + ")>" + SQLSetDateNoTimeStr("@Date") + ")))";
                    }

                    if (pAccountingType == ReportAccountingType.Automation)
                    {
                        strSql += getExportIDString("T.SalesReconID", pReportType, pReconID);
                        strSql += " AND ((T.Reversed_SalesReconID IS NULL) OR (T.Reversed_SalesReconID > " + pReconID.ToString() + "))";
                    }

                    // getExportIDString adds the MonthEndID condition. Rows reversed in or before
                    // this reconciliation are excluded, while a NULL reversal id keeps the row.
                    if (pAccountingType == ReportAccountingType.Payments)
                    {
                        strSql += getExportIDString("T.MonthEndID", pReportType, pReconID);
                        strSql += " AND ((T.Reversed_MonthEndID IS NULL) OR (T.Reversed_MonthEndID > " + pReconID.ToString() + "))";
                    }

                    // Pastel adds only the export-id condition, with no reversal-column filter.
                    if (pAccountingType == ReportAccountingType.Pastel)
                    {
                        strSql += getExportIDString("T.Pastel_ExportID", pReportType, pReconID);
                    }

                    // The handler is disposed when the block ends. Each handler call is blocked on
                    // through .Result.
                    using (IDatabase handler = DatabaseHandler.GetDatabaseHandler())
                    {
                        if (pReportType == AccountingSummaryDepositsReportType.Transactions)
                        {
                            // With a known previous close date, both @StartDate and @Date are
                            // passed as parameters, dates only.
                            if (ReportData.Balances.PrevCloseDate > DateTime.MinValue)
                            {
                                handler.CreateCommand(strSql);
                                handler.AddParameter("@StartDate", DbType.DateTime, ReportData.Balances.PrevCloseDate.Date, ParameterDirection.Input);
                                handler.AddParameter("@Date", DbType.DateTime, ReportData.Balances.CloseDate.Date, ParameterDirection.Input);
                            }
                            else
                            {
                                string strReportType = string.Empty;
                                string strReportTypePrev = string.Empty;
                                string strReportTable = string.Empty;
                                if (pAccountingType == ReportAccountingType.Automation)
                                {
                                    strReportTypePrev = "SalesReconID"; strReportType = "SalesReconDate"; strReportTable = "SdSalesRecon";
                                }
                                if (pAccountingType == ReportAccountingType.Payments)
                                {
                                    strReportTypePrev = "MonthEndID"; strReportType = "MonthEndDate"; strReportTable = "GarletorMonthEnds";
                                }
                                if (pAccountingType == ReportAccountingType.Pastel)
                                {
                                    strReportTypePrev = "AccountingExportID"; strReportType = "DateClosed"; strReportTable = "GarletorAccountingExports";
                                }
                                // Without a previous close date, the batch declares @StartDate
                                // itself from the date column of the latest row whose id is below
                                // pReconID. If no such row exists @StartDate stays NULL, and the
                                // IS NULL test drops the lower bound.
                                strSql = "DECLARE @StartDate AS DATETIME; SET @StartDate = (SELECT TOP 1(" + strReportType + ") FROM " + strReportTable + " WITH (NOLOCK) WHERE " + strReportTypePrev + " < " + pReconID.ToString() + " ORDER BY " + strReportTypePrev +                                      " DESC); " + strSql;
                                handler.CreateCommand(strSql);
                                handler.AddParameter("@Date", DbType.DateTime, ReportData.Balances.CloseDate.Date, ParameterDirection.Input);
                            }
                        }
                        else
                        {
                            // Rows come back ordered by reservation and creation date, so each
                            // reservation's rows stay together in the listing.
                            strSql += "ORDER BY T.ReservationID,T.DateCreated";
                            handler.CreateCommand(strSql);
                            handler.AddParameter("@Date", DbType.DateTime, ReportData.Balances.CloseDate.Date, ParameterDirection.Input);
                        }

                        using (var dr = handler.ExecuteReader().Result)
                        {
                            while (dr.Read())
                            {
                                // Columns are read by index to match the select list. Folio is
                                // blank for ids of zero or below.
                                var folio = handler.SQLGetId(dr, 0).Result;
                                m = new AccountingSummaryDepositsModel();
                                m.Folio = folio > 0 ? folio.ToString() : "";

                                TransactionID = handler.SQLGetId(dr, 1).Result;
                                m.Tag = TransactionID.ToString();

                                m.EffectiveDate = handler.SQLGetDateTime(dr, 2).Result.ToString("dd/MM/yyyy");
                                m.BankDate = handler.SQLGetDateTime(dr, 3).Result.ToString("dd/MM/yyyy");
                                m.CaptureDate = handler.SQLGetDateTime(dr, 4).Result.ToString("dd/MM/yyyy");

                                m.PaymentDescription = handler.SQLGetString(dr, 5).Result;

                                // Column 6 holds the account name. When it is null or empty, the
                                // contact name from column 7 is shown instead.
                                if (!string.IsNullOrEmpty(handler.SQLGetString(dr, 6).Result)) m.CompanyName = handler.SQLGetString(dr, 6).Result; else m.GuestName = handler.SQLGetString(dr, 7).Result;

                                reservation_amount = handler.SQLGetDecimal(dr, 8).Result;
                                if (pReportType == AccountingSummaryDepositsReportType.Transactions)
                                {
                                    total += reservation_amount;
                                    m.Amount = formatStringForDayEnd(reservation_amount);

                                }
                                else
                                {
                                    // Column 9 is T.PaymentTypeID and column 11 is the refund
                                    // flag. Non-refund rows with a positive payment type id take
                                    // the payment branch; rows without one are counted as
                                    // cancellation fees.
                                    var refundCancelID = handler.SQLGetId(dr, 9).Result;
                                    var is_refund = handler.SQLGetId(dr, 11).Result == 1;

                                    if (is_refund)
                                    { // Update Refund Value
                                        refund_amount += reservation_amount;
                                        m.RefundAmount = formatStringForDayEnd(reservation_amount);
                                    }
                                    else if (refundCancelID > 0)
                                    {
                                        // the refund fee amount should be deducted from the amount else we will have them refund the guest all their money back
                                        var refundCancelFee = handler.SQLGetDecimal(dr, 10).Result;
                                        // For a payment of zero or less with an earlier fee sum
                                        // above zero, the fee is offset against it. Example:
                                        // amount -100 and fee 30 give -70. Amount -20 and fee 30
                                        // sum to 10, and any sum of zero or more skips the row,
                                        // which then adds nothing to total and gets no line.
                                        if(reservation_amount <= 0 && refundCancelFee > 0)
                                        {
                                            if ((refundCancelFee + reservation_amount) == 0 || (refundCancelFee + reservation_amount) > 0)
                                                continue; // skip row as refund fee equals payment or amount has it been covered

                                            // amount covers refund only
                                            reservation_amount += refundCancelFee;
                                        }

                                        // Only payment rows feed total. Refunds and fees build
                                        // their own sums for the Total row.
                                        total += reservation_amount;
                                        m.Amount = formatStringForDayEnd(reservation_amount);
                                    }
                                    else
                                    { // Update Cancellation Fees
                                        cancel_amount += reservation_amount;
                                        m.CancellationFee = formatStringForDayEnd(reservation_amount);
                                    }
                                }
                                
                                // AmountNumber is the raw column 8 value, so it ignores any fee
                                // offset applied above.
                                m.AmountNumber = handler.SQLGetDecimal(dr, 8).Result;
                                m.FontBold = false;
                                result.Add(m);    
                            }
                        }
                    }

                    // The Total row shows payments, fees and refunds in separate columns, each
                    // summed over the rows read.
                    result.Add(new AccountingSummaryDepositsModel());
                    m = new AccountingSummaryDepositsModel();
                    m.Folio = "Total";
                    m.Tag = "Total Sales";
                    m.FontBold = true;
                    m.EffectiveDate = string.Empty; m.BankDate = string.Empty; m.CaptureDate = string.Empty; m.PaymentDescription = string.Empty; m.CompanyName = string.Empty; m.GuestName = string.Empty;
                    m.Amount = formatStringForDayEnd(total);
                    m.CancellationFee = formatStringForDayEnd(cancel_amount);
                    m.RefundAmount = formatStringForDayEnd(refund_amount);
                    result.Add(m);

                    // Outside the Transactions type, total is then increased by refunds and fees,
                    // and a balance row with that figure is added. That figure is also returned
                    // through total.
                    if (pReportType != AccountingSummaryDepositsReportType.Transactions)
                    {
                        total += (refund_amount + cancel_amount);
                        result.Add(new AccountingSummaryDepositsModel());
                        m = new AccountingSummaryDepositsModel();
                        m.Folio = "Deposit Account Balance";
                        m.Tag = "Deposit Account Balance";
                        m.FontBold = true;
                        m.EffectiveDate = m.BankDate = m.CaptureDate = m.PaymentDescription = m.CompanyName = m.GuestName = string.Empty;
                        m.Amount = formatStringForDayEnd(total);
                        result.Add(m);
                    }
                }
            }
            catch (Exception ex) { CustomLogger.CreateLog(GarletorCache.ActiveVenue.VenueID, LordaliaLogType.Bug, "", ex); }

            // After a caught exception, only logged against the active venue, the rows built so
            // far are returned. total then holds whatever had been summed before the failure.
            return result;
        }
    }
}
