namespace Infrastructure.Common.Models
{
    /// <summary>
    /// The settings of online ordering.
    /// </summary>
    public class OnlineOrderingSetupModel
    {
    }
}
