using Newtonsoft.Json;
using Infrastructure.Common.Structs;
using Infrastructure.Common.Enums;
using DatabaseHandlers.DatabaseInterface;
using System.Net.Http;
using System.Net.Http.Headers;
using PrintingService;
using Logging;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Data.SqlTypes;
using System.Threading.Tasks;

namespace BelraBex
{
    public partial class SdlAccountingExports
    {
        /// <summary>
        /// Only payment rows (PaymentTypeID &gt; 0) on accounting system 2 are restricted; every
        /// other row returns true. The reversal checks run in order: mixed dates, date change,
        /// venue switch, then a missing original GUID.
        /// </summary>
        public static bool CanPostToAccountingSystem(int pAccountingSystem, AccountingTransStruct pTran, DateTime pCloseDate)
        {
            if ((pAccountingSystem==2) && (pTran.PaymentTypeID> 0))
            {    //Sage One / Evolution restrictions
                if (pTran.IsReversal)
                {
                    var lReservationTransChange = ((pTran.ReservationID> 0) && (pTran.EffectiveDate> pTran.OrigTranCloseDate));
                    var lReservationDateChange = ((pTran.ReservationID> 0) && (pTran.EffectiveDate> pCloseDate));
                    // Both flags need ReservationID > 0, so non-reservation reversals pass through
                    // here. They differ only when EffectiveDate is after one of OrigTranCloseDate
                    // and pCloseDate but not the other.
                    if (lReservationTransChange != lReservationDateChange)
                        return false;   //mixed transactions/dates are not permitted - tran will be handled when original ticket is parsed and the original date is once again reached

                    // Past the previous check both flags are equal, so true here means the
                    // effective date is after both dates.
                    if (lReservationDateChange)
                        return false;   //not allowed by Evolution, so we can only handle it when we reach the original ticket

                    if (!SdlCache.ActiveVenue.PostPaymentReversals)
                        return false;   //not switched on / allowed

                    var lOrigTranID = pTran.OrigTranGUID;
                    if ((lOrigTranID == Guid.Empty))
                        return false;   //no original record - do not attempt to post
                }

                // The refund is rejected when the negated original amount is below the refund
                // amount. With OrigTranAmount 100, an Amount of -50 is rejected (-100 < -50),
                // while -100 or -120 passes. An OrigTranAmount of 0 skips the check.
                if (pTran.IsReFund)
                {
                    //cancelled refundable deposit can be refunded but payments after a date should not be posted, as the original payment is still in status 70 (live), so the original payment would have posted
                    if ((pTran.OrigTranAmount!= 0) && ((-1) * pTran.OrigTranAmount < pTran.Amount))
                        return false;   //We paid and can't allow transactions to post as it will push the sales up in error, needs to be manual correction
                }
            }

            return true;
        }

        /// <summary>
        /// Refunds and reversals take the original's deposit flag. Otherwise only a reservation
        /// transaction effective after the close date is a deposit.
        /// </summary>
        public static bool IsDeposit(AccountingTransStruct pTran, DateTime pCloseDate)
        {
            if (pTran.IsReFund || pTran.IsReversal)
                return pTran.OrigTranIsDeposit;

            return ((pTran.ReservationID> 0) && (pCloseDate< pTran.EffectiveDate));
        }

