/*
 * Saves the venue's three Google hotel settings to PMS2WEB. It loads the cached venue info,
 * overwrites those fields, converts it to an online venue model and posts it. The active venue in
 * SdlCache is updated, and an activity logged, only after the server accepts the change.
 */
using Infrastructure.Common;
using Infrastructure.Common.Enums;
using Infrastructure.Common.Models;
using Infrastructure.Common.Structs;
using Logging;
using BelraBex;
using System;
using System.Threading.Tasks;
using Wrapper;
using static ChannelManagement.GoogleHotels;

namespace ChannelManagement
{
    public class GoogleHotels
    {
        /// <summary>
        /// Struct which defines all the Lordalia Google hotel settings
        /// that must be saved at venue level
        /// </summary>
        public struct LordaliaGoogleHotelSettings
        {
            public string GoogleHotelPropertyName;
            public bool GoogleHotelActivated;
            public bool GoogleHotelLinked;
        }

        /// <summary>
        /// Upload lordalia Google hotel settings
        /// </summary>
        public static async Task<ResponseStruct> UploadLordaliaGoogleHotelSettings(LordaliaGoogleHotelSettings pData, int pActiveUserID)
        {
            // Starts from the full cached venue info, so every other field in the post comes from
            // the cache.
            var venueInfoModel = await VenueInfo.LoadFromCache();

            venueInfoModel.GoogleHotelPropertyName = pData.GoogleHotelPropertyName;
            venueInfoModel.GoogleHotelActive = pData.GoogleHotelActivated;
            venueInfoModel.GoogleHotelLinked = pData.GoogleHotelLinked;

            var onlineVenueModel = await Wrapper.Venue.GetOnlineVenueFromVenueInfo(venueInfoModel);
            var communications = new CommunicationWrapper(APIs.PMS2WEB);
            var updateResult = await communications.PostAsync<bool>("/SdlVenue/UploadLordaliaVenueInfo_V2", onlineVenueModel);

            // On false nothing in SdlCache changes, so the cache keeps matching what the server
            // last accepted; exceptions are not caught and reach the caller.
            if (updateResult)
            {
                SdlCache.ActiveVenue.GoogleHotelPropertyName = pData.GoogleHotelPropertyName;
                SdlCache.ActiveVenue.GoogleHotelActive = pData.GoogleHotelActivated;
                SdlCache.ActiveVenue.GoogleHotelLinked = pData.GoogleHotelLinked;

                await SdlActivityLog.AddActivity("User updated lordalia Google hotel settings", ActivityCategory.Connect, -1, pActiveUserID);
                return new ResponseStruct { Result = true };
            }

            return new ResponseStruct { Result = false };
        }
    }
}
