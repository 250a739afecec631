using System;

namespace Infrastructure.Common.PMS2WEB.Models
{
    /// <summary>
    /// A room as the web services keep it.
    /// </summary>
    public class OnlineRoomModel
    {
        public class ChannelRooms
        {
        }
    }
}
