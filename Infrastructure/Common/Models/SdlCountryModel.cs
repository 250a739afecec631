namespace Infrastructure.Common.Models
{
    /// <summary>
    /// A country.
    /// </summary>
    public class SdlCountryModel
    {
    }
}
