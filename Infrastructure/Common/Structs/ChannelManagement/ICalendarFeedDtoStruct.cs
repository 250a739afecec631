using System;

namespace Infrastructure.Common.Structs.ChannelManagement
{
    /// <summary>
    /// A calendar feed of a room.
    /// </summary>
    public struct ICalendarFeedDtoStruct
    {
        public int ICalendarFeedID;
        public int ProductID;
        public string URL;
        public string Name;
        public bool HasEvents;
        public bool IsActive;
    }
}
