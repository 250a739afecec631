using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Infrastructure.Common.Models;
using Infrastructure.Common.Structs;

namespace BelraBex.Point_Of_Sale.Controllers
{
    /// <summary>
    /// The POS cash-ups.
    /// </summary>
    public class CashupController
    {
        /// <summary>
        /// Sets the user's float.
        /// </summary>
        public static Task<bool> UpdatePOSFloatAmount(decimal pFloatAmount, int pUserID)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Whether POS cash-ups are outstanding (of the user, or of anyone when -1).
        /// </summary>
        public static Task<bool> AnyOutstandingPOSCashups(int pUserID = -1)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Whether the user has an open cash-up for another revenue centre.
        /// </summary>
        public static Task<bool> UserHasCashupForDifferentRevenue(int pRevenueID, int pUserID)
        {
            throw new NotImplementedException();
        }
    }
}
