using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Threading.Tasks;
using DatabaseHandlers;
using DatabaseHandlers.DatabaseInterface;
using Infrastructure.Common.Models;
using Infrastructure.Common.Structs;

namespace BelraBex
{
    /// <summary>
    /// Members of SdlVenueInfo that the program uses and none of its pieces holds.
    /// </summary>
    public partial class SdlVenueInfo
    {
        /// <summary>
        /// Whether pVenue has a support agreement in force; pMessage tells why not.
        /// </summary>
        public static bool CheckSupportAgreement(SdlVenueInfoModel pVenue, out string pMessage)
        {
            // The agreement is the venue's support type with the date it runs to (VenueSupport).
            if (pVenue == null || string.IsNullOrEmpty(pVenue.SupportType) || string.IsNullOrEmpty(pVenue.VenueSupport))
            {
                pMessage = "The venue has no support agreement.";
                return false;
            }
            if (!DateTime.TryParse(pVenue.VenueSupport, System.Globalization.CultureInfo.InvariantCulture, System.Globalization.DateTimeStyles.None, out DateTime lSupportEnd))
            {
                pMessage = "The support agreement's end date " + pVenue.VenueSupport + " is not a date.";
                return false;
            }
            if (lSupportEnd.Date < Infrastructure.Common.Utilities.Methods.GetCurrentDate().Date)
            {
                pMessage = lSupportEnd.ToString("yyyy-MM-dd");
                return false;
            }
            pMessage = "";
            return true;
        }

        /// <summary>
        /// All venues.
        /// </summary>
        public static async Task<List<SdlVenueInfoModel>> LoadAll()
        {
            List<SdlVenueInfoModel> venues = new List<SdlVenueInfoModel>();
            foreach (int venueID in await SdhQuery.Items("SELECT VenueID FROM SdVenues WITH (NOLOCK) WHERE VenueID > 0 ORDER BY VenueID", (DB, SQLdta) => DB.SQLGetId(SQLdta, 0)))
            {
                venues.Add(await Load(venueID));
            }
            return venues;
        }

        /// <summary>
        /// The number of reservations on each product in the period.
        /// </summary>
        public static async Task<List<int>> CountReservationsOnAllProducts(DateTime pDateArrival, DateTime pDateDeparture, string pStartTime, string pEndTime, int pIgnoreResID)
        {
            List<int> productIDs = new List<int>();
            using (IDatabase DB = DatabaseHandler.GetDatabaseHandler())
            {
                CreateReservationsOnProductCommand(DB, "SELECT ProductID", pDateArrival, pDateDeparture, pStartTime, pEndTime, -1, pIgnoreResID);
                using (DbDataReader SQLdta = await DB.ExecuteReader())
                {
                    while (await SQLdta.ReadAsync())
                    {
                        productIDs.Add(await DB.SQLGetId(SQLdta, 0));
                    }
                }
            }
            return productIDs;
        }

        /// <summary>
        /// The reservations (pProductID below 0: on any product) that are not cancelled and overlap
        /// the period; with both times given, a booking within the same days must overlap the times.
        /// </summary>
        private static void CreateReservationsOnProductCommand(IDatabase pDB, string pSelect, DateTime pDateArrival, DateTime pDateDeparture, string pStartTime, string pEndTime, int pProductID, int pIgnoreResID)
        {
            bool byTime = !string.IsNullOrEmpty(pStartTime) && !string.IsNullOrEmpty(pEndTime);
            pDB.CreateCommand(pSelect + " FROM SdReservations WITH (NOLOCK) WHERE ProductID IS NOT NULL AND CancelDate IS NULL AND ReservationID <> @IgnoreResID" +
                (pProductID >= 0 ? " AND ProductID = @ProductID" : "") +
                (byTime ? " AND DateArrival <= @DateDeparture AND DateDepart >= @DateArrival AND (ISNULL(StartTime,'') = '' OR ISNULL(EndTime,'') = '' OR (StartTime < @EndTime AND EndTime > @StartTime))"
                        : " AND DateArrival < @DateDeparture AND DateDepart > @DateArrival"));
            pDB.AddParameter("@IgnoreResID", DbType.Int32, pIgnoreResID);
            pDB.AddParameter("@ProductID", DbType.Int32, pProductID);
            pDB.AddParameter("@DateArrival", DbType.DateTime, pDateArrival);
            pDB.AddParameter("@DateDeparture", DbType.DateTime, pDateDeparture);
            pDB.AddParameter("@StartTime", DbType.String, pStartTime ?? "");
            pDB.AddParameter("@EndTime", DbType.String, pEndTime ?? "");
        }

