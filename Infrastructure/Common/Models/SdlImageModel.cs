using System;

namespace Infrastructure.Common.Models
{
    /// <summary>
    /// An image kept by the venue.
    /// </summary>
    public class SdlImageModel
    {
    }
}
