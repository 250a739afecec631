/*
 * Records one stock loss as a new SdlStockLoss row, timestamped by the database server.
 */
using System;
using System.Data;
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
    /// The stock lost on cancelled sales.
    /// </summary>
    public class StockLoss
    {
        /// <summary>
        /// Saves the stock loss pModel.
        /// </summary>
        public static async Task Save(StockLossModel pModel)
        {
            // Every ID goes through SQLSetIdParm before binding. DateCreated uses the server's
            // GETDATE(), not the application clock. The parameters @DepartmentID and @AreaID fill
            // the SalesDepartmentID and StorageAreaID columns.
            await SdhQuery.Execute("INSERT INTO SdlStockLoss (TransactionID,PosTabID,ProductID,Quantity,Reason,SalesDepartmentID,StorageAreaID,DateCreated) VALUES (@TransactionID,@PosTabID,@ProductID,@Quantity,@Reason,@DepartmentID,@AreaID,GETDATE())",
                "@TransactionID", DBUtils.SQLSetIdParm(pModel.TransactionID), "@PosTabID", DBUtils.SQLSetIdParm(pModel.PosTabID), "@ProductID", DBUtils.SQLSetIdParm(pModel.ProductID), "@Quantity", pModel.Quantity,
                "@Reason", pModel.Reason, "@DepartmentID", DBUtils.SQLSetIdParm(pModel.SalesDepartmentID), "@AreaID", DBUtils.SQLSetIdParm(pModel.StorageAreaID));
        }
    }
}
