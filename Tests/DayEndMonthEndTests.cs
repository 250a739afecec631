/*
 * Drives the property server's routes and a few data classes against a test database and checks
 * what comes back: month ends and day ends with their reversals, the guest, deposit and debtors
 * ledgers, cash-ups, dashboard revenue, report cells and the CSV lines inside exported zip files.
 * Each test first writes its own rows with raw SQL, with IDs in a range of its own and dates kept
 * out of the other tests' periods, since the rows stay in the tables they all read.
 * SdlCache.ActiveVenue is shared static state: the constructor sets a default when it is null, and
 * tests that need other venue settings replace it and set it back to null in a finally block. The
 * second class works on the web services fixture instead: it first gives the SageOne routes their
 * answers, then reads the accounting data built from the rows.
 */
using System.Text;
using Infrastructure.Common.Structs;
using Newtonsoft.Json.Linq;

namespace Tests
{
    /// <summary>
    /// Month ends, cash-ups and the dashboard's revenue through the property server's routes, on
    /// rows made up for them.
    /// </summary>
    public class DayEndMonthEndTests : ServerTests<DatabaseTests.PropertyServer>
    {
        /// <summary>
        /// The server is the DatabaseTests property server on a database file of the test run; rows
        /// written by one test stay there for the next, which is why each test keeps its IDs and
        /// dates apart from the others'.
        /// </summary>
        public DayEndMonthEndTests(DatabaseTests.PropertyServer pFactory) : base(pFactory)
        {
            // xUnit makes a new instance for each test, so this puts back a default venue (venue 1
            // on account 1) after a test that set ActiveVenue to null in its finally block; a
            // venue that some test left set is kept as it is.
            SdlCache.ActiveVenue ??= new SdlVenueInfoModel { VenueID = 1, AccountID = 1 };
        }

        /// <summary>
        /// Inserts one transaction with DateEffective and DateCreated both pDate; each optional ID
        /// left null is written as DBNull, and Tax1 defaults to 0. Example: AddTransaction(701,
        /// -100M, day, pPaymentTypeID: 1, pUserID: 71, pCashUpNumber: 70) writes a payment of type
        /// 1 by user 71 in cash-up 70.
        /// </summary>
        private static Task AddTransaction(int pID, decimal pAmount, DateTime pDate, int? pPaymentTypeID = null, int? pProductID = null, int? pUserID = null, int? pCashUpNumber = null, decimal pTax = 0M)
        {
            // DateCashedUp is set, to eight hours after pDate, only when a cash-up number is
            // given, so a row without one stays uncashed and is what AnyOutstandingCashups reports
            // later.
            return Run("INSERT INTO SdTransactions (TransactionID, Amount, Tax1, DateEffective, DateCreated, PaymentTypeID, ProductID, UserID, CashUpNumber, DateCashedUp) VALUES (@ID, @Amount, @Tax, @Date, @Date, @Pay, @Product, @User, @CashUp, @CashedUp)",
                pID, pAmount, pTax, pDate, (object)pPaymentTypeID ?? DBNull.Value, (object)pProductID ?? DBNull.Value,
                (object)pUserID ?? DBNull.Value, (object)pCashUpNumber ?? DBNull.Value, pCashUpNumber.HasValue ? (object)pDate.AddHours(8) : DBNull.Value);
        }

        /// <summary>
        /// Month end 5 is closed at the end of the month after month end 4, whose GL closing
        /// balance of 1000 must become its opening balance, and is then reversed.
        /// </summary>
        [Fact]
        public async Task MonthEndClosesWithItsBalancesAndIsReversed()
        {
            // The other tests' rows are dated after this month.
            await Run("INSERT INTO SdlMonthEnds (MonthEndID, MonthEndDate, GLCloseBalance) VALUES (4, '2016-12-31', 1000)");
            // Two charges inside the month (300 and 45.5) and one of 80 in the next month; only
            // the first two may count toward month end 5.
            await AddTransaction(401, 300M, new DateTime(2017, 1, 10), pProductID: 10);
            await AddTransaction(402, 45.5M, new DateTime(2017, 1, 20), pProductID: 10);
            await AddTransaction(403, 80M, new DateTime(2017, 2, 3), pProductID: 10);

            // Month end 5 is closed by user 2 on the month's last day; the route must answer true.
            Assert.True(await Get<bool>("doMonthEnd?pMonthEndID=5&pMonthEndDate=2017-01-31&pActiveUserID=2"));

            // Single fails unless month end 5 is listed exactly once among the loaded month ends.
            MonthEndDataTableModel monthEnd = (await Get<List<MonthEndDataTableModel>>("loadMonthEnds?pFrom=0")).Single(m => m.ID == 5);
            Assert.Equal(1000M, monthEnd.GLOpenBalance);
            // Closing balance traced: 1000 opening + 300 + 45.5 = 1345.5; the 80 charged after the
            // month end date is left out, else it would be 1425.5.
            Assert.Equal(1345.5M, monthEnd.GLCloseBalance);
            // The last month end date is now month end 5's, which shows it is the latest one.
            Assert.Equal(new DateTime(2017, 1, 31), await Get<DateTime>("GetLastMonthEndDate"));

            // Reversing answers the ID of the month end it undid, 5 here.
            Assert.Equal(5, await Get<int>("ReverseLastMonthEnd"));
            Assert.DoesNotContain(await Get<List<MonthEndDataTableModel>>("loadMonthEnds?pFrom=0"), m => m.ID == 5);
            // After the reversal no transaction keeps MonthEndID 5, so the two charges of the
            // month are free again.
            Assert.False(await DBUtils.Exists("SdTransactions", "WHERE MonthEndID=5"));
        }

        /// <summary>
        /// Day end 52 follows day end 51 and must take in a deposit payment of 80 for reservation
        /// 52, and also leave behind no bar sale that still waits for its stock to be taken off.
        /// </summary>
        [Fact]
        public async Task DayEndClosesTheDaysPaymentsIntoTheDepositLedgerAndIsReversed()
        {
            // The other tests' rows are dated after this day.
            await Run("INSERT INTO SdSalesRecon (SalesReconID, SalesReconDate) VALUES (51, '2018-06-01')");
            // Reservation 52 is the stay that the deposit payment below belongs to.
            await Run("INSERT INTO SdReservations (ReservationID) VALUES (52)");
            await Run("INSERT INTO SdlPaymentTypes (PaymentTypeID, Name, ShowRefund) VALUES (53, 'Deposit', 0)");
            // The payment is created on the day end's day but is effective later, as a deposit for
            // a stay to come is; its BankDate is the day end's day.
            await Run("INSERT INTO SdTransactions (TransactionID, Amount, PaymentTypeID, ReservationID, DateEffective, DateCreated, BankDate) VALUES (501, -80, 53, 52, '2018-06-20', '2018-06-02 10:00', '2018-06-02')");
            // A bar sale of a stock item whose stock is not yet taken off, after the last closing stock.
            await Run("INSERT INTO SdClosingStockList (ClosingStockListID, DateCreated) VALUES (56, '2018-06-01 22:00')");
            // The Category member of ProductPosGroupType is written as its number, the value that
            // the column holds.
            await Run("INSERT INTO SdlProductTypes (ProductTypeID, Name, ProductTypeType, IsMiniBar) VALUES (54, 'Bar', @Type, 0)", (int)Infrastructure.Common.Enums.ProductPosGroupType.Category);
            await Run("INSERT INTO SdlProducts (ProductID, Name, ProductTypeID, StockItem) VALUES (55, 'Beer', 54, 1)");
            // StockUpdated 0 and a time after the 22:00 closing stock list make sale 502 the
            // unprocessed sale that the route is checked to report.
            await Run("INSERT INTO SdTransactions (TransactionID, Amount, ProductID, CategoryID, StockUpdated, DateEffective, DateCreated) VALUES (502, 30, 55, 54, 0, '2018-06-01 22:30', '2018-06-01 22:30')");

            using HttpClient client = mFactory.CreateClient();
            // True before the day end, because sale 502 is newer than the last closing stock and
            // not yet taken off stock.
            Assert.True(await Get<bool>("DayEndhasUnprocessedSales"));
            Assert.False(await Get<bool>("DayEndClosePosTabs?pDate=2018-06-02"));
            // The day end is posted with closing stock off both in the query and in the JSON body:
            // day end 52, accommodation included, dated 23:00 of the day the payment was created.
            HttpResponseMessage closed = await client.PostAsync(WEBAPI.Program.PathBase + "/UpdateDayEndID?pReconID=52&pIncludeAccomm=true&pReconDate=2018-06-02T23:00:00&pCreatedUserID=1&pDoClosingStock=false&pActiveUserID=1",
                new StringContent("{\"DoClosingStock\":false}", Encoding.UTF8, "application/json"));
            // The response body is the assertion message, so a failing day end shows the server's
            // own error.
            Assert.True(closed.IsSuccessStatusCode, await closed.Content.ReadAsStringAsync());
            // The deposit payment is now linked to day end 52.
            Assert.True(await DBUtils.Exists("SdTransactions", "WHERE TransactionID=501 AND SalesReconID=52"));
            // The day end leaves no unprocessed sale behind, though closing stock was not asked
            // for.
            Assert.False(await Get<bool>("DayEndhasUnprocessedSales"));

            // The deposit ledger of day end 52 starts from the previous day end, 51, whose date it
            // reports as PrevReconDate, and lists the -80 deposit.
            AccountingReconStruct deposits = await Get<AccountingReconStruct>("GetDepositLedgerReportData?pReconID=52");
            Assert.Equal(new DateTime(2018, 6, 1), deposits.PrevReconDate);
            Assert.Contains(deposits.Transactions, t => t.TransactionID == 501 && t.Amount == -80M);

            // Reversing from day end 52 answers the day end that is now the latest, 51; the day
            // end row is deleted and no transaction stays linked to it.
            Assert.Equal(51, await Get<int>("ReverseLastDayEnd?pFromSalesReconID=52&pActiveUserID=1"));
            Assert.False(await DBUtils.Exists("SdSalesRecon", "WHERE SalesReconID=52"));
            Assert.False(await DBUtils.Exists("SdTransactions", "WHERE SalesReconID=52"));
        }

