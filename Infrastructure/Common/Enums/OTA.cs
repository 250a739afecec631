using System;

namespace Infrastructure.Common.Enums
{
    /// <summary>
    /// The online travel agents, by their channel IDs.
    /// </summary>
    public enum OTA
    {
        Bookingscom = 545
    }
}
