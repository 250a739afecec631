using System;
using Infrastructure.Common.Models;
using System.Threading.Tasks;
using System.Collections.Generic;

namespace BelraBex
{
    /// <summary>
    /// Members of SdhTransaction that the program uses and none of its other pieces holds.
    /// </summary>
    public partial class SdhTransaction
    {
        /// <summary>
        /// The SQL condition that a row of pTable is a deposit.
        /// </summary>
        public static string GetIsDepositString(string pTable)
        {
            throw new NotImplementedException();
        }
    

        /// <summary>
        /// The transactions of the point-of-sale table pPosTabID.
        /// </summary>
        public static Task<List<SdhTransactionModel>> LoadPosTableTransactions(int pPosTabID)
        {
            throw new NotImplementedException();
        }
    }
}
