using System;

namespace Infrastructure.Common.Structs.ChannelManagement
{
    /// <summary>
    /// A room type's details as uploaded to and read from the booking engine.
    /// </summary>
    public struct RoomTypeDetails
    {
    }
}
