using System;
using System.Collections.Generic;
using System.Data;
using System.Threading.Tasks;
using DatabaseHandlers;
using DatabaseHandlers.DatabaseInterface;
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
        public static async Task<bool> UpdatePOSFloatAmount(decimal pFloatAmount, int pUserID)
        {
            return await SdhQuery.Execute("UPDATE SdUsers SET FloatAmount = @FloatAmount WHERE UserID = @UserID", "@FloatAmount", pFloatAmount, "@UserID", pUserID) > 0;
        }

        /// <summary>
        /// Whether POS cash-ups are outstanding (of the user, or of anyone when -1): transactions
        /// rung up on a terminal that no cash-up has taken yet.
        /// </summary>
        public static async Task<bool> AnyOutstandingPOSCashups(int pUserID = -1)
        {
            return Convert.ToInt32(await SdhQuery.Scalar("SELECT COUNT(*) FROM SdTransactions WITH (NOLOCK) WHERE CashUpNumber IS NULL AND TerminalID IS NOT NULL" + (pUserID > 0 ? " AND UserID = @UserID" : ""), "@UserID", pUserID)) > 0;
        }

        /// <summary>
        /// Whether the user has an open cash-up for another revenue centre: transactions not yet
        /// cashed up, rung up on a terminal of another revenue centre.
        /// </summary>
        public static async Task<bool> UserHasCashupForDifferentRevenue(int pRevenueID, int pUserID)
        {
            return Convert.ToInt32(await SdhQuery.Scalar("SELECT COUNT(*) FROM SdTransactions T WITH (NOLOCK) INNER JOIN SdPOSTerminals PTS WITH (NOLOCK) ON PTS.TerminalNo = T.TerminalID" +
                " WHERE T.CashUpNumber IS NULL AND T.UserID = @UserID AND PTS.RevGroup <> @RevenueID", "@UserID", pUserID, "@RevenueID", pRevenueID)) > 0;
        }
    }
}
