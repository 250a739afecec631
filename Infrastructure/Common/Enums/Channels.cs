using System;

namespace Infrastructure.Common.Enums
{
    /// <summary>
    /// Channels by their IDs.
    /// </summary>
    public enum Channels
    {
        eWeb = 1,
        eCRS = 2,
        BookingCom = 545,
        AirBNB = 549
    }
}
