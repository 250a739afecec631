/*
 * Gathers a debtor's ledger data for one account, either for a single reservation or across the
 * whole account up to a date. It starts several independent database queries at once and merges
 * their lists into one model. The invoice and transaction loaders each open their own database
 * handler and run a parameterised query that reads with NOLOCK. They map reader columns by
 * position into DebtorInvoice or DebtorTrans items and wrap any failure in an Exception with a
 * short message. invoicesSQL only builds the text of an ageing balance query grouped by account,
 * reservation and contact, leaving its date parameters to the caller.
 */
using DatabaseHandlers.DatabaseInterface;
using DatabaseHandlers;
using Infrastructure.Common.Enums;
using Infrastructure.Common.Models;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlTypes;
using System.Threading.Tasks;
using Infrastructure.Common.Structs;


namespace BelraBex
{
	public partial class SdhDebtor
	{
		#region Async Methods

		/// <summary>
		/// Returns an empty model with no IDs set when either ID is zero or negative, so bad input
		/// gives no exception. Otherwise it runs seven loaders concurrently and copies each
		/// loader's list into the returned model.
		/// </summary>
		public static async Task<SdhDebtorModel> LoadFromReservation(int pAccID, int pResID)
		{
			SdhDebtorModel model = new SdhDebtorModel();
			
			#region Validate
			if (pAccID <= 0 || pResID <= 0)
			{
				return model;
			}
			model.AccountID = pAccID;
			model.ReservationID = pResID;
			#endregion
			
			// The loaders get a separate working model, and the returned model takes only the one
			// list each loader is responsible for. Six of the loaders receive this same instance
			// while running at once.
			SdhDebtorModel workingModel = new SdhDebtorModel
			{
				AccountID = pAccID,
				ReservationID = pResID
			};

			Task<List<DebtorInvoice>> invoicesTask = loadAccResInvoices(workingModel);
			Task<SdhDebtorModel> transTask = loadTransactionsAccOnRes(workingModel);
			Task<SdhDebtorModel> paymentsTask = loadPaymentsAccOnRes(workingModel);
			Task<SdhDebtorModel> expensesTask = loadExpensesAccOnRes(workingModel);
			Task<SdhDebtorModel> commsPaidTask = loadCommsPaidAccOnRes(workingModel);
			Task<SdhDebtorModel> allocationsTask = loadPaymentAllocationsAccOnRes(workingModel);
			Task<SdhDebtorModel> depositsTask = loadDepositTransactionsAccOnRes(workingModel);

			// If any loader throws, this await rethrows and nothing is copied. Once it completes,
			// every task has finished, so reading Result below cannot block.
			await Task.WhenAll(invoicesTask, transTask, paymentsTask, expensesTask, commsPaidTask, allocationsTask, depositsTask);

			// This list is null rather than empty when the reservation has no live invoices,
			// because loadAccResInvoices starts from null.
			model.DebtorInvoices = invoicesTask.Result;
			model.DebtorTransactions = transTask.Result.DebtorTransactions;
			model.DebtorPayments = paymentsTask.Result.DebtorPayments;
			model.DebtorExpenses = expensesTask.Result.DebtorExpenses;
			model.DebtorCommisionsPaid = commsPaidTask.Result.DebtorCommisionsPaid;
			model.PaymentAllocations = allocationsTask.Result.PaymentAllocations;
			model.DepositTrans = depositsTask.Result.DepositTrans;

			return model;
		}