        /// <summary>
        /// Evolution takes rows from every export; other types take only rows of this export plus
        /// reversals. Payment and levy rows never count as sales. Under Evolution, expense type 26
        /// stays in sales while other expense rows and " (Credit Note)" GL codes are dropped. Other
        /// types drop every expense row.
        /// </summary>
        private static bool isSales(AccountingTransStruct pTran, ReportAccountingType pAccountingType, int pExportID)
        {
            //If EE then make sure this exports postings are used
            //If lordalia then allow on reversals to post as should've been allocated
            if (pAccountingType!= ReportAccountingType.Evolution && pTran.ReconID!= pExportID && !pTran.IsReversal) return false;

            if (pTran.PaymentTypeID> 0) return false;
            if (pAccountingType == ReportAccountingType.Evolution)	//Evo sees AttachTax on Sales, but not on Expenses (GeneralLedger)
            {
                if (((pTran.ExpenseTypeID > 0) && (pTran.ExpenseTypeID!= 26 /*Credit Note*/)) || (pTran.GLCode.EndsWith(" (Credit Note)"))) return false;
            }
            if (pAccountingType != ReportAccountingType.Evolution)
            {
                if (pTran.ExpenseTypeID > 0) return false;
            }
            if (pTran.LevyID> 0) return false;
            return true;
        }

        /// <summary>
        /// Needs ExpenseTypeID &gt; 0 and no payment type. Under Evolution it drops what isSales
        /// keeps (type 26, " (Credit Note)" GL codes), plus refunds, type 6 and rows not marked
        /// ExcludeFromOthers. Type 24 is dropped for every accounting type.
        /// </summary>
        private static bool isExpense(AccountingTransStruct pTran, ReportAccountingType pAccountingType, int pExportID)
        {
            //If EE then make sure this exports postings are used
            //If lordalia then allow on reversals to post as should've been allocated
            if (pAccountingType!= ReportAccountingType.Evolution && pTran.ReconID!= pExportID && !pTran.IsReversal) return false;

            if ((pTran.ExpenseTypeID<= 0) || (pTran.PaymentTypeID> 0))
                return false;

            if (pAccountingType == ReportAccountingType.Evolution)
            {
                if (pTran.GLCode.EndsWith(" (Credit Note)") || (pTran.ExpenseTypeID== 26 /*Credit Note*/) || 
                    !pTran.ExcludeFromOthers || pTran.IsReFund || pTran.ExpenseTypeID== 6 /*Cash Over*/) return false;
            }
            if (pTran.ExpenseTypeID == 24)  //Credit Note
                return false;
            return true;
        }

        /// <summary>
        /// The sums start at 0. An exception is logged and not rethrown, so the caller gets
        /// whatever was summed before the failure.
        /// </summary>
        private static void getSalesBalances(BalanceStruct pBalanceStruct, out decimal balance, out decimal taxBalance)
        {
            balance = 0.0M;
            taxBalance = 0.0M;

            try {
                //If pExportID= 0 then this is a lordalia export close, so we only need to bring over transactions
                //with reconID=0 because other exports should balance.  If it doesn't then it is a possible problem
                //or something reuqires handling manually.  Pas/Sage only.
                if (pBalanceStruct.Transactions != null && pBalanceStruct.Transactions.Count > 0)
                {
                    for (var i = 0; i< pBalanceStruct.Transactions.Count; i++)
                    {
                        if (!isSales(pBalanceStruct.Transactions[i], pBalanceStruct.AccountingType, pBalanceStruct.ReconID))
                            continue;

                        if (!pBalanceStruct.IsReturns)
                        {   //Returns will check for returns already, so no need to check for accom / non accom
                            if (SdhProduct.IsAccommodation(pBalanceStruct.Transactions[i].ProductID) != pBalanceStruct.IsAccom)
                                continue;
                        }

                        // IsReturns true keeps only rows with a returned date; false keeps only
                        // rows without one.
                        if (pBalanceStruct.IsReturns == isDateMinValue(pBalanceStruct.Transactions[i].ReturnedDate))
                            continue;

                        if (SdlCache.ActiveVenue.MapRevCentres && (pBalanceStruct.PosRevenueID != pBalanceStruct.Transactions[i].PosRevenueID)) continue;
                        if (pBalanceStruct.GLCode != pBalanceStruct.Transactions[i].GLCode) continue;
                        // Tax is matched as a pair: Value against the percentage and Key against
                        // the tax ID. Both must match.
                        if (pBalanceStruct.Tax.Value != pBalanceStruct.Transactions[i].TaxPercentage) continue;
                        if (pBalanceStruct.Tax.Key != pBalanceStruct.Transactions[i].TaxID) continue;

                        balance += pBalanceStruct.Transactions[i].Amount;
                        taxBalance += pBalanceStruct.Transactions[i].TaxAmount;
                    }
                }
            }
            catch (Exception ex) {
                CustomLogger.CreateLog(SdlCache.ActiveVenue.VenueID, LordaliaLogType.ErrorLog, "", ex);
            }
        }

