/*
 * Reads, writes and queries reservations in SdReservations. The column table mResColumns drives
 * both directions: getQueryString builds the select list from it, doLoad copies each row into a
 * model by column position, and doSave builds its INSERT or UPDATE from the same names, so that
 * list's order and names tie the three together. Around these sit availability checks, status
 * changes and room moves, deposit and refund figures, report lists, invoicing of past transactions
 * and reporting to the BookingCom channel. Synchronous public wrappers block on private async
 * bodies and hand results back through ref parameters.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using DatabaseHandlers;
using Infrastructure.Common.Utilities;
using Wrapper;
using System.Data.Common;
using System.Threading.Tasks;
using DatabaseHandlers.DatabaseInterface;
using Infrastructure.Common.Enums;
using Infrastructure.Common.Models;
using Infrastructure.Common.Structs;

namespace BelraBex
{
    /// <summary>
    /// Members of SdhReservation that the program uses and none of its other pieces holds.
    /// </summary>
    public partial class SdhReservation
    {
        /// <summary>
        /// Loads the reservations that pSQL selects, with the parameters pParams.
        /// </summary>
        private static async Task<List<SdhReservationModel>> doLoad(string pSQL, List<DBParam> pParams, IDatabase DB = null, DbTransaction pDBTran = null)
        {
            List<SdhReservationModel> lList = new List<SdhReservationModel>();
            // A handler is created here only when the caller gave none, and the finally block
            // disposes only that one, so a caller's handler stays open for further use in its
            // transaction.
            IDatabase lDB = DB ?? DatabaseHandler.GetDatabaseHandler();
            try
            {
                // pSQL must list the columns in the order of mResColumns, as the selectQueryString
                // overloads do, because the loop below reads each value by its index.
                lDB.CreateCommand(pSQL, pDBTran);
                // A null parameter list is treated as empty.
                foreach (DBParam lParam in pParams ?? new List<DBParam>()) lDB.AddParameter(lParam.Name, lParam.DBType, lParam.Value);
                using (DbDataReader SQLdta = await lDB.ExecuteReader(true))
                {
                    while (await SQLdta.ReadAsync())
                    {
                        SdhReservationModel lRes = new SdhReservationModel();
                        // Column i of the row goes to the setter of mResColumns[i]. A query with
                        // fewer columns makes GetValue throw, and one in a different order fills
                        // the wrong properties.
                        for (int i = 0; i < mResColumns.Count; i++) mResColumns[i].Set(lRes, SQLdta.GetValue(i));
                        lList.Add(lRes);
                    }
                }
                // Contacts are read in a second pass, after the main reader has been disposed,
                // reusing the same handler and transaction.
                foreach (SdhReservationModel lRes in lList)
                {
                    lRes.Contacts = new List<SdlContactModel>();
                    // One query per loaded reservation; when pDBTran is given it runs in the same
                    // transaction as the main read.
                    lDB.CreateCommand("SELECT ContactID FROM SxReservationContacts WITH (NOLOCK) WHERE ReservationID=" + lRes.ReservationID + " ORDER BY ContactID", pDBTran);
                    // The guest of the reservation first, then the others linked to it.
                    List<int> lIDs = lRes.ContactID > 0 ? new List<int> { lRes.ContactID } : new List<int>();
                    using (DbDataReader SQLdta = await lDB.ExecuteReader(true))
                    {
                        while (await SQLdta.ReadAsync())
                        {
                            int lID = await lDB.SQLGetId(SQLdta, 0);
                            // The guest's own ContactID is already first in the list, so this
                            // check stops it appearing twice when it is also linked in
                            // SxReservationContacts.
                            if (!lIDs.Contains(lID)) lIDs.Add(lID);
                        }
                    }
                    // Each contact model gets only its ID and the reservation's venue; no contact
                    // details are loaded here.
                    foreach (int lID in lIDs) lRes.Contacts.Add(new SdlContactModel(lRes.VenueID) { ContactID = lID });
                    // OriginalClass is set from Clone only after Contacts is filled, so it is
                    // taken from the fully loaded model.
                    lRes.Saved = true;
                    lRes.OriginalClass = lRes.Clone();
                }
            }
            finally
            {
                if (DB == null) lDB.Dispose();
            }
            return lList;
        }

        /// <summary>
        /// Saves pModel; with pDoGroupFolioSave the group folio is saved too, with pSkipActivityLog nothing is logged.
        /// </summary>
        private static async Task<SdhReservationModel> doSave(SdhReservationModel pModel, int pActiveUserID, bool pSkipActivityLog, bool pDoGroupFolioSave, IDatabase DB = null, DbTransaction pDBTran = null)
        {
            // A ReservationID of zero or less means a new reservation. It takes the next ID from
            // SdhTransaction.nextID on the caller's handler and transaction, and gets the current
            // date and the active venue when those are unset.
            bool lIsNew = pModel.ReservationID <= 0;
            if (lIsNew)
            {
                pModel.ReservationID = await SdhTransaction.nextID("SdReservations", DB, pDBTran);
                // A DateCreated on or before the floor checked here counts as unset, which covers
                // the DateTime default.
                if (pModel.DateCreated <= new DateTime(1900, 1, 1)) pModel.DateCreated = Methods.GetCurrentDate();
                if (pModel.VenueID <= 0 && SdlCache.ActiveVenue != null) pModel.VenueID = SdlCache.ActiveVenue.VenueID;
            }
            // A group folio saved with its members is the master of its own group.
            if (pDoGroupFolioSave && pModel.GroupReservationFolio <= 0) pModel.GroupReservationFolio = pModel.ReservationID;
            // As in doLoad, a handler made here is disposed in finally, and a caller's handler is
            // left open.
            IDatabase lDB = DB ?? DatabaseHandler.GetDatabaseHandler();
            try
            {
                // ReservationID is left out of the generated list because the INSERT names it
                // separately and the UPDATE uses it only in the WHERE clause. Every other column
                // of mResColumns is written, including those the caller did not change.
                List<SdhColumn<SdhReservationModel>> lWrite = mResColumns.FindAll(C => C.Name != "ReservationID");
                // UserID is set only by the UPDATE, so an INSERT records no user. Parameter names
                // are '@' plus the column name, matching the AddParameter loop below.
                lDB.CreateCommand(lIsNew
                    ? "INSERT INTO SdReservations (ReservationID," + string.Join(",", lWrite.ConvertAll(C => C.Name)) + ") VALUES (@ReservationID," + string.Join(",", lWrite.ConvertAll(C => "@" + C.Name)) + ")"
                    : "UPDATE SdReservations SET " + string.Join(",", lWrite.ConvertAll(C => C.Name + "=@" + C.Name)) + ",UserID=@UserID WHERE ReservationID=@ReservationID", pDBTran);
                lDB.AddParameter("@ReservationID", DbType.Int32, pModel.ReservationID);
                // A null from a getter is sent as DBNull, so a null property clears its column.
                foreach (var lColumn in lWrite) lDB.AddParameter("@" + lColumn.Name, lColumn.Type, lColumn.Get(pModel) ?? DBNull.Value);
                if (!lIsNew) lDB.AddParameter("@UserID", DbType.Int32, SdhTransaction.dbID(pActiveUserID));
                // Saved is true only when the statement touched a row. An UPDATE on an ID that is
                // not in the table leaves it false, and the contact-link and OriginalClass steps
                // are then skipped.
                pModel.Saved = await lDB.ExecuteNonQuery() > 0;
                // The main guest is also linked in SxReservationContacts, and only once; the
                // Exists check stops a second save from adding a duplicate link.
                if (pModel.Saved && pModel.ContactID > 0 && !await DBUtils.Exists("SxReservationContacts", " WHERE ReservationID=" + pModel.ReservationID + " AND ContactID=" + pModel.ContactID, lDB, pDBTran))
                {
                    await SdhQuery.Execute("INSERT INTO SxReservationContacts (ReservationID,ContactID) VALUES (" + pModel.ReservationID + "," + pModel.ContactID + ")", lDB, pDBTran);
                }
            }
            finally
            {
                if (DB == null) lDB.Dispose();
            }
            // OriginalClass is refreshed after the handler is released, and only for a successful
            // save, so it reflects what was written.
            if (pModel.Saved) pModel.OriginalClass = pModel.Clone();
            return pModel;
        }

        /// <summary>
        /// The query that selects the reservation with the web identifier pWebGUID.
        /// </summary>
        private static string selectQueryString(Guid pWebGUID)
        {
            // The Guid's ToString form is quoted and compared with WebGUID; the result feeds
            // doLoad like the other overloads.
            return getQueryString() + "WHERE SdReservations.WebGUID='" + pWebGUID.ToString() + "'";
        }

        /// <summary>
        /// The query that selects the reservation pResID.
        /// </summary>
        private static string selectQueryString(int pResID)
        {
            return getQueryString() + "WHERE SdReservations.ReservationID=" + pResID;
        }

        /// <summary>
        /// The query that selects the reservations pResIDs.
        /// </summary>
        private static string selectQueryString(List<int> pResIDs)
        {
            // Rows come back ordered by ReservationID, not in the order of pResIDs; for example,
            // IDs 9,4 give row 4 and then row 9.
            return getQueryString() + "WHERE SdReservations.ReservationID IN (" + string.Join(",", pResIDs) + ") ORDER BY SdReservations.ReservationID";
        }

        /// <summary>
        /// The select list and joins of a reservation query, ending where a WHERE clause follows.
        /// </summary>
        private static string getQueryString()
        {
            // The trailing space lets a WHERE clause be appended directly, and the table prefix on
            // each column keeps names unambiguous if other tables are joined.
            return "SELECT " + string.Join(",", mResColumns.ConvertAll(C => "SdReservations." + C.Name)) + " FROM SdReservations WITH (NOLOCK) ";
        }

        /// <summary>
        /// pText with its commas taken out.
        /// </summary>
        private static string getNoCommaString(string pText)
        {
            // A null pText gives an empty string; for example, '1,250.00' becomes '1250.00'.
            return (pText ?? "").Replace(",", "");
        }

        /// <summary>
        /// The amount on which the deposit of the reservation pResID is worked out, accommodation only or all charges, less commission or not, with the date of its first accommodation entry.
        /// </summary>
        private static async Task<(decimal Amount, DateTime FirstAccomDateCreated)> CalculateDepositAmount1(int pResID, bool pAccomOnly, bool pInclCommission)
        {
            // The charges of the reservation (accommodation only if pAccomOnly), less the commission
            // booked on them unless pInclCommission.
            using (IDatabase DB = DatabaseHandler.GetDatabaseHandler())
            {
                // Column 0 sums Amount over uncancelled rows that are not payments. With
                // pInclCommission only rows without an expense type count; without it, commission
                // expense rows are added in too. pAccomOnly keeps accommodation rows plus any
                // expense row. Column 1 is the earliest creation date of an uncancelled
                // accommodation charge, whatever the two flags are.
                DB.CreateCommand("SELECT ISNULL(SUM(T.Amount),0),(SELECT MIN(A.DateCreated) FROM SdTransactions A WITH (NOLOCK) WHERE A.ReservationID=@ResID AND A.Cancel_TransactionID IS NULL AND A.ProductTypeType=" + (int)ProductTypeTypes.Accommodation + " AND A.PaymentTypeID IS NULL AND A.ExpenseTypeID IS NULL) " +
                    "FROM SdTransactions T WITH (NOLOCK) WHERE T.ReservationID=@ResID AND T.Cancel_TransactionID IS NULL AND T.PaymentTypeID IS NULL AND " +
                    (pInclCommission ? "T.ExpenseTypeID IS NULL" : "(T.ExpenseTypeID IS NULL OR T.ExpenseTypeID=" + (int)eExpenseType.Comm + ")") +
                    (pAccomOnly ? " AND (T.ProductTypeType=" + (int)ProductTypeTypes.Accommodation + " OR T.ExpenseTypeID IS NOT NULL)" : ""));
                DB.AddParameter("@ResID", DbType.Int32, pResID);
                using (DbDataReader SQLdta = await DB.ExecuteReader(true))
                {
                    // An aggregate without GROUP BY always returns one row, so the result of
                    // ReadAsync is not checked; ISNULL around SUM gives 0 when nothing matches.
                    await SQLdta.ReadAsync();
                    // With no accommodation charge, the date falls back to the current date.
                    DateTime lFirst = await SQLdta.IsDBNullAsync(1) ? Methods.GetCurrentDate() : await DB.SQLGetDateTime(SQLdta, 1);
                    return (await DB.SQLGetDecimal(SQLdta, 0), lFirst);
                }
            }
        }

        /// <summary>
        /// Whether the change pReportType of pRes may be reported to Booking.com.
        /// </summary>
        private static async Task<bool> CanReportToBookingCom(SdhReservationModel pRes, BookingComReportType pReportType, DateTime pDepartureDateBeforeModification)
        {
            // Only a reservation that came from Booking.com, under its number there, is reported; a
            // modification only when the stay was shortened.
            if (pRes == null || pRes.ReservationID <= 0) return false;
            // The channel and web number are read from the stored row, not from pRes, so the
            // database decides.
            using (IDatabase DB = DatabaseHandler.GetDatabaseHandler())
            {
                DB.CreateCommand("SELECT ChannelID,WebResNumber FROM SdReservations WITH (NOLOCK) WHERE ReservationID=" + pRes.ReservationID);
                using (DbDataReader SQLdta = await DB.ExecuteReader(true))
                {
                    if (!await SQLdta.ReadAsync()) return false;
                    // The reservation must carry the BookingCom channel and a non-empty
                    // WebResNumber.
                    if (await DB.SQLGetId(SQLdta, 0) != (int)Channels.BookingCom || string.IsNullOrEmpty(await DB.SQLGetString(SQLdta, 1))) return false;
                }
            }
            // Every report type other than Modified passes. Modified passes only when no earlier
            // departure was given or the stay now ends sooner: a departure moved from day 10 to
            // day 8 is reported, one moved from day 10 to day 12 is not. Only dates are compared,
            // so a time change within the same day is not reported.
            return pReportType != BookingComReportType.Modified || pDepartureDateBeforeModification == default(DateTime) || pRes.DateDeparture.Date < pDepartureDateBeforeModification.Date;
        }

        /// <summary>
        /// Reports the change pReportType of pRes to Booking.com.
        /// </summary>
        private static async Task ReportToBookingCom(SdhReservationModel pRes, BookingComReportType pReportType, bool checkCanReport = true, DateTime pDepartureDateBeforeModification = default(DateTime))
        {
            // With checkCanReport false the rules above are skipped and the report is always sent.
            if (checkCanReport && !await CanReportToBookingCom(pRes, pReportType, pDepartureDateBeforeModification)) return;
            string lWebResNumber;
            // The web number is read again from the stored row, even when CanReportToBookingCom
            // has already read it.
            lWebResNumber = DBUtils.SQLObjectGetString(await SdhQuery.Scalar("SELECT WebResNumber FROM SdReservations WITH (NOLOCK) WHERE ReservationID=" + pRes.ReservationID));
            // The endpoint is the report type's enum name appended to /BookingCom/Report on the
            // PMS2WEB API; for example, Modified posts to /BookingCom/ReportModified.
            await new CommunicationWrapper(APIs.PMS2WEB).PostAsync<object>("/BookingCom/Report" + pReportType.ToString(), new
            {
                VenueID = pRes.VenueID, pRes.ReservationID, WebResNumber = lWebResNumber, pRes.DateArrival, pRes.DateDeparture, DepartureBeforeModification = pDepartureDateBeforeModification
            });
            // CCReported is set only after the post has completed; if PostAsync throws, the flag
            // stays as it was.
            await SdhQuery.Execute("UPDATE SdReservations SET CCReported=" + DatabaseHandler.SQLBoolean(true) + " WHERE ReservationID=" + pRes.ReservationID);
        }

        /// <summary>
        /// Runs the checks that a reservation must pass before it is saved.
        /// </summary>
        private static async Task<ResponseStruct> DoAllChecks(SdhReservationModel pRes)
        {
            // A departure before the arrival is always refused, and a departure on the same day is
            // refused too unless the booking is a 24-hour one or a conference. Only dates are
            // compared, so times within one day make no difference.
            if (pRes.DateDeparture.Date < pRes.DateArrival.Date || (!pRes.Is24Hours && !pRes.IsConference && pRes.DateDeparture.Date == pRes.DateArrival.Date))
                return new ResponseStruct { Result = false, CaptionText = "Reservation", MessageText = "The departure date must be after the arrival date." };
            // Availability is checked only for an active reservation that has a room, and its own
            // ReservationID is excluded so that a saved reservation does not clash with itself.
            if (pRes.ProductID > 0 && pRes.IsActive && !await isAvailable(pRes.DateArrival, pRes.DateDeparture, pRes.ProductID, pRes.ReservationID))
                return new ResponseStruct { Result = false, CaptionText = "Reservation", MessageText = "The room " + SdhProduct.GetProductName(pRes.ProductID) + " is not available for these dates." };
            // On success ID carries the ReservationID, which is zero or less for an unsaved
            // reservation.
            return new ResponseStruct { Result = true, ID = pRes.ReservationID, CaptionText = "", MessageText = "" };
        }

        /// <summary>
        /// The activity log lines that describe the changes from pOld to pNew.
        /// </summary>
        private static async Task<List<string>> GetActivityLogs(SdhReservationModel pOld, SdhReservationModel pNew)
        {
            List<string> lLogs = new List<string>();
            // A null or unsaved old state gives a single creation line and no comparisons.
            if (pOld == null || pOld.ReservationID <= 0)
            {
                lLogs.Add("Reservation " + pNew.ReservationID + " created");
                return lLogs;
            }
            // Any change, including a time change within a day, adds this line, although it prints
            // dates only.
            if (pOld.DateArrival != pNew.DateArrival || pOld.DateDeparture != pNew.DateDeparture)
                lLogs.Add("Dates changed from " + pOld.DateArrival.ToString("yyyy-MM-dd") + " - " + pOld.DateDeparture.ToString("yyyy-MM-dd") + " to " + pNew.DateArrival.ToString("yyyy-MM-dd") + " - " + pNew.DateDeparture.ToString("yyyy-MM-dd"));
            // Room names come from SdhProduct.GetProductName; the status, rate and contact lines
            // below print raw IDs.
            if (pOld.ProductID != pNew.ProductID)
                lLogs.Add("Moved from " + SdhProduct.GetProductName(pOld.ProductID) + " to " + SdhProduct.GetProductName(pNew.ProductID));
            if (pOld.ReservationStatusID != pNew.ReservationStatusID)
                lLogs.Add("Status changed from " + pOld.ReservationStatusID + " to " + pNew.ReservationStatusID);
            // Guests print as adults/children, with the three child counts added: 2 adults and
            // children 1, 1 and 0 give '2/2'.
            if (pOld.Adults != pNew.Adults || pOld.Child1 != pNew.Child1 || pOld.Child2 != pNew.Child2 || pOld.Child3 != pNew.Child3)
                lLogs.Add("Guests changed from " + pOld.Adults + "/" + (pOld.Child1 + pOld.Child2 + pOld.Child3) + " to " + pNew.Adults + "/" + (pNew.Child1 + pNew.Child2 + pNew.Child3));
            if (pOld.RateNameID != pNew.RateNameID) lLogs.Add("Rate changed from " + pOld.RateNameID + " to " + pNew.RateNameID);
            if (pOld.ContactID != pNew.ContactID) lLogs.Add("Guest changed from contact " + pOld.ContactID + " to " + pNew.ContactID);
            if (pOld.AgentID != pNew.AgentID || pOld.OtherAccID != pNew.OtherAccID) lLogs.Add("Accounts changed");
            // Null and empty remarks count as equal, so a change from null to empty logs nothing;
            // the remark text itself is never logged.
            if ((pOld.Remarks ?? "") != (pNew.Remarks ?? "")) lLogs.Add("Remarks changed");
            return lLogs;
        }

        /// <summary>
        /// The deposit percentage of the account pAccountID, or of the venue.
        /// </summary>
        private static float GetDepositPerc(int pAccountID, bool pIsConference)
        {
            // An account's own deposit percentage comes first, else the venue's.
            if (pAccountID > 0)
            {
                // pIsConference picks the column, the accounts table name comes from
                // SdlCache.GetSharedTableName, and the call blocks on the async query.
                object lValue = SdhQuery.Scalar("SELECT " + (pIsConference ? "ConfDepositPercentage" : "DepositPercentage") + " FROM " + SdlCache.GetSharedTableName("SdAccounts") + " WITH (NOLOCK) WHERE AccountID=" + pAccountID).GetAwaiter().GetResult();
                // A missing account or a NULL percentage falls through to the venue's value.
                if (lValue != null && lValue != DBNull.Value) return Convert.ToSingle(lValue);
            }
            // Reads the active venue from SdlCache, which must be set whenever this line is
            // reached.
            return pIsConference ? SdlCache.ActiveVenue.ConfDepositPercentage : SdlCache.ActiveVenue.DepositPercentage;
        }

        /// <summary>
        /// Saves the deposit values of a reservation.
        /// </summary>
        private static async Task SaveDepositValues(ReservationDepositValues pValues)
        {
            // DepositPercentage is a float on the model and is passed as a double; all six deposit
            // columns are overwritten together.
            await SdhQuery.Execute("UPDATE SdReservations SET DepositDate=@DepositDate,DepositPercentage=@Perc,DepositAmount=@Amount,CustomDeposit=@Custom,DepositDateType=@DateType,DepositNoDays=@NoDays WHERE ReservationID=@ResID",
                "@DepositDate", pValues.DepositDate, "@Perc", (double)pValues.DepositPercentage, "@Amount", pValues.DepositAmount, "@Custom", pValues.CustomDeposit, "@DateType", pValues.DepositDateType, "@NoDays", pValues.DepositNoDays, "@ResID", pValues.ReservationID);
        }

        /// <summary>
        /// The contact of the reservation pResID.
        /// </summary>
        public static async Task<int> GetContactID(int pResID, IDatabase pDB = null, DbTransaction pDBTran = null)
        {
            // Runs on the caller's handler and transaction when they are given, so it sees changes
            // not yet committed in that transaction.
            return DBUtils.SQLObjectGetId(await SdhQuery.Scalar("SELECT ContactID FROM SdReservations WITH (NOLOCK) WHERE ReservationID=@ResID", pDB, pDBTran, "@ResID", pResID));
        }

        /// <summary>
        /// The guest name of the reservation pResID.
        /// </summary>
        public static async Task<string> GetGuestName(int pResID, IDatabase pDB = null, DbTransaction pDBTran = null)
        {
            // The guest's first name and surname, else the group name of the reservation.
            return DBUtils.SQLObjectGetString(await SdhQuery.Scalar("SELECT ISNULL((SELECT LTRIM(RTRIM(ISNULL(C.FirstName,'') + ' ' + ISNULL(C.LastName,''))) FROM " + SdlCache.GetSharedTableName("SdContacts") + " C WITH (NOLOCK) WHERE C.ContactID=R.ContactID),R.GroupName) FROM SdReservations R WITH (NOLOCK) WHERE R.ReservationID=@ResID", pDB, pDBTran,
                "@ResID", pResID));
        }

        /// <summary>
        /// Whether the product pProductID is free from pDateArrival to pDateDeparture.
        /// </summary>
        public static async Task<bool> IsAvailable(DateTime pDateArrival, DateTime pDateDeparture, int pProductID)
        {
            // Passing 0 as the excluded ID leaves out no reservation. A clash needs an active stay
            // that arrives before the new departure and leaves after the new arrival: stays of
            // days 1 to 3 and 3 to 5 do not clash, while 1 to 4 and 3 to 5 do. A departure that is
            // not after the arrival is treated as arrival plus one day. No-shows and temp-storage
            // stays never block.
            return await isAvailable(pDateArrival, pDateDeparture, pProductID, 0);
        }

        /// <summary>
        /// Clears the reservation service IDs of the venue's reservations, so that they are sent again.
        /// </summary>
        public static async Task ResetCRSIDs()
        {
            // No venue or date filter is applied: every row that has a CRSFolio is cleared.
            await SdhQuery.Execute("UPDATE SdReservations SET CRSFolio=NULL WHERE CRSFolio IS NOT NULL");
        }

        /// <summary>
        /// The name of the room of the reservation pReservationID.
        /// </summary>
        public static async Task<string> GetRoomName(int pReservationID)
        {
            // The inner join means a reservation with no room, or an unknown ID, gives no row.
            return DBUtils.SQLObjectGetString(await SdhQuery.Scalar("SELECT P.Name FROM SdReservations R WITH (NOLOCK) INNER JOIN SdlProducts P WITH (NOLOCK) ON P.ProductID=R.ProductID WHERE R.ReservationID=@ResID", "@ResID", pReservationID));
        }

        /// <summary>
        /// The free rooms of the room type pProductTypeID on each day from pStartDate up to pEndDate, counting only the products pProductIDs when given (a comma list).
        /// </summary>
        public static async Task<List<Infrastructure.Common.IntegrationsAPI.Models.PMSAvailability>> GetAvailability(DateTime pStartDate, DateTime pEndDate, int pProductTypeID, string pProductIDs)
        {
            List<Infrastructure.Common.IntegrationsAPI.Models.PMSAvailability> lDays = new List<Infrastructure.Common.IntegrationsAPI.Models.PMSAvailability>();
            // The product filter is a subquery used three times below. pProductIDs is split on
            // commas, empty entries are dropped and each entry is parsed with int.Parse, so ' 3,
            // 7,' becomes '3,7' and a non-numeric entry throws a FormatException.
            string lProducts = "SELECT P.ProductID FROM SdlProducts P WITH (NOLOCK) WHERE P.ProductTypeID=@TypeID AND P.IsActive=" + DatabaseHandler.SQLBoolean(true) +
                (string.IsNullOrWhiteSpace(pProductIDs) ? "" : " AND P.ProductID IN (" + string.Join(",", Array.ConvertAll(pProductIDs.Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries), S => int.Parse(S.Trim()))) + ")");
            using (IDatabase DB = DatabaseHandler.GetDatabaseHandler())
            {
                // One row per night, from pStartDate up to but not including pEndDate; the second
                // condition adds the start day even when pEndDate is not after it. Start D with
                // end D+2 gives D and D+1, and start D with end D gives D alone.
                for (DateTime lDay = pStartDate.Date; lDay < pEndDate.Date || lDay == pStartDate.Date; lDay = lDay.AddDays(1))
                {
                    // The rooms of the type, those booked that night, those out of service (status 5, still active), and the largest room's pax.
                    DB.CreateCommand("SELECT (SELECT COUNT(*) FROM (" + lProducts + ") X)," +
                        "(SELECT COUNT(DISTINCT R.ProductID) FROM SdReservations R WITH (NOLOCK) WHERE R.ProductID IN (" + lProducts + ") AND R.IsActive=" + DatabaseHandler.SQLBoolean(true) + " AND ISNULL(R.ReservationStatusID,0)<>" + (int)ReservationStatus.NoShow + " AND R.DateArrival<@Next AND R.DateDepart>@Day)," +
                        "(SELECT COUNT(DISTINCT R.ProductID) FROM SdReservations R WITH (NOLOCK) WHERE R.ProductID IN (" + lProducts + ") AND R.IsActive=" + DatabaseHandler.SQLBoolean(true) + " AND R.ReservationStatusID=" + (int)ReservationStatus.Cancelled + " AND R.DateArrival<@Next AND R.DateDepart>@Day)," +
                        "(SELECT MAX(T.MaxPax) FROM SdlProductTypes T WITH (NOLOCK) WHERE T.ProductTypeID=@TypeID)");
                    // A night counts as held by a stay that arrives before the next midnight and
                    // leaves after this day's start; the parameters are added anew after each
                    // CreateCommand on the reused handler.
                    DB.AddParameter("@TypeID", DbType.Int32, pProductTypeID);
                    DB.AddParameter("@Day", DbType.DateTime, lDay);
                    DB.AddParameter("@Next", DbType.DateTime, lDay.AddDays(1));
                    using (DbDataReader SQLdta = await DB.ExecuteReader(true))
                    {
                        await SQLdta.ReadAsync();
                        // Available is the active room count less the distinct rooms booked that
                        // night; for example, 10 rooms with 3 booked give 7.
                        int lTotal = await DB.SQLGetInt(SQLdta, 0);
                        lDays.Add(new Infrastructure.Common.IntegrationsAPI.Models.PMSAvailability
                        {
                            Date = lDay, Total = lTotal, Available = lTotal - await DB.SQLGetInt(SQLdta, 1), OutOfService = await DB.SQLGetInt(SQLdta, 2), MaxPax = await DB.SQLGetInt(SQLdta, 3)
                        });
                    }
                }
            }
            return lDays;
        }

        /// Invoices the point of sale transactions from pFromDate to pToDate that are not yet
        /// invoiced.
        /// </summary>
        public static async Task<bool> InvoiceAllPOSHistory(DateTime pFromDate, DateTime pToDate, int pUserID)
        {
            // Each uninvoiced POS sale of the period that a reservation, account or contact owes goes on
            // an invoice of its own party.
            return (await invoiceHistory("T.PosTabID IS NOT NULL AND T.BankDate>=@From AND T.BankDate<@To", pFromDate.Date, pToDate.Date.AddDays(1), pUserID)).Result;
        }

        /// <summary>
        /// The reservations and conferences whose transactions balance to zero and that have a
        /// refund to process, filtered by who pays.
        /// </summary>
        public static async Task<List<RefundReservations>> GetRefundReservations(bool pProcessed, bool pGuest, bool pCompany, bool pAccount, int pPayBy)
        {
            // Per reservation (or conference) and party, what was paid above the charges; processed
            // ones are those whose refunds have brought it back to zero.
            List<RefundReservations> lList = await SdhQuery.Items("SELECT T.ReservationID,ISNULL(R.IsConference," + DatabaseHandler.SQLBoolean(false) + "),T.AccountID,T.ContactID,SUM(T.Amount),(SELECT A.AccountTypeID FROM " + SdlCache.GetSharedTableName("SdAccounts") + " A WITH (NOLOCK) WHERE A.AccountID=T.AccountID)," +
                "SUM(CASE WHEN T.Refund_TransactionID IS NOT NULL OR T.Cancellation_TransactionID IS NOT NULL THEN 1 ELSE 0 END),R.Agent_AccountID " +
                "FROM SdTransactions T WITH (NOLOCK) INNER JOIN SdReservations R WITH (NOLOCK) ON R.ReservationID=T.ReservationID WHERE T.Cancel_TransactionID IS NULL " +
                "GROUP BY T.ReservationID,R.IsConference,T.AccountID,T.ContactID,R.Agent_AccountID ORDER BY T.ReservationID", async (DB, SQLdta) =>
            {
                // Column 4 is the net sum of the group's uncancelled transactions, and column 6
                // counts its rows linked to a refund or cancellation transaction.
                decimal lBalance = await DB.SQLGetDecimal(SQLdta, 4);
                bool lRefunded = await DB.SQLGetInt(SQLdta, 6) > 0;
                // The unprocessed list keeps only negative sums, and the processed list keeps only
                // groups that have at least one such link and a sum of zero. Rows rejected here
                // return null and are removed at the end.
                if (pProcessed ? !(lRefunded && lBalance == 0) : lBalance >= 0) return null;
                int lAccountID = await DB.SQLGetId(SQLdta, 2);
                // An account that is also the reservation's agent counts as Company, any other
                // account counts as Account, and no account counts as Guest; for example,
                // AccountID 12 with Agent_AccountID 12 gives Company.
                bool lIsAgent = lAccountID > 0 && lAccountID == await DB.SQLGetId(SQLdta, 7);
                string lPaymentBy = lAccountID <= 0 ? "Guest" : lIsAgent ? "Company" : "Account";
                // pPayBy: 0 the guest, 1 a company (agent), 2 another account; any other value all.
                if ((pGuest || pCompany || pAccount) && !((pGuest && lPaymentBy == "Guest") || (pCompany && lPaymentBy == "Company") || (pAccount && lPaymentBy == "Account"))) return null;
                // The three flags and pPayBy filter one after the other, so a row must pass both.
                // With no flag set and pPayBy outside 0 to 2, every party passes.
                if (pPayBy >= 0 && pPayBy <= 2 && new[] { "Guest", "Company", "Account" }[pPayBy] != lPaymentBy) return null;
                bool lIsConference = await DB.SQLGetBoolean(SQLdta, 1);
                int lResID = await DB.SQLGetId(SQLdta, 0);
                // For a conference the ID goes to ConferenceID and ReservationID is 0, and the
                // reverse for a stay. Balance is the negated sum, so a sum of -150 is reported as
                // 150.
                return new RefundReservations
                {
                    ReservationID = lIsConference ? 0 : lResID, ConferenceID = lIsConference ? lResID : 0, AccountID = lAccountID, ContactID = await DB.SQLGetId(SQLdta, 3),
                    PaymentBy = lPaymentBy, AccountTypeID = await DB.SQLGetId(SQLdta, 5), Balance = -lBalance
                };
            });
            // Removes the nulls that the row callback returned for rejected groups.
            return lList.FindAll(R => R != null);
        }

        /// <summary>
        /// The reservations of the status that arrive between the dates and have an outstanding balance.
        /// </summary>
        public static Task<List<OutstandingBalanceReportData>> GetOutstandingBalanceReportData(DateTime pStartDate, DateTime pEndDate, int pReservationStatus)
        {
            // Covers arrivals from the start of pStartDate through the whole of pEndDate, because
            // @End is the day after. The company is the agent account, or the other account when
            // there is no agent. A row is listed only when either balance column is non-zero, with
            // NULL read as 0.
            return SdhQuery.Items("SELECT R.ReservationID,(SELECT LTRIM(RTRIM(ISNULL(C.FirstName,'') + ' ' + ISNULL(C.LastName,''))) FROM " + SdlCache.GetSharedTableName("SdContacts") + " C WITH (NOLOCK) WHERE C.ContactID=R.ContactID)," +
                "(SELECT A.Name FROM " + SdlCache.GetSharedTableName("SdAccounts") + " A WITH (NOLOCK) WHERE A.AccountID=ISNULL(R.Agent_AccountID,R.Other_AccountID)),(SELECT P.Name FROM SdlProducts P WITH (NOLOCK) WHERE P.ProductID=R.ProductID)," +
                "R.DateArrival,R.DateDepart,ISNULL(R.BalanceGuest,0),ISNULL(R.BalanceCompany,0) FROM SdReservations R WITH (NOLOCK) WHERE R.DateArrival>=@Start AND R.DateArrival<@End AND R.ReservationStatusID=@Status " +
                "AND (ISNULL(R.BalanceGuest,0)<>0 OR ISNULL(R.BalanceCompany,0)<>0) ORDER BY R.DateArrival,R.ReservationID",
                async (DB, SQLdta) => new OutstandingBalanceReportData
                {
                    ReservationID = await DB.SQLGetId(SQLdta, 0), GuestName = await DB.SQLGetString(SQLdta, 1), Company = await DB.SQLGetString(SQLdta, 2), ProductName = await DB.SQLGetString(SQLdta, 3),
                    DateArrival = await DB.SQLGetDateTime(SQLdta, 4), DateDepart = await DB.SQLGetDateTime(SQLdta, 5), BalanceGuest = await DB.SQLGetDecimal(SQLdta, 6), BalanceCompany = await DB.SQLGetDecimal(SQLdta, 7)
                }, "@Start", pStartDate.Date, "@End", pEndDate.Date.AddDays(1), "@Status", pReservationStatus);
        }

        /// <summary>
        /// The name of the conference of the reservation pReservationID.
        /// </summary>
        public static async Task<string> GetConferenceName(int pReservationID)
        {
            // The group name of the conference that the reservation belongs to (or is).
            return DBUtils.SQLObjectGetString(await SdhQuery.Scalar("SELECT C.GroupName FROM SdReservations R WITH (NOLOCK) INNER JOIN SdReservations C WITH (NOLOCK) ON C.ReservationID=ISNULL(R.Conf_ReservationID,R.ReservationID) WHERE R.ReservationID=@ResID", "@ResID", pReservationID));
        }

        /// <summary>
        /// Invoices the cancellation fees of all history reservations up to pInvDate.
        /// </summary>
        public static Task<bool> InvoiceAllHistoryCancellationFees(DateTime pInvDate, int pActiveUserID)
        {
            // Selects cancellation-fee transactions whose reservation departed before the day
            // after pInvDate; @From is DateTime.MinValue and this filter does not use it.
            return invoiceHistoryResult("T.ProductID=" + (int)Products.CancellationFee + " AND R.DateDepart<@To", pInvDate.Date.AddDays(1), pActiveUserID);
        }

        /// <summary>
        /// Invoices the transactions of all history reservations up to pInvDate.
        /// </summary>
        public static Task<ResponseStruct> InvoiceAllHistoryTransactions(DateTime pInvDate, int pActiveUserID)
        {
            // Only reservations that are checked out, cancelled or no-show and departed before the
            // day after pInvDate are invoiced; the full ResponseStruct is returned rather than
            // just its Result.
            return invoiceHistory("R.DateDepart<@To AND R.ReservationStatusID IN (" + (int)ReservationStatus.CheckedOut + "," + (int)ReservationStatus.Cancelled + "," + (int)ReservationStatus.NoShow + ")", DateTime.MinValue, pInvDate.Date.AddDays(1), pActiveUserID);
        }

        /// <summary>
        /// The cancelled reservations, only future ones if pFutureChecked.
        /// </summary>
        public static Task<List<CancelledReservations>> GetCancelledReservationStruct(bool pFutureChecked)
        {
            // false selects rows whose IsConference is false or NULL, with the room name in the
            // name column.
            return loadCancelled<CancelledReservations>(false, pFutureChecked);
        }

        /// <summary>
        /// The cancelled conferences, only future ones if pFutureChecked.
        /// </summary>
        public static Task<List<CancelledConference>> GetCancelledConferenceStruct(bool pFutureChecked)
        {
            // true selects conferences, with the group name in the name column.
            return loadCancelled<CancelledConference>(true, pFutureChecked);
        }

        /// <summary>
        /// Records that the reservation was restored as pRestoredID.
        /// </summary>
        public static Task UpdateRestoredID(int pResID, int pRestoredID)
        {
            // Both IDs go into the SQL text as integers; nothing checks that pResID exists, so an
            // unknown ID updates no row and raises no error.
            return SdhQuery.Execute("UPDATE SdReservations SET Restored_ReservationID=" + pRestoredID + " WHERE ReservationID=" + pResID);
        }

        /// <summary>
        /// The reservations that did not arrive.
        /// </summary>
        public static Task<List<NoShowReservations>> NoShowsReservations(bool pByArrivalDate, bool pByBalance, DateTime pArrivalDate)
        {
            return noShowsReservations(pByArrivalDate, pByBalance, pArrivalDate);
        }

        /// <summary>
        /// Moves the reservation to the product pProductID.
        /// </summary>
        public static bool MoveReservationTo(ref SdhReservationModel pRes, int pProductID, bool pDoRate, ref string pMessage, ref string pCaption, bool pApplyTargetRate, int pActiveUserID)
        {
            // Async methods cannot take ref parameters, so the model goes through a local and the
            // body's tuple is copied back into the ref outputs; the call blocks until the async
            // body finishes.
            SdhReservationModel lRes = pRes;
            (bool Result, string Message, string Caption) lAnswer = moveReservationTo(lRes, pProductID, pDoRate, pApplyTargetRate, pActiveUserID).GetAwaiter().GetResult();
            pRes = lRes;
            pMessage = lAnswer.Message;
            pCaption = lAnswer.Caption;
            return lAnswer.Result;
        }

        /// <summary>
        /// Changes the status of the reservation (and of its group if pEntireGroup).
        /// </summary>
        public static bool ChangeReservationStatus(ref SdhReservationModel pRes, int pChangeToStatus, bool pCheckGroup, bool pActiveUserMayCheckout, ref string pErrMessage, bool pEntireGroup, StatusChangeAllowed pAllowedStatus, int pActiveUserID)
        {
            // Blocks on the async body in the same way as MoveReservationTo. pRes keeps the same
            // object; on success its status, active flag and cancel date have been refreshed from
            // the database.
            SdhReservationModel lRes = pRes;
            (bool Result, string Message) lAnswer = changeReservationStatus(lRes, pChangeToStatus, pCheckGroup, pActiveUserMayCheckout, pEntireGroup, pActiveUserID).GetAwaiter().GetResult();
            pRes = lRes;
            pErrMessage = lAnswer.Message;
            return lAnswer.Result;
        }

        /// <summary>
        /// Whether the reservation has open POS tables.
        /// </summary>
        public static Task<bool> ReservationHasInHouseTables(SdhReservationModel pReservation)
        {
            // An open tab (not closed) that is charged to the reservation.
            return DBUtils.Exists("SdPosTabs", " WHERE ExternalReservationID=" + pReservation.ReservationID + " AND ISNULL(Closed," + DatabaseHandler.SQLBoolean(false) + ")=" + DatabaseHandler.SQLBoolean(false));
        }

        /// <summary>
        /// Whether the reservations have a conference venue charge.
        /// </summary>
        public static Task<bool> CheckForConfVenueCharge(List<int> pOriginalResIDs)
        {
            // A null or empty list returns false without running a query.
            if (pOriginalResIDs == null || pOriginalResIDs.Count == 0) return Task.FromResult(false);
            // A charge counts when it is on one of the reservations or was transferred from one of
            // them.
            return DBUtils.Exists("SdTransactions", " WHERE Cancel_TransactionID IS NULL AND ProductTypeType=" + (int)ProductTypeTypes.Conference + " AND (ReservationID IN (" + string.Join(",", pOriginalResIDs) + ") OR TransferedFrom_ReservationID IN (" + string.Join(",", pOriginalResIDs) + "))");
        }

        /// <summary>
        /// Marks the reservations for the survey interface again.
        /// </summary>
        public static Task ResetSurveyReservations()
        {
            // Rows under manual survey control keep their uploaded flag.
            return SdhQuery.Execute("UPDATE SdReservations SET SurveyUploaded=" + DatabaseHandler.SQLBoolean(false) + " WHERE SurveyUploaded=" + DatabaseHandler.SQLBoolean(true) + " AND SurveyManualControl=" + DatabaseHandler.SQLBoolean(false));
        }

        /// <summary>
        /// Marks the reservations as updated to the channel.
        /// </summary>
        public static Task<bool> SetResersUpdated(List<int> pResers, int pReservationStatusID, int pChannelID)
        {
            return setResersUpdated(pResers, pReservationStatusID, pChannelID);
        }

        /// <summary>
        /// Adds the contact to the reservation.
        /// </summary>
        public static Task AddContact(SdhReservationModel pModel, int pContactID)
        {
            return addContact(pModel, pContactID);
        }

        /// <summary>
        /// Saves the downloaded remark on its reservation.
        /// </summary>
        public static Task SaveLegacyRemark(DownloadStruct pRequest, int pActiveUserID)
        {
            return saveLegacyRemark(pRequest, pActiveUserID);
        }

        #region Columns and helpers of the bodies above

        /// <summary>
        /// Untyped column: the DbType is given explicitly and the setter receives the raw database
        /// value, so it does its own conversion, as the SdhTransaction.toID calls below do.
        /// </summary>
        private static SdhColumn<SdhReservationModel> rc(string pName, DbType pType, Func<SdhReservationModel, object> pGet, Action<SdhReservationModel, object> pSet)
        {
            return new SdhColumn<SdhReservationModel>(pName, pType, pGet, pSet);
        }

        /// <summary>
        /// Typed column: SdhColumn.Of receives the typed getter and setter, and no DbType is passed
        /// here.
        /// </summary>
        private static SdhColumn<SdhReservationModel> rc<T>(string pName, Func<SdhReservationModel, T> pGet, Action<SdhReservationModel, T> pSet)
        {
            return SdhColumn<SdhReservationModel>.Of(pName, pGet, pSet);
        }

        /// <summary>
        /// This order is the select order that getQueryString builds and doLoad reads by index.
        /// Each Name must be an SdReservations column, because it is used verbatim in SELECT,
        /// INSERT, UPDATE and parameter names. ReservationID must stay in the list because doLoad
        /// reads it, while doSave leaves it out of its generated list. The short guest counts are
        /// written as Int32 and read back through toID with a cast to short.
        /// </summary>
        private static readonly List<SdhColumn<SdhReservationModel>> mResColumns = new List<SdhColumn<SdhReservationModel>>
        {
            rc("ReservationID", DbType.Int32, M => M.ReservationID, (M, V) => M.ReservationID = SdhTransaction.toID(V)),
            rc("VenueID", M => M.VenueID, (M, V) => M.VenueID = V),
            rc("ProductID", M => M.ProductID, (M, V) => M.ProductID = V),
            rc("RateNameID", M => M.RateNameID, (M, V) => M.RateNameID = V),
            rc("ContactID", M => M.ContactID, (M, V) => M.ContactID = V),
            rc("Agent_AccountID", M => M.AgentID, (M, V) => M.AgentID = V),
            rc("Other_AccountID", M => M.OtherAccID, (M, V) => M.OtherAccID = V),
            rc("DateCreated", M => M.DateCreated, (M, V) => M.DateCreated = V),
            rc("DateArrival", M => M.DateArrival, (M, V) => M.DateArrival = V),
            rc("DateDepart", M => M.DateDeparture, (M, V) => M.DateDeparture = V),
            rc("Adults", DbType.Int32, M => (int)M.Adults, (M, V) => M.Adults = (short)SdhTransaction.toID(V)),
            rc("Child1", DbType.Int32, M => (int)M.Child1, (M, V) => M.Child1 = (short)SdhTransaction.toID(V)),
            rc("Child2", DbType.Int32, M => (int)M.Child2, (M, V) => M.Child2 = (short)SdhTransaction.toID(V)),
            rc("Child3", DbType.Int32, M => (int)M.Child3, (M, V) => M.Child3 = (short)SdhTransaction.toID(V)),
            rc("IsActive", M => M.IsActive, (M, V) => M.IsActive = V),
            rc("CancelDate", M => M.CancelDate, (M, V) => M.CancelDate = V),
            rc("AccomodationTotal", M => M.AccommodationTotal, (M, V) => M.AccommodationTotal = V),
            rc("CustomRateID", M => M.CustomRateID, (M, V) => M.CustomRateID = V),
            rc("AutoCancelDate", M => M.AutoCancelDate, (M, V) => M.AutoCancelDate = V),
            rc("ChargeMaster", M => M.ChargeMaster, (M, V) => M.ChargeMaster = V),
            rc("CommissionRecalc", M => M.CommissionRecalc, (M, V) => M.CommissionRecalc = V),
            rc("Conf_ReservationID", M => M.ConfResID, (M, V) => M.ConfResID = V),
            rc("CustomDeposit", M => M.CustomDeposit, (M, V) => M.CustomDeposit = V),
            rc("DepositAmount", M => M.DepositAmount, (M, V) => M.DepositAmount = V),
            rc("DepositDate", M => M.DepositDate, (M, V) => M.DepositDate = V),
            rc("DepositDateType", DbType.Int32, M => M.DepositDateType, (M, V) => M.DepositDateType = SdhTransaction.toID(V)),
            rc("DepositNoDays", DbType.Int32, M => M.DepositNoDays, (M, V) => M.DepositNoDays = SdhTransaction.toID(V)),
            rc("DepositPercentage", DbType.Double, M => (double)M.DepositPercentage, (M, V) => M.DepositPercentage = (float)SdhTransaction.toDec(V)),
            rc("ForceLongStayRule", M => M.ForceLongStayRule, (M, V) => M.ForceLongStayRule = V),
            rc("Group_ReservationID", M => M.GroupReservationFolio, (M, V) => M.GroupReservationFolio = V),
            rc("Is24Hours", M => M.Is24Hours, (M, V) => M.Is24Hours = V),
            rc("IsAutoCancel", M => M.IsAutoCancel, (M, V) => M.IsAutoCancel = V),
            rc("IsConfRoom", M => M.IsConfRoom, (M, V) => M.IsConfRoom = V),
            rc("IsConference", M => M.IsConference, (M, V) => M.IsConference = V),
            rc("ReservationStatusID", DbType.Int32, M => M.ReservationStatusID, (M, V) => M.ReservationStatusID = SdhTransaction.toID(V)),
            rc("BookedBy_ContactID", M => M.BookedByContactID, (M, V) => M.BookedByContactID = V),
            rc("TempStorage", M => M.IsTempStorage, (M, V) => M.IsTempStorage = V),
            rc("Remarks", M => M.Remarks, (M, V) => M.Remarks = V),
            rc("Payment_ContactID", M => M.PaymentContactID, (M, V) => M.PaymentContactID = V),
            rc("ReferalID", M => M.ReferalID, (M, V) => M.ReferalID = V),
            rc("MarketCategoryID", M => M.MarketCatID, (M, V) => M.MarketCatID = V),
            rc("ReservationText3ID", M => M.ReservationText3ID, (M, V) => M.ReservationText3ID = V),
            rc("UserField1", M => M.UserText1, (M, V) => M.UserText1 = V),
            rc("UserField3", M => M.UserText3, (M, V) => M.UserText3 = V),
        };

        /// <summary>
        /// Whether no other active reservation (a no-show aside) holds the product pProductID on
        /// a night from pDateArrival to pDateDeparture; pExceptResID is left out.
        /// </summary>
        private static async Task<bool> isAvailable(DateTime pDateArrival, DateTime pDateDeparture, int pProductID, int pExceptResID)
        {
            // A stay of one day (a 24-hour or day booking) holds the product that day.
            return Convert.ToInt32(await SdhQuery.Scalar("SELECT COUNT(*) FROM SdReservations WITH (NOLOCK) WHERE ProductID=@ProductID AND ReservationID<>@ResID AND IsActive=" + DatabaseHandler.SQLBoolean(true) +
                " AND ISNULL(ReservationStatusID,0)<>" + (int)ReservationStatus.NoShow + " AND ISNULL(TempStorage," + DatabaseHandler.SQLBoolean(false) + ")=" + DatabaseHandler.SQLBoolean(false) +
                " AND DateArrival<@Depart AND DateDepart>@Arrive", "@ProductID", pProductID, "@ResID", pExceptResID,
                "@Depart", pDateDeparture > pDateArrival ? pDateDeparture : pDateArrival.AddDays(1), "@Arrive", pDateArrival)) == 0;
        }

        /// <summary>
        /// Returns (Result, Message, Caption). Moving to the current room succeeds at once without
        /// touching the database. Otherwise the target must have a name and be free for the whole
        /// stay, the reservation itself excluded.
        /// </summary>
        private static async Task<(bool Result, string Message, string Caption)> moveReservationTo(SdhReservationModel pRes, int pProductID, bool pDoRate, bool pApplyTargetRate, int pActiveUserID)
        {
            const string lCaption = "Move Reservation";
            if (pProductID == pRes.ProductID) return (true, "", "");
            if (pProductID <= 0 || string.IsNullOrEmpty(SdhProduct.GetProductName(pProductID))) return (false, "The room to move to does not exist.", lCaption);
            if (!await isAvailable(pRes.DateArrival, pRes.DateDeparture, pProductID, pRes.ReservationID))
                return (false, SdhProduct.GetProductName(pProductID) + " is not available from " + pRes.DateArrival.ToString("yyyy-MM-dd") + " to " + pRes.DateDeparture.ToString("yyyy-MM-dd") + ".", lCaption);
            int lRateNameID = pRes.RateNameID;
            if (pApplyTargetRate)
            {
                // With pApplyTargetRate the room's own RateNameID replaces the reservation's,
                // unless the room has none (zero or less), in which case the current rate stays.
                int lTargetRate = DBUtils.SQLObjectGetId(await SdhQuery.Scalar("SELECT RateNameID FROM SdlProducts WITH (NOLOCK) WHERE ProductID=" + pProductID));
                if (lTargetRate > 0) lRateNameID = lTargetRate;
            }
            // Zero rows updated means the ReservationID is not in the table; the model is then
            // left unchanged.
            if (await SdhQuery.Execute("UPDATE SdReservations SET ProductID=@ProductID,RateNameID=@RateNameID,UserID=@UserID WHERE ReservationID=@ResID",
                "@ProductID", pProductID, "@RateNameID", SdhTransaction.dbID(lRateNameID), "@UserID", SdhTransaction.dbID(pActiveUserID), "@ResID", pRes.ReservationID) == 0) return (false, "Reservation " + pRes.ReservationID + " was not found.", lCaption);
            if (pDoRate)
            {
                // The uninvoiced accommodation charges of the stay go with it to the new room.
                await SdhQuery.Execute("UPDATE SdTransactions SET Room_ProductID=@ProductID WHERE ReservationID=@ResID AND Cancel_TransactionID IS NULL AND ProductTypeType=" + (int)ProductTypeTypes.Accommodation +
                    " AND NOT EXISTS (SELECT 1 FROM SxInvoiceTransaction X WITH (NOLOCK) WHERE X.TransactionID=SdTransactions.TransactionID AND X.IsCancelled=" + DatabaseHandler.SQLBoolean(false) + ")",
                    "@ProductID", pProductID, "@ResID", pRes.ReservationID);
            }
            // The model changes only after the database writes, so a refused move leaves pRes as
            // it was.
            pRes.ProductID = pProductID;
            pRes.RateNameID = lRateNameID;
            return (true, "", "");
        }

        /// <summary>
        /// Gives the reservation (with pCheckGroup and pEntireGroup, every reservation of its group)
        /// the status pChangeToStatus, from whatever status it has. Refused, with none changed, when
        /// one is not saved, or for a check-out with a balance outstanding by a user who may not
        /// check out. A cancellation makes it inactive, dated and by the user; back to reserved or
        /// confirmed makes it active again, with no cancellation and no no-show; a no-show marks it so.
        /// </summary>
        private static async Task<(bool Result, string Message)> changeReservationStatus(SdhReservationModel pRes, int pChangeToStatus, bool pCheckGroup, bool pActiveUserMayCheckout, bool pEntireGroup, int pActiveUserID)
        {
            // An unsaved model is refused before anything is loaded.
            if (pRes == null || pRes.ReservationID <= 0) return (false, "Only a saved reservation can change its status.");
            List<int> lResIDs = new List<int> { pRes.ReservationID };
            // The group is gathered only when both flags are set and a folio exists; its members
            // are the rows that point at the folio plus the folio reservation itself.
            if (pCheckGroup && pEntireGroup && pRes.GroupReservationFolio > 0)
            {
                lResIDs = (await Load("WHERE SdReservations.Group_ReservationID=" + pRes.GroupReservationFolio + " OR SdReservations.ReservationID=" + pRes.GroupReservationFolio + " ORDER BY SdReservations.ReservationID")).ConvertAll(R => R.ReservationID);
            }
            // Each ID is loaded again, even from the group list, so the checks use stored values
            // rather than the caller's model.
            foreach (int lResID in lResIDs)
            {
                SdhReservationModel lRes = await Load(lResID);
                if (!lRes.Saved) return (false, "Reservation " + lResID + " was not found.");
                string lError = await checkStatusChange(lRes, pChangeToStatus, pActiveUserMayCheckout);
                if (lError.Length > 0) return (false, lError);
            }
            // One timestamp serves the whole run, so every cancelled member gets the same
            // CancelDate.
            DateTime lNow = Methods.GetCurrentDate();
            foreach (int lResID in lResIDs)
            {
                bool lCancel = pChangeToStatus == (int)ReservationStatus.Cancelled;
                bool lRestore = pChangeToStatus == (int)ReservationStatus.reserved || pChangeToStatus == (int)ReservationStatus.Confirmed;
                // The extra SET parts are chosen by the target status. A status other than
                // cancelled, reserved, confirmed or no-show changes only ReservationStatusID and
                // UserID, and @Now is passed even when the SQL does not use it.
                await SdhQuery.Execute("UPDATE SdReservations SET ReservationStatusID=@Status,UserID=@UserID" +
                    (lCancel ? ",IsActive=" + DatabaseHandler.SQLBoolean(false) + ",CancelDate=@Now,Cancel_UserID=@UserID" : "") +
                    (lRestore ? ",IsActive=" + DatabaseHandler.SQLBoolean(true) + ",CancelDate=NULL,Cancel_UserID=NULL,CancelReason=NULL,NoShow=" + DatabaseHandler.SQLBoolean(false) : "") +
                    (pChangeToStatus == (int)ReservationStatus.NoShow ? ",NoShow=" + DatabaseHandler.SQLBoolean(true) : "") + " WHERE ReservationID=@ResID", "@Status", pChangeToStatus, "@UserID", SdhTransaction.dbID(pActiveUserID), "@Now", lNow, "@ResID", lResID);
            }
            // pRes is refreshed from the stored row for three fields only; its other properties
            // stay as the caller had them.
            SdhReservationModel lSaved = await Load(pRes.ReservationID);
            pRes.ReservationStatusID = lSaved.ReservationStatusID;
            pRes.IsActive = lSaved.IsActive;
            pRes.CancelDate = lSaved.CancelDate;
            return (true, "");
        }

        /// <summary>
        /// The balance is calculated only when the target is check-out, the status differs and the
        /// user lacks the right, because &amp;&amp; stops at the first false. A reservation that is
        /// already checked out passes without a balance lookup.
        /// </summary>
        private static Task<string> checkStatusChange(SdhReservationModel pRes, int pTo, bool pMayCheckout)
        {
            // With a balance outstanding only a user with the authority may check out (the message
            // keys that the controller joins).
            return Task.FromResult(pTo == (int)ReservationStatus.CheckedOut && pRes.ReservationStatusID != pTo && !pMayCheckout && SdhTransaction.CalcReservationBalance(pRes.ReservationID) != 0
                ? "strErrNoCheckOutBalOuts,strReqCorrectAuthority" : "");
        }

        /// <summary>
        /// Conferences and inactive rows are left out, and Balance sums all uncancelled
        /// transactions of the reservation. pByArrivalDate covers the whole of pArrivalDate;
        /// otherwise every arrival before today counts. All three date parameters are passed either
        /// way.
        /// </summary>
        private static async Task<List<NoShowReservations>> noShowsReservations(bool pByArrivalDate, bool pByBalance, DateTime pArrivalDate)
        {
            // The reserved or confirmed stays that should have arrived: on pArrivalDate, or before today.
            List<NoShowReservations> lList = await SdhQuery.Items("SELECT R.ReservationID,(SELECT LTRIM(RTRIM(ISNULL(C.FirstName,'') + ' ' + ISNULL(C.LastName,''))) FROM " + SdlCache.GetSharedTableName("SdContacts") + " C WITH (NOLOCK) WHERE C.ContactID=R.ContactID)," +
                "(SELECT P.Name FROM SdlProducts P WITH (NOLOCK) WHERE P.ProductID=R.ProductID),R.ReservationStatusID,R.DateArrival,R.DateDepart," +
                "(SELECT ISNULL(SUM(T.Amount),0) FROM SdTransactions T WITH (NOLOCK) WHERE T.ReservationID=R.ReservationID AND T.Cancel_TransactionID IS NULL) AS Balance " +
                "FROM SdReservations R WITH (NOLOCK) WHERE R.IsActive=" + DatabaseHandler.SQLBoolean(true) + " AND ISNULL(R.IsConference," + DatabaseHandler.SQLBoolean(false) + ")=" + DatabaseHandler.SQLBoolean(false) +
                " AND ISNULL(R.ReservationStatusID,0) IN (" + (int)ReservationStatus.reserved + "," + (int)ReservationStatus.Confirmed + ")" +
                (pByArrivalDate ? " AND R.DateArrival>=@Date AND R.DateArrival<@Next" : " AND R.DateArrival<@Today") + " ORDER BY R.DateArrival,R.ReservationID",
                async (DB, SQLdta) => new NoShowReservations
                {
                    ReservationID = await DB.SQLGetId(SQLdta, 0), GuestName = await DB.SQLGetString(SQLdta, 1), RoomName = await DB.SQLGetString(SQLdta, 2), ReservationStatusID = await DB.SQLGetInt(SQLdta, 3),
                    DateArrival = await DB.SQLGetDateTime(SQLdta, 4), DateDeparture = await DB.SQLGetDateTime(SQLdta, 5), Balance = await DB.SQLGetDecimal(SQLdta, 6)
                }, "@Date", pArrivalDate.Date, "@Next", pArrivalDate.Date.AddDays(1), "@Today", Methods.GetCurrentDate().Date);
            // By balance: only those that still owe.
            return lList.FindAll(R => !pByBalance || R.Balance > 0);
        }

        /// <summary>
        /// Puts the uninvoiced transactions that pFilter (on T, the transaction, and R, its
        /// reservation, with @From and @To) selects on invoices, one for each reservation, account
        /// and contact.
        /// </summary>
        private static async Task<ResponseStruct> invoiceHistory(string pFilter, DateTime pFrom, DateTime pTo, int pUserID)
        {
            // Reads first each uncancelled, not yet invoiced transaction that is tied to a
            // reservation, account or contact; pFilter refers to the aliases T and R. The sort
            // puts one reservation's and party's rows together, and a missing departure date falls
            // back to the current date.
            List<(int TranID, int ResID, int AccountID, int ContactID, DateTime ResDate)> lTrans = await SdhQuery.Items("SELECT T.TransactionID,T.ReservationID,T.AccountID,T.ContactID,R.DateDepart FROM SdTransactions T WITH (NOLOCK) LEFT JOIN SdReservations R WITH (NOLOCK) ON R.ReservationID=T.ReservationID " +
                "WHERE T.Cancel_TransactionID IS NULL AND (T.ReservationID IS NOT NULL OR T.AccountID IS NOT NULL OR T.ContactID IS NOT NULL) AND " + pFilter +
                " AND NOT EXISTS (SELECT 1 FROM SxInvoiceTransaction X WITH (NOLOCK) WHERE X.TransactionID=T.TransactionID AND X.IsCancelled=" + DatabaseHandler.SQLBoolean(false) + ")" +
                " ORDER BY T.ReservationID,T.AccountID,T.ContactID,T.TransactionID",
                async (DB, SQLdta) => (await DB.SQLGetId(SQLdta, 0), await DB.SQLGetId(SQLdta, 1), await DB.SQLGetId(SQLdta, 2), await DB.SQLGetId(SQLdta, 3), await SQLdta.IsDBNullAsync(4) ? Methods.GetCurrentDate() : await DB.SQLGetDateTime(SQLdta, 4)),
                "@From", pFrom, "@To", pTo);
            int lInvoices = 0;
            using (IDatabase DB = DatabaseHandler.GetDatabaseHandler())
            {
                // All invoices are made in one database transaction on a single handler, so an
                // error in any group rolls back every invoice made before it, and the method
                // returns that error.
                DbTransaction lTran = await DB.BeginTransaction();
                // The group key is reservation, account and contact, with the contact dropped when
                // an account is set: transactions for account 5 with contacts 7 and 8 go on one
                // invoice, while with no account, contacts 7 and 8 get one invoice each.
                foreach (var lGroup in lTrans.GroupBy(T => (T.ResID, T.AccountID, T.AccountID > 0 ? 0 : T.ContactID)))
                {
                    // The venue is the active venue's ID, or 0 when none is set; Comments names
                    // the reservation as a folio, for example 'Folio 0' for a group that has no
                    // reservation.
                    SdhInvoiceModel lInvoice = new SdhInvoiceModel(SdlCache.ActiveVenue?.VenueID ?? 0)
                    {
                        ReservationID = lGroup.Key.Item1, AccountID = lGroup.Key.Item2, ContactID = lGroup.Key.Item3, Comments = "Folio " + lGroup.Key.Item1
                    };
                    foreach (var lLine in lGroup) SdhInvoice.AddTransaction(ref lInvoice, lLine.TranID, DB, lTran);
                    // The departure date of the group's first row is passed to SaveInvoice; a
                    // non-empty error string means the save failed.
                    lInvoice = SdhInvoice.SaveInvoice(lInvoice, pUserID, lGroup.First().ResDate, out string lError, false, DB, lTran, false);
                    if (lError.Length > 0)
                    {
                        lTran.Rollback();
                        return new ResponseStruct { Result = false, CaptionText = "Invoice History", MessageText = lError };
                    }
                    lInvoices++;
                }
                lTran.Commit();
            }
            // ID carries the number of invoices created, and 0 when nothing matched still counts
            // as success.
            return new ResponseStruct { Result = true, ID = lInvoices, CaptionText = "Invoice History", MessageText = lInvoices + " invoice(s) created." };
        }

        private static async Task<bool> invoiceHistoryResult(string pFilter, DateTime pTo, int pUserID)
        {
            return (await invoiceHistory(pFilter, DateTime.MinValue, pTo, pUserID)).Result;
        }

        /// <summary>
        /// T must be CancelledReservations or CancelledConference; for any other type the item
        /// comes back as new T() with nothing set. Only inactive rows with a CancelDate are listed,
        /// and pFutureOnly keeps arrivals from today on.
        /// </summary>
        private static Task<List<T>> loadCancelled<T>(bool pConference, bool pFutureOnly) where T : new()
        {
            return SdhQuery.Items("SELECT R.ReservationID,(SELECT LTRIM(RTRIM(ISNULL(C.FirstName,'') + ' ' + ISNULL(C.LastName,''))) FROM " + SdlCache.GetSharedTableName("SdContacts") + " C WITH (NOLOCK) WHERE C.ContactID=R.ContactID)," +
                (pConference ? "R.GroupName" : "(SELECT P.Name FROM SdlProducts P WITH (NOLOCK) WHERE P.ProductID=R.ProductID)") + ",R.DateArrival,R.DateDepart,R.CancelDate,R.CancelReason," +
                "(SELECT ISNULL(SUM(T.Amount),0) FROM SdTransactions T WITH (NOLOCK) WHERE T.ReservationID=R.ReservationID AND T.Cancel_TransactionID IS NULL) FROM SdReservations R WITH (NOLOCK) " +
                "WHERE R.IsActive=" + DatabaseHandler.SQLBoolean(false) + " AND R.CancelDate IS NOT NULL AND ISNULL(R.IsConference," + DatabaseHandler.SQLBoolean(false) + ")=" + DatabaseHandler.SQLBoolean(pConference) +
                (pFutureOnly ? " AND R.DateArrival>=@Today" : "") + " ORDER BY R.DateArrival,R.ReservationID",
                async (DB, SQLdta) =>
                {
                    // Declared as object so that the pattern tests below can match the generic T
                    // against both concrete types.
                    object lItem = new T();
                    int lID = await DB.SQLGetId(SQLdta, 0);
                    string lGuest = await DB.SQLGetString(SQLdta, 1), lName = await DB.SQLGetString(SQLdta, 2), lReason = await DB.SQLGetString(SQLdta, 6);
                    DateTime lArrive = await DB.SQLGetDateTime(SQLdta, 3), lDepart = await DB.SQLGetDateTime(SQLdta, 4), lCancel = await DB.SQLGetDateTime(SQLdta, 5);
                    decimal lBalance = await DB.SQLGetDecimal(SQLdta, 7);
                    if (lItem is CancelledConference lConf)
                    {
                        lConf.ReservationID = lID; lConf.GuestName = lGuest; lConf.ConferenceName = lName; lConf.DateArrival = lArrive; lConf.DateDeparture = lDepart; lConf.CancelDate = lCancel; lConf.CancelReason = lReason; lConf.Balance = lBalance;
                    }
                    else if (lItem is CancelledReservations lRes)
                    {
                        lRes.ReservationID = lID; lRes.GuestName = lGuest; lRes.RoomName = lName; lRes.DateArrival = lArrive; lRes.DateDeparture = lDepart; lRes.CancelDate = lCancel; lRes.CancelReason = lReason; lRes.Balance = lBalance;
                    }
                    return (T)lItem;
                }, "@Today", Methods.GetCurrentDate().Date);
        }

        /// <summary>
        /// A negative pReservationStatusID drops the status filter, and a channel of zero or less
        /// drops the channel filter, though both parameters are still passed. Returns true when at
        /// least one row was marked, so IDs that match nothing give false.
        /// </summary>
        private static async Task<bool> setResersUpdated(List<int> pResers, int pReservationStatusID, int pChannelID)
        {
            // The reservations of the channel at the status are marked as checked by the interface.
            if (pResers == null || pResers.Count == 0) return false;
            return await SdhQuery.Execute("UPDATE SdReservations SET IntChecked=" + DatabaseHandler.SQLBoolean(true) + " WHERE ReservationID IN (" + string.Join(",", pResers) + ")" +
                (pReservationStatusID >= 0 ? " AND ReservationStatusID=@Status" : "") + (pChannelID > 0 ? " AND ChannelID=@ChannelID" : ""), "@Status", pReservationStatusID, "@ChannelID", pChannelID) > 0;
        }

        /// <summary>
        /// An existing link returns early and leaves pModel.Contacts as it is; otherwise the row is
        /// inserted and the contact is added to the list, which is created first when it is null.
        /// </summary>
        private static async Task addContact(SdhReservationModel pModel, int pContactID)
        {
            if (await DBUtils.Exists("SxReservationContacts", " WHERE ReservationID=" + pModel.ReservationID + " AND ContactID=" + pContactID)) return;
            await SdhQuery.Execute("INSERT INTO SxReservationContacts (ReservationID,ContactID) VALUES (@ResID,@ContactID)", "@ResID", pModel.ReservationID, "@ContactID", pContactID);
            if (pModel.Contacts == null) pModel.Contacts = new List<SdlContactModel>();
            pModel.Contacts.Add(new SdlContactModel(pModel.VenueID) { ContactID = pContactID });
        }

        /// <summary>
        /// An empty or NULL current remark is replaced by the new one; otherwise the new remark
        /// follows on a new line, so 'Late arrival' plus 'Cot needed' gives the two on separate
        /// lines. The update, not the read, detects a missing reservation and throws.
        /// </summary>
        private static async Task saveLegacyRemark(DownloadStruct pRequest, int pActiveUserID)
        {
            // The remark is added under the reservation's remarks.
            string lRemarks = DBUtils.SQLObjectGetString(await SdhQuery.Scalar("SELECT Remarks FROM SdReservations WITH (NOLOCK) WHERE ReservationID=@ResID", "@ResID", pRequest.ReservationID));
            if (await SdhQuery.Execute("UPDATE SdReservations SET Remarks=@Remarks,UserID=@UserID WHERE ReservationID=@ResID",
                "@Remarks", string.IsNullOrEmpty(lRemarks) ? pRequest.Remark : lRemarks + Environment.NewLine + pRequest.Remark, "@UserID", SdhTransaction.dbID(pActiveUserID), "@ResID", pRequest.ReservationID) == 0) throw new Exception("Reservation " + pRequest.ReservationID + " was not found");
        }

        #endregion
    }
}
