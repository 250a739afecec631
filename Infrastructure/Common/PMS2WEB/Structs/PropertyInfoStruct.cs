/*
 * Bundles a property's channel data in one value: the channel property, fee policies, rooms, room
 * rate setups and a restaurant. Being a struct, its copies refer to the same lists, which stay
 * null until set.
 */
using System;
using System.Collections.Generic;
using Infrastructure.Common.PMS2WEB.Models;
using Infrastructure.Common.Models;

namespace Infrastructure.Common.PMS2WEB.Structs
{
    /// <summary>
    /// A property's details on a booking channel.
    /// </summary>
    public struct PropertyInfoStruct
    {
        public List<SdlFeePoliciesModel> FeePolicies;
        public OnlineChannelPropertyModel ChannelProperty;
        public List<OnlineRoomTypeModel.PolicySetup> RoomRateSetups;
        public List<OnlineRoomTypeModel> Rooms;
        public SdlRestaurantModel Restaurant;
    }
}
