using System;

namespace Infrastructure.Common.Enums
{
    /// <summary>
    /// How a rate is charged, as stored in the month rates' RateType: 2 is per
    /// room, the rate that a package's extras may not have.
    /// </summary>
    public enum RateTypeConsts
    {
        Unit = 0,
        PersonPerPeron = 1,
        PersonPerRoom = 2
    }
}
