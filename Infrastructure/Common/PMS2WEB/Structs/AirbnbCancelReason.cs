using System;

namespace Infrastructure.Common.PMS2WEB.Structs
{
    /// <summary>
    /// A cancellation reason and its sub reasons.
    /// </summary>
    public struct AirbnbCancelReason
    {
    }
}
