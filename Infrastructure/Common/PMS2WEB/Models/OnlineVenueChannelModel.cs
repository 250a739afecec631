using System;

namespace Infrastructure.Common.PMS2WEB.Models
{
    /// <summary>
    /// A venue's settings on one channel.
    /// </summary>
    public class OnlineVenueChannelModel
    {
    }
}
