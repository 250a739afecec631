/*
 * Recalculates running balances for day-end sales reconciliations and month-ends and writes them
 * back to the database. UpdateTBBalances seeds one record's trial-balance opening figures and
 * computes its closings from its transactions. It then walks every later record in ascending ID
 * order, carrying each record's closings forward as the next one's openings. The user-facing
 * UpdateReconBalances overload holds a day-end busy flag through GarletorInterfaces while it reads
 * the old opening balance, runs the UpdateReconBalances stored procedure through the other
 * overload, and records an activity entry and a note. updateLedgerBalances works out debtor,
 * in-house and deposit ledger closings from report data and writes them inside a transaction the
 * caller supplies.
 */
using DatabaseHandlers.DatabaseInterface;
using Infrastructure.Common.Enums;
using Infrastructure.Common.Models;
using Infrastructure.Common.Structs;
using Logging;
using System;
using System.Data;
using System.Data.Common;
using System.Threading.Tasks;
using DatabaseHandlers;
using Infrastructure.Common.Utilities;
using NightsbridgePosApi;


namespace BelraBex
{
    public partial class SdlMonthEnds
    {
        /// <summary>
        /// pIsMonthEnd picks the month-end table and the MonthEndID key instead of the sales recon
        /// table and the SalesReconID key. pReconID is the first record to rewrite, and the three
        /// decimals become its opening values. The method returns true once the whole chain is
        /// updated. Any failure is logged and rethrown wrapped, so it never returns false.
        /// </summary>
        public static async Task<Boolean> UpdateTBBalances(Int32 pReconID, Boolean pIsMonthEnd, Decimal pGL_Opening, Decimal pTB_Opening, Decimal pHotel_Opening)
        {
            // Set to true only after the last later record has been processed.
            Boolean success = false;
            try
            {
                //set the initial opening balance
                String sql = "DECLARE @CurrentDate AS DATETIME; " +
                    "DECLARE @GLAmount AS DECIMAL(18,2); " +
                    "DECLARE @TBAmount AS DECIMAL(18,2); " +
                    "DECLARE @HotelAmount AS DECIMAL(18,2); " +
                    "UPDATE " + GarletorCache.GetSharedTableName(pIsMonthEnd ? "GarletorMonthEnds" : "SdSalesRecon") + " " +
                    "SET TB_GuestLedgerOpeningBalance = @GL_Opening," +
                    "TB_Opening = @TB_Opening," +
                    "TB_HotelOpeningBalance = @Hotel_Opening " +
                    "WHERE " + (pIsMonthEnd ? "MonthEndID=" : "SalesReconID=") + pReconID.ToString() + "; " +
                    "SET @CurrentDate = " + (pIsMonthEnd ? "(SELECT MonthEndDate FROM " + GarletorCache.GetSharedTableName("GarletorMonthEnds") + " M WITH (NOLOCK) WHERE M.MonthEndID = " + pReconID.ToString() : "(SELECT R.SalesReconDate FROM " + GarletorCache.GetSharedTableName("SdSalesRecon") + " R WITH (NOLOCK) WHERE R.SalesReconID = " + pReconID.ToString()) + "); " +
                    "SET @GLAmount = ISNULL((SELECT SUM(T.Amount) FROM " + GarletorCache.GetSharedTableName("SdTransactions") + " T WITH (NOLOCK) WHERE ";
                // @GLAmount sums transactions dated after the previous record's date (the record
                // with the highest lower ID) and on or before this record's date. In month-end
                // mode they must also belong to this month-end, and their invoice must have no
                // issue date or an issue date later than @CurrentDate. If there is no earlier
                // record, the subquery yields NULL, no date compares greater than NULL, and ISNULL
                // gives 0.
                if (pIsMonthEnd)
                {
                    sql = sql + "T.MonthEndID = " + pReconID.ToString() + " " +
                    "AND T.DateEffective <= @CurrentDate " +
                    "AND T.DateEffective > (SELECT MonthEndDate FROM " + GarletorCache.GetSharedTableName("GarletorMonthEnds") + " M WITH (NOLOCK) WHERE M.MonthEndID = (SELECT TOP 1 (MonthEndID) FROM " + GarletorCache.GetSharedTableName("GarletorMonthEnds") + " ME WITH (NOLOCK) WHERE ME.MonthEndID < " + pReconID.ToString() + " ORDER BY ME.MonthEndID DESC)) " +
                    "AND (((SELECT IssueDate FROM " + GarletorCache.GetSharedTableName("SdInvoices") + " I WITH (NOLOCK) WHERE I.InvoiceID=T.InvoiceID) IS NULL) " +
                    "OR ((SELECT IssueDate FROM " + GarletorCache.GetSharedTableName("SdInvoices") + " I WITH (NOLOCK) WHERE I.InvoiceID=T.InvoiceID) > @CurrentDate))" +
                    "),0);";
                }
                else
                {
                    // The day-end variant uses the same date window, measured against the previous
                    // sales recon's date, with no invoice filter.
                    sql = sql + "T.SalesReconID = " + pReconID.ToString() + " " +
                    "AND T.DateEffective <= @CurrentDate " +
                    "AND T.DateEffective > (SELECT R.SalesReconDate FROM " + GarletorCache.GetSharedTableName("SdSalesRecon") + " R WITH (NOLOCK) WHERE R.SalesReconID = (SELECT TOP 1 (SR.SalesReconID) FROM " + GarletorCache.GetSharedTableName("SdSalesRecon") + " SR WITH (NOLOCK) WHERE SR.SalesReconID < " + pReconID.ToString() + " ORDER BY SR.SalesReconID DESC))" +
                    "),0);";
                }
                // @TBAmount adds three independent sums for this sales recon: product or levy
                // lines, expense lines and payment lines, so a line meeting two conditions counts
                // in both. These sums are keyed on SalesReconID even in month-end mode.
                // @HotelAmount is payments dated after this record's own date, plus @GLAmount.
                // Example: openings of 100 guest ledger, 200 trial balance and 300 hotel, with
                // @GLAmount 20, @TBAmount 50 and later payments of 5, give closings of 120, 250
                // and 325.
                sql = sql + " SET @TBAmount = ((ISNULL((SELECT SUM(T.Amount) FROM " + GarletorCache.GetSharedTableName("SdTransactions") + " T WITH (NOLOCK) WHERE T.SalesReconID = " + pReconID.ToString() + " AND (T.ProductID IS NOT NULL OR T.LevyID IS NOT NULL)), 0)) + (ISNULL((SELECT SUM(T.Amount) FROM " + GarletorCache.GetSharedTableName("SdTransactions") + " T WHERE T.SalesReconID = " + pReconID.ToString() + " AND T.ExpenseTypeID IS NOT NULL), 0)) + (ISNULL((SELECT SUM(T.Amount) FROM " + GarletorCache.GetSharedTableName("SdTransactions") + " T WHERE T.SalesReconID = " + pReconID.ToString() + " AND T.PaymentTypeID IS NOT NULL), 0)));"
                + " SET @HotelAmount = ((ISNULL((SELECT SUM(T.Amount) FROM " + GarletorCache.GetSharedTableName("SdTransactions") + " T WITH (NOLOCK) WHERE T.SalesReconID = " + pReconID.ToString() + " AND T.PaymentTypeID IS NOT NULL" + (pIsMonthEnd ? " AND T.DateEffective > (SELECT MonthEndDate FROM " + GarletorCache.GetSharedTableName("GarletorMonthEnds") + " M WITH (NOLOCK) WHERE M.MonthEndID = " + pReconID.ToString() + ")" : " AND T.DateEffective > (SELECT R.SalesReconDate FROM " + GarletorCache.GetSharedTableName("SdSalesRecon") + " R WITH (NOLOCK) WHERE R.SalesReconID = " + pReconID.ToString() + ")") + "), 0)) + @GLAmount);" +
                "UPDATE " + GarletorCache.GetSharedTableName(pIsMonthEnd ? "GarletorMonthEnds" : "SdSalesRecon") + " " +
                "SET TB_GuestLedgerClosingBalance = (ISNULL(TB_GuestLedgerOpeningBalance,0) + @GLAmount) " +
                ", TB_Revenue = ISNULL((SELECT SUM(Amount - Tax1) FROM " + GarletorCache.GetSharedTableName("SdTransactions") + " WITH (NOLOCK)  WHERE SalesReconID=" + pReconID.ToString() + " AND ExpenseTypeID IS NULL AND PaymentTypeID IS NULL AND ProductID IS NOT NULL), 0) " +
                ", TB_NonRevenue = ISNULL((SELECT SUM(Amount - Tax1) FROM " + GarletorCache.GetSharedTableName("SdTransactions") + " WITH (NOLOCK)  WHERE SalesReconID=" + pReconID.ToString() + " AND ExpenseTypeID IS NOT NULL AND PaymentTypeID IS NULL AND ProductID IS NULL), 0) " +
                ", TB_Deposit = ISNULL((SELECT SUM(Amount - Tax1) FROM " + GarletorCache.GetSharedTableName("SdTransactions") + " WITH (NOLOCK)  WHERE SalesReconID=" + pReconID.ToString() + " AND ExpenseTypeID IS NULL AND PaymentTypeID IS NOT NULL AND ProductID IS NULL AND DateEffective > BankDate), 0)" +
                ",TB_HotelClosingBalance = (ISNULL(TB_HotelOpeningBalance,0) + @HotelAmount) " +
                ",TB_Closing = (ISNULL(TB_Opening,0) + @TBAmount) " +
                "WHERE " + (pIsMonthEnd ? "MonthEndID=" : "SalesReconID=") + pReconID.ToString() + "; " +
                "SELECT ISNULL((MIN(" + (pIsMonthEnd ? "MonthEndID" : "SalesReconID") + ")),0) FROM " + GarletorCache.GetSharedTableName(pIsMonthEnd ? "GarletorMonthEnds" : "SdSalesRecon") + " WITH (NOLOCK) WHERE " + (pIsMonthEnd ? "MonthEndID" : "SalesReconID") + " > " + pReconID.ToString() + ";";

                // One handler serves the first batch and every loop batch.
                using (IDatabase DB = DatabaseHandler.GetDatabaseHandler())
                {
                    // The batch ends with an aggregate SELECT, so it yields one row: the smallest
                    // higher ID, or 0 through ISNULL when pReconID is the newest record.
                    Int32 nextReconID = pReconID;
                    DB.CreateCommand(sql);
                    // Only this first batch uses parameters. The loop batches embed every value as
                    // an integer literal or a subquery.
                    DB.AddParameter("@GL_Opening", DbType.Decimal, pGL_Opening, ParameterDirection.Input);
                    DB.AddParameter("@TB_Opening", DbType.Decimal, pTB_Opening, ParameterDirection.Input);
                    DB.AddParameter("@Hotel_Opening", DbType.Decimal, pHotel_Opening, ParameterDirection.Input);
                    // The updates and variable assignments in the batch return no rows, so the row
                    // read here comes from the final SELECT.
                    using (DbDataReader SQLdta = await DB.ExecuteReader())
                    {
                        if (await SQLdta.ReadAsync())
                        {
                            // Column 0 holds the next ID to process, and 0 skips the loop
                            // entirely.
                            nextReconID = await DB.SQLGetId(SQLdta, 0);
                        }
                    }
                    //now update each of the reconciliations after the parameterised one...
                    while (nextReconID > 0)
                    {
                        // Each pass handles one later record, in ascending ID order. Its openings
                        // are read from the closings of the next lower record, which were written
                        // by the previous pass or by the first batch, and that order is what keeps
                        // the totals chained. Example: if the seeded record closes its trial
                        // balance at 250, this record opens at 250. TB_Revenue, TB_NonRevenue and
                        // TB_Deposit are net of Tax1 and count product-only lines, expense-only
                        // lines, and payment-only lines dated after their BankDate.
                        sql = "DECLARE @CurrentDate AS DATETIME; DECLARE @GLAmount AS DECIMAL(18,2); DECLARE @TBAmount AS DECIMAL(18,2); DECLARE @HotelAmount AS DECIMAL(18,2); " +
                            "UPDATE " + GarletorCache.GetSharedTableName(pIsMonthEnd ? "GarletorMonthEnds" : "SdSalesRecon") + " SET TB_GuestLedgerOpeningBalance = " + (pIsMonthEnd ? "(SELECT M.TB_GuestLedgerClosingBalance FROM " + GarletorCache.GetSharedTableName("GarletorMonthEnds") + " M WITH (NOLOCK) WHERE M.MonthEndID = (SELECT TOP 1 (MonthEndID) FROM " + GarletorCache.GetSharedTableName("GarletorMonthEnds") + " ME WITH (NOLOCK) WHERE ME.MonthEndID < " + nextReconID.ToString() + " ORDER BY ME.MonthEndID DESC))" : "(SELECT R.TB_GuestLedgerClosingBalance FROM " + GarletorCache.GetSharedTableName("SdSalesRecon") + " R WITH (NOLOCK) WHERE R.SalesReconID = (SELECT TOP 1 (SR.SalesReconID) FROM " + GarletorCache.GetSharedTableName("SdSalesRecon") + " SR WITH (NOLOCK) WHERE SR.SalesReconID < " + nextReconID.ToString() + " ORDER BY SR.SalesReconID DESC))") + ", " +
                            "TB_Revenue = ISNULL((SELECT SUM(Amount - Tax1) FROM " + GarletorCache.GetSharedTableName("SdTransactions") + " WITH (NOLOCK) WHERE SalesReconID=" + nextReconID.ToString() + " AND ExpenseTypeID IS NULL AND PaymentTypeID IS NULL AND ProductID IS NOT NULL), 0) " +
                            ", TB_NonRevenue = ISNULL((SELECT SUM(Amount - Tax1) FROM " + GarletorCache.GetSharedTableName("SdTransactions") + " WITH (NOLOCK) WHERE SalesReconID=" + nextReconID.ToString() + " AND ExpenseTypeID IS NOT NULL AND PaymentTypeID IS NULL AND ProductID IS NULL), 0) " +
                            ", TB_Deposit = ISNULL((SELECT SUM(Amount - Tax1) FROM " + GarletorCache.GetSharedTableName("SdTransactions") + " WITH (NOLOCK) WHERE SalesReconID=" + nextReconID.ToString() + " AND ExpenseTypeID IS NULL AND PaymentTypeID IS NOT NULL AND ProductID IS NULL AND DateEffective > BankDate), 0)" +
                            ",TB_HotelOpeningBalance = " + (pIsMonthEnd ? "(SELECT M.TB_HotelClosingBalance FROM " + GarletorCache.GetSharedTableName("GarletorMonthEnds") + " M WITH (NOLOCK) WHERE M.MonthEndID = (SELECT TOP 1 (MonthEndID) FROM " + GarletorCache.GetSharedTableName("GarletorMonthEnds") + " ME WITH (NOLOCK) WHERE ME.MonthEndID < " + nextReconID.ToString() + " ORDER BY ME.MonthEndID DESC))" : "(SELECT R.TB_HotelClosingBalance FROM " + GarletorCache.GetSharedTableName("SdSalesRecon") + " R WITH (NOLOCK) WHERE R.SalesReconID = (SELECT TOP 1 (SR.SalesReconID) FROM " + GarletorCache.GetSharedTableName("SdSalesRecon") + " SR WITH (NOLOCK) WHERE SR.SalesReconID < " + nextReconID.ToString() + " ORDER BY SR.SalesReconID DESC))") + "" +
                            ",TB_Opening = " + (pIsMonthEnd ? "(SELECT M.TB_Closing FROM " + GarletorCache.GetSharedTableName("GarletorMonthEnds") + " M WITH (NOLOCK) WHERE M.MonthEndID = (SELECT TOP 1 (MonthEndID) FROM " + GarletorCache.GetSharedTableName("GarletorMonthEnds") + " ME WITH (NOLOCK) WHERE ME.MonthEndID < " + nextReconID.ToString() + " ORDER BY ME.MonthEndID DESC))" : "(SELECT R.TB_Closing FROM " + GarletorCache.GetSharedTableName("SdSalesRecon") + " R WITH (NOLOCK) WHERE R.SalesReconID = (SELECT TOP 1 (SR.SalesReconID) FROM " + GarletorCache.GetSharedTableName("SdSalesRecon") + " SR WITH (NOLOCK) WHERE SR.SalesReconID < " + nextReconID.ToString() + " ORDER BY SR.SalesReconID DESC))") + "" +
                            " WHERE " + (pIsMonthEnd ? "MonthEndID=" : "SalesReconID=") + nextReconID.ToString() + "; " +
                            "SET @CurrentDate = " + (pIsMonthEnd ? "(SELECT MonthEndDate FROM " + GarletorCache.GetSharedTableName("GarletorMonthEnds") + " M WITH (NOLOCK) WHERE M.MonthEndID = " + nextReconID.ToString() : "(SELECT R.SalesReconDate FROM " + GarletorCache.GetSharedTableName("SdSalesRecon") + " R WITH (NOLOCK) WHERE R.SalesReconID = " + nextReconID.ToString()) + "); " +
                            "SET @GLAmount = ISNULL((SELECT SUM(T.Amount) FROM " + GarletorCache.GetSharedTableName("SdTransactions") + " T WITH (NOLOCK) WHERE ";
                        // Uses the same @GLAmount window and invoice filter as the seeded record,
                        // now measured relative to nextReconID.
                        if (pIsMonthEnd)
                        {
                            sql = sql + "T.MonthEndID = " + nextReconID.ToString() + " " +
                            "AND T.DateEffective <= @CurrentDate " +
                            "AND T.DateEffective > (SELECT MonthEndDate FROM " + GarletorCache.GetSharedTableName("GarletorMonthEnds") + " M WITH (NOLOCK) WHERE M.MonthEndID = (SELECT TOP 1 (MonthEndID) FROM " + GarletorCache.GetSharedTableName("GarletorMonthEnds") + " ME WITH (NOLOCK) WHERE ME.MonthEndID < " + nextReconID.ToString() + " ORDER BY ME.MonthEndID DESC)) " +
                            "AND (((SELECT IssueDate FROM " + GarletorCache.GetSharedTableName("SdInvoices") + " I WITH (NOLOCK) WHERE I.InvoiceID=T.InvoiceID) IS NULL) " +
                            "OR ((SELECT IssueDate FROM " + GarletorCache.GetSharedTableName("SdInvoices") + " I WITH (NOLOCK) WHERE I.InvoiceID=T.InvoiceID) > @CurrentDate))" +
                            "),0);";
                        }
                        else
                        {
                            // The day-end window is measured from the previous sales recon's date,
                            // with no invoice filter.
                            sql = sql + "T.SalesReconID = " + nextReconID.ToString() + " " +
                            "AND T.DateEffective <= @CurrentDate " +
                            "AND T.DateEffective > (SELECT R.SalesReconDate FROM " + GarletorCache.GetSharedTableName("SdSalesRecon") + " R WITH (NOLOCK) WHERE R.SalesReconID = (SELECT TOP 1 (SR.SalesReconID) FROM " + GarletorCache.GetSharedTableName("SdSalesRecon") + " SR WITH (NOLOCK) WHERE SR.SalesReconID < " + nextReconID.ToString() + " ORDER BY SR.SalesReconID DESC))" +
                            "),0);";
                        }
                        // The closings below add these amounts to the openings written earlier in
                        // this same batch. ISNULL treats a missing previous closing, as when no
                        // lower record exists, as 0.
                        sql = sql + " SET @TBAmount = ((ISNULL((SELECT SUM(T.Amount) FROM " + GarletorCache.GetSharedTableName("SdTransactions") + " T WITH (NOLOCK) WHERE T.SalesReconID = " + nextReconID.ToString() + " AND (T.ProductID IS NOT NULL OR T.LevyID IS NOT NULL)), 0)) + (ISNULL((SELECT SUM(T.Amount) FROM " + GarletorCache.GetSharedTableName("SdTransactions") + " T WHERE T.SalesReconID = " + nextReconID.ToString() + " AND T.ExpenseTypeID IS NOT NULL), 0)) + (ISNULL((SELECT SUM(T.Amount) FROM " + GarletorCache.GetSharedTableName("SdTransactions") + " T WHERE T.SalesReconID = " + nextReconID.ToString() + " AND T.PaymentTypeID IS NOT NULL), 0)));"
                        + " SET @HotelAmount = ((ISNULL((SELECT SUM(T.Amount) FROM " + GarletorCache.GetSharedTableName("SdTransactions") + " T WITH (NOLOCK) WHERE T.SalesReconID = " + nextReconID.ToString() + " AND T.PaymentTypeID IS NOT NULL" + (pIsMonthEnd ? " AND T.DateEffective > (SELECT MonthEndDate FROM " + GarletorCache.GetSharedTableName("GarletorMonthEnds") + " M WITH (NOLOCK) WHERE M.MonthEndID = " + nextReconID.ToString() + ")" : " AND T.DateEffective > (SELECT R.SalesReconDate FROM " + GarletorCache.GetSharedTableName("SdSalesRecon") + " R WITH (NOLOCK) WHERE R.SalesReconID = " + nextReconID.ToString() + ")") + "), 0)) + @GLAmount);" +
                        "UPDATE " + GarletorCache.GetSharedTableName(pIsMonthEnd ? "GarletorMonthEnds" : "SdSalesRecon") + " " +
                        "SET TB_GuestLedgerClosingBalance = (ISNULL(TB_GuestLedgerOpeningBalance,0) + @GLAmount) " +
                        ",TB_HotelClosingBalance = (ISNULL(TB_HotelOpeningBalance,0) + @HotelAmount) " +
                        ",TB_Closing = (ISNULL(TB_Opening,0) + @TBAmount) " +
                        "WHERE " + (pIsMonthEnd ? "MonthEndID=" : "SalesReconID=") + nextReconID.ToString() + ";";
                        // Returns the following record's ID, or 0 after the newest record, which
                        // ends the while loop.
                        sql = sql + " SELECT ISNULL((MIN(" + (pIsMonthEnd ? "MonthEndID" : "SalesReconID") + ")),0) FROM " + GarletorCache.GetSharedTableName(pIsMonthEnd ? "GarletorMonthEnds" : "SdSalesRecon") + " WITH (NOLOCK) WHERE " + (pIsMonthEnd ? "MonthEndID" : "SalesReconID") + " > " + nextReconID.ToString() + ";";
                        // This batch references no parameters.
                        DB.CreateCommand(sql);
                        using (DbDataReader SQLdta = await DB.ExecuteReader())
                        {
                            if (await SQLdta.ReadAsync())
                            {
                                // Advances the loop. IDs only grow, because the SELECT asks for
                                // IDs above the current one.
                                nextReconID = await DB.SQLGetId(SQLdta, 0);
                            }
                        }
                    }
                }
                success = true;
            }
            catch (Exception ex)
            {
                // Logged against the active venue before rethrowing. Each earlier batch ran as its
                // own command, so records already processed keep their new values.
                CustomLogger.CreateLog(GarletorCache.ActiveVenue.VenueID, LordaliaLogType.Database, "", ex);
                // The original exception is kept as the inner exception.
                throw new Exception("Could not update Trial Balance balances", ex);
            }
            return success;
        }

