using System;

namespace Infrastructure.Common.Structs.ChannelManagement
{
    /// <summary>
    /// A reservation made from a calendar feed's event.
    /// </summary>
    public class ICalendarFeedToReservationMapping
    {
    }
}
