/*
 * A room type's details: its counts and occupancy limits, texts, up to four images with a changed
 * flag for each, and its display settings and facilities.
 */
using System;
using System.Collections.Generic;
using Infrastructure.Common.PMS2WEB.Models;

namespace Infrastructure.Common.Structs.ChannelManagement
{
    /// <summary>
    /// A room type's details as uploaded to and read from the booking engine.
    /// </summary>
    public struct RoomTypeDetails
    {
        public int ProductTypeID;
        public string Name;
        public int RoomCount;
        public string Description;
        public string ChildPolicy;
        public int MaxGuests;
        public int MaxAdults;
        public int MaxChildren;
        public int MaxChild1;
        public int MaxChild2;
        public int MaxChild3;
        /// <summary>
        /// The image strings pair by number with the Image1Changed to Image4Changed flags below.
        /// The struct never sets those flags itself, so whoever fills it must keep them in step.
        /// </summary>
        public string Image1;
        public string Image2;
        public string Image3;
        public string Image4;
        public string VideoLink;
        /// <summary>
        /// This holds DateTime.MinValue until it is set.
        /// </summary>
        public DateTime DisplayDateTime;
        public int DisplaySequence;
        public bool AlwaysVisible;
        public bool Smoking;
        public double FloorSize;
        public string BrochureLink;
        /// <summary>
        /// The facilities list is null until it is set.
        /// </summary>
        public List<OnlineRoomTypeModel.OnlineRoomTypeFacility> Facilities;
        public bool Image1Changed;
        public bool Image2Changed;
        public bool Image3Changed;
        public bool Image4Changed;
    }
}
