using System;

namespace BelraBex
{
    public class SdlCountry
    {
        public static string GetCountryString(int pCountryID)
        {
            throw new NotImplementedException();
        }
    }
}