        /// <summary>
        /// The SQL minimum and the .NET minimum are different values, so either one is treated as
        /// no date.
        /// </summary>
        private static bool isDateMinValue(DateTime pDate)
        {
            return (pDate == SqlDateTime.MinValue.Value || pDate == DateTime.MinValue);
        }

        private static void getExpenseBalances(BalanceStruct pBalanceStruct, out decimal balance, out decimal taxBalance)
        {
            balance = 0.0M;
            taxBalance = 0.0M;

            try {
                if (pBalanceStruct.Transactions != null && pBalanceStruct.Transactions.Count > 0)
                {
                    for (var i = 0; i< pBalanceStruct.Transactions.Count; i++)
                    {
                        if (!isExpense(pBalanceStruct.Transactions[i], pBalanceStruct.AccountingType, pBalanceStruct.ReconID))
                            continue;

                        // Payment balances skip the revenue-centre match, so they are not split
                        // per centre.
                        if (SdlCache.ActiveVenue.MapRevCentres && !pBalanceStruct.IsPayment)
                        {
                            //Expenses should only post to one cost centre, so default revenueid to -1 for it
                            if (pBalanceStruct.PosRevenueID != pBalanceStruct.Transactions[i].PosRevenueID)
                                continue;
                        }
                        if (pBalanceStruct.GLCode != pBalanceStruct.Transactions[i].GLCode) continue;
                        if (pBalanceStruct.Tax.Value != pBalanceStruct.Transactions[i].TaxPercentage)
                        {
                            continue;
                        }
                        if (pBalanceStruct.Tax.Key != pBalanceStruct.Transactions[i].TaxID)
                        {
                            continue;
                        }
                        balance += pBalanceStruct.Transactions[i].Amount;
                        taxBalance += pBalanceStruct.Transactions[i].TaxAmount;
                    }
                }
            }
            catch (Exception ex) {
                CustomLogger.CreateLog(SdlCache.ActiveVenue.VenueID, LordaliaLogType.ErrorLog, "", ex);
            }
        }

