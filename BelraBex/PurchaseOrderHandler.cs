/*
 * Validates a purchase order and writes its header and detail rows to the database inside one
 * transaction. SavePurchaseOrderData first runs validateSaveData, which reports problems through
 * the shared ResponseStruct, and stops when Result is false. It then updates or inserts the header
 * row, and then either batch-inserts all detail rows or updates, inserts and deletes them row by
 * row when details for the order already exist. Any step that affects no rows rolls back and
 * returns an error response. Exceptions are logged, wrapped and rethrown, and the transaction and
 * database handler are disposed on every exit.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using DatabaseHandlers.DatabaseInterface;
using System.Data.Common;
using Infrastructure.Common.Models;
using Infrastructure.Common.Structs;
using System.Data;
using Logging;
using Infrastructure.Common.Enums;

namespace BelraBex
{
    /// <summary>
    /// Class to handle purchase order logic
    /// </summary>
    public class PurchaseOrderHandler
    {
        /// <summary>
        /// Method to Validate data before saving
        /// </summary>
        /// <param name="pPurchaseOrderData">Purchase order data to save</param>
        private static void validateSaveData(PurchaseOrderData pPurchaseOrderData,ref ResponseStruct pResponse)
        {
            // Result is cleared first, so every early return below leaves it false. Only passing
            // all three checks reaches the assignment to true at the end, and
            // SavePurchaseOrderData stops on a false Result.
            pResponse.Result=false;
            try
            {
                // The order number may come from the data object or from its header, and this
                // check fails only when both are null or empty. The null-conditional on Header
                // keeps the check from throwing when Header is missing, so that case falls through
                // to the next check.
                if (string.IsNullOrEmpty(pPurchaseOrderData.OrderNumber) && string.IsNullOrEmpty(pPurchaseOrderData.Header?.OrderNumber))
                {
                    pResponse.CaptionText="Error on purchase order";
                    pResponse.MessageText="No order number specified";
                    return;
                }
                // Every later step of the save reads its header columns from Header.
                if (pPurchaseOrderData.Header==(null))
                {
                    pResponse.CaptionText=("Error on Header");
                    pResponse.MessageText="No purchase order header to save";
                    return;
                }
                // A null or empty list fails here. This guarantees that Details[0], which the save
                // reads several times, exists and that the GoodsID list used by the delete
                // statement is never empty.
                if (pPurchaseOrderData.Details == (null) || pPurchaseOrderData.Details.Count == 0)
                {
                    pResponse.CaptionText = ("Error on Table Details");
                    pResponse.MessageText = "No purchase order details to save";
                    return;
                }
            }
            catch (Exception ex)
            {
                // The error is logged against the active venue's ID and rethrown wrapped, so a
                // failure inside validation reaches the caller as an exception rather than as a
                // false Result.
                CustomLogger.CreateLog(SdlCache.ActiveVenue.VenueID, default(LordaliaLogType), "",ex, false, LordaliaLogCategory.Debug);
                throw new Exception("Error validating PO data", ex);
            }

            pResponse.Result = true;
        }

        /// <summary>
        /// Save PO data to database
        /// </summary>
        /// <param name="pPurchaseOrderData">Purchase order data to save</param>
        /// <returns>Goods ID saved</returns>
        public async static Task<ResponseStruct> SavePurchaseOrderData(PurchaseOrderData pPurchaseOrderData)
        {
            // These defaults describe success. ID stays -1 because nothing below assigns it, and
            // the caption and message are replaced only when a step fails.
            ResponseStruct response = new ResponseStruct()
            {
                ID = -1,
                Result = true,
                CaptionText = "Success",
                MessageText = "Purchase Order Saved Successfully",
            };

            // validateSaveData fills response in place through ref. On failure its caption and
            // message are returned as they are, and no database work is started.
            validateSaveData(pPurchaseOrderData, ref response);
            if (!response.Result)
            {
                return response;
            }
            //Check if exists
            bool blOrderExists = await DBUtils.Exists("SdlPurchaseOrderHeader", "WHERE OrderNumber=" + DBUtils.SQLString(pPurchaseOrderData.OrderNumber));
            IDatabase database = DatabaseHandlers.DatabaseHandler.GetDatabaseHandler("");
            // Every header and detail command below is created with this transaction, so all the
            // writes commit or roll back together.
            DbTransaction transaction = await database.BeginTransaction();
            // The outer try/finally always disposes the transaction and the database. The middle
            // try commits or rolls back, and the two inner tries wrap header and detail errors in
            // their own messages.
            try
            {
                try
                {
                    try
                    {
                        String sql = "";
                        // An UPDATE is used only when the order already exists and both order
                        // numbers match; otherwise a new header is inserted. Example: if the order
                        // exists and both numbers are "A", the header is updated; if the header
                        // holds "B" instead, a new header row is inserted.
                        if (blOrderExists && pPurchaseOrderData.OrderNumber == pPurchaseOrderData.Header.OrderNumber)
                        {
                            // The UPDATE finds its row by InternalOrderNumber, not by OrderNumber.
                            // Strings go through DBUtils.SQLString and booleans through
                            // SQLBoolean, numbers are concatenated as text, and only the two dates
                            // are bound as parameters.
                            sql = "UPDATE SdlPurchaseOrderHeader " +
                                "SET OrderNumber=" + DBUtils.SQLString(pPurchaseOrderData.Header.OrderNumber) +
                                " ,InternalOrderNumber=" + DBUtils.SQLString(pPurchaseOrderData.Header.InternalOrderNumber) +
                                " ,CaptureDateTime=@CaptureDateTime" +
                                " ,DeliveryDateTime=@DeliveryDateTime" +
                                " ,TaxPercent=" + pPurchaseOrderData.Header.TaxPercentage +
                                " ,DiscountAmount=" + pPurchaseOrderData.Header.DiscountAmount +
                                " ,DiscountInclTax=" + DatabaseHandlers.DatabaseHandler.SQLBoolean(pPurchaseOrderData.Header.DiscountInclTax) +
                                " ,DeliveryCost=" + pPurchaseOrderData.Header.DeliveryCost +
                                " ,DeliveryCostInclTax=" + DatabaseHandlers.DatabaseHandler.SQLBoolean(pPurchaseOrderData.Header.DeliveryCostInclTax) +
                                " ,VenueAccountName=" + DBUtils.SQLString(pPurchaseOrderData.Header.VenueAccountName, true) +
                                " ,SupplierID=" + pPurchaseOrderData.Header.SupplierID +
                                " ,SupplierContactID=" + pPurchaseOrderData.Header.SupplierContactID +
                                " ,SupplierContacTelNo=" + DBUtils.SQLString(pPurchaseOrderData.Header.SupplierContacTelNo, true) +
                                " ,SupplierContacCellNo=" + DBUtils.SQLString(pPurchaseOrderData.Header.SupplierContacCellNo, true) +
                                " ,UserID=" + pPurchaseOrderData.Header.UserID +
                                " ,CompletedIndicator=" + pPurchaseOrderData.Header.CompletedIndicator +
                                " ,TotalAmount=" + pPurchaseOrderData.Header.TotalAmount +
                                " ,TotalTax=" + pPurchaseOrderData.Header.TotalTax +
                                " ,StorageAreaID=" + pPurchaseOrderData.Header.StorageAreaID +
                                " ,TotalOrderAmount=" + pPurchaseOrderData.Header.TotalOrderAmount +
                                " WHERE InternalOrderNumber=" + DBUtils.SQLString(pPurchaseOrderData.Header.InternalOrderNumber, false)
                            ;
                        }
                        else
                        {
                            // Only the header values that are written as SQL text are prepared
                            // here. Amounts, dates and the storage area are bound as parameters
                            // after the command is created.
                            string sqlOrderNum = DBUtils.SQLString(pPurchaseOrderData.Header.OrderNumber);
                            string sqlInternalOrderNum = DBUtils.SQLString(pPurchaseOrderData.Header.InternalOrderNumber);
                            string sqlTaxPercent = pPurchaseOrderData.Header.TaxPercentage.ToString();
                            string sqlDiscountInclTax = DatabaseHandlers.DatabaseHandler.SQLBoolean(pPurchaseOrderData.Header.DiscountInclTax);
                            string sqlDeliveryCostInclTax = DatabaseHandlers.DatabaseHandler.SQLBoolean(pPurchaseOrderData.Header.DeliveryCostInclTax);
                            string sqlVenueAccountName = DBUtils.SQLString(pPurchaseOrderData.Header.VenueAccountName, true);
                            string sqlSupplierID = pPurchaseOrderData.Header.SupplierID.ToString();
                            string sqlSupplyContactID = pPurchaseOrderData.Header.SupplierContactID.ToString();
                            string sqlSupplierContactTelNo = DBUtils.SQLString(pPurchaseOrderData.Header.SupplierContacTelNo, true);
                            string sqlSupplierContactCellNo = DBUtils.SQLString(pPurchaseOrderData.Header.SupplierContacCellNo, true);
                            string sqlUserID = pPurchaseOrderData.Header.UserID.ToString();
                            string sqlCompletedIndictator = pPurchaseOrderData.Header.CompletedIndicator.ToString();

                            // A new value from the header sequence fills the column right after
                            // @StorageAreaID. Because the INSERT names no columns, its 21 values
                            // must follow the table's column order.
                            int sqlStorageAreaID = await SdlSequence.GetNextValue("SdlPurchaseOrderHeader");
                            sql = "INSERT INTO SdlPurchaseOrderHeader "+ 
                            "VALUES ("+ 
                                    sqlOrderNum+","+ 
                                    sqlInternalOrderNum+","+ 
                                    "@CaptureDateTime,"+ 
                                    "@DeliveryDateTime,"+ 
                                    sqlTaxPercent+ ","+ 
                                    "@DiscountAmount,"+ 
                                    sqlDiscountInclTax+","+
                                    "@DeliveryCost,"+
                                    sqlDeliveryCostInclTax+","+
                                     sqlVenueAccountName+","+
                                    sqlSupplierID+","+
                                    sqlSupplyContactID+","+
                                    sqlSupplierContactTelNo+","+ 
                                    sqlSupplierContactCellNo+","+ 
                                    sqlUserID+","+ 
                                    sqlCompletedIndictator+","+ 
                                    "@TotalAmount,"+ 
                                    "@TotalTax,"+ 
                                    "@StorageAreaID,"+ 
                                    sqlStorageAreaID + ","+ 
                                    "@TotalOrderAmount)";
                        }
                        
                        // The same eight parameters are added for either statement. The UPDATE
                        // text uses only the two date parameters and inlines the other values,
                        // while the INSERT text uses all eight.
                        database.CreateCommand(sql, transaction);
                        database.AddParameter("@CaptureDateTime", DbType.DateTime, pPurchaseOrderData.Header.CaptureDateTime, ParameterDirection.Input);
                        database.AddParameter("@DeliveryDateTime", DbType.DateTime, pPurchaseOrderData.Header.DeliveryDateTime, ParameterDirection.Input);
                        database.AddParameter("@DiscountAmount", DbType.Currency, pPurchaseOrderData.Header.DiscountAmount, ParameterDirection.Input);
                        database.AddParameter("@DeliveryCost", DbType.Currency, pPurchaseOrderData.Header.DeliveryCost, ParameterDirection.Input);
                        database.AddParameter("@TotalAmount", DbType.Currency, pPurchaseOrderData.Header.TotalAmount, ParameterDirection.Input);
                        database.AddParameter("@TotalTax", DbType.Currency, pPurchaseOrderData.Header.TotalTax, ParameterDirection.Input);
                        database.AddParameter("@StorageAreaID", DbType.Int32, pPurchaseOrderData.Header.StorageAreaID, ParameterDirection.Input);
                        database.AddParameter("@TotalOrderAmount", DbType.Currency, pPurchaseOrderData.Header.TotalOrderAmount, ParameterDirection.Input);

                        // A statement that affects no rows counts as a failure. For example, an
                        // UPDATE whose InternalOrderNumber matches no row returns 0, which causes
                        // a rollback and an error response.
                        response.Result = (await database.ExecuteNonQuery() > 0);
                        if (!response.Result)
                        {
                            response.CaptionText = "Error saving purchase order";
                            response.MessageText = "Could not save purchase order header";
                            // This path returns without throwing, so the outer catch does not run;
                            // the finally block still disposes the transaction and the database.
                            transaction.Rollback();
                            return response;
                        }
                    }
                    catch (Exception ex)
                    {
                        // Header errors are logged here and rethrown wrapped. The outer catch then
                        // logs them a second time and rolls back.
                        CustomLogger.CreateLog(SdlCache.ActiveVenue.VenueID, LordaliaLogType.Exception, "", ex, false, LordaliaLogCategory.Debug);
                        throw new Exception("Could not save purchase order Header", ex);
                    }
                    try
                    {
                        string sqlGroupInsert = "";
                        // This check runs inside the transaction and uses only the first detail's
                        // order number. It chooses between one batch insert for an order with no
                        // details yet and a per-row update-or-insert that also deletes rows no
                        // longer sent.
                        bool blExists = await DBUtils.Exists("SdlPurchaseOrderDetail", "WHERE OrderNumber=" + DBUtils.SQLString(pPurchaseOrderData.Details[0].OrderNumber), null, database, transaction);

                        if (!blExists)
                        {
                            // The column list is followed by one SELECT per detail, joined with
                            // UNION ALL, so all rows go into the table in a single statement.
                            sqlGroupInsert =
                                "INSERT INTO SdlPurchaseOrderDetail ( " +
                                  "GoodsID " +
                                  ",OrderNumber " +
                                  ",ProductID " +
                                  ",MeasurementID " +
                                  ",UnitsOrdered " +
                                  ",UnitsReceived " +
                                  ",PriceIncl " +
                                  ",DateTimeRecieved " +
                                  ",EmployeeID " +
                                  ",IsCancelled " +
                                  ",DateTimeCancelled " +
                                  ",CancelledEmployeeID  " +
                                  ",Remarks " +
                                  ",ExcludeVat) ";

                            // Each detail gets a new GoodsID from the detail sequence, and any
                            // GoodsID already on the detail is ignored. DateTimeCancelled and
                            // CancelledEmployeeID are always written as SQL null.
                            foreach (PurchaseOrderTableSaveStruct detail in pPurchaseOrderData.Details)
                            {
                                int newID = await SdlSequence.GetNextValue("SdlPurchaseOrderDetail");
                                sqlGroupInsert += " SELECT " + DBUtils.SQLSetIdStr(newID) + "," +
                                    DBUtils.SQLString(detail.OrderNumber, true) + "," +
                                    DBUtils.SQLSetIdStr(detail.ProductID) + "," +
                                    DBUtils.SQLSetIdStr(detail.MeasurementID) + "," +
                                    detail.UnitsOrdered + "," +
                                    detail.UnitsReceived + "," +
                                    detail.PriceIncl + @",@DateTimeRecieved," +
                                    DBUtils.SQLSetIdStr(detail.EmployeeID) + "," +
                                    DatabaseHandlers.DatabaseHandler.SQLBoolean(detail.IsCancelled) + "," +
                                    DBUtils.SQLNull() + "," +
                                    DBUtils.SQLNull() + "," +
                                    DBUtils.SQLString(detail.Remarks, true) + "," +
                                    DatabaseHandlers.DatabaseHandler.SQLBoolean(detail.ExcludeTax) + //Exclude tax from table
                                    " UNION ALL ";
                            }
                            // The last 10 characters are the final "UNION ALL " after the last
                            // SELECT. Example: for two details, "...SELECT 1,... UNION ALL SELECT
                            // 2,... UNION ALL " ends after the second row's values.
                            sqlGroupInsert = sqlGroupInsert.Substring(0, sqlGroupInsert.Length - 10);
                            database.CreateCommand(sqlGroupInsert, transaction);
                            // A single @DateTimeRecieved, taken from the first detail, is used for
                            // every row in the batch.
                            database.AddParameter("@DateTimeRecieved", DbType.DateTime, pPurchaseOrderData.Details[0].DateTimeRecieved, ParameterDirection.Input);

                            // If the batch inserts nothing, the transaction is rolled back and the
                            // header write is undone with it.
                            response.Result = (await database.ExecuteNonQuery() > 0);
                            if (!response.Result)
                            {
                                response.CaptionText = "Error saving purchase order";
                                response.MessageText = "Could not save purchase order details";
                                transaction.Rollback();
                                return response;
                            }
                        }
                        else
                        {
                            // goodsIDs collects every ID sent in this batch, both existing and
                            // newly assigned, so the delete below keeps exactly these rows.
                            List<int> goodsIDs = new List<int>();
                            foreach (PurchaseOrderTableSaveStruct detail in pPurchaseOrderData.Details)
                            {
                                //Save purchase order detail
                                int goodsID = detail.GoodsID > 0 ? detail.GoodsID : await SdlSequence.GetNextValue("SdlPurchaseOrderDetail");
                                // A detail with GoodsID above 0 keeps its ID; any other detail
                                // takes the next sequence value. Each detail adds an IF EXISTS
                                // block that updates or inserts, and all blocks are concatenated
                                // into one command. The UPDATE also requires the order number to
                                // match, and it leaves ProductID, MeasurementID and IsCancelled
                                // unchanged.
                                sqlGroupInsert +=
                                    "IF EXISTS (SELECT GoodsID FROM SdlPurchaseOrderDetail WITH (NOLOCK) WHERE GoodsID=" + DBUtils.SQLSetIdStr(goodsID) + ") " + 
                                    "BEGIN" +
                                        " UPDATE SdlPurchaseOrderDetail SET " +
                                        "UnitsOrdered=" + detail.UnitsOrdered +
                                        " ,UnitsReceived=" + detail.UnitsReceived +
                                        " ,PriceIncl=" + detail.PriceIncl+
                                        " ,DateTimeRecieved=@DateTimeRecieved"+
                                        " ,EmployeeID=" + DBUtils.SQLSetIdStr(detail.EmployeeID)+
                                        " ,Remarks=" + DBUtils.SQLString(detail.Remarks, true) +
                                        " ,ExcludeVat=" + DatabaseHandlers.DatabaseHandler.SQLBoolean(detail.ExcludeTax) +
                                        " WHERE GoodsID=" + goodsID.ToString() + " AND OrderNumber=" + DBUtils.SQLString(detail.OrderNumber, false) +
                                        " END" +
                                    " ELSE" + 
                                    " BEGIN" + 
                                        " INSERT INTO SdlPurchaseOrderDetail ( " +
                                        "GoodsID " +
                                        ",OrderNumber " +
                                        ",ProductID " +
                                        ",MeasurementID " +
                                        ",UnitsOrdered " +
                                        ",UnitsReceived " +
                                        ",PriceIncl " +
                                        ",DateTimeRecieved " +
                                        ",EmployeeID " +
                                        ",IsCancelled " +
                                        ",DateTimeCancelled " +
                                        ",CancelledEmployeeID  " +
                                        ",Remarks " +
                                        ",ExcludeVat) " +
                                        "VALUES (" +
                                        DBUtils.SQLSetIdStr(goodsID) + "," +
                                        DBUtils.SQLString(detail.OrderNumber, true) + "," +
                                        DBUtils.SQLSetIdStr(detail.ProductID) + "," +
                                        DBUtils.SQLSetIdStr(detail.MeasurementID) + "," +
                                        detail.UnitsOrdered + "," +
                                        detail.UnitsReceived + "," +
                                        detail.PriceIncl + @",@DateTimeRecieved," +
                                        DBUtils.SQLSetIdStr(detail.EmployeeID) + "," +
                                        DatabaseHandlers.DatabaseHandler.SQLBoolean(detail.IsCancelled) + "," +
                                        DBUtils.SQLNull() + "," +
                                        DBUtils.SQLNull() + "," +
                                        DBUtils.SQLString(detail.Remarks, true) + "," +
                                        DatabaseHandlers.DatabaseHandler.SQLBoolean(detail.ExcludeTax) + //Exclude tax from table
                                    ") " +
                                    "END ";

                                // The ID is recorded whether the batch will update or insert this
                                // row.
                                goodsIDs.Add(goodsID);
                            }

                            // As with the batch insert, the first detail's DateTimeRecieved is
                            // shared by every UPDATE and INSERT in the batch.
                            database.CreateCommand(sqlGroupInsert, transaction);
                            database.AddParameter("@DateTimeRecieved", DbType.DateTime, pPurchaseOrderData.Details[0].DateTimeRecieved, ParameterDirection.Input);

                            // The whole batch is judged by one affected-row count, and zero leads
                            // to a rollback and an error response.
                            response.Result = (await database.ExecuteNonQuery() > 0); 
                            if (!response.Result)
                            {
                                response.CaptionText = "Error saving purchase order";
                                response.MessageText = "Could not save purchase order details";
                                transaction.Rollback();
                                return response;
                            }
                            //Delete remaining goods
                            string sqlDelete = "DELETE FROM SdlPurchaseOrderDetail WHERE OrderNumber=" + DBUtils.SQLString(pPurchaseOrderData.Details[0].OrderNumber, true) +
                                " AND GoodsID NOT IN (";
                            // Any detail row of this order whose GoodsID was not sent is deleted.
                            // Example: stored rows 5, 6 and 7 with details carrying 5 and 0 (0
                            // becomes, say, 12) give "NOT IN (5,12)", which removes 6 and 7.
                            foreach (int productID in goodsIDs)
                            {
                                sqlDelete += productID.ToString() + ",";
                            }
                            // The trailing comma is trimmed before closing the list. The list is
                            // never empty because validation requires at least one detail.
                            sqlDelete = sqlDelete.TrimEnd(',') + ")";
                            database.CreateCommand(sqlDelete, transaction);
                            // The affected count is ignored here, because deleting nothing is
                            // normal when no rows were dropped.
                            await database.ExecuteNonQuery();
                        }
                    }
                    catch (Exception ex)
                    {
                        CustomLogger.CreateLog(SdlCache.ActiveVenue.VenueID, LordaliaLogType.Exception, "", ex, false, LordaliaLogCategory.Debug);
                        // Detail errors are wrapped with their own message, and the outer catch
                        // logs them again and rolls back.
                        throw new Exception("Could not save purchase order Details", ex);
                    }

                    // The commit is reached only after the header and detail statements all
                    // succeed without an early return.
                    transaction.Commit();
                }
                catch (Exception ex)
                {
                    CustomLogger.CreateLog(SdlCache.ActiveVenue.VenueID, LordaliaLogType.Exception, "", ex, false, LordaliaLogCategory.Debug);
                    // A committed or rolled-back DbTransaction reports a null Connection, so
                    // rollback is attempted only while the transaction is still open.
                    if (transaction?.Connection!=(null))
                    {
                        transaction.Rollback();
                    }
                    // Errors from the header or detail steps reach the caller wrapped twice, with
                    // the step's own message as the inner exception.
                    throw new Exception("Could not save purchase order", ex);
                }
            }
            finally
            {
                // This runs on every exit, including the early returns. The database handler is
                // disposed only if it implements IDisposable.
                transaction?.Dispose();
                (database as IDisposable)?.Dispose();
            }
                      
            // This is reached only after the commit, so the response still holds the default
            // success caption and message.
            return response;
        }
    }
}
