using System;

namespace Infrastructure.Common.PMS2WEB.Models
{
    /// <summary>
    /// A room type as the web services keep it.
    /// </summary>
    public class OnlineRoomTypeModel
    {
        public class RoomTypeBedSetup
        {
        }

        public class OnlineRoomTypeFacility
        {
        }

        public class PolicySetup
        {
        }

        public class ChannelRoomType
        {
        }
    }
}