        /// <summary>
        /// Closes day end pReconID at 23:00 of pDay: a guest in house since the day before
        /// (reservation pReconID * 10 + 1) is charged two nights of 750 and a dinner of 650 and
        /// pays 500; a deposit of 300 is taken for a stay that arrives later (pReconID * 10 + 2).
        /// The transactions are pReconID * 100 + 1 to 5, as the job saves them (in no ledger yet).
        /// </summary>
        private async Task CloseInHouseDayEnd(int pReconID, DateTime pDay)
        {
            // Each day end gets its own range: for pReconID 45, id is 450, the product types and
            // products are 451 (rooms) and 452 (food), the reservations 451 and 452, and the
            // transactions 4501 to 4505.
            int id = pReconID * 10;
            // The rooms type is written with type 0 and the food type with the POS member of
            // ProductTypeTypes as its number; @Rooms takes id + 1 and @Food id + 2.
            await Run("INSERT INTO SdlProductTypes (ProductTypeID, Name, ProductTypeType) VALUES (@Rooms, 'Rooms', 0), (@Food, 'Food', @Pos)", id + 1, id + 2, (int)Infrastructure.Common.Enums.ProductTypeTypes.POS);
            await Run("INSERT INTO SdlProducts (ProductID, Name, ProductTypeID) VALUES (@Rooms, 'Room', @Rooms), (@Food, 'Dinner', @Food)", id + 1, id + 2);
            // Reservation id + 1 runs from the day before pDay to two days after, so it is in
            // house at the day end; id + 2 arrives twenty days later and stays two nights.
            await Run("INSERT INTO SdReservations (ReservationID, DateArrival, DateDepart, IsActive) VALUES (@Guest, @Arrival, @Depart, 1), (@Later, @LaterArrival, @LaterDepart, 1)",
                id + 1, pDay.AddDays(-1), pDay.AddDays(2), id + 2, pDay.AddDays(20), pDay.AddDays(22));
            // Res is an offset added to id, so 1 is the in-house guest and 2 the later stay;
            // Product is null on the payments and Pay is null on the charges. Comments carry
            // pReconID so each day end's rows can be found by name in its ledgers.
            var rows = new (int Res, decimal Amount, int? Product, int? Pay, DateTime Date, string Comments)[]
            {
                (1, 750M, id + 1, null, pDay.AddDays(-1), "Night one " + pReconID), (1, 750M, id + 1, null, pDay, "Night two " + pReconID),
                (1, 650M, id + 2, null, pDay.AddDays(-1), "Dinner " + pReconID), (1, -500M, null, 1, pDay.AddHours(10), "Payment " + pReconID),
                (2, -300M, null, 1, pDay.AddDays(20), "Deposit " + pReconID)
            };
            // Row i becomes transaction pReconID * 100 + i + 1, so the deposit, the fifth row, is
            // 4605 for day end 46.
            for (int i = 0; i < rows.Length; i++)
            {
                // A row dated before pDay keeps its date as DateCreated and the others are created
                // at 09:00 of pDay, so the deposit dated twenty days ahead was taken on the day
                // end's day. Both day end markers start at 0, the state of rows in no ledger yet.
                await Run("INSERT INTO SdTransactions (TransactionID, ReservationID, Amount, ProductID, PaymentTypeID, DateEffective, DateCreated, Comments, InHouse_DayEnd, Debtors_DayEnd) VALUES (@ID, @Res, @Amount, @Product, @Pay, @Date, @Created, @Comments, 0, 0)",
                    pReconID * 100 + i + 1, id + rows[i].Res, rows[i].Amount, (object)rows[i].Product ?? DBNull.Value, (object)rows[i].Pay ?? DBNull.Value, rows[i].Date, rows[i].Date < pDay ? rows[i].Date : pDay.AddHours(9), rows[i].Comments);
            }
            // The day end runs at 23:00 of pDay, after the 10:00 payment, with DoClosingStock
            // false in the body to match the query.
            await Call("UpdateDayEndID?pReconID=" + pReconID + "&pIncludeAccomm=true&pReconDate=" + pDay.AddHours(23).ToString("s") + "&pCreatedUserID=1&pDoClosingStock=false&pActiveUserID=1", new { DoClosingStock = false });
        }

        /// <summary>
        /// The in-house guest's charges and payment stay in the guest ledger, and only the later
        /// stay's deposit goes to the deposit ledger.
        /// </summary>
        [Fact]
        public async Task DayEndKeepsTheInHouseGuestInTheGuestLedger()
        {
            // Day end 45 on its own IDs: types, products and reservations 451 and 452,
            // transactions 4501 to 4505.
            await CloseInHouseDayEnd(45, new DateTime(2017, 9, 11));

            // Closing balance traced: 750 + 750 + 650 - 500 = 1650, in the sixth cell of the guest
            // ledger's Closing Balance row.
            Assert.Equal("1,650.00", Row(await Rows("GuestLedgerPrintReportClick?pReconID=45"), "Closing Balance")[5]);
            // The deposit ledger closes at its one deposit of -300, in the fifth cell of its row.
            Assert.Equal("-300.00", Row(await Rows("DepositLedgerPrintReportClick?pReconID=45"), "Closing Balance")[4]);
            AccountingReconStruct deposits = await Get<AccountingReconStruct>("GetDepositLedgerReportData?pReconID=45");
            // The in-house guest's payment of -500 is not taken as a deposit, so reservation 451
            // is absent from the deposit ledger's data.
            Assert.DoesNotContain(deposits.Transactions, t => t.ReservationID == 451);
        }

        [Fact]
        public async Task DayEndLedgersListEachRowOnce()
        {
            // A second in-house day end on its own IDs, so its ledgers do not mix with day end
            // 45's rows.
            await CloseInHouseDayEnd(46, new DateTime(2017, 10, 11));

            List<List<string>> guests = await Rows("GuestLedgerPrintReportClick?pReconID=46");
            // The dinner charge of 650 must show in the guest ledger of day end 46 under its own
            // comment.
            Assert.Equal("650.00", Row(guests, "Dinner 46")[5]);
            // Assert.Single fails if deposit 4605 is listed twice in the deposit ledger data, and
            // returns it so its section can be checked as 2.
            AccountingTransStruct deposit = Assert.Single((await Get<AccountingReconStruct>("GetDepositLedgerReportData?pReconID=46")).Transactions, t => t.TransactionID == 4605);
            Assert.Equal(2, deposit.Section);
        }

        /// <summary>
        /// A stay that departs on the day end's day has its saved room charges moved into the
        /// debtors ledger, while its commission row is marked for neither ledger.
        /// </summary>
        [Fact]
        public async Task DayEndMovesTheSavedChargesOfAStayThatLeftToTheDebtorsLedger()
        {
            // An agent's guest (10% commission) stays 8 to 10 December 2017 at 500 a night and leaves
            // before day end 49; the nights are charged through the route, the commission by its check.
            await Run("INSERT INTO SdlProductTypes (ProductTypeID, Name, ProductTypeType) VALUES (491, 'Rooms', 0); INSERT INTO SdlProducts (ProductID, Name, ProductTypeID, IsActive) VALUES (491, 'Room 49', 491, 1); " +
                "INSERT INTO SdMonthRates (MonthRateID, RateNameID, ProductTypeID, MonthVal, YearVal, RateType, IsActive, Unit) VALUES (491, 49, 491, 12, 2017, 0, 1, @Unit); INSERT INTO SdAccounts (AccountID, Name, Commission) VALUES (491, 'Agent', 10); " +
                "INSERT INTO SdReservations (ReservationID, ProductID, DateArrival, DateDepart, IsActive, VenueID, RateNameID, Agent_AccountID) VALUES (491, 491, '2017-12-08', '2017-12-10', 1, 1, 49, 491)", string.Join(",", Enumerable.Repeat("500", 31)));
            // The reservation is loaded and posted as the body; with pDoSave true the two nights
            // are charged and saved at the month rate, whose Unit lists one 500 for each of the 31
            // days.
            await Call("ChargeReservation2?pDoSave=true&pActiveUserID=1&pActiveTerminalID=&pNoLongStay=false", await SdhReservation.Load(491));
            // The agent's 10% commission on the 1000 of nights gives the third row, -100.
            await SdhCommission.CheckCommissionForReservation(491, 1);
            // Each row becomes its amount and both day end markers, each through Convert.ToDecimal
            // so every column reads as a number, in TransactionID order.
            Func<Task<List<string>>> markers = async () => (await Select("SELECT Amount, InHouse_DayEnd, Debtors_DayEnd FROM SdTransactions WHERE ReservationID = 491 ORDER BY TransactionID")).Select(r => string.Join(" ", r.Select(v => Convert.ToDecimal(v)))).ToList();
            // Before the day end no row is in a ledger: both markers are 0 on all three.
            Assert.Equal(new[] { "500 0 0", "500 0 0", "-100 0 0" }, await markers());

            await Call("UpdateDayEndID?pReconID=49&pIncludeAccomm=true&pReconDate=2017-12-10T23:00:00&pCreatedUserID=1&pDoClosingStock=false&pActiveUserID=1", new { DoClosingStock = false });
            // Day end 49 on the departure day sets both markers of the two nights to 49; the
            // commission row keeps 0 and 0.
            Assert.Equal(new[] { "500 49 49", "500 49 49", "-100 0 0" }, await markers());
            List<List<string>> debtors = await Rows("DebtorLedgerPrintReportClick?pReconID=49");
            // The debtors ledger shows the second night of 500 on a row labelled Accommodation
            // with that night's date, indented by two spaces.
            Assert.Equal("500.00", Row(debtors, "  Accommodation 2017-12-09")[4]);
            // The departed stay has no deposit, so nothing of reservation 491 is in the deposit
            // ledger.
            Assert.DoesNotContain((await Get<AccountingReconStruct>("GetDepositLedgerReportData?pReconID=49")).Transactions, t => t.ReservationID == 491);
        }

