using System;

namespace Infrastructure.Common.Structs.ChannelManagement
{
    /// <summary>
    /// A calendar feed of a room.
    /// </summary>
    public struct ICalendarFeedDtoStruct
    {
    }
}
