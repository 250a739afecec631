/*
 * Holds one room for the web services. The nested ChannelRooms links a product and its type to a
 * channel property with an export flag. It shares no instance with the outer class, so the two are
 * filled separately.
 */
using System;

namespace Infrastructure.Common.PMS2WEB.Models
{
    /// <summary>
    /// A room as the web services keep it.
    /// </summary>
    public class OnlineRoomModel
    {
        public int ProductID { get; set; }
        public int ProductTypeID { get; set; }
        public int RoomID { get; set; }
        public int DispSequence { get; set; }
        public string ProductName { get; set; }
        public string Description { get; set; }
        public int VenueID { get; set; }
        public int MaxPax { get; set; }
        public class ChannelRooms
        {
            public bool ExportToCalendarFile { get; set; }
            public int ProductID { get; set; }
            public int ProductTypeID { get; set; }
            public int ChannelPropertyID { get; set; }
        }
    }
}
