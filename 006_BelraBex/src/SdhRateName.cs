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
    }
}
