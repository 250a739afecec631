using System;

namespace Infrastructure.Common.PMS2WEB.Models
{
    /// <summary>
    /// A venue special offered on a channel.
    /// </summary>
    public class OnlineChannelVenueSpecialModel
    {
    }
}
