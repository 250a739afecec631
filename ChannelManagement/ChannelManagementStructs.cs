/*
 * Groups the data shapes used by channel management under one outer class: one mutable class for
 * an active special and several structs that carry room types, channel bundles, images, rates,
 * room setups and channel lists between the PMS side and the web models. Most members are value
 * types, so assigning one or reading it from a List gives a copy, and code that changes a struct
 * in a list must write it back by index, as Venue.GetVenueChannelsRates does.
 */
using Infrastructure.Common.Models;
using Infrastructure.Common.PMS2WEB.Models;
using Infrastructure.Common.Structs;
using BelraBex;
using System;
using System.Collections.Generic;

using Infrastructure.Common.PMS2WEB.Structs;
using VenueChannelInfo = Infrastructure.Common.PMS2WEB.Structs.VenueChannelInfo;


namespace ChannelManagement
{
    /// <summary>
    /// Acts only as a container with no members of its own, so the nested types are reached as
    /// ChannelManagementStructs.Name.
    /// </summary>
    public class ChannelManagementStructs
    {
        /// <summary>
        /// Unlike the others this is a class, so instances are shared by reference, and RoomTypeIDs
        /// is null until it is set.
        /// </summary>
        public class LordaliaActiveSpecial
        {
            public int SpecialID { get; set; }
            public string Description { get; set; }
            public DateTime StartDate { get; set; }
            public DateTime EndDate { get; set; }
            public string Value1 { get; set; }
            public string Value2 { get; set; }
            public string Value3 { get; set; }
            public long Value4 { get; set; }
            public long Value5 { get; set; }
            public int ProductID { get; set; }
            public List<int> RoomTypeIDs { get; set; }
            public string Voucher { get; set; }
            public int RateNameID { get; set; }
            public int PMSProductID { get; set; }
        }

        /// <summary>
        /// CheckInDays is the only auto-property here; the rest are plain fields, and both lists
        /// are null in a default value until assigned.
        /// </summary>
        public struct InternetRoomTypeDetails
        {
            public int ProductTypeID;
            public string Name;
            public string Description;
            public string CheckInDays { get; set; }
            public string ChildPolicy;
            public double FloorSize;
            public bool Smoking;
            public int BookingComRoomTypeID;
            public List<OnlineRoomTypeModel.RoomTypeBedSetup> BedSetups;
            public List<OnlineRoomTypeModel.OnlineRoomTypeFacility> Facilities;
        }

        /// <summary>
        /// Collects everything that belongs to one channel in one value; copying it copies only the
        /// references to the lists and models, so the copies share them.
        /// </summary>
        public struct ChannelsStruct
        {
            public VenueChannelInfo Channel;
            public List<OnlineRoomTypeModel.PolicySetup> Policies;
            public List<OnlineRoomTypeModel.PolicySetup> CancelPolicies;
            public List<SdlFeePoliciesModel> FeePolicies;
            public List<SdlAttractions> Attractions;
            public SdlRestaurantModel Restaurant;
            public SdlVenueInfoModel VenueInfo;
            public List<int> SelectedRoomIDs;
            public List<RatesSetup> SelectedRates;
            public List<OnlineRoomTypeModel> WebRoomTypes;
            public List<SdlImage> GalleryImages;
            public List<BDCPromotionModel> Promotions;
            public List<OnlineChannelVenueSpecialModel> VenueSpecials;
            public SdlImage WebsiteLogo;
            public List<RoomTypeImageStruct> RoomTypeImages;
            public List<BDCOpportunityModel> Opportunities;
            public OnlineChannelPropertyModel ChannelProperty;
            public List<OnlineRoomTypeModel> OnlineRoomTypes;
            public string HotelCode;
        }

        public struct ImageStruct
        {
            public Int32 ImageID;
            public Int32 BDCTagID;
            public String Base64Image;
            public Boolean IsMain;
            public string Amenity;
            public string Caption;
        }

        /// <summary>
        /// Venue.GetVenueChannelsRates fills RateNameID and Channels from a parsed entry, then
        /// fills the name, description, LastDate and IsPackage from the matching rate record;
        /// Display is not set there.
        /// </summary>
        public struct RateStruct
        {
            public int RateNameID;
            public bool Display;
            public string RateName;
            public string RateDescription;
            public DateTime LastDate;
            public bool IsPackage;
            public string Channels;
        }

        /// <summary>
        /// Venue.GetUploadRoomRoomTypes builds these with Uploaded and IsDorm both false.
        /// </summary>
        public struct RoomsSetup
        {
            public int ProductID;
            public int ProductTypeID;
            public string ProductName;
            public string ProductTypeName;
            public bool Uploaded;
            public bool IsDorm;
        }

        public struct VenueChannelInfos
        {
            public List<VenueChannelInfo> Channels;
            public List<OnlineChannelPropertyModel> ChannelProperties;
        }
    }
}