        [Fact]
        public async Task DayEndTakesAnExpenseOfANewlyAddedExpenseType()
        {
            // The expense type exists only from just before its expense; day end 48 must still
            // take the 50 expense in.
            await Run("INSERT INTO SdlExpenseTypes (ExpenseTypeID, Name, IsActive) VALUES (48, 'Paid out', 1)");
            await Run("INSERT INTO SdTransactions (TransactionID, Amount, ExpenseTypeID, DateEffective, DateCreated) VALUES (4801, 50, 48, '2017-11-14', '2017-11-14 10:00')");
            await Call("UpdateDayEndID?pReconID=48&pIncludeAccomm=true&pReconDate=2017-11-14T23:00:00&pCreatedUserID=1&pDoClosingStock=false&pActiveUserID=1", new { DoClosingStock = false });
            Assert.True(await DBUtils.Exists("SdTransactions", "WHERE TransactionID=4801 AND SalesReconID=48"));
        }

        /// <summary>
        /// The unprocessed sales check must count a stock sale even when there is no closing stock
        /// list to date it against.
        /// </summary>
        [Fact]
        public async Task UnprocessedSalesCountBeforeTheFirstStockClose()
        {
            // The stock was never closed (the day end test of this class closes some of its own).
            await Run("DELETE FROM SdClosingStockList");
            await Run("INSERT INTO SdlProductTypes (ProductTypeID, Name, ProductTypeType, IsMiniBar) VALUES (471, 'Bar', @Type, 0)", (int)Infrastructure.Common.Enums.ProductPosGroupType.Category);
            await Run("INSERT INTO SdlProducts (ProductID, Name, ProductTypeID, StockItem) VALUES (471, 'Cider', 471, 1)");
            // The sale is dated today and not yet taken off stock (StockUpdated 0).
            await Run("INSERT INTO SdTransactions (TransactionID, Amount, ProductID, CategoryID, StockUpdated, DateEffective, DateCreated) VALUES (4701, 25, 471, 471, 0, @Today, @Today)", DateTime.Today);
            try
            {
                Assert.True(await Get<bool>("DayEndhasUnprocessedSales"));
            }
            finally
            {
                // The row is deleted even when the assertion fails, so no unprocessed sale dated
                // today is left for the other tests that share the database.
                await Run("DELETE FROM SdTransactions WHERE TransactionID = 4701");
            }
        }

        /// <summary>
        /// Deposit 1111 of 200 is in day end 1101 and effective later than its creation; 1112
        /// refunds 50 of it in day end 1102, and 1113 is an 80 charge in day end 1102.
        /// </summary>
        [Fact]
        public async Task AccountingSummaryTellsARefundedDepositFromADaysCharge()
        {
            await Run("INSERT INTO SdSalesRecon (SalesReconID, SalesReconDate) VALUES (1101, '2026-03-01 23:00'), (1102, '2026-03-02 23:00')");
            // The deposit's InternalGuid is what the refund must report as OrigTranGUID.
            await Run("INSERT INTO SdTransactions (TransactionID, Amount, PaymentTypeID, ReservationID, DateEffective, DateCreated, SalesReconID, InternalGuid) VALUES (1111, -200, 1, 1120, '2026-03-20', '2026-03-01 09:00', 1101, '6f1c2a9e-0d3b-4e61-9a57-2b8f0c4d7e11')");
            await Run("INSERT INTO SdTransactions (TransactionID, Amount, PaymentTypeID, ReservationID, DateEffective, DateCreated, DateChanged, SalesReconID, Refund_TransactionID) VALUES (1112, 50, 1, 1120, '2026-03-02', '2026-03-02 10:00', '2026-03-02 11:00', 1102, 1111)");
            await Run("INSERT INTO SdTransactions (TransactionID, Amount, ProductID, ReservationID, DateEffective, DateCreated, SalesReconID) VALUES (1113, 80, 10, 1120, '2026-03-02', '2026-03-02 12:00', 1102)");

            // Summary type 4 of day end 1102 must list only that day end's rows, 1112 then 1113;
            // the deposit itself belongs to 1101.
            AccountingExportStruct summary = await Get<AccountingExportStruct>("GetAcountingSummaryData?pType=4&pReconID=1102");
            Assert.Equal(new[] { 1112, 1113 }, summary.Transactions.Select(t => t.TransactionID));
            AccountingTransStruct refund = summary.Transactions[0];
            // The refund points at a deposit through Refund_TransactionID, so both flags are set,
            // and it carries the deposit's GUID and its own DateChanged of 11:00.
            Assert.True(refund.IsReFund && refund.OrigTranIsDeposit);
            Assert.Equal(new Guid("6f1c2a9e-0d3b-4e61-9a57-2b8f0c4d7e11"), refund.OrigTranGUID);
            Assert.Equal(new DateTime(2026, 3, 2, 11, 0, 0), refund.DateChanged);
            // The 80 charge refunds nothing, so it has no original deposit.
            Assert.False(summary.Transactions[1].OrigTranIsDeposit);
            // PrevReconDate is the date of day end 1101, the one before 1102.
            Assert.Equal(new DateTime(2026, 3, 1, 23, 0, 0), summary.PrevReconDate);
        }

        /// <summary>
        /// A product's own GL code wins over its category's: 1442 is in category 1421, whose code
        /// is 2000, but its product 1431 has 2100.
        /// </summary>
        [Fact]
        public async Task AccountingSummaryTakesAProductsOwnGLCodeBeforeItsCategorys()
        {
            // Day end 1401 holds both transactions below.
            await Run("INSERT INTO SdSalesRecon (SalesReconID, SalesReconDate) VALUES (1401, '2026-06-01 23:00')");
            // The bar's category code stands before the product codes.
            await Run("INSERT INTO SdlGLCodes (GLCodeID, CategoryID, GLAccount, GLAccountDescription) VALUES (1411, 1421, '2000', 'Bar')");
            await Run("INSERT INTO SdlGLCodes (GLCodeID, ProductID, GLAccount, GLAccountDescription) VALUES (1412, 1430, '1000/000', 'Rooms'), (1413, 1431, '2100', 'Beer')");
            // 1441 has a product code and a category, 1420, with none; 1442 has both, product code
            // 2100 and category code 2000.
            await Run("INSERT INTO SdTransactions (TransactionID, Amount, ProductID, CategoryID, SalesReconID, DateEffective, DateCreated) VALUES (1441, 1150, 1430, 1420, 1401, '2026-06-01', '2026-06-01'), (1442, 30, 1431, 1421, 1401, '2026-06-01', '2026-06-01')");

            AccountingExportStruct summary = await Get<AccountingExportStruct>("GetAcountingSummaryData?pType=4&pReconID=1401");
            // Each line is GL code and description; 2000 Bar would show here if the category code
            // had been taken for 1442.
            Assert.Equal(new[] { "1000/000 Rooms", "2100 Beer" }, summary.Transactions.Select(t => t.GLCode + " " + t.GLDescription));
        }

