using System;

namespace Infrastructure.Common.PMS2WEB.Models
{
    /// <summary>
    /// A channel as the web services keep it.
    /// </summary>
    public class OnlineChannelModel
    {
    }
}
