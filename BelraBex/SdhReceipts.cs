/*
 * Writes a payment receipt to SdReceipts, either inserting it under a newly issued number or
 * rewriting the existing row, optionally inside a caller's database handler and transaction.
 */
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
            bool lIsNew = pModel.ReceiptID <= 0;
            // SdhTransaction.nextID issues the number on pDB and pDBTran when they are given, so
            // the number comes from the same transaction as the insert.
            if (lIsNew)
            {
                pModel.ReceiptID = await SdhTransaction.nextID("SdReceipts", pDB, pDBTran);
            }
            // The user recorded is pActiveUserID, not a value on the model, and a null Comments is
            // sent as DBNull. The same model is returned, now carrying its ReceiptID.
            await SdhQuery.Execute(lIsNew
                ? "INSERT INTO SdReceipts (ReceiptID,TransactionID,VenueID,DateCreated,Comments,UserID) VALUES (@ReceiptID,@TranID,@VenueID,@Date,@Comments,@UserID)"
                : "UPDATE SdReceipts SET TransactionID=@TranID,VenueID=@VenueID,DateCreated=@Date,Comments=@Comments,UserID=@UserID WHERE ReceiptID=@ReceiptID", pDB, pDBTran,
                "@ReceiptID", pModel.ReceiptID, "@TranID", SdhTransaction.dbID(pModel.TransactionID), "@VenueID", SdhTransaction.dbID(pModel.VenueID), "@Date", DBUtils.SQLSetDateTimeParm(pModel.DateCreated), "@Comments", (object)pModel.Comments ?? DBNull.Value, "@UserID", SdhTransaction.dbID(pActiveUserID));
            return pModel;
        }
    }
}
