using System.Collections.Generic;

namespace Infrastructure.Common.Models
{
    /// <summary>
    /// A country (SdlCountries).
    /// </summary>
    public class SdlCountryModel
    {
        public int CountryID { get; set; }
        public string Name { get; set; }

        /// <summary>
        /// The country's ID under its shorter name.
        /// </summary>
        public int ID { get { return CountryID; } set { CountryID = value; } }

        public bool HasDivisions { get; set; }
        public List<SdlDivisionModel> Divisions { get; set; }
    }
}