        /// <summary>
        /// The management summary of day end 1201 must total its sales by product type and its
        /// payments by payment type, and leave out rows of other day ends.
        /// </summary>
        [Fact]
        public async Task ManagementSummaryTotalsTheDayEndsSalesAndPayments()
        {
            await Run("INSERT INTO SdSalesRecon (SalesReconID, SalesReconDate) VALUES (1201, '2026-05-01 23:00')");
            await Run("INSERT INTO SdlProductTypes (ProductTypeID, Name) VALUES (1210, 'Suites')");
            await Run("INSERT INTO SdlProducts (ProductID, Name, ProductTypeID) VALUES (1211, 'Suite', 1210)");
            await Run("INSERT INTO SdlPaymentTypes (PaymentTypeID, Name, ShowRefund) VALUES (1212, 'Voucher', 0)");
            // 1221 is in day end 1201: 230 gross with 30 tax and quantity 2; 1222 of 999 is in day
            // end 1200 and must not appear.
            await Run("INSERT INTO SdTransactions (TransactionID, Amount, Tax1, Quantity, ProductID, SalesReconID, DateEffective, DateCreated) VALUES (1221, 230, 30, 2, 1211, 1201, '2026-05-01', '2026-05-01'), (1222, 999, 0, 1, 1211, 1200, '2026-04-30', '2026-04-30')");
            // Payment type 27 is added only when missing, so an existing type 27 is kept and no
            // duplicate key is written.
            await Run("INSERT INTO SdlPaymentTypes (PaymentTypeID, Name, ShowRefund) SELECT 27, 'Cash Refund', 0 WHERE NOT EXISTS (SELECT 1 FROM SdlPaymentTypes WHERE PaymentTypeID = 27)");
            // The day's receipts: -180 on the voucher type and +50 on type 27, the refund type.
            await Run("INSERT INTO SdTransactions (TransactionID, Amount, Quantity, PaymentTypeID, SalesReconID, DateEffective, DateCreated, BankDate) VALUES (1223, -180, 1, 1212, 1201, '2026-05-01', '2026-05-01', '2026-05-01'), (1224, 50, 1, 27, 1201, '2026-05-01', '2026-05-01', '2026-05-01')");

            // The report comes back as JSON whose cells hold their text in properties named text.
            string report = await Call("GenerateManagementBySummaryReport?pReconID=1201");
            // The amounts without the currency symbol of the venue that the server holds.
            string[] cells = Newtonsoft.Json.Linq.JObject.Parse(report).SelectTokens("$..text").Select(t => System.Text.RegularExpressions.Regex.Replace((string)t, @"^(-?)[^\d-]+ (-?)(?=\d)", "$1$2")).ToArray();
            // cells lists every text value in document order, with the currency symbol and its
            // space taken off and a minus on either side of it kept. The Suites row is its name,
            // then net 230 - 30 = 200, tax 30 and gross 230.
            Assert.Equal(new[] { "Suites", "200.00", "30.00", "230.00" }, cells.SkipWhile(c => c != "Suites").Take(4));
            // The voucher's -180 appears somewhere after the voucher's name.
            Assert.Contains("-180.00", cells.SkipWhile(c => c != "Voucher"));
            // A refund is counted under refunds only, not under receipts as well.
            Assert.Equal("-180.00", cells.SkipWhile(c => c != "Total Receipts").ElementAt(3));
            // 1222's 999 from the previous day end must not appear in any cell.
            Assert.DoesNotContain("999.00", cells);
        }

        /// <summary>
        /// The tax mapping check lists each active tax and long stay variant that has no mapping:
        /// 1301 is mapped, its long stay variant is not, and inactive 1302 is ignored.
        /// </summary>
        [Fact]
        public async Task TaxMappingForPastelListsTheTaxesAndItemsNotLinked()
        {
            // 1301 is active with its rule on; 1302 is neither.
            await Run("INSERT INTO SdlTaxes (TaxID, Name, Percentage, IsActive, RuleActive) VALUES (1301, 'VAT 1301', 15, 1, 1), (1302, 'Old tax', 10, 0, 0)");
            await Run("INSERT INTO SdlPastelMappings (TaxID, Pastel_InternalID) VALUES (1301, 77)");

            // Result false means something is unmapped; the names come in MessageText one per
            // line, so each is compared as a whole line.
            ResponseStruct answer = await Get<ResponseStruct>("ValidateTaxMapping?pExportID=0&pAccountingSystem=1&pReportAccountingType=3");
            Assert.False(answer.Result);
            string[] missing = answer.MessageText.Split('\n');
            // Long Stay Tax is listed too, though no tax of that name is inserted here.
            Assert.Contains("Long Stay Tax", missing);
            Assert.Contains("VAT 1301 - Long Stay", missing);
            // The mapping of 1301 keeps its bare name out of the list, while its long stay line
            // stays in.
            Assert.DoesNotContain("VAT 1301", missing);
            Assert.DoesNotContain(missing, m => m.StartsWith("Old tax"));
        }

        /// <summary>
        /// The month end checks are met one by one: a month not over, then no day end after the
        /// month, then a day end after it, then a month end already done, then an open POS tab.
        /// </summary>
        [Fact]
        public async Task MonthEndChecksStopAtWhatHoldsTheMonthOpen()
        {
            // The first of next month names a month that has not ended, so the pre-check stops
            // with a not ended message.
            ResponseStruct notOver = await Get<ResponseStruct>("allowMonthEndPreCheckLoadData?pCompareMonthDate=" + DateTime.Today.AddMonths(1).ToString("yyyy-MM-01") + "&preCheck=true");
            Assert.False(notOver.Result);
            Assert.Contains("not ended", notOver.MessageText);

            // A month long past but with no day end dated after it stops on the day end check.
            ResponseStruct noDayEnd = await Get<ResponseStruct>("allowMonthEndPreCheckLoadData?pCompareMonthDate=2024-06-01&preCheck=true");
            Assert.Contains("day end", noDayEnd.MessageText);

            // Day end 60 on the first day of the following month lets the pre-check pass.
            await Run("INSERT INTO SdSalesRecon (SalesReconID, SalesReconDate) VALUES (60, '2024-07-01')");
            Assert.True((await Get<ResponseStruct>("allowMonthEndPreCheckLoadData?pCompareMonthDate=2024-06-01&preCheck=true")).Result);

            // Month end 3 at the last second of that month makes the pre-check report the month as
            // already closed.
            await Run("INSERT INTO SdlMonthEnds (MonthEndID, MonthEndDate) VALUES (3, '2024-06-30 23:59:59')");
            Assert.Contains("already", (await Get<ResponseStruct>("allowMonthEndPreCheckLoadData?pCompareMonthDate=2024-06-01&preCheck=true")).MessageText);

            // Before every other test's payments, which are not allocated to invoices.
            Assert.True((await Get<ResponseStruct>("allowMonthEndNotPreCheckLoadData?pCompareMonthDate=2015-03-01&preCheck=false")).Result);
            // An open POS tab (Closed 0) created inside the early month is what now stops the
            // second check, whose message names tabs.
            await Run("INSERT INTO SdPosTabs (POSTabID, DateCreated, Closed) VALUES (61, '2015-03-15', 0)");
            ResponseStruct openTab = await Get<ResponseStruct>("allowMonthEndNotPreCheckLoadData?pCompareMonthDate=2015-03-01&preCheck=false");
            Assert.False(openTab.Result);
            Assert.Contains("tabs", openTab.MessageText);
        }

        /// <summary>
        /// Cash-up 70 of user 71 holds payments of -100 on type 1 and -40 on type 3; a -25 the next
        /// day has no cash-up number.
        /// </summary>
        [Fact]
        public async Task CashUpLoadsItsPaymentsAgainstWhatWasCounted()
        {
            await Run("INSERT INTO SdUsers (UserID, FirstName, LastName) VALUES (71, 'Ann', 'Lee')");
            DateTime day = new DateTime(2025, 8, 4, 10, 0, 0);
            await AddTransaction(701, -100M, day, pPaymentTypeID: 1, pUserID: 71, pCashUpNumber: 70);
            await AddTransaction(702, -40M, day, pPaymentTypeID: 3, pUserID: 71, pCashUpNumber: 70);
            await AddTransaction(703, -25M, day.AddDays(1), pPaymentTypeID: 1, pUserID: 71);
            // What was counted: 95 on a row with no payment type and 40 on type 3.
            await Run("INSERT INTO SXCashUps (CashUpNumber, UserID, PaymentTypeID, Total) VALUES (70, 71, NULL, 95), (70, 71, 3, 40)");

            using HttpClient client = mFactory.CreateClient();
            // On the cash-up day every payment of user 71 is cashed up; the next day payment 703
            // is not, and user 72 has no payments at all.
            Assert.False(await Get<bool>("AnyOutstandingCashups?pDate=2025-08-04&pUserID=71"));
            Assert.True(await Get<bool>("AnyOutstandingCashups?pDate=2025-08-05&pUserID=71"));
            Assert.False(await Get<bool>("AnyOutstandingCashups?pDate=2025-08-05&pUserID=72"));

            string range = "StartDate=2025-08-01&EndDate=2025-08-31&UserIDs=71";
            // The date range and user are sent both in the query and in the JSON body.
            HttpResponseMessage answer = await client.PostAsync(WEBAPI.Program.PathBase + "/LoadSummarizedUserCashUps?" + range,
                new StringContent("{\"StartDate\":\"2025-08-01\",\"EndDate\":\"2025-08-31\",\"UserIDs\":[71]}", Encoding.UTF8, "application/json"));
            CashUpManagementReportData cashUp = JsonConvert.DeserializeObject<List<CashUpManagementReportData>>(await answer.Content.ReadAsStringAsync()).Single();
            Assert.Equal(70, cashUp.CashUpNumber);
            Assert.Equal("Ann Lee", cashUp.UserName);
            // System amount: -100 + -40 = -140; payment 703 has no cash-up number and is left out.
            Assert.Equal(-140M, cashUp.SystemAmount);
            // Counted amount: 95 + 40 = 135.
            Assert.Equal(135M, cashUp.CountedAmount);

            List<UserCashupPayments> counted = await CashupPayments.LoadUserCashPayments(new List<int> { 70 });
            // The counted row with no payment type comes back under payment type 1.
            Assert.Equal(95M, counted.Single(p => p.PaymentTypeID == 1).Amount);
            Assert.Equal(40M, counted.Single(p => p.PaymentTypeID == 3).Amount);
        }

