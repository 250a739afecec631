using System;
using Infrastructure.Common.Models;

namespace BelraBex
{
    /// <summary>
    /// Members of SdlVenueInfo that the program uses and none of its pieces holds.
    /// </summary>
    public partial class SdlVenueInfo
    {
        /// <summary>
        /// Whether pVenue has a support agreement in force; pMessage tells why not.
        /// </summary>
        public static bool CheckSupportAgreement(SdlVenueInfoModel pVenue, out string pMessage)
        {
            throw new NotImplementedException();
        }
    }
}
