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
    /// The reservation statuses.
    /// </summary>
    public class SdlReservationStatus
    {
        /// <summary>
        /// The reservation status pStatusID.
        /// </summary>
        public static SdlReservationStatusModel GetReservationStatus(int pStatusID)
        {
            throw new NotImplementedException();
        }
    }
}
