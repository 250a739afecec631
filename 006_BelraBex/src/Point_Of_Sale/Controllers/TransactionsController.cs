using System;
using System.Collections.Generic;
using System.Threading.Tasks;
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
        /// The product of the transaction.
        /// </summary>
        public static Task<int> GetProductIDFromPOSTransaction(int pTranID)
        {
            throw new NotImplementedException();
        }
    }
}
