using System;

namespace Infrastructure.Common.PMS2WEB.Structs
{
    /// <summary>
    /// An image of a room type.
    /// </summary>
    public struct RoomTypeImageStruct
    {
    }
}
