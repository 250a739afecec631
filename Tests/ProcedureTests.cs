using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Net.Http;
using System.Threading.Tasks;
using BelraBex;
using DatabaseHandlers;
using Infrastructure.Common.Enums;
using Infrastructure.Common.Structs;
using DatabaseHandlers.DatabaseInterface;
using Microsoft.Extensions.Configuration;
using TorteBex;
using Microsoft.Extensions.DependencyInjection;
using Newtonsoft.Json;
using Xunit;

namespace Tests
{
    /// <summary>
    /// The stored procedures of Database/Schema.sql, run from the jobs that call them, on rows
    /// made up for each call.
    /// </summary>
    public class ProcedureTests : IClassFixture<DatabaseTests.PropertyServer>
    {
        private readonly DatabaseTests.PropertyServer mFactory;

        public ProcedureTests(DatabaseTests.PropertyServer pFactory)
        {
            mFactory = pFactory;
            IConfiguration settings = pFactory.Services.GetRequiredService<IConfiguration>();
            DatabaseHandler.Configure(settings["Database:Provider"], settings["Database:ConnectionString"]);
        }

        private static async Task Run(string pSql, params object[] pValues)
        {
            using (IDatabase DB = DatabaseHandler.GetDatabaseHandler())
            {
                DB.CreateCommand(pSql);
                for (int i = 0; i < pValues.Length; i++)
                {
                    DB.AddParameter("@p" + i, pValues[i] is DateTime ? DbType.DateTime : pValues[i] is decimal ? DbType.Decimal : pValues[i] is string ? DbType.String : DbType.Int32, pValues[i]);
                }
                await DB.ExecuteNonQuery();
            }
        }

        private static async Task<List<object[]>> Rows(string pSql)
        {
            List<object[]> rows = new List<object[]>();
            using (IDatabase DB = DatabaseHandler.GetDatabaseHandler())
            {
                DB.CreateCommand(pSql);
                using (DbDataReader reader = await DB.ExecuteReader())
                {
                    while (await reader.ReadAsync())
                    {
                        object[] values = new object[reader.FieldCount];
                        reader.GetValues(values);
                        rows.Add(values);
                    }
                }
            }
            return rows;
        }

        private async Task<string> Get(string pRoute)
        {
            using HttpClient client = mFactory.CreateClient();
            return await client.GetStringAsync(WEBAPI.Program.PathBase + "/" + pRoute);
        }

        [Fact]
        public async Task CheckRatesDropsTheRatesOfMissingProductsAndFillsEmptyOnes()
        {
            await Run("INSERT INTO SdlProducts (ProductID, Name) VALUES (501, 'Room')");
            await Run("INSERT INTO SdMonthRates (ProductID, RateNameID, YearVal, MonthVal, Unit, IsActive) VALUES (501, 2, 2026, 1, NULL, NULL), (501, 2, 2026, 2, 850, 1), (599, 2, 2026, 1, 300, 1)");

            await Get("CheckRates");

            List<object[]> rates = await Rows("SELECT ProductID, MonthVal, Unit, IsActive FROM SdMonthRates WHERE ProductID IN (501, 599) ORDER BY MonthVal");
            Assert.Equal(2, rates.Count);
            Assert.All(rates, r => Assert.Equal(501, r[0]));
            Assert.Equal("0", Convert.ToString(rates[0][2]));
            Assert.Equal(true, rates[0][3]);
            Assert.Equal("850", Convert.ToString(rates[1][2]));
        }

        [Fact]
        public async Task ClearProductsDeletesUnusedProductsThatAreNotAccommodation()
        {
            await Run("INSERT INTO SdlProductTypes (ProductTypeID, Name, ProductTypeType) VALUES (611, 'Rooms', 0), (612, 'Bar', 1)");
            await Run("INSERT INTO SdlProducts (ProductID, ProductTypeID, Name) VALUES (621, 611, 'Double'), (622, 612, 'Beer'), (623, 612, 'Wine')");
            await Run("INSERT INTO SdMonthRates (ProductID, RateNameID, YearVal, MonthVal, Unit) VALUES (623, 2, 2026, 1, 90)");
            await Run("INSERT INTO SdTransactions (TransactionID, ProductID, Amount) VALUES (NEXT VALUE FOR Seq_SdTransactions, 622, 35)");

            await Get("ClearProducts");

            List<object[]> products = await Rows("SELECT ProductID FROM SdlProducts WHERE ProductID IN (621, 622, 623) ORDER BY ProductID");
            Assert.Equal(new object[] { 621, 622 }, products.ConvertAll(p => p[0]));
            Assert.Empty(await Rows("SELECT 1 FROM SdMonthRates WHERE ProductID = 623"));
        }
    
