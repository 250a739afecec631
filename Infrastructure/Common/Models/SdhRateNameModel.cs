namespace Infrastructure.Common.Models
{
    /// <summary>
    /// A rate name.
    /// </summary>
    public class SdhRateNameModel
    {
    }
}
