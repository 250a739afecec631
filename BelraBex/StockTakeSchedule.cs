/*
 * Stores and reads stock-take schedules and the per-product lines attached to them, using
 * SdlStockSchedule for one row per schedule and SdlStockTake for one row per product in a
 * schedule. A schedule is created with SaveStockSchedule and filled with AddProductsToStockList,
 * which copies the schedule's storage area and date onto each line. Counts are written by
 * SaveStockTakeRecording and the schedule is closed by CompleteStockTake, while DeleteSchedule
 * only clears IsActive. The class holds no state: methods open their own handle from
 * DatabaseHandler unless a caller passes one in, and failures are rethrown as a new Exception with
 * the original as inner exception. Writes of more than one statement share a DbTransaction that is
 * committed at the end and rolled back on error.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using DatabaseHandlers;
using DatabaseHandlers.DatabaseInterface;
using Infrastructure.Common.Enums;
using Infrastructure.Common.Models;
using Infrastructure.Common.Structs.ChannelManagement;
using Infrastructure.Common.Utilities;

namespace BelraBex
{
    public class StockTakeSchedule
    {
        /// <summary>
        /// Draws the next ScheduleID from the SdlStockSchedule sequence before inserting and writes
        /// it onto the passed model. It returns that same model instance, with Saved true only when
        /// the insert affected a row. Saved is cleared first, so a caller still holding the model
        /// sees false if the insert throws. The sequence value is consumed even when the insert
        /// fails.
        /// </summary>
        public static async Task<StockTakeScheduleModel> SaveStockSchedule(StockTakeScheduleModel pModel)
        {
            pModel.Saved = false;
            pModel.ScheduleID = await SdlSequence.GetNextValue("SdlStockSchedule");
            string sql = "INSERT INTO SdlStockSchedule (ScheduleID,StorageAreaID,ScheduledDateTime) VALUES (" +
                         DBUtils.SQLSetIdStr(pModel.ScheduleID) + "," + DBUtils.SQLSetIdStr(pModel.StorageAreaID) + ",@ScheduleDate)";
            using (IDatabase DB = DatabaseHandler.GetDatabaseHandler())
            try
            {
                DB.CreateCommand(sql);
                DB.AddParameter("@ScheduleDate", DbType.DateTime, pModel.ScheduleDate, ParameterDirection.Input);
                pModel.Saved = await DB.ExecuteNonQuery() > 0;
            }
            catch (Exception ex)
            {
                throw new Exception("Could not save Stock Take Schedule", ex);
            }
            return pModel;
        }

        /// <summary>
        /// Stamps an existing schedule with the current date from Methods.GetCurrentDate and the
        /// user who built its stock list. It returns true whenever the update runs without an
        /// exception, even if no row matched the ScheduleID.
        /// </summary>
        public static async Task<bool> SaveStockList(int pScheduleID, int pActiveUserID, int pProductTypeStoreageAreasID)
        {
            string sql = "UPDATE SdlStockSchedule" +
                         " SET StockListCreatedDateTime=@CreatedDate,StockListUserID=" + DBUtils.SQLSetIdStr(pActiveUserID) +
                         " WHERE ScheduleID=" + DBUtils.SQLSetIdStr(pScheduleID);
            try
            {
                using (IDatabase DB = DatabaseHandler.GetDatabaseHandler())
                {
                    DB.CreateCommand(sql);
                    DB.AddParameter("@CreatedDate", DbType.DateTime, Methods.GetCurrentDate(), ParameterDirection.Input);
                    await DB.ExecuteNonQuery();
                }
                return true;
            }
            catch (Exception ex)
            {
                throw new Exception("Could not save Stock Take List", ex);
            }
        }

        /// <summary>
        /// Deletes the given products from one schedule's lines with a single DELETE ... IN
        /// statement. For example, IDs [5, 9] join to "5,9", giving ProductID IN (5,9). An empty
        /// list joins to an empty string, so no handle is opened and true is returned.
        /// </summary>
        public static async Task<bool> RemoveProductsFromStockList(int pScheduleID, List<int> pProductIDs, int pActiveUserID)
        {
            string productIDs = String.Join(",", pProductIDs);

            if (!string.IsNullOrEmpty(productIDs))
            {
                IDatabase DB = DatabaseHandler.GetDatabaseHandler();
                DbTransaction dbTran = await DB.BeginTransaction();
                try
                {
                    string sql = "DELETE FROM SdlStockTake WHERE ScheduleID = " + DBUtils.SQLSetIdParm(pScheduleID) + " AND ProductID IN (" + productIDs + ")";
                    DB.CreateCommand(sql, dbTran);
                    // Log entries are written only when at least one row was deleted. In that case
                    // one entry is written for every ID passed, not only those that were on the
                    // list. They go through the same handle and transaction, so the deletes and
                    // their log entries commit or roll back together.
                    if (await DB.ExecuteNonQuery() > 0)
                    {
                        foreach (int pProductID in pProductIDs)
                        {
                            await SdlActivityLog.AddActivity("User removed " + SdhProduct.GetProductDescription(pProductID) + " from Stock Take #" + pScheduleID.ToString(), ActivityCategory.StockAdjustment, pScheduleID, pActiveUserID, DB, dbTran);
                        }
                    }
                    dbTran.Commit();
                }
                catch (Exception ex)
                {
                    // Rollback is attempted only while the transaction is still bound to a
                    // connection.
                    if (dbTran?.Connection != null)
                    {
                        dbTran.Rollback();
                    }
                    throw new Exception("Could not remove products from Stock Take List", ex);
                }
                finally
                {
                    // Releases the transaction and then the handle that owns its connection, on
                    // success and failure alike.
                    dbTran?.Dispose();
                    DB?.Dispose();
                }
            }
            return true;
        }

        /// <summary>
        /// Removes one product with no transaction or activity log. It returns true only if a row
        /// was deleted, so false means the product was not on that schedule's list.
        /// </summary>
        public static async Task<bool> RemoveProductFromStockList(int pScheduleID, int pProductID)
        {
            string sql = "DELETE FROM SdlStockTake WHERE ScheduleID=" + DBUtils.SQLSetIdParm(pScheduleID) + " AND ProductID=" + DBUtils.SQLSetIdParm(pProductID);
            try
            {
                using (IDatabase DB = DatabaseHandler.GetDatabaseHandler())
                {
                    DB.CreateCommand(sql);
                    return await DB.ExecuteNonQuery() > 0;
                }
            }
            catch (Exception ex)
            {
                throw new Exception("Could not remove product from Stock Take List", ex);
            }
        }

        /// <summary>
        /// Reads the schedule's storage area and scheduled date first, outside any transaction.
        /// Each distinct product is then deleted and re-inserted inside one transaction. Re-adding
        /// a product already on the list replaces its line, with a fresh StockTakeID, instead of
        /// duplicating it. Product type and sub-category are looked up per product through
        /// SdhProduct and copied onto the new line.
        /// </summary>
        public static async Task<bool> AddProductsToStockList(int pScheduleID, List<int> pProductIDs)
        {
            IDatabase DB = DatabaseHandler.GetDatabaseHandler();
            DbTransaction dbTran = null;
            try
            {
                int storageAreaID = -1;
                DateTime scheduleDate = DateTime.MinValue;
                DB.CreateCommand("SELECT StorageAreaID,  ScheduledDateTime " +
                                 " FROM SdlStockSchedule WITH (NOLOCK) " +
                                 " WHERE ScheduleID = " + DBUtils.SQLSetIdStr(pScheduleID));
                using (DbDataReader SQLdta = await DB.ExecuteReader())
                {
                    if (await SQLdta.ReadAsync())
                    {
                        storageAreaID = await DB.SQLGetId(SQLdta, 0);
                        scheduleDate = await DB.SQLGetDateTime(SQLdta, 1);
                    }
                }
                // A value of -1 means the reader found no row for this ScheduleID. Returning here
                // happens before any transaction exists and writes nothing, and the finally block
                // still disposes the handle.
                if (storageAreaID == -1)
                {
                    return false;
                }

                // Without Distinct, a list such as [4, 4, 7] would delete and re-insert product 4
                // twice and draw an extra sequence value. With it, each product gets exactly one
                // delete-insert pair.
                pProductIDs = pProductIDs?.Distinct().ToList();
                dbTran = await DB.BeginTransaction();
                foreach (int pID in pProductIDs)
                {
                    // Deleting first keeps at most one line per schedule and product from this
                    // method. A consequence is that any count already recorded on an existing line
                    // is lost when the product is added again.
                    DB.CreateCommand("DELETE FROM SdlStockTake WHERE ScheduleID = @ScheduleID AND ProductID = @ProductID", dbTran);
                    DB.AddParameter("@ScheduleID", DbType.Int32, pScheduleID, ParameterDirection.Input);
                    DB.AddParameter("@ProductID", DbType.Int32, pID, ParameterDirection.Input);
                    await DB.ExecuteNonQuery();

                    int stockTakeID = await SdlSequence.GetNextValue("SdlStockTake");
                    string sql = "INSERT INTO SdlStockTake (StockTakeID,ScheduleID,StorageAreaID,ScheduledDateTime,ProductTypeID,SubCategoryID,ProductID)" +
                                 "VALUES(" +
                                 DBUtils.SQLSetIdStr(stockTakeID) + "," +
                                 DBUtils.SQLSetIdStr(pScheduleID) + "," +
                                 DBUtils.SQLSetIdStr(storageAreaID) + "," +
                                 "@ScheduleDate," +
                                 DBUtils.SQLSetIdStr(SdhProduct.GetProductTypeID(pID)) + "," +
                                 SdhProduct.GetProduct(pID).SubCategoryID + "," +
                                 DBUtils.SQLSetIdStr(pID) + ")";
                    DB.CreateCommand(sql, dbTran);
                    DB.AddParameter("@ScheduleDate", DbType.DateTime, scheduleDate, ParameterDirection.Input);
                    await DB.ExecuteNonQuery();
                }
                // Commits only after every product's delete and insert succeeded. Any failure
                // rolls back the whole batch, so the list is not left partly added.
                dbTran.Commit();
            }
            catch (Exception ex)
            {
                if (dbTran?.Connection != null)
                {
                    dbTran.Rollback();
                }
                throw new Exception("Could not add products to Stock Take List", ex);
            }
            finally
            {
                dbTran?.Dispose();
                DB?.Dispose();
            }
            return true;
        }

        /// <summary>
        /// Returns the product IDs on one schedule's list in whatever order the database yields
        /// them. An unknown schedule gives an empty list rather than an error.
        /// </summary>
        public static async Task<List<int>> GetProductsInStockTake(int pScheduleID)
        {
            List<int> products = new List<int>();
            try
            {
                string sql = "SELECT ProductID FROM SdlStockTake WITH (NOLOCK) WHERE ScheduleID=@ScheduleID";
                using (IDatabase DB = DatabaseHandler.GetDatabaseHandler())
                {
                    DB.CreateCommand(sql);
                    DB.AddParameter("@ScheduleID", DbType.Int32, pScheduleID, ParameterDirection.Input);
                    using (DbDataReader SQLdta = await DB.ExecuteReader())
                    {
                        while (await SQLdta.ReadAsync())
                        {
                            products.Add(await DB.SQLGetId(SQLdta, 0));
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                throw new Exception("Could not get products in Stock Take List", ex);
            }
            return products;
        }

        /// <summary>
        /// Collects the distinct product IDs across all schedules whose IDs fall in an inclusive
        /// range, sorted ascending. A non-positive first ID returns an empty list without touching
        /// the database. A non-positive second ID collapses the range to the first ID alone. For
        /// example, (8, 0) queries BETWEEN 8 AND 8.
        /// </summary>
        public static async Task<List<int>> GetProductsInStockTakesRange(int pScheduleID, int pScheduleOtherID)
        {
            List<int> products = new List<int>();

            // ReSharper disable once JoinDeclarationAndInitializer
            string sql;

            if (pScheduleID <= 0)
            {
                return products;
            }

            if (pScheduleOtherID <= 0)
            {
                pScheduleOtherID = pScheduleID;
            }

            try
            {
                // BETWEEN with a low bound above the high bound matches nothing, so reversed input
                // is swapped. For example, (12, 8) becomes BETWEEN 8 AND 12.
                if (pScheduleID > pScheduleOtherID)
                {
                    int TScheduleID = pScheduleID;
                    pScheduleID = pScheduleOtherID;
                    pScheduleOtherID = TScheduleID;
                }

                sql = "SELECT DISTINCT ProductID FROM SdlStockTake WITH (NOLOCK) WHERE ScheduleID BETWEEN @ScheduleID AND @ScheduleOtherID ORDER BY ProductID ASC";

                using (IDatabase DB = DatabaseHandler.GetDatabaseHandler())
                {
                    DB.CreateCommand(sql);
                    DB.AddParameter("@ScheduleID", DbType.Int32, pScheduleID, ParameterDirection.Input);
                    DB.AddParameter("@ScheduleOtherID", DbType.Int32, pScheduleOtherID, ParameterDirection.Input);
                    using (DbDataReader SQLdta = await DB.ExecuteReader())
                    {
                        while (await SQLdta.ReadAsync())
                        {
                            products.Add(await DB.SQLGetId(SQLdta, 0));
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                throw new Exception("Could not get products in Stock Takes", ex);
            }
            return products;
        }

        /// <summary>
        /// Marks a schedule completed and stamps the taken date (the given date, or the current
        /// date when null) and the user. A handle passed by the caller is used and left open, and
        /// pDBTran is attached to the command. This method never commits or rolls back, so with a
        /// transaction the caller decides the outcome. It returns true whenever the update
        /// executes, whether or not the ScheduleID matched a row.
        /// </summary>
        public static async Task<bool> CompleteStockTake(int pScheduleID, int pActiveUserID, DateTime? pStockTakenDate = null, IDatabase DB = null, DbTransaction pDBTran = null)
        {
            // Ownership is recorded before DB is replaced, so the finally block disposes only a
            // handle this method created.
            bool doDispose = DB == null;
            if (doDispose)
            {
                DB = DatabaseHandler.GetDatabaseHandler();
            }
            try
            {
                string sql = "UPDATE SdlStockSchedule" +
                             " SET StockTakenDateTime=@TakenDate,StockTakenUserID=" + DBUtils.SQLSetIdStr(pActiveUserID) + " ,IsCompleted=" + DatabaseHandler.SQLBoolean(true) +
                             " WHERE ScheduleID=" + DBUtils.SQLSetIdStr(pScheduleID);
                DB.CreateCommand(sql, pDBTran);
                DB.AddParameter("@TakenDate", DbType.DateTime, pStockTakenDate ?? Methods.GetCurrentDate(), ParameterDirection.Input);
                await DB.ExecuteNonQuery();
                return true;
            }
            catch (Exception ex)
            {
                throw new Exception("Could not save Stock Take", ex);
            }
            finally
            {
                if (doDispose)
                {
                    DB?.Dispose();
                }
            }

        }

        public static async Task<DataTable> LoadStockTakes(bool pActive, string pSQLWhere = "", DateTime? pDate = null)
        {
            DataTable stockTakes = new DataTable();
            try
            {
                StringBuilder sql = new StringBuilder();
                sql.Append("SELECT");
                sql.Append("(SELECT SdlStorageAreas.Name FROM SdlStorageAreas WITH (NOLOCK) WHERE SdlStorageAreas.AreaID = SdlStockSchedule.StorageAreaID)");
                sql.Append(",ScheduledDateTime");
                sql.Append(",StockListCreatedDateTime");
                sql.Append(",(SELECT SdUsers.Firstname + ' ' + SdUsers.Lastname FROM SdUsers WITH (NOLOCK) WHERE SdUsers.UserID=SdlStockSchedule.StockListUserID)");
                sql.Append(",StockTakenDateTime");
                sql.Append(",(SELECT SdUsers.Firstname + ' ' + SdUsers.Lastname FROM SdUsers WITH (NOLOCK) WHERE SdUsers.UserID=SdlStockSchedule.StockTakenUserID)");
                sql.Append(",ScheduleID");
                sql.Append(",IsCompleted");
                // This column takes IsTransCreated from the first line the database returns whose
                // recorded units differ from the available balance. When no line differs, ISNULL
                // yields true. For example, a schedule where every count equals the balance
                // reports true.
                sql.Append(",ISNULL((SELECT TOP 1 IsTransCreated FROM SdlStockTake WITH (NOLOCK) WHERE SdlStockTake.ScheduleID=SdlStockSchedule.ScheduleID AND BalanceAvailable <> UnitsRecorded),")
                    .Append(DatabaseHandler.SQLBoolean(true))
                    .Append(")");
                sql.Append(",SdlStockSchedule.StorageAreaID");
                sql.Append(",SdlStockSchedule.DateStockUpdated");
                sql.Append(" FROM SdlStockSchedule WITH (NOLOCK)");
                sql.Append(" WHERE IsActive=").Append(DatabaseHandler.SQLBoolean(pActive)).Append(pSQLWhere);
                sql.Append(" ORDER BY ScheduleID DESC");
                using (IDatabase DB = DatabaseHandler.GetDatabaseHandler())
                {
                    DB.CreateCommand(sql.ToString());
                    DB.SetCommandTimeout(0);
                    if (pDate.HasValue)
                    {
                        DB.AddParameter("@Date", DbType.DateTime, Convert.ToDateTime(pDate), ParameterDirection.Input);
                    }
                    using (DataSet dataSet = new DataSet())
                    {
                        using (DbDataAdapter DA = await DB.CreateAdapter())
                        {
                            DA.Fill(dataSet);
                        }

                        // If the adapter fills no table, the empty DataTable created at the start
                        // is returned instead of null.
                        if (dataSet != null && dataSet.Tables != null && dataSet.Tables.Count > 0)
                        {
                            stockTakes = dataSet.Tables[0];
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                throw new Exception("Could not load Stock Take List", ex);
            }
            return stockTakes;
        }

        /// <summary>
        /// Reads IsCompleted for one schedule. A missing schedule returns false, the same as an
        /// incomplete one, so callers cannot tell the two apart from this result. A NULL value
        /// makes Convert.ToBoolean throw, which surfaces as the wrapped exception.
        /// </summary>
        public static async Task<bool> IsStockTakeCompleted(int pScheduleID)
        {
            string sql = "SELECT IsCompleted FROM SdlStockSchedule WITH (NOLOCK) WHERE ScheduleID=" + DBUtils.SQLSetIdStr(pScheduleID);
            try
            {
                using (IDatabase DB = DatabaseHandler.GetDatabaseHandler())
                {
                    DB.CreateCommand(sql);
                    using (DbDataReader SQLdta = await DB.ExecuteReader())
                    {
                        if (await SQLdta.ReadAsync())
                        {
                            return Convert.ToBoolean(SQLdta[0]);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                throw new Exception("Could not find Stock List #" + pScheduleID.ToString(), ex);
            }
            return false;
        }

        /// <summary>
        /// Soft-deletes by clearing IsActive, so the schedule and its SdlStockTake lines stay in
        /// the database and still appear in queries for inactive schedules. The existence check
        /// runs on the same handle. The method returns false when no schedule exists, and true only
        /// when exactly one row was updated.
        /// </summary>
        public static async Task<bool> DeleteSchedule(int pScheduleID)
        {
            try
            {
                using (IDatabase DB = DatabaseHandler.GetDatabaseHandler())
                {
                    if (!await DBUtils.Exists("SdlStockSchedule", "WHERE ScheduleID=" + DBUtils.SQLSetIdStr(pScheduleID), DB: DB))
                    {
                        return false;
                    }

                    string sql = "UPDATE SdlStockSchedule SET IsActive=" + DatabaseHandler.SQLBoolean(false) + " WHERE ScheduleID=" + DBUtils.SQLSetIdStr(pScheduleID);
                    DB.CreateCommand(sql);
                    return await DB.ExecuteNonQuery() == 1;
                }
            }
            catch (Exception ex)
            {
                throw new Exception("Could not delete Stock List", ex);
            }
        }

        /// <summary>
        /// Reads through LoadAll limited to active schedules, so a soft-deleted or unknown schedule
        /// returns null. An ID of zero or less adds no ID filter, so the first active schedule the
        /// query returns comes back.
        /// </summary>
        public static async Task<StockTakeScheduleModel> Load(int pScheduleID)
        {
            return (await LoadAll(true, pScheduleID)).FirstOrDefault();
        }

        public static async Task<List<StockTakeScheduleModel>> LoadAll(bool pActive, int pScheduleID = -1)
        {
            List<StockTakeScheduleModel> schedules = new List<StockTakeScheduleModel>();
            // Columns 10 to 12 are names resolved by subquery, and column 13 is the
            // transaction-created flag cast to BIT so SQLGetBoolean can read it. The SELECT list
            // and the ordinals in the mapping below must change together.
            string SQLSelect = " SELECT" +
                                     " ScheduleID" +
                                     ",StorageAreaID" +
                                     ",ScheduledDateTime" +
                                     ",StockListCreatedDateTime" +
                                     ",StockListUserID" +
                                     ",StockTakenDateTime" +
                                     ",StockTakenUserID" +
                                     ",IsActive" +
                                     ",IsCompleted" +
                                     ",DateStockUpdated" +
                                     ",(SELECT SA.Name FROM SdlStorageAreas SA WITH (NOLOCK) WHERE SA.AreaID=SdlStockSchedule.StorageAreaID)" +
                                     ",(SELECT U.Firstname + ' ' + U.Lastname FROM SdUsers U WITH (NOLOCK) WHERE U.UserID=SdlStockSchedule.StockListUserID)" +
                                     ",(SELECT U.Firstname + ' ' + U.Lastname FROM SdUsers U WITH (NOLOCK) WHERE U.UserID=SdlStockSchedule.StockTakenUserID)" +
                                     ",CAST(ISNULL((SELECT TOP 1 IsTransCreated FROM SdlStockTake WITH (NOLOCK) WHERE SdlStockTake.ScheduleID=SdlStockSchedule.ScheduleID AND BalanceAvailable <> UnitsRecorded),"+ DatabaseHandler.SQLBoolean(true) + ") AS BIT)" +
                                     " FROM SdlStockSchedule WITH (NOLOCK)";
            string SQLWhereActive = " WHERE IsActive=" + DatabaseHandler.SQLBoolean(pActive);

            string sql = SQLSelect + SQLWhereActive;
            if (pScheduleID > 0)
            {
                sql += " AND ScheduleID=@ScheduleID";
            }
            try
            {
                using (IDatabase DB = DatabaseHandler.GetDatabaseHandler())
                {
                    DB.CreateCommand(sql);
                    DB.AddParameter("@ScheduleID", DbType.Int32, pScheduleID, ParameterDirection.Input);
                    using (DbDataReader SQLdta = await DB.ExecuteReader())
                    {
                        while (await SQLdta.ReadAsync())
                        {
                            schedules.Add(
                                new StockTakeScheduleModel
                                {
                                    ScheduleID = await DB.SQLGetId(SQLdta, 0),
                                    StorageAreaID = await DB.SQLGetId(SQLdta, 1),
                                    ScheduleDate = await DB.SQLGetDateTime(SQLdta, 2),
                                    StockListCreatedDate = await DB.SQLGetDateTime(SQLdta, 3),
                                    StockListUserID = await DB.SQLGetId(SQLdta, 4),
                                    StockTakenDate = await DB.SQLGetDateTime(SQLdta, 5),
                                    StockTakenUserID = await DB.SQLGetId(SQLdta, 6),
                                    IsActive = await DB.SQLGetBoolean(SQLdta, 7),
                                    IsCompleted = await DB.SQLGetBoolean(SQLdta, 8),
                                    DateStockUpdated = await DB.SQLGetDateTime(SQLdta, 9),
                                    StorageArea = await DB.SQLGetString(SQLdta, 10),
                                    StockListEmployee = await DB.SQLGetString(SQLdta, 11),
                                    StockTakeEmployee = await DB.SQLGetString(SQLdta, 12),
                                    TransCreated = await DB.SQLGetBoolean(SQLdta, 13)
                                }
                            );
                        }
                    }
                }

            }
            catch (Exception ex)
            {
                throw new Exception("Could not load stock take schedules", ex);
            }
            return schedules;
        }

        /// <summary>
        /// Records a count for one product on a schedule, then sets StockExcluded on matching
        /// SdTransactions rows for that product and its paired small-unit product. Without a caller
        /// transaction it creates, commits and disposes its own. With one, it never commits, but on
        /// error it still rolls that transaction back before rethrowing. It returns true only when
        /// the schedule's line for this product was updated.
        /// </summary>
        public static async Task<bool> SaveStockTakeRecording(int pScheduleID, SdhProductModel pProduct, int pUserID, DateTime pDate, decimal pUnitsRecorded, int pStorageAreaID, IDatabase DB = null, DbTransaction pDBTran = null)
        {
            bool disposeDB = DB == null;
            bool disposeDBTran = pDBTran == null;
            bool saved = false;

            if (disposeDB)
            {
                DB = DatabaseHandler.GetDatabaseHandler();
            }

            if (disposeDBTran)
            {
                pDBTran = await DB.BeginTransaction();
            }

            try
            {
                // Checks only that the schedule has any lines, not this product. A product missing
                // from the list passes this check, then makes the UPDATE affect zero rows, which
                // leaves saved false and skips the transaction updates.
                if (!await DBUtils.Exists("SdlStockTake", "WHERE ScheduleID=" + DBUtils.SQLSetIdStr(pScheduleID), DB: DB, pTran: pDBTran))
                {
                    return false;
                }

                // The system balance is read before the line is changed and within the same
                // transaction, so it reflects the figure at recording time. Of the two values
                // fetched next, only the unit cost is written, as BalanceAvailCost.
                decimal balanceAvailable = await SdhProduct.GetCurrentBalanceInStorageArea(pProduct.ProductID, pStorageAreaID, DB, pDBTran);
                decimal unitCost = 0;
                decimal unitPrice = 0;
                GoodsOnHand.GetCostPricesForProductInStorageArea(pProduct, pStorageAreaID, ref unitCost, ref unitPrice);

                string sql = "UPDATE SdlStockTake SET StockTakeDateTime=@Date,UserID=" + DBUtils.SQLSetIdStr(pUserID) + ",UnitsRecorded=@UnitsRecorded,BalanceAvailable=@BalanceAvailable,BalanceAvailCost=@BalanceAvailCost" +
                             " WHERE ScheduleID=" + DBUtils.SQLSetIdStr(pScheduleID) + " AND ProductID=" + DBUtils.SQLSetIdStr(pProduct.ProductID);
                DB.CreateCommand(sql, pDBTran);
                DB.AddParameter("@Date", DbType.DateTime, pDate, ParameterDirection.Input);
                DB.AddParameter("@BalanceAvailable", DbType.Decimal, balanceAvailable, ParameterDirection.Input);
                DB.AddParameter("@UnitsRecorded", DbType.Decimal, pUnitsRecorded, ParameterDirection.Input);
                DB.AddParameter("@BalanceAvailCost", DbType.Decimal, unitCost, ParameterDirection.Input);

                saved = await DB.ExecuteNonQuery() > 0;

                if (saved)
                {
                    // This filter is shared by both transaction updates. It requires positive
                    // quantity, a product that is a stock item, recipe or small product, and no
                    // existing exclusion. It also requires either of two cases. In the first, the
                    // row was stock-updated and later cancelled by a higher TransactionID, with
                    // DateEffective <= DateChanged <= @Date. In the second, it was not
                    // stock-updated, not cancelled, and effective on or before @Date. For example,
                    // an uncancelled, not-yet-updated sale effective the day before pDate
                    // qualifies, but one dated after pDate does not.
                    string sqlAndString = " AND (SdTransactions.Quantity > 0) AND (SdTransactions.ProductID IN (SELECT SdlProducts.ProductID FROM SdlProducts WITH (NOLOCK) WHERE SdlProducts.StockItem=" + DatabaseHandler.SQLBoolean(true) + " OR SdlProducts.IsRecipe=" + DatabaseHandler.SQLBoolean(true) + " OR SdlProducts.IsSmallProduct=" + DatabaseHandler.SQLBoolean(true) + "))" +
                                          " AND (SdTransactions.StockExcluded=" + DatabaseHandler.SQLBoolean(false) + ")" +
                                          " AND (((SdTransactions.StockUpdated=" + DatabaseHandler.SQLBoolean(true) + ") AND (SdTransactions.Cancel_TransactionID IS NOT NULL) AND (SdTransactions.DateEffective<=DateChanged) AND (DateChanged<=@Date) AND (TransactionID < Cancel_TransactionID))" +
                                          " OR ((SdTransactions.StockUpdated=" + DatabaseHandler.SQLBoolean(false) + ") AND (SdTransactions.Cancel_TransactionID IS NULL) AND (SdTransactions.DateEffective<=@Date)))";

                    // Excludes this product's own transactions. The storage area is taken from the
                    // schedule line for this product, or from the line for the product whose
                    // SmallUnitProductID is this one. That covers a product counted only through
                    // its larger-unit parent.
                    string sql2 = "UPDATE SdTransactions SET StockExcluded=" + DatabaseHandler.SQLBoolean(true) +
                                  " WHERE ((SdTransactions.ProductID=" + pProduct.ProductID.ToString() +
                                          " AND SdTransactions.StorageAreaID=(SELECT TOP 1 StorageAreaID FROM SdlStockTake WITH (NOLOCK) WHERE ScheduleID=" + pScheduleID.ToString() + " AND ((SdlStockTake.ProductID=" + pProduct.ProductID.ToString() + ")" +
                                                                            " OR (SdlStockTake.ProductID=(SELECT ISNULL(ProductID,-1) FROM SdlProducts WITH (NOLOCK) WHERE SmallUnitProductID=" + pProduct.ProductID.ToString() + "))))))" + sqlAndString;

                    DB.CreateCommand(sql2, pDBTran);
                    DB.AddParameter("@Date", DbType.DateTime, pDate, ParameterDirection.Input);
                    await DB.ExecuteNonQuery();

                    // Excludes transactions of this product's small-unit product, if it has one,
                    // in the storage area of this product's line. Together with the previous
                    // update, both unit levels of a product pair are excluded up to the recording
                    // date.
                    string sql3 = "UPDATE SdTransactions SET StockExcluded=" + DatabaseHandler.SQLBoolean(true) +
                                  " WHERE ((SdTransactions.ProductID=(SELECT ISNULL(SmallUnitProductID,-1) FROM SdlProducts WITH (NOLOCK) WHERE ProductID=" + pProduct.ProductID.ToString() + ") AND SdTransactions.StorageAreaID=(SELECT StorageAreaID FROM SdlStockTake WITH (NOLOCK) WHERE ScheduleID=" + pScheduleID.ToString() + " AND ProductID=" + pProduct.ProductID.ToString() + ")))" + sqlAndString;
                    DB.CreateCommand(sql3, pDBTran);
                    DB.AddParameter("@Date", DbType.DateTime, pDate, ParameterDirection.Input);
                    await DB.ExecuteNonQuery();
                }
                // Commits only a transaction this method began. A caller's transaction stays open
                // for the caller to finish.
                if (disposeDBTran)
                {
                    pDBTran.Commit();
                }
            }
            catch (Exception ex)
            {
                // Rolls back whichever transaction is in use, including one supplied by the
                // caller, while it is still bound to a connection.
                if (pDBTran?.Connection != null)
                {
                    pDBTran.Rollback();
                }
                throw new Exception("Could not save Stock Take Recording", ex);
            }
            finally
            {
                if (disposeDBTran)
                {
                    pDBTran?.Dispose();
                }

                if (disposeDB)
                {
                    DB?.Dispose();
                }
            }
            return saved;
        }

        /// <summary>
        /// Returns the product's BalanceAvailable from its earliest counted line in an inclusive
        /// schedule range, converted by dbo.GetStockBalanceAsUnits. Lines with a StockTakeDateTime
        /// sort ahead of uncounted lines, by date ascending, so an uncounted line is used only when
        /// none in range was counted. For example, if schedules 12 and 13 were counted and 14 was
        /// not, 12's earlier count wins. Bounds are not swapped, so pScheduleID must be the lower
        /// ID. No match returns 0.
        /// </summary>
        public static async Task<decimal> GetStockOpenBalanceForProductsFirstAppearance(int pScheduleID, int pEndScheduleID, int pStorageAreaID, int pProductID)
        {
            decimal balance = 0;

            if (pEndScheduleID <= 0)
            {
                pEndScheduleID = pScheduleID;
            }

            try
            {
                StringBuilder sql = new StringBuilder();
                sql.Append(" SELECT TOP 1 dbo.GetStockBalanceAsUnits(T.ProductID, T.BalanceAvailable) AS OnHand");
                sql.Append(" FROM SdlStockTake T WITH (NOLOCK) ");
                sql.Append(" WHERE T.ScheduleID BETWEEN @ScheduleID AND @OtherScheduleID");
                // The storage area filter is applied only for a positive ID, although the
                // @StorageAreaID parameter is added either way. With zero, lines from all areas
                // compete for the earliest date.
                sql.Append(pStorageAreaID > 0 ? " AND T.StorageAreaID = @StorageAreaID" : "");
                sql.Append(" AND T.ProductID = @ProductID");
                sql.Append(" ORDER BY CASE WHEN StockTakeDateTime IS NULL THEN 1 ELSE 0 END, StockTakeDateTime ASC");

                using (IDatabase DB = DatabaseHandler.GetDatabaseHandler())
                {
                    DB.CreateCommand(sql.ToString());
                    DB.SetCommandTimeout(0);
                    DB.AddParameter("@ScheduleID", DbType.Int32, pScheduleID, ParameterDirection.Input);
                    DB.AddParameter("@OtherScheduleID", DbType.Int32, pEndScheduleID, ParameterDirection.Input);
                    DB.AddParameter("@StorageAreaID", DbType.Int32, pStorageAreaID, ParameterDirection.Input);
                    DB.AddParameter("@ProductID", DbType.Int32, pProductID, ParameterDirection.Input);
                    using (DbDataReader SQLdta = await DB.ExecuteReader())
                    {
                        // TOP 1 limits the result to one row, so this loop adds at most a single
                        // value to the zero starting balance.
                        while (await SQLdta.ReadAsync())
                        {
                            balance += await DB.SQLGetDecimal(SQLdta, 0);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                throw new Exception("Could not load Product Stock Take First Appearance Balance Available", ex);
            }
            return balance;
        }

        /// <summary>
        /// Runs two SELECTs in one batch and returns the IDs of the first that are not in the
        /// second. The first holds products already on this schedule, plus products with none of
        /// ProductTypeID or CategoryID2 to CategoryID5 linked to the storage area. The second holds
        /// unlisted, unlinked products with a non-zero goods-on-hand total in the area. Example:
        /// listed product 7 is excluded. Unlinked product 8 with balance 5 sits in both sets and
        /// stays selectable. Unlinked product 9 with zero balance is excluded.
        /// </summary>
        public static async Task<List<int>> GetProductExclusionsForProductSelect(int pScheduleID, int pStorageAreaID)
        {
            try
            {
                List<int> excludeIDs = new List<int>();
                List<int> includeIDs = new List<int>();

                String noSubCategory = "NOT IN (SELECT CategoryID FROM SxCategoryStorageArea S WITH (NOLOCK) WHERE S.StorageAreaID=@StorageAreaID)";
                // ISNULL turns a missing category into 0, so an empty category slot counts as
                // unlinked unless category 0 is mapped to the area.
                String include = " (ProductTypeID " + noSubCategory + ") AND (ISNULL(CategoryID2,0) " + noSubCategory + ") AND (ISNULL(CategoryID3,0) " + noSubCategory + ") AND (ISNULL(CategoryID4,0) " + noSubCategory + ") AND (ISNULL(CategoryID5,0) " + noSubCategory + ")";

                String sql = "SELECT ProductID FROM SdlProducts WITH (NOLOCK) WHERE (ProductID IN (SELECT ProductID FROM SdlStockTake WITH (NOLOCK) WHERE ScheduleID=@ScheduleID)) OR (" + include + ");";
                sql += "SELECT ProductID FROM SdlProducts WITH (NOLOCK) WHERE (ProductID NOT IN (SELECT ProductID FROM SdlStockTake WITH (NOLOCK) WHERE ScheduleID=@ScheduleID)) AND (ISNULL((SELECT SUM(G.BalanceAvail) FROM SdlGoodsOnHand G WITH (NOLOCK) WHERE G.ProductID=SdlProducts.ProductID AND G.StorageAreaID=@StorageAreaID), 0) <> 0)  AND (" + include + ");";

                using (IDatabase DB = DatabaseHandler.GetDatabaseHandler())
                {
                    DB.CreateCommand(sql);
                    DB.AddParameter("@ScheduleID", DbType.Int32, pScheduleID, ParameterDirection.Input);
                    DB.AddParameter("@StorageAreaID", DbType.Int32, pStorageAreaID, ParameterDirection.Input);
                    using (DbDataReader SQLdta = await DB.ExecuteReader())
                    {
                        while (await SQLdta.ReadAsync())
                        {
                            excludeIDs.Add(await DB.SQLGetId(SQLdta, 0));
                        }
                        // Moves to the second SELECT. If no second result set arrives, includeIDs
                        // stays empty and every ID from the first query is excluded.
                        if (await SQLdta.NextResultAsync())
                        {
                            while (await SQLdta.ReadAsync())
                            {
                                includeIDs.Add(await DB.SQLGetId(SQLdta, 0));
                            }
                        }
                    }
                }
                return excludeIDs.Except(includeIDs).ToList();
            }
            catch (Exception ex)
            {
                throw new Exception("Could not get Product Exclusions for stock list", ex);
            }
        }

        /// <summary>
        /// Lists active, completed schedules whose taken date falls within the given days, newest
        /// ScheduleID first. Each row's storage area name is looked up separately through
        /// StorageArea. The end bound is widened to the last whole second of pEndDate: for example,
        /// the same date for both arguments gives 00:00:00 to 23:59:59 of that day. Rows with a
        /// NULL taken date never match the date range.
        /// </summary>
        public static async Task<List<StockVarianceReportParams>> LoadReportStockTakes(DateTime pStartDate, DateTime pEndDate)
        {
            List<StockVarianceReportParams> stockTakes = new List<StockVarianceReportParams>();
            string sql = "SELECT StorageAreaID,StockTakenDateTime,ScheduleID FROM SdlStockSchedule WITH (NOLOCK) " +
                                     " WHERE IsActive=" + DatabaseHandler.SQLBoolean(true) + " AND IsCompleted=" + DatabaseHandler.SQLBoolean(true) + " AND StockTakenDateTime >= @StartDate AND StockTakenDateTime <= @EndDate ORDER BY ScheduleID DESC";
            try
            {
                using (IDatabase DB = DatabaseHandler.GetDatabaseHandler())
                {
                    DB.CreateCommand(sql);
                    DB.AddParameter("@StartDate", DbType.DateTime, pStartDate.Date, ParameterDirection.Input);
                    DB.AddParameter("@EndDate", DbType.DateTime, pEndDate.Date.AddDays(1).AddSeconds(-1), ParameterDirection.Input);
                    using (DbDataReader SQLdta = await DB.ExecuteReader())
                    {
                        
                        while (await SQLdta.ReadAsync())
                        {
                            StockVarianceReportParams params1 = new StockVarianceReportParams();
                            // Typed getters read columns by position 0 to 2 in the SELECT order.
                            // They throw on a NULL value, which is rethrown as the wrapped "Could
                            // not get stock takes" exception.
                            params1.StorageAreaID = SQLdta.GetInt32(0);
                            params1.StorageAreaName = StorageArea.GetStorageAreaName(params1.StorageAreaID);
                            params1.StockTakenDate = SQLdta.GetDateTime(1);
                            params1.ScheduleID = SQLdta.GetInt32(2);
                            stockTakes.Add(params1);
                        }
                    }
                }
                return stockTakes;
            }
            catch (Exception ex)
            {
                throw new Exception("Could not get stock takes", ex);
            }
        }
    }
}
