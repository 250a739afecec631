using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using DatabaseHandlers;
using DatabaseHandlers.DatabaseInterface;
using Infrastructure.Common.Models;
using Infrastructure.Common.Structs;

namespace BelraBex
{
    /// <summary>
    /// The address background image of online ordering.
    /// </summary>
    public class OnlineOrderingSetupAddressBackGround
    {
        /// <summary>
        /// The address background image of the setup (empty when there is none).
        /// </summary>
        public static async Task<OnlineOrderingSetupAddressBackGroundModel> LoadAddressBackGround()
        {
            return new OnlineOrderingSetupAddressBackGroundModel { Image = (await SdhQuery.Scalar("SELECT TOP 1 AddressBackGroundImage FROM OnlineOrderingSetup WITH (NOLOCK) WHERE OnlineOrderingSetupID > 0 ORDER BY OnlineOrderingSetupID")) as string ?? "" };
        }
    }
}