        /// <summary>
        /// Revenue of one month by product type, net or gross of tax, from transactions dated
        /// inside it.
        /// </summary>
        [Fact]
        public async Task DashboardRevenueIsSummedByProductType()
        {
            // Types 81 and 82 with one product each, 810 and 820.
            await Run("INSERT INTO SdlProductTypes (ProductTypeID, Name) VALUES (81, 'Rooms'), (82, 'Food')");
            await Run("INSERT INTO SdlProducts (ProductID, Name, ProductTypeID) VALUES (810, 'Double', 81), (820, 'Lunch', 82)");
            // 801 is 115 with 15 tax, 802 is 60 late on the month's last evening, and 803 of 999
            // falls on the first day after and must be left out.
            await AddTransaction(801, 115M, new DateTime(2025, 5, 2), pProductID: 810, pTax: 15M);
            await AddTransaction(802, 60M, new DateTime(2025, 5, 31, 20, 0, 0), pProductID: 820);
            await AddTransaction(803, 999M, new DateTime(2025, 6, 1), pProductID: 810);

            using HttpClient client = mFactory.CreateClient();
            // The product types go both as repeated query values and in the JSON body; pGross is
            // appended per call.
            string query = "/GetRevenueSummaryReportDashboardData?pProductType=81&pProductType=82&pStartDate=2025-05-01&pEndDate=2025-05-31&pGross=";
            StringContent types = new StringContent("[81,82]", Encoding.UTF8, "application/json");
            DashboardRevenueModel net = JsonConvert.DeserializeObject<DashboardRevenueModel>(await (await client.PostAsync(WEBAPI.Program.PathBase + query + "false", types)).Content.ReadAsStringAsync());
            // Net: 115 - 15 = 100 for type 81, and 100 + 60 = 160 in all; counting 803 would add
            // 999.
            Assert.Equal(100M, net.Items.Single(i => i.ProductTypeID == 81).Amount);
            Assert.Equal(160M, net.Total);
            DashboardRevenueModel gross = JsonConvert.DeserializeObject<DashboardRevenueModel>(await (await client.PostAsync(WEBAPI.Program.PathBase + query + "true", new StringContent("[81,82]", Encoding.UTF8, "application/json"))).Content.ReadAsStringAsync());
            // Gross: 115 + 60 = 175, the tax kept in.
            Assert.Equal(175M, gross.Total);
        }

        /// <summary>
        /// Month end 2 export by GL account: 901 and 902 are charges of month end 2, 903 has no
        /// month end, and 904 was charged in month end 1 and reversed in month end 2.
        /// </summary>
        [Fact]
        public async Task PastelExportWritesTheMonthsTransactionsByGLAccount()
        {
            // Month end 2 stays below the month end that the other test closes and reverses.
            await Run("INSERT INTO SdlMonthEnds (MonthEndID, MonthEndDate) VALUES (2, '2019-05-31')");
            // Product 910's GL account 1000/000 is the one every line below carries.
            await Run("INSERT INTO SdlGLCodes (GLCodeID, ProductID, GLAccount) VALUES (91, 910, '1000/000')");
            await Run("INSERT INTO SdTransactions (TransactionID, Amount, Tax1, ProductID, AccountID, MonthEndID, Comments) VALUES (901, 115, 15, 910, 9, 2, 'Room, night'), (902, 50, 0, 910, 9, 2, 'Dinner'), (903, 70, 0, 910, 9, NULL, 'Later')");
            await Run("INSERT INTO SdTransactions (TransactionID, Amount, ProductID, MonthEndID, Reversed_MonthEndID, Comments) VALUES (904, 20, 910, 1, 2, 'Reversed')");

            using HttpClient client = mFactory.CreateClient();
            string route = WEBAPI.Program.PathBase + "/ExportToPastel?pPastelExportID=2&pMonthEndFilter=0&pIsDayEnd=false&pGroupAccounts=false&pSummarise=";
            // Detailed lines: the comment holding a comma is quoted, 904 is a reversal with its
            // sign turned to -20, and 903 is absent.
            Assert.Equal(new[] { "Charges,1000/000,901,\"Room, night\",115.00,15.00", "Charges,1000/000,902,Dinner,50.00,0.00", "Reversals,1000/000,904,Reversed,-20.00,0.00" }, await exportLines(client, route + "false"));
            // Summarised: charges 115 + 50 = 165 with tax 15 + 0 = 15, reversals -20, each with no
            // transaction ID and its section as the comment.
            Assert.Equal(new[] { "Charges,1000/000,,Charges,165.00,15.00", "Reversals,1000/000,,Reversals,-20.00,0.00" }, await exportLines(client, route + "true"));
        }

        /// <summary>
        /// Product 1731 has no GL code of its own, so the export takes 2100 from its category 1721.
        /// </summary>
        [Fact]
        public async Task PastelExportTakesTheCategorysGLCodeOfAProductWithoutItsOwn()
        {
            await Run("INSERT INTO SdSalesRecon (SalesReconID, SalesReconDate) VALUES (1701, '2026-08-01 23:00')");
            await Run("INSERT INTO SdlGLCodes (GLCodeID, CategoryID, GLAccount) VALUES (1711, 1721, '2100')");
            await Run("INSERT INTO SdTransactions (TransactionID, Amount, ProductID, CategoryID, SalesReconID, DateEffective, DateCreated, Comments) VALUES (1741, 60, 1731, 1721, 1701, '2026-08-01', '2026-08-01', 'Wine')");

            using HttpClient client = mFactory.CreateClient();
            // With pIsDayEnd true the export ID is the day end ID, 1701.
            Assert.Equal(new[] { "Charges,2100,1741,Wine,60.00,0.00" }, await exportLines(client, WEBAPI.Program.PathBase + "/ExportToPastel?pPastelExportID=1701&pMonthEndFilter=0&pIsDayEnd=true&pGroupAccounts=false&pSummarise=false"));
        }

        /// <summary>
        /// Export 30 holds receipt 301 of -115 and invoice 34 of 230 (2 at 115, tax 30 at 15%) for
        /// account 33, and must be stamped as exported.
        /// </summary>
        [Fact]
        public async Task PastelSageExportWritesTheExportsReceiptsAndInvoicesAndMarksItExported()
        {
            await Run("INSERT INTO SdlPaymentTypes (PaymentTypeID, Name, ShowRefund) VALUES (31, 'Card', 0)");
            await Run("INSERT INTO SdAccounts (AccountID, NAME, AccountNumber) VALUES (33, 'Acme', 'ACM01')");
            // The card type's GL account 8400 is the one the receipt line must carry.
            await Run("INSERT INTO SdlGLCodes (GLCodeID, PaymentTypeID, GLAccount) VALUES (35, 31, '8400')");
            await Run("INSERT INTO SdlAccountingExports (AccountingExportID, DateClosed) VALUES (30, '2019-03-03')");
            await Run("INSERT INTO SdTransactions (TransactionID, Amount, PaymentTypeID, AccountID, Quantity, DateEffective, DateCreated, BankDate, Pastel_ExportID) VALUES (301, -115, 31, 33, 1, '2019-03-02', '2019-03-02', '2019-03-02', 30)");
            await Run("INSERT INTO SdInvoices (InvoiceID, AccountID, IssueDate, DateCreated, Pastel_ExportID) VALUES (34, 33, '2019-03-01', '2019-03-01', 30)");
            // The invoice line is tied to invoice 34 both by its InvoiceID and by the
            // SxInvoiceTransaction row below.
            await Run("INSERT INTO SdTransactions (TransactionID, Amount, UnitPrice, Tax1, Tax1Perc, ProductID, AccountID, Quantity, DateEffective, DateCreated, Pastel_ExportID, InvoiceID) VALUES (302, 230, 115, 30, 15, 10, 33, 2, '2019-03-01', '2019-03-01', 30, 34)");
            await Run("INSERT INTO SxInvoiceTransaction (InvoiceID, TransactionID, Amount, IsCancelled, IsAllocated, DateCreated) VALUES (34, 302, 230, 0, 0, '2019-03-01')");

            using HttpClient client = mFactory.CreateClient();
            // One second of slack, so an export time stored without fractions of a second still
            // falls in range.
            DateTime before = DateTime.Now.AddSeconds(-1);
            HttpResponseMessage answer = await client.GetAsync(WEBAPI.Program.PathBase + "/ExportToPastelSage?pExportID=30&pAccountingType=3&pSummary=false");
            Assert.True(answer.IsSuccessStatusCode, await answer.Content.ReadAsStringAsync());
            // The export must stamp DateExported on export 30.
            Assert.InRange((DateTime)await Scalar("SELECT DateExported FROM SdlAccountingExports WHERE AccountingExportID=30"), before, DateTime.Now);
            // The bytes are read once and opened as two separate archives, one for the receipts
            // file and one for the sales file.
            byte[] zipped = await answer.Content.ReadAsByteArrayAsync();
            using (var zip = new System.IO.Compression.ZipArchive(new System.IO.MemoryStream(zipped)))
            using (var reader = new System.IO.StreamReader(zip.Entries.Single(e => e.Name.Contains("Receipts")).Open()))
            {
                // Fields are split on commas and their quotes trimmed; after the first field come
                // the day-first date, D and the account number.
                string[] receipt = reader.ReadToEnd().Trim().Split(',').Select(f => f.Trim('"')).ToArray();
                Assert.Equal(new[] { "02/03/2019", "D", "ACM01" }, receipt.Skip(1).Take(3));
                // Field 6 is the receipt amount and field 11 the payment type's GL account.
                Assert.Equal("-115", receipt[6]);
                Assert.Equal("8400", receipt[11]);
            }
            using (var zip = new System.IO.Compression.ZipArchive(new System.IO.MemoryStream(zipped)))
            {
                string[] sale = new System.IO.StreamReader(zip.Entries.Single(e => e.Name.Contains("Sales")).Open()).ReadToEnd().Trim().Split(',').Select(f => f.Trim('"')).ToArray();
                // The sales line carries invoice number 34 after the account; field 6 is the total
                // 230 and field 8 its tax 30.
                Assert.Equal(new[] { "01/03/2019", "D", "ACM01", "34" }, sale.Skip(1).Take(4));
                Assert.Equal(new[] { "230", "30" }, new[] { sale[6], sale[8] });
            }
        }

