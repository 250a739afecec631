using System;

namespace Infrastructure.Common.Models
{
    /// <summary>
    /// An attraction near the venue.
    /// </summary>
    public class SdlAttractionsModel
    {
    }
}
