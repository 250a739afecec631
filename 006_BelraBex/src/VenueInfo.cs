using System;

namespace BelraBex
{
    /// <summary>
    /// The active venue's settings.
    /// </summary>
    public class VenueInfo
    {
    }
}
