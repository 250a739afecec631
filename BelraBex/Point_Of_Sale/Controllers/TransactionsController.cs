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
    /// The POS transactions.
    /// </summary>
    public class TransactionsController
    {
        /// <summary>
        /// The product of the transaction (-1 when it has none).
        /// </summary>
        public static async Task<int> GetProductIDFromPOSTransaction(int pTranID)
        {
            return DBUtils.SQLObjectGetId(await SdhQuery.Scalar("SELECT ProductID FROM SdTransactions WITH (NOLOCK) WHERE TransactionID = @TransactionID", "@TransactionID", pTranID));
        }
    }
}
