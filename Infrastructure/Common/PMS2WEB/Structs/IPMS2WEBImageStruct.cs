using System;

namespace Infrastructure.Common.PMS2WEB.Structs
{
    /// <summary>
    /// An image uploaded to the web services.
    /// </summary>
    public struct IPMS2WEBImageStruct
    {
    }
}
