using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Data.SqlTypes;
using System.Threading.Tasks;
using DatabaseHandlers;
using DatabaseHandlers.DatabaseInterface;
using Infrastructure.Common.Utilities;
using Infrastructure.Common.Models;
using Infrastructure.Common.Structs;

namespace BelraBex
{
    /// <summary>
    /// The month ends: their list, balances and checks.
    /// </summary>
    public class MonthEndAnalysisClass
    {
        /// <summary>
        /// The month ends from pFrom on.
        /// </summary>
        public static async Task<List<MonthEndDataTableModel>> loadMonthEnds(int pFrom)
        {
            // pFrom is the number of days back to list, as for the day ends; 0 lists them all.
            try
            {
                return await SdhQuery.Items("SELECT MonthEndID, MonthEndDate, DateCreated, DateExported, ISNULL(GLOpenBalance,0), ISNULL(GLCloseBalance,0), ISNULL(TB_Opening,0), ISNULL(TB_Closing,0) FROM SdlMonthEnds WITH (NOLOCK) WHERE @From<=0 OR MonthEndDate>=@FromDate ORDER BY MonthEndDate DESC",
                    async (DB, SQLDta) => new MonthEndDataTableModel
                    {
                        ID = await DB.SQLGetId(SQLDta, 0),
                        MonthEndDate = await DB.SQLGetDateTime(SQLDta, 1),
                        DateCreated = await DB.SQLGetDateTime(SQLDta, 2),
                        DateExported = await DB.SQLGetDateTime(SQLDta, 3),
                        GLOpenBalance = await DB.SQLGetDecimal(SQLDta, 4),
                        GLCloseBalance = await DB.SQLGetDecimal(SQLDta, 5),
                        TBOpeningBalance = await DB.SQLGetDecimal(SQLDta, 6),
                        TBClosingBalance = await DB.SQLGetDecimal(SQLDta, 7)
                    }, "@From", pFrom, "@FromDate", Methods.GetCurrentDate().AddDays(-Math.Max(pFrom, 0)));
            }
            catch (Exception lex)
            {
                throw new Exception("Could not load month ends", lex);
            }
        }

        /// <summary>
        /// Generates the balances of the month end.
        /// </summary>
        public static async Task<bool> GenerateBalances(int pMonthEndID)
        {
            // The opening balance is the previous month end's closing balance.
            decimal lOpening;
            lOpening = Convert.ToDecimal(await SdhQuery.Scalar("SELECT ISNULL((SELECT TOP 1 GLCloseBalance FROM SdlMonthEnds WITH (NOLOCK) WHERE MonthEndID<@ID ORDER BY MonthEndID DESC),0)", "@ID", pMonthEndID));
            return await GenerateBalances(pMonthEndID, lOpening, true);
        }

        /// <summary>
        /// Generates the balances of the month end from pBalance.
        /// </summary>
        public static async Task<bool> GenerateBalances(int pMonthEndID, decimal pBalance, bool pIsOpenBalance)
        {
            // The month's movement is the sum of its transactions; pBalance is the opening balance
            // or, when pIsOpenBalance is false, the closing balance, and the other follows.
            using (IDatabase DB = DatabaseHandler.GetDatabaseHandler())
            {
                if (await SdhQuery.Execute("DECLARE @Movement AS DECIMAL(18,2); " +
                    "SET @Movement = ISNULL((SELECT SUM(Amount) FROM SdTransactions WITH (NOLOCK) WHERE MonthEndID=@ID AND Cancel_TransactionID IS NULL),0); " +
                    "UPDATE SdlMonthEnds SET GLOpenBalance = CASE WHEN @IsOpen=1 THEN @Balance ELSE @Balance-@Movement END, " +
                    "GLCloseBalance = CASE WHEN @IsOpen=1 THEN @Balance+@Movement ELSE @Balance END, GLDateCreated=@Now WHERE MonthEndID=@ID", DB, null,
                    "@ID", pMonthEndID, "@IsOpen", pIsOpenBalance ? 1 : 0, "@Balance", pBalance, "@Now", Methods.GetCurrentDate()) == 0)
                {
                    return false;
                }
                // The trial balance columns open where the previous month end's closed.
                DB.CreateCommand("SELECT ISNULL(TB_GuestLedgerClosingBalance,0), ISNULL(TB_Closing,0), ISNULL(TB_HotelClosingBalance,0) FROM SdlMonthEnds WITH (NOLOCK) WHERE MonthEndID=(SELECT TOP 1 MonthEndID FROM SdlMonthEnds WITH (NOLOCK) WHERE MonthEndID<@ID ORDER BY MonthEndID DESC)");
                DB.AddParameter("@ID", DbType.Int32, pMonthEndID);
                decimal lGL = 0, lTB = 0, lHotel = 0;
                using (DbDataReader SQLDta = await DB.ExecuteReader())
                {
                    if (await SQLDta.ReadAsync())
                    {
                        lGL = await DB.SQLGetDecimal(SQLDta, 0);
                        lTB = await DB.SQLGetDecimal(SQLDta, 1);
                        lHotel = await DB.SQLGetDecimal(SQLDta, 2);
                    }
                }
                await SdlMonthEnds.UpdateTBBalances(pMonthEndID, true, lGL, lTB, lHotel);
            }
            return true;
        }

