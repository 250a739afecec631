using System;
using System.Collections.Generic;
using System.Threading.Tasks;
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
        /// The countries.
        /// </summary>
        public static List<SdlCountryModel> GetPOSCountries()
        {
            throw new NotImplementedException();
        }
    }
}
