/*
 * Carries a room calendar export's venue and product IDs and an active flag, with no logic.
 */
using System;

namespace Infrastructure.Common.Structs.ChannelManagement
{
    /// <summary>
    /// A room's calendar export.
    /// </summary>
    public class ICalendarRoomExportICalendarDto
    {
        public int VenueID { get; set; }
        public int ProductID { get; set; }
        public bool IsActive { get; set; }
    }
}
