using System;

namespace Infrastructure.Common.PMS2WEB.Structs
{
    /// <summary>
    /// An image as the web services send it.
    /// </summary>
    public struct ImageStruct
    {
    }
}
