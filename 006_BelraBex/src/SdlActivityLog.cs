using System;

namespace BelraBex
{
    /// <summary>
    /// The activity log.
    /// </summary>
    public class SdlActivityLog
    {
    }
}
