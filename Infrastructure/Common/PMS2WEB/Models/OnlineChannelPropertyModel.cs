using System;

namespace Infrastructure.Common.PMS2WEB.Models
{
    /// <summary>
    /// A property that a venue has on a channel.
    /// </summary>
    public class OnlineChannelPropertyModel
    {
        public string TaxRegNo { get; set; }
        public int VenueID { get; set; }
        public bool CAPIAuthorised { get; set; }
        public int ChannelPropertyID { get; set; }
        public string HotelCode { get; set; }
        public int ChannelID { get; set; }
        public string PropertyName { get; set; }
    }
}
