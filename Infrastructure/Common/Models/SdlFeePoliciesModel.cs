using System;

namespace Infrastructure.Common.Models
{
    /// <summary>
    /// A fee policy of the venue.
    /// </summary>
    public class SdlFeePoliciesModel
    {
    }
}
