/*
 * Holds one room type with the settings exchanged with the web services: capacity limits,
 * per-channel names and categories, check-in text, prices and stay limits. The nested classes
 * describe bed setups, facilities, rate-to-room-type policy pairs and a per-channel room type.
 * They are separate types, so a ChannelRoomType is not kept in step with the outer capacity
 * fields.
 */
using System;
using System.Collections.Generic;

namespace Infrastructure.Common.PMS2WEB.Models
{
    /// <summary>
    /// A room type as the web services keep it.
    /// </summary>
    public class OnlineRoomTypeModel
    {
        public string ProductTypeName { get; set; }
        public int ProductTypeID { get; set; }
        public int DisplaySequence { get; set; }
        public int VenueID { get; set; }
        /// <summary>
        /// MaxPax, MaxPaxAdults, MaxPaxChildren and the three MaxPaxChild values are separate ints.
        /// No rule ties the total to its parts, so MaxPax 2 with MaxPaxAdults 4 is accepted as it
        /// stands.
        /// </summary>
        public int MaxPax { get; set; }
        public int MaxPaxChild1 { get; set; }
        public int MaxPaxChild2 { get; set; }
        public int MaxPaxChild3 { get; set; }
        public string OnlineRoomType { get; set; }
        public string ChannelName { get; set; }
        public string BookingComName { get; set; }
        public int BookingComRoomTypeID { get; set; }
        public string AirBNBName { get; set; }
        public string AirBNBCategory { get; set; }
        public string AirBNBPropertyGroup { get; set; }
        public string AirBNBPropertyCategory { get; set; }
        /// <summary>
        /// CheckInDays and DayOfWeekMinNights are free strings whose format the class neither
        /// defines nor checks.
        /// </summary>
        public string CheckInDays { get; set; }
        /// <summary>
        /// Facilities and BedSetups stay null unless they are assigned.
        /// </summary>
        public List<OnlineRoomTypeModel.OnlineRoomTypeFacility> Facilities { get; set; }
        public string ChildPolicy { get; set; }
        /// <summary>
        /// FloorSize is a double while the prices are decimals, and no unit is stated.
        /// </summary>
        public double FloorSize { get; set; }
        public bool Smoking { get; set; }
        public bool AllowEvents { get; set; }
        public List<OnlineRoomTypeModel.RoomTypeBedSetup> BedSetups { get; set; }
        public string CheckInOption { get; set; }
        public string CheckInInstruction { get; set; }
        public bool AllowRTBLeadTime { get; set; }
        public bool AllowRTBMaxNights { get; set; }
        public int BookingLeadTime { get; set; }
        /// <summary>
        /// DefaultPrice, WeekendPrice and PricePerExtraPerson are decimals with no range checks.
        /// </summary>
        public decimal DefaultPrice { get; set; }
        public decimal WeekendPrice { get; set; }
        public string DayOfWeekMinNights { get; set; }
        public decimal PricePerExtraPerson { get; set; }
        /// <summary>
        /// MinNights, MaxNights, MaxDaysNotice, BookingLeadTime and TurnoverDays are plain ints,
        /// and nothing ensures that MinNights does not exceed MaxNights.
        /// </summary>
        public int MaxDaysNotice { get; set; }
        public int MaxNights { get; set; }
        public int MinNights { get; set; }
        public int TurnoverDays { get; set; }
        public int ChannelPropertyID { get; set; }
        public string ProductTypeDescription { get; set; }
        public string BookingComRoomCode { get; set; }
        public int MaxPaxAdults { get; set; }
        public int MaxPaxChildren { get; set; }
        public string BrochureLink { get; set; }
        public string DisplayTime { get; set; }
        public bool AlwaysVisible { get; set; }
        public string VideoLink { get; set; }
        public bool IsDorm { get; set; }
        public class RoomTypeBedSetup
        {
            public int ChannelPropertyID { get; set; }
        }

        public class OnlineRoomTypeFacility
        {
            public int ChannelPropertyID { get; set; }
            public int ChannelID { get; set; }
            public string Description { get; set; }
        }

        /// <summary>
        /// PolicySetup pairs a rate name with a room type and carries each one as both an ID and a
        /// display name.
        /// </summary>
        public class PolicySetup
        {
            public int RateNameID { get; set; }
            public int ProductTypeID { get; set; }
            public string RateName { get; set; }
            public string ProductTypeName { get; set; }
        }

        /// <summary>
        /// ChannelRoomType holds its own copy of the capacity fields for one channel property.
        /// </summary>
        public class ChannelRoomType
        {
            public int ProductTypeID { get; set; }
            public int ChannelPropertyID { get; set; }
            public int MaxPax { get; set; }
            public int MaxPaxAdult { get; set; }
            public int MaxPaxChildren { get; set; }
            public int MaxPaxChild1 { get; set; }
            public int MaxPaxChild2 { get; set; }
            public int MaxPaxChild3 { get; set; }
            public string OnlineRoomType { get; set; }
            public string ChannelName { get; set; }
        }
    }
}
