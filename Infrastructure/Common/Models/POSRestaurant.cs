namespace Infrastructure.Common.Models
{
    /// <summary>
    /// A restaurant of the tablet POS interface.
    /// </summary>
    public class POSRestaurant
    {
    }
}
