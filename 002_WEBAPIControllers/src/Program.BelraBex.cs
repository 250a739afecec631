using System;
using BelraBex;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Logging;

namespace WEBAPI
{
    public partial class Program
    {
        /// <summary>
        /// Hands the settings to the business logic and brings the database's scripts up to date
        /// (DBScripts) for the venue of the database.
        /// </summary>
        private static void StartBelraBex(IConfiguration pConfiguration, ILogger pLogger)
        {
            ConfigResolver.Configure(pConfiguration["Databases:AuthPrefix"], pConfiguration["Databases:Merchant"]);
            int venueID = SdlVenueInfo.GetVenueID().Result;
            try
            {
                DBScripts.UpdateDBScripts(venueID).Wait();
            }
            catch (Exception e)
            {
                // The server still serves; the failed update is in the log and runs again at the next start.
                pLogger.LogError(e, "Could not update the database scripts of venue {VenueID}", venueID);
            }
        }
    }
}