        [Fact]
        public async Task PastelSageExportWritesTheInvoicedGuestAsADebtor()
        {
            // An invoice of export 39 on reservation 392, whose one contact gives the debtor's
            // name.
            await Run("INSERT INTO SdlAccountingExports (AccountingExportID, DateClosed) VALUES (39, '2019-05-03')");
            await Run("INSERT INTO SdReservations (ReservationID) VALUES (392)");
            await Run("INSERT INTO SdContacts (ContactID, FirstName, LastName) VALUES (391, 'Ann', 'Lee')");
            await Run("INSERT INTO SxReservationContacts (ReservationID, ContactID) VALUES (392, 391)");
            await Run("INSERT INTO SdInvoices (InvoiceID, ReservationID, IssueDate, DateCreated, Pastel_ExportID) VALUES (393, 392, '2019-05-02', '2019-05-02', 39)");

            using HttpClient client = mFactory.CreateClient();
            using (var zip = new System.IO.Compression.ZipArchive(new System.IO.MemoryStream(await client.GetByteArrayAsync(WEBAPI.Program.PathBase + "/ExportToPastelSage?pExportID=39&pAccountingType=3&pSummary=false"))))
            {
                // The debtor is named by reservation ID, a slash and the contact's first and last
                // name.
                Assert.Contains("392/Ann Lee", new System.IO.StreamReader(zip.Entries.Single(e => e.Name.Contains("Debtors")).Open()).ReadToEnd());
            }
        }

        [Fact]
        public async Task PastelSageExportForPastelEvolutionWritesItsFilesWithoutDebtors()
        {
            // Pastel Evolution (accounting system 3) takes no debtors file.
            SdlCache.ActiveVenue = new SdlVenueInfoModel { VenueID = 1, AccountID = 1, AccountingSystem = 3 };
            // Every row of this test stays inside the try, so the venue is reset even when an
            // insert fails.
            try
            {
                await Run("INSERT INTO SdlAccountingExports (AccountingExportID, DateClosed) VALUES (69, '2019-06-03')");
                await Run("INSERT INTO SdReservations (ReservationID) VALUES (692)");
                await Run("INSERT INTO SdContacts (ContactID, FirstName, LastName) VALUES (691, 'Ann', 'Lee')");
                await Run("INSERT INTO SxReservationContacts (ReservationID, ContactID) VALUES (692, 691)");
                await Run("INSERT INTO SdInvoices (InvoiceID, ReservationID, IssueDate, DateCreated, Pastel_ExportID) VALUES (693, 692, '2019-06-02', '2019-06-02', 69)");

                using HttpClient client = mFactory.CreateClient();
                HttpResponseMessage answer = await client.GetAsync(WEBAPI.Program.PathBase + "/ExportToPastelSage?pExportID=69&pAccountingType=3&pSummary=false");
                Assert.True(answer.IsSuccessStatusCode, await answer.Content.ReadAsStringAsync());
                using (var zip = new System.IO.Compression.ZipArchive(new System.IO.MemoryStream(await answer.Content.ReadAsByteArrayAsync())))
                {
                    // The sales file is still written for accounting system 3; only the debtors
                    // file is left out.
                    Assert.Contains(zip.Entries, e => e.Name.Contains("Sales"));
                    Assert.DoesNotContain(zip.Entries, e => e.Name.Contains("Debtors"));
                }
            }
            finally
            {
                // Reset to null, the constructor of the next test puts back the default venue.
                SdlCache.ActiveVenue = null;
            }
        }

        /// <summary>
        /// Export 38 holds one EFT receipt of -60 for account 37, and must be stamped as exported.
        /// </summary>
        [Fact]
        public async Task Sage300ExportWritesTheExportsReceiptsAndMarksItExported()
        {
            await Run("INSERT INTO SdlPaymentTypes (PaymentTypeID, Name, ShowRefund) VALUES (36, 'EFT', 0)");
            await Run("INSERT INTO SdAccounts (AccountID, NAME, AccountNumber) VALUES (37, 'Bolt', 'BLT01')");
            await Run("INSERT INTO SdlAccountingExports (AccountingExportID, DateClosed) VALUES (38, '2019-04-03')");
            await Run("INSERT INTO SdTransactions (TransactionID, Amount, PaymentTypeID, AccountID, Quantity, DateEffective, DateCreated, BankDate, Pastel_ExportID) VALUES (381, -60, 36, 37, 1, '2019-04-02', '2019-04-02', '2019-04-02', 38)");

            using HttpClient client = mFactory.CreateClient();
            DateTime before = DateTime.Now.AddSeconds(-1);
            HttpResponseMessage answer = await client.GetAsync(WEBAPI.Program.PathBase + "/ExportToSage300?pExportID=38&pAccountingType=3&pSummary=false");
            Assert.True(answer.IsSuccessStatusCode, await answer.Content.ReadAsStringAsync());
            // The same one second of slack as the other export test, for an export time stored to
            // the second.
            Assert.InRange((DateTime)await Scalar("SELECT DateExported FROM SdlAccountingExports WHERE AccountingExportID=38"), before, DateTime.Now);
            using (var zip = new System.IO.Compression.ZipArchive(new System.IO.MemoryStream(await answer.Content.ReadAsByteArrayAsync())))
            {
                string[] receipt = new System.IO.StreamReader(zip.Entries.Single(e => e.Name.Contains("Receipts")).Open()).ReadToEnd().Trim().Split(',').Select(f => f.Trim('"')).ToArray();
                // Field 1 is the export ID, field 7 the amount and field 14 the day-first date.
                Assert.Equal("38", receipt[1]);
                Assert.Equal("-60", receipt[7]);
                Assert.Equal("02/04/2019", receipt[14]);
            }
        }

        /// <summary>
        /// Two refunds to the same stay's guest: card refund 2641 takes the guest mapping's ID and
        /// GUID, and expense 2642 of type 24 takes the mapping of the venue's own account 1.
        /// </summary>
        [Fact]
        public async Task AccountingDataPairsEachRefundsCustomerIDWithItsGuid()
        {
            // Set outright, so the venue account is 1 even if another test left a different venue
            // set.
            SdlCache.ActiveVenue = new SdlVenueInfoModel { VenueID = 1, AccountID = 1 };
            try
            {
                // A card refund and a refund expense (type 24) to a guest of a stay, the guest and
                // the venue's own account each on a mapping.
                Guid guest = Guid.NewGuid();
                Guid venue = Guid.NewGuid();
                await Run("INSERT INTO SdlAccountingExports (AccountingExportID, DateClosed) VALUES (2601, '2026-10-03')");
                await Run("INSERT INTO SdlPaymentTypes (PaymentTypeID, Name, ShowRefund) VALUES (28, 'Card refund', 1)");
                // The GUIDs are written into the SQL as text, in Guid's default hyphenated form.
                await Run("INSERT INTO SdlPastelMappings (MappingID, ReservationID, ContactID, Pastel_InternalID, InternalGUID) VALUES (2621, 2602, 2603, 72, '" + guest + "')");
                await Run("INSERT INTO SdlPastelMappings (MappingID, AccountID, Pastel_InternalID, InternalGUID) VALUES (2622, 1, 71, '" + venue + "')");
                await Run("INSERT INTO SdTransactions (TransactionID, Amount, PaymentTypeID, ReservationID, ContactID, Quantity, DateEffective, DateCreated, BankDate, Pastel_ExportID) VALUES (2641, 40, 28, 2602, 2603, 1, '2026-10-02', '2026-10-02', '2026-10-02', 2601)");
                await Run("INSERT INTO SdTransactions (TransactionID, Amount, ExpenseTypeID, ReservationID, ContactID, Quantity, DateEffective, DateCreated, BankDate, Pastel_ExportID) VALUES (2642, 25, 24, 2602, 2603, 1, '2026-10-02', '2026-10-02', '2026-10-02', 2601)");

                // The accounting type is sent as the number of the BTM member, with an empty JSON
                // body.
                JObject answer = await Post<JObject>("GetAccountingData1?pAccountingType=" + (int)Infrastructure.Common.Enums.ReportAccountingType.BTM + "&pExportID=2601", new { });
                JToken refund = answer["Payments"].Single(p => (int)p["TransactionID"] == 2641);
                // CustomerId and CustomerGuid are compared as a pair, so both must come from the
                // same mapping.
                Assert.Equal((72L, guest), ((long)refund["CustomerId"], (Guid)refund["CustomerGuid"]));
                JToken expense = answer["Payments"].Single(p => (int)p["TransactionID"] == 2642);
                // The refund expense goes to the venue's account mapping, 71, not to the guest's
                // 72.
                Assert.Equal((71L, venue), ((long)expense["CustomerId"], (Guid)expense["CustomerGuid"]));
            }
            finally
            {
                SdlCache.ActiveVenue = null;
            }
        }