        /// <summary>
        /// Day ends 701 and 702: a deposit of 500 taken in 701 for a guest who arrives in 702,
        /// where the room (800) is charged; a sale of 300 on account and a new deposit of 200 in
        /// 702.
        /// </summary>
        private static async Task MakeLedgerRows()
        {
            await Run("DELETE FROM SdSalesRecon WHERE SalesReconID IN (701, 702)");
            await Run("DELETE FROM SdlPaymentTypes WHERE PaymentTypeID = 731");
            await Run("DELETE FROM SdTransactions WHERE TransactionID BETWEEN 711 AND 714");
            await Run("INSERT INTO SdSalesRecon (SalesReconID, SalesReconDate, DayEndTotal) VALUES (701, @p0, -500), (702, @p1, 900)", new DateTime(2026, 4, 1, 23, 0, 0), new DateTime(2026, 4, 2, 23, 0, 0));
            await Run("INSERT INTO SdlPaymentTypes (PaymentTypeID, Name) VALUES (731, 'Cash')");
            await Run("INSERT INTO SdTransactions (TransactionID, ReservationID, SalesReconID, Amount, PaymentTypeID, ProductID, AccountID, InHouse_DayEnd, Debtors_DayEnd, DateEffective) VALUES "
                + "(711, 721, 701, -500, 731, NULL, NULL, 702, 0, '2026-04-01'), (712, 721, 702, 800, NULL, 5, NULL, 702, 0, '2026-04-02'), "
                + "(713, NULL, 702, 300, NULL, 6, 41, 0, 702, '2026-04-02'), (714, 722, 702, -200, 731, NULL, NULL, 0, 0, '2026-04-02')");
        }

        [Fact]
        public async Task LedgerTransactionsGiveTheClosingRowsAndTheMovementOfTheDayEnd()
        {
            await MakeLedgerRows();

            List<AccountingTransStruct> deposits = SdlMonthEnds.GetLedgerTransactions(702, LedgerType.DepositLedger, 701, new DateTime(2026, 4, 1, 23, 0, 0), out DayEndAnalysisClass.LedgerMovements moves);

            Assert.Equal(-200m, moves.ClosingBal);
            Assert.Equal(300m, moves.Movement);
            AccountingTransStruct closing = Assert.Single(deposits, t => t.Section == 0);
            Assert.Equal(714, closing.TransactionID);
            Assert.Equal("Cash", closing.PaymentTypeDescription);
            AccountingTransStruct applied = Assert.Single(deposits, t => t.Section == 1);
            Assert.Equal(711, applied.TransactionID);
            Assert.Equal(500m, applied.Amount);
            Assert.Equal(714, Assert.Single(deposits, t => t.Section == 2).TransactionID);

            SdlMonthEnds.GetLedgerTransactions(702, LedgerType.InHouseGuestLedger, 701, new DateTime(2026, 4, 1, 23, 0, 0), out moves);
            Assert.Equal(300m, moves.ClosingBal);
            Assert.Equal(new KeyValuePair<decimal, decimal>(0, 800m), moves.Sales);

            List<AccountingTransStruct> closingOnly = SdlMonthEnds.GetLedgerTransactions(701, LedgerType.DepositLedger, -2, DateTime.MinValue, out moves, true);
            Assert.Equal(-500m, moves.ClosingBal);
            Assert.All(closingOnly, t => Assert.Equal(0, t.Section));
        }

        [Fact]
        public async Task ReconBalancesCloseFromTheLedgersAndRollTheOpeningForward()
        {
            await MakeLedgerRows();

            await GarletorMonthEnds.UpdateReconBalances(701, 1000m, true);

            List<object[]> recons = await Rows("SELECT SalesReconID, OpeningBalance, ClosingBalance, DepositLedger_Closing, InHouseLedger_Closing, DebtorLedger_Opening, DebtorLedger_Closing FROM SdSalesRecon WHERE SalesReconID IN (701, 702) ORDER BY SalesReconID");
            Assert.Equal(new object[] { 701, 1000m, 500m, -500m, 0m, 0m, 0m }, recons[0]);
            Assert.Equal(new object[] { 702, 500m, 1400m, -200m, 300m, 0m, 300m }, recons[1]);
        }

