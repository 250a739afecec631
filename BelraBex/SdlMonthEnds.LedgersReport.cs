/*
 * Closes a day-end for one reconciliation ID and gathers the ledger report data for it.
 * UpdateDayEndID runs one database transaction. It inserts the SdSalesRecon row, stamps every
 * unclaimed transaction, goods-received and goods-returned row with the recon ID using
 * per-category date cutoffs, and sets the in-house and debtor day-end markers. It then computes
 * the recon totals and closing balance. After the commit it rebalances the recon and can close
 * stock. GetLedgersReportData runs the accounting summary and the debtor, guest and deposit ledger
 * queries in parallel and hands back their results through out parameters.
 */
using System;
using System.Threading.Tasks;
using System.Linq;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Text;
using System.Web;
using DatabaseHandlers;
using DatabaseHandlers.DatabaseInterface;
using Infrastructure.Common.Enums;
using Infrastructure.Common.Structs;
using Infrastructure.Common.Utilities;
using Ionic.Zip;
using Logging;
using Newtonsoft.Json;

namespace BelraBex
{
	public partial class SdlMonthEnds
	{
		/// <summary>
		/// Writes a day-end in a fixed order. Later statements read what earlier ones wrote: the
		/// debtor pass needs InHouse_DayEnd, and the totals need SalesReconID and
		/// Reversed_SalesReconID. Every statement filters on SalesReconID IS NULL, or on a zero
		/// day-end column, so a row is claimed by the first recon whose cutoff covers it and is
		/// never moved to a later one.
		/// </summary>
		public static async Task UpdateDayEndID(int pReconID, bool pIncludeAccomm, DateTime pReconDate, int pCreatedUserID, bool pDoClosingStock)
		{
			// Set only after Commit succeeds. Stock closing below depends on it.
			bool tranCommitted = false;
			IDatabase DB = DatabaseHandler.GetDatabaseHandler("");
			// Every command below is bound to this transaction, so a failure in any step leaves no
			// partial day-end behind.
			DbTransaction dbTran = await DB.BeginTransaction();
			try
			{
				// save the recon record
				DB.CreateCommand("INSERT INTO SdSalesRecon (SalesReconID,SalesReconDate,GuestAmount,DebtorAmount,DepositAmount,CreatedUserID,CreatedDate) VALUES (" + pReconID.ToString() + ",@SalesReconDate,0.00,0.00,0.00," + pCreatedUserID.ToString() + ",@CurrentDate)", dbTran);
				DB.AddParameter("@SalesReconDate", DbType.DateTime, pReconDate, ParameterDirection.Input);
				DB.AddParameter("@CurrentDate", DbType.DateTime, Methods.GetCurrentDate(), ParameterDirection.Input);
				DB.SetCommandTimeout(0);
				await DB.ExecuteNonQuery();
				// non-accommodation products
				DB.CreateCommand("UPDATE SdTransactions SET SalesReconID=" + pReconID.ToString() + " WHERE SalesReconID IS NULL AND Cancel_TransactionID IS NULL AND DateEffective<=@DateEffective AND ProductID IN (SELECT SdlProducts.ProductID FROM SdlProducts WITH (NOLOCK) WHERE SdlProducts.ProductTypeID IN (SELECT SdlProductTypes.ProductTypeID FROM SdlProductTypes WITH (NOLOCK) WHERE SdlProductTypes.ProductTypeType<>" + ((int)ProductOptionEnum.Accommodation).ToString() + "))", dbTran);
				// With accommodation included, the cutoff is midnight at the start of the recon
				// day. Otherwise it is midnight at the start of the day before. Either way the
				// time of day in pReconDate is dropped, so a row effective later that same day
				// waits for a later recon.
				if (pIncludeAccomm)
					DB.AddParameter("@DateEffective", DbType.DateTime, pReconDate.Date, ParameterDirection.Input);
				else
					DB.AddParameter("@DateEffective", DbType.DateTime, pReconDate.AddDays(-1).Date, ParameterDirection.Input);
				DB.SetCommandTimeout(0);
				await DB.ExecuteNonQuery();
				// accommodation
				DB.CreateCommand("UPDATE SdTransactions SET SalesReconID=" + pReconID.ToString() + " WHERE SalesReconID IS NULL AND Cancel_TransactionID IS NULL AND ((DateEffective <= @DateEffective AND Package_RateNameID IS NULL) OR (DateEffective <= @DateEffectivePackage AND Package_RateNameID IS NOT NULL)) AND ProductID IN (SELECT SdlProducts.ProductID FROM SdlProducts WITH (NOLOCK) WHERE SdlProducts.ProductTypeID IN (SELECT SdlProductTypes.ProductTypeID FROM SdlProductTypes WITH (NOLOCK) WHERE SdlProductTypes.ProductTypeType=" + ((int)ProductOptionEnum.Accommodation).ToString() + "))", dbTran);
				// Non-package accommodation always uses the full pReconDate, including its time.
				// Package rows follow pIncludeAccomm and move back one day, keeping the time, when
				// it is false.
				DB.AddParameter("@DateEffective", DbType.DateTime, pReconDate, ParameterDirection.Input);
				if (pIncludeAccomm)
					DB.AddParameter("@DateEffectivePackage", DbType.DateTime, pReconDate, ParameterDirection.Input);
				else
					DB.AddParameter("@DateEffectivePackage", DbType.DateTime, pReconDate.AddDays(-1), ParameterDirection.Input);
				DB.SetCommandTimeout(0);
				await DB.ExecuteNonQuery();
				// levies
				DB.CreateCommand("UPDATE SdTransactions SET SalesReconID=" + pReconID.ToString() + " WHERE SalesReconID IS NULL AND Cancel_TransactionID IS NULL AND LevyID>0 AND ((DateEffective <= @DateEffective AND Package_RateNameID IS NULL) OR (DateEffective <= @DateEffectivePackage AND Package_RateNameID IS NOT NULL))", dbTran);
				// Levies are picked by LevyID>0 whatever their product. They use the same split
				// cutoff as accommodation, so package levies stay in step with package stays.
				DB.AddParameter("@DateEffective", DbType.DateTime, pReconDate, ParameterDirection.Input);
				if (pIncludeAccomm)
					DB.AddParameter("@DateEffectivePackage", DbType.DateTime, pReconDate, ParameterDirection.Input);
				else
					DB.AddParameter("@DateEffectivePackage", DbType.DateTime, pReconDate.AddDays(-1), ParameterDirection.Input);
				DB.SetCommandTimeout(0);
				await DB.ExecuteNonQuery();
				// payments
				DB.CreateCommand("UPDATE SdTransactions SET SalesReconID=" + pReconID.ToString() + " WHERE SalesReconID IS NULL AND Cancel_TransactionID IS NULL AND PaymentTypeID>0 AND DateCreated<=@BankDate", dbTran);
				// Payments are cut off by when they were entered (DateCreated), not by an
				// effective date.
				DB.AddParameter("@BankDate", DbType.DateTime, pReconDate, ParameterDirection.Input);
				DB.SetCommandTimeout(0);
				await DB.ExecuteNonQuery();
				// normal expenses
				DB.CreateCommand("UPDATE SdTransactions SET SalesReconID=" + pReconID.ToString() + " FROM SdTransactions INNER JOIN SdlExpenseTypes ON SdTransactions.ExpenseTypeID=SdlExpenseTypes.ExpenseTypeID WHERE SalesReconID IS NULL AND Cancel_TransactionID IS NULL AND SdTransactions.ExpenseTypeID> 0 AND DateEffective<=@DateEffective AND SdlExpenseTypes.RepByEffDate=" + DatabaseHandler.SQLBoolean(true), dbTran);
				// Expense types flagged RepByEffDate go by DateEffective. The next statement takes
				// the unflagged types by DateCreated, so each expense falls under exactly one of
				// the two rules.
				DB.AddParameter("@DateEffective", DbType.DateTime, pReconDate, ParameterDirection.Input);
				DB.SetCommandTimeout(0);
				await DB.ExecuteNonQuery();
				// abnormal expenses
				DB.CreateCommand("UPDATE SdTransactions SET SalesReconID=" + pReconID.ToString() + " FROM SdTransactions INNER JOIN SdlExpenseTypes ON SdTransactions.ExpenseTypeID=SdlExpenseTypes.ExpenseTypeID WHERE SalesReconID IS NULL AND Cancel_TransactionID IS NULL AND SdTransactions.ExpenseTypeID> 0 AND DateCreated<=@DateCreated AND SdlExpenseTypes.RepByEffDate=" + DatabaseHandler.SQLBoolean(false), dbTran);
				DB.AddParameter("@DateCreated", DbType.DateTime, pReconDate, ParameterDirection.Input);
				DB.SetCommandTimeout(0);
				await DB.ExecuteNonQuery();
				// cancellations
				DB.CreateCommand("UPDATE SdTransactions SET Reversed_SalesReconID=" + pReconID.ToString() + " WHERE SalesReconID IS NOT NULL AND Reversed_SalesReconID IS NULL AND Cancel_TransactionID IS NOT NULL AND SdTransactions.DateChanged <= @DateChanged", dbTran);
				// The claim steps above skip rows with a Cancel_TransactionID, so this step can
				// only mark rows already claimed by a recon. It stamps the recon in which they are
				// reversed. The totals later count these rows negatively.
				DB.AddParameter("@DateChanged", DbType.DateTime, pReconDate, ParameterDirection.Input);
				DB.SetCommandTimeout(0);
				await DB.ExecuteNonQuery();

				// GoodsReceived
				DB.CreateCommand("UPDATE SdlGoodsReceivedHeader SET SalesReconID=" + pReconID.ToString() + " WHERE SalesReconID IS NULL AND SdlGoodsReceivedHeader.DateTimeReceived <= @DateChanged", dbTran);
				// Goods-received headers and goods-returned details are claimed by receive or
				// return time, with the same one-claim rule.
				DB.AddParameter("@DateChanged", DbType.DateTime, pReconDate, ParameterDirection.Input);
				DB.SetCommandTimeout(0);
				await DB.ExecuteNonQuery();

				// GoodsReturned
				DB.CreateCommand("UPDATE SdlGoodsReturnedDetail SET SalesReconID=" + pReconID.ToString() + " WHERE SalesReconID IS NULL AND SdlGoodsReturnedDetail.DateReturned <= @DateChanged", dbTran);
				DB.AddParameter("@DateChanged", DbType.DateTime, pReconDate, ParameterDirection.Input);
				DB.SetCommandTimeout(0);
				await DB.ExecuteNonQuery();

				// DayEnd_InHouse
				string strQuery = "DECLARE @PrevSalesReconDate AS DATETIME; SET @PrevSalesReconDate = (SELECT TOP 1 (SalesReconDate) FROM SdSalesRecon R WITH (NOLOCK) WHERE R.SalesReconID < @SalesReconID ORDER BY R.SalesReconID DESC); " +
								  "UPDATE SdTransactions SET InHouse_DayEnd = @SalesReconID WHERE InHouse_DayEnd = 0 AND SalesReconID IS NOT NULL AND SalesReconID <= @SalesReconID " +
								  "AND SdTransactions.ReservationID IS NOT NULL " +
								  "AND ((@PrevSalesReconDate IS NULL) OR ((@PrevSalesReconDate IS NOT NULL) AND ((SELECT DateDepart FROM SdReservations WITH (NOLOCK) WHERE SdReservations.ReservationID = SdTransactions.ReservationID) > @PrevSalesReconDate))) " +
								  "AND ((SELECT DateArrival FROM SdReservations WITH (NOLOCK) WHERE SdReservations.ReservationID = SdTransactions.ReservationID) <= @SalesReconDate) " +
								  "AND (((SELECT IsActive FROM SdReservations WITH (NOLOCK) WHERE SdReservations.ReservationID = SdTransactions.ReservationID) = "+ DatabaseHandler.SQLBoolean(true) +") OR (((SELECT CancelDate FROM SdReservations WHERE SdReservations.ReservationID = SdTransactions.ReservationID) > @SalesReconDate)));";

				// The previous recon is the one with the highest lower ID. Its date is NULL for
				// the first recon, which drops the departure test. Reservation transactions become
				// in-house for this recon when the guest arrived by pReconDate, had not departed
				// by the previous recon date, and the reservation is active or was cancelled after
				// pReconDate.
				DB.CreateCommand(strQuery, dbTran);
				DB.AddParameter("@SalesReconID", DbType.Int32, pReconID, ParameterDirection.Input);
				DB.AddParameter("@SalesReconDate", DbType.DateTime, pReconDate, ParameterDirection.Input);
				DB.SetCommandTimeout(0);
				await DB.ExecuteNonQuery();

				// DayEnd_Debtors    
				strQuery = "DECLARE @PrevSalesReconDate AS DATETIME; SET @PrevSalesReconDate = (SELECT TOP 1 (SalesReconDate) FROM SdSalesRecon R WITH (NOLOCK) WHERE R.SalesReconID < @SalesReconID ORDER BY R.SalesReconID DESC); " +
								  "UPDATE SdTransactions SET Debtors_DayEnd = @SalesReconID WHERE Debtors_DayEnd = 0 AND SalesReconID IS NOT NULL AND SalesReconID <= @SalesReconID " +
								  "AND ((Reversed_SalesReconID IS NULL) OR ((Reversed_SalesReconID IS NOT NULL) AND (Reversed_SalesReconID > @SalesReconID))) " +
								  "AND ((SdTransactions.ReservationID IS NULL AND SdTransactions.SalesReconID = @SalesReconID) OR " +
								  " ((SdTransactions.InHouse_DayEnd = 0) AND ((SdTransactions.DateEffective <= @SalesReconDate) AND ((@PrevSalesReconDate IS NULL) OR ((@PrevSalesReconDate IS NOT NULL) AND (SdTransactions.DateEffective > @PrevSalesReconDate)))) AND " +
								  "(((SELECT DateArrival FROM SdReservations WITH (NOLOCK) WHERE SdReservations.ReservationID = SdTransactions.ReservationID) > @SalesReconDate) OR " +
								  "(((SELECT IsActive FROM SdReservations WHERE SdReservations.ReservationID = SdTransactions.ReservationID) = "+ DatabaseHandler.SQLBoolean(false) +") AND (((SELECT CancelDate FROM SdReservations WHERE SdReservations.ReservationID = SdTransactions.ReservationID) <= @SalesReconDate))))) OR " +
								  " (SdTransactions.ReservationID IS NOT NULL AND ((SELECT DateDepart FROM SdReservations WITH (NOLOCK) WHERE SdReservations.ReservationID = SdTransactions.ReservationID) <= @SalesReconDate))); " +
								  "UPDATE SdTransactions SET InHouse_DayEnd = Debtors_DayEnd WHERE Debtors_DayEnd > 0 AND InHouse_DayEnd > Debtors_DayEnd; ";

				// Must follow the in-house step, because its second case needs InHouse_DayEnd = 0.
				// A row becomes a debtor item for this recon in three cases. It has no reservation
				// and was claimed by this recon. Or it is not in-house, its effective date falls
				// in the window after the previous recon up to pReconDate, and its reservation
				// arrives later or was cancelled by pReconDate. Or its reservation departed by
				// pReconDate. Rows reversed in this or an earlier recon are excluded. The trailing
				// statement lowers InHouse_DayEnd to Debtors_DayEnd wherever it is larger, across
				// the whole table.
				DB.CreateCommand(strQuery, dbTran);
				DB.AddParameter("@SalesReconID", DbType.Int32, pReconID, ParameterDirection.Input);
				DB.AddParameter("@SalesReconDate", DbType.DateTime, pReconDate, ParameterDirection.Input);
				DB.SetCommandTimeout(0);
				await DB.ExecuteNonQuery();

				// update recon
				DB.CreateCommand("UPDATE SdSalesRecon "+
                 "SET OpeningBalance = ISNULL((SELECT ClosingBalance FROM SdSalesRecon WHERE SalesReconID="+
                 "(SELECT TOP 1 SR.SalesReconID FROM SdSalesRecon SR WHERE SR.SalesReconID < " + pReconID.ToString() + " ORDER BY SR.SalesReconID DESC)), 0), "+
                 "TotalSales = "+
                 "ISNULL((SELECT SUM(CASE WHEN SalesReconID = " + pReconID.ToString() + " THEN Amount ELSE (Amount * -1) END) FROM SdTransactions WITH (NOLOCK) WHERE (SalesReconID = " + pReconID.ToString() + " OR Reversed_SalesReconID = " + pReconID.ToString() + ") AND (ProductID IS NOT NULL OR LevyID IS NOT NULL)), 0), "+
                 "TotalExpenses = "+
                 "ISNULL((SELECT SUM(CASE WHEN SalesReconID = " + pReconID.ToString() + " THEN Amount ELSE (Amount * -1) END) FROM SdTransactions WITH (NOLOCK) WHERE (SalesReconID = " + pReconID.ToString() + " OR Reversed_SalesReconID = " + pReconID.ToString() + ") AND ExpenseTypeID IS NOT NULL), 0), "+
                 "TotalPayments = "+
                 "(ISNULL((SELECT SUM(CASE WHEN SalesReconID = " + pReconID.ToString() + " THEN Amount ELSE (Amount * -1) END) FROM SdTransactions WITH (NOLOCK) WHERE (SalesReconID = " + pReconID.ToString() + " OR Reversed_SalesReconID = " + pReconID.ToString() + ") AND PaymentTypeID IS NOT NULL), 0)), "+
                 "DayEndTotal = "+
                 "ISNULL((SELECT SUM(CASE WHEN SalesReconID = " + pReconID.ToString() + " THEN Amount ELSE (Amount * -1) END) FROM SdTransactions WITH (NOLOCK) WHERE (SalesReconID = " + pReconID.ToString() + " OR Reversed_SalesReconID = " + pReconID.ToString() + ")), 0), "+
                 "ClosingBalance = 0, " +
                 "DebtorLedger_Opening=(ISNULL((SELECT DebtorLedger_Closing FROM SdSalesRecon WITH (NOLOCK) WHERE SalesReconID=(SELECT TOP 1 SR.SalesReconID FROM SdSalesRecon SR WITH (NOLOCK) WHERE SR.SalesReconID < " + pReconID.ToString() + " ORDER BY SR.SalesReconID DESC)), 0)) " +
                 " WHERE SalesReconID = " + pReconID.ToString(), dbTran);

				// Opening balances come from the recon with the next lower ID, or 0 if there is
				// none. Each total adds rows claimed by this recon and subtracts rows reversed in
				// it. For example, a 100 sale claimed now plus a 40 sale from an earlier recon
				// cancelled now gives TotalSales 60.
				DB.AddParameter("@SalesReconID", DbType.Int32, pReconID, ParameterDirection.Input);
				DB.AddParameter("@SalesReconDate", DbType.DateTime, pReconDate, ParameterDirection.Input);
				DB.SetCommandTimeout(0);
				await DB.ExecuteNonQuery();

				// This is a separate statement because, within one UPDATE, SQL Server reads
				// OpeningBalance and DayEndTotal as they were before that statement. Example:
				// OpeningBalance 1000 and DayEndTotal 250 give ClosingBalance 1250.
				DB.CreateCommand(" UPDATE SdSalesRecon SET ClosingBalance = ((ISNULL(OpeningBalance, 0)) + ISNULL(DayEndTotal, 0)) WHERE SalesReconID = @SalesReconID;", dbTran);
				DB.AddParameter("@SalesReconID", DbType.Int32, pReconID, ParameterDirection.Input);
				DB.AddParameter("@SalesReconDate", DbType.DateTime, pReconDate, ParameterDirection.Input);
				DB.SetCommandTimeout(0);
				await DB.ExecuteNonQuery();

				dbTran.Commit();
				tranCommitted = true;
			}
			catch (Exception ex)
			{
				// Logged against the active venue before the rollback, so the original exception
				// is recorded even if the rollback throws.
				CustomLogger.CreateLog(SdlCache.ActiveVenue.VenueID, LordaliaLogType.ExceptionRaised, "", ex);
				// Rollback is only attempted while the transaction still holds a connection.
				if (dbTran?.Connection != null) dbTran.Rollback();

				// throw new Exception here so the rollback message can be passed to the client
				throw new Exception("Could not save Day-End number", ex);
			}
			finally
			{
				// Runs on success and on failure. The transaction and handler are released before
				// the balance update below opens its own work.
				if (dbTran != null) dbTran.Dispose();
				DB?.Dispose();
			}

			// do the final balancing of Guest/deposit/debtor balances
			await SdlMonthEnds.UpdateReconBalances(pReconID, 0);

			// Stock is closed only when the day-end committed and the caller asked for it.
			if (tranCommitted)
			{
                // stocktake only done from within the day end so only update stock during day-end / on opening recon.
                if (pDoClosingStock)
                {
                    await StockClose.CloseStock(pCreatedUserID, pReconID);
                }  
			}
		}