        [Fact]
        public async Task AccountingDataTakesTheAccountsMappingForARefundToAnAccountWithoutAStay()
        {
            SdlCache.ActiveVenue = new SdlVenueInfoModel { VenueID = 1, AccountID = 1 };
            try
            {
                // An EFT refund to an account, with no stay, and the account on a mapping.
                Guid account = Guid.NewGuid();
                await Run("INSERT INTO SdlAccountingExports (AccountingExportID, DateClosed) VALUES (2651, '2026-10-05')");
                await Run("INSERT INTO SdlPaymentTypes (PaymentTypeID, Name, ShowRefund) VALUES (29, 'EFT refund', 1)");
                // Refund 2654 has an AccountID and no ReservationID, and only account 2653 has a
                // mapping.
                await Run("INSERT INTO SdlPastelMappings (MappingID, AccountID, Pastel_InternalID, InternalGUID) VALUES (2652, 2653, 73, '" + account + "')");
                await Run("INSERT INTO SdTransactions (TransactionID, Amount, PaymentTypeID, AccountID, Quantity, DateEffective, DateCreated, BankDate, Pastel_ExportID) VALUES (2654, 30, 29, 2653, 1, '2026-10-04', '2026-10-04', '2026-10-04', 2651)");

                JObject answer = await Post<JObject>("GetAccountingData1?pAccountingType=" + (int)Infrastructure.Common.Enums.ReportAccountingType.BTM + "&pExportID=2651", new { });
                JToken refund = answer["Payments"].Single(p => (int)p["TransactionID"] == 2654);
                // 73 and its GUID come from account 2653's mapping.
                Assert.Equal((73L, account), ((long)refund["CustomerId"], (Guid)refund["CustomerGuid"]));
            }
            finally
            {
                SdlCache.ActiveVenue = null;
            }
        }

        [Fact]
        public async Task AccountingDataExportsTheLongStayTaxAtTheRuleRate()
        {
            SdlCache.ActiveVenue = new SdlVenueInfoModel { VenueID = 1, AccountID = 1, AccountingSystem = Infrastructure.Common.Enums.AccountingSystemType.XERO };
            try
            {
                // The venue's one tax, at 15, its long-stay rule at 8.
                await Run("INSERT INTO SdlAccountingExports (AccountingExportID, DateClosed) VALUES (2701, '2026-10-06')");
                // Deleting every tax leaves no other rule rate in the export; the other tests'
                // taxes are gone from the database afterwards as well.
                await Run("DELETE FROM SdlTaxes");
                await Run("INSERT INTO SdlTaxes (TaxID, Name, Percentage, IsActive, IsDefault, RuleActive, RulePercentage) VALUES (2702, 'VAT 2702', 15, 1, 1, 1, 8)");

                JObject answer = await Post<JObject>("GetAccountingData1?pAccountingType=" + (int)Infrastructure.Common.Enums.ReportAccountingType.BTM + "&pExportID=2701", new { });
                JToken longStay = answer["Taxes"].Single(t => (bool)t["LongStayTaxItem"]);
                // The rule rate 8 becomes the fraction 0.08, and the name joins Standard Long Stay
                // with the rule rate.
                Assert.Equal((0.08, "Standard Long Stay - 8"), ((double)longStay["Percentage"], (string)longStay["Name"]));
            }
            finally
            {
                SdlCache.ActiveVenue = null;
            }
        }

        /// <summary>
        /// Revenue centres count as mapped only when every active one has a GL code: 41 is active,
        /// 42 is not.
        /// </summary>
        [Fact]
        public async Task RevenueCentresAreMappedOnlyWhenEachActiveOneHasAGLCode()
        {
            await Run("INSERT INTO SdlPOSRevenueCentres (POSRevenueID, Name, IsActive) VALUES (41, 'Bar', 1), (42, 'Old bar', 0)");
            Assert.False(await Get<bool>("ValidateRevCentreMapping"));

            // The AnalysisCategory's ID becomes the GL account text and Description its
            // description; 42 is saved with nothing set.
            await SdlGLCode.SaveRevenueCentreCodes(new List<AnalysisCategory> { new AnalysisCategory { ID = 4000, PosRevenueID = 41, Description = "Bar sales" }, new AnalysisCategory { PosRevenueID = 42 } });
            // True because only active centre 41 needs a code.
            Assert.True(await Get<bool>("ValidateRevCentreMapping"));
            SdlGLCodeModel code = (await SdlGLCode.loadall(" WHERE PosRevenueID=41")).Single();
            Assert.Equal("4000", code.GLAccount);
            Assert.Equal("Bar sales", code.GLAccountDescription);

            // Saving 41 again with no ID leaves it without a usable code, so the check fails
            // again.
            await SdlGLCode.SaveRevenueCentreCodes(new List<AnalysisCategory> { new AnalysisCategory { PosRevenueID = 41 } });
            Assert.False(await Get<bool>("ValidateRevCentreMapping"));
        }

        /// <summary>
        /// The lines of the one file in the zip that pRoute answers, past the heading, without
        /// their date.
        /// </summary>
        private static async Task<string[]> exportLines(HttpClient pClient, string pRoute)
        {
            // The route's body is a zip holding exactly one entry; Single fails otherwise.
            using (var zip = new System.IO.Compression.ZipArchive(new System.IO.MemoryStream(await pClient.GetByteArrayAsync(pRoute))))
            using (var reader = new System.IO.StreamReader(zip.Entries.Single().Open()))
            {
                // Lines are split on carriage returns and line feeds with empty entries dropped,
                // so either line ending works; the heading is skipped and each line loses
                // everything up to its first comma, the date field.
                return reader.ReadToEnd().Split(new[] { '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries).Skip(1).Select(l => l.Substring(l.IndexOf(',') + 1)).ToArray();
            }
        }
    }
}

namespace Tests
{
    /// <summary>
    /// The accounting exports' Sage API, at the web services' stand-in.
    /// </summary>
    public class SageAccountingApiTests : ServerTests<WebServicesTests.Services>
    {
        /// <summary>
        /// These tests run on the WebServicesTests fixture, whose SageOne routes are given their
        /// answers before each read.
        /// </summary>
        public SageAccountingApiTests(WebServicesTests.Services pServices) : base(pServices)
        {
        }

        [Fact]
        public async Task AccountCategoriesAreReadFromTheSageApiOfTheSettings()
        {
            // Accounting system 1 with company 4711; the routes below carry the same company ID.
            SdlCache.ActiveVenue = new SdlVenueInfoModel { VenueID = 1, AccountID = 1, AccountingSystem = 1, PastelCompanyID = 4711 };
            try
            {
                // ServiceURL builds the address of the SageOne AccountCategory/Get route; two
                // categories are posted to it before GetAccountCategories reads them.
                string route = Wrapper.CommunicationWrapper.ServiceURL("SageOne", "AccountCategory/Get?apikey=<SAGE_API_KEY>&companyid=4711");
                using (HttpClient client = new HttpClient())
                {
                    (await client.PostAsync(route, new StringContent("{\"Results\":[{\"ID\":12,\"Description\":\"Sales\"},{\"ID\":13,\"Description\":\"Cost of sales\"}]}", Encoding.UTF8, "application/json"))).EnsureSuccessStatusCode();
                }
                // message goes by ref and must still be empty after a successful read.
                string message = "";
                List<AccountingCategory> categories = SdlAccountingExports.GetAccountCategories(ref message);
                Assert.Equal("", message);
                // The two posted categories come back in order, followed by a Bank category with
                // ID -1.
                Assert.Equal(new[] { "12 Sales", "13 Cost of sales", "-1 Bank" }, categories.Select(c => c.ID + " " + c.Description));
            }
            finally
            {
                SdlCache.ActiveVenue = null;
            }
        }

