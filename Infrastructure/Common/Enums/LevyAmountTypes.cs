namespace Infrastructure.Common.Enums
{
    /// <summary>
    /// Whether a levy is a percentage or a fixed amount.
    /// </summary>
    public enum LevyAmountTypes
    {
        Percentage,
    }
}
