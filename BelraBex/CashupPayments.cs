using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Linq;
using DatabaseHandlers;
using DatabaseHandlers.DatabaseInterface;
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
            if (pCashUpIDs == null || pCashUpIDs.Count == 0)
            {
                return new List<UserCashupPayments>();
            }
            // The counted rows without a payment type are the cash denominations.
            return await SdhQuery.Items("SELECT ISNULL(PaymentTypeID,1), SUM(Total) FROM SXCashUps WITH (NOLOCK) WHERE CashUpNumber IN (" + string.Join(",", pCashUpIDs.Select((x, i) => "@ID" + i)) + ") GROUP BY ISNULL(PaymentTypeID,1)",
                async (DB, SQLDta) => new UserCashupPayments { PaymentTypeID = await DB.SQLGetId(SQLDta, 0), Amount = await DB.SQLGetDecimal(SQLDta, 1) }, pCashUpIDs.SelectMany((x, i) => new object[] { "@ID" + i, x }).ToArray());
        }
    }
}