        /// <summary>
        /// Whether the month end may run, checked before it.
        /// </summary>
        public static async Task<ResponseStruct> allowMonthEndPreCheckLoadData(DateTime pCompareMonthDate, bool preCheck)
        {
            // The month must be over, not closed already, and its last day closed by a day end.
            DateTime lMonthEnd = getMonthEndDateTime(pCompareMonthDate);
            if (lMonthEnd > Methods.GetCurrentDate().AddDays(1))
            {
                return new ResponseStruct(false, "The month of " + pCompareMonthDate.ToString("MMMM yyyy") + " has not ended yet.");
            }
            if (await DBUtils.Exists("SdlMonthEnds", lMonthEnd.Date, "WHERE MonthEndDate >= @Date"))
            {
                return new ResponseStruct(false, "A month end has already been done for " + pCompareMonthDate.ToString("MMMM yyyy") + ".");
            }
            if (!await DBUtils.Exists("SdSalesRecon", lMonthEnd.Date, "WHERE SalesReconDate >= @Date"))
            {
                return new ResponseStruct(false, "The day end of " + lMonthEnd.ToString("dd MMMM yyyy") + " must be done before the month end.");
            }
            return new ResponseStruct(true, string.Empty);
        }

        /// <summary>
        /// Whether the month end may run.
        /// </summary>
        public static async Task<ResponseStruct> allowMonthEndNotPreCheckLoadData(DateTime pCompareMonthDate, bool preCheck)
        {
            // Tabs still open and payments or expenses not allocated in the month hold it open.
            DateTime lMonthEnd = getMonthEndDateTime(pCompareMonthDate);
            if (await DBUtils.Exists("SdPosTabs", lMonthEnd, "WHERE DateCreated < @Date AND Closed=" + DatabaseHandler.SQLBoolean(false)))
            {
                return new ResponseStruct(false, "There are POS tabs still open from " + pCompareMonthDate.ToString("MMMM yyyy") + ". Close them before the month end.");
            }
            string lAccounts;
            if (SdlMonthEnds.UnallocatedPaymentsOrExpensesExist(lMonthEnd, out lAccounts))
            {
                return new ResponseStruct(false, "These accounts have payments or expenses not allocated to invoices:\r\n" + lAccounts);
            }
            return new ResponseStruct(true, string.Empty);
        }

        /// <summary>
        /// The date of the current month end.
        /// </summary>
        public static DateTime getCurrentMonthEndDate()
        {
            return getMonthEndDateTime(Methods.GetCurrentDate());
        }

        /// <summary>
        /// The month end date of pDate.
        /// </summary>
        public static DateTime getMonthEndDateTime(DateTime pDate)
        {
            // The last second of pDate's month.
            return new DateTime(pDate.Year, pDate.Month, DateTime.DaysInMonth(pDate.Year, pDate.Month), 23, 59, 59);
        }

        /// <summary>
        /// The date of the last month end.
        /// </summary>
        public static Task<DateTime> GetLastMonthEndDate()
        {
            return SdhQuery.First("SELECT TOP 1 MonthEndDate FROM SdlMonthEnds WITH (NOLOCK) ORDER BY MonthEndID DESC", (DB, SQLDta) => DB.SQLGetDateTime(SQLDta, 0), SqlDateTime.MinValue.Value);
        }
    }
}
