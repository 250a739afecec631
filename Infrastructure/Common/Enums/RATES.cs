namespace Infrastructure.Common.Enums
{
    /// <summary>
    /// Rate names with a fixed meaning, as SdReservations.RateNameID stores them: a reservation on
    /// a custom rate has no rate name, which DBUtils.SQLObjectGetId reads as -1.
    /// </summary>
    public enum RATES
    {
        CUSTOM = -1
    }
}
