using System;
using Infrastructure.Common.Models;

namespace Infrastructure.Common.PMS2WEB.Structs
{
    /// <summary>
    /// An image of a room type.
    /// </summary>
    public struct RoomTypeImageStruct
    {
        public int ProductTypeID;
        public SdlImageModel Image1;
        public SdlImageModel Image2;
        public SdlImageModel Image3;
        public SdlImageModel Image4;
    }
}