		/// <summary>
		/// Loads the account as a whole, with ReservationID set to -1. Only the invoice query uses
		/// pDate; the other loaders receive just the working model, so their results are not cut
		/// off by date. A zero or negative account ID returns an empty model.
		/// </summary>
		public static async Task<SdhDebtorModel> Load(int pAccID, DateTime pDate)
		{
			SdhDebtorModel model = new SdhDebtorModel();

			#region Validate
			if (pAccID <= 0)
			{
				return model;
			}
			model.AccountID = pAccID;
			model.ReservationID = -1;
			#endregion

			SdhDebtorModel workingModel = new SdhDebtorModel
			{
				AccountID = pAccID,
				ReservationID = -1
			};

			// Goes through the two-argument overload, which passes -1 as the reservation, so only
			// invoices on this account match.
			Task<List<DebtorInvoice>> invoicesTask = LoadInvoices(pAccID, pDate);
			Task<SdhDebtorModel> transTask = loadTransactions(workingModel);
			Task<SdhDebtorModel> paymentsTask = loadPayments(workingModel);
			Task<SdhDebtorModel> expensesTask = loadExpenses(workingModel);
			Task<SdhDebtorModel> commsPaidTask = loadCommsPaid(workingModel);
			Task<SdhDebtorModel> allocationsTask = loadPaymentAllocations(workingModel);
			Task<SdhDebtorModel> depositsTask = LoadDepositTransactions(workingModel);

			await Task.WhenAll(invoicesTask, transTask, paymentsTask, expensesTask, commsPaidTask, allocationsTask, depositsTask);

			model.DebtorInvoices = invoicesTask.Result;
			model.DebtorTransactions = transTask.Result.DebtorTransactions;
			model.DebtorPayments = paymentsTask.Result.DebtorPayments;
			model.DebtorExpenses = expensesTask.Result.DebtorExpenses;
			model.DebtorCommisionsPaid = commsPaidTask.Result.DebtorCommisionsPaid;
			model.PaymentAllocations = allocationsTask.Result.PaymentAllocations;
			model.DepositTrans = depositsTask.Result.DepositTrans;

			return model;
		}

