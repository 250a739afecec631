namespace Infrastructure.Common.Models
{
    /// <summary>
    /// The logo of the online ordering website.
    /// </summary>
    public class OnlineOrderingSetupLogoModel
    {
        public int ImageID { get; set; }
        public string Image { get; set; }
    }
}