        [Fact]
        public async Task DayEndsAreListedNewestFirstWithTheirPeriod()
        {
            await MakeLedgerRows();

            using HttpClient client = mFactory.CreateClient();
            HttpResponseMessage response = await client.PostAsync(WEBAPI.Program.PathBase + "/loadDayEnds?pFrom=0&pSpecialText=", null);
            List<DayEndDataTableModel> dayEnds = JsonConvert.DeserializeObject<List<DayEndDataTableModel>>(await response.Content.ReadAsStringAsync());

            DayEndDataTableModel last = dayEnds[0];
            Assert.Equal(702, last.ID);
            Assert.Equal(new DateTime(2026, 4, 1, 23, 0, 0), last.Opening);
            Assert.Equal(new DateTime(2026, 4, 2, 23, 0, 0), last.Closing);
            Assert.Equal(900m, last.Total);
            Assert.Equal(701, dayEnds[1].ID);
        }
    
        [Fact]
        public async Task DebtorsClosingBalanceSumsTheDebtorLedgerRowsByAccount()
        {
            await MakeLedgerRows();
            await Run("DELETE FROM SdAccounts WHERE AccountID = 41");
            await Run("INSERT INTO SdAccounts (AccountID, NAME) VALUES (41, 'Acme Travel')");

            AccountingReconStruct data = SdhDebtors.DebtorsClosingBalance.GetReportData(702, new DateTime(2026, 4, 2, 23, 0, 0));

            AccountingDebtorStruct account = Assert.Single(data.Accounts);
            Assert.Equal(41, account.AccountID);
            Assert.Equal("Acme Travel", account.Debtor);
            Assert.Equal(300m, account.Balance);
        }

        [Fact]
        public async Task AccountingSummaryTransactionsCoverTheDayEndsAndTheirReversals()
        {
            await MakeLedgerRows();
            await Run("UPDATE SdTransactions SET Reversed_SalesReconID = 702 WHERE TransactionID = 711");
            await Run("DELETE FROM SdlGLCodes WHERE PaymentTypeID = 731");
            await Run("INSERT INTO SdlGLCodes (PaymentTypeID, GLAccount, GLAccountDescription) VALUES (731, '8400', 'Cash on hand')");

            List<object[]> rows = new List<object[]>();
            using (IDatabase DB = DatabaseHandler.GetDatabaseHandler())
            {
                DB.CreateCommand("GetAccountingSummaryTransactions");
                DB.SetCommandType(CommandType.StoredProcedure);
                DB.AddParameter("@StartSalesReconID", DbType.Int32, 702);
                DB.AddParameter("@SalesReconID", DbType.Int32, 702);
                DB.AddParameter("@LedgerID", DbType.Int32, 0);
                DB.AddParameter("@ReportType", DbType.Int32, 2);
                DB.AddParameter("@PrevSalesReconDate", DbType.DateTime, new DateTime(2026, 4, 1, 23, 0, 0));
                DB.AddParameter("@SalesReconDate", DbType.DateTime, new DateTime(2026, 4, 2, 23, 0, 0));
                using (DbDataReader reader = await DB.ExecuteReader(true))
                {
                    Assert.Equal(46, reader.FieldCount);
                    while (await reader.ReadAsync())
                    {
                        rows.Add(new object[] { await DB.SQLGetId(reader, 0), await DB.SQLGetId(reader, 4), await DB.SQLGetDecimal(reader, 7), await DB.SQLGetId(reader, 9), await DB.SQLGetString(reader, 11), await DB.SQLGetString(reader, 28) });
                    }
                }
            }
            Assert.Equal(new[] { 711, 712, 713, 714 }, rows.ConvertAll(r => (int)r[0]));
            Assert.Equal(new object[] { 711, 701, -500m, 702, "Cash", "8400" }, rows[0]);
            Assert.Equal("", rows[1][5]);
        }

        [Fact]
        public async Task UnInvoicedCancellationFeesAreGroupedByReservation()
        {
            await Run("DELETE FROM SdTransactions WHERE TransactionID BETWEEN 741 AND 744");
            await Run("INSERT INTO SdTransactions (TransactionID, ReservationID, ContactID, ProductID, Amount, InvoiceID, Cancel_TransactionID) VALUES "
                + "(741, 752, 9, 3, 100, NULL, NULL), (742, 751, 9, 3, 80, NULL, NULL), (743, 751, 9, 3, 60, 77, NULL), (744, 751, 9, 3, 40, NULL, 745)");

            List<int> fees = new List<int>();
            using (IDatabase DB = DatabaseHandler.GetDatabaseHandler())
            {
                DB.CreateCommand("UnInvoicedCanFees");
                DB.SetCommandType(CommandType.StoredProcedure);
                using (DbDataReader reader = await DB.ExecuteReader(true))
                {
                    while (await reader.ReadAsync())
                    {
                        if (await DB.SQLGetId(reader, 0) >= 741 && await DB.SQLGetId(reader, 0) <= 744)
                        {
                            fees.Add(await DB.SQLGetId(reader, 0));
                        }
                    }
                }
            }
            Assert.Equal(new[] { 742, 741 }, fees);
        }