        /// <summary>
        /// Refunds and payment type 31 are never summed here. On system 2 with PostPaymentReversals
        /// off, reversals are dropped too. PaymentsMade true keeps only type 20 rows without an
        /// invoice. False keeps everything else except deposits. pTransIDs holds the same rows that
        /// make up balance, carrying only RefundID, Amount and TransactionID.
        /// </summary>
        private static void getPaymentBalances(BalanceStruct pBalanceStruct, out decimal balance, out decimal taxBalance, out List<AccountingTransStruct> pTransIDs)
        {
            balance = 0.0M;
            taxBalance = 0.0M;
            pTransIDs = new List<AccountingTransStruct>();

            try {
                if (pBalanceStruct.Transactions != null && pBalanceStruct.Transactions.Count > 0)
                {
                    for (var i = 0; i< pBalanceStruct.Transactions.Count; i++)
                    {
                        if (pBalanceStruct.AccountingType != ReportAccountingType.Evolution && pBalanceStruct.Transactions[i].ReconID!= pBalanceStruct.ReconID && !pBalanceStruct.Transactions[i].IsReversal)
                            continue;

                        if (pBalanceStruct.Transactions[i].PaymentTypeID <= 0 || (pBalanceStruct.Transactions[i].IsReFund) || pBalanceStruct.Transactions[i].PaymentTypeID == 31 /*expense cost*/)
                            continue;

                        if (SdlCache.ActiveVenue.AccountingSystem == 2 && !SdlCache.ActiveVenue.PostPaymentReversals && pBalanceStruct.Transactions[i].IsReversal)
                            continue;   //Evo can't handle, don't allow posts of reversals

                        if (pBalanceStruct.GLCode != pBalanceStruct.Transactions[i].GLCode)
                            continue;

                        // With AllTaxes set, every tax rate for the GL code is summed into one
                        // balance.
                        if (!pBalanceStruct.AllTaxes)    //We need to split tax up on sage one, as Evo and Pastel are both picky about the control accounts on the import
                        {
                            if (pBalanceStruct.Tax.Value != pBalanceStruct.Transactions[i].TaxPercentage)
                                continue;

                            if (pBalanceStruct.Tax.Key != pBalanceStruct.Transactions[i].TaxID)
                                continue;
                        }

                        if (pBalanceStruct.PaymentsMade)
                        {
                            if (pBalanceStruct.Transactions[i].InvoiceID > 0)
                                continue;  //Skip supplier invoices, not payments
                            else if (pBalanceStruct.Transactions[i].PaymentTypeID != 20)   
                                continue;   //payments to suppliers
                        }
                        else
                        {
                            if (pBalanceStruct.Transactions[i].PaymentTypeID == 20 && pBalanceStruct.Transactions[i].InvoiceID <= 0)
                                continue;   //Skip payments to suppliers

                            // IsDeposit is judged against the close date in pBalanceStruct, so the
                            // same row can move between deposit and payment as the close date
                            // changes.
                            if (IsDeposit(pBalanceStruct.Transactions[i], pBalanceStruct.CloseDate))
                                continue;   //We need to skip deposits here, they are grabbed in the sage one query
                        }

                        balance += pBalanceStruct.Transactions[i].Amount;
                        taxBalance += pBalanceStruct.Transactions[i].TaxAmount;
                        pTransIDs.Add(new AccountingTransStruct() { RefundID = pBalanceStruct.Transactions[i].RefundID, Amount = pBalanceStruct.Transactions[i].Amount, TransactionID = pBalanceStruct.Transactions[i].TransactionID});
                    }
                }
            }
            catch (Exception ex) {
                CustomLogger.CreateLog(SdlCache.ActiveVenue.VenueID, LordaliaLogType.ErrorLog, "", ex);
            }
        }

        /// <summary>
        /// ReportAccountingType.Evolution items are returned untouched. For every other type,
        /// refunds and expense types 6, 17, 18 and 19 have Amount, AmountExl and TaxAmount negated.
        /// For example, 50 / 43.48 / 6.52 becomes -50 / -43.48 / -6.52. All other items keep their
        /// sign. Callers should use the returned item, and calling it twice flips the sign back.
        /// </summary>
        private static AccountingLineItem adjustAmountNegative(ReportAccountingType pAccountingType, AccountingLineItem expense)
        {
            //Note
            /*Expenses like credit notes and refunds to guests need to be made positive
             * Expenses like Losses and Cash Adjustments and Cash Overs need to be made positive
             * This allows for Impact, Takeon (QBSA, GPSA) and Lazer to accept these expenses as returned/refunds/cash overs/cash shorts
             * They display incorrectly in Sage Pastel and Evolution, so these need to be made negative
             * On DS-V TakeOn Reports and Excel they are incorrect, but in History IE they are correct for POS Analysis.  
             * On DS-V, if they are designated as returns/refunds, they won't be counted as returns!
            */
            if (pAccountingType == ReportAccountingType.Evolution)
                return expense;

            // Refunds are checked first, so a refund that also has one of the listed expense types
            // is flipped once, not twice.
            if (expense.IsRefund)
            {
                expense.Amount *= -1.00M;
                expense.AmountExl *= -1.00M;
                expense.TaxAmount *= -1.00M;
                return expense;
            }

            if (expense.ExpenseTypeID == 6)     //Cash Over
            {
                expense.Amount *= -1.00M;
                expense.AmountExl *= -1.00M;
                expense.TaxAmount *= -1.00M;
                return expense;
            }

            if (expense.ExpenseTypeID == 19)   //Loss - 1 Cash Adjustment
            {
                expense.Amount *= -1.00M;
                expense.AmountExl *= -1.00M;
                expense.TaxAmount *= -1.00M;
                return expense;
            }
            if (expense.ExpenseTypeID == 17) //cash short
            {
                expense.Amount *= -1.00M;
                expense.AmountExl *= -1.00M;
                expense.TaxAmount *= -1.00M;
                return expense;
            }
            if (expense.ExpenseTypeID == 18) //2 cash adjustment
            {
                expense.Amount *= -1.00M;
                expense.AmountExl *= -1.00M;
                expense.TaxAmount *= -1.00M;
                return expense;
            }

            return expense;
        }

