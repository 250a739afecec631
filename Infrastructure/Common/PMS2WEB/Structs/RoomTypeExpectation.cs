using System;

namespace Infrastructure.Common.PMS2WEB.Structs
{
    /// <summary>
    /// A room type expectation: its type and details.
    /// </summary>
    public struct RoomTypeExpectation
    {
        public string Type;
        public string Details;
    }
}
