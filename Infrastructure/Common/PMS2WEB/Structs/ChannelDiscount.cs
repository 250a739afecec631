using System;

namespace Infrastructure.Common.PMS2WEB.Structs
{
    /// <summary>
    /// A discount on a channel.
    /// </summary>
    public struct ChannelDiscount
    {
    }
}