		/// <summary>
		/// Builds a WHERE fragment for rows with a given table alias. A row qualifies if it was
		/// claimed, was not reversed before pStartReconID, and was either claimed or reversed
		/// within pStartReconID..pReconID. Example with start 5 and end 7: a row claimed in 3 and
		/// reversed in 6 is included. A row claimed in 3 and reversed in 4 is excluded. A row
		/// claimed in 6 and never reversed is included.
		/// </summary>
		private static string getTrialBalanceSqlWhere(string pTableAlias, int pStartReconID, int pReconID)
		{
			StringBuilder sbWhere = new StringBuilder();

			// no reversals before the reconid we are interested in - they will be reversed on opening balance - the opening trial balance is included in the opening balance figures.
			sbWhere.Append("(" + pTableAlias + ".SalesReconID IS NOT NULL) AND ((" + pTableAlias + ".Reversed_SalesReconID IS NULL) OR (" + pTableAlias + ".Reversed_SalesReconID >= " + pStartReconID.ToString() + ")) AND (");
			sbWhere.Append(string.Format("({0}.SalesReconID>={1} AND {2}.SalesReconID<={3}) OR ({4}.Reversed_SalesReconID>={5} AND {6}.Reversed_SalesReconID<={7})", new object[] { pTableAlias, pStartReconID, pTableAlias, pReconID, pTableAlias, pStartReconID, pTableAlias, pReconID }));
			sbWhere.Append(")");

			return sbWhere.ToString();
		}

