using System.Threading.Tasks;
using System.Collections.Generic;
using Infrastructure.Common.Models;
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

        public static bool GetRateIsPackage(int pRateNameID)
        {
            throw new NotImplementedException();
        }

        public static string GetRateName(int pRateNameID)
        {
            throw new NotImplementedException();
        }

        public static Task<bool> IsConfOnlyRate(int pRateNameID)
        {
            throw new NotImplementedException();
        }

        public static bool IsPackageInclusive(int pRateNameID)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Whether the package rate pRateNameID may be offered on a channel, the own website or another.
        /// </summary>
        public static Task<bool> IsValidChannelPackage(int pRateNameID, bool pOwnWebsiteChannel)
        {
            throw new NotImplementedException();
        }

        public static Task<List<SdhRateNameModel>> LoadAll(bool pActiveOnly)
        {
            throw new NotImplementedException();
        }

        public static SdhRateNameModel LoadRateName(int pRateNameID)
        {
            throw new NotImplementedException();
        }
    }
}
