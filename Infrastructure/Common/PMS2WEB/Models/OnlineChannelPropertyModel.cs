using System;

namespace Infrastructure.Common.PMS2WEB.Models
{
    /// <summary>
    /// A property that a venue has on a channel.
    /// </summary>
    public class OnlineChannelPropertyModel
    {
    }
}
