using DatabaseHandlers;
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
            // A new receipt takes the next number; a saved one keeps it and is written again.
            IDatabase DB = pDB ?? DatabaseHandler.GetDatabaseHandler();
            try
            {
                bool lIsNew = pModel.ReceiptID <= 0;
                if (lIsNew)
                {
                    pModel.ReceiptID = await SdhTransaction.nextID("SdReceipts", DB, pDBTran);
                }
                DB.CreateCommand(lIsNew
                    ? "INSERT INTO SdReceipts (ReceiptID,TransactionID,VenueID,DateCreated,Comments,UserID) VALUES (@ReceiptID,@TranID,@VenueID,@Date,@Comments,@UserID)"
                    : "UPDATE SdReceipts SET TransactionID=@TranID,VenueID=@VenueID,DateCreated=@Date,Comments=@Comments,UserID=@UserID WHERE ReceiptID=@ReceiptID", pDBTran);
                DB.AddParameter("@ReceiptID", System.Data.DbType.Int32, pModel.ReceiptID);
                DB.AddParameter("@TranID", System.Data.DbType.Int32, SdhTransaction.dbID(pModel.TransactionID));
                DB.AddParameter("@VenueID", System.Data.DbType.Int32, SdhTransaction.dbID(pModel.VenueID));
                DB.AddParameter("@Date", System.Data.DbType.DateTime, DBUtils.SQLSetDateTimeParm(pModel.DateCreated));
                DB.AddParameter("@Comments", System.Data.DbType.String, (object)pModel.Comments ?? DBNull.Value);
                DB.AddParameter("@UserID", System.Data.DbType.Int32, SdhTransaction.dbID(pActiveUserID));
                await DB.ExecuteNonQuery();
            }
            finally
            {
                if (pDB == null) DB.Dispose();
            }
            return pModel;
        }
    }
}
