using System;

namespace Infrastructure.Common.Enums
{
    /// <summary>
    /// The kinds of room that a booking channel knows.
    /// </summary>
    public enum WebRoomTypes
    {
        HotelRoom
    }
}
