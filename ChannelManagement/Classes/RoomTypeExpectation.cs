/*
 * Mirrors the shared RoomTypeExpectation type, a Type and a Details string, and converts it both
 * ways through two Map overloads. Each overload copies both values unchanged, and the direction is
 * chosen by the argument's type.
 */
using Infrastructure.Common.PMS2WEB.Structs;
using System;

namespace ChannelManagement.Classes
{
    public class RoomTypeExpectation
    {
        public string Type { get; set; }
        public string Details { get; set; }

        public static RoomTypeExpectation Map(Infrastructure.Common.PMS2WEB.Structs.RoomTypeExpectation pRoomTypeExpectation)
        {
            return new RoomTypeExpectation
            {
                Type = pRoomTypeExpectation.Type,
                Details = pRoomTypeExpectation.Details
            };
        }

        public static Infrastructure.Common.PMS2WEB.Structs.RoomTypeExpectation Map(RoomTypeExpectation pRoomTypeExpectation)
        {
            return new Infrastructure.Common.PMS2WEB.Structs.RoomTypeExpectation
            {
                Type = pRoomTypeExpectation.Type,
                Details = pRoomTypeExpectation.Details
            };
        }
    }
}
