using System;

namespace Infrastructure.Common.PMS2WEB.Structs
{
    /// <summary>
    /// An image uploaded to the web services.
    /// </summary>
    public struct IPMS2WEBImageStruct
    {
        public string Image;
        public string ImageFieldName;
        public int TagID;
        public string TableName;
    }
}
