using System;

namespace Infrastructure.Common.PMS2WEB.Structs
{
    /// <summary>
    /// A channel contract's details.
    /// </summary>
    public struct ContractDetailsStruct
    {
        public int VenueID;
        public int ChannelID;
    }
}
