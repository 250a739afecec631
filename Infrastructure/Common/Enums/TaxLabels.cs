namespace Infrastructure.Common.Enums
{
    /// <summary>
    /// The tax labels printed on fiscal slips.
    /// </summary>
    public enum TaxLabels
    {
        A,
        ExemptZeroRate,
        T,
        X,
    }
}
