using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Infrastructure.Common.Models;
using Infrastructure.Common.Structs;

namespace BelraBex
{
    /// <summary>
    /// The logos of online ordering.
    /// </summary>
    public class OnlineOrderingSetupLogo
    {
        /// <summary>
        /// The logo of the online ordering setup.
        /// </summary>
        public static Task<OnlineOrderingSetupLogoModel> LoadOnlineSetupLogo()
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// The website logo pImageID.
        /// </summary>
        public static Task<string> LoadOnlineOrderingWebsiteLogo(int pImageID)
        {
            throw new NotImplementedException();
        }
    }
}
