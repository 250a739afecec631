using System;

namespace Infrastructure.Common.PMS2WEB.Structs
{
    /// <summary>
    /// A room type's description texts in one locale.
    /// </summary>
    public struct RoomTypeDescription
    {
    }
}
