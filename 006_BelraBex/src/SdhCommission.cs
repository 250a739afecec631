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
        /// Raises or corrects the commission of the reservation pResID, on pDB when given.
        /// </summary>
        public static async Task CheckCommissionForReservation(int pResID, int pActiveUserID, IDatabase pDB = null, DbTransaction pDBTran = null)
        {
            throw new NotImplementedException();
        }
    }
}