        /// <summary>
        /// Rows are matched on the line item's GL code, tax percentage and tax ID only. There is no
        /// expense-type filter, so every row of that GL and tax is returned. An exception is logged
        /// and a partial list returned.
        /// </summary>
        private static List<AccountingTransStruct> getCreditNoteTransactions(BalanceStruct pBalanceStruct, AccountingLineItem pLineItem)
        {
            List<AccountingTransStruct> results = new List<AccountingTransStruct>();

            try  {
                if (pBalanceStruct.Transactions != null && pBalanceStruct.Transactions.Count > 0)
                {
                    for (var i = 0; i< pBalanceStruct.Transactions.Count; i++)
                    {
                        if (pBalanceStruct.AccountingType != ReportAccountingType.Evolution && pBalanceStruct.Transactions[i].ReconID!= pBalanceStruct.ReconID && !pBalanceStruct.Transactions[i].IsReversal)
                            continue;

                        if (pLineItem.GLCode != pBalanceStruct.Transactions[i].GLCode)
                            continue;
                        if (pLineItem.TaxPerc != pBalanceStruct.Transactions[i].TaxPercentage)
                            continue;
                        if (pLineItem.TaxID != pBalanceStruct.Transactions[i].TaxID)
                            continue;
                        
                        results.Add(new AccountingTransStruct() { RefundID = pBalanceStruct.Transactions[i].RefundID, TransactionID = pBalanceStruct.Transactions[i].TransactionID, Amount = pBalanceStruct.Transactions[i].Amount, CreatedDate = pBalanceStruct.Transactions[i].CreatedDate, InvoiceID = pBalanceStruct.Transactions[i].InvoiceID});
                    }
                }
            }
            catch (Exception ex) {
                CustomLogger.CreateLog(SdlCache.ActiveVenue.VenueID, LordaliaLogType.ErrorLog, "", ex);
            }

            return results;
        }

