using System;

namespace BelraBex
{
    /// <summary>
    /// Rate names and packages.
    /// </summary>
    public class SdhRateName
    {
        public static bool IsPackage(int pPackageID)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// The description of the rate name pRateNameID.
        /// </summary>
        public static string GetRateDescription(int pRateNameID)
        {
            throw new NotImplementedException();
        }
    }
}
