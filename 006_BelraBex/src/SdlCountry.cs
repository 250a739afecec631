using System;
using Infrastructure.Common.Models;

namespace BelraBex
{
    public class SdlCountry
    {
        public static string GetCountryString(int pCountryID)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// The name of the country pCountryID.
        /// </summary>
        public static string getName(int pCountryID)
        {
            return GetCountryString(pCountryID);
        }

        /// <summary>
        /// The country whose ID is pCountryID, written as text.
        /// </summary>
        public static SdlCountryModel CountryGet(string pCountryID)
        {
            throw new NotImplementedException();
        }
    }
}
