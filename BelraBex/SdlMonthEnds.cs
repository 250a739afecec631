/*
 * Closes an accounting month and gathers the figures checked and reported around that close. Each
 * of the four static methods opens its own database handler. UpdateMonthEndID records a month-end
 * row and, in one transaction, stamps its id onto unstamped transactions, goods-received headers
 * and goods-returned details dated on or before the month-end date. The two unallocated-item
 * methods compare unstamped, uncancelled account transactions without a reservation against their
 * non-cancelled rows in SxInvoiceTransaction. GetTrialBalanceReportData reads transaction,
 * guest-ledger and AR figures for either one month end or one sales reconciliation. Every failure
 * is rethrown as a new Exception that keeps the original as its inner exception.
 */
using DatabaseHandlers;
using DatabaseHandlers.DatabaseInterface;
using Infrastructure.Common.Enums;
using Enums = Infrastructure.Common.Enums;
using Infrastructure.Common.Models;
using Infrastructure.Common.Structs;
using Infrastructure.Common.Utilities;
using Logging;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Threading.Tasks;

namespace BelraBex
{
	public partial class SdlMonthEnds
	{
		#region "Public Methods"

		/// <summary>
		/// Inserts the month-end row, then runs seven updates that stamp pMonthEndID onto rows
		/// still open at pMonthEndDate. Everything runs on one transaction, so the month end and
		/// its stamps are saved together or not at all.
		/// </summary>
		public static async Task UpdateMonthEndID(int pMonthEndID, DateTime pMonthEndDate,SdlUserModel pActiveUser)
		{
			IDatabase DB = DatabaseHandler.GetDatabaseHandler("");
			// Every later command is created with dbTran, which is what lets the commit or
			// rollback cover all eight statements.
			DbTransaction dbTran = (await DB.BeginTransaction());
			try
			{

				// The month-end id and the user id are integers written straight into the text;
				// the two dates are passed as parameters.
				DB.CreateCommand("INSERT INTO SdlMonthEnds (MonthEndID,MonthEndDate,DateCreated,UserID) VALUES (" + pMonthEndID.ToString() + ",@MonthEndDate,@DateCreated," + pActiveUser.UserID.ToString() + ")", dbTran);
				DB.AddParameter("@MonthEndDate", DbType.DateTime, pMonthEndDate, ParameterDirection.Input);
				DB.AddParameter("@DateCreated", DbType.DateTime, Methods.GetCurrentDate(), ParameterDirection.Input);
				DB.SetCommandTimeout(0);
				await DB.ExecuteNonQuery();

				//Bank
				DB.CreateCommand("UPDATE SdTransactions SET MonthEndID=" + pMonthEndID.ToString() + " WHERE MonthEndID IS NULL AND Cancel_TransactionID IS NULL AND (ProductID>0 OR LevyID> 0) AND DateEffective<=@DateEffective", dbTran);
				// Cut-off for the update above, which stamps uncancelled charge and levy rows
				// (ProductID or LevyID above zero) by their effective date. Each stamping update
				// only touches rows whose MonthEndID is NULL, so a row matched by more than one
				// update keeps the first id it gets.
				DB.AddParameter("@DateEffective", DbType.DateTime, pMonthEndDate, ParameterDirection.Input);
				DB.SetCommandTimeout(0);
				await DB.ExecuteNonQuery();

				// Payment rows are cut off by the date they were created rather than their
				// effective date.
				DB.CreateCommand("UPDATE SdTransactions SET MonthEndID=" + pMonthEndID.ToString() + " WHERE MonthEndID IS NULL AND Cancel_TransactionID IS NULL AND PaymentTypeID>0 AND DateCreated<=@BankDate", dbTran);
				DB.AddParameter("@BankDate", DbType.DateTime, pMonthEndDate, ParameterDirection.Input);
				DB.SetCommandTimeout(0);
				await DB.ExecuteNonQuery();

				// Expense rows are split by their expense type: types with RepByEffDate true are
				// cut off by effective date here.
				DB.CreateCommand("UPDATE SdTransactions SET MonthEndID=" + pMonthEndID.ToString() + " FROM SdTransactions INNER JOIN SdlExpenseTypes ON SdTransactions.ExpenseTypeID=SdlExpenseTypes.ExpenseTypeID WHERE MonthEndID IS NULL AND Cancel_TransactionID IS NULL AND SdTransactions.ExpenseTypeID> 0 AND DateEffective<=@DateEffective AND SdlExpenseTypes.RepByEffDate=" + DatabaseHandler.SQLBoolean(true), dbTran);
				DB.AddParameter("@DateEffective", DbType.DateTime, pMonthEndDate, ParameterDirection.Input);
				DB.SetCommandTimeout(0);
				await DB.ExecuteNonQuery();

				// Expense types with RepByEffDate false are cut off by creation date instead. For
				// example, an expense created on the month-end date but effective next month is
				// stamped now.
				DB.CreateCommand("UPDATE SdTransactions SET MonthEndID=" + pMonthEndID.ToString() + " FROM SdTransactions INNER JOIN SdlExpenseTypes ON SdTransactions.ExpenseTypeID=SdlExpenseTypes.ExpenseTypeID WHERE MonthEndID IS NULL AND Cancel_TransactionID IS NULL AND SdTransactions.ExpenseTypeID> 0 AND DateCreated<=@DateCreated AND SdlExpenseTypes.RepByEffDate=" + DatabaseHandler.SQLBoolean(false), dbTran);
				DB.AddParameter("@DateCreated", DbType.DateTime, pMonthEndDate, ParameterDirection.Input);
				DB.SetCommandTimeout(0);
				await DB.ExecuteNonQuery();

				// Rows that were already stamped in some month end and now carry a
				// Cancel_TransactionID, changed on or before the cut-off, get this id as their
				// reversal month end. The Reversed_MonthEndID IS NULL test stops a second stamp.
				DB.CreateCommand("UPDATE SdTransactions SET Reversed_MonthEndID=" + pMonthEndID.ToString() + " WHERE MonthEndID IS NOT NULL AND Reversed_MonthEndID IS NULL AND Cancel_TransactionID IS NOT NULL AND SdTransactions.DateChanged <= @DateChanged", dbTran);
				DB.AddParameter("@DateChanged", DbType.DateTime, pMonthEndDate, ParameterDirection.Input);
				DB.SetCommandTimeout(0);
				await DB.ExecuteNonQuery();

				//Purchasing
				DB.CreateCommand("UPDATE SdlGoodsReceivedHeader SET MonthEndID=" + pMonthEndID.ToString() + " WHERE MonthEndID IS NULL AND SdlGoodsReceivedHeader.DateTimeReceived <= @DateChanged", dbTran);
				// Goods-received headers are cut off by the time the goods were received.
				DB.AddParameter("@DateChanged", DbType.DateTime, pMonthEndDate, ParameterDirection.Input);
				DB.SetCommandTimeout(0);
				await DB.ExecuteNonQuery();

				//Purchasing Return
				DB.CreateCommand("UPDATE SdlGoodsReturnedDetail SET MonthEndID=" + pMonthEndID.ToString() + " WHERE MonthEndID IS NULL AND SdlGoodsReturnedDetail.DateReturned <= @DateChanged", dbTran);
				// Goods returns are stamped per detail row, by return date.
				DB.AddParameter("@DateChanged", DbType.DateTime, pMonthEndDate, ParameterDirection.Input);
				DB.SetCommandTimeout(0);
				await DB.ExecuteNonQuery();

				// Reached only after all eight statements have succeeded.
				dbTran.Commit();
			}
			catch (Exception ex)
			{
				// In ADO.NET a transaction that has already been committed or rolled back reports
				// a null Connection, so this test skips a second rollback.
				if (dbTran !=null && dbTran.Connection != null) 
				{ 
					dbTran.Rollback();
				}
				throw new Exception("Could not save Month-end number", ex);
			}
			finally
			{
				// Runs on success and failure alike, releasing the transaction before the handler
				// that owns it.
				dbTran?.Dispose();
				DB?.Dispose();
			}
		}

