namespace Infrastructure.Common.Enums
{
    /// <summary>
    /// How a product is measured, as stored in its MeasurementTypeID.
    /// </summary>
    public enum MeasurementType
    {
        Volume,
        Weight,
    }
}
