using System;

namespace Infrastructure.Common.PMS2WEB.Models
{
    /// <summary>
    /// A product type as the web services keep it.
    /// </summary>
    public class OnlineProductTypeModel
    {
        public int ChannelID { get; set; }
        public int VenueID { get; set; }
        public string Type { get; set; }
        public string Description { get; set; }
        public bool Levy1Applied { get; set; }
        public bool Levy2Applied { get; set; }
        public bool Taxed { get; set; }
    }
}
