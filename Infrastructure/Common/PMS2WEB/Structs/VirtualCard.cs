using System;

namespace Infrastructure.Common.PMS2WEB.Structs
{
    /// <summary>
    /// A virtual credit card sent with a channel booking.
    /// </summary>
    public struct VirtualCard
    {
    }
}
