/*
 * One calendar feed record: its URL and name, the product and venue it belongs to, flags for
 * events and for being active, and its creation date.
 */
using System;

namespace Infrastructure.Common.Structs.ChannelManagement
{
    /// <summary>
    /// A calendar feed.
    /// </summary>
    public class ICalendarFeed
    {
        public int ICalendarFeedID { get; set; }
        public string URL { get; set; }
        public string Name { get; set; }
        public bool HasEvents { get; set; }
        public bool IsActive { get; set; }
        public int ProductID { get; set; }
        public int VenueID { get; set; }
        public DateTime DateCreated { get; set; }
    }
}