        [Fact]
        public async Task RateOccupancyGivesTheRoomRevenueOfEachRateByMonth()
        {
            await Run("DELETE FROM SdReservations WHERE ReservationID IN (761, 762)");
            await Run("DELETE FROM SdTransactions WHERE TransactionID BETWEEN 771 AND 774");
            await Run("INSERT INTO SdlProductTypes (ProductTypeID, Name, ProductTypeType) VALUES (781, 'Suites', 0), (782, 'Spa', 1)");
            await Run("INSERT INTO SdlProducts (ProductID, ProductTypeID, Name) VALUES (791, 781, 'Suite'), (792, 782, 'Massage')");
            await Run("INSERT INTO SdReservations (ReservationID, RateNameID) VALUES (761, 4), (762, 5)");
            await Run("INSERT INTO SdTransactions (TransactionID, ReservationID, ProductID, Amount, DateEffective) VALUES "
                + "(771, 761, 791, 1200, '2031-01-10'), (772, 761, 791, 800, '2031-03-05'), (773, 761, 792, 300, '2031-01-10'), (774, 762, 791, 500, '2031-01-20')");

            DataTable rows = HelperClass.GetDataSetTable(await HelperClass.GetDataSetStoredProcedure2("RateOccupancy", new List<DBParam>
            {
                new DBParam { Name = "@Date", DBType = DbType.DateTime, Value = new DateTime(2031, 1, 1) },
                new DBParam { Name = "@AccID", DBType = DbType.Int32, Value = 0 }
            }));

            List<string> found = new List<string>();
            foreach (DataRow row in rows.Rows)
            {
                found.Add(row[0] + "/" + row[1] + "/" + Convert.ToInt32(row[2]));
            }
            Assert.Equal(new[] { "4/0/1200", "4/2/800", "5/0/500" }, found);
        }
    
        /// <summary>
        /// Runs a clearing procedure as LordaliaSupport.ClearHistory and ClearStockHistory do.
        /// </summary>
        private static async Task Clear(string pProcedure, DateTime pDate)
        {
            using (IDatabase DB = DatabaseHandler.GetDatabaseHandler())
            {
                DB.CreateCommand(pProcedure, null);
                DB.SetCommandTimeout(0);
                DB.SetCommandType(CommandType.StoredProcedure);
                DB.AddParameter("@SelectedDate", DbType.DateTime, pDate.Date, ParameterDirection.Input);
                await DB.ExecuteNonQuery();
            }
        }

        [Fact]
        public async Task ClearingHistoryDeletesWhatCameBeforeTheDate()
        {
            await Run("INSERT INTO SdTransactions (TransactionID, ReservationID, Amount, DateEffective) VALUES (801, 811, 100, @p0), (802, 812, 200, @p1)", new DateTime(2020, 2, 27), new DateTime(2020, 3, 1));
            await Run("INSERT INTO SdReservations (ReservationID, DateDepart) VALUES (811, @p0), (812, @p1)", new DateTime(2020, 2, 28), new DateTime(2020, 3, 2));
            await Run("INSERT INTO SdlIssuedStock (ProductID, DateIssued) VALUES (821, @p0), (822, @p1)", new DateTime(2020, 2, 20), new DateTime(2020, 3, 5));
            await Run("INSERT INTO SdlStockTake (ProductID, StockTakeDateTime) VALUES (821, @p0), (822, @p1)", new DateTime(2020, 2, 20), new DateTime(2020, 3, 5));

            await Clear("ClearHistory", new DateTime(2020, 3, 1, 15, 0, 0));
            await Clear("ClearStockHistory", new DateTime(2020, 3, 1, 15, 0, 0));

            Assert.Equal(new object[] { 802 }, (await Rows("SELECT TransactionID FROM SdTransactions WHERE TransactionID IN (801, 802)")).ConvertAll(r => r[0]));
            Assert.Equal(new object[] { 812 }, (await Rows("SELECT ReservationID FROM SdReservations WHERE ReservationID IN (811, 812)")).ConvertAll(r => r[0]));
            Assert.Equal(new object[] { 822 }, (await Rows("SELECT ProductID FROM SdlIssuedStock WHERE ProductID IN (821, 822)")).ConvertAll(r => r[0]));
            Assert.Equal(new object[] { 822 }, (await Rows("SELECT ProductID FROM SdlStockTake WHERE ProductID IN (821, 822)")).ConvertAll(r => r[0]));
        }
    }
}
