using System;

namespace BelraBex
{
    /// <summary>
    /// The fee policies of a channel property.
    /// </summary>
    public class SdlFeePolicies
    {
    }
}
