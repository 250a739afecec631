/*
 * Static maintenance and support operations run against the venue database through
 * DatabaseHandler: a commission re-check, a backup with optional upload, reversal of the latest
 * day end, month end, stock close and GL reconciliation, a full stock wipe, and history clearing
 * through stored procedures. Most write operations follow one pattern: open a handler, begin a
 * transaction, run a fixed list of SQL statements in order with one bound parameter, commit, and
 * on any exception roll back and rethrow, disposing both in finally. The reversals also restart
 * SQL Server sequences so the next close reuses the removed ID. They return the affected ID on
 * success and -1, -2 or -3 when there was nothing to do or the period was already exported.
 */
using Infrastructure.Common.Utilities;

namespace BelraBex
{
    using System;
    using System.Collections.Generic;
    using System.Data;
    using System.Linq;
    using System.Data.Common;
    using System.Threading.Tasks;
    using Infrastructure.Common.Enums;
    using Infrastructure.Common.Structs;
    using DatabaseHandlers;
    using DatabaseHandlers.DatabaseInterface;
    
    /// <summary>
    /// Holds only static members and keeps no state of its own; the one piece of outside state read
    /// here is GarletorCache.ActiveVenue.
    /// </summary>
    public class LordaliaSupport
    {
        #region Unit Tests

        /// <summary>
        /// Re-check the commission of all active reservations that are not no-shows, have another account
        /// but no agent account, and fall within the given period
        /// </summary>
        /// <param name="pStartDate">Date of last day end</param>
        /// <param name="pEndDate">Todays date</param>
        /// <returns></returns>
        public static async Task<bool> VerifyCommisions(DateTime pStartDate, DateTime pEndDate, int pActiveUser)
        {
            string SQLstr;

            try
            {
                // The date test keeps stays that overlap the window: a reservation departing after
                // the start and arriving on or before the end qualifies, so one arriving 1 June
                // and departing 3 June matches a window of 2 June to 5 June.
                SQLstr = "SELECT ReservationID FROM SdReservations WITH (NOLOCK) " +
                    "WHERE IsActive = " + DatabaseHandler.SQLBoolean(true) +
                    " AND NoShow = " + DatabaseHandler.SQLBoolean(false) +
                    " AND DateDepart>@Start AND DateArrival<=@End AND Other_AccountID IS NOT NULL AND Agent_AccountID IS NULL";
                using (var DB = DatabaseHandler.GetDatabaseHandler())
                {
                    DB.CreateCommand(SQLstr, null);
                    DB.AddParameter("@Start", DbType.DateTime, pStartDate, ParameterDirection.Input);
                    DB.AddParameter("@End", DbType.DateTime, pEndDate, ParameterDirection.Input);
                    // Rows are handled one at a time while the reader is still open, and the same
                    // handler is passed to each commission check.
                    using (DbDataReader SQLdta = await DB.ExecuteReader())
                    {
                        while (await SQLdta.ReadAsync())
                        {
                            await SdhCommission.CheckCommissionForReservation((int)SQLdta["ReservationID"], pActiveUser, DB, null);
                        }
                    }
                }
                // True is returned only after every row has been checked; any failure leaves
                // through the catch, so false is never returned.
                return true;
            }
            catch (Exception Ex)
            {
                // The original exception is kept as the inner exception so the cause is not lost.
                throw new Exception("Could not check all reservations !\n\n", Ex);
            }
        }
        #endregion

        #region Backup Support