        /// <summary>
        /// IsLevies splits levy rows (LevyID &gt; 0) from all others. With ExcludeOthers set,
        /// IsCreditNotes selects either only expense type 24 or everything but it. The
        /// revenue-centre match applies only when pMapRevCentres is passed. It does not read the
        /// venue setting.
        /// </summary>
        private static void getBalances(BalanceStruct pBalanceStruct, out decimal balance, out decimal taxBalance, out List<AccountingTransStruct> pTransIDs, bool pMapRevCentres)
        {
            balance = 0.0M;
            taxBalance = 0.0M;
            pTransIDs = new List<AccountingTransStruct>();

            try {
                if (pBalanceStruct.Transactions != null && pBalanceStruct.Transactions.Count > 0)
                {
                    for (var i = 0; i< pBalanceStruct.Transactions.Count; i++)
                    {
                        if (pBalanceStruct.AccountingType != ReportAccountingType.Evolution && pBalanceStruct.Transactions[i].ReconID != pBalanceStruct.ReconID && !pBalanceStruct.Transactions[i].IsReversal) continue;
                        if (pBalanceStruct.IsLevies != (pBalanceStruct.Transactions[i].LevyID> 0)) continue;


                        //We need to unmap all here, because pos devices who dummy their account codes would forever be unasscociatable to a glcode, COGS and GL Takeon bomb when a glcode is missing for a posrevenueid
                        if (pBalanceStruct.ExcludeOthers) 
                        { 
                            if (pBalanceStruct.IsCreditNotes != (pBalanceStruct.Transactions[i].ExpenseTypeID == 24)) continue; //Also for PAB and other pos systems, we need to exclude pos posted credit notes, these are handled under eftpos queries
                        }
                        
                        if (pMapRevCentres && pBalanceStruct.PosRevenueID != pBalanceStruct.Transactions[i].PosRevenueID) continue;
                        if (pBalanceStruct.GLCode != pBalanceStruct.Transactions[i].GLCode) continue;
                        if (pBalanceStruct.Tax.Value != pBalanceStruct.Transactions[i].TaxPercentage) continue;
                        if (pBalanceStruct.Tax.Key != pBalanceStruct.Transactions[i].TaxID) continue;
                        // For Evolution expense lines, a row's ExcludeFromOthers must equal the
                        // struct's ExcludeOthers, so each row lands in exactly one of the two
                        // groupings.
                        if (pBalanceStruct.AccountingType == ReportAccountingType.Evolution && pBalanceStruct.IsExpenseType)
                        {
                            if (pBalanceStruct.ExcludeOthers != pBalanceStruct.Transactions[i].ExcludeFromOthers) continue;
                        }
                        
                        balance += pBalanceStruct.Transactions[i].Amount;
                        taxBalance += pBalanceStruct.Transactions[i].TaxAmount;
                        pTransIDs.Add(new AccountingTransStruct() { RefundID = pBalanceStruct.Transactions[i].RefundID, Amount = pBalanceStruct.Transactions[i].Amount, TransactionID = pBalanceStruct.Transactions[i].TransactionID});
                    }
                }
            }
            catch (Exception ex) {
                CustomLogger.CreateLog(SdlCache.ActiveVenue.VenueID, LordaliaLogType.ErrorLog, "", ex);
            }
        }

        /// <summary>
        /// Sums by GL code only, without tax. On system 2 every reversal is dropped here regardless
        /// of PostPaymentReversals, unlike getPaymentBalances. The deposit side never includes
        /// reversals, so a deposit reversal is counted in neither group.
        /// </summary>
        private static void getBalances(BalanceStruct pBalanceStruct, out decimal balance, out List<AccountingTransStruct> pTransIDs)
        {
            balance = 0.0M;
            pTransIDs = new List<AccountingTransStruct>();

            try {
                if (pBalanceStruct.Transactions != null && pBalanceStruct.Transactions.Count > 0)
                {
                    for (var i = 0; i< pBalanceStruct.Transactions.Count; i++)
                    {
                        if (pBalanceStruct.AccountingType != ReportAccountingType.Evolution && pBalanceStruct.Transactions[i].ReconID!= pBalanceStruct.ReconID && !pBalanceStruct.Transactions[i].IsReversal) continue;
                        if (pBalanceStruct.Transactions[i].PaymentTypeID == 31 || pBalanceStruct.Transactions[i].IsReFund) continue; //expense cost, should go to cost of sales
                        if (SdlCache.ActiveVenue.AccountingSystem == 2 && pBalanceStruct.Transactions[i].IsReversal) continue;   //Evo can't handle, don't allow posts of reversals
                        if (pBalanceStruct.IsDeposit != IsDeposit(pBalanceStruct.Transactions[i], pBalanceStruct.CloseDate)) continue;
                        if (pBalanceStruct.IsDeposit && pBalanceStruct.Transactions[i].IsReversal) continue;

                        //No tax required, all levies have an extax transaction created with it to the default tax setting with notax, so they don't exist
                        if (pBalanceStruct.GLCode != pBalanceStruct.Transactions[i].GLCode) continue;
                        balance += pBalanceStruct.Transactions[i].Amount;
                        pTransIDs.Add(new AccountingTransStruct() { RefundID = pBalanceStruct.Transactions[i].RefundID, Amount = pBalanceStruct.Transactions[i].Amount, TransactionID = pBalanceStruct.Transactions[i].TransactionID});
                    }
                }
            }
            catch (Exception ex) {
                CustomLogger.CreateLog(SdlCache.ActiveVenue.VenueID, LordaliaLogType.ErrorLog, "", ex);
            }
        }