		/// <summary>
		/// Reads the live invoices of one account and reservation, each with charge, payment and
		/// expense sums and a net unallocated total. Guest and reservation details come from a left
		/// join. Returns null when no invoice matches.
		/// </summary>
		private static async Task<List<DebtorInvoice>> loadAccResInvoices(SdhDebtorModel pModel)
		{
			List<DebtorInvoice> invoiceArray = null;

			#region Load
			try
			{

				// InvoiceSums splits live invoice lines into charges, payments and expenses by the
				// transaction's type columns. InvoiceTotals nets all unallocated lines of
				// transactions that are not cancelled.
				string sql = "WITH InvoiceSums AS ( " +
					"SELECT i.InvoiceID, " +
					"SUM(CASE WHEN t.PaymentTypeID IS NULL AND t.ExpenseTypeID IS NULL THEN i.Amount ELSE 0 END) AS Charges, " +
					"ISNULL(SUM(CASE WHEN t.PaymentTypeID IS NOT NULL THEN i.Amount ELSE 0 END), 0) AS Payments, " +
					"ISNULL(SUM(CASE WHEN t.ExpenseTypeID IS NOT NULL THEN i.Amount ELSE 0 END), 0) AS Expenses " +
					"FROM SxInvoiceTransaction i WITH (NOLOCK) " +
					"INNER JOIN SdTransactions t WITH (NOLOCK) ON i.TransactionID=t.TransactionID " +
					"INNER JOIN SdInvoices inv_f WITH (NOLOCK) ON inv_f.InvoiceID=i.InvoiceID " +
					$"WHERE i.IsCancelled=" + DatabaseHandler.SQLBoolean(false) + " AND t.Cancel_TransactionID IS NULL " +
					"AND inv_f.AccountID=@AccountID AND inv_f.ReservationID=@ReservationID " +
					"GROUP BY i.InvoiceID),InvoiceTotals AS ( " +
					"SELECT i.InvoiceID, " +
					$"ISNULL(SUM(CASE WHEN i.IsAllocated=" + DatabaseHandler.SQLBoolean(false) + " THEN i.Amount ELSE 0 END), 0) AS Total " +
					"FROM SxInvoiceTransaction i WITH (NOLOCK) " +
					"INNER JOIN SdTransactions t WITH (NOLOCK) ON i.TransactionID=t.TransactionID " +
					"INNER JOIN SdInvoices inv_f WITH (NOLOCK) ON inv_f.InvoiceID=i.InvoiceID " +
					$"WHERE i.IsCancelled=" + DatabaseHandler.SQLBoolean(false) + " AND t.Cancel_TransactionID IS NULL AND inv_f.AccountID=@AccountID AND inv_f.ReservationID=@ReservationID " +
					"GROUP BY i.InvoiceID) " +
					"SELECT inv.InvoiceID,inv.IssueDate,inv.Comments," +
					"ISNULL(s.Charges,0),ISNULL(s.Payments,0),ISNULL(s.Expenses,0),ISNULL(tot.Total,0)," +
					"res.DateArrival,res.DateDepart," +
					$"(SELECT ISNULL(C.FirstName,'') + ' ' + C.LastName FROM {SdlCache.GetSharedTableName("SdContacts")} C WITH (NOLOCK) WHERE C.ContactID=res.ContactID),inv.ReservationID," +
					$"(SELECT Name FROM {SdlCache.GetSharedTableName("SdAccounts")} WITH (NOLOCK) WHERE AccountID=res.Agent_AccountID),res.Voucher " +
					"FROM SdInvoices inv WITH (NOLOCK) " +
					"LEFT JOIN SdReservations res WITH (NOLOCK) ON inv.ReservationID=res.ReservationID " +
					"LEFT JOIN InvoiceSums s ON s.InvoiceID=inv.InvoiceID " +
					"LEFT JOIN InvoiceTotals tot ON tot.InvoiceID=inv.InvoiceID " +
					$"WHERE inv.AccountID=@AccountID AND inv.ReservationID=@ReservationID AND inv.IsCancelled=" + DatabaseHandler.SQLBoolean(false) + " " +
					"ORDER BY inv.IssueDate";

				// Each call opens its own handler and disposes it on exit, which lets the
				// concurrent loaders run without sharing a connection object.
				using (IDatabase DB = DatabaseHandler.GetDatabaseHandler(""))
				{
					DB.CreateCommand(sql, null);

					DB.AddParameter("@AccountID", DbType.Int32, pModel.AccountID, ParameterDirection.Input);
					DB.AddParameter("@ReservationID", DbType.Int32, pModel.ReservationID, ParameterDirection.Input);
					using (var SQLdta = await DB.ExecuteReader(true))
					{
						while (await SQLdta.ReadAsync())
						{
							// Columns are read by position, so their order must match the SELECT
							// list. Column 6 fills both mTotal and mBalance, so the balance starts
							// equal to the net unallocated total. Arrival and departure come from
							// a left join and are null when the invoice has no reservation; they
							// then become the smallest SQL datetime instead of failing in
							// GetDateTime.
							DebtorInvoice di = new DebtorInvoice
							{
								mInvoiceID = await DB.SQLGetId(SQLdta, 0),
								mDate = SQLdta.GetDateTime(1),
								mDescription = await DB.SQLGetString(SQLdta, 2),
								mCharges = await DB.SQLGetDecimal(SQLdta, 3),
								mPayments = await DB.SQLGetDecimal(SQLdta, 4),
								mExpenses = await DB.SQLGetDecimal(SQLdta, 5),
								mTotal = await DB.SQLGetDecimal(SQLdta, 6),
								mBalance = await DB.SQLGetDecimal(SQLdta, 6),
								mArrivalDate = await SQLdta.IsDBNullAsync(7) ? SqlDateTime.MinValue.Value : SQLdta.GetDateTime(7),
								mDateDeparture = await SQLdta.IsDBNullAsync(8) ? SqlDateTime.MinValue.Value : SQLdta.GetDateTime(8),
								mGuestName = await DB.SQLGetString(SQLdta, 9),
								mReservationID = await DB.SQLGetId(SQLdta, 10),
								mPayResp = await DB.SQLGetString(SQLdta, 11),
								mVoucher = await DB.SQLGetString(SQLdta, 12)
							};

							// addInvoiceToArray receives and returns the list, and the first call
							// receives null.
							invoiceArray = addInvoiceToArray(invoiceArray, di);
						}
					}
				}
			}
			catch (Exception ex)
			{
				// Any failure, whether from building the command, the query or reading a row, is
				// rethrown with this message and the original as inner exception.
				throw new Exception("Could not load account invoices", ex);
			}
			#endregion

			return invoiceArray;
		}