        /// <summary>
        /// Perform a backup of the venue database and optionally upload it for support
        /// </summary>
        /// <returns></returns>
        public static void BackupDatabase(Boolean pSendToLordalia, int pActiveVenueID)
        {
            string GARLETORError = "";
            string BackupFileName = "";
            string BackupFilePath = "";
            // The time is taken once and passed to the backup call.
            DateTime BackupTime = Methods.GetCurrentDate();
            try
            {
                // Back up the venue database when a support agreement is in place
                if (GarletorVenueInfo.CheckSupportAgreement(GarletorCache.ActiveVenue, out GARLETORError) & GARLETORError == "")
                {
                    // Perform back up method
                    if (DBBackups.DataBaseBackup(pActiveVenueID, GarletorCache.ActiveVenue.IsSymDSSlave, out BackupFileName, out BackupFilePath, BackupTime, false))
                    {
                        // The backup stays local unless there is an internet connection and the
                        // caller asked for the support upload.
                        if (Methods.IsConnectedToInternet())
                        {
                            if (pSendToLordalia) // Support backup upload
                            {
                                DBBackups.UploadBackupFile(BackupFilePath + BackupFileName, BackupFileName);
                            }
                        }
                    }
                }
            } catch (Exception Ex)
            { throw new Exception("Could not Create a Backup.", Ex); }
        }

        #endregion

        #region Reverse Close

