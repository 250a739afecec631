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
    /// The interface that sends room availability to the reservation service.
    /// </summary>
    public class SRSInterface
    {
        /// <summary>
        /// Sends the availability that the reservation pResID changes.
        /// </summary>
        public static async Task AddAvail(int pResID)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Sends the venue's reservations to the reservation service again.
        /// </summary>
        public static async Task ResendSRSReservations()
        {
            throw new NotImplementedException();
        }
    }
}