		/// <summary>
		/// Passes -1 as the reservation, so invoices with no account are never included through the
		/// reservation branch.
		/// </summary>
		public static async Task<List<DebtorInvoice>> LoadInvoices(int pAccountID, DateTime pDate)
		{
			return await LoadInvoices(pAccountID, -1, pDate);
		}
		/// <summary>
		/// Lists the account's live invoices issued up to pDate, with payments, expenses and the
		/// total counted as of that date. A positive reservation ID also pulls in invoices that
		/// have no account but belong to that reservation. Returns null when nothing matches.
		/// </summary>
		public static async Task<List<DebtorInvoice>> LoadInvoices(int pAccountID, int pReservationID, DateTime pDate)
		{
			List<DebtorInvoice> invoiceArray = null;

			#region Validation
			// Stretches the cutoff to the end of the given day, so a pDate at 10:30 becomes
			// 23:59:59 that day and invoices issued later that day still count. A time such as
			// 23:59:59.5 still falls after the cutoff. SqlDateTime.MaxValue is passed through
			// unchanged.
			if (pDate != (DateTime)SqlDateTime.MaxValue)
			{
				pDate = pDate.Date.AddHours(23).AddMinutes(59).AddSeconds(59);
			}
			#endregion

			#region Load
			try
			{
				// Unallocated lines always count in Payments, Expenses and Total. Allocated lines
				// count only if created by @Date; for Expenses and Total the payment's or
				// expense's bank or effective date must also be by @Date. Charges counts every
				// live, uncancelled charge line regardless of allocation. Charges has no ISNULL,
				// unlike the other three sums.
				string sql = "SELECT SdInvoices.InvoiceID,SdInvoices.IssueDate,SdInvoices.Comments,(SELECT SUM(i.Amount) FROM SxInvoiceTransaction AS i WITH (NOLOCK) INNER JOIN SdTransactions AS t WITH (NOLOCK) ON i.TransactionID=t.TransactionID WHERE i.IsCancelled=" + DatabaseHandler.SQLBoolean(false) + " AND t.Cancel_TransactionID IS NULL AND i.InvoiceID=SdInvoices.InvoiceID AND t.PaymentTypeID IS NULL AND t.ExpenseTypeID IS NULL) AS Charges,IsNULL((SELECT SUM(i.Amount) FROM SxInvoiceTransaction AS i WITH (NOLOCK) INNER JOIN SdTransactions AS t WITH (NOLOCK) ON i.TransactionID=t.TransactionID WHERE i.IsCancelled=" + DatabaseHandler.SQLBoolean(false) + " AND (i.IsAllocated=" + DatabaseHandler.SQLBoolean(false) + " OR (i.IsAllocated=" + DatabaseHandler.SQLBoolean(true) + " and i.DateCreated<=@Date)) AND t.Cancel_TransactionID IS NULL AND i.InvoiceID=SdInvoices.InvoiceID AND t.PaymentTypeID IS NOT NULL), 0) AS Payments,IsNULL((SELECT SUM(i.Amount) FROM SxInvoiceTransaction AS i WITH (NOLOCK) INNER JOIN SdTransactions AS t WITH (NOLOCK) ON i.TransactionID=t.TransactionID WHERE i.IsCancelled=" + DatabaseHandler.SQLBoolean(false) + " AND (i.IsAllocated=" + DatabaseHandler.SQLBoolean(false) + " OR (i.IsAllocated=" + DatabaseHandler.SQLBoolean(true) + " AND ((t.PaymentTypeID IS NOT NULL AND t.BankDate<=@Date) OR (t.ExpenseTypeID IS NOT NULL AND t.DateEffective<=@Date)) and i.DateCreated<=@Date)) AND t.Cancel_TransactionID IS NULL AND i.InvoiceID=SdInvoices.InvoiceID AND t.ExpenseTypeID IS NOT NULL), 0) AS Expenses,IsNULL((SELECT SUM(i.Amount) FROM SxInvoiceTransaction AS i WITH (NOLOCK) INNER JOIN SdTransactions AS t WITH (NOLOCK) ON i.TransactionID=t.TransactionID WHERE i.IsCancelled=" + DatabaseHandler.SQLBoolean(false) + " AND (i.IsAllocated=" + DatabaseHandler.SQLBoolean(false) + " OR (i.IsAllocated=" + DatabaseHandler.SQLBoolean(true) + " AND ((t.PaymentTypeID IS NOT NULL AND t.DateEffective<=@Date) OR (t.ExpenseTypeID IS NOT NULL AND t.DateEffective<=@Date)) and i.DateCreated<=@Date)) AND t.Cancel_TransactionID IS NULL AND i.InvoiceID=SdInvoices.InvoiceID), 0) AS Total,SdReservations.DateArrival,SdReservations.DateDepart," +
				$"(SELECT ISNULL(C.FirstName,'') + ' ' + C.LastName FROM {SdlCache.GetSharedTableName("SdContacts")} C WITH (NOLOCK) WHERE ContactID=SdReservations.ContactID),SdInvoices.ReservationID,(SELECT Name FROM {SdlCache.GetSharedTableName("SdAccounts")} WITH (NOLOCK) WHERE AccountID=SdReservations.Agent_AccountID),(SELECT Voucher FROM SdReservations WITH (NOLOCK) WHERE SdReservations.ReservationID = SdInvoices.ReservationID),SdInvoices.ESD_Printed,SdInvoices.ESDRequireAuthenticationCode,SdInvoices.ESDHasNoLineItems,SdInvoices.DateCreated FROM SdInvoices WITH (NOLOCK)  LEFT JOIN SdReservations WITH (NOLOCK) ON SdInvoices.ReservationID=SdReservations.ReservationID WHERE (SdInvoices.AccountID=@AccountID";
				// The @ReservationID parameter is added below under the same condition, so the
				// command text and its parameters stay in step.
				if (pReservationID > 0)
				{
					sql += " OR (SdInvoices.AccountID IS NULL AND SdInvoices.ReservationID=@ReservationID)";
				}
				sql += ") AND (SdInvoices.ReservationID IS NULL OR (SdInvoices.ReservationID IS NOT NULL)) AND SdInvoices.IssueDate<=@Date AND SdInvoices.IsCancelled=" + DatabaseHandler.SQLBoolean(false) + " ORDER BY SdInvoices.IssueDate";

				using (IDatabase DB = DatabaseHandler.GetDatabaseHandler(""))
				{
					DB.CreateCommand(sql, null);
					DB.SetCommandTimeout(0);

					DB.AddParameter("@AccountID", DbType.Int32, pAccountID, ParameterDirection.Input);
					if (pReservationID > 0)
					{
						DB.AddParameter("@ReservationID", DbType.Int32, pReservationID, ParameterDirection.Input);
					}
					DB.AddParameter("@Date", DbType.DateTime, pDate, ParameterDirection.Input);
					using (var SQLdta = await DB.ExecuteReader(true))
					{
						while (await SQLdta.ReadAsync())
						{
							// Columns 13 to 16 add the ESD flags and the creation date to the same
							// mapping as loadAccResInvoices. A null creation date becomes the
							// smallest SQL datetime.
							DebtorInvoice di = new DebtorInvoice
							{
								mInvoiceID = await DB.SQLGetId(SQLdta, 0),
								mDate = SQLdta.GetDateTime(1),
								mDescription = await DB.SQLGetString(SQLdta, 2),
								mCharges = await DB.SQLGetDecimal(SQLdta, 3),
								mPayments = await DB.SQLGetDecimal(SQLdta, 4),
								mExpenses = await DB.SQLGetDecimal(SQLdta, 5),
								mTotal = await DB.SQLGetDecimal(SQLdta, 6),
								mBalance = await DB.SQLGetDecimal(SQLdta, 6),
								mArrivalDate = await SQLdta.IsDBNullAsync(7) ? SqlDateTime.MinValue.Value : SQLdta.GetDateTime(7),
								mDateDeparture = await SQLdta.IsDBNullAsync(8) ? SqlDateTime.MinValue.Value : SQLdta.GetDateTime(8),
								mGuestName = await DB.SQLGetString(SQLdta, 9),
								mReservationID = await DB.SQLGetId(SQLdta, 10),
								mPayResp = await DB.SQLGetString(SQLdta, 11),
								mVoucher = await DB.SQLGetString(SQLdta, 12),
								mESDPrinted = await DB.SQLGetBoolean(SQLdta, 13),
								mESDRequireAuthenticationCode = await DB.SQLGetBoolean(SQLdta, 14),
								mESDHasNoLineItems = await DB.SQLGetBoolean(SQLdta, 15),
								mDateCreated = await SQLdta.IsDBNullAsync(16) ? SqlDateTime.MinValue.Value : SQLdta.GetDateTime(16)
							};

							// Appends through the same helper as the reservation loader, so an
							// empty result also stays null here.
							invoiceArray = addInvoiceToArray(invoiceArray, di);
						}
					}
				}
			}
			catch (Exception ex)
			{
				throw new Exception("Could not load invoices", ex);
			}
			#endregion

			return invoiceArray;
		}
		/// <summary>
		/// Collects the account's product or levy charges that have no reservation and have not
		/// been cancelled. It keeps only those not yet on any live invoice line, in effective date
		/// order. Each becomes a Charge entry, and the model passed in is returned with them added.
		/// </summary>
		private static async Task<SdhDebtorModel> loadTransactions(SdhDebtorModel pModel)
		{
			#region Load
			try
			{
				string sql = "SELECT SdTransactions.TransactionID,SdTransactions.DateEffective,SdTransactions.Comments,SdTransactions.Amount,SdTransactions.ReservationID,SdTransactions.Cancellation_TransactionID,SdTransactions.PosTabID " +
					"FROM SdTransactions WITH (NOLOCK) " +
					"WHERE SdTransactions.AccountID=@AccountID AND SdTransactions.ReservationID IS NULL AND SdTransactions.Cancel_TransactionID IS NULL " +
					"AND (SdTransactions.ProductID IS NOT NULL OR SdTransactions.LevyID IS NOT NULL) " +
					"AND NOT EXISTS (SELECT 1 FROM SxInvoiceTransaction xi WITH (NOLOCK) WHERE xi.TransactionID=SdTransactions.TransactionID AND xi.IsCancelled=" + DatabaseHandler.SQLBoolean(false) + ") " +
					"ORDER BY DateEffective";

				using (IDatabase DB = DatabaseHandler.GetDatabaseHandler(""))
				{
					DB.CreateCommand(sql, null);

					DB.AddParameter("@AccountID", DbType.Int32, pModel.AccountID, ParameterDirection.Input);
					using (var SQLdta = await DB.ExecuteReader(true))
					{
						while (await SQLdta.ReadAsync())
						{
							DebtorTrans dt = new DebtorTrans
							{
								mTransactionID = await DB.SQLGetId(SQLdta, 0),
								mDate = SQLdta.GetDateTime(1),
								mDescription = await DB.SQLGetString(SQLdta, 2),
								mAmount = await DB.SQLGetDecimal(SQLdta, 3),
								mReservationID = await DB.SQLGetId(SQLdta, 4),
								mType = TransType.Charge,
								mCancellationID = await DB.SQLGetId(SQLdta, 5),
								mPosTabID = await DB.SQLGetId(SQLdta, 6)
							};
							// addTransToArray returns the model, and the result is assigned back
							// so later rows are added to what it returned.
							pModel = addTransToArray(pModel, dt);
						}
					}
				}
			}
			catch (Exception ex)
			{
				// Wraps failures so the caller's Task.WhenAll surfaces this message with the
				// database error as inner exception.
				throw new Exception("Could not load transactions", ex);
			}
			#endregion
			return pModel;
		}
		/// <summary>
		/// Same filter as loadTransactions, but restricted to one reservation of the account.
		/// PosTabID is neither selected nor set here.
		/// </summary>
		private static async Task<SdhDebtorModel> loadTransactionsAccOnRes(SdhDebtorModel pModel)
		{
			#region Load
			try
			{
				string sql = "SELECT SdTransactions.TransactionID,SdTransactions.DateEffective,SdTransactions.Comments,SdTransactions.Amount,SdTransactions.ReservationID,SdTransactions.Cancellation_TransactionID " +
					"FROM SdTransactions WITH (NOLOCK) " +
					"WHERE SdTransactions.AccountID=@AccountID AND SdTransactions.ReservationID=@ReservationID AND SdTransactions.Cancel_TransactionID IS NULL " +
					"AND (SdTransactions.ProductID IS NOT NULL OR SdTransactions.LevyID IS NOT NULL) " +
					"AND NOT EXISTS (SELECT 1 FROM SxInvoiceTransaction xi WITH (NOLOCK) WHERE xi.TransactionID=SdTransactions.TransactionID AND xi.IsCancelled=" + DatabaseHandler.SQLBoolean(false) + ") " +
					"ORDER BY DateEffective";

				using (IDatabase DB = DatabaseHandler.GetDatabaseHandler(""))
				{
					DB.CreateCommand(sql, null);

					DB.AddParameter("@AccountID", DbType.Int32, pModel.AccountID, ParameterDirection.Input);
					DB.AddParameter("@ReservationID", DbType.Int32, pModel.ReservationID, ParameterDirection.Input);
					using (var SQLdta = await DB.ExecuteReader(true))
					{
						while (await SQLdta.ReadAsync())
						{
							DebtorTrans dt = new DebtorTrans
							{
								mTransactionID = await DB.SQLGetId(SQLdta, 0),
								mDate = SQLdta.GetDateTime(1),
								mDescription = await DB.SQLGetString(SQLdta, 2),
								mAmount = await DB.SQLGetDecimal(SQLdta, 3),
								mReservationID = await DB.SQLGetId(SQLdta, 4),
								mType = TransType.Charge,
								mCancellationID = await DB.SQLGetId(SQLdta, 5)
							};
							pModel = addTransToArray(pModel, dt);
						}
					}
				}
			}
			catch (Exception ex)
			{
				throw new Exception("Could not load account transactions", ex);
			}
			#endregion
			return pModel;
		}