        /// <summary>
        /// Returns false, touching no balances, when the busy flag cannot be set. Otherwise it
        /// returns true after the reset or throws. A pReconID of -1 skips reading the current
        /// opening, so the log shows it as 0.00. A pReconID of -2 appears as Day-End #0 in the
        /// activity text.
        /// </summary>
        public static async Task<bool> UpdateReconBalances(int pReconID, decimal pOpeningBalance, int pActiveUserID)
        {
            bool success = false;
            // Records whether this call set the busy flag, so the finally block clears only a flag
            // it set.
            bool apiUpdated = false;
            try
            {
                // Stays 0 when pReconID is -1 or no row matches. It is used only in the activity
                // log text.
                decimal openBal = 0;
                apiUpdated = await GarletorInterfaces.SetDayEndResetBalBusy(true, pActiveUserID);
                if (apiUpdated)
                {
                    try
                    {
                        // This connection only reads the old value and is disposed before the
                        // stored procedure runs on its own handler.
                        using (IDatabase db = DatabaseHandler.GetDatabaseHandler())
                        {
                            //get the opening balance we're resetting
                            if (pReconID != -1)
                            {
                                // This query names SdSalesRecon directly instead of going through
                                // GarletorCache.GetSharedTableName.
                                db.CreateCommand("SELECT OpeningBalance FROM SdSalesRecon WITH (NOLOCK) WHERE SalesReconID=@SalesReconID");
                                db.AddParameter("@SalesReconID", DbType.Int32, pReconID, ParameterDirection.Input);
                                using (DbDataReader SQLdta = await db.ExecuteReader())
                                {
                                    if (await SQLdta.ReadAsync())
                                    {
                                        openBal = await db.SQLGetDecimal(SQLdta, 0);
                                    }
                                }
                            }
                        }
                        // Runs the stored-procedure overload with DoReset true. pReconID is passed
                        // unchanged, including -1 and -2.
                        await UpdateReconBalances(pReconID, pOpeningBalance, true);
                        success = true;
                    }
                    catch (Exception ex)
                    {
                        CustomLogger.CreateLog(GarletorCache.ActiveVenue.VenueID, LordaliaLogType.Database, "", ex);
                        // The rethrown exception also reaches the outer catch, which logs it a
                        // second time, tries to save an error note and wraps it again.
                        throw new Exception("Could not update Trial Balance balances", ex);
                    }
                    // Written only after the recalculation succeeds. An error here or in the note
                    // save goes to the outer catch, which saves the error note even though the
                    // balances were already recalculated.
                    await GarletorActivityLog.AddActivity($"User reset day-end opening balance for Day-End #{(pReconID == -2 ? 0 : pReconID)}:\n"
                        + $"\nOriginal Opening Balance: {openBal.ToString("0.00")}"
                         + $"\nNew Opening Balance: {pOpeningBalance.ToString("0.00")}",
                        ActivityCategory.Event,
                        -1,
                        pActiveUserID);
                    // The success note is due on the current date and is assigned to the acting
                    // user.
                    await GarletorNote.Save(new GarletorNoteModel() { Description = "Openening balances recalculated successfully.", IsReminded = false, UserID = pActiveUserID, DueDate = Methods.GetCurrentDate(), Saved = false }, pActiveUserID);
                }
            }
            catch (Exception ex)
            {
                CustomLogger.CreateLog(GarletorCache.ActiveVenue.VenueID, LordaliaLogType.Database, "", ex);
                try
                {
                    // Kept in its own try, so a failure while saving the error note cannot replace
                    // the exception being reported.
                    GarletorNote.Save(new GarletorNoteModel() { Description = "Error recalculating opening balances. Contact Lordalia Support.", IsReminded = false, UserID = pActiveUserID, DueDate = Methods.GetCurrentDate(), Saved = false }, pActiveUserID);
                }
                catch { }
                throw new Exception("Could not update Trial Balance balances", ex);
            }
            finally
            {
                // Runs on both success and failure, releasing the busy flag only when this call
                // set it.
                if (apiUpdated)
                {
                    await GarletorInterfaces.SetDayEndResetBalBusy(false, pActiveUserID);
                }
            }
            return success;
        }

