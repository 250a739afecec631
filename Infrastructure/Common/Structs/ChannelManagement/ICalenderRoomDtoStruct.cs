using System;

namespace Infrastructure.Common.Structs.ChannelManagement
{
    /// <summary>
    /// A room with its calendar feeds.
    /// </summary>
    public struct ICalenderRoomDtoStruct
    {
    }
}