        /// <summary>
        /// Reverse the last day end
        /// </summary>
        /// <returns></returns>
        public static async Task<int> ReverseLastDayEnd(int pFromSalesReconID, int pActiveUserID)
        {
            int SalesReconID = -1;
            string SQLstr;
            string ActivityLog = "";
            // Statements run in this order for each day end being reversed: unlink transactions,
            // remove ledger rows from this day end onward, clear later ledger links, unlink
            // reversals and goods documents, delete the recon row, restart the recon sequence at
            // this ID so the next day end gets the same number, then delete its closing stock.
            List<string> SQLscripts = new List<string>
            {
                "UPDATE SdTransactions SET SalesReconID = NULL WHERE SalesReconID = @SalesReconID",
                "DELETE FROM SXLedgerTrans WHERE FromSalesReconID >= @SalesReconID",
                "UPDATE SXLedgerTrans SET ToSalesReconID=NULL WHERE ToSalesReconID >= @SalesReconID",
                "UPDATE SdTransactions SET Reversed_SalesReconID = NULL WHERE Reversed_SalesReconID = @SalesReconID",
                "UPDATE GarletorGoodsReceivedHeader SET SalesReconID = NULL WHERE SalesReconID = @SalesReconID",
                "UPDATE GarletorGoodsReturnedDetail SET SalesReconID = NULL WHERE SalesReconID = @SalesReconID",
                "DELETE FROM SdSalesRecon WHERE SalesReconID = @SalesReconID",
                //Reset seq - db seems to remember next number from session before, so need to feed in the next no.
                "DECLARE @sql NVARCHAR(MAX) = 'ALTER SEQUENCE [Seq_SdSalesRecon] RESTART WITH ' + CAST(@SalesReconID AS NVARCHAR(20));"
                + "\r\n\t\t\t\t\tEXEC sp_executesql @sql;",
                "DELETE FROM SdClosingStock WHERE DayEndID = @SalesReconID"
            };
            // Day ends are sorted newest first so the loop can walk back from the latest one to
            // pFromSalesReconID.
            List<DayEndModel> DayendIDs = await GarletorMonthEnds.ListDayEnds();
            // With no day ends there is nothing to reverse and -1 is returned before any
            // transaction is opened.
            if (DayendIDs.IsNullOrEmpty()) return SalesReconID;
            DayendIDs = DayendIDs.OrderByDescending(D => D.No).ToList();
            int index = 0;
            // The "to #N" suffix is only prepared when more than one day end will be reversed, or
            // when reversing from 1 with older entries in the list; it names the newest one.
            if (DayendIDs[index].No != pFromSalesReconID || (pFromSalesReconID == 1 && DayendIDs.Count > 1))
                ActivityLog = $"to #{DayendIDs[index].No} ({DayendIDs[index].Date:dd MMM yyyy HH:mm::ss})";
            // The handler is not in a using block; it and the transaction are disposed in the
            // finally.
            var DB = DatabaseHandler.GetDatabaseHandler();
            DbTransaction dbTran = await DB.BeginTransaction();
            try
            {
                // Starts at the newest day end and steps to older ones until the number drops
                // below pFromSalesReconID.
                SalesReconID = DayendIDs[index].No;
                while (SalesReconID >= pFromSalesReconID)
                {
                    // Entries numbered zero or below get no per-day statements here.
                    if (SalesReconID > 0)
                    {
                        //Check if day is closed by comparing with Export Date
                        SQLstr = "SELECT DateExported FROM SdSalesRecon WITH (NOLOCK) WHERE SalesReconID=" + SalesReconID;
                        DB.CreateCommand(SQLstr, dbTran);
                        using (DbDataReader SQLdta = await DB.ExecuteReader())
                        {
                            if (await SQLdta.ReadAsync())
                            {
                                // A non-null export date means the day was closed out, so reversal
                                // stops with -3. The commit keeps any newer day ends already
                                // reversed by earlier passes of this loop.
                                if (!await SQLdta.IsDBNullAsync(0))
                                {
                                    dbTran?.Commit();
                                    return -3;
                                }
                            }
                        }
                        foreach (var SQLscript in SQLscripts)
                        {
                            SQLstr = SQLscript.ToString();
                            DB.CreateCommand(SQLstr, dbTran);
                            DB.AddParameter("@SalesReconID", DbType.Int32, SalesReconID, ParameterDirection.Input);
                            await DB.ExecuteNonQuery();
                        }
                    }
                    // Day end 1 also clears the rows tagged with -2, which the code treats as the
                    // initialisation day end; the sequence restart is skipped for that pass.
                    if (SalesReconID == 1)
                    {
                        //Special case for the first day end, initialisation day end.
                        foreach (string SQLscript in SQLscripts)
                        {
                            if (SQLscript.Contains("SEQUENCE")) continue;
                            SQLstr = SQLscript.ToString();
                            DB.CreateCommand(SQLstr, dbTran);
                            DB.AddParameter("@SalesReconID", DbType.Int32, -2, ParameterDirection.Input);
                            await DB.ExecuteNonQuery();
                        }
                    }
                    // Moves to the next older entry. Example with numbers [5,4,3,2,1,-2] and a
                    // start of 3: 5, 4 and 3 are reversed, then the number becomes 2 and the loop
                    // ends.
                    SalesReconID = DayendIDs[++index].No;
                }
                // Steps back to the oldest day end actually reversed, 3 in the example above. When
                // the loop stopped on the -2 entry the index stays put, and the log shows it as
                // #0.
                if (DayendIDs[index].No != -2)
                    index--;
                //From Day X reversed to Day Y
                ActivityLog =
                    $"Day-end{(string.IsNullOrEmpty(ActivityLog) ? "" : "s")} #{(DayendIDs[index].No == -2 ? 0 : DayendIDs[index].No)} ({DayendIDs[index].Date:dd MMM yyyy HH:mm::ss}) {ActivityLog} was reversed";
                // The log entry is written inside the same transaction, so it is rolled back
                // together with the reversal if the commit is never reached.
                await GarletorActivityLog.AddActivity(ActivityLog, ActivityCategory.EndOfMonth, -1, pActiveUserID, DB, dbTran);

                dbTran.Commit();
            }
            catch (Exception)
            {
                // A committed or rolled-back transaction no longer has a connection, so the
                // rollback is only attempted while it is still open.
                if (dbTran?.Connection != null)
                    dbTran.Rollback();
                throw;
            }
            finally
            {
                dbTran?.Dispose();
                DB?.Dispose();
            }
            // After the loop this holds the number of the newest day end that was not reversed, 2
            // in the example, or -2 after reversing day end 1.
            return SalesReconID;
        }

