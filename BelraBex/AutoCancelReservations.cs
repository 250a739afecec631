using DatabaseHandlers;
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Threading.Tasks;
using DatabaseHandlers.DatabaseInterface;
using Infrastructure.Common.Enums;
using Infrastructure.Common.Models;
using Infrastructure.Common.Structs;

namespace BelraBex
{
    /// <summary>
    /// The venue's rules for cancelling unconfirmed reservations.
    /// </summary>
    public class AutoCancelReservations
    {
        /// <summary>
        /// Loads the venue's auto-cancel settings.
        /// </summary>
        public static async Task<AutoCancelReservationsModel> Load(IDatabase pDB = null)
        {
            // The venue's own settings: the days after creation (or before arrival) that an
            // unconfirmed reservation is cancelled.
            IDatabase DB = pDB ?? DatabaseHandler.GetDatabaseHandler();
            try
            {
                DB.CreateCommand("SELECT TOP 1 AutoCancelByCreatedDate,AutoCancelDays FROM SdVenues WITH (NOLOCK)" + (SdlCache.ActiveVenue != null ? " WHERE VenueID=" + SdlCache.ActiveVenue.VenueID : ""));
                using (DbDataReader SQLdta = await DB.ExecuteReader(true))
                {
                    AutoCancelReservationsModel lModel = new AutoCancelReservationsModel();
                    if (await SQLdta.ReadAsync())
                    {
                        lModel.ByCreatedDate = await DB.SQLGetBoolean(SQLdta, 0);
                        lModel.CancelDays = await DB.SQLGetInt(SQLdta, 1);
                    }
                    return lModel;
                }
            }
            finally
            {
                if (pDB == null) DB.Dispose();
            }
        }
    }
}
