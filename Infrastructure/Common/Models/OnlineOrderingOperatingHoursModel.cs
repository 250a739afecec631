namespace Infrastructure.Common.Models
{
    /// <summary>
    /// The operating hours of online ordering.
    /// </summary>
    public class OnlineOrderingOperatingHoursModel
    {
    }
}