        /// <summary>
        /// Starts four independent queries on thread-pool tasks and blocks until each finishes.
        /// Each ledger task returns its report paired with the ledger movement, and only the report
        /// part is passed out. A failure in any task surfaces from Wait as an AggregateException.
        /// If the summary task fails, the three ledger tasks are not waited on.
        /// </summary>
        public static void GetLedgersReportData(int pReconID, ReportAccountingType AccountingType, out AccountingExportStruct reportdata, out AccountingReconStruct pDepReportData, out AccountingReconStruct pIHReportData, out AccountingReconStruct pARReportData)
        {
            Task<AccountingExportStruct> accExport = Task.Run(() =>
            {
                return GetAcountingSummaryData(AccountingType, pReconID);
            }
            );

            Task<KeyValuePair<AccountingReconStruct, decimal>> arReport = Task.Run(() =>
            {
                BelraBex.DayEndAnalysisClass.LedgerMovements moves;
                var a = BelraBex.SdlMonthEnds.GetDebtorLedgerReportData(pReconID, out moves);
                return new KeyValuePair<AccountingReconStruct, decimal>(a, moves.Movement);
            });

            Task<KeyValuePair<AccountingReconStruct, decimal>> ihLedgerReport = Task.Run(() =>
            {
                BelraBex.DayEndAnalysisClass.LedgerMovements moves;
                var ih = BelraBex.SdlMonthEnds.GetGuestLedgerReportData(pReconID, out moves);
                return new KeyValuePair<AccountingReconStruct, decimal>(ih, moves.Movement);
            });

            Task<KeyValuePair<AccountingReconStruct, decimal>> depReport = Task.Run(() =>
            {
                BelraBex.DayEndAnalysisClass.LedgerMovements moves;
                var dep = BelraBex.SdlMonthEnds.GetDepositLedgerReportData(pReconID, out moves);
                return new KeyValuePair<AccountingReconStruct, decimal>(dep, moves.Movement);
            });

            accExport.Wait();
            reportdata = accExport.Result;
            arReport.Wait();
            ihLedgerReport.Wait();
            depReport.Wait();

            pDepReportData = depReport.Result.Key;
            pIHReportData = ihLedgerReport.Result.Key;
            pARReportData = arReport.Result.Key;
        }

        /// <summary>
        /// A single recon is the range that starts and ends at pReconID.
        /// </summary>
        public static AccountingExportStruct GetAcountingSummaryData(ReportAccountingType pType, int pReconID)
        {
            return GetAcountingSummaryData(pType, pReconID, pReconID);
        }
	}

}
