using System;

namespace Infrastructure.Common.PMS2WEB.Structs
{
    /// <summary>
    /// A request to cancel a channel reservation.
    /// </summary>
    public struct CancelChannelRes
    {
    }
}
