namespace Infrastructure.Common.Enums
{
    /// <summary>
    /// Enumerations of the rates.
    /// </summary>
    public static class DefEnums
    {
        /// <summary>
        /// How a rate is charged, as stored with the month rates.
        /// </summary>
        public enum RateType
        {
            PersonPerRoom,
            PersonPerPeron,
            Unit
        }
    }
}
