namespace Infrastructure.Common.Models
{
    /// <summary>
    /// The logo of the online ordering website.
    /// </summary>
    public class OnlineOrderingSetupLogoModel
    {
    }
}
