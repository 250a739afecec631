using System;

namespace Infrastructure.Common.Structs
{
    /// <summary>
    /// A channel of a venue with the venue's settings on it.
    /// </summary>
    public struct VenueChannelInfo
    {
    }
}