        /// <summary>
        /// Reverse the last month end, including GL Recon and pay away suspense reversal
        /// </summary>
        /// <returns></returns>
        public static async Task<int> ReverseLastMonthEnd()
        {
            int MonthEndID = -1;
            string SQLstr;
            // Unlinks transactions and goods documents from the month end, deletes it, clears GL
            // reconciliation figures and monthly suspense rows, then restarts the month end
            // sequence at this ID.
            List<string> SQLscripts = new List<string>
            {
                "UPDATE SdTransactions SET MonthEndID = NULL WHERE MonthEndID = @MonthEndID",
                "UPDATE SdTransactions SET Reversed_MonthEndID = NULL WHERE Reversed_MonthEndID = @MonthEndID",
                "UPDATE GarletorGoodsReceivedHeader SET MonthEndID = NULL WHERE MonthEndID = @MonthEndID",
                "UPDATE GarletorGoodsReturnedDetail SET MonthEndID = NULL WHERE MonthEndID = @MonthEndID",
                "DELETE FROM GarletorMonthEnds WHERE MonthEndID = @MonthEndID",
                "UPDATE GarletorMonthEnds SET GLOpenBalance = 0, GLCloseBalance = 0, GLDateCreated = NULL WHERE MonthEndID = @MonthEndID",
                "DELETE FROM GarletorMonthlySuspense WHERE MonthEndID = @MonthEndID",
                "DECLARE @sql NVARCHAR(MAX) = 'ALTER SEQUENCE [Seq_SdlMonthEnds] RESTART WITH ' + CAST(@MonthEndID AS NVARCHAR(20));"
                        + "\r\n\t\t\t\t\t\t EXEC sp_executesql @sql;"
            };
            var DB = DatabaseHandler.GetDatabaseHandler();
            DbTransaction dbTran = await DB.BeginTransaction();
            try
            {
                // Only the highest month end number is ever reversed.
                SQLstr = "SELECT TOP 1 MonthEndID FROM GarletorMonthEnds WITH (NOLOCK) ORDER BY MonthEndID DESC";
                DB.CreateCommand(SQLstr, dbTran);
                DbDataReader SQLdta;
                using (SQLdta = await DB.ExecuteReader())
                {
                    if (await SQLdta.ReadAsync())
                    {
                        MonthEndID = (int)SQLdta[0];
                    }
                }
                // When the table is empty the ID stays -1, the empty transaction is committed and
                // -1 is returned.
                if (MonthEndID > 0)
                {
                    //check if the month has been exported
                    SQLstr = "SELECT DateExported FROM GarletorMonthEnds WITH (NOLOCK) WHERE MonthEndID=" + MonthEndID;
                    DB.CreateCommand(SQLstr, dbTran);
                    using (SQLdta = await DB.ExecuteReader())
                    {
                        if (await SQLdta.ReadAsync())
                        {
                            // The return leaves the try without committing; the finally disposes
                            // the uncommitted transaction, which discards it, and -2 tells the
                            // caller the month was already exported.
                            if (!await SQLdta.IsDBNullAsync(0))
                            {
                                // Already exported (closed) we can't reverse
                                return -2;
                            }
                        }
                    }

                    foreach (var SQLscript in SQLscripts)
                    {
                        SQLstr = SQLscript.ToString();
                        DB.CreateCommand(SQLstr, dbTran);
                        DB.AddParameter("@MonthEndID", DbType.Int32, MonthEndID, ParameterDirection.Input);
                        await DB.ExecuteNonQuery();
                    }
                }
                dbTran.Commit();
            }
            catch
            {
                if (dbTran?.Connection != null)
                    dbTran.Rollback();
                throw;
            }
            finally
            {
                dbTran?.Dispose();
                DB?.Dispose();
            }
            return MonthEndID;
        }