        /// <summary>
        /// Each payment of day end 1501 goes out once as a receipt with its payment type's mapped
        /// bank, and sale 1541 gives none.
        /// </summary>
        [Fact]
        public async Task SalesReconPostsEachPaymentOnceAsAReceiptOfItsBankAndNoSale()
        {
            SdlCache.ActiveVenue = new SdlVenueInfoModel { VenueID = 1, AccountID = 1, AccountingSystem = 1, PastelCompanyID = 4711, PostSummaryTotals = true, PostPaymentsSummary = true };
            try
            {
                // The day's sale, its cash, card and EFT payments, and a card deposit of a stay to come,
                // each payment type on a GL code and a bank of its own.
                await Run("INSERT INTO SdSalesRecon (SalesReconID, SalesReconDate) VALUES (1501, '2026-07-01 23:00')");
                await Run("INSERT INTO SdlGLCodes (GLCodeID, ProductID, GLAccount, GLAccountDescription) VALUES (1511, 1530, '1000', 'Rooms')");
                await Run("INSERT INTO SdlGLCodes (GLCodeID, PaymentTypeID, GLAccount, GLAccountDescription) VALUES (1512, 1, '8400', 'Cash'), (1513, 2, '8410', 'Card'), (1514, 4, '8420', 'EFT')");
                // Payment types 1, 2 and 4 map to banks 91, 92 and 94.
                await Run("INSERT INTO SdlPastelMappings (MappingID, PaymentTypeID, Pastel_InternalID) VALUES (1521, 1, 91), (1522, 2, 92), (1523, 4, 94)");
                await Run("INSERT INTO SdTransactions (TransactionID, Amount, ProductID, SalesReconID, DateEffective, DateCreated) VALUES (1541, 880, 1530, 1501, '2026-07-01', '2026-07-01 10:00')");
                await Run("INSERT INTO SdTransactions (TransactionID, Amount, PaymentTypeID, SalesReconID, DateEffective, DateCreated) VALUES (1542, -500, 1, 1501, '2026-07-01', '2026-07-01 11:00'), (1543, -300, 2, 1501, '2026-07-01', '2026-07-01 12:00'), (1544, -80, 4, 1501, '2026-07-01', '2026-07-01 13:00')");
                // Deposit 1545 of -200 by card, for a stay effective later, in the same day end.
                await Run("INSERT INTO SdTransactions (TransactionID, Amount, PaymentTypeID, ReservationID, SalesReconID, DateEffective, DateCreated) VALUES (1545, -200, 2, 1550, 1501, '2026-07-20', '2026-07-01 14:00')");
                // The SageOne saves are answered before the accounting data is asked for.
                await answerSageSaves();
                JObject answer = await Post<JObject>("GetAccountingData1?pAccountingType=4&pExportID=1501", new { });
                // Order traced: deposit 200 first, flagged IsDeposit, on card bank 92; then cash
                // 500 on 91, card 300 on 92 and EFT 80 on 94. Totals are positive though the
                // payments are stored negative, and every date is the day end's, the deposit's
                // later effective date included.
                Assert.Equal(new[] { "200 True 92 2 2026-07-01", "500 False 91 1 2026-07-01", "300 False 92 2 2026-07-01", "80 False 94 4 2026-07-01" },
                    answer["Payments"].Select(p => (decimal)p["Total"] + " " + p["IsDeposit"] + " " + p["BankAccountId"] + " " + p["PaymentTypeID"] + " " + ((DateTime)p["Date"]).ToString("yyyy-MM-dd")));
            }
            finally
            {
                SdlCache.ActiveVenue = null;
            }
        }

        [Fact]
        public async Task SalesReconPostsItsPaymentsAsReceiptsAndNoExpense()
        {
            SdlCache.ActiveVenue = new SdlVenueInfoModel { VenueID = 1, AccountID = 1, AccountingSystem = 1, PastelCompanyID = 4711, PostSummaryTotals = true, PostPaymentsSummary = true };
            try
            {
                // The day's room sale, its card payment and an expense of type 6 (one that the exports
                // flag as a payment with no payment type), the room product and the card each on a mapping.
                await Run("INSERT INTO SdSalesRecon (SalesReconID, SalesReconDate) VALUES (1601, '2026-08-01 23:00')");
                await Run("INSERT INTO SdlGLCodes (GLCodeID, ProductID, GLAccount, GLAccountDescription) VALUES (1611, 1630, '1000', 'Rooms')");
                // The expense type 6 has a GL code of its own, yet must not become a receipt.
                await Run("INSERT INTO SdlGLCodes (GLCodeID, PaymentTypeID, ExpenseTypeID, GLAccount, GLAccountDescription) VALUES (1612, 3, NULL, '8430', 'Card'), (1613, NULL, 6, '7000', 'Paid out')");
                await Run("INSERT INTO SdlPastelMappings (MappingID, ProductID, PaymentTypeID, Pastel_InternalID) VALUES (1620, 1630, NULL, 90), (1621, NULL, 3, 93)");
                await Run("INSERT INTO SdTransactions (TransactionID, Amount, ProductID, PaymentTypeID, ExpenseTypeID, SalesReconID, DateEffective, DateCreated) VALUES (1641, 880, 1630, NULL, NULL, 1601, '2026-08-01', '2026-08-01 10:00'), (1642, -300, NULL, 3, NULL, 1601, '2026-08-01', '2026-08-01 11:00'), (1643, 50, NULL, NULL, 6, 1601, '2026-08-01', '2026-08-01 12:00')");
                await answerSageSaves();
                JObject answer = await Post<JObject>("GetAccountingData1?pAccountingType=4&pExportID=1601", new { });
                // Only card payment 1642 comes out, as 300 on bank 93; the 880 sale and the 50
                // expense of type 6 give none.
                Assert.Equal(new[] { "300 93 3 [1642]" }, answer["Payments"].Select(p => (decimal)p["Total"] + " " + p["BankAccountId"] + " " + p["PaymentTypeID"] + " " + p["TransactionIDs"]));
            }
            finally
            {
                SdlCache.ActiveVenue = null;
            }
        }

        [Fact]
        public async Task SalesReconExportIsMarkedExportedAndItsSecondExportIsARepost()
        {
            SdlCache.ActiveVenue = new SdlVenueInfoModel { VenueID = 1, AccountID = 1, AccountingSystem = 1, PastelCompanyID = 4711, PostSummaryTotals = true, PostPaymentsSummary = true };
            try
            {
                await Run("INSERT INTO SdSalesRecon (SalesReconID, SalesReconDate) VALUES (1801, '2026-09-01 23:00')");
                // One cash payment of -500 on type 5, mapped to bank 95.
                await Run("INSERT INTO SdlGLCodes (GLCodeID, PaymentTypeID, GLAccount, GLAccountDescription) VALUES (1812, 5, '8450', 'Cash')");
                await Run("INSERT INTO SdlPastelMappings (MappingID, PaymentTypeID, Pastel_InternalID) VALUES (1821, 5, 95)");
                await Run("INSERT INTO SdTransactions (TransactionID, Amount, PaymentTypeID, SalesReconID, DateEffective, DateCreated) VALUES (1842, -500, 5, 1801, '2026-09-01', '2026-09-01 11:00')");
                await answerSageSaves();
                DateTime before = DateTime.Now.AddSeconds(-1);
                // The first export sends the one payment, as 500.
                Assert.Equal(new[] { 500M }, (await Post<JObject>("GetAccountingData1?pAccountingType=4&pExportID=1801", new { }))["Payments"].Select(p => (decimal)p["Total"]));
                // It also stamps DateExported on day end 1801, which is what makes the next call a
                // repost.
                Assert.InRange((DateTime)await Scalar("SELECT DateExported FROM SdSalesRecon WHERE SalesReconID=1801"), before, DateTime.Now);
                // A repost sends the debtors and tax invoices again, and no payments.
                JObject repost = await Post<JObject>("GetAccountingData1?pAccountingType=4&pExportID=1801", new { });
                Assert.NotNull(repost["TaxInvoices"]);
                Assert.Null(repost["Payments"]);
            }
            finally
            {
                SdlCache.ActiveVenue = null;
            }
        }

        /// <summary>
        /// Has the stand-in answer the Sage API's saves with the ID 7.
        /// </summary>
        private static async Task answerSageSaves()
        {
            // Gives four SageOne save routes (receipts, tax invoices, customers and customer
            // categories) the same answer, for company 4711 that the tests' venues use.
            using (HttpClient client = new HttpClient())
            {
                foreach (string save in new[] { "CustomerReceipt/Save", "TaxInvoice/Save", "Customer/Save", "CustomerCategory/Save" })
                {
                    // The route that ServiceURL builds becomes its answers route by putting
                    // _answers before /SageOne/; EnsureSuccessStatusCode throws if an answer is
                    // not taken, so the test stops here rather than later.
                    string route = Wrapper.CommunicationWrapper.ServiceURL("SageOne", save + "?apikey=<SAGE_API_KEY>&companyid=4711");
                    (await client.PostAsync(route.Replace("/SageOne/", "/_answers/SageOne/"), new StringContent("{\"ID\":7}", Encoding.UTF8, "application/json"))).EnsureSuccessStatusCode();
                }
            }
        }
    }
}