			/// <summary>
			/// Returns true when any account has an open payment or expense not fully matched by
			/// invoice allocations up to pMonthEndDate. The names of those accounts are returned in
			/// pAccs.
			/// </summary>
			public static bool UnallocatedPaymentsOrExpensesExist(DateTime pMonthEndDate, out string pAccs)
		{
			// The out value is set first, so it stays empty if no rows come back.
			pAccs = "";
			DataSet ds = new DataSet();
			try
			{
				// The inner query keeps unstamped, uncancelled, non-reservation account rows in
				// three date cases: ordinary payments by BankDate, deposit and petty-cash payments
				// by DateCreated, and expenses by DateEffective. A row counts when its Amount
				// differs from the sum of its non-cancelled allocations, with no allocations taken
				// as 0. For example, 100 allocated 60 and 40 is excluded, while 100 allocated only
				// 60 is listed.
				string strSQL = "SELECT A.Name FROM SdAccounts A WITH (NOLOCK) WHERE A.AccountID in (" +
								"SELECT AccountID FROM SdTransactions WITH (NOLOCK)" +
								" WHERE MonthEndID IS NULL AND Cancel_TransactionID IS NULL AND AccountID IS NOT NULL" +
								" AND ReservationID IS NULL " +
								" AND (((PaymentTypeID IS NOT NULL AND BankDate <=@Date AND PaymentTypeID <> " + (int)Enums.PaymentsEnum.Deposit + " AND PaymentTypeID <> " + (int)Enums.PaymentsEnum.PettyCash + ")" + 
								" OR (PaymentTypeID IS NOT NULL AND DateCreated<=@Date AND (PaymentTypeID = " + (int)Enums.PaymentsEnum.Deposit + "OR PaymentTypeID = " + (int)Enums.PaymentsEnum.PettyCash+ ")))" +
								" OR (ExpenseTypeID IS NOT NULL AND DateEffective<=@Date))" +
								" AND Amount <> ISNULL((SELECT SUM(X.Amount) FROM SxInvoiceTransaction X WITH (NOLOCK) WHERE X.TransactionID=SdTransactions.TransactionID AND X.IsCancelled=" + DatabaseHandler.SQLBoolean(false) + "),0)"+
								" GROUP BY AccountID)";
				using (IDatabase DB = DatabaseHandler.GetDatabaseHandler(""))
				{
					DB.CreateCommand(strSQL, (DbTransaction)null);
					// Result blocks the calling thread until the adapter is ready, as this method
					// is not async.
					using (DbDataAdapter da = DB.CreateAdapter().Result)
					{
						// The @Date parameter is added after the adapter is created but before
						// Fill runs the command.
						DB.AddParameter("@Date", DbType.DateTime, pMonthEndDate, ParameterDirection.Input);
						da.Fill(ds);
					}
					if (ds.Tables != null && ds.Tables.Count > 0 && ds.Tables[0].Rows != null && ds.Tables[0].Rows.Count > 0)
					{
						for (int i = 0; i < ds.Tables[0].Rows.Count; i++)
						{
							// Each name gets a trailing newline, so two accounts produce "A\nB\n".
							pAccs += DBUtils.SQLObjectGetString(ds.Tables[0].Rows[i][0]) + "\n";
						}
					}
				}
			}
			catch (Exception ex)
			{
				throw new Exception("Could not check if unallocated payments or expenses exist", ex);
			}

			// Any name added, even an empty one followed by its newline, makes the result true.
			return !string.IsNullOrEmpty(pAccs);
		}

