/*
 * Static loaders that read reservation rows into SdhReservationModel objects. Most overloads first
 * check their input and return an empty list or a new model for the active venue. Otherwise they
 * hand a query built by selectQueryString or getQueryString to doLoad, passing along the caller's
 * database and transaction. LoadRes instead builds its own SELECT over SdReservations, opens its
 * own database handler and maps each row by column position. It logs any exception and then
 * rethrows it. SdlCache.ActiveVenue supplies the venue for new models and the default rate name.
 */
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Data.SqlClient;
using System.Threading.Tasks;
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
        #region static methods

        /// <summary>
        /// Forwards to the Load list overload, which returns an empty list when the list holds no
        /// IDs.
        /// </summary>
        public static async Task<List<SdhReservationModel>> LoadReservations(List<int> pResIDs, IDatabase DB = null, DbTransaction pDBTran = null)
        {
            return await Load(pResIDs, DB, pDBTran);
        }

        public static async Task<List<SdhReservationModel>> LoadReservations(string pWhere, List<DBParam> pParams = null, IDatabase DB = null, DbTransaction pDBTran = null)
        {
            // A null or empty filter returns an empty list without touching the database.
            if (string.IsNullOrEmpty(pWhere))
            {
                return new List<SdhReservationModel>();
            }
            return await Load(pWhere, pParams, DB, pDBTran);
        }

        public static async Task<SdhReservationModel> Load(Guid pWebGUID, IDatabase DB = null, DbTransaction pDBTran = null)
        {
            // Guid.Empty yields a new unsaved model for the active venue. Any other value takes
            // the first element of doLoad's result directly.
            return Object.Equals(pWebGUID, Guid.Empty) ? new SdhReservationModel(SdlCache.ActiveVenue.VenueID) :
                (await doLoad(selectQueryString(pWebGUID), null, DB, pDBTran))[0];
        }

        public static async Task<SdhReservationModel> Load(int pResID, IDatabase DB = null, DbTransaction pDBTran = null)
        {
            // IDs of zero or below, such as 0 or -1, give a new model for the active venue instead
            // of running a query.
            if (pResID <= 0) return new SdhReservationModel(SdlCache.ActiveVenue.VenueID);
            List<SdhReservationModel> resList = await doLoad(selectQueryString(pResID), null, DB, pDBTran);
            // When no row matches, this also falls back to a new model for the active venue.
            return resList.Count > 0 ? resList[0] : new SdhReservationModel(SdlCache.ActiveVenue.VenueID);
        }

        public static async Task<List<SdhReservationModel>> Load(string pWhere, List<DBParam> pParams = null, IDatabase DB = null, DbTransaction pDBTran = null)
        {
            if (string.IsNullOrEmpty(pWhere)) { return new List<SdhReservationModel>(); }
            // pWhere is appended directly to the base query from getQueryString, so it must
            // continue that query, for example as a WHERE clause. pParams supply the values for
            // its parameters.
            return await doLoad(getQueryString() + pWhere, pParams, DB, pDBTran);
        }

        public static async Task<List<SdhReservationModel>> Load(List<int> pReserIDs, IDatabase DB = null, DbTransaction pDBTran = null)
        {
            // Only Count is checked, so an empty list returns without running a query.
            if (pReserIDs.Count <= 0) { return new List<SdhReservationModel>(); }
            return await doLoad(selectQueryString(pReserIDs), null, DB, pDBTran);
        }

        /// <summary>
        /// Alias that forwards unchanged to LoadRes.
        /// </summary>
        public static async Task<List<SdhReservationModel>> LoadResers(string pWhere)
        {
            return await LoadRes(pWhere);
        }

        public static async Task<List<SdhReservationModel>> LoadRes(string pWhere)
        {
            List<SdhReservationModel> resers = new List<SdhReservationModel>();

            try
            {
                // This column order fixes the reader ordinals used below, from 0 for ReservationID
                // to 15 for CustomRateID. pWhere follows the table name and NOLOCK hint, so it
                // must be a filter or ordering clause.
                string qryStr = "SELECT ReservationID,VenueID,Agent_AccountID,ProductID,RateNameID,DateCreated,DateArrival,DateDepart,Adults,Child1,Child2,Child3,IsActive,CancelDate,AccomodationTotal,CustomRateID FROM " +
                    "SdReservations WITH (NOLOCK) " + pWhere;

                // Opens its own handler rather than taking a caller's database or transaction, and
                // disposes it when reading ends.
                using (IDatabase DB = DatabaseHandlers.DatabaseHandler.GetDatabaseHandler(""))
                {
                    DB.CreateCommand(qryStr, null);
                    using (DbDataReader SQLdta = await DB.ExecuteReader(true))
                    {
                        while (await SQLdta.ReadAsync())
                        {
                            SdhReservationModel res = new SdhReservationModel
                            {
                                ReservationID = SQLdta.GetInt32(0),
                                VenueID = SQLdta.GetInt32(1),
                                AgentID = await DB.SQLGetId(SQLdta, 2),
                                ProductID = await DB.SQLGetId(SQLdta, 3),
                                RateNameID = await DB.SQLGetId(SQLdta, 4)
                            };

                            // A rate name of zero or below is replaced by the active venue's
                            // default reservation rate name.
                            if (res.RateNameID <= 0) { res.RateNameID = SdlCache.ActiveVenue.DefaultReservationRateNameID; }

                            res.DateCreated = SQLdta.GetDateTime(5);
                            res.DateArrival = SQLdta.GetDateTime(6);
                            res.DateDeparture = SQLdta.GetDateTime(7);
                            res.Adults = SQLdta.GetInt16(8);
                            res.Child1 = SQLdta.GetInt16(9);
                            res.Child2 = SQLdta.GetInt16(10);
                            res.Child3 = SQLdta.GetInt16(11);
                            res.IsActive = SQLdta.GetBoolean(12);
                            // A null cancel date becomes the current date from
                            // Methods.GetCurrentDate, and a null accommodation total becomes zero.
                            res.CancelDate = await SQLdta.IsDBNullAsync(13) ? Methods.GetCurrentDate() : SQLdta.GetDateTime(13);
                            res.AccommodationTotal = await SQLdta.IsDBNullAsync(14) ? Decimal.Zero : SQLdta.GetDecimal(14);
                            res.CustomRateID = await DB.SQLGetId(SQLdta, 15);
                            // Saved is set only when an active venue is cached.
                            if (SdlCache.ActiveVenue != null) res.Saved = true;
                            // OriginalClass holds a snapshot of the state as loaded. The list
                            // receives a separate clone rather than res itself.
                            res.OriginalClass = res.Clone();
                            resers.Add(res.Clone());
                        }
                    }
                }
            }
            catch (Exception Ex)
            {
                // Logs against the active venue's ID, then rethrows so the caller receives the
                // original exception.
                CustomLogger.CreateLog(SdlCache.ActiveVenue.VenueID, LordaliaLogType.SDA_DATA_ERROR, "", Ex);
                throw;
            }

                return resers;
        }
        #endregion static methods
    }
}
