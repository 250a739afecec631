namespace Infrastructure.Common.Enums
{
    /// <summary>
    /// Enumerations of the rates.
    /// </summary>
    public static class DefEnums
    {
        /// <summary>
        /// How a rate is charged, as stored with the month rates (the numbers of
        /// RateTypeConsts): 2 is per room, the rate that a package's extras may not have.
        /// </summary>
        public enum RateType
        {
            Unit = 0,
            PersonPerPeron = 1,
            PersonPerRoom = 2
        }
    }
}