		/// <summary>
		/// Lists every unstamped, uncancelled, non-reservation payment or expense with an account,
		/// whatever its date, together with the amount its allocations leave uncovered. Unlike
		/// UnallocatedPaymentsOrExpensesExist, no cut-off date applies.
		/// </summary>
		public static async Task<List<DebtorsUnallocatedStruct>> GetUnallocatedPaymentsOrExpenses()
		{
			List<DebtorsUnallocatedStruct> unallocatedList = new List<DebtorsUnallocatedStruct>();
			DataSet allocatedDataSet = new DataSet();
			DataSet paymentsExpensesDataset = new DataSet();
			try
			{

				// Loads each allocation or payment row that is not cancelled and belongs to a
				// transaction not yet stamped with a month end. It is matched to transactions in
				// memory below.
				string strSql = "SELECT sx.TransactionID,sx.Amount FROM SxInvoiceTransaction as sx WITH (NOLOCK) INNER JOIN SdTransactions as trans WITH (NOLOCK) ON sx.TransactionID=trans.TransactionID WHERE (sx.IsAllocated=" + DatabaseHandler.SQLBoolean(true) + " OR sx.IsPayment=" + DatabaseHandler.SQLBoolean(true) + ") " +
				" AND sx.IsCancelled =" + DatabaseHandler.SQLBoolean(false) + " AND trans.MonthEndID IS NULL";

				using (IDatabase DB = DatabaseHandler.GetDatabaseHandler(""))
				{
					DB.CreateCommand(strSql, (DbTransaction)null);
					using (DbDataAdapter da = await DB.CreateAdapter())
					{
						da.Fill(allocatedDataSet);
					}
					// Column order here fixes the indexes read into the struct below: 0 id, 1
					// account name, 2 to 4 dates, 5 comments, 6 amount.
					strSql = " SELECT TransactionID," +
							"(SELECT acc.Name FROM " + SdlCache.GetSharedTableName("SdAccounts") + " acc WITH (NOLOCK) WHERE acc.AccountID = SdTransactions.AccountID) AS CompanyName,BankDate,DateEffective,DateCreated,Comments,Amount " +
							"FROM SdTransactions WITH (NOLOCK) WHERE MonthEndID IS NULL AND Cancel_TransactionID IS NULL AND (PaymentTypeID IS NOT NULL OR ExpenseTypeID IS NOT NULL) AND AccountID IS NOT NULL AND ReservationID IS NULL";
					DB.CreateCommand(strSql, (DbTransaction)null);
					using (DbDataAdapter da = await DB.CreateAdapter())
					{
						da.Fill(paymentsExpensesDataset);
					}

					if (paymentsExpensesDataset.Tables != null)
					{
						foreach (DataTable dt in paymentsExpensesDataset.Tables)
						{

							if (dt.Rows != null)
							{
								foreach (DataRow row in dt.Rows)
								{
									DebtorsUnallocatedStruct unallocatedObj = new DebtorsUnallocatedStruct();
									unallocatedObj.TransactionID = DBUtils.SQLObjectGetId(row[0]);
									unallocatedObj.CompanyName = DBUtils.SQLObjectGetString(row[1]);
									unallocatedObj.BankDate = DBUtils.SQLObjectGetDateTime(row[2]);
									unallocatedObj.DateEffective = DBUtils.SQLObjectGetDateTime(row[3]);
									unallocatedObj.DateCreated = DBUtils.SQLObjectGetDateTime(row[4]);
									unallocatedObj.Comments = DBUtils.SQLObjectGetString(row[5]);
									unallocatedObj.TotalAmountReceived = DBUtils.SQLObjectGetDecimal(row[6]);
									// Both amounts start at the full transaction amount, and only
									// UnallocatedAmount is reduced by allocations.
									unallocatedObj.UnallocatedAmount = DBUtils.SQLObjectGetDecimal(row[6]);

									// Scans every allocation row for each transaction and
									// subtracts the matching amounts. For example, 500 with
									// allocations of 200 and 300 leaves 0, while 500 with only 200
									// leaves 300.
									if (allocatedDataSet.Tables != null && allocatedDataSet.Tables.Count > 0
										&& allocatedDataSet.Tables[0].Rows != null)
									{
										foreach (DataRow allocRow in allocatedDataSet.Tables[0].Rows)
										{
											if (unallocatedObj.TransactionID == DBUtils.SQLObjectGetId(allocRow[0]))
											{
												unallocatedObj.UnallocatedAmount -= DBUtils.SQLObjectGetDecimal(allocRow[1]);
											}
										}
									}

									// Fully allocated items are dropped. Over-allocated ones, left
									// negative, are still listed.
									if (unallocatedObj.UnallocatedAmount != 0)
									{
										unallocatedList.Add(unallocatedObj);
									}
								}
							}
						}
					}
				}
			}
			catch (Exception ex)
			{
				throw new Exception("Could not check if unallocated payments or expenses exist", ex);
			}
			return unallocatedList;
		}