		#endregion
		#region SQL
		private static string invoicesSQL(totAgeing pAgeing, int pAccountID)
		{
			// Only unallocated, uncancelled invoice lines are joined. Lines whose transaction is
			// cancelled turn into NULL, which SUM skips, and an invoice with no lines yields 0
			// through ISNULL. For example, lines of 100 and -40 plus a cancelled line of 60 give a
			// balance of 60.
			string tSQL =
				"SELECT inv.AccountID,inv.ReservationID,inv.ContactID,ISNULL(SUM(CASE WHEN t.Cancel_TransactionID IS NULL THEN i.Amount ELSE NULL END), 0) AS Balance " +
				"FROM SdInvoices inv WITH (NOLOCK) " +
				$"LEFT JOIN SxInvoiceTransaction i WITH (NOLOCK) ON i.InvoiceID=inv.InvoiceID AND i.IsCancelled=" + DatabaseHandler.SQLBoolean(false) + " AND i.IsAllocated=" + DatabaseHandler.SQLBoolean(false) + " " +
				"LEFT JOIN SdTransactions t WITH (NOLOCK) ON t.TransactionID=i.TransactionID " +
				$"WHERE inv.IsCancelled=" + DatabaseHandler.SQLBoolean(false) + " AND inv.IssueDate<=@Date1";

			// For other buckets this adds a lower bound, so an invoice counts only if issued after
			// @Date2 and no later than @Date1.
			if (pAgeing != totAgeing.AllPast && pAgeing != totAgeing.Current)
			{
				tSQL += " AND inv.IssueDate>@Date2";
			}

			if (pAccountID > 0)
			{
				// The account ID is written into the text as a number rather than bound as a
				// parameter.
				tSQL += $" AND inv.AccountID IS NOT NULL AND inv.AccountID = " + pAccountID.ToString();
			}
			else
			{
				// Without an account, invoices tied only to a reservation are kept as well, and
				// they form groups with a null AccountID.
				tSQL += " AND (inv.AccountID IS NOT NULL OR inv.ReservationID IS NOT NULL)";
			}

			// The HAVING repeats the balance expression so that groups netting to exactly zero are
			// left out.
			tSQL += " GROUP BY inv.AccountID, inv.ReservationID, inv.ContactID HAVING ISNULL(SUM(CASE WHEN t.Cancel_TransactionID IS NULL THEN i.Amount ELSE NULL END), 0) <> 0";

			// The outer query adds names and details by left join, so groups with no matching
			// account, contact or reservation still appear with nulls. Shared tables are named
			// through SdlCache. ISNULL on both name parts keeps the contact name from becoming
			// null when a part is missing.
			return "SELECT Agg.AccountID,Agg.ReservationID,Agg.ContactID,A.Name,ISNULL(C.Firstname,'') + ' ' + ISNULL(C.Lastname,''),R.GroupName,R.DateArrival,A.Comment,R.Remarks,Agg.Balance,A.AccountTypeID " +
				$"FROM ({tSQL}) AS Agg " +
				$"LEFT JOIN {SdlCache.GetSharedTableName("SdAccounts")} A WITH (NOLOCK) ON A.AccountID = Agg.AccountID " +
				$"LEFT JOIN {SdlCache.GetSharedTableName("SdContacts")} C WITH (NOLOCK) ON C.ContactID = Agg.ContactID " +
				"LEFT JOIN SdReservations R WITH (NOLOCK) ON R.ReservationID = Agg.ReservationID " +
				"ORDER BY Agg.AccountID, Agg.ReservationID, Agg.ContactID";
		}
		#endregion
	}
}