        /// <summary>
        /// The number of reservations on the product in the period.
        /// </summary>
        public static async Task<int> CountReservationsOnProduct(DateTime pDateArrival, DateTime pDateDeparture, string pStartTime, string pEndTime, int pProductID, int pIgnoreResID)
        {
            using (IDatabase DB = DatabaseHandler.GetDatabaseHandler())
            {
                CreateReservationsOnProductCommand(DB, "SELECT COUNT(*)", pDateArrival, pDateDeparture, pStartTime, pEndTime, pProductID, pIgnoreResID);
                return Convert.ToInt32(await DB.ExecuteScalar());
            }
        }

        /// <summary>
        /// The version of the SQL server.
        /// </summary>
        public static async Task<int> GetSQLVersion()
        {
            return Convert.ToInt32(await SdhQuery.Scalar("SELECT CAST(SERVERPROPERTY('ProductMajorVersion') AS int)"));
        }

        /// <summary>
        /// Runs the stored procedure pName.
        /// </summary>
        public static async Task<int> SetDataSetStoredProcedure1(string pName)
        {
            using (IDatabase DB = DatabaseHandler.GetDatabaseHandler())
            {
                DB.CreateCommand(pName);
                DB.SetCommandType(CommandType.StoredProcedure);
                DB.SetCommandTimeout(0);
                return await DB.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// Runs the database scripts that run in the background.
        /// </summary>
        public static async Task<bool> RunBackgroundScripts()
        {
            DBScripts.Response response = await DBScripts.UpdateDBScripts(await GetVenueID());
            return response.Success;
        }

        /// <summary>
        /// Whether the central reservation system is active for the venue.
        /// </summary>
        public static async Task<bool> CheckCRSActive(int pVenueID)
        {
            return DBUtils.SQLGetObjectBoolean(await SdhQuery.Scalar("SELECT CRSActive FROM SdVenues WITH (NOLOCK) WHERE VenueID = @VenueID", "@VenueID", pVenueID));
        }

        /// <summary>
        /// The ID of the venue of the database.
        /// </summary>
        public static async Task<int> GetVenueID()
        {
            return DBUtils.SQLGetObjectZeroId(await SdhQuery.Scalar("SELECT TOP 1 VenueID FROM SdVenues WITH (NOLOCK) WHERE VenueID > 0 ORDER BY VenueID"));
        }

        /// <summary>
        /// The database scripts that did not run or failed.
        /// </summary>
        /// <remarks>
        /// Result is true when every script of SsScripts ran without an error; Messages names each
        /// one that did not run yet or failed, with its error.
        /// </remarks>
        public static MessagesResponseStruct GetUnprocessedAndErrorScripts()
        {
            MessagesResponseStruct response = new MessagesResponseStruct { Messages = new List<string>() };
            System.Data.DataTable rows = SdlCache.GetDataTable(SdlCache.GetDataSet("SELECT ScriptID,Name,ErrorMessage FROM SsScripts WITH (NOLOCK) WHERE ISNULL(Processed,0) = 0 OR ErrorMessage IS NOT NULL ORDER BY ScriptID", "", null).Result);
            foreach (System.Data.DataRow row in rows.Rows)
            {
                response.Messages.Add("Script " + row[0] + " " + row[1] + (row[2] == DBNull.Value ? ": not run" : ": " + row[2]));
            }
            response.Result = response.Messages.Count == 0;
            return response;
        }
    }
}
