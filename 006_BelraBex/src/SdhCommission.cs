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
    /// The commission of agents on reservations.
    /// </summary>
    public class SdhCommission
    {
        /// <summary>
        /// Raises or corrects the commission of the reservation pResID.
        /// </summary>
        public static async Task CheckCommissionForReservation(int pResID, int pActiveUserID)
        {
            throw new NotImplementedException();
        }
    }
}
