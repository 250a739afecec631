using System;
using System.Collections.Generic;
using Infrastructure.Common.Models;
using Infrastructure.Common.Structs;

namespace BelraBex.Point_Of_Sale.Controllers
{
    /// <summary>
    /// The countries as the POS reads them.
    /// </summary>
    public class CountriesController
    {
        /// <summary>
        /// The countries with their divisions.
        /// </summary>
        public static List<SdlCountryModel> GetPOSCountries()
        {
            return SdlCountry.LoadAll();
        }
    }
}
