/*
 * Holds one image's bytes with the venue, channel and tag IDs it belongs to and its caption. It
 * also holds the names of the table and fields that the image, the tags and the main flag are
 * stored under.
 */
using System;

namespace Infrastructure.Common.PMS2WEB.Structs
{
    /// <summary>
    /// An image as the web services send it.
    /// </summary>
    public struct ImageStruct
    {
        public byte[] Image;
        public int Tag2ID;
        public int TagID;
        public int VenueID;
        public bool IsMain;
        public string Amenity;
        public string Caption;
        public string TableName;
        public string ImageFieldName;
        public string TagFieldName;
        public string Tag2FieldName;
        public string IsMainFieldName;
        public int ChannelID;
    }
}
