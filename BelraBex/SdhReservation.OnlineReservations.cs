/*
 * Reads and updates reservation rows in SdReservations for an online reservations view.
 * LoadOnlineReservations assembles a filtered query from string pieces and bound parameters, then
 * maps each row by column position into a ReservationManagementStruct, deriving days to arrival,
 * totals, auto-cancel countdowns and stay length. Smaller helpers look up a single value:
 * departure date, cancel state, the CC reported flag, or whether transactions leave a non-zero
 * sum. GetDepartureDate, IsCancelled and GetArrivalDepartureDate accept an optional caller handle
 * and transaction, and they open and dispose their own handle only when none is passed.
 * SetVirtualCreditCardAsProcessed writes the virtual card charge and then calls
 * SRSInterface.AddAvail.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Linq;
using System.Threading.Tasks;
using DatabaseHandlers;
using DatabaseHandlers.DatabaseInterface;
using Infrastructure.Common.Enums;
using Infrastructure.Common.Models;
using Infrastructure.Common.Structs;
using Infrastructure.Common.Utilities;
using Logging;

namespace BelraBex
{
	public partial class SdhReservation
	{
		/// <summary>
		/// First resolves the ID to the group ID when the row is a charge master with a group,
		/// otherwise keeps it, then copies VCCMaxAmount into VCCChargedAmount on rows matching the
		/// resolved ID. Example: reservation 10 with ChargeMaster=1 and Group_ReservationID 7
		/// resolves to 7, and rows with ChargeMaster=1 and Group_ReservationID 7 are updated. The
		/// method returns true whenever both steps complete, and exceptions propagate unwrapped.
		/// </summary>
		public static async Task<bool> SetVirtualCreditCardAsProcessed(int pReservationID)
		{
			using (IDatabase DB = DatabaseHandler.GetDatabaseHandler())
			{
				string SQL = @"DECLARE @ResolvedReservationID INT;
										SELECT 
											@ResolvedReservationID = (
											SELECT 
											CASE WHEN ChargeMaster = 1 AND Group_ReservationID IS NOT NULL THEN Group_ReservationID ELSE ReservationID END
											FROM 
											SdReservations WITH (NOLOCK)
											WHERE 
											ReservationID = @ReservationID 
										);

										UPDATE 
											SdReservations 
										SET 
											VCCChargedAmount = VCCMaxAmount 
										WHERE 
											( -- This is supposed to be a group booking where different room pays for accomm
												ChargeMaster = 0 
												AND ReservationID = @ResolvedReservationID
											)
											OR ( -- This is a group booking
												ChargeMaster = 1 
												AND Group_ReservationID = @ResolvedReservationID
											) 
											OR ( -- This is a single reservation
												Group_ReservationID IS NULL
												AND ReservationID = @ResolvedReservationID
											)";

				DB.CreateCommand(SQL);
				DB.AddParameter("@ReservationID", DbType.Int32, pReservationID, ParameterDirection.Input);
				await DB.ExecuteNonQuery();
			}
			// Runs after the using block has disposed the handle, and receives the ID as passed
			// in, not the resolved group ID.
			await SRSInterface.AddAvail(pReservationID);
			return true;
		}

		/// <summary>
		/// Returns one struct per matching row, newest created first. Any exception inside the try
		/// is logged with the active venue ID and rethrown wrapped.
		/// </summary>
		public static async Task<List<ReservationManagementStruct>> LoadOnlineReservations(ReservationManagementFilterStruct pFilterData)
		{
			string SQL = string.Empty;
			List<ReservationManagementStruct> resers = new List<ReservationManagementStruct>();
			int statusid = 0;
			// A null SearchQuery throws here, before the try, so that case is not logged.
			pFilterData.SearchQuery = pFilterData.SearchQuery.Trim();
			try
			{
				// searchDigit stays -1 for empty or non-numeric queries and becomes the parsed
				// value for all-digit ones. For example, "ab12" gives -1 and "123" gives 123. A
				// digit string too large for int makes TryParse return false and set 0, which
				// later selects neither the name nor the numeric search branch.
				int searchDigit = -1;
				if (!string.IsNullOrEmpty(pFilterData.SearchQuery))
				{
					if (pFilterData.SearchQuery.All(char.IsDigit))
					{
						int.TryParse(pFilterData.SearchQuery, out searchDigit);
					}
				}

				// Text searches first copy "First Last" names into #Temp so the WHERE clause can
				// match contact names with LIKE. The same batch drops the table after the SELECT.
				if (!string.IsNullOrEmpty(pFilterData.SearchQuery) && searchDigit < 0)
				{
					SQL = "CREATE TABLE #Temp(Name varchar(500),ContactID INT) INSERT INTO #Temp SELECT ISNULL(C.FirstName,'') + ' ' + ISNULL(C.Lastname,''),ContactID FROM " + SdlCache.GetSharedTableName("SdContacts") + " C WITH (NOLOCK) ";
				}

				// The reader below reads by ordinal (0 to 48), so any column added, removed or
				// moved here must be matched there. DepositOverdue is 1 when an active reservation
				// has a deposit above zero, its deposit date is before today, and its
				// non-cancelled negative deposit transactions do not sum to at least the deposit.
				// Example: deposit 500 with payments -200 and -300 sums to -500 ≤ -500, so it is
				// not overdue. The WHERE keeps unchecked rows that are group masters, single
				// reservations, or group members that are not charge masters.
				SQL += "SELECT R.ReservationID,R.WebResNumber,R.DateArrival,R.DateDepart,R.DateCreated,(SELECT C.FirstName + ' ' + C.Lastname FROM " + SdlCache.GetSharedTableName("SdContacts") + " C WITH (NOLOCK) WHERE C.ContactID=R.ContactID),(SELECT A.Name FROM " + SdlCache.GetSharedTableName("SdAccounts") + " A WITH (NOLOCK) WHERE A.AccountID=R.Other_AccountID),R.ChannelID,R.Adults,(R.Child1 + R.Child2 + R.Child3),R.AccomodationTotal,R.ReservationStatusID,R.DepositAmount,(SELECT SUM(T.Amount) FROM SdTransactions T WITH (NOLOCK) WHERE T.ReservationID = R.ReservationID AND T.PaymentTypeID IS NOT NULL AND T.DateEffective > T.BankDate AND T.Cancel_TransactionID IS NULL AND T.Amount < 0),R.HasVirtualCardPayment,R.VCCCardNumber,R.DepositDate,CAST(\t" +
						  "CASE \t" +
						  "WHEN R.IsActive = 1 AND R.DepositDate < @DepositDate AND R.DepositAmount > 0 AND NOT EXISTS ( SELECT 1 FROM SdTransactions T WITH (NOLOCK) WHERE T.ReservationID = R.ReservationID AND " + SdhTransaction.GetIsDepositString("T") + " AND T.Cancel_TransactionID IS NULL AND T.Amount < 0 GROUP BY T.ReservationID HAVING SUM(T.Amount) <= -R.DepositAmount ) THEN 1 ELSE 0 END AS bit) AS DepositOverdue,(SELECT RD.DepositInvoiceSent FROM ReservationDocuments RD WITH (NOLOCK) WHERE RD.ReservationID=R.ReservationID),(SELECT RD.ConfirmationSent FROM ReservationDocuments RD WITH (NOLOCK) WHERE RD.ReservationID = R.ReservationID),(SELECT RD.eGuestSent FROM ReservationDocuments RD WITH (NOLOCK) WHERE RD.ReservationID = R.ReservationID),(SELECT RD.AutoCancelWarningSent FROM ReservationDocuments RD WITH (NOLOCK) WHERE RD.ReservationID = R.ReservationID),(SELECT RD.eGuestRecieved FROM ReservationDocuments RD WITH (NOLOCK) WHERE RD.ReservationID = R.ReservationID),R.Group_ReservationID,R.BalanceGuest,R.BalanceCompany,CAST(CASE WHEN (CancelReason IS NULL AND Cancel_UserID IS NULL) THEN " + DatabaseHandler.SQLBoolean(false) + " ELSE " + DatabaseHandler.SQLBoolean(true) + " END AS BIT) AS IsCancelled,R.VCCMaxAmount,R.VCCChargedAmount,R.VCCSeriesCode,(SELECT C.EmailAddress FROM " + SdlCache.GetSharedTableName("SdContacts") + " C WITH (NOLOCK) WHERE C.ContactID=R.ContactID) AS GuestEmail,R.ContactID,R.Agent_AccountID,R.Other_AccountID,R.VCCExpireDate,R.VCCChargeStartDate,R.VCCChargeEndDate,(SELECT COUNT(LogEntryID) FROM SdReservationCorrespondenceLog RC WITH (NOLOCK) WHERE RC.ReservationID=R.ReservationID),R.Is24Hours,R.StartTime,R.EndTime,(SELECT RD.DepositInvoiceDateSent FROM ReservationDocuments RD WITH (NOLOCK) WHERE RD.ReservationID=R.ReservationID),(SELECT RD.ConfirmationDateSent FROM ReservationDocuments RD WITH (NOLOCK) WHERE RD.ReservationID=R.ReservationID),(SELECT RD.eGuestDateSent FROM ReservationDocuments RD WITH (NOLOCK) WHERE RD.ReservationID=R.ReservationID),(SELECT RD.eGuestDateRecieved FROM ReservationDocuments RD WITH (NOLOCK) WHERE RD.ReservationID=R.ReservationID),(SELECT TOP 1 X.PreCheckInSent FROM SxReservationContacts X WITH (NOLOCK) WHERE X.ReservationID=R.ReservationID AND R.ContactID=X.ContactID),(SELECT TOP 1 X.PreCheckIn FROM SxReservationContacts X WITH (NOLOCK) WHERE X.ReservationID=R.ReservationID AND R.ContactID=X.ContactID),R.CardType,CASE WHEN R.IsAutoCancel=" + DatabaseHandler.SQLBoolean(true) + " THEN R.AutoCancelDate ELSE NULL END AS AutoCancelDate FROM SdReservations R WITH (NOLOCK) WHERE R.IntChecked=" + DatabaseHandler.SQLBoolean(false) + " AND ((R.Group_ReservationID IS NOT NULL AND R.Group_ReservationID=R.ReservationID AND ChargeMaster=" + DatabaseHandler.SQLBoolean(true) + ") OR (R.Group_ReservationID IS NULL) OR  (R.Group_ReservationID IS NOT NULL AND ChargeMaster=" + DatabaseHandler.SQLBoolean(false) + "))";
				if (pFilterData.ConferenceOnly)
				{
					SQL = SQL + " AND Conf_ReservationID IS NOT NULL";
				}
				else
				{
					SQL = SQL + " AND Conf_ReservationID IS NULL";
				}

				// Filters on either arrival or creation date, both inclusive between @StartDate
				// and @EndDate.
				if (pFilterData.ByArrival)
				{
					SQL = SQL + " AND (R.DateArrival<=@EndDate AND R.DateArrival>=@StartDate)";
				}
				else
				{
					SQL = SQL + " AND (R.DateCreated<=@EndDate AND R.DateCreated>=@StartDate)";
				}

				// A negative ChannelID applies no channel filter. Zero keeps bookings with neither
				// web number nor channel, 156 also matches web numbers containing "NB ", and any
				// other positive value needs an exact channel match.
				if (pFilterData.ChannelID >= 0)
				{
					if (pFilterData.ChannelID == 0)
					{
						SQL += " AND R.WebResNumber IS NULL AND R.ChannelID IS NULL";
					}
					else
					{
						SQL += " AND R.WebResNumber IS NOT NULL";

						if (pFilterData.ChannelID == 156)
						{
							SQL += " AND ((R.ChannelID = " + pFilterData.ChannelID.ToString() +
								   ") OR (R.WebResNumber LIKE '%NB %'))";
						}
						else if (pFilterData.ChannelID > 0)
						{
							SQL += " AND R.ChannelID = " + pFilterData.ChannelID.ToString();
						}
					}
				}

				// A negative status excludes status 5. Otherwise the value is formatted as its
				// number through the enum; Enum.ToObject also accepts undefined values, so any
				// integer reaches the SQL.
				if (pFilterData.ReservationStatusID < 0)
				{
					SQL += " AND R.ReservationStatusID<>5";
				}
				else
				{
					ReservationStatusConsts status = (ReservationStatusConsts)Enum.ToObject(typeof(ReservationStatusConsts), pFilterData.ReservationStatusID);
					SQL += " AND R.ReservationStatusID=" + status.ToString("d");
				}

				// A positive AccountID filters on the paying account and -2 keeps rows without
				// one. Any other value adds no filter.
				if (pFilterData.AccountID > 0)
				{
					SQL += " AND R.Other_AccountID=" + pFilterData.AccountID.ToString();
				}
				else if (pFilterData.AccountID == -2)
				{
					SQL += " AND R.Other_AccountID IS NULL";
				}

				// The web number LIKE is always tried. Text queries add contact name and account
				// name matches, while positive numbers add exact matches on ID, adults, children
				// total or accommodation total.
				if (!string.IsNullOrEmpty(pFilterData.SearchQuery))
				{
					SQL += " AND ((R.WebResNumber LIKE @SearchValue)";

					if (searchDigit < 0)
					{
						SQL = SQL + " OR (R.ContactID IN ( SELECT ContactID FROM #Temp (nolock) WHERE Name  LIKE @SearchValue)) OR (R.Other_AccountID IN (SELECT AccountID FROM " + SdlCache.GetSharedTableName("SdAccounts") + " WITH (NOLOCK) WHERE NAME LIKE @SearchValue))";
					}
					else if (searchDigit > 0)
					{
						SQL += " OR (R.ReservationID  = @SearchInt) OR (R.Adults  = @SearchInt) OR ((R.Child1 + R.Child2 + R.Child3)  = @SearchInt) OR (R.AccomodationTotal  = @SearchInt)";
					}

					SQL += ")";
				}

				if (pFilterData.ExcludeCanceledReservations)
				{
					SQL = SQL + " AND (R.IsActive=" + DatabaseHandler.SQLBoolean(true) + ")";
				}

				SQL += " ORDER BY R.DateCreated DESC";
				if (!string.IsNullOrEmpty(pFilterData.SearchQuery) && searchDigit < 0)
				{
					SQL += " Begin Drop Table #Temp End";
				}

				using (IDatabase DB = DatabaseHandler.GetDatabaseHandler())
				{
					DB.CreateCommand(SQL);
					DB.AddParameter("@StartDate", DbType.DateTime, pFilterData.StartDate.Date, ParameterDirection.Input);
					// Moves the end to the last second of the end day, so an end date at any time
					// of day still makes the inclusive comparison cover that whole day.
					DB.AddParameter("@EndDate", DbType.DateTime, (pFilterData.EndDate.Date.AddDays(1)).AddSeconds(-1), ParameterDirection.Input);
					// Every parameter is bound even when the built SQL does not reference it.
					DB.AddParameter("@SearchInt", DbType.Int32, searchDigit, ParameterDirection.Input);
					// The query is wrapped in % so LIKE matches anywhere, and any % or _ typed by
					// the user also acts as a wildcard.
					DB.AddParameter("@SearchValue", DbType.String, "%" + pFilterData.SearchQuery + "%", ParameterDirection.Input);
					DB.AddParameter("@DepositDate", DbType.DateTime, Methods.GetCurrentDate().Date, ParameterDirection.Input);

					using (DbDataReader SQLdta = await DB.ExecuteReader())
					{
						while (await SQLdta.ReadAsync())
						{
							ReservationManagementStruct res = new ReservationManagementStruct();
							res.ReservationID = await DB.SQLGetId(SQLdta, 0);
							res.WebNo = await DB.SQLGetString(SQLdta, 1);
							DateTime tmpDate = await DB.SQLGetDateTime(SQLdta, 2);
							res.Arrive = tmpDate;
							tmpDate = await DB.SQLGetDateTime(SQLdta, 3);
							res.Depart = tmpDate;
							tmpDate = await DB.SQLGetDateTime(SQLdta, 4);
							res.DateCreated = tmpDate;
							// Days are counted between calendar dates, so past arrivals are
							// clamped to 0 rather than going negative.
							res.DaysToArrival = (res.Arrive.Date - Methods.GetCurrentDate().Date).Days ;
							if (res.DaysToArrival < 0)
							{
								res.DaysToArrival = 0;
							}

							res.Guest = await DB.SQLGetString(SQLdta, 5);
							res.BookedBy = await DB.SQLGetString(SQLdta, 6);
							res.ChannelID = await DB.SQLGetId(SQLdta, 7);
							res.Adults = SQLdta.GetInt16(8);
							res.Children = SQLdta.GetInt16(9);
							statusid = await DB.SQLGetId(SQLdta, 11);
							res.ReservationStatusID = statusid;
							res.DepositRequired = await DB.SQLGetDecimal(SQLdta, 12);
							res.DepositPaid = await DB.SQLGetDecimal(SQLdta, 13);
							bool tmpBoolean = await DB.SQLGetBoolean(SQLdta, 14);
							res.HasVirtualCardPayment = tmpBoolean;
							res.VirtualCC_CardNumber = await DB.SQLGetString(SQLdta, 15);
							tmpDate = await DB.SQLGetDateTime(SQLdta, 16);
							res.DepositDate = tmpDate;
							tmpBoolean = await DB.SQLGetBoolean(SQLdta, 17);
							res.DepositOverdue = tmpBoolean;
							tmpBoolean = await DB.SQLGetBoolean(SQLdta, 18);
							res.DepositInvoiceSent = tmpBoolean;
							tmpBoolean = await DB.SQLGetBoolean(SQLdta, 19);
							res.ConfirmationSent = tmpBoolean;
							tmpBoolean = await DB.SQLGetBoolean(SQLdta, 20);
							res.eGuestSent = tmpBoolean;
							tmpBoolean = await DB.SQLGetBoolean(SQLdta, 21);
							res.AutoCancelWarningSent = tmpBoolean;
							tmpBoolean = await DB.SQLGetBoolean(SQLdta, 22);
							res.eGuestRecieved = tmpBoolean;
							res.GroupReservationID = await DB.SQLGetId(SQLdta, 23);

							// When either balance column is NULL, the total comes from
							// CalcReservationBalance, a synchronous call made per row. Otherwise
							// it is the sum of the two columns, e.g. guest 120.00 plus company
							// 80.00 gives 200.00.
							if (await SQLdta.IsDBNullAsync(24) || await SQLdta.IsDBNullAsync(25))
							{
								res.Total = SdhTransaction.CalcReservationBalance(res.ReservationID);
							}
							else
							{
								decimal balanceGuest = SQLdta.GetDecimal(24);
								decimal balanceCompany = SQLdta.GetDecimal(25);
								res.Total = balanceGuest + balanceCompany;
							}
							tmpBoolean = await DB.SQLGetBoolean(SQLdta, 26);
							res.IsCancelled = tmpBoolean;

							res.VirtualCC_MaxAmount = await DB.SQLGetDecimal(SQLdta, 27);
							res.VirtualCC_ChargedAmount = await DB.SQLGetDecimal(SQLdta, 28);
							// Column 29 holds VCCSeriesCode, and CardType is read from column 47,
							// out of sequence.
							res.VirtualCC_CVV = await DB.SQLGetString(SQLdta, 29);
							res.CardType = await DB.SQLGetString(SQLdta, 47);
							res.GuestEmail = await DB.SQLGetString(SQLdta, 30);
							res.ContactID = await DB.SQLGetId(SQLdta, 31);
							res.PayByAccID = await DB.SQLGetId(SQLdta, 32);
							res.BookedByAccID = await DB.SQLGetId(SQLdta, 33);
							// Only a value of exactly four characters is split: the first two
							// become the month and the last two the year. Any other length leaves
							// both empty.
							string VCDate = await DB.SQLGetString(SQLdta, 34);
							res.VirtualCC_ExpireMonth = "";
							res.VirtualCC_ExpireYear = "";
							if (!string.IsNullOrEmpty(VCDate) && VCDate.Length == 4)
							{
								res.VirtualCC_ExpireMonth = VCDate.Substring(0, 2);
								res.VirtualCC_ExpireYear = VCDate.Substring(2);
							}

							tmpDate = await DB.SQLGetDateTime(SQLdta, 35);
							res.VirtualCC_ChargeStartDate = tmpDate;
							tmpDate = await DB.SQLGetDateTime(SQLdta, 36);
							res.VirtualCC_ChargeEndDate = tmpDate;
							// A countdown is computed only when the venue enables auto-cancel,
							// column 48 is non-NULL (the SQL nulls it unless IsAutoCancel is set)
							// and the status is 0. Every other row gets -1.
							tmpBoolean = SdlCache.ActiveVenue.AutoCancelReservations;
							if (tmpBoolean)
							{
								tmpBoolean = !await SQLdta.IsDBNullAsync(48);
							}

							if (tmpBoolean && res.ReservationStatusID == 0)
							{
								// Loads the auto-cancel settings through the same handle while the
								// reader is still open, once for each qualifying row.
								AutoCancelReservationsModel auto = await AutoCancelReservations.Load(DB);
								tmpDate = await DB.SQLGetDateTime(SQLdta, 48);
								DateTime staticDate = tmpDate.Date;
								if (auto.ByCreatedDate)
								{
									res.AutoCancelDaysRemaining = (staticDate - Methods.GetCurrentDate().Date).Days;
								}
								else
								{
									res.AutoCancelDaysRemaining = (staticDate - Methods.GetCurrentDate().Date).Days;
								}

								// Dates already past clamp to 0. Example: a cancel date three days
								// ahead gives 3, and one two days ago gives 0.
								if (res.AutoCancelDaysRemaining < 0)
								{
									res.AutoCancelDaysRemaining = 0;
								}
							}
							else
							{
								res.AutoCancelDaysRemaining = -1;
							}

							res.CorrespondenceSentTotal = await DB.SQLGetId(SQLdta, 37);
							// For 24-hour bookings the length is the whole-day span as text;
							// arrival and departure exactly three days apart give "3". Otherwise
							// it comes from the StartTime and EndTime strings.
							if (await DB.SQLGetBoolean(SQLdta, 38))
							{
								res.ReservationLength = (res.Depart - res.Arrive).TotalDays.ToString();
							}
							else
							{
								string startTime = "";
								string endTime = "";
								if (!await SQLdta.IsDBNullAsync(39))
								{
									startTime = await DB.SQLGetString(SQLdta, 39);
								}

								if (!await SQLdta.IsDBNullAsync(40))
								{
									endTime = await DB.SQLGetString(SQLdta, 40);
								}

								// With start "09:00" and end "11:30" the difference is 02:30,
								// formatted as "02H 30M". If either time is missing,
								// ReservationLength is left unset. An unparseable time throws, and
								// the outer catch handles it.
								if (!string.IsNullOrEmpty(startTime) && !string.IsNullOrEmpty(endTime))
								{
									TimeSpan startTimeSpan = TimeSpan.Parse(endTime);

									TimeSpan timediff = startTimeSpan.Subtract(TimeSpan.Parse(startTime));
									string hours = timediff.ToString(@"hh\:mm").Replace(":", "H ");
									res.ReservationLength = hours + "M";
								}
							}

							res.Pax = res.Adults + res.Children;
							System.Data.SqlTypes.SqlDateTime minSQlDateTime;
							// Each sent date is read only when its flag is set. Otherwise the
							// field gets SqlDateTime.MinValue, the earliest value a SQL Server
							// datetime column accepts.
							if (res.DepositInvoiceSent)
							{
								tmpDate = await DB.SQLGetDateTime(SQLdta, 41);
							}
							else
							{
								minSQlDateTime = System.Data.SqlTypes.SqlDateTime.MinValue;
								tmpDate = minSQlDateTime.Value;
							}

							res.DepositInvoiceSentDate = tmpDate;
							if (res.ConfirmationSent)
							{
								tmpDate = await DB.SQLGetDateTime(SQLdta, 42);
							}
							else
							{
								minSQlDateTime = System.Data.SqlTypes.SqlDateTime.MinValue;
								tmpDate = minSQlDateTime.Value;
							}

							res.ConfirmationSentDate = tmpDate;
							if (res.eGuestSent)
							{
								tmpDate = await DB.SQLGetDateTime(SQLdta, 43);
							}
							else
							{
								minSQlDateTime = System.Data.SqlTypes.SqlDateTime.MinValue;
								tmpDate = minSQlDateTime.Value;
							}

							res.EGuestSentDate = tmpDate;
							if (res.eGuestRecieved)
							{
								tmpDate = await DB.SQLGetDateTime(SQLdta, 44);
							}
							else
							{
								minSQlDateTime = System.Data.SqlTypes.SqlDateTime.MinValue;
								tmpDate = minSQlDateTime.Value;
							}

							res.EGuestReceivedDate = tmpDate;
							tmpDate = await DB.SQLGetDateTime(SQLdta, 45);
							res.PreCheckInSentDate = tmpDate;
							tmpDate = await DB.SQLGetDateTime(SQLdta, 46);
							res.PreCheckInReceiveDate = tmpDate;
							// Column 48 is read here for every row, whatever the auto-cancel
							// outcome above.
							tmpDate = await DB.SQLGetDateTime(SQLdta, 48);
							res.AutoCancelDate = tmpDate;
							resers.Add(res);
							res = new ReservationManagementStruct();
						}
					}
				}
			}
			catch (Exception ex)
			{
				CustomLogger.CreateLog(SdlCache.ActiveVenue.VenueID, LordaliaLogType.SdhGenError, string.Empty, ex);
				throw new Exception("Could not get the reservation status", ex);
			}

			return resers;
		}

		/// <summary>
		/// Looks up the first row with this web number in the active venue. A null number is sent
		/// as an empty string, and no matching row returns false.
		/// </summary>
		public static async Task<bool> CheckCCReported(string pWebresNumber)
		{
			try
			{
				string SQL = "SELECT CCReported FROM SdReservations WITH (NOLOCK) WHERE WebResNumber = " +
							 "@WebResNumber" + " AND VenueID = " + SdlCache.ActiveVenue.VenueID.ToString();

				using (IDatabase DB = DatabaseHandler.GetDatabaseHandler())
				{
					DB.CreateCommand(SQL);
					DB.AddParameter("@WebResNumber", DbType.String, pWebresNumber ?? string.Empty, ParameterDirection.Input);
					using (DbDataReader SQLdta = await DB.ExecuteReader())
					{
						if (await SQLdta.ReadAsync())
						{
							return await DB.SQLGetBoolean(SQLdta, 0);
						}
					}
				}
			}
			catch (Exception ex)
			{
				CustomLogger.CreateLog(SdlCache.ActiveVenue.VenueID, LordaliaLogType.SdhGenError, string.Empty, ex);
				throw new Exception("Could not get the reservation status", ex);
			}

			return false;
		}

		/// <summary>
		/// Returns what DBUtils.Exists reports for SdTransactions under this clause: non-cancelled
		/// transactions on the venue account for the reservation, with HAVING requiring a non-zero
		/// sum. Example: +100 and -100 sum to 0 and fail the HAVING.
		/// </summary>
		public static async Task<bool> CheckRefund(int pResID)
		{
			string where = " INNER JOIN SdReservations AS SdReservations ON SdReservations.ReservationID=SdTransactions.ReservationID WHERE SdTransactions.Cancel_TransactionID IS NULL AND SdTransactions.AccountID=" + SdlCache.ActiveVenue.AccountID.ToString() + " AND SdTransactions.ReservationID=" + pResID.ToString() + " HAVING SUM(SdTransactions.Amount) <> 0";
			return await DBUtils.Exists("SdTransactions", where);
		}

		/// <summary>
		/// The handle is created and disposed only when the caller passes none, so a caller's
		/// handle and transaction stay open. A missing row or NULL date returns the current date,
		/// and failures are rethrown wrapped without logging.
		/// </summary>
		public static async Task<DateTime> GetDepartureDate(int pResID, IDatabase DB = null, DbTransaction pDBTran = null)
		{
			bool doDispose = (DB == null);
			try
			{
				string SQL = "SELECT DateDepart FROM SdReservations WITH (NOLOCK) WHERE ReservationID=" + pResID.ToString();
				if (doDispose)
				{
					DB = DatabaseHandler.GetDatabaseHandler();
				}

				DB.CreateCommand(SQL, pDBTran);
				using (DbDataReader SQLdta = await DB.ExecuteReader())
				{
					if (await SQLdta.ReadAsync())
					{
						return await SQLdta.IsDBNullAsync(0) ? Methods.GetCurrentDate() : SQLdta.GetDateTime(0);
					}
				}
			}
			catch (Exception ex)
			{
				throw new Exception("Could not get the reservation Departure Date", ex);
			}
			finally
			{
				if (doDispose)
				{
					DB?.Dispose();
				}
			}

			return Methods.GetCurrentDate();
		}

		/// <summary>
		/// A reservation counts as cancelled when CancelReason or Cancel_UserID is set. A missing
		/// row returns false, and handle ownership follows GetDepartureDate.
		/// </summary>
		public static async Task<bool> IsCancelled(int pResID, IDatabase DB = null, DbTransaction pDBTran = null)
		{
			bool doDispose = (DB == null);
			try
			{
				string SQL = "SELECT CAST(CASE WHEN (CancelReason IS NULL AND Cancel_UserID IS NULL) THEN " + DatabaseHandler.SQLBoolean(false) + " ELSE " + DatabaseHandler.SQLBoolean(true) + " END AS BIT) AS IsCancelled FROM SdReservations WITH (NOLOCK) WHERE ReservationID=" + pResID.ToString();
				if (doDispose)
				{
					DB = DatabaseHandler.GetDatabaseHandler();
				}

				DB.CreateCommand(SQL, pDBTran);
				using (DbDataReader SQLdta = await DB.ExecuteReader())
				{
					if (await SQLdta.ReadAsync())
					{
						return await DB.SQLGetBoolean(SQLdta, 0);
					}
				}
			}
			catch (Exception ex)
			{
				throw new Exception("Could not get the reservation cancel status", ex);
			}
			finally
			{
				if (doDispose)
				{
					DB?.Dispose();
				}
			}

			return false;
		}

		/// <summary>
		/// Synchronously finds an active, non-no-show stay covering pDate, chosen by reservation ID
		/// when positive and otherwise by product. Arrival must be on or before the date and
		/// departure after it: a stay from day 1 to day 4 matches day 3 but not day 4. Only the
		/// first row is read. When nothing is found, both outputs hold the current date and the
		/// result is false.
		/// </summary>
		public static bool GetArrivalDepartureDate(int pProductID, DateTime pDate, int pResID, out DateTime pArrivalDate, out DateTime pDepartureDate, IDatabase DB = null, DbTransaction pDBTran = null)
		{
			bool found = false;
			bool doDispose = (DB == null);
			pArrivalDate = Methods.GetCurrentDate();
			pDepartureDate = Methods.GetCurrentDate();

			try
			{
				if (doDispose)
				{
					DB = DatabaseHandler.GetDatabaseHandler();
				}

				string SQL = "SELECT DateArrival,DateDepart FROM SdReservations WITH (NOLOCK) WHERE ";

				if (pResID > 0)
				{
					SQL += " ReservationID =" + pResID.ToString();
				}
				else
				{
					SQL += " ProductID=" + pProductID.ToString();
				}

				SQL += " AND DateDepart>@DateDepart AND DateArrival<=@DateArrival AND IsActive=" + DatabaseHandler.SQLBoolean(true) + " AND NoShow=" + DatabaseHandler.SQLBoolean(false);

				DB.CreateCommand(SQL, pDBTran);
				DB.AddParameter("@DateDepart", DbType.DateTime, pDate.Date, ParameterDirection.Input);
				DB.AddParameter("@DateArrival", DbType.DateTime, pDate.Date, ParameterDirection.Input);
				// .Result blocks the calling thread, and a failed query surfaces as an
				// AggregateException, which the catch wraps.
				using (DbDataReader SQLdta = DB.ExecuteReader().Result)
				{
					if (SQLdta.Read())
					{
						pArrivalDate = SQLdta.IsDBNull(0) ? Methods.GetCurrentDate() : SQLdta.GetDateTime(0);
						pDepartureDate = SQLdta.IsDBNull(1) ? Methods.GetCurrentDate() : SQLdta.GetDateTime(1);
						found = true;
					}
				}
			}
			catch (Exception ex)
			{
				throw new Exception("Could not get the reservation date", (ex));
			}
			finally
			{
				if (doDispose && DB != null)
				{
					DB.Dispose();
				}
			}

			return found;
		}
	}
}
