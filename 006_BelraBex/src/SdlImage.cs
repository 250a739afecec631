using System;

namespace BelraBex
{
    /// <summary>
    /// An image kept by the venue.
    /// </summary>
    public class SdlImage
    {
    }
}
