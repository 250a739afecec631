/*
 * A room with its product type, the list of its calendar feeds, and a flag for exporting it to a
 * calendar file.
 */
using System;
using System.Collections.Generic;

namespace Infrastructure.Common.Structs.ChannelManagement
{
    /// <summary>
    /// A room with its calendar feeds.
    /// </summary>
    public struct ICalenderRoomDtoStruct
    {
        public int ProductID;
        public string ProductName;
        public int ProductTypeID;
        public string ProductTypeName;
        public List<ICalendarFeedDtoStruct> Feeds;
        public bool ExportToICalendarFile;
    }
}
