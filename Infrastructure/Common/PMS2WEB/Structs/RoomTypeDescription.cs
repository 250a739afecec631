using System;

namespace Infrastructure.Common.PMS2WEB.Structs
{
    /// <summary>
    /// A room type's description texts in one locale.
    /// </summary>
    public struct RoomTypeDescription
    {
        public string Name;
        public string Locale;
        public string Summary;
        public string Access;
        public string HouseRules;
        public string Interaction;
        public string NeighborOverview;
        public string Notes;
        public string Space;
        public string Transit;
    }
}