        /// <summary>
        /// Reverse the last stock close, meaning clearing the last inserted stock close data (nothing else needs resetting).
        /// </summary>
        /// <returns></returns>
        public static async Task<int> ReverseLastStockClose()
        {
            bool Altered = false;
            int stockCloseID = -1;
            string SQLstr;
            // The list sequence restarts at the removed ID and SsSequences is updated to match.
            // The other sequences restart one past the highest ID left in their table, or at 1
            // when it is empty; if 41 is the highest ClosingStockID remaining, Seq_SdClosingStock
            // restarts at 42.
            List<string> SQLscripts = new List<string>
            {
                "DELETE FROM SdClosingStockList WHERE ClosingStockListID = @ClosingStockListID",
                @"DECLARE @sql NVARCHAR(MAX) = 'ALTER SEQUENCE [Seq_SdClosingStockList] RESTART WITH ' + CAST(@ClosingStockListID AS NVARCHAR(20));
							EXEC sp_executesql @sql;UPDATE SsSequences SET NextValue = @ClosingStockListID WHERE TableName = 'SdClosingStockList'",
                "DELETE FROM SdClosingStock WHERE ClosingStockListID = @ClosingStockListID",
                @"DECLARE @NextID INT;
							SELECT @NextID = ISNULL(MAX(ClosingStockID) + 1, 1)
							FROM SdClosingStock;
							DECLARE @sql NVARCHAR(MAX) = 'ALTER SEQUENCE [Seq_SdClosingStock] RESTART WITH ' + CAST(@NextID AS NVARCHAR(20));
							EXEC sp_executesql @sql;",
                "DELETE FROM SdClosingStockData WHERE ClosingStockListID = @ClosingStockListID",
                @"DECLARE @NextID INT;
							SELECT @NextID = ISNULL(MAX(ClosingStockDataID) + 1, 1)
							FROM SdClosingStockData;
							DECLARE @sql NVARCHAR(MAX) = 'ALTER SEQUENCE [Seq_SdClosingStockData] RESTART WITH ' + CAST(@NextID AS NVARCHAR(20));
							EXEC sp_executesql @sql;",
                "DELETE FROM SdClosingStockOnHandData WHERE ClosingStockListID >= @ClosingStockListID",
                @"DECLARE @NextID INT;
							SELECT @NextID = ISNULL(MAX(ClosingStockDataID) + 1, 1)
							FROM SdClosingStockOnHandData;
							DECLARE @sql NVARCHAR(MAX) = 'ALTER SEQUENCE [Seq_SdClosingStockOnHandData] RESTART WITH ' + CAST(@NextID AS NVARCHAR(20));
							EXEC sp_executesql @sql;"
            };
            var DB = DatabaseHandler.GetDatabaseHandler();
            DbTransaction dbTran = await DB.BeginTransaction();
            try
            {
                // Only the newest stock close is removed; there is no export check here, unlike
                // the day end and month end reversals.
                SQLstr = "SELECT TOP 1 ClosingStockListID FROM SdClosingStockList WITH (NOLOCK) ORDER BY ClosingStockListID DESC";
                DB.CreateCommand(SQLstr, dbTran);
                using (DbDataReader SQLdta = await DB.ExecuteReader())
                {
                    if (await SQLdta.ReadAsync()) stockCloseID = (int) SQLdta["ClosingStockListID"];
                }
                if (stockCloseID > 0)
                {
					foreach (var SQLscript in SQLscripts)
					{
                        SQLstr = SQLscript.ToString();
                        DB.CreateCommand(SQLstr, dbTran);
                        DB.AddParameter("@ClosingStockListID", DbType.Int32, stockCloseID, ParameterDirection.Input);
                        await DB.ExecuteNonQuery();
                        // Altered only becomes true once at least one statement has run, so the
                        // result is -1 whenever no stock close exists.
                        Altered = true;
                    }
                }
				else
				{
					Altered = false;
				}
                dbTran.Commit();
            }
            catch
            {
                if (dbTran?.Connection != null)
                    dbTran.Rollback();
                throw;
            }
            finally
            {
                dbTran?.Dispose();
                DB?.Dispose();
            }
            return (Altered ? stockCloseID : -1);
        }

        /// <summary>
        /// Checks to see if the Gl export date has a date, therefore is confirmed the journal
        /// has been exported
        /// </summary>
        /// <returns></returns>
        public static async Task<bool> LastCloseHasExportDate()
        {
            // Looks only at the newest accounting export, chosen by the highest
            // AccountingExportID.
            string sqlQuery = "SELECT DateExported " +
                              "FROM GarletorAccountingExports " +
                              "WITH (NOLOCK) " +
                              "WHERE AccountingExportID=(SELECT MAX(AccountingExportID) FROM GarletorAccountingExports)";
            using (var DB = DatabaseHandler.GetDatabaseHandler())
            {
                DB.CreateCommand(sqlQuery, null);
                using (var reader = await DB.ExecuteReader())
                {
                    // new DateTime() equals DateTime.MinValue, so an empty table and a null export
                    // date both give false.
                    DateTime exportDate = new DateTime();
                    if (await reader.ReadAsync())
                    {
                        exportDate = (await reader.IsDBNullAsync(0)) ? DateTime.MinValue : reader.GetDateTime(0);
                    }
                    // A row whose stored date is itself DateTime.MinValue would also count as not
                    // exported.
                    return exportDate != DateTime.MinValue;
                }
            }
        }

