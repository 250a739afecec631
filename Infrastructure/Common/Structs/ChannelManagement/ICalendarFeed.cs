using System;

namespace Infrastructure.Common.Structs.ChannelManagement
{
    /// <summary>
    /// A calendar feed.
    /// </summary>
    public class ICalendarFeed
    {
    }
}
