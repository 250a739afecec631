/*
 * Holds one venue special on one channel as plain auto-properties, with no logic or validation.
 */
using System;
using System.Collections.Generic;

namespace Infrastructure.Common.PMS2WEB.Models
{
    /// <summary>
    /// A venue special offered on a channel.
    /// </summary>
    public class OnlineChannelVenueSpecialModel
    {
        public int VenueID { get; set; }
        public int ChannelID { get; set; }
        public int ChannelVenueSpecialID { get; set; }
        public int SpecialID { get; set; }
        public string Description { get; set; }
        public DateTime StartDate { get; set; }
        public DateTime EndDate { get; set; }
        /// <summary>
        /// Value1 to Value3 are strings and Value4 and Value5 are longs. The class gives them no
        /// meaning and no checks.
        /// </summary>
        public string Value1 { get; set; }
        public string Value2 { get; set; }
        public string Value3 { get; set; }
        public long Value4 { get; set; }
        public long Value5 { get; set; }
        public int ProductID { get; set; }
        public int PMSProductID { get; set; }
        /// <summary>
        /// RoomTypeIDs starts as null unless it is assigned, so readers must treat null and an
        /// empty list as separate cases.
        /// </summary>
        public List<int> RoomTypeIDs { get; set; }
        public string Voucher { get; set; }
        public int RateNameID { get; set; }
    }
}
