using System;
using System.Threading.Tasks;
using Infrastructure.Common.Models;

namespace Wrapper
{
    /// <summary>
    /// Converts venue settings to the web services' form.
    /// </summary>
    public class Venue
    {
        /// <summary>
        /// The venue's settings in the form that the web services keep.
        /// </summary>
        public static Task<Infrastructure.Common.PMS2WEB.Models.OnlineVenueModel> GetOnlineVenueFromVenueInfo(SdlVenueInfoModel pVenueInfo)
        {
            throw new NotImplementedException();
        }
    }
}