		/// <summary>
		/// Builds the trial balance for one period. pReconID is a MonthEndID when pIsMonthEnd is
		/// true and a SalesReconID otherwise, and the flag picks the matching columns and tables in
		/// all three queries.
		/// </summary>
		public static async Task<TrialBalanceStruct> GetTrialBalanceReportData(int pReconID, bool pIsMonthEnd)
		{
			TrialBalanceStruct trialBalanceReportData = new TrialBalanceStruct();
			TBLedgerBalances LedgerBalances = new TBLedgerBalances();
			// The seven totals below are built up with +=, so they start from zero here.
			LedgerBalances.Charges = 0;
			LedgerBalances.ChargeReversals = 0;
			LedgerBalances.Expenses = 0;
			LedgerBalances.ExpenseReversals = 0;
			LedgerBalances.Payments = 0;
			LedgerBalances.PaymentReversals = 0;
			LedgerBalances.Deposits = 0;
			trialBalanceReportData.Transactions = new List<AccountingTransStruct>();

			// Each transaction's amount and tax include those of the levy row that names it as
			// LevySource_TransactionID, with ISNULL giving 0 when there is none. The GL code and
			// description come from the SdlGlCodes row matching its payment type, expense type,
			// product, or, for rows with no product, levy.
			string SQLstr = "SELECT " + (pIsMonthEnd ? "T.MonthEndID" : "T.SalesReconID") + ",T.TransactionID,T.AccountID,T.ProductID,T.ExpenseTypeID,T.PaymentTypeID,T.InvoiceID,T.DateEffective,ISNULL(T.Amount,0) + ISNULL((SELECT L.Amount FROM " + SdlCache.GetSharedTableName("SdTransactions") + " L WITH (NOLOCK) WHERE L.LevySource_TransactionID = T.TransactionID),0),(SELECT G.GLAccount FROM " + SdlCache.GetSharedTableName("SdlGlCodes") + " G WITH (NOLOCK) WHERE (T.PaymentTypeID IS NOT NULL AND G.PaymentTypeID = T.PaymentTypeID) OR (T.ExpenseTypeID IS NOT NULL AND G.ExpenseTypeID = T.ExpenseTypeID) OR (T.ProductID IS NOT NULL AND G.ProductID = T.ProductID) OR (T.ProductID IS NULL AND T.LevyID IS NOT NULL AND G.LevyID = T.LevyID)),(SELECT G.GLAccountDescription FROM " + SdlCache.GetSharedTableName("SdlGlCodes") + " G WITH (NOLOCK) WHERE (T.PaymentTypeID IS NOT NULL AND G.PaymentTypeID = T.PaymentTypeID) OR (T.ExpenseTypeID IS NOT NULL AND G.ExpenseTypeID = T.ExpenseTypeID) OR (T.ProductID IS NOT NULL AND G.ProductID = T.ProductID) OR (T.ProductID IS NULL AND T.LevyID IS NOT NULL AND G.LevyID = T.LevyID)),ISNULL(T.Tax1,0) + ISNULL((SELECT L.Tax1 FROM " + SdlCache.GetSharedTableName("SdTransactions") + " L WITH (NOLOCK) WHERE L.LevySource_TransactionID = T.TransactionID),0),T.Tax1Perc,T.Comments";
			if (pIsMonthEnd)
			{
				// IsReversal is 0 for uncancelled rows, or when the row's own MonthEndID is lower
				// than that of the row its Cancel_TransactionID names. Otherwise it is 1: ids 4
				// and 5 give 0, and 4 and 4 give 1.
				SQLstr = SQLstr + ",(SELECT CASE WHEN ((T.Cancel_TransactionID IS NULL) OR (T.MonthEndID < (SELECT MonthEndID FROM " + SdlCache.GetSharedTableName("SdTransactions") + " SDT WITH (NOLOCK) WHERE SDT.TransactionID = T.Cancel_TransactionID))) THEN (SELECT 0) ELSE (SELECT 1) END) AS 'IsReversal'";
			}
			else
			{
				// Same test on SalesReconID. The ISNULL turns a missing id on the linked row into
				// 0.
				SQLstr = SQLstr + ",(SELECT CASE WHEN ((T.Cancel_TransactionID IS NULL) OR (T.SalesReconID < ISNULL((SELECT SalesReconID FROM " + SdlCache.GetSharedTableName("SdTransactions") + " SDT WITH (NOLOCK) WHERE SDT.TransactionID = T.Cancel_TransactionID),0))) THEN (SELECT 0) ELSE (SELECT 1) END) AS 'IsReversal'";
			}
			// Refund flag is 1 only for payment types whose ShowRefund is true.
			SQLstr = SQLstr + ", (SELECT CASE WHEN ((T.PaymentTypeID IS NOT NULL) AND (T.PaymentTypeID IN (SELECT SdlPaymentTypes.PaymentTypeID FROM SdlPaymentTypes WITH (NOLOCK) WHERE SdlPaymentTypes.ShowRefund=" + DatabaseHandler.SQLBoolean(true) + "))) THEN (SELECT 1) ELSE (SELECT 0) END)";
			// Levy rows are left out as rows of their own because their amounts are already folded
			// into their source transaction above.
			SQLstr = SQLstr + " FROM " + SdlCache.GetSharedTableName("SdTransactions") + " T WITH (NOLOCK) WHERE T.LevyID IS NULL AND ";
			if (pIsMonthEnd)
			{
				// This takes three sets of rows: rows stamped with this month end; uncancelled
				// payments stamped in an earlier month end whose effective date falls after the
				// previous month end's date and on or before this one's; and rows whose
				// Cancel_TransactionID points at a transaction stamped in this month end. For the
				// first month end there is no earlier date, so the comparison is NULL and no
				// payments are carried in.
				SQLstr = SQLstr + "((T.MonthEndID = " + pReconID.ToString() + ") OR ((T.MonthEndID < " + pReconID.ToString() + ") AND ((T.Cancel_TransactionID IS NULL) AND (T.PaymentTypeID IS NOT NULL) AND (T.DateEffective > (SELECT MonthEndDate FROM " + SdlCache.GetSharedTableName("SdlMonthEnds") + " M WITH (NOLOCK) WHERE M.MonthEndID = (SELECT TOP 1 (MonthEndID) FROM " + SdlCache.GetSharedTableName("SdlMonthEnds") + " ME WITH (NOLOCK) WHERE ME.MonthEndID < " + pReconID.ToString() + " ORDER BY ME.MonthEndID DESC))) AND (T.DateEffective <= (SELECT MonthEndDate FROM " + SdlCache.GetSharedTableName("SdlMonthEnds") + " M WITH (NOLOCK) WHERE M.MonthEndID = " + pReconID.ToString() + "))) OR ((T.Cancel_TransactionID IS NOT NULL) AND (T.Cancel_TransactionID IN (SELECT S.TransactionID FROM " + SdlCache.GetSharedTableName("SdTransactions") + " S WITH (NOLOCK) WHERE S.MonthEndID = " + pReconID.ToString() + ")))))";
			}
			else
			{
				SQLstr = SQLstr + "((T.SalesReconID = " + pReconID.ToString() + ") OR ((T.SalesReconID < " + pReconID.ToString() + ") AND ((T.Cancel_TransactionID IS NULL) AND (T.PaymentTypeID IS NOT NULL) AND (T.DateEffective > (SELECT SalesReconDate FROM " + SdlCache.GetSharedTableName("SdSalesRecon") + " S WITH (NOLOCK) WHERE S.SalesReconID = (SELECT TOP 1 (SR.SalesReconID) FROM " + SdlCache.GetSharedTableName("SdSalesRecon") + " SR WITH (NOLOCK) WHERE SR.SalesReconID < " + pReconID.ToString() + " ORDER BY SR.SalesReconID DESC))) AND (T.DateEffective <= (SELECT SalesReconDate FROM " + SdlCache.GetSharedTableName("SdSalesRecon") + " M WITH (NOLOCK) WHERE M.SalesReconID = " + pReconID.ToString() + "))) OR ((T.Cancel_TransactionID IS NOT NULL) AND (T.Cancel_TransactionID IN (SELECT S.TransactionID FROM " + SdlCache.GetSharedTableName("SdTransactions") + " S WITH (NOLOCK) WHERE S.SalesReconID = " + pReconID.ToString() + ")))))";
			}
			// @CurrentDate is set to the date of the chosen month end or sales reconciliation and
			// serves as the upper cut-off of the guest-ledger query.
			string GuestLedgerSQLstr = "DECLARE @CurrentDate AS DATETIME; SET @CurrentDate = " + (pIsMonthEnd ? "(SELECT MonthEndDate FROM " + SdlCache.GetSharedTableName("SdlMonthEnds") + " M WITH (NOLOCK) WHERE M.MonthEndID = " + pReconID.ToString() + ");" : "(SELECT R.SalesReconDate FROM " + SdlCache.GetSharedTableName("SdSalesRecon") + " R WITH (NOLOCK) WHERE R.SalesReconID = " + pReconID.ToString() + ");");
			// Each column sums the single row T when it fits the category and is NULL otherwise.
			// The seventh column, also aliased Payments, takes uncancelled payments with BankDate
			// before @CurrentDate. The last three columns read opening balances from the period
			// row itself.
			GuestLedgerSQLstr = GuestLedgerSQLstr + " SELECT (SELECT SUM(S.Amount) FROM " + SdlCache.GetSharedTableName("SdTransactions") + " S WITH (NOLOCK) WHERE S.TransactionID=T.TransactionID AND S.ProductID IS NOT NULL AND S.ExpenseTypeID IS NULL AND S.PaymentTypeID IS NULL AND S.Cancel_TransactionID IS NULL) AS 'Charges',(SELECT SUM(S.Amount) FROM " + SdlCache.GetSharedTableName("SdTransactions") + " S WITH (NOLOCK) WHERE S.TransactionID=T.TransactionID AND S.ProductID IS NOT NULL AND S.ExpenseTypeID IS NULL AND S.PaymentTypeID IS NULL AND S.Cancel_TransactionID IS NOT NULL) AS 'Charge Reversals',(SELECT SUM(S.Amount) FROM " + SdlCache.GetSharedTableName("SdTransactions") + " S WITH (NOLOCK) WHERE S.TransactionID=T.TransactionID AND S.ExpenseTypeID IS NOT NULL AND S.Cancel_TransactionID IS NULL) AS 'Expenses',(SELECT SUM(S.Amount) FROM " + SdlCache.GetSharedTableName("SdTransactions") + " S WITH (NOLOCK) WHERE S.TransactionID=T.TransactionID AND S.ExpenseTypeID IS NOT NULL AND S.Cancel_TransactionID IS NOT NULL) AS 'Expense Reversals',(SELECT SUM(S.Amount) FROM " + SdlCache.GetSharedTableName("SdTransactions") + " S WITH (NOLOCK) WHERE S.TransactionID=T.TransactionID AND S.PaymentTypeID IS NOT NULL AND S.Cancel_TransactionID IS NULL) AS 'Payments',(SELECT SUM(S.Amount) FROM " + SdlCache.GetSharedTableName("SdTransactions") + " S WITH (NOLOCK) WHERE S.TransactionID=T.TransactionID AND S.PaymentTypeID IS NOT NULL AND S.Cancel_TransactionID IS not NULL) AS 'Payment Reversals',(SELECT SUM(S.Amount) FROM " + SdlCache.GetSharedTableName("SdTransactions") + " S WITH (NOLOCK) WHERE S.TransactionID=T.TransactionID AND S.PaymentTypeID IS NOT NULL AND S.Cancel_TransactionID IS NULL AND S.BankDate < @CurrentDate) AS 'Payments',(SELECT TB_GuestLedgerOpeningBalance FROM " + SdlCache.GetSharedTableName((pIsMonthEnd ? "SdlMonthEnds" : "SdSalesRecon")) + " M WITH (NOLOCK) WHERE M." + (pIsMonthEnd ? "MonthEndID=" : "SalesReconID=") + pReconID.ToString() + "),(SELECT TB_Opening FROM " + SdlCache.GetSharedTableName((pIsMonthEnd ? "SdlMonthEnds" : "SdSalesRecon")) + " M WITH (NOLOCK) WHERE M." + (pIsMonthEnd ? "MonthEndID=" : "SalesReconID=") + pReconID.ToString() + "),(SELECT TB_HotelOpeningBalance FROM " + SdlCache.GetSharedTableName((pIsMonthEnd ? "SdlMonthEnds" : "SdSalesRecon")) + " M WITH (NOLOCK) WHERE M." + (pIsMonthEnd ? "MonthEndID=" : "SalesReconID=") + pReconID.ToString() + ")";
			GuestLedgerSQLstr = GuestLedgerSQLstr + " FROM " + SdlCache.GetSharedTableName("SdTransactions") + " T WITH (NOLOCK) WHERE ";
			if (pIsMonthEnd)
			{
				// Keeps rows stamped with this month end, effective after the previous month end's
				// date and on or before this one's, whose invoice is missing or issued after
				// @CurrentDate. Without an earlier month end the lower bound is NULL and no rows
				// match.
				GuestLedgerSQLstr = GuestLedgerSQLstr + "T.MonthEndID = " + pReconID.ToString() + " AND T.DateEffective <= @CurrentDate AND T.DateEffective > (SELECT MonthEndDate FROM " + SdlCache.GetSharedTableName("SdlMonthEnds") + " M WITH (NOLOCK) WHERE M.MonthEndID = (SELECT TOP 1 (MonthEndID) FROM " + SdlCache.GetSharedTableName("SdlMonthEnds") + " ME WITH (NOLOCK) WHERE ME.MonthEndID < " + pReconID.ToString() + " ORDER BY ME.MonthEndID DESC)) AND (((SELECT IssueDate FROM " + SdlCache.GetSharedTableName("SdInvoices") + " I WITH (NOLOCK) WHERE I.InvoiceID=T.InvoiceID) IS NULL) OR ((SELECT IssueDate FROM " + SdlCache.GetSharedTableName("SdInvoices") + " I WITH (NOLOCK) WHERE I.InvoiceID=T.InvoiceID) > @CurrentDate))";
			}
			else
			{
				// The sales-reconciliation version uses the same date window but has no invoice
				// condition.
				GuestLedgerSQLstr = GuestLedgerSQLstr + "T.SalesReconID = " + pReconID.ToString() + " AND T.DateEffective <= @CurrentDate AND T.DateEffective > (SELECT R.SalesReconDate FROM " + SdlCache.GetSharedTableName("SdSalesRecon") + " R WITH (NOLOCK) WHERE R.SalesReconID = (SELECT TOP 1 (SR.SalesReconID) FROM " + SdlCache.GetSharedTableName("SdSalesRecon") + " SR WITH (NOLOCK) WHERE SR.SalesReconID < " + pReconID.ToString() + " ORDER BY SR.SalesReconID DESC))";
			}

			// Splits each uncancelled account row stamped in this period into Allocated when it
			// has an InvoiceID and Un-Allocated when it has none.
			string ARLedgerSQLstr = "SELECT (SELECT SUM(S.Amount) FROM " + SdlCache.GetSharedTableName("SdTransactions") + " S WITH (NOLOCK) WHERE S.TransactionID=T.TransactionID AND InvoiceID IS NOT NULL) AS 'Allocated'";
			ARLedgerSQLstr += ",(SELECT SUM(S.Amount) FROM " + SdlCache.GetSharedTableName("SdTransactions") + " S WITH (NOLOCK) WHERE S.TransactionID=T.TransactionID AND InvoiceID IS NULL) AS 'Un-Allocated'";
			ARLedgerSQLstr += " FROM " + SdlCache.GetSharedTableName("SdTransactions") + " T WITH (NOLOCK) WHERE " + (pIsMonthEnd ? "T.MonthEndID = " + pReconID.ToString() : "T.SalesReconID = " + pReconID.ToString()) + " AND T.AccountID IS NOT NULL AND T.Cancel_TransactionID IS NULL";
			
			try
			{
				// The three queries run one after another on this handler. Each reader's using
				// block closes it before the next command is created.
				using (IDatabase DB = DatabaseHandler.GetDatabaseHandler(""))
				{
					DB.CreateCommand(SQLstr, (DbTransaction)null);
					using (DbDataReader SQLdta = await DB.ExecuteReader(true))
					{
						while (await SQLdta.ReadAsync()) 
						{
							AccountingTransStruct TBItem = new AccountingTransStruct();
							// Column 0 is MonthEndID or SalesReconID, depending on pIsMonthEnd.
							TBItem.ReconID = await DB.SQLGetId(SQLdta, 0);
							TBItem.TransactionID = await DB.SQLGetId(SQLdta, 1);
							TBItem.AccountID = await DB.SQLGetId(SQLdta, 2);
							TBItem.ProductID = await DB.SQLGetId(SQLdta, 3);
							TBItem.ExpenseTypeID = await DB.SQLGetId(SQLdta, 4);
							TBItem.PaymentTypeID = await DB.SQLGetId(SQLdta, 5);
							TBItem.InvoiceID = await DB.SQLGetId(SQLdta, 6);
							TBItem.EffectiveDate = await DB.SQLGetDateTime(SQLdta, 7);
							TBItem.Amount = await DB.SQLGetDecimal(SQLdta, 8);
							TBItem.GLCode = await DB.SQLGetString(SQLdta, 9);
							TBItem.GLDescription = await DB.SQLGetString(SQLdta, 10);
							TBItem.TaxAmount = await DB.SQLGetDecimal(SQLdta, 11);
							TBItem.TaxPercentage = DBUtils.SQLGetDouble(SQLdta[12]);
							// The reported amount is net of tax: a combined amount of 115 with
							// combined tax of 15 gives 100.
							TBItem.Amount -= (TBItem.TaxAmount);
							TBItem.Description = await DB.SQLGetString(SQLdta, 13);
							TBItem.IsReversal = false;
							// The flag defaults to false and is replaced only when the column
							// holds a value.
							if (!await SQLdta.IsDBNullAsync(14))
							{
								TBItem.IsReversal = Convert.ToBoolean(SQLdta.GetValue(14));
							}
							TBItem.IsReFund = false;
							if (!await SQLdta.IsDBNullAsync(15))
							{
								TBItem.IsReFund = Convert.ToBoolean(SQLdta.GetValue(15));
							}
							trialBalanceReportData.Transactions.Add(TBItem);
							TBItem = new AccountingTransStruct();
						}
					}

					DB.CreateCommand(GuestLedgerSQLstr, (DbTransaction)null);
					using (DbDataReader SQLdta = await DB.ExecuteReader(true))
					{
						// Amount fields are summed over all rows. With no rows, the ledger
						// figures keep the zeros set above.
						while (await SQLdta.ReadAsync()) 
						{
							// Indexes follow the SELECT order of the guest-ledger query.
							LedgerBalances.Charges += await DB.SQLGetDecimal(SQLdta, 0);
							LedgerBalances.ChargeReversals += await DB.SQLGetDecimal(SQLdta, 1);
							LedgerBalances.Expenses += await DB.SQLGetDecimal(SQLdta, 2);
							LedgerBalances.ExpenseReversals += await DB.SQLGetDecimal(SQLdta, 3);
							LedgerBalances.Payments += await DB.SQLGetDecimal(SQLdta, 4);
							LedgerBalances.PaymentReversals += await DB.SQLGetDecimal(SQLdta, 5);
							// Column 6, the BankDate-limited payments column, is accumulated into
							// Deposits.
							LedgerBalances.Deposits += await DB.SQLGetDecimal(SQLdta, 6);
							// The opening balances are the same on every row, so they are assigned
							// rather than added. With no rows they are never set.
							LedgerBalances.OpeningBalance = await DB.SQLGetDecimal(SQLdta, 7);
							LedgerBalances.TBOpeningBalance = await DB.SQLGetDecimal(SQLdta, 8);
							LedgerBalances.HotelOpeningBalance = await DB.SQLGetDecimal(SQLdta, 9);
						}
					}

					DB.CreateCommand(ARLedgerSQLstr, (DbTransaction)null);
					using (DbDataReader SQLdta = await DB.ExecuteReader(true))
					{
						// As with the guest ledger, the rows are summed. With no rows, the
						// AR figures are left as they were.
						while (await SQLdta.ReadAsync())
						{
							// Column 0 is the allocated part and column 1 the unallocated part of
							// each row.
							LedgerBalances.ARAllocatedPayments += await DB.SQLGetDecimal(SQLdta, 0);
							LedgerBalances.ARUnAllocatedPayments += await DB.SQLGetDecimal(SQLdta, 1);
						}
					}
				}
			}
			catch (Exception ex)
			{
				// This is the only method here that logs the error before rethrowing it.
				CustomLogger.CreateLog(SdlCache.ActiveVenue.VenueID, LordaliaLogType.ERROR, "", ex, false, LordaliaLogCategory.APPLICATION);
				throw new Exception("Could not load Trial Balance Data", ex);
			}

			// Reached only if all three queries succeed.
			trialBalanceReportData.LedgerBalances = LedgerBalances;
			return trialBalanceReportData;
		}
		#endregion
	}
}
