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
    /// The venue's rules for cancelling unconfirmed reservations.
    /// </summary>
    public class AutoCancelReservations
    {
        /// <summary>
        /// Loads the venue's auto-cancel settings.
        /// </summary>
        public static async Task<AutoCancelReservationsModel> Load(IDatabase pDB = null)
        {
            throw new NotImplementedException();
        }
    }
}
