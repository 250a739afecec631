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
    /// The receipts of payments.
    /// </summary>
    public class SdhReceipts
    {
        /// <summary>
        /// Saves the receipt pModel.
        /// </summary>
        public static async Task<SdhReceiptsModel> Save(SdhReceiptsModel pModel, int pActiveUserID, IDatabase pDB = null, DbTransaction pDBTran = null)
        {
            throw new NotImplementedException();
        }
    }
}
