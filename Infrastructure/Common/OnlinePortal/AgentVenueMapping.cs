using System;

namespace Infrastructure.Common.OnlinePortal
{
    /// <summary>
    /// An agent mapped to a venue.
    /// </summary>
    public class AgentVenueMapping
    {
    }
}
