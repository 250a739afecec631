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
    /// The group reservations.
    /// </summary>
    public class SdhGroupReservation
    {
        /// <summary>
        /// Moves the charges of the group pGroupResID to or from its master folio.
        /// </summary>
        public static async Task ChangeGroupAllocation(int pGroupResID, bool pChargeMaster)
        {
            throw new NotImplementedException();
        }
    }
}
