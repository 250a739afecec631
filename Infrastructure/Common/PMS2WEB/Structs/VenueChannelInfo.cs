using System;
using System.Collections.Generic;
using Infrastructure.Common.PMS2WEB.Models;

namespace Infrastructure.Common.PMS2WEB.Structs
{
    /// <summary>
    /// A channel of a venue with the venue's settings on it, as the web services send it.
    /// </summary>
    public class VenueChannelInfo
    {
        public OnlineChannelModel mChannel;
        public OnlineVenueChannelModel mVenueChannel;
        public List<int> ProductIDs;
    }
}
