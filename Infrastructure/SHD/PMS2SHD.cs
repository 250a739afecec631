using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Threading.Tasks;
using DatabaseHandlers;
using DatabaseHandlers.DatabaseInterface;
using Infrastructure.Common.Enums;
using Wrapper;

namespace SHD
{
    /// <summary>
    /// Hands the venue's settings on to the survey interface.
    /// </summary>
    public class PMS2SHD
    {
        /// <summary>
        /// Updates the venue's settings of the survey and Majestic interfaces: posts each venue of
        /// SdVenues with the two flags to SHD (the Garletor API's GarletorVenue/UpdateVenueInfo).
        /// </summary>
        public static async Task UpdateVenueInfo(bool pActivateSurveyInterface, bool pActivateMajesticInterface)
        {
            List<object> vVenues = new List<object>();
            using (IDatabase DB = DatabaseHandler.GetDatabaseHandler())
            {
                DB.CreateCommand("SELECT VenueID, Name FROM SdVenues WITH (NOLOCK) WHERE VenueID IS NOT NULL");
                using (DbDataReader vReader = await DB.ExecuteReader())
                {
                    while (await vReader.ReadAsync())
                    {
                        vVenues.Add(new
                        {
                            VenueID = vReader.GetInt32(0),
                            VenueName = vReader.IsDBNull(1) ? "" : vReader.GetString(1),
                            ActivateSurveyInterface = pActivateSurveyInterface,
                            ActivateMajesticInterface = pActivateMajesticInterface
                        });
                    }
                }
            }

            foreach (object vVenue in vVenues)
            {
                if (!await new CommunicationWrapper(APIs.GarletorAPI).PostAsync<bool>("/GarletorVenue/UpdateVenueInfo", vVenue))
                {
                    throw new InvalidOperationException("SHD did not take the venue's survey settings.");
                }
            }
        }
    }
}