        /// <summary>
        /// All balance logic lives in the UpdateReconBalances stored procedure. Exceptions are not
        /// caught here; the user-facing overload logs and wraps them.
        /// </summary>
        public static async Task UpdateReconBalances(int pReconID, decimal pOpeningBalance, bool pDoReset = false)
        {
            using (IDatabase DB = DatabaseHandler.GetDatabaseHandler())
            {
                // A null second argument means the command runs without a transaction.
                DB.CreateCommand("UpdateReconBalances", null);
                DB.AddParameter("@DoReset", DbType.Boolean, pDoReset, ParameterDirection.Input);
                DB.AddParameter("@SalesReconID", DbType.Int32, pReconID, ParameterDirection.Input);
                // The debtor ledger opening is always sent as 0.
                DB.AddParameter("@DebtorLedgerOpening", DbType.Decimal, 0m, ParameterDirection.Input);
                DB.AddParameter("@OpeningBalance", DbType.Decimal, pOpeningBalance, ParameterDirection.Input);
                DB.SetCommandType(CommandType.StoredProcedure);
                // A timeout of 0 means no limit for ADO.NET commands, so a long recalculation is
                // not cut off.
                DB.SetCommandTimeout(0);
                await DB.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// Writes one sales recon's debtor, in-house and deposit ledger closings, each equal to its
        /// opening plus its movement. It runs on the caller's handler and transaction and blocks
        /// until the update finishes.
        /// </summary>
        private static void updateLedgerBalances(int pReconID, ref decimal? pDebtorLedgerOpening, IDatabase pDB, DbTransaction pTran)
        {
            try
            {
                AccountingReconStruct depositLedger = GetDepositLedgerReportData(pReconID, out DayEndAnalysisClass.LedgerMovements depositLedgerMovements);
                // The deposit closing is the report's deposit ledger opening plus its movement.
                // Example: an opening of 1000 and a movement of -150 give 850.
                var depositLedgerClosing = depositLedger.DepositLedgerOpening;
                depositLedgerClosing += depositLedgerMovements.Movement;

                AccountingReconStruct guestLedger = GetGuestLedgerReportData(pReconID, out DayEndAnalysisClass.LedgerMovements guestLedgerMovements);
                var guestLedgerClosing = guestLedger.InHouseLedgerOpening;
                guestLedgerClosing += guestLedgerMovements.Movement;

                AccountingReconStruct debtorLedger = GetDebtorLedgerReportData(pReconID, out DayEndAnalysisClass.LedgerMovements debtorLedgerMovements);
                // A debtor opening supplied by the caller overrides the report's value, and null
                // falls back to the report. Example: 500 passed in with a movement of 30 writes
                // 530.
                if (pDebtorLedgerOpening == null)
                {
                    pDebtorLedgerOpening = debtorLedger.DebtorLedgerOpening;
                }
                pDebtorLedgerOpening += debtorLedgerMovements.Movement;

                pDB.CreateCommand("UPDATE SdSalesRecon SET " +
                                    "DebtorLedger_Closing=@DebtorLedger_Closing " +
                                    ",InHouseLedger_Closing=@InHouseLedger_Closing " +
                                    ",DepositLedger_Closing=@DepositLedger_Closing " +
                                    "WHERE SalesReconID=@SalesReconID", pTran);
                pDB.AddParameter("@SalesReconID", DbType.Int32, pReconID, ParameterDirection.Input);
                pDB.AddParameter("@DebtorLedger_Closing", DbType.Decimal, pDebtorLedgerOpening, ParameterDirection.Input);
                pDB.AddParameter("@InHouseLedger_Closing", DbType.Decimal, guestLedgerClosing, ParameterDirection.Input);
                pDB.AddParameter("@DepositLedger_Closing", DbType.Decimal, depositLedgerClosing, ParameterDirection.Input);
                // A timeout of 0 means no limit for ADO.NET commands.
                pDB.SetCommandTimeout(0);
                // Waiting on the task keeps the method synchronous. Any failure ends in the catch
                // below.
                pDB.ExecuteNonQuery().Wait();
                // Reset to null after a successful write, so the next call takes its opening from
                // the report again unless the caller sets it. If the write fails, the caller's
                // variable keeps opening plus movement, because ref assignments reach it directly.
                pDebtorLedgerOpening = null;
            }
            catch (Exception ex)
            {
                CustomLogger.CreateLog(GarletorCache.ActiveVenue.VenueID, LordaliaLogType.Database, "", ex);
                // Logged, then rethrown with the original as the inner exception.
                throw new Exception("Could not update Ledger balances", ex);
            }
        }
    }

    /// <summary>
    /// The month ends under their older name: every member is SdlMonthEnds'.
    /// </summary>
    public class GarletorMonthEnds : SdlMonthEnds
    {
    }
}
