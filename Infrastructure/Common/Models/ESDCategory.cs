namespace Infrastructure.Common.Models
{
    /// <summary>
    /// A category of the ESD (fiscal device) interface.
    /// </summary>
    public class ESDCategory
    {
    }
}
