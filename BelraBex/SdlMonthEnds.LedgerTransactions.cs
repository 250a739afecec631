/*
 * Loads one reconciliation period's ledger transactions for a single ledger type by running a
 * stored procedure, and reads the procedure's output parameters into movement totals for the same
 * call. Each result row is copied by column position into an AccountingTransStruct. A few flags on
 * the struct are derived from the requested recon and the previous recon date, not read directly.
 * The reader is closed before any output parameter is read, because in ADO.NET output values are
 * only filled in once the reader has been closed. The returned list and the out movements describe
 * the same period and come from the same database call.
 */
namespace BelraBex
{
    using System;
    using System.Collections.Generic;
    using System.Data;
    using Infrastructure.Common.Enums;
    using Infrastructure.Common.Structs;
    using Logging;
    public partial class SdlMonthEnds
    {
        /// <summary>
        /// pPrevReconID, pLedgerType, pDoVerify and pDoOnlyClosingBal are only passed through to
        /// the procedure, so their effect is decided there. pPrevReconDate is used only in this
        /// method, to work out OrigTranIsDeposit. The list keeps the procedure's row order.
        /// </summary>
        public static List<AccountingTransStruct> GetLedgerTransactions(int pReconID, LedgerType pLedgerType, int pPrevReconID, DateTime pPrevReconDate, out DayEndAnalysisClass.LedgerMovements pMoveMent, bool pDoOnlyClosingBal = false, bool pDoVerify = false)
        {
            // The out parameter is assigned first, so callers always receive an instance. That
            // holds on the -1 early return; its totals then stay at their defaults.
            pMoveMent = new DayEndAnalysisClass.LedgerMovements();
            List<AccountingTransStruct> lTrans = new List<AccountingTransStruct>();
            // A recon ID of -1 returns an empty list without opening a database handle, so the
            // procedure is never called for it.
            if (pReconID == -1) {               
                return lTrans;
            }
            
            try {
                // The using block disposes the handle on both the normal path and the exception
                // path.
                using (DatabaseHandlers.DatabaseInterface.IDatabase lDb = DatabaseHandlers.DatabaseHandler.GetDatabaseHandler()) {
                    lTrans = new List<AccountingTransStruct>();
                    lDb.CreateCommand("GetLedgerTransactions");
                    lDb.SetCommandType(CommandType.StoredProcedure);
                    lDb.AddParameter("@SalesReconID", DbType.Int32, pReconID, ParameterDirection.Input);
                    lDb.AddParameter("@PrevSalesReconID", DbType.Int32, pPrevReconID, ParameterDirection.Input);
                    lDb.AddParameter("@LedgerType", DbType.Int32, (int)pLedgerType, ParameterDirection.Input);
                    lDb.AddParameter("@DoVerify", DbType.Boolean, pDoVerify, ParameterDirection.Input);
                    lDb.AddParameter("@DoOnlyClosingBal", DbType.Boolean, pDoOnlyClosingBal, ParameterDirection.Input);
                    // Every output parameter starts at 0 and is read back by name in the switch
                    // below. A parameter added here needs a matching case there, or its value is
                    // silently dropped.
                    lDb.AddParameter("@ClosingBal", DbType.Decimal, 0, ParameterDirection.Output);
                    lDb.AddParameter("@TransferredtoARDR", DbType.Decimal, 0, ParameterDirection.Output);
                    lDb.AddParameter("@TransferredtoARCR", DbType.Decimal, 0, ParameterDirection.Output);
                    lDb.AddParameter("@Sales", DbType.Decimal, 0, ParameterDirection.Output);
                    lDb.AddParameter("@Expenses", DbType.Decimal, 0, ParameterDirection.Output);
                    lDb.AddParameter("@DepositsReceived", DbType.Decimal, 0, ParameterDirection.Output);
                    lDb.AddParameter("@DepositsApplied", DbType.Decimal, 0, ParameterDirection.Output);
                    lDb.AddParameter("@Payments", DbType.Decimal, 0, ParameterDirection.Output);
                    lDb.AddParameter("@Refunds", DbType.Decimal, 0, ParameterDirection.Output);
                    // A timeout of 0 is passed; in ADO.NET that means the command waits with no
                    // time limit, so a long period can finish instead of timing out.
                    lDb.SetCommandTimeout(0);
                    // Holds the side of TransfToDebtors that must be kept while its pair is
                    // rebuilt, because a KeyValuePair cannot be changed in place.
                    decimal lCurrVal = 0;
                    using (System.Data.Common.DbDataReader lReader = lDb.ExecuteReader().Result)
                    {
                        while (lReader.Read())
                        {
                            AccountingTransStruct lTran = new AccountingTransStruct();
                            // Columns are read by position from 0 to 29, so this mapping must
                            // follow the procedure's select list exactly; reordering the columns
                            // there shifts every field here.
                            lTran.Section = lDb.SQLGetId(lReader, 0).Result;
                            lTran.TransactionID = lDb.SQLGetId(lReader, 1).Result;
                            lTran.ReservationID = lDb.SQLGetId(lReader, 2).Result;
                            lTran.PaymentTypeID = lDb.SQLGetId(lReader, 3).Result;
                            lTran.ExpenseTypeID = lDb.SQLGetId(lReader, 4).Result;
                            lTran.ReconID = lDb.SQLGetId(lReader, 5).Result;
                            lTran.FromSalesReconID = lDb.SQLGetId(lReader, 6).Result;
                            lTran.EffectiveDate = lDb.SQLGetDateTime(lReader, 7).Result;
                            lTran.Amount = lDb.SQLGetDecimal(lReader, 8).Result;
                            lTran.Description = lDb.SQLGetString(lReader, 9).Result;
                            lTran.ReverseReconID = lDb.SQLGetId(lReader, 10).Result;
                            // Marks a row as a reversal only when its reverse recon is the recon
                            // being loaded. For example, with pReconID 42 and column 10 equal to
                            // 42 this gives true, and 41 gives false.
                            lTran.IsReversal = lTran.ReverseReconID == pReconID;
                            // A null refund flag reads as false; otherwise the value goes through
                            // Convert.ToBoolean, so a bit or any non-zero number reads as true.
                            lTran.IsReFund = !lReader.IsDBNull(11) && Convert.ToBoolean(lReader.GetValue(11));
                            lTran.PaymentTypeDescription = lDb.SQLGetString(lReader, 12).Result;
                            lTran.ToSalesReconID = lDb.SQLGetId(lReader, 13).Result;
                            lTran.RefundID = lDb.SQLGetId(lReader, 14).Result;
                            lTran.CancellationID = lDb.SQLGetId(lReader, 15).Result;
                            lTran.LedgerTypeID = lDb.SQLGetId(lReader, 16).Result;
                            // Column 17 is not stored on the struct and is only used to work out
                            // OrigTranIsDeposit below.
                            int pOrigTranDeposit = lDb.SQLGetId(lReader, 17).Result;
                            lTran.Refunded = !lReader.IsDBNull(18) && Convert.ToBoolean(lReader.GetValue(18));
                            lTran.ProductID = lDb.SQLGetId(lReader, 19).Result;
                            lTran.AccountID = lDb.SQLGetId(lReader, 20).Result;
                            lTran.ContactID = lDb.SQLGetId(lReader, 21).Result;
                            lTran.LevyID = lDb.SQLGetId(lReader, 22).Result;
                            lTran.LevySourceTranID = lDb.SQLGetId(lReader, 23).Result;
                            lTran.CreatedDate = lDb.SQLGetDateTime(lReader, 24).Result;
                            lTran.RefundedAmount = lDb.SQLGetDecimal(lReader, 25).Result;
                            lTran.RefundedNowAmount = lDb.SQLGetDecimal(lReader, 26).Result;
                            lTran.OrigTranEffectiveDate = lDb.SQLGetDateTime(lReader, 27).Result;
                            lTran.OrigTranAmount = lDb.SQLGetDecimal(lReader, 28).Result;
                            // True only when column 17 is positive and the original transaction's
                            // effective date falls strictly after the previous recon date. For
                            // example, with column 17 = 3, a previous recon on the 31st and an
                            // original date on the 2nd of the next month, the result is true; if
                            // the original date equals the previous recon date, it is false.
                            lTran.OrigTranIsDeposit = pOrigTranDeposit > 0 && lTran.OrigTranEffectiveDate > pPrevReconDate;
                            lTran.BankDate = lDb.SQLGetDateTime(lReader, 29).Result;
                            lTrans.Add(lTran);
                        }
                    }
                                    
                    decimal lMvt = 0;
                    // Values are matched by parameter name, so the order of the collection does
                    // not matter, and any name without a case is skipped.
                    var pOutColl = lDb.GetParameters(true);
                    for (int lIdx = 0; lIdx < pOutColl.Count; lIdx++) {
                        var pParam = pOutColl[lIdx];
                        switch (pParam.ParameterName as string) {
                            case "@ClosingBal":
                                decimal lClosingBal = 0;
                                // A null value leaves the total at 0 rather than failing the cast.
                                if (pParam.Value != null) {
                                    lClosingBal = (decimal)pParam.Value;
                                }
                                // The closing balance is only stored and is not added to Movement,
                                // which sums the period's flows alone.
                                pMoveMent.ClosingBal = lClosingBal;     
                                break;
                            case "@TransferredtoARDR":
                                decimal lTransf1 = 0;
                                if (pParam.Value != null)
                                {
                                    lTransf1 = (decimal)pParam.Value;
                                }
                                lMvt = lTransf1;
                                // Movement accumulates the signed value of every flow parameter.
                                // For example, sales 250, payments -100, debit transfer 50 and
                                // credit transfer -20 give a Movement of 180.
                                pMoveMent.Movement += lMvt;
                                // In TransfToDebtors the Key holds the credit transfer and the
                                // Value holds the debit transfer. This case replaces the Value and
                                // keeps the Key already stored.
                                lCurrVal = pMoveMent.TransfToDebtors.Key;
                                pMoveMent.TransfToDebtors = new KeyValuePair<decimal, decimal>(lCurrVal, lMvt);
                                break;
                            case "@TransferredtoARCR":
                                decimal lTransf2 = 0;
                                if (pParam.Value != null)
                                {
                                    lTransf2 = (decimal)pParam.Value;
                                }
                                lMvt = lTransf2;
                                // This case replaces the Key and keeps the Value, so either output
                                // order ends the same. For example, credit 150 then debit 200, or
                                // the reverse, gives (150, 200).
                                pMoveMent.Movement += lMvt;
                                lCurrVal = pMoveMent.TransfToDebtors.Value;
                                pMoveMent.TransfToDebtors = new KeyValuePair<decimal, decimal>(lMvt, lCurrVal);
                                break;
                            case "@Sales":
                                decimal lSales = 0;
                                if (pParam.Value != null)
                                {
                                    lSales = (decimal)pParam.Value;
                                }
                                lMvt = lSales;
                                pMoveMent.Movement += lMvt;
                                // A positive amount goes into the Value, and zero or a negative
                                // amount goes into the Key with its sign kept. For example, 250
                                // gives (0, 250), -80 gives (-80, 0) and 0 gives (0, 0).
                                if (lMvt > 0) { pMoveMent.Sales = new KeyValuePair<decimal, decimal>(0, lMvt); } 
                                else { pMoveMent.Sales = new KeyValuePair<decimal, decimal>(lMvt, 0); }
                                break;
                            case "@Expenses":
                                decimal lExpenses = 0;
                                if (pParam.Value != null)
                                {
                                    lExpenses = (decimal)pParam.Value;
                                }
                                lMvt = lExpenses;
                                pMoveMent.Movement += lMvt;
                                // Expenses use the same sign split as sales: Value when positive,
                                // Key (still negative) otherwise.
                                if (lMvt > 0) { pMoveMent.Expenses = new KeyValuePair<decimal, decimal>(0, lMvt); }
                                else { pMoveMent.Expenses = new KeyValuePair<decimal, decimal>(lMvt, 0); }
                                break;
                            case "@Payments":
                                decimal lPayments = 0;
                                if (pParam.Value != null)
                                {
                                    lPayments = (decimal)pParam.Value;
                                }
                                lMvt = lPayments;
                                pMoveMent.Movement += lMvt;
                                // Payments use the same sign split, so a negative payments total
                                // sits in the Key as a negative number.
                                if (lMvt > 0) { pMoveMent.Payments = new KeyValuePair<decimal, decimal>(0, lMvt); }
                                else { pMoveMent.Payments = new KeyValuePair<decimal, decimal>(lMvt, 0); }
                                break;
                            case "@Refunds":
                                decimal lRefunds = 0;
                                if (pParam.Value != null)
                                {
                                    lRefunds = (decimal)pParam.Value;
                                }
                                lMvt = lRefunds;
                                pMoveMent.Movement += lMvt;
                                // Refunds follow the same split and also add their signed value
                                // into Movement.
                                if (lMvt > 0) { pMoveMent.Refunds = new KeyValuePair<decimal, decimal>(0, lMvt); }
                                else { pMoveMent.Refunds = new KeyValuePair<decimal, decimal>(lMvt, 0); }
                                break;
                            case "@DepositsApplied":
                                decimal lDepsApplied = 0;
                                if (pParam.Value != null)
                                {
                                    lDepsApplied = (decimal)pParam.Value;
                                }
                                lMvt = lDepsApplied;
                                pMoveMent.Movement += lMvt;
                                // Deposits applied are split by sign in the same way as the other
                                // flows.
                                if (lMvt > 0) { pMoveMent.DepositsApplied = new KeyValuePair<decimal, decimal>(0, lMvt); }
                                else { pMoveMent.DepositsApplied = new KeyValuePair<decimal, decimal>(lMvt, 0); }
                                break;
                            case "@DepositsReceived":
                                decimal lDepsReceived = 0;
                                if (pParam.Value != null)
                                {
                                    lDepsReceived = (decimal)pParam.Value;
                                }
                                lMvt = lDepsReceived;
                                pMoveMent.Movement += lMvt;
                                // Deposits received are split by sign in the same way and are the
                                // last flow counted into Movement.
                                if (lMvt > 0) { pMoveMent.DepositsReceived = new KeyValuePair<decimal, decimal>(0, lMvt); }
                                else { pMoveMent.DepositsReceived = new KeyValuePair<decimal, decimal>(lMvt, 0); }
                                break;
                        }
                    }                    
                }
            }
            catch (Exception ex)
            {
                // Errors are logged against the active venue and thrown on, so the caller never
                // takes a partial list or unread movements for the period's figures.
                CustomLogger.CreateLog(SdlCache.ActiveVenue.VenueID, LordaliaLogType.BusinessObject, "", ex);
                // A bare throw rethrows the same exception with its original stack trace, so the
                // logged entry and the caller see the same failure point.
                throw;
            }
            // The list is returned only after every output parameter has been read into pMoveMent.
            return lTrans;
        }
    }
}
