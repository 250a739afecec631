namespace Infrastructure.Common.Enums
{
    /// <summary>
    /// How a product is measured, as stored in its MeasurementTypeID (the numbers of
    /// MeasurementTypes): 1 volume, 2 weight, as the stock reports divide bulk quantities.
    /// </summary>
    public enum MeasurementType
    {
        Volume = 1,
        Weight = 2,
    }
}
