using System;
using System.Collections.Generic;
using Infrastructure.Common.PMS2WEB.Models;

namespace Infrastructure.Common.Structs
{
    /// <summary>
    /// A channel of a venue with the venue's settings on it.
    /// </summary>
    public struct VenueChannelInfo
    {
        public OnlineChannelModel Channel;
        public OnlineVenueChannelModel VenueChannel;
        public List<int> ProductIDs;
    }
}
