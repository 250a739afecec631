using System;
using System.Collections.Generic;
using System.Data;
using System.Threading.Tasks;
using DatabaseHandlers;
using DatabaseHandlers.DatabaseInterface;
using Infrastructure.Common.Models;
using Infrastructure.Common.Structs;

namespace BelraBex
{
    /// <summary>
    /// The logos of online ordering (OnlineOrderingImages).
    /// </summary>
    public class OnlineOrderingSetupLogo
    {
        /// <summary>
        /// The logo of the online ordering setup (ID 0 when it has none).
        /// </summary>
        public static async Task<OnlineOrderingSetupLogoModel> LoadOnlineSetupLogo()
        {
            int lImageID;
            lImageID = DBUtils.SQLGetObjectZeroId(await SdhQuery.Scalar("SELECT TOP 1 LogoImageID FROM OnlineOrderingSetup WITH (NOLOCK) WHERE OnlineOrderingSetupID > 0 ORDER BY OnlineOrderingSetupID"));
            return new OnlineOrderingSetupLogoModel { ImageID = lImageID, Image = lImageID > 0 ? await LoadOnlineOrderingWebsiteLogo(lImageID) : "" };
        }

        /// <summary>
        /// The website logo pImageID.
        /// </summary>
        public static async Task<string> LoadOnlineOrderingWebsiteLogo(int pImageID)
        {
            return (await SdhQuery.Scalar("SELECT Image FROM OnlineOrderingImages WITH (NOLOCK) WHERE ImageID = @ImageID", "@ImageID", pImageID)) as string ?? "";
        }
    }
}