        /// <summary>
        /// Clears the most recent reconciliation for the general ledger integration
        /// </summary>
        /// <returns></returns>
        public static async Task<int> ReverseLastGLRecon()
        {
            bool Altered = false;
            int MonthEndID = -1;
            string SQLstr;
            // Resets the GL balances and creation date on the month end and removes its suspense
            // rows; the month end row itself is kept.
            List<string> SQLscripts = new List<string>
            {
                "UPDATE GarletorMonthEnds SET GLOpenBalance = 0, GLCloseBalance = 0, GLDateCreated = NULL WHERE MonthEndID = @MonthEndID",
                "DELETE FROM GarletorMonthlySuspense WHERE MonthEndID = @MonthEndID"
            };
            // Picks the newest month end that has a GL reconciliation, which need not be the
            // newest month end overall.
            SQLstr = "SELECT TOP 1 MonthEndID FROM GarletorMonthEnds WITH (NOLOCK) " +
                     "WHERE GLDateCreated IS NOT NULL ORDER BY MonthEndID DESC";
            using (var DB = DatabaseHandler.GetDatabaseHandler())
            {
                DB.CreateCommand(SQLstr, null);
                using (DbDataReader SQLdta = await DB.ExecuteReader())
                {
                    if (await SQLdta.ReadAsync())
                    {
                        MonthEndID = (int)SQLdta[0];
                    }
                }
                if (MonthEndID > 0)
                {
                    foreach (var SQLscript in SQLscripts)
                    {
                        SQLstr = SQLscript.ToString();
                        // These statements are given no transaction, unlike the other reversals in
                        // this class.
                        DB.CreateCommand(SQLstr, null);
                        DB.AddParameter("@MonthEndID", DbType.Int32, MonthEndID, ParameterDirection.Input);
                        await DB.ExecuteNonQuery();
                        Altered = true;
                    }
                }
            }
            // Returns -1 when no month end has a GL reconciliation.
            return (Altered ? MonthEndID : -1);
        }

		/// <summary>
		/// Method to clear all stock related data in the database. 
		/// </summary>
		/// <returns></returns>
	    public static async Task<bool> ClearStock()
	    {
			// Removes all rows from the goods, purchase order, stock take, transfer and loss
			// tables, nulls product and recipe cost and sale prices, and restarts each closing
			// stock sequence at 1.
			List<string> SQLscripts = new List<string>
			{
				"DELETE FROM GarletorGoodsReceivedheader;",
				"DELETE FROM GarletorGoodsReceivedDetail;",
				"DELETE FROM GarletorGoodsReturnedDetail;",
				"DELETE FROM GarletorGoodsOnHand;",
				"DELETE FROM GarletorIssuedStock;",
				"DELETE FROM GarletorStockSchedule;",
				"DELETE FROM GarletorStockTake;",
				"DELETE FROM GarletorStockTransfer;",
				"DELETE FROM GarletorPurchaseOrderDetail;",
				"DELETE FROM GarletorPurchaseOrderHeader;",
				"UPDATE GarletorProducts SET CostPrice = NULL;",
				"UPDATE GarletorProducts SET Price = NULL;",
				"UPDATE GarletorRecipeProductsQty SET CostPrice = NULL;",
				"DELETE FROM GarletorStockLoss;",
				"DELETE FROM SdClosingStockList;",
				"ALTER SEQUENCE Seq_SdClosingStockList RESTART WITH 1;",
				"DELETE FROM SdClosingStock;",
				"ALTER SEQUENCE Seq_SdClosingStock RESTART WITH 1;",
				"DELETE FROM SdClosingStockData;",
				"ALTER SEQUENCE Seq_SdClosingStockData RESTART WITH 1;",
				"DELETE FROM SdClosingStockOnHandData;",
				"ALTER SEQUENCE Seq_SdClosingStockOnHandData RESTART WITH 1;"
			};

		    var DB = DatabaseHandler.GetDatabaseHandler();
		    DbTransaction dbTran = await DB.BeginTransaction();
		    try
		    {
			    // Every statement runs inside one transaction, so either all of them take effect
			    // or, on any failure, none do.
			    foreach (var SQLscript in SQLscripts)
			    {
				    DB.CreateCommand(SQLscript, dbTran);
				    await DB.ExecuteNonQuery();
			    }
			    dbTran.Commit();
		    }
		    catch
		    {
			    if (dbTran?.Connection != null)
				    dbTran.Rollback();
			    throw;
		    }
		    finally
		    {
			    dbTran?.Dispose();
			    DB?.Dispose();
		    }
		    // Success is always reported as true; failures surface as exceptions after the
		    // rollback.
		    return true;
	    }

