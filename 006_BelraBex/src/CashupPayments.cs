using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Infrastructure.Common.Models;

namespace BelraBex
{
    /// <summary>
    /// The amounts that users count at their cash-ups.
    /// </summary>
    public class CashupPayments
    {
        /// <summary>
        /// The amounts that the users counted at the cash-ups pCashUpIDs, by payment type.
        /// </summary>
        public static async Task<List<UserCashupPayments>> LoadUserCashPayments(List<int> pCashUpIDs)
        {
            throw new NotImplementedException();
        }
    }
}
