namespace Infrastructure.Common.Models
{
    /// <summary>
    /// The address background image of the online ordering website.
    /// </summary>
    public class OnlineOrderingSetupAddressBackGroundModel
    {
        public string Image { get; set; }
    }
}
