/*
 * Mirrors the shared RoomTypeDescription type, with ten text properties such as Summary, Space and
 * HouseRules plus a Locale, and converts it in both directions with two Map overloads chosen by
 * argument type. Both overloads copy all ten properties by name, with no trimming or null checks,
 * so empty and null values pass through as they are.
 */
using Infrastructure.Common.PMS2WEB.Structs;

namespace ChannelManagement.Classes
{
    public class RoomTypeDescription
    {
        public string Name { get; set; }
        public string Locale { get; set; }
        public string Summary { get; set; }
        public string Access { get; set; }
        public string Interaction { get; set; }
        public string NeighborOverview { get; set; }
        public string Notes { get; set; }
        public string Space { get; set; }
        public string Transit { get; set; }
        public string HouseRules { get; set; }

        /// <summary>
        /// Shared-to-local conversion; each property is assigned straight from the source, so a
        /// null Locale or Name stays null.
        /// </summary>
        public static RoomTypeDescription Map(Infrastructure.Common.PMS2WEB.Structs.RoomTypeDescription pRoomTypeDescription)
        {
            return new RoomTypeDescription
            {
                Name = pRoomTypeDescription.Name,
                Locale = pRoomTypeDescription.Locale,
                Summary = pRoomTypeDescription.Summary,
                Access = pRoomTypeDescription.Access,
                HouseRules = pRoomTypeDescription.HouseRules,
                Interaction = pRoomTypeDescription.Interaction,
                NeighborOverview = pRoomTypeDescription.NeighborOverview,
                Notes = pRoomTypeDescription.Notes,
                Space = pRoomTypeDescription.Space,
                Transit = pRoomTypeDescription.Transit
            };
        }

        /// <summary>
        /// Local-to-shared conversion; any new property must be added both here and above, or it is
        /// lost when a description goes out and comes back.
        /// </summary>
        public static Infrastructure.Common.PMS2WEB.Structs.RoomTypeDescription Map(RoomTypeDescription pRoomTypeDescription)
        {
            return new Infrastructure.Common.PMS2WEB.Structs.RoomTypeDescription
            {
                Name = pRoomTypeDescription.Name,
                Locale = pRoomTypeDescription.Locale,
                Summary = pRoomTypeDescription.Summary,
                Access = pRoomTypeDescription.Access,
                HouseRules = pRoomTypeDescription.HouseRules,
                Interaction = pRoomTypeDescription.Interaction,
                NeighborOverview = pRoomTypeDescription.NeighborOverview,
                Notes = pRoomTypeDescription.Notes,
                Space = pRoomTypeDescription.Space,
                Transit = pRoomTypeDescription.Transit
            };
        }
    }
}
