namespace Infrastructure.Common.Enums
{
    /// <summary>
    /// How a levy of a rate is charged, as stored in SxRateNameLevy.LevyRateType.
    /// </summary>
    public enum LevyRateTypes
    {
        DepartureLevy,
        Levy,
        TaxIncluded,
    }
}
