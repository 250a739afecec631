namespace Infrastructure.Common.Models
{
    /// <summary>
    /// A restaurant of the tablet POS interface.
    /// </summary>
    public class POSRestaurant
    {
        public int RestaurantID { get; set; }
        public string TabletPOSName { get; set; }
        public string TabletPOSCode { get; set; }
    }
}
