using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Threading.Tasks;
using DatabaseHandlers;
using DatabaseHandlers.DatabaseInterface;
using Infrastructure.Common.Enums;
using Infrastructure.Common.Models;
using Infrastructure.Common.Structs;
using Infrastructure.Common.Utilities;
using Wrapper;

namespace BelraBex
{
    /// <summary>
    /// The interface that sends room availability to the reservation service.
    /// </summary>
    public class SRSInterface
    {
        /// <summary>
        /// Sends the availability that the reservation pResID changes: the web services reset the
        /// availability of its room's product on every channel (-1).
        /// </summary>
        public static async Task AddAvail(int pResID)
        {
            int lProductID;
            lProductID = DBUtils.SQLGetObjectZeroId(await SdhQuery.Scalar("SELECT ProductID FROM SdReservations WITH (NOLOCK) WHERE ReservationID = @ReservationID", "@ReservationID", pResID));
            if (lProductID > 0)
            {
                await resetAvailability(lProductID);
            }
        }

        /// <summary>
        /// Sends the venue's reservations to the reservation service again: the availability of
        /// rooms of the active reservations that have not departed, each room once.
        /// </summary>
        public static async Task ResendSRSReservations()
        {
            foreach (int lProductID in await SdhQuery.Items("SELECT DISTINCT ProductID FROM SdReservations WITH (NOLOCK) WHERE IsActive = " + DatabaseHandler.SQLBoolean(true) + " AND DateDepart >= @Today AND ProductID IS NOT NULL ORDER BY ProductID",
                (DB, lReader) => DB.SQLGetId(lReader, 0), "@Today", Methods.GetCurrentDate().Date))
            {
                await resetAvailability(lProductID);
            }
        }

        private static Task<bool> resetAvailability(int pProductID)
        {
            return new CommunicationWrapper(APIs.WebServices).PostAsync<bool>($"/SdlReservation/ResetAvailabilityNew?venueID={SdlCache.ActiveVenue.VenueID}&pChannelID=-1&pProductID={pProductID}");
        }
    }
}
