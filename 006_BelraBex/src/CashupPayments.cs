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
            var lPayments = new List<UserCashupPayments>();
            if (pCashUpIDs == null || pCashUpIDs.Count == 0)
            {
                return lPayments;
            }
            using (IDatabase DB = DatabaseHandler.GetDatabaseHandler())
            {
                // The counted rows without a payment type are the cash denominations.
                DB.CreateCommand("SELECT ISNULL(PaymentTypeID,1), SUM(Total) FROM SXCashUps WITH (NOLOCK) WHERE CashUpNumber IN (" + string.Join(",", pCashUpIDs.Select((x, i) => "@ID" + i)) + ") GROUP BY ISNULL(PaymentTypeID,1)");
                for (int i = 0; i < pCashUpIDs.Count; i++)
                {
                    DB.AddParameter("@ID" + i, System.Data.DbType.Int32, pCashUpIDs[i]);
                }
                using (DbDataReader SQLDta = await DB.ExecuteReader())
                {
                    while (await SQLDta.ReadAsync())
                    {
                        lPayments.Add(new UserCashupPayments { PaymentTypeID = await DB.SQLGetId(SQLDta, 0), Amount = await DB.SQLGetDecimal(SQLDta, 1) });
                    }
                }
            }
            return lPayments;
        }
    }
}
