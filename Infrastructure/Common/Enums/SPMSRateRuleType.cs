using System;

namespace Infrastructure.Common.Enums
{
    /// <summary>
    /// The kinds of stay rule of a rate, as the web services number them.
    /// </summary>
    public enum SPMSRateRuleType
    {
    }
}
