namespace Infrastructure.Common.Enums
{
    /// <summary>
    /// How a stock product is measured, as SdlProducts.MeasurementTypeID stores it: 0 in units,
    /// 1 by volume (a bulk product's stock in millilitres, shown per litre, divided by 1000), 2 by
    /// weight (shown per kilogram, divided by 1,000,000). The reports name the same numbers in
    /// several ways.
    /// </summary>
    public enum MeasurementTypes
    {
        Unit = 0,
        Units = 0,
        Quantity = 0,
        Volume = 1,
        volume = 1,
        Litres = 1,
        Grams = 1,
        Mass = 2,
        Weight = 2,
        weight = 2,
        Kilogram = 2,
        Milliliters = 2
    }
}
