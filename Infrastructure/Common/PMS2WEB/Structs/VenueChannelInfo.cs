using System;

namespace Infrastructure.Common.PMS2WEB.Structs
{
    /// <summary>
    /// A channel of a venue with the venue's settings on it, as the web services send it.
    /// </summary>
    public struct VenueChannelInfo
    {
    }
}