        /// <summary>
        /// -1 selects the latest close across all exports of the default accounting type.
        /// </summary>
        public async static Task<DateTime> GetLastClosedAccountingDate()
        {
            return await GetClosedAccountingDate(-1);
        }

        /// <summary>
        /// pExportID -1 or pIsPrevClose gives TOP 1 ordered by date descending, the latest close. A
        /// positive ID alone gives that export's date, and a positive ID with pIsPrevClose gives
        /// the latest close before it. For example, ID 12 with pIsPrevClose builds "WHERE
        /// ...ID&lt;12 ORDER BY ... DESC". With no row or a NULL value the result is new
        /// DateTime(), which equals DateTime.MinValue.
        /// </summary>
        public async static Task<DateTime> GetClosedAccountingDate(int pExportID, int pAccountingType = (int)ReportAccountingType.Evolution, bool pIsPrevClose = false)
        {
            DateTime closeDate = new DateTime();

            try
            {
                string lCommand;
                bool lGetLastClosedOnly = (pIsPrevClose) || (pExportID == -1);
                switch (pAccountingType)
                {
                    case ((int)ReportAccountingType.MonthEnd):
                        lCommand = "SELECT";
                        if ((lGetLastClosedOnly)) lCommand += " TOP 1";
                        lCommand += " MonthEndDate FROM SdlMonthEnds WITH (NOLOCK)";
                        // `&` on two bools gives the same result as `&&` here, since neither side
                        // has a side effect.
                        if (pExportID > 0 & pIsPrevClose) lCommand += " WHERE MonthEndID<" + pExportID;
                        else if (pExportID > 0) lCommand += " WHERE MonthEndID=" + pExportID;
                        if ((lGetLastClosedOnly)) lCommand += " ORDER BY MonthEndDate DESC";
                        break;

                    case ((int)ReportAccountingType.ReconRevenue):
                        lCommand = "SELECT";
                        if ((lGetLastClosedOnly)) lCommand += " TOP 1";
                        lCommand += " SalesReconDate FROM SdSalesRecon WITH (NOLOCK)";
                        if (pExportID > 0 & pIsPrevClose) lCommand += " WHERE SalesReconID<" + pExportID;
                        else if (pExportID > 0 || pExportID == -2) lCommand += " WHERE SalesReconID=" + pExportID;
                        if ((lGetLastClosedOnly)) lCommand += " ORDER BY SalesReconDate DESC";
                        break;

                    default:
                        lCommand = "SELECT";
                        if ((lGetLastClosedOnly)) lCommand += " TOP 1";
                        lCommand += " DateClosed FROM SdlAccountingExports WITH (NOLOCK)";
                        if (pExportID > 0 & pIsPrevClose) lCommand += " WHERE AccountingExportID<" + pExportID;
                        else if (pExportID > 0) lCommand += " WHERE AccountingExportID=" + pExportID;
                        if ((lGetLastClosedOnly)) lCommand += " ORDER BY DateClosed DESC";
                        break;
                }

                using (IDatabase lDB = DatabaseHandlers.DatabaseHandler.GetDatabaseHandler())
                {
                    lDB.CreateCommand(lCommand);
                    using (DbDataReader lSQLdta = await lDB.ExecuteReader())
                    {
                        // Only the first row is read. With pExportID 0 and no previous-close flag
                        // there is no WHERE and no ORDER BY, so the row returned is whichever the
                        // database yields first.
                        if ((await lSQLdta.ReadAsync()) && !((await lSQLdta.IsDBNullAsync(0)))) closeDate = lSQLdta.GetDateTime(0);
                    }
                }
            }
            catch (Exception ex)
            {
                // Failures are logged and rethrown wrapped, so callers must handle the exception,
                // unlike the balance helpers.
                CustomLogger.CreateLog(SdlCache.ActiveVenue.VenueID, LordaliaLogType.SysLog, "", ex);
                throw new Exception("Error getting the last accounting closed date", ex);
            }
            return closeDate;
        }

