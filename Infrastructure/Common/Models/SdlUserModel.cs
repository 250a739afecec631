namespace Infrastructure.Common.Models
{
    /// <summary>
    /// A user of the property.
    /// </summary>
    public class SdlUserModel
    {
    }
}
