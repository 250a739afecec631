namespace Infrastructure.Common.Models
{
    /// <summary>
    /// A country (SdlCountries).
    /// </summary>
    public class SdlCountryModel
    {
        public int CountryID { get; set; }
        public string Name { get; set; }
    }
}