        public async static Task<int> GetLastAccountingID()
        {
            var closeID = 0;

            try
            {
                // MAX over an empty table returns one NULL row, which leaves closeID at 0.
                var lCommand = "SELECT MAX(AccountingExportID) FROM SdlAccountingExports WITH (NOLOCK)";
                using (IDatabase lDB = DatabaseHandlers.DatabaseHandler.GetDatabaseHandler())
                {
                    lDB.CreateCommand(lCommand);
                    lDB.SetCommandTimeout(0);
                    using (DbDataReader lSQLdta = await lDB.ExecuteReader())
                    {
                        if ((await lSQLdta.ReadAsync()) && !((await lSQLdta.IsDBNullAsync(0)))) closeID = lSQLdta.GetInt32(0);
                    }
                }
            }
            catch (Exception ex)
            {
                CustomLogger.CreateLog(SdlCache.ActiveVenue.VenueID, LordaliaLogType.SysLog, "", ex);
                throw new Exception("Error getting the last accounting ID", ex);
            }

            return closeID;
        }

        /// <summary>
        /// Assumes the previous export has an ID exactly one lower. IDs of 1 or less return
        /// DateTime.MinValue without a query, and so does a missing row. This method rethrows
        /// without logging first.
        /// </summary>
        public async static Task<DateTime> GetPreviousExportCloseDate(int pExportID)
        {
            DateTime dateClosed = DateTime.MinValue;
            try
            {
                int prevExpID = pExportID - 1;

                if (prevExpID <= 0)
                    return dateClosed;

                string lCommand = "SELECT DateClosed FROM SdlAccountingExports WITH (NOLOCK) WHERE AccountingExportID=" + prevExpID;
                using (IDatabase lDB = DatabaseHandlers.DatabaseHandler.GetDatabaseHandler())
                {
                    lDB.CreateCommand(lCommand);

                    using (DbDataReader lSQLdta = await lDB.ExecuteReader())
                    {
                        if ((lSQLdta.HasRows))
                        {
                            if ((await lSQLdta.ReadAsync()))
                                dateClosed = await lDB.SQLGetDateTime(lSQLdta, 0);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                throw new Exception("Could not get export date closed", ex);
            }

            return dateClosed;
        }

        private static string mEvolutionPassword = "<EVOLUTION_PASSWORD>";
        private static string mEvolutionUserName = "evolution-user";

        static string mSagePassword = "<SAGE_PASSWORD>";
        static string mSageLiveUserName = "live-user@accounts.example";
        static string mSageSandboxUserName = "sandbox-user@accounts.example";

        static string mApikey = "<SAGE_API_KEY>";
        static string mSandboxApikey = "<SAGE_SANDBOX_API_KEY>";
        // The Sage accounting API: the service of the host's setting WebServices:SageOne.
        static string mBaseUrl => Wrapper.CommunicationWrapper.ServiceURL("SageOne", "");
        static string mSandboxBaseUrl = "https://resellers.accounting.sageone.co.za/api/2.0.0/";
        private static string mBaseEvolutionUrl = "http://evolution-host.example:5000/freedom.core/hostagingtransactions/extensions/brilliantlinkimport/rest/import/";

    }
}
