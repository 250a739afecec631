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
            throw new NotImplementedException();
        }

        /// <summary>
        /// Whether no product uses the status, so that it may be deactivated.
        /// </summary>
        public static Task<bool> MayDeactivate(int pProductStatusID)
        {
            throw new NotImplementedException();
        }
    }
}
