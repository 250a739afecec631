/*
 * Reports what agents and guests owe and emails statements to debtors. Load runs a count query and
 * a sum query for each of four reservation statuses for one agent account, one after another.
 * EmailAllStatements filters the debtor ageing list, then renders and sends statements for up to
 * ten debtors at once; those tasks share a template cache and a success flag, each behind its own
 * lock. The nested classes build report rows: balances per debtor as at a date from raw
 * transactions, and closing balances per debtor for a sales recon from the ledger procedure. The
 * in-house report reuses the closing-balance query with the InHouse ledger type.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlTypes;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using DatabaseHandlers.DatabaseInterface;
using DatabaseHandlers;
using System.Data.Common;
using Infrastructure.Common.Models;
using Infrastructure.Common.Enums;
using Infrastructure.Common.Structs;
using Infrastructure.Common.Utilities;
using Logging;

namespace BelraBex
{
	public class SdhDebtors
	{
		#region Methods
		/// <summary>
		/// A non-positive ID returns a new model with none of the four results set and runs no
		/// query. Otherwise the four status groups are awaited in turn, so the eight queries run
		/// one at a time, each through its own database handler. Any query failure propagates out
		/// of Load.
		/// </summary>
		public static async Task<SdhDebtorsModel> Load(int accountID)
		{
			SdhDebtorsModel debtors = new SdhDebtorsModel();

			if (accountID <= 0)
			{
				return debtors;
			}

			debtors.InhouseRes = await inhouse(accountID);
			debtors.ConfirmedRes = await confirmed(accountID);
			debtors.ProvisionalRes = await provisional(accountID);
			debtors.ActiveoutRes = await activeout(accountID);

			return debtors;
		}

		/// <summary>
		/// Builds the summary for open reservations. The description text is fixed, and the count
		/// and amount come from two separate queries keyed by the same functions value.
		/// </summary>
		private static async Task<Function> inhouse(int accountID)
		{
			Function function_in = new Function
			{
				mFunction = functions.inhouse,
				mDescription = "Inhouse Structs.Reservations"
			};

			function_in.mCount = await getCount(accountID, functions.inhouse);
			function_in.mAmount = await getAmount(accountID, functions.inhouse);

			return function_in;
		}

		/// <summary>
		/// Same shape as inhouse, but for reservations with the confirmed status.
		/// </summary>
		private static async Task<Function> confirmed(int accountID)
		{
			Function function_in = new Function
			{
				mFunction = functions.confirmed,
				mDescription = "Confirmed Structs.Reservations"
			};

			function_in.mCount = await getCount(accountID, functions.confirmed);
			function_in.mAmount = await getAmount(accountID, functions.confirmed);

			return function_in;
		}

		/// <summary>
		/// Same shape as inhouse, but for reservations with the provisional status.
		/// </summary>
		private static async Task<Function> provisional(int accountID)
		{
			Function function_in = new Function
			{
				mFunction = functions.provisional,
				mDescription = "Provisional Structs.Reservations"
			};

			function_in.mCount = await getCount(accountID, functions.provisional);
			function_in.mAmount = await getAmount(accountID, functions.provisional);

			return function_in;
		}

		/// <summary>
		/// Same shape as inhouse, but getCount and getAmount map activeout to StatusTypes.closed.
		/// </summary>
		private static async Task<Function> activeout(int accountID)
		{
			Function function_in = new Function
			{
				mFunction = functions.activeout,
				mDescription = "Active Out Structs.Reservations"
			};

			function_in.mCount = await getCount(accountID, functions.activeout);
			function_in.mAmount = await getAmount(accountID, functions.activeout);

			return function_in;
		}

		/// <summary>
		/// Counts distinct active reservations whose agent is this account and whose status matches
		/// the functions value. Example: accountID 42 with inhouse filters on the open status
		/// value, the true literal from SQLBoolean and Agent_AccountID=42. It returns 0 when no row
		/// comes back or the value is NULL.
		/// </summary>
		private static async Task<int> getCount(int accountID, functions functionType)
		{
			String cmdText = "";
			// Each case maps one functions value to one StatusTypes value; the four cases differ
			// only in that status. The switch has no default branch.
			switch (functionType)
			{
				case functions.inhouse:
					cmdText = "SELECT COUNT(DISTINCT SdReservations.ReservationID) FROM SdReservations WITH (NOLOCK) "
						+ "WHERE SdReservations.ReservationStatusID=" + ((int)StatusTypes.open).ToString()
						+ " AND SdReservations.IsActive=" + DatabaseHandler.SQLBoolean(true)
						+ " AND SdReservations.Agent_AccountID=" + accountID.ToString();
					break;
				case functions.provisional:
					cmdText = "SELECT COUNT(DISTINCT SdReservations.ReservationID) FROM SdReservations WITH (NOLOCK) "
						+ "WHERE SdReservations.ReservationStatusID=" + ((int)StatusTypes.provisional).ToString()
						+ " AND SdReservations.IsActive=" + DatabaseHandler.SQLBoolean(true)
						+ " AND SdReservations.Agent_AccountID=" + accountID.ToString();
					break;
				case functions.confirmed:
					cmdText = "SELECT COUNT(DISTINCT SdReservations.ReservationID) FROM SdReservations WITH (NOLOCK) "
						+ "WHERE SdReservations.ReservationStatusID=" + ((int)StatusTypes.confirmed).ToString()
						+ " AND SdReservations.IsActive=" + DatabaseHandler.SQLBoolean(true)
						+ " AND SdReservations.Agent_AccountID=" + accountID.ToString();
					break;
				// activeout is matched to the closed status, not to a status of its own.
				case functions.activeout:
					cmdText = "SELECT COUNT(DISTINCT SdReservations.ReservationID) FROM SdReservations WITH (NOLOCK) "
						+ "WHERE SdReservations.ReservationStatusID=" + ((int)StatusTypes.closed).ToString()
						+ " AND SdReservations.IsActive=" + DatabaseHandler.SQLBoolean(true)
						+ " AND SdReservations.Agent_AccountID=" + accountID.ToString();
					break;
			}
			// Any failure while opening, executing or reading is wrapped in a new exception that
			// keeps the original as its inner exception, and the wrapper propagates to Load.
			try
			{
				using (IDatabase DB = DatabaseHandler.GetDatabaseHandler(""))
				{
					DB.CreateCommand(cmdText, null);
					using (DbDataReader SQLdta = await DB.ExecuteReader(true))
					{
						// COUNT gives a single row. The null check turns a NULL column into 0.
						if (await SQLdta.ReadAsync())
							return await SQLdta.IsDBNullAsync(0) ? 0 : SQLdta.GetInt32(0);
					}
				}
			}
			catch (Exception e) { throw new Exception("Could not do count", e); }
			return 0;
		}

		/// <summary>
		/// Sums the amounts of uncancelled transactions posted to this account on active
		/// reservations that this account is agent for and that have the matching status. The
		/// account ID has to match on both the reservation and the transaction. Example: 150.00 and
		/// -50.00 on an open reservation for account 42 give 100.00. SUM over no rows is NULL,
		/// which comes back as decimal.Zero.
		/// </summary>
		private static async Task<decimal> getAmount(int accountID, functions functionType)
		{
			String cmdText = "";
			
			// Uses the same status mapping as getCount, so the count and the amount for one
			// functions value always filter on the same status.
			switch (functionType)
			{
				case functions.inhouse:
					cmdText = "SELECT SUM(SdTransactions.Amount) FROM SdTransactions WITH (NOLOCK) "
						+ "INNER JOIN SdReservations WITH (NOLOCK) ON SdTransactions.ReservationID=SdReservations.ReservationID "
						+ "WHERE SdReservations.ReservationStatusID=" + ((int)StatusTypes.open).ToString() 
						+ " AND SdReservations.IsActive=" + DatabaseHandler.SQLBoolean(true)
						+ " AND SdTransactions.Cancel_TransactionID IS NULL AND SdReservations.Agent_AccountID="
						+ accountID.ToString() + " AND SdTransactions.AccountID=" + accountID.ToString();
					break;
				case functions.provisional:
					cmdText = "SELECT SUM(SdTransactions.Amount) FROM SdTransactions WITH (NOLOCK) "
						+ "INNER JOIN SdReservations WITH (NOLOCK) ON SdTransactions.ReservationID=SdReservations.ReservationID "
						+ "WHERE SdReservations.ReservationStatusID=" + ((int)StatusTypes.provisional).ToString() 
						+ " AND SdReservations.IsActive=" + DatabaseHandler.SQLBoolean(true)
						+ " AND SdTransactions.Cancel_TransactionID IS NULL AND SdReservations.Agent_AccountID="
						+ accountID.ToString() + " AND SdTransactions.AccountID=" + accountID.ToString();
					break;
				case functions.confirmed:
					cmdText = "SELECT SUM(SdTransactions.Amount) FROM SdTransactions WITH (NOLOCK) "
						+ "INNER JOIN SdReservations WITH (NOLOCK) ON SdTransactions.ReservationID=SdReservations.ReservationID "
						+ "WHERE SdReservations.ReservationStatusID=" + ((int)StatusTypes.confirmed).ToString()
						+ " AND SdReservations.IsActive=" + DatabaseHandler.SQLBoolean(true)
						+ " AND SdTransactions.Cancel_TransactionID IS NULL AND SdReservations.Agent_AccountID="
						+ accountID.ToString() + " AND SdTransactions.AccountID=" + accountID.ToString();
					break;
				case functions.activeout:
					cmdText = "SELECT SUM(SdTransactions.Amount) FROM SdTransactions WITH (NOLOCK) "
						+ "INNER JOIN SdReservations WITH (NOLOCK) ON SdTransactions.ReservationID=SdReservations.ReservationID "
						+ "WHERE SdReservations.ReservationStatusID=" + ((int)StatusTypes.closed).ToString()
						+ " AND SdReservations.IsActive=" + DatabaseHandler.SQLBoolean(true)
						+ " AND SdTransactions.Cancel_TransactionID IS NULL AND SdReservations.Agent_AccountID="
						+ accountID.ToString() + " AND SdTransactions.AccountID=" + accountID.ToString();
					break;
			}
			try
			{
				using (IDatabase DB = DatabaseHandler.GetDatabaseHandler(""))
				{
					DB.CreateCommand(cmdText, null);
					using (DbDataReader SQLdta = await DB.ExecuteReader(true))
					{
						if (await SQLdta.ReadAsync())
							return await SQLdta.IsDBNullAsync(0) ? decimal.Zero : SQLdta.GetDecimal(0);
					}
				}
			}
			catch (Exception e) { throw new Exception("Could not do count", e); }
			return 0;
		}

		/// <summary>
		/// Records an activity, picks the debtors to send to, builds the CC list and then sends all
		/// statements at once with a throttle. After every send has finished, it saves a completion
		/// note. A debtor counts as failed only when its task throws. Debtors skipped by an early
		/// return leave the result true and the message "Statements sent".
		/// </summary>
		public static async Task<ResponseStruct> EmailAllStatements(int pActiveUserID, bool pIsConference = false)
		{
			// An invalid user ID throws instead of returning a failed ResponseStruct.
			if (pActiveUserID <= 0)
				throw new ArgumentOutOfRangeException("Must provide a valid user id. Value given: " + pActiveUserID);

			object statusLock = new object();
			bool isSuccessful = true;
			string message = "Statements sent";

			// The user is looked up in the in-memory cache, not the database, and only their name
			// is used, in the activity text.
			SdlUserModel activeUser = SdlCache.Users.First(u => u.UserID == pActiveUserID);
			if (activeUser == null)
				throw new Exception(string.Format("User with id of {0} could not be found", pActiveUserID));

			// The activity is logged before any send starts, so it is recorded even when every
			// send fails.
			await SdlActivityLog.AddActivity("User, " + activeUser.Firstname + " " + activeUser.Lastname + ", emailed statements to all debtors.", ActivityCategory.Debtors, -1, pActiveUserID);

			// Keeps debtors whose ageing balance is non-zero and that have at least one invoice or
			// reservation ID. A null array counts as empty.
			List<DebtorAgeing> debtorList = SdhDebtor.GetDebtorAgeingDebtors()
				.Where(D => D.Balance != decimal.Zero)
				.Where(D => (D.InvoiceIDs != null && D.InvoiceIDs.Length > 0) || (D.ReservationIDs != null && D.ReservationIDs.Length > 0))
				.ToList();

			// Holds one loaded template per document type for the whole run, shared by all send
			// tasks. All access goes through a lock on the dictionary itself.
			Dictionary<HTMLDocType, SdhHTMLDoc> cachedDocuments = new Dictionary<HTMLDocType, SdhHTMLDoc>();

			// The same list instance becomes the CC of every email below. Example: if
			// AutomatedNotifyEmail1 is set, AutomatedNotifyEmail2 is empty and a manager address
			// exists, CC holds only AutomatedNotifyEmail1. The manager address is used only when
			// neither notify address is set.
			List<string> EmailCC = new List<string>();
			// Add the Automatic Notification Emails, if available
			bool manualEmailFound = false;
			if (!string.IsNullOrEmpty(SdlCache.ActiveVenue.AutomatedNotifyEmail1))
			{
				EmailCC.Add(SdlCache.ActiveVenue.AutomatedNotifyEmail1);
				manualEmailFound = true;
			}
			if (!string.IsNullOrEmpty(SdlCache.ActiveVenue.AutomatedNotifyEmail2))
			{
				EmailCC.Add(SdlCache.ActiveVenue.AutomatedNotifyEmail2);
				manualEmailFound = true;
			}
			// Add the manager's email if automatic emails are not available
			if (!manualEmailFound && !string.IsNullOrEmpty(SdlCache.ActiveVenue.EmailManager))
			{
				EmailCC.Add(SdlCache.ActiveVenue.EmailManager);
			}

			// At most ten debtors are processed at the same time.
			SemaphoreSlim throttle = new SemaphoreSlim(10);
			// Select starts one task per debtor right away. Each task waits on the semaphore, and
			// WhenAll completes only when all of them finish, because every exception is caught
			// inside the lambda.
			await Task.WhenAll(debtorList.Select(async debtor =>
			{
				await throttle.WaitAsync();
				try
				{
					// The conference flag and whether the debtor has an account (AccountID > 0)
					// together choose one of four statement types.
					HTMLDocType documentType = pIsConference
						? (debtor.AccountID > 0
						  ? HTMLDocType.ConferenceDebtorAccountStatement
						  : HTMLDocType.ConferenceDebtorGuestStatement)
						: (debtor.AccountID > 0
						  ? HTMLDocType.DebtorAccountStatement
						  : HTMLDocType.DebtorGuestStatement);

					SdhHTMLDoc document;

					// The lookup happens under the lock, but the slow load happens outside it, so
					// other tasks are not blocked. Two tasks may load the same type at once.
					// ContainsKey keeps the first one, and the other task still uses its own copy
					// for its debtor.
					lock (cachedDocuments)
					{
						cachedDocuments.TryGetValue(documentType, out document);
					}

					if (document == null)
					{
						document = await SdhHTMLDoc.Load(await SdhHTMLDoc.GetHTMLDocID(documentType));
						lock (cachedDocuments)
						{
							if (!cachedDocuments.ContainsKey(documentType))
							{
								cachedDocuments.Add(documentType, document);
							}
						}
					}

					bool pIsAccount = (debtor.AccountID > 0);
					// Which invoice type the statement uses depends on the template and on whether
					// the debtor is an account or a guest.
					InvoiceType pInvoiceType = SdhHTMLDoc.MapInvoiceType(document, pIsAccount);

					CustomDocsData data = new CustomDocsData
					{
						ReservationID = debtor.ReservationID,
						ContactID = debtor.ContactID,
						AccountID = debtor.AccountID,
						InvoiceID = -1,
						ActiveUserID = pActiveUserID,
						HTMLDocID = document.HTMLDocID,
						HTMLDocType = documentType,
						InvoiceType = pInvoiceType,
						UseGroupPax = true,
						Email = true,
						TranID = -1,
						StatementType = StatementType.transactions,
						EndDate = DateTime.Now,
						StatementFromRes = false,
						CustomTranIDs = String.Empty,
						StartDate = DateTime.Now,
						OrderNumber = String.Empty,
						QuoteID = -1
					};

					// The per-debtor data is saved first, and the IDs that come back drive the
					// rendering with variables filled in. Only the first rendered document is
					// used.
					List<int> IDs = await SdhHTMLDoc.SaveCustomDocData(new List<CustomDocsData> { data });
					List<SdhHTMLDoc> documentsWithVariables = await SdhHTMLDoc.LoadHTMLDocWithVariables(IDs, false);
					SdhHTMLDoc documentWithVariables = documentsWithVariables.FirstOrDefault();
					
					// These three checks skip a debtor quietly, without marking failure: nothing
					// was rendered, the rendered balance is zero by SdlCache.IsZero, or the body
					// is blank. The balance checked here is the rendered statement's balance, not
					// the ageing balance filtered earlier.
					if (documentWithVariables == null)
						return;

					if (SdlCache.IsZero(documentWithVariables.Balance))
						return;

					if (string.IsNullOrWhiteSpace(documentWithVariables.HTMLBody))
						return;

					string email;

					// Account debtors take the address from the account and guests from the
					// contact. A missing record or a blank address skips the debtor without
					// marking failure.
					if (debtor.AccountID > 0)
					{
						var account = await SdlAccount.Load(debtor.AccountID, false);
						email = account != null ? account.EmailAddress : null;
					}
					else
					{
						var contact = await SdlContact.Load(debtor.ContactID);
						email = contact != null ? contact.EmailAddress : null;
					}

					if (string.IsNullOrWhiteSpace(email))
						return;

					string subject;

					// The subject is the venue name, plus the part of the document name after the
					// last underscore. Examples: "Stmt_Monthly" gives "Venue - Monthly". "Stmt_"
					// (underscore last) and "Monthly" (no underscore) both use the whole name.
					if (string.IsNullOrWhiteSpace(documentWithVariables.Name))
					{
						subject = SdlCache.ActiveVenue.Name;
					}
					else
					{
						string name = documentWithVariables.Name;
						int index = name.LastIndexOf('_');
						string body = (index >= 0 && index < name.Length - 1)
							? name.Substring(index + 1)
							: name;

						subject = SdlCache.ActiveVenue.Name + " - " + body;
					}

					Email email_1 = new Email
					{
						TO = new List<string> { email },
						Subject = subject,
						CC = EmailCC,
						Body = documentWithVariables.HTMLBody
					};

					// The rendered document is attached only when it has AttachPDF set.
					if (documentWithVariables.AttachPDF)
						email_1.AttachHTML = new List<SdhHTMLDocModel> { documentWithVariables };

					// If the send throws, the debtor goes to the catch below and the other debtors
					// carry on.
					await SdlMapiEmail.SendServer(email_1);
				}
				catch (Exception e)
				{
					// Only the first failure changes the flag and the message. The lock keeps
					// concurrent failures from racing on these shared locals.
					lock (statusLock)
					{
						if (isSuccessful)
						{
							isSuccessful = false;
							message = "Not all statements were sent";
						}
					}
					string debtorType = debtor.AccountID > 0 ? "Company Debtor" : "Guest Debtor";
					// Every failure is logged on its own, with the debtor name and whether it is a
					// company or a guest debtor.
					CustomLogger.CreateLog(SdlCache.ActiveVenue.VenueID, LordaliaLogType.exception, "EmailAllStatements: Failed to send email for " + debtor.DebtorName + " (" + debtorType + ")", e);
				}
				finally
				{
					throttle.Release();
				}
			}));

			// The note is written only after every send has finished. If saving it fails, the
			// failure is logged and the returned result does not change.
			try
			{
				string result = isSuccessful
					? "All outstanding statements were emailed successfully"
					: "All outstanding statements were emailed, but some could not be sent";

				await SdlNote.Save(new SdlNoteModel { Description = result, UserCreatedID = pActiveUserID }, pActiveUserID);
			}
			catch (Exception ex)
			{
				CustomLogger.CreateLog(SdlCache.ActiveVenue.VenueID, LordaliaLogType.exception, string.Format("EmailAllStatements: Failed to create completion note for user {0}", pActiveUserID), ex);
			}

			return new ResponseStruct
			{
				Result = isSuccessful,
				MessageText = message
			};
		}
		#endregion

		#region Nested Types
		public class DebtorsBasedOnTransactions
		{
			#region Methods
			public static async Task<List<DebtorsBasedOnTransactionsItem>> GetReportData(DateTime pDate)
			{
				List<DebtorsBasedOnTransactionsItem> items = new List<DebtorsBasedOnTransactionsItem>();

				// SQL Server's minimum or maximum date, or .NET's DateTime.MinValue or MaxValue,
				// is replaced by the current date before it is bound to @Date.
				if (pDate == SqlDateTime.MinValue.Value || pDate == SqlDateTime.MaxValue.Value)
					pDate = Methods.GetCurrentDate();
				else
				{
					if (pDate == DateTime.MinValue || pDate == DateTime.MaxValue)
						pDate = Methods.GetCurrentDate();
				}

				// Charges are product or levy lines and Expenses are expense lines, both filtered
				// by DateEffective. Refunds and Payments are payment lines split on the payment
				// type's ShowRefund flag, and both are filtered by DateCreated. Charges and
				// Payments have no ELSE, so non-matching rows are ignored rather than added as 0;
				// ISNULL turns an empty sum into 0.
				String Select = " , ISNULL(SUM(CASE WHEN (T.ProductID IS NOT NULL OR T.LevyID IS NOT NULL) AND T.DateEffective <= @Date THEN T.Amount END), 0) AS Charges ";
				Select += ", ISNULL(SUM(CASE WHEN T.ExpenseTypeID IS NOT NULL AND T.DateEffective <= @Date THEN T.Amount ELSE 0 END), 0) AS Expenses ";
				Select += ", ISNULL(SUM(CASE WHEN T.PaymentTypeID IS NOT NULL AND PayT.ShowRefund = " + DatabaseHandler.SQLBoolean(true) + " AND T.DateCreated <= @Date THEN T.Amount ELSE 0 END), 0) AS Refunds ";
				Select += ", ISNULL(SUM(CASE WHEN T.PaymentTypeID IS NOT NULL AND PayT.ShowRefund = " + DatabaseHandler.SQLBoolean(false) + " AND T.DateCreated <= @Date THEN T.Amount END), 0) AS Payments";

				// The HAVING clause repeats the four sums rather than using the aliases. Example:
				// charges 500.00 and payments -500.00 round to 0 and the row is dropped. A
				// leftover of 0.004 also rounds to 0.
				String Having = " HAVING ROUND( ISNULL(SUM(CASE WHEN (T.ProductID IS NOT NULL OR T.LevyID IS NOT NULL) AND T.DateEffective <= @Date THEN T.Amount END), 0) + ";
				Having += "ISNULL(SUM(CASE WHEN T.ExpenseTypeID IS NOT NULL AND T.DateEffective <= @Date THEN T.Amount ELSE 0 END), 0) + ";
				Having += "ISNULL(SUM(CASE WHEN T.PaymentTypeID IS NOT NULL AND PayT.ShowRefund = " + DatabaseHandler.SQLBoolean(true) + " AND T.DateCreated <= @Date THEN T.Amount ELSE 0 END), 0) + ";
				Having += "ISNULL(SUM(CASE WHEN T.PaymentTypeID IS NOT NULL AND PayT.ShowRefund = " + DatabaseHandler.SQLBoolean(false) + " AND T.DateCreated <= @Date THEN T.Amount END), 0), 2) <> 0";

				// Both queries share this FROM and WHERE, so cancelled transactions never count.
				String From = " FROM SdTransactions T WITH (NOLOCK)" +
					" LEFT JOIN SdlExpenseTypes ET WITH (NOLOCK) ON ET.ExpenseTypeID = T.ExpenseTypeID" +
					" LEFT JOIN SdlProducts P WITH (NOLOCK) ON P.ProductID = T.ProductID" +
					" LEFT JOIN SdlPaymentTypes PayT WITH (NOLOCK) ON PayT.PaymentTypeID = T.PaymentTypeID" +
					" WHERE T.Cancel_TransactionID IS NULL";

				// Groups by account only. The name comes from a correlated subquery against the
				// shared accounts table.
				var SelectAccount = "SELECT "
					+ " T.AccountID , (SELECT A.Name FROM " + SdlCache.GetSharedTableName("SdAccounts") + " A WITH (NOLOCK) WHERE A.AccountID = T.AccountID) AS AccName"
					+ Select + From + " AND T.AccountID IS NOT NULL GROUP BY T.AccountID" + Having;

				// Takes only transactions that have a reservation and a contact but no account,
				// grouped per reservation and contact. A NULL last name shows as "Unknown".
				var SelectContact = "SELECT "
					+ " T.ReservationID , T.ContactID , (SELECT (ISNULL(C.Firstname, '') + ' ' + ISNULL(C.Lastname, 'Unknown')) FROM " + SdlCache.GetSharedTableName("SdContacts") + " C WITH (NOLOCK) WHERE C.ContactID = T.ContactID) AS ContName"
					+ Select + From + " AND T.ReservationID IS NOT NULL AND T.ContactID IS NOT NULL AND T.AccountID IS NULL GROUP BY T.ReservationID, T.ContactID" + Having;

				// The two SELECTs go out as one batch separated by a semicolon, giving two result
				// sets that are read in this order.
				var cmdText = SelectAccount + " ORDER BY AccName ASC";
				cmdText += ";";
				cmdText += SelectContact + " ORDER BY T.ReservationID ASC, ContName ASC";

				try
				{
					using (IDatabase DB = DatabaseHandler.GetDatabaseHandler(""))
					{
						DB.CreateCommand(cmdText, null);
						DB.AddParameter("@Date", DbType.DateTime, pDate, ParameterDirection.Input);
						using (DbDataReader SQLDta = await DB.ExecuteReader(true))
						{
							// In the first result set, columns 0 to 5 are AccountID, AccName and
							// the four sums. ReservationID and ContactID are set to -1.
							if (SQLDta.HasRows)
							{
								while (await SQLDta.ReadAsync())
								{
									items.Add(new DebtorsBasedOnTransactionsItem
									{
										ReservationID = -1,
										ContactID = -1,
										AccountID = await DB.SQLGetId(SQLDta, 0),
										Name = await DB.SQLGetString(SQLDta, 1),
										Charges = await DB.SQLGetDecimal(SQLDta, 2),
										Expenses = await DB.SQLGetDecimal(SQLDta, 3),
										Refunds = await DB.SQLGetDecimal(SQLDta, 4),
										Payments = await DB.SQLGetDecimal(SQLDta, 5)
									});
								}
							}
							// The guest set has an extra ID column, so every index after the IDs
							// moves up by one, and AccountID is set to -1.
							if (await SQLDta.NextResultAsync())
							{
								while (await SQLDta.ReadAsync())
								{
									items.Add(new DebtorsBasedOnTransactionsItem
									{
										AccountID = -1,
										ReservationID = await DB.SQLGetId(SQLDta, 0),
										ContactID = await DB.SQLGetId(SQLDta, 1),
										Name = await DB.SQLGetString(SQLDta, 2),
										Charges = await DB.SQLGetDecimal(SQLDta, 3),
										Expenses = await DB.SQLGetDecimal(SQLDta, 4),
										Refunds = await DB.SQLGetDecimal(SQLDta, 5),
										Payments = await DB.SQLGetDecimal(SQLDta, 6)
									});
								}
							}
						}
					}
				}
				catch (Exception e)
				{
					// The error is logged with an empty message, and the rows collected before the
					// failure are still returned.
					CustomLogger.CreateLog(SdlCache.ActiveVenue.VenueID, LordaliaLogType.exception, "", e, false);
				}

				return items;
			}
			#endregion
		}

		public class DebtorsClosingBalance
		{
			#region Methods
			/// <summary>
			/// A synchronous entry point for the city ledger. A recon ID of -1 returns empty lists
			/// and runs no query. Otherwise it blocks on GetDebtorsData, and if that throws, the
			/// error is logged and the empty lists are returned.
			/// </summary>
			public static AccountingReconStruct GetReportData(int pReconID, DateTime pReconDate)
			{
				AccountingReconStruct data = new AccountingReconStruct
				{
					Guests = new List<AccountingDebtorStruct>(),
					Transactions = new List<AccountingTransStruct>(),
					Accounts = new List<AccountingDebtorStruct>()
				};

				if (pReconID == -1)
					return data;

				try
				{
					return GetDebtorsData(pReconID, pReconDate, Infrastructure.Common.Enums.LedgerType.CitySLedger).Result;
				}
				catch (Exception e)
				{
					CustomLogger.CreateLog(SdlCache.ActiveVenue.VenueID, LordaliaLogType.exception, "", e, false);
				}

				return data;
			}

			/// <summary>
			/// The SQL batch loads every account and contact into #Debtors. It fills
			/// #TempLedgerTransactions from GetLedgerTransactions for this recon and the nearest
			/// earlier recon, then groups the rows in section 0 into balances. Rows come back
			/// sorted as accounts, then guests, then casual sales. Columns 0 to 4 are the balance,
			/// the debtor name, AccountID, ReservationID and ContactID.
			/// </summary>
			public static async Task<AccountingReconStruct> GetDebtorsData(int pReconID, DateTime pReconDate, Infrastructure.Common.Enums.LedgerType pLedgerType)
			{
				AccountingReconStruct data = new AccountingReconStruct();

				data.Accounts = new List<AccountingDebtorStruct>();
				data.Guests = new List<AccountingDebtorStruct>();
				data.Transactions = new List<AccountingTransStruct>();

				// The temp tables are dropped before they are created, at the end, and in CATCH,
				// so a leftover table in the session cannot make CREATE fail. A transaction with
				// no account and no contact finds no #Debtors row, because D.ContactID = NULL is
				// never true. So only the 'Casual Sales' branch picks it up, and only when
				// ReservationID is -1. CATCH re-raises the original message, severity and state so
				// the reader throws on the client.
				String cmdText = @"
						
						BEGIN TRY
							IF OBJECT_ID('tempdb..#Debtors') IS NOT NULL DROP TABLE #Debtors;
							IF OBJECT_ID('tempdb..#TempLedgerTransactions') IS NOT NULL DROP TABLE #TempLedgerTransactions;

							DECLARE @ClosingBal						DECIMAL(18,2);
							DECLARE @TransferredtoARDR		DECIMAL(18,2);
							DECLARE @TransferredtoARCR		DECIMAL(18,2);
							DECLARE @Sales								DECIMAL(18,2);
							DECLARE @Expenses							DECIMAL(18,2);
							DECLARE @DepositsReceived			DECIMAL(18,2);
							DECLARE @DepositsApplied			DECIMAL(18,2);
							DECLARE @Payments							DECIMAL(18,2);
							DECLARE @Refunds							DECIMAL(18,2);
							DECLARE @DoVerify							BIT = 1;
							DECLARE @DoOnlyClosingBal			BIT = 0;
							DECLARE @ClosingSection       INT = 0;

							DECLARE @PrevReconID					INT = (SELECT MAX(SalesReconID) FROM SdSalesRecon WITH (NOLOCK) WHERE SalesReconID<@SalesReconID);
										
							CREATE TABLE #Debtors (
								AccountID INT,
								ContactID INT,
								Debtor NVARCHAR(500)
							);

							INSERT INTO #Debtors
							SELECT
								A.AccountID,
								NULL AS ContactID,
								A.Name AS Debtor
							FROM SdAccounts A WITH (NOLOCK)
							UNION ALL
							SELECT
								NULL AS AccountID,
								C.ContactID,
								ISNULL(C.Firstname,'') + ' ' + ISNULL(C.Lastname,'') AS Debtor
							FROM SdContacts C WITH (NOLOCK);

							CREATE NONCLUSTERED INDEX IX_Debtors ON #Debtors (AccountID, ContactID);

							CREATE TABLE #TempLedgerTransactions (
										Section INT, TransactionID INT, ReservationID INT, PaymentTypeID INT, ExpenseTypeID INT, ReconID INT, FromSalesReconID INT,
										DateEffective DATETIME, Amount DECIMAL(18,2), Comments NVARCHAR(255), Reversed_ReconID INT, IsRefund BIT, PayTypeDescription NVARCHAR(255), 
										ToSalesReconID INT, Refund_TransactionID INT, Cancellation_TransactionID INT, LedgerTypeID INT, OrigTranResID INT, Refunded DECIMAL(18,2), 
										ProductID INT, AccountID INT, ContactID INT, LevyID INT, LevySource_TransactionID INT, DateCreated DATETIME, RefundedAmount DECIMAL(18,2),
										RefundedNowAmount DECIMAL(18,2), OrigTranEffectiveDate DATETIME, OrigTranAmount DECIMAL(18,2), BankDate DATETIME
								);
			
							INSERT INTO #TempLedgerTransactions
							EXECUTE [dbo].[GetLedgerTransactions] 
									@SalesReconID, @PrevReconID, @LedgerType, @DoVerify, @DoOnlyClosingBal, 
									@ClosingBal OUTPUT, @TransferredtoARDR OUTPUT, @TransferredtoARCR OUTPUT, 
									@Sales OUTPUT, @Expenses OUTPUT, @DepositsReceived OUTPUT, 
									@DepositsApplied OUTPUT, @Payments OUTPUT, @Refunds OUTPUT;

							CREATE NONCLUSTERED INDEX IX_LedgerTransactions ON #TempLedgerTransactions (AccountID, ContactID) INCLUDE (ReservationID);
							
							;WITH DebtorsTrans AS (
								SELECT 
									T.Amount,
									D.Debtor + (CASE WHEN T.AccountID IS NOT NULL THEN '' ELSE (' (Folio' + CAST(T.ReservationID AS NVARCHAR(50)) + ')') END) AS Debtor,
									T.AccountID,
									(CASE WHEN D.AccountID IS NOT NULL THEN NULL ELSE T.ReservationID END) AS ReservationID,
									(CASE WHEN D.AccountID IS NOT NULL THEN NULL ELSE T.ContactID END) AS ContactID,
									(CASE WHEN (T.AccountID IS NOT NULL) THEN 0 ELSE 1 END) AS IsGuest
								FROM #TempLedgerTransactions T
								CROSS APPLY(SELECT TOP 1 * FROM #Debtors D WHERE ((T.AccountID IS NOT NULL AND D.AccountID=T.AccountID) OR (T.AccountID IS NULL AND D.ContactID=T.ContactID))) D
								WHERE T.Section=@ClosingSection
								UNION ALL
								SELECT 
									T.Amount,
									'Casual Sales' AS Debtor,
									NULL AS AccountID,
									NULL AS ReservationID,
									NULL AS ContactID,
									2 AS IsGuest /*=====Setting to 2 to display at bottom of report=====*/
								FROM #TempLedgerTransactions T
								WHERE T.Section=@ClosingSection AND T.AccountID IS NULL AND T.ContactID IS NULL AND T.ReservationID=-1
							)
							SELECT 
								SUM(T.Amount),
								Debtor,
								T.AccountID,
								T.ReservationID,
								T.ContactID
							FROM DebtorsTrans T
							GROUP BY Debtor, T.AccountID, T.ReservationID, T.ContactID,IsGuest
							HAVING (SUM(T.Amount) <>0)
							ORDER BY IsGuest,Debtor;

							IF OBJECT_ID('tempdb..#Debtors') IS NOT NULL DROP TABLE #Debtors;
							IF OBJECT_ID('tempdb..#TempLedgerTransactions') IS NOT NULL DROP TABLE #TempLedgerTransactions;
						END TRY
						BEGIN CATCH
							IF OBJECT_ID('tempdb..#Debtors') IS NOT NULL DROP TABLE #Debtors;
							IF OBJECT_ID('tempdb..#TempLedgerTransactions') IS NOT NULL DROP TABLE #TempLedgerTransactions;

							DECLARE @ErrorMessage NVARCHAR(4000),
											@ErrorSeverity INT,
											@ErrorState INT;
							SELECT 
									@ErrorMessage = ERROR_MESSAGE(),
									@ErrorSeverity = ERROR_SEVERITY(),
									@ErrorState = ERROR_STATE();
							RAISERROR (@ErrorMessage, @ErrorSeverity, @ErrorState);
						END CATCH
					";

				try
				{
					using (IDatabase DB = DatabaseHandler.GetDatabaseHandler(""))
					{
						DB.CreateCommand(cmdText, null);
						DB.SetCommandTimeout(0);
						// @SalesReconID is also used inside the batch to find the previous recon,
						// as the highest SalesReconID below it.
						DB.AddParameter("@SalesReconID", DbType.Int32, pReconID, ParameterDirection.Input);
						DB.AddParameter("@LedgerType", DbType.Int32, (int)pLedgerType, ParameterDirection.Input);
						using (DbDataReader SQLdta = await DB.ExecuteReader(true))
						{
							int accID = -1;
							int conID = -1;
							int resID = -1;

							// Each row goes to one of three places. An AccountID above 0 goes to
							// Accounts. Otherwise, a positive reservation and contact pair goes to
							// Guests. Anything else, such as the casual sales row, is added to
							// ClosingBalance. Example: a casual sales sum of 120.00 adds 120.00 to
							// ClosingBalance.
							while (await SQLdta.ReadAsync())
							{
								accID = await DB.SQLGetId(SQLdta, 2);
								if (accID > 0)
								{
									data.Accounts.Add(new AccountingDebtorStruct
									{
										Transactions = new List<AccountingTransStruct>(),
										AccountID = accID,
										Debtor = await DB.SQLGetString(SQLdta, 1),
										Balance = await DB.SQLGetDecimal(SQLdta, 0)
									});
								}
								else
								{
									resID = await DB.SQLGetId(SQLdta, 3);
									conID = await DB.SQLGetId(SQLdta, 4);
									if ((resID > 0) && (conID > 0))
									{
										data.Guests.Add(new AccountingDebtorStruct
										{
											Transactions = new List<AccountingTransStruct>(),
											ContactID = conID,
											ReservationID = resID,
											Debtor = await DB.SQLGetString(SQLdta, 1),
											Balance = await DB.SQLGetDecimal(SQLdta, 0)
										});
									}
									else
									{
										data.ClosingBalance += await DB.SQLGetDecimal(SQLdta, 0);
									}
								}
							}
						}
					}
				}
				catch (Exception e)
				{
					// The error is logged with an empty message, and the partly filled lists are
					// returned.
					CustomLogger.CreateLog(SdlCache.ActiveVenue.VenueID, LordaliaLogType.exception, "", e, false);
				}

				return data;
			}

			/// <summary>
			/// Lazily yields the amounts of transactions with no positive account, reservation or
			/// contact ID. Nothing is read until the result is enumerated, for example with Sum.
			/// </summary>
			public static IEnumerable<decimal> FilterCSTrans(IEnumerable<AccountingTransStruct> trans)
			{
				foreach(var transaction in trans)
				{
					if(transaction.AccountID <= 0 && transaction.ReservationID <= 0 && transaction.ContactID <= 0)
					{
						yield return transaction.Amount; 
					}
				}
			}

			/// <summary>
			/// Merges a debtor into the list when ReservationID, ContactID and AccountID all match,
			/// adding to its balance. Example: an entry for reservation 10 and contact 5 with
			/// 100.00, merged with -30.00, becomes 70.00. A zero-balance input is ignored. A merged
			/// total that reaches zero stays in the list. ref lets a null list be replaced by a new
			/// list the caller sees.
			/// </summary>
			public static void AddDebtor(ref List<AccountingDebtorStruct> pDebtors, AccountingDebtorStruct pDebtor)
			{
				if (pDebtors == null)
				{
					pDebtors = new List<AccountingDebtorStruct>();
				}

				if (pDebtor.Balance == decimal.Zero)
					return;

				bool hasFound = false;
				for (int i = 0; i < pDebtors.Count; i++)
				{
					if (pDebtors[i].ReservationID == pDebtor.ReservationID)
					{
						if (pDebtors[i].ContactID == pDebtor.ContactID)
						{
							if (pDebtors[i].AccountID == pDebtor.AccountID)
							{
								hasFound = true;
								// The element is read, changed and written back, which keeps the
								// change in the list even if the element is a value type.
								var tmp = pDebtors[i];
								tmp.Balance += pDebtor.Balance;
								pDebtors[i] = tmp;
								break;
							}
						}
					}
				}
				if (!hasFound)
				{
					// Only new entries get a display name. An account takes priority. A guest gets
					// the contact's name followed by " (Folio<ReservationID>)", the same format
					// the closing-balance SQL produces. When neither ID is positive, Debtor is
					// left as passed.
					if (pDebtor.AccountID > 0)
					{
						pDebtor.Debtor = SdlAccount.GetAccountName(pDebtor.AccountID);
					}
					else if (pDebtor.ContactID > 0)
					{
						pDebtor.Debtor = SdlContact.GetNameSurname(pDebtor.ContactID).Result + " (Folio" + pDebtor.ReservationID.ToString() + ")";
					}
					pDebtors.Add(pDebtor);
				}
			}
			#endregion
		}

		public class InHouseClosingBalance
		{
			#region Methods
			/// <summary>
			/// The recon date is fetched outside the try, so a failure there propagates to the
			/// caller. The report then blocks on the shared closing-balance query with the InHouse
			/// ledger type. If that throws, fresh empty lists replace whatever was assigned.
			/// </summary>
			public static async Task<AccountingReconStruct> GetReportData(int pReconID)
			{
				DateTime reconDate = await Dashboard.GetSalesReconDate(pReconID);
				AccountingReconStruct data = new AccountingReconStruct()
				{
					Accounts = new List<AccountingDebtorStruct>(),
					Guests = new List<AccountingDebtorStruct>(),
					Transactions = new List<AccountingTransStruct>()
				};
				try
				{
					data = DebtorsClosingBalance.GetDebtorsData(pReconID, reconDate, Infrastructure.Common.Enums.LedgerType.InHouse).Result;
				}
				catch (Exception e)
				{
					CustomLogger.CreateLog(SdlCache.ActiveVenue.VenueID, LordaliaLogType.exception, "", e, false);
					data = new AccountingReconStruct()
					{
						Accounts = new List<AccountingDebtorStruct>(),
						Guests = new List<AccountingDebtorStruct>(),
						Transactions = new List<AccountingTransStruct>()
					};
				}

				return data;
			}
			#endregion
		}
		#endregion
	}
}
