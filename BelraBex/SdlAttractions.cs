using System;

namespace BelraBex
{
    /// <summary>
    /// An attraction near the venue.
    /// </summary>
    public class SdlAttractions
    {
    }
}
