using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Threading.Tasks;
using DatabaseHandlers.DatabaseInterface;
using Infrastructure.Common.Enums;
using Infrastructure.Common.Models;
using Infrastructure.Common.Structs;

namespace BelraBex
{
    /// <summary>
    /// The housekeeping status of the rooms.
    /// </summary>
    public class SdhProductStatus
    {
        /// <summary>
        /// The status of the room pProductID.
        /// </summary>
        public static SdhProductStatusModel LoadRoomStatus(int pProductID)
        {
            // A room with no status has an empty name.
            return new SdhProductStatusModel
            {
                ProductStatusName = DBUtils.SQLObjectGetString(SdhQuery.Scalar("SELECT S.Name FROM SdlProducts P WITH (NOLOCK) INNER JOIN SdlProductStatuses S WITH (NOLOCK) ON S.ProductStatusID=P.ProductStatusID WHERE P.ProductID=@ProductID",
                    "@ProductID", pProductID).GetAwaiter().GetResult())
            };
        }

        /// <summary>
        /// Whether no product uses the status, so that it may be deactivated.
        /// </summary>
        public static async Task<bool> MayDeactivate(int pProductStatusID)
        {
            return await SdhQuery.Scalar("SELECT TOP 1 ProductID FROM SdlProducts WITH (NOLOCK) WHERE ProductStatusID=@ID", "@ID", pProductStatusID) == null;
        }
    }
}