        /// <summary>
        /// Method to clear all transactions up to a certain date
        /// </summary>
        /// <param name="pHistoryDate">The date to delete all transactions up to</param>
        /// <returns>True if the history was cleared</returns>
	    public static async Task<bool> ClearHistory(DateTime pHistoryDate, int pActiveUserID)
		{
		    try
		    {
		        using (var DB = DatabaseHandler.GetDatabaseHandler())
		        {
                    // The activity entry is written before the stored procedure runs.
                    await GarletorActivityLog.AddActivity("All history before " + pHistoryDate.Date.ToShortDateString() + " was cleared", ActivityCategory.EndOfMonth, -1, pActiveUserID, DB);
                    DB.CreateCommand("ClearHistory", null);
		            // A timeout of 0 lets the procedure run with no time limit.
		            DB.SetCommandTimeout(0);
		            DB.SetCommandType(CommandType.StoredProcedure);

		            // Only the date part is passed, so the time of day in pHistoryDate is dropped.
		            DB.AddParameter("@SelectedDate", DbType.DateTime, pHistoryDate.Date, ParameterDirection.Input);
		            await DB.ExecuteNonQuery();
                }

            }
		    catch (Exception e)
		    {
		        // Failures are logged against the active venue and reported as false instead of
		        // being thrown.
		        Logging.CustomLogger.CreateLog(GarletorCache.ActiveVenue.VenueID, LordaliaLogType.SQL, "", e);
		        return false;
		    }
		    return true;
		}

	    /// <summary>
	    /// Works like ClearHistory but calls the ClearStockHistory procedure: it logs the activity,
	    /// runs with no time limit on the date part only, and returns false after logging any
	    /// failure.
	    /// </summary>
	    public static async Task<bool> ClearStockHistory(DateTime pHistoryDate, int pActiveUserID)
	    {
	        try
	        {
	            using (var DB = DatabaseHandler.GetDatabaseHandler())
	            {
	                await GarletorActivityLog.AddActivity("All Stock history before " + pHistoryDate.Date.ToShortDateString() + " was cleared", ActivityCategory.EndOfMonth, -1, pActiveUserID, DB);
	                DB.CreateCommand("ClearStockHistory", null);
	                DB.SetCommandTimeout(0);
	                DB.SetCommandType(CommandType.StoredProcedure);

	                DB.AddParameter("@SelectedDate", DbType.DateTime, pHistoryDate.Date, ParameterDirection.Input);
	                await DB.ExecuteNonQuery();
	            }

	        }
	        catch (Exception e)
	        {
	            Logging.CustomLogger.CreateLog(GarletorCache.ActiveVenue.VenueID, LordaliaLogType.SQL, "", e);
	            return false;
	        }
	        return true;
	    }
        #endregion
    }
}
