using System;
using System.Collections.Generic;
using System.Data;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;
using DatabaseHandlers;
using DatabaseHandlers.DatabaseInterface;
using Infrastructure.Common.Models;
using Infrastructure.Common.Structs;
using Newtonsoft.Json;

namespace BelraBex
{
    /// <summary>
    /// The VFMS ESD (fiscal device) interface. The device is reached over HTTP at the venue's
    /// ESDHostName and ESDPort.
    /// </summary>
    public class VFMSESDInterface
    {
        private static readonly HttpClient mClient = new HttpClient { Timeout = TimeSpan.FromSeconds(30) };

        /// <summary>
        /// Sends the transactions to the device.
        /// </summary>
        public static Task<bool> HotelServices(List<SdhTransactionModel> pTransList)
        {
            return send("HotelServices", pTransList);
        }

        /// <summary>
        /// Sends the check-in of the reservations.
        /// </summary>
        public static Task<bool> CheckInRequest(List<SdhReservationModel> pRes)
        {
            return send("CheckIn", pRes);
        }

        /// <summary>
        /// Sends the check-out of the reservations.
        /// </summary>
        public static Task<bool> CheckOut(List<SdhReservationModel> pRes)
        {
            return send("CheckOut", pRes);
        }

        /// <summary>
        /// Links the category to the device's category (ESDCategoryLink), replacing its link.
        /// </summary>
        public static async Task<bool> AddCategoryToLinkTable(ESDCategory pCategory)
        {
            await SdhQuery.Execute("DELETE FROM ESDCategoryLink WHERE CategoryID = @CategoryID", "@CategoryID", pCategory.CategoryID);
            return await SdhQuery.Execute("INSERT INTO ESDCategoryLink (CategoryID,ESDCategoryID,Description) VALUES (@CategoryID,@ESDCategoryID,@Description)",
                "@CategoryID", pCategory.CategoryID, "@ESDCategoryID", pCategory.ESDCategoryID, "@Description", pCategory.Description ?? "") > 0;
        }

        /// <summary>
        /// Posts pData as JSON to the device's route pRoute; whether the device took it.
        /// </summary>
        private static async Task<bool> send(string pRoute, object pData)
        {
            string lHost;
            string lPort;
            using (IDatabase DB = DatabaseHandler.GetDatabaseHandler())
            {
                DB.CreateCommand("SELECT ESDHostName,ESDPort FROM SdVenues WITH (NOLOCK) WHERE VenueID = @VenueID");
                DB.AddParameter("@VenueID", DbType.Int32, SdlCache.ActiveVenue.VenueID);
                using (var lReader = await DB.ExecuteReader())
                {
                    if (!await lReader.ReadAsync())
                    {
                        throw new InvalidOperationException("The venue has no ESD device settings");
                    }
                    lHost = await DB.SQLGetString(lReader, 0);
                    lPort = await DB.SQLGetString(lReader, 1);
                }
            }
            if (string.IsNullOrEmpty(lHost))
            {
                throw new InvalidOperationException("The venue's ESD host name is not set");
            }
            string lUrl = "http://" + lHost + (string.IsNullOrEmpty(lPort) ? "" : ":" + lPort) + "/" + pRoute;
            using (var lContent = new StringContent(JsonConvert.SerializeObject(pData), Encoding.UTF8, "application/json"))
            using (HttpResponseMessage lResponse = await mClient.PostAsync(lUrl, lContent))
            {
                return lResponse.IsSuccessStatusCode;
            }
        }
    }
}
