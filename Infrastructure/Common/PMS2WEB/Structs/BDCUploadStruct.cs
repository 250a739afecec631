using System;
using System.Collections.Generic;
using Infrastructure.Common.PMS2WEB.Models;

namespace Infrastructure.Common.PMS2WEB.Structs
{
    /// <summary>
    /// A property's details and rate setups as uploaded to a booking channel.
    /// </summary>
    public struct BDCUploadStruct
    {
        public int VenueID;
        public string GeneralFirstname;
        public string GeneralLastname;
        public List<string> PaymentTypes;
        public OnlineChannelPropertyModel ChannelProperty;
        public List<OnlineRoomTypeModel.PolicySetup> RoomTypeRateSetup;
        public bool UploadInfoToBookingCom;
    }
}
