using System;

namespace Infrastructure.Common.Enums
{
    /// <summary>
    /// How a rate is charged, as stored in the month rates' RateType.
    /// </summary>
    public enum RateTypeConsts
    {
        Unit,
        PersonPerPeron,
        PersonPerRoom
    }
}
