/*
 * Checks the property server's reports against rows each test writes itself. Tables are filled
 * through Insert and the Transaction helper. Each report is then fetched as a ReportModel, either
 * over HTTP or by building the report class directly. Rows flattens it into string cells, which
 * are compared with totals worked out by hand. Most tests use their own IDs and period, so rows
 * left by other tests fall outside their filters. BelraBex.SdlCache.ActiveVenue is shared static
 * state, so it is cleared at construction and restored after it is overridden.
 */
using System.IO;
using ClosedXML.Excel;

namespace Tests
{
    /// <summary>
    /// A report a job: rows made up for it, its endpoint called on the property server, its
    /// figures checked against those rows.
    /// </summary>
    public class ReportTests : ServerTests<DatabaseTests.PropertyServer>
    {
        public ReportTests(DatabaseTests.PropertyServer pFactory) : base(pFactory)
        {
            // The venue (and with it the currency of the figures) is this database's, not one another test class cached.
            BelraBex.SdlCache.ActiveVenue = null;
        }

        /// <summary>
        /// Inserts one SdTransactions row with pDate as both created and effective date, quantity
        /// 1, user 3, and a tax of 15% of the amount rounded to cents: 20 gives 3.00 and 30 gives
        /// 4.50. pMore adds columns, and the tests below rely on its UserID and Quantity taking the
        /// place of these defaults.
        /// </summary>
        private static Task Transaction(int pID, DateTime pDate, decimal pAmount, object pMore = null)
        {
            return InsertWith("SdTransactions", new { TransactionID = pID, DateCreated = pDate, DateEffective = pDate, Amount = pAmount, Tax = Math.Round(pAmount * 0.15m, 2), Quantity = 1, UserID = 3 }, pMore);
        }

        /// <summary>
        /// Fixes the base class's generic Get to ReportModel, the type every report route here
        /// answers.
        /// </summary>
        private Task<ReportModel> Get(string pRoute)
        {
            return Get<ReportModel>(pRoute);
        }

        [Fact]
        public async Task CasualSalesListsTheCashSalesOfThePeriod()
        {
            await Insert("SdlProducts", new { ProductID = 501, Name = "Coffee" });
            await Transaction(50101, new DateTime(2025, 4, 2, 10, 0, 0), 20m, new { IsCashSale = true, ProductID = 501 });
            await Transaction(50102, new DateTime(2025, 4, 3, 11, 0, 0), 30m, new { IsCashSale = true, ProductID = 501 });
            await Transaction(50103, new DateTime(2025, 4, 3, 12, 0, 0), 99m, new { IsCashSale = false, ProductID = 501 });
            await Transaction(50104, new DateTime(2025, 5, 3, 12, 0, 0), 77m, new { IsCashSale = true, ProductID = 501 });
            // Only the two cash sales inside the period count. The non-cash sale and the one a
            // month later drop out, leaving two lines and a total.
            var rows = Rows(await Get("GetCasualSalesReport?pStartDate=2025-04-01&pEndDate=2025-04-30"));
            Assert.Equal(3, rows.Count);
            Assert.Equal("Coffee", rows[0][1]);
            // The total row holds quantity 2, tax 3.00 + 4.50 = 7.50 and amount 20 + 30 = 50.
            Assert.Equal(new[] { "Total", "", "2.00", "7.50", "50.00", "" }, rows[2]);
        }
        [Fact]
        public async Task GratuitiesAreTheGratuityExpensesAndThePaidOnesWhenAsked()
        {
            await Insert("SdlExpenseTypes", new { ExpenseTypeID = 18, Name = "Gratuity" });
            await Transaction(50201, new DateTime(2025, 6, 2), 10m, new { ExpenseTypeID = 18 });
            await Transaction(50202, new DateTime(2025, 6, 3), 15m, new { ExpenseTypeID = 18, TipPaid_TransactionID = 50299 });
            await Transaction(50203, new DateTime(2025, 6, 3), 40m, new { ExpenseTypeID = 5 });
            // With pPaidGratuities=false both type-18 expenses count, 10 + 15 = 25, and the type-5
            // expense of 40 is left out.
            var all = Rows(await Get("GenerateGratuityReport?pStartDate=2025-06-01&pEndDate=2025-06-30&pPaidGratuities=false"));
            Assert.Equal("Gratuity", all[0][1]);
            Assert.Equal("25.00", all.Last()[4]);
            // With pPaidGratuities=true only the expense carrying TipPaid_TransactionID remains,
            // giving one line and a total of 15.
            var paid = Rows(await Get("GenerateGratuityReport?pStartDate=2025-06-01&pEndDate=2025-06-30&pPaidGratuities=true"));
            Assert.Equal(2, paid.Count);
            Assert.Equal("15.00", paid.Last()[4]);
        }

        [Fact]
        public async Task PerDayByProductSumsEachProductsDays()
        {
            await Insert("SdlProducts", new { ProductID = 503, Name = "Bread", IsActive = true });
            await Insert("SdlProducts", new { ProductID = 504, Name = "Old Bread", IsActive = false });
            await Transaction(50301, new DateTime(2025, 7, 1, 8, 0, 0), 5m, new { ProductID = 503 });
            await Transaction(50302, new DateTime(2025, 7, 1, 9, 0, 0), 7m, new { ProductID = 503 });
            await Transaction(50303, new DateTime(2025, 7, 2, 9, 0, 0), 3m, new { ProductID = 503 });
            await Transaction(50304, new DateTime(2025, 7, 2, 9, 0, 0), 100m, new { ProductID = 504 });
            // Product 504 is inactive, so with pIncInActive=false only the active product's two
            // days appear, followed by the total.
            var rows = Rows(await Get("GetPerDayByProductReport?pStartDate=2025-07-01&pEndDate=2025-07-02&pIncInActive=false"));
            // On the first day two sales give 5 + 7 = 12 with tax 0.75 + 1.05 = 1.80. On the
            // second day one sale of 3 carries tax 0.45, and the total is 15.
            Assert.Equal(new[] { "Bread", "01/07/2025", "2.00", "1.80", "12.00" }, rows[0]);
            Assert.Equal(new[] { "Bread", "02/07/2025", "1.00", "0.45", "3.00" }, rows[1]);
            Assert.Equal("15.00", rows[2][4]);
            var withInactive = Rows(await Get("GetPerDayByProductReport?pStartDate=2025-07-01&pEndDate=2025-07-02&pIncInActive=true"));
            // Including the inactive product adds its 100, so the total becomes 115.
            Assert.Equal("115.00", withInactive.Last()[4]);
        }

        [Fact]
        public async Task PostedToAccountsAndToReservationsAreTheUsersPostings()
        {
            await Insert("SdAccounts", new { AccountID = 504, NAME = "Acme" });
            await Transaction(50401, new DateTime(2025, 8, 1), 60m, new { AccountID = 504 });
            await Transaction(50402, new DateTime(2025, 8, 1), 40m, new { AccountID = 504, UserID = 9 });
            await Transaction(50403, new DateTime(2025, 8, 2), 25m, new { ReservationID = 7001 });
            // pUserID=3 keeps only postings by user 3, which is the helper's default. The user-9
            // posting of 40 is dropped, leaving one line of 60 and the total row.
            var accounts = Rows(await Get("GetPostedToAccountsReport?pStartDate=2025-08-01&pEndDate=2025-08-31&pUserID=3"));
            Assert.Equal(2, accounts.Count);
            Assert.Equal("Acme", accounts[0][2]);
            Assert.Equal("60.00", accounts[1][5]);
            // pUserID=-1 takes every user's postings, so the total is 60 + 40 = 100.
            var everyone = Rows(await Get("GetPostedToAccountsReport?pStartDate=2025-08-01&pEndDate=2025-08-31&pUserID=-1"));
            Assert.Equal("100.00", everyone.Last()[5]);
            // The reservation report picks up only the posting with a ReservationID, 25 on
            // reservation 7001.
            var reservations = Rows(await Get("GetPostedToReservationReport?pStartDate=2025-08-01&pEndDate=2025-08-31&pUserID=3"));
            Assert.Equal("7001", reservations[0][2]);
            Assert.Equal("25.00", reservations.Last()[5]);
        }

        [Fact]
        public async Task TransactionLogListsTheAccountsTransactionsInCaptureOrder()
        {
            await Insert("SdAccounts", new { AccountID = 505, NAME = "Log Co" });
            await Transaction(50502, new DateTime(2025, 9, 2), 20m, new { AccountID = 505 });
            await Transaction(50501, new DateTime(2025, 9, 1), -5m, new { AccountID = 505 });
            await Transaction(50503, new DateTime(2025, 9, 1), 99m, new { AccountID = 506 });
            // 50502 is inserted before 50501 but dated a day after it, and 50501 is still listed
            // first. Account 506's 99 is left out, so the total in column 7 is 20 - 5 = 15.
            var rows = Rows(await Get("GetTransactionLogReport?pStartDate=2025-09-01&pEndDate=2025-09-30&pAccountID=505&pActiveUserID=1"));
            Assert.Equal(new[] { "50501", "50502" }, rows.Take(2).Select(r => r[2]));
            Assert.Equal("15.00", rows.Last()[7]);
        }

        [Fact]
        public async Task InHouseAreTheReservationsStayingThatNight()
        {
            await Insert("SdlProducts", new { ProductID = 506, Name = "Room 6" });
            await Insert("SdContacts", new { ContactID = 506, FirstName = "Ann", LastName = "Lee" });
            // Holds the fields both stays share; they are spread into each reservation below so
            // that only ID, dates and balance differ.
            var stay = new { IsActive = true, IsConference = false, NoShow = false, TempStorage = false, ProductID = 506, ContactID = 506, Adults = 2 };
            await Insert("SdReservations", new { ReservationID = 50601, stay.IsActive, stay.IsConference, stay.NoShow, stay.TempStorage, stay.ProductID, stay.ContactID, stay.Adults, DateArrival = new DateTime(2025, 10, 1), DateDepart = new DateTime(2025, 10, 4), BalanceGuest = 300m });
            await Insert("SdReservations", new { ReservationID = 50602, stay.IsActive, stay.IsConference, stay.NoShow, stay.TempStorage, stay.ProductID, stay.ContactID, stay.Adults, DateArrival = new DateTime(2025, 10, 3), DateDepart = new DateTime(2025, 10, 5), BalanceGuest = 50m });
            // On the 2nd only 50601, staying from the 1st to the 4th, is in house. 50602 arrives
            // on the 3rd, so the report holds one stay row and the total.
            var rows = Rows(await Get("GetInhouseReservationsReport?pStartDate=2025-10-02"));
            Assert.Equal(new[] { "50601", "Room 6", "Ann Lee", "01/10/2025", "04/10/2025", "2.00", "300.00" }, rows[0]);
            Assert.Equal(2, rows.Count);
            // On the 3rd both stays are in house, giving two rows plus the total.
            Assert.Equal(3, Rows(await Get("GetInhouseReservationsReport?pStartDate=2025-10-03")).Count);
        }

        [Fact]
        public async Task CashupSummaryTotalsTheCashupsPaymentsByType()
        {
            await Insert("SdlPaymentTypes", new { PaymentTypeID = 1, Name = "Cash" });
            await Insert("SdlPaymentTypes", new { PaymentTypeID = 2, Name = "Card" });
            await Transaction(50701, new DateTime(2025, 11, 1), -30m, new { PaymentTypeID = 1, CashUpNumber = 507 });
            await Transaction(50702, new DateTime(2025, 11, 1), -20m, new { PaymentTypeID = 1, CashUpNumber = 507 });
            await Transaction(50703, new DateTime(2025, 11, 1), -45m, new { PaymentTypeID = 2, CashUpNumber = 507, BankDate = new DateTime(2025, 11, 2) });
            await Transaction(50704, new DateTime(2025, 11, 1), -99m, new { PaymentTypeID = 2, CashUpNumber = 508 });
            // Cash-up 507 holds two cash payments, -30 - 20 = -50, and one card payment of -45.
            // Cash-up 508's -99 is left out, and the last row totals -95.
            var rows = Rows(await Get("GetCashupSummaryReport?pUserID=-1&pCashUpID=507&pExcludeChecked=false&pActiveUserID=1"));
            Assert.Equal(new[] { "Cash", "2.00", "-50.00" }, rows[0]);
            Assert.Equal(new[] { "Card", "1.00", "-45.00" }, rows[1]);
            Assert.Equal("-95.00", rows[2][2]);
            // With pExcludeChecked=true the report shrinks from three rows to two. Of these
            // payments, only the card one carries a BankDate.
            Assert.Equal(2, Rows(await Get("GetCashupSummaryReport?pUserID=-1&pCashUpID=507&pExcludeChecked=true&pActiveUserID=1")).Count);
        }

        [Fact]
        public async Task BookingCashupIsTheTitledReportThatItsBodyBuilds()
        {
            // Its body reads no rows: the report is its title and description (its code makes a System.Drawing font first).
            ReportModel report = await Get("GetBookingCashUpReport?pOutletId=1");
            Assert.Equal("Booking Cashup", report.Header);
            Assert.Equal("This report is a detailed breakdown of the Cashup Report.", report.Description[0]);
            Assert.Equal(4, report.Description.Count);
        }

        [Fact]
        public async Task CashFlowForecastAndProjectionsAreTheArrivingReservations()
        {
            // Holds the flags the three reservations share; the third reservation overrides NoShow
            // with true.
            var stay = new { IsActive = true, NoShow = false, TempStorage = false };
            await Insert("SdReservations", new { ReservationID = 50801, stay.IsActive, stay.NoShow, stay.TempStorage, DateArrival = new DateTime(2027, 2, 10), DateDepart = new DateTime(2027, 2, 12), BalanceGuest = 100m, BalanceCompany = 50m, AccomodationTotal = 400m, RateTotal = 450m });
            await Insert("SdReservations", new { ReservationID = 50802, stay.IsActive, stay.NoShow, stay.TempStorage, DateArrival = new DateTime(2027, 2, 10), DateDepart = new DateTime(2027, 2, 11), BalanceGuest = 20m, BalanceCompany = 0m, AccomodationTotal = 100m, RateTotal = 100m });
            await Insert("SdReservations", new { ReservationID = 50803, stay.IsActive, NoShow = true, stay.TempStorage, DateArrival = new DateTime(2027, 2, 11), DateDepart = new DateTime(2027, 2, 12), BalanceGuest = 999m, BalanceCompany = 0m, AccomodationTotal = 999m, RateTotal = 999m });
            // The two live stays arrive on the same day, so they form one day row and then the
            // total, and the no-show is left out.
            var flow = Rows(await Get("GetCashFlowForecastReport?pStartDate=2027-02-01&pEndDate=2027-02-28"));
            // Guest balance is 100 + 20 = 120 and company balance 50 + 0 = 50, together 170, over
            // 2 reservations.
            Assert.Equal(new[] { "10/02/2027", "2.00", "120.00", "50.00", "170.00" }, flow[0]);
            Assert.Equal(2, flow.Count);
            // The projection starts before the arrivals' month and groups by year and month. It
            // shows 2 stays, accommodation 400 + 100 = 500 and rate 450 + 100 = 550.
            var projected = Rows(await Get("GenerateRevenueProjectionsReport?pStartDate=2027-01-15"));
            Assert.Equal(new[] { "2027", "2", "2.00", "500.00", "550.00" }, projected[0]);
        }
        [Fact]
        public async Task AConvertedReportOpensWithItsRows()
        {
            await Insert("SdlProducts", new { ProductID = 509, Name = "Cake" });
            await Transaction(50901, new DateTime(2025, 12, 2, 10, 0, 0), 12.5m, new { IsCashSale = true, ProductID = 509 });
            ReportModel report = await Get("GetCasualSalesReport?pStartDate=2025-12-01&pEndDate=2025-12-31");
            // The venue that the sheet's first line names, as the server holds it once it has loaded it.
            SdlVenueInfoModel venue = BelraBex.SdlCache.ActiveVenue;
            // Swaps in a known venue so the sheet's first cell can be checked. The finally block
            // puts the cached venue back even if the conversion throws.
            BelraBex.SdlCache.ActiveVenue = new SdlVenueInfoModel { Name = "Test Venue", CurrencySymbol = "R" };
            byte[] bytes;
            try
            {
                // ConvertToExcel returns the workbook as bytes, which ClosedXML reopens from a
                // MemoryStream.
                bytes = TorteBex.ReportConverter.Converter.ConvertToExcel(report);
            }
            finally
            {
                BelraBex.SdlCache.ActiveVenue = venue;
            }
            using (var workbook = new XLWorkbook(new MemoryStream(bytes)))
            {
                var sheet = workbook.Worksheet(1);
                Assert.Equal("Test Venue", sheet.Cell(1, 1).GetString());
                Assert.Equal("Casual Sales", sheet.Cell(3, 1).GetString());
                // The heading row is found by its Product caption rather than a fixed row number.
                // The data row and the Total row follow it directly.
                var heading = sheet.RowsUsed().First(r => r.Cell(2).GetString() == "Product").RowNumber();
                Assert.Equal("Cake", sheet.Cell(heading + 1, 2).GetString());
                // The amount 12.5 is stored in the cell as a number, so Value.GetNumber reads it.
                Assert.Equal(12.5, sheet.Cell(heading + 1, 5).Value.GetNumber());
                Assert.Equal("Total", sheet.Cell(heading + 2, 1).GetString());
                Assert.Equal(12.5, sheet.Cell(heading + 2, 5).Value.GetNumber());
            }
        }
        [Fact]
        public async Task CancelledPercentageCountsTheStaysOverlappingThePeriod()
        {
            // Each tuple is an ID, an active flag and the arrival's offset in days from the first
            // of the month; every stay lasts two nights.
            foreach (var (id, active, arrival) in new[] { (51001, true, 3), (51002, true, 10), (51003, false, 12), (51004, true, 28), (51005, false, 40) })
            {
                await Insert("SdReservations", new { ReservationID = id, IsActive = active, DateArrival = new DateTime(2028, 3, 1).AddDays(arrival), DateDepart = new DateTime(2028, 3, 1).AddDays(arrival + 2) });
            }
            var report = await Get("CancelledPercentageReservationsReport?pStartDate=2028-03-01&pEndDate=2028-03-31");
            Assert.Equal(new[] { "Active", "Cancelled", "Total Reservations", "% Cancelled" }, report.Sections.Single().Columns.Select(c => c.Text));
            // Offsets 3, 10 and 28 are active and 12 is inactive, all overlapping the month, while
            // offset 40 arrives after it. That gives 3 active, 1 cancelled, 4 in all and 1 of 4 =
            // 25%.
            Assert.Equal(new[] { "3", "1", "4", "25" }, Rows(report)[0]);
        }
        [Fact]
        public async Task InHouseGuestBalancesAreTheInHouseStaysThatOweSomething()
        {
            await Insert("GarletorProducts", new { ProductID = 511, Name = "Room 11", Description = "Sea view" });
            // The two stays kept have status 2 and a nonzero balance: 51101 owes 120 + 30 and
            // 51102 holds a credit of 20. 51103 has no balance, and 51104 has status 1.
            await Insert("SdReservations", new { ReservationID = 51101, ReservationStatusID = 2, ProductID = 511, DateArrival = new DateTime(2028, 4, 1), DateDepart = new DateTime(2028, 4, 3), BalanceGuest = 120m, BalanceCompany = 30m });
            await Insert("SdReservations", new { ReservationID = 51102, ReservationStatusID = 2, ProductID = 511, DateArrival = new DateTime(2028, 4, 2), DateDepart = new DateTime(2028, 4, 3), BalanceGuest = -20m, BalanceCompany = 0m });
            await Insert("SdReservations", new { ReservationID = 51103, ReservationStatusID = 2, ProductID = 511, DateArrival = new DateTime(2028, 4, 2), DateDepart = new DateTime(2028, 4, 3), BalanceGuest = 0m, BalanceCompany = 0m });
            await Insert("SdReservations", new { ReservationID = 51104, ReservationStatusID = 1, ProductID = 511, DateArrival = new DateTime(2028, 4, 2), DateDepart = new DateTime(2028, 4, 3), BalanceGuest = 500m, BalanceCompany = 0m });
            // The report takes no parameters, so only rows whose first cell starts with 511 and
            // the Total row are kept for the checks.
            var rows = Rows(await Get("InHouseGuestBalanceReport")).Where(r => r[0] == "Total" || r[0].StartsWith("511")).ToList();
            Assert.Equal(new[] { "51101", "Room 11", "Sea view" }, rows[0].Take(3));
            Assert.Equal("51102", rows[1][0]);
            Assert.Equal(3, rows.Count);
            // The totals are guest 120 - 20 = 100 and company 30 + 0 = 30.
            Assert.Equal(new[] { "100.00", "30.00" }, rows[2].Skip(5));
        }
        [Fact]
        public async Task IncomeByTypeTotalsEachTableTypesTabs()
        {
            var day = new DateTime(2028, 5, 6, 12, 0, 0);
            await Insert("SdPosTabs", new { POSTabID = 512, Name = "Table 1", TableTypeID = 0, Covers = 2, IsDeleted = false, DateCreated = day });
            await Insert("SdPosTabs", new { POSTabID = 513, Name = "Table 2", TableTypeID = 0, Covers = 3, IsDeleted = false, DateCreated = day });
            await Insert("SdPosTabs", new { POSTabID = 514, Name = "Walk-in", TableTypeID = 2, Covers = 1, IsDeleted = false, DateCreated = day });
            // Tax1 is written as text. Table 1 gets a sale of 115 with tax 15 and its payment of
            // -115.
            await Transaction(51201, day, 115m, new { PosTabID = 512, ProductID = 1, Tax1 = "15" });
            await Transaction(51202, day, -115m, new { PosTabID = 512, PaymentTypeID = 1 });
            await Transaction(51301, day, 230m, new { PosTabID = 513, ProductID = 1, Tax1 = "30" });
            await Transaction(51401, day, 46m, new { PosTabID = 514, ProductID = 1, Tax1 = "6" });
            var rows = Rows(await Get("IncomeByTypeReport?pStartDate=2028-05-06&pEndDate=2028-05-06"));
            // Table type 0 falls under the SitDown caption and type 2 under CasualSale, and each
            // tab's line follows its caption.
            int sitDown = rows.FindIndex(r => r[0] == "SitDown");
            // Table 1 shows 2 covers, 115 gross, 115 - 15 = 100 net, and the -115 payment in the
            // last column.
            Assert.Equal(new[] { "Table 1", "", "06/05/2028", "2", "115.00", "100.00", "0.00", "-115.00" }, rows[sitDown + 1]);
            // Both tables total 2 + 3 = 5 covers, 115 + 230 = 345 gross and 100 + 200 = 300 net.
            // Only Table 1 was paid, so payments stay at -115.
            Assert.Equal(new[] { "Totals:", "5", "345.00", "300.00", "0.00", "-115.00" }, rows[sitDown + 3].Skip(2));
            int casual = rows.FindIndex(r => r[0] == "CasualSale");
            // The walk-in tab alone gives 1 cover, 46 gross, 46 - 6 = 40 net and no payment.
            Assert.Equal(new[] { "Totals:", "1", "46.00", "40.00", "0.00", "0.00" }, rows[casual + 2].Skip(2));
        }
        [Fact]
        public async Task RoomTypeHistoryForecastCountsTheRoomsOfEachDay()
        {
            await Insert("SdlProducts", new { ProductID = 515, Name = "Room 15", ProductTypeID = 15 });
            await Insert("SdlProducts", new { ProductID = 516, Name = "Room 16", ProductTypeID = 16 });
            var stay = new { IsActive = true, IsConference = false, NoShow = false, TempStorage = false };
            await Insert("SdReservations", new { ReservationID = 51501, stay.IsActive, stay.IsConference, stay.NoShow, stay.TempStorage, ProductID = 515, Adults = 2, DateArrival = new DateTime(2028, 6, 1), DateDepart = new DateTime(2028, 6, 3) });
            await Insert("SdReservations", new { ReservationID = 51502, stay.IsActive, stay.IsConference, stay.NoShow, stay.TempStorage, ProductID = 515, Adults = 1, DateArrival = new DateTime(2028, 6, 2), DateDepart = new DateTime(2028, 6, 4) });
            await Insert("SdReservations", new { ReservationID = 51503, stay.IsActive, stay.IsConference, stay.NoShow, stay.TempStorage, ProductID = 516, Adults = 4, DateArrival = new DateTime(2028, 6, 2), DateDepart = new DateTime(2028, 6, 4) });
            // The report class is built directly rather than called over HTTP. The argument 15
            // limits it to product type 15, so the type-16 room's stay is left out.
            var rows = Rows(await new TorteBex.Reservations.RoomTypeHistoryForecast().RoomTypeHistoryForecastReport(new DateTime(2028, 6, 1), new DateTime(2028, 6, 3), 15, false, false, false));
            // Day 1 has 51501 alone, 1 room and 2 adults, and it arrives that day. Day 2 adds the
            // arriving 51502, giving 2 rooms and 3 adults. Day 3 keeps only 51502, as 51501
            // departs. The last two figures match each day's arrivals and departures.
            Assert.Equal(new[] { "01/06/2028", "Forecast", "1.00", "2.00", "1.00", "0.00" }, rows[0]);
            Assert.Equal(new[] { "02/06/2028", "Forecast", "2.00", "3.00", "1.00", "0.00" }, rows[1]);
            Assert.Equal(new[] { "03/06/2028", "Forecast", "1.00", "1.00", "0.00", "1.00" }, rows[2]);
            // The Total row sums the days: 1 + 2 + 1 = 4 rooms, 2 + 3 + 1 = 6 adults, 2 arrivals
            // and 1 departure.
            Assert.Equal(new[] { "Total", "", "4.00", "6.00", "2.00", "1.00" }, rows[3]);
        }

        [Fact]
        public async Task TheRunSummaryShowsTheDayEndsFiguresAndTransactions()
        {
            // Sales recon 517 stores its own figures, with a closing balance of 10 + 300 - 200 =
            // 110.
            await Insert("SdSalesRecon", new { SalesReconID = 517, SalesReconDate = new DateTime(2028, 7, 1), OpeningBalance = 10m, TotalSales = 300m, TotalPayments = -200m, TotalExpenses = 0m, DepositAmount = 0m, DebtorAmount = 0m, GuestAmount = 0m, ClosingBalance = 110m });
            await Transaction(51701, new DateTime(2028, 7, 1), 100m, new { ProductID = 1, SalesReconID = 517 });
            await Transaction(51702, new DateTime(2028, 7, 1), 200m, new { ProductID = 2, SalesReconID = 517 });
            await Transaction(51703, new DateTime(2028, 7, 1), -200m, new { PaymentTypeID = 1, SalesReconID = 517 });
            await Transaction(51704, new DateTime(2028, 7, 1), 999m, new { ProductID = 2, SalesReconID = 518 });
            // The report is built through ExportSelected as a DayEnd export of recon 517, without
            // going through the server.
            ReportModel report = new TorteBex.Month_End.ExportSelected(517, Infrastructure.Common.Enums.ReportAccountingType.DayEnd).doExportMonthEnd();
            var rows = Rows(report);
            // Rows 1 and 7 carry the stored summary figures, each label followed by its value.
            Assert.Equal(new[] { "Total Sales", "300.00" }, rows[1].Take(2));
            Assert.Equal(new[] { "Closing Balance", "110.00" }, rows[7].Take(2));
            // Transactions of recon 517 are grouped. The payments group is one line of -200 with
            // helper tax -30. The sales group is two lines, 100 + 200, with tax 15 + 30 = 45.
            // Recon 518's 999 is left out.
            Assert.Equal(new[] { "Payments", "1.00", "-30.00", "-200.00" }, rows[10]);
            Assert.Equal(new[] { "Sales", "2.00", "45.00", "300.00" }, rows[11]);
            // The Total row adds both groups: 3 lines, tax -30 + 45 = 15 and amount -200 + 300 =
            // 100.
            Assert.Equal(new[] { "Total", "3.00", "15.00", "100.00" }, rows[12]);
        }
        [Fact]
        public async Task CashflowSummaryIsTheMonthEndsPaymentsAndRefunds()
        {
            await Insert("SdlMonthEnds", new { MonthEndID = 521, MonthEndDate = new DateTime(2028, 8, 31) });
            await Insert("SdlPaymentTypes", new { PaymentTypeID = 521, Name = "EFT", IsActive = true, ShowRefund = false });
            await Insert("SdlPaymentTypes", new { PaymentTypeID = 522, Name = "Refund", IsActive = true, ShowRefund = true });
            await Transaction(52101, new DateTime(2028, 8, 20), -300m, new { PaymentTypeID = 521, MonthEndID = 521 });
            await Transaction(52102, new DateTime(2028, 9, 5), -200m, new { PaymentTypeID = 521, MonthEndID = 521, ReservationID = 9 });
            await Transaction(52103, new DateTime(2028, 8, 21), 50m, new { PaymentTypeID = 522, MonthEndID = 521 });
            await Transaction(52104, new DateTime(2028, 8, 21), -999m, new { PaymentTypeID = 521, MonthEndID = 522 });
            // Rows whose first cell is empty are dropped, so the four figure rows can be indexed 0
            // to 3.
            var rows = Rows(await Get("GetMonthEndCashflowSummaryReport?pMonthEndID=521")).Where(r => r[0] != "").ToList();
            // Month end 521's payments of type 521 add up to -300 - 200 = -500, and month end
            // 522's -999 is left out.
            Assert.Equal(new[] { "Total payments received", "-500.00" }, rows[0].Take(2));
            // The -200 here is the payment dated after the month-end date and tied to a
            // reservation.
            Assert.Equal(new[] { "Future dated deposits received", "-200.00" }, rows[1].Take(2));
            // The 50 is of payment type 522, whose ShowRefund is true.
            Assert.Equal(new[] { "Refunds paid", "50.00" }, rows[2].Take(2));
            // The last row is -500 + 50 = -450.
            Assert.Equal("-450.00", rows[3][1]);
        }
        [Fact]
        public async Task AuditTrailForInvoicesListsEachInvoicesLinesAndTotal()
        {
            await Insert("SdUsers", new { UserID = 531, FirstName = "Sam", LastName = "Reed" });
            await Insert("SdInvoices", new { InvoiceID = 531, Comments = "Wedding", IsCancelled = false, IssueDate = new DateTime(2028, 9, 10), DateCreated = new DateTime(2028, 9, 10), UserID = 531 });
            await Insert("SdInvoices", new { InvoiceID = 532, Comments = "Cancelled", IsCancelled = true, IssueDate = new DateTime(2028, 9, 10), DateCreated = new DateTime(2028, 9, 10), UserID = 531 });
            // Each tuple is a transaction ID, an invoice, an amount and a comment. The
            // SxInvoiceTransaction row ties each transaction to its invoice.
            foreach (var (id, invoice, amount, comments) in new[] { (53101, 531, 400m, "Hall hire"), (53102, 531, 150.5m, "Flowers"), (53201, 532, 99m, "Gone") })
            {
                await Transaction(id, new DateTime(2028, 9, 10), amount, new { Comments = comments, ProductID = 1 });
                await Insert("SxInvoiceTransaction", new { TransactionID = id, InvoiceID = invoice, Amount = amount, IsCancelled = false });
            }
            // Invoice 532 is cancelled, so the single section belongs to invoice 531.
            var report = await Get("GetTrailForInvoicesReport?pStartDate=2028-09-01&pEndDate=2028-09-30&pByDate=0");
            Assert.Equal("Invoice No. 531", report.Sections.Single().Columns[0].Text);
            var rows = Rows(report);
            // The first row joins the invoice's comments, its date and the issuing user's first
            // and last names.
            Assert.Equal("Wedding - Generated on : 10/09/2028 - By: Sam Reed", rows[0][0]);
            Assert.Equal(new[] { "Hall hire", "400.00" }, rows[1]);
            Assert.Equal(new[] { "Flowers", "150.50" }, rows[2]);
            // The total is 400 + 150.50 = 550.50. The cancelled invoice's line does not appear, so
            // there are four rows.
            Assert.Equal(new[] { "Total", "550.50" }, rows[3]);
            Assert.Equal(4, rows.Count);
        }
        [Fact]
        public async Task PromotionalLossIsTheQuantityTimesThePromotionalValue()
        {
            await Insert("GarletorProducts", new { ProductID = 541, Name = "Soda", Description = "Can" });
            await Insert("GarletorProductTypes", new { ProductTypeID = 541, Name = "Drinks" });
            var day = new DateTime(2028, 10, 5, 12, 0, 0);
            // 54101 carries rate rule 1, quantity 3 and a promotional value of 2.5 written as
            // text, so its loss is 3 × 2.5 = 7.50.
            await Transaction(54101, day, 30m, new { ProductID = 541, CategoryID = 541, POSRateRuleID = 1, Quantity = 3, PromotionalValue = "2.5" });
            // This line has a category rule, the helper's quantity 1 and a value of 5. It adds 5
            // to the grand total but no product row.
            await Transaction(54102, day, 0m, new { PosRuleCategoryID = 541, POSRateRuleID = 1, PromotionalValue = "5" });
            // This sale of the same product has no POSRateRuleID. Only one Soda row appears, so it
            // is not counted.
            await Transaction(54103, day, 30m, new { ProductID = 541, CategoryID = 541, Quantity = 3, PromotionalValue = "2.5" });
            var rows = Rows(await Get("PromotionalLossReport?pStartDate=2028-10-05&pEndDate=2028-10-06&pCategoryID=0&pProductID=0"));
            var product = rows.Single(r => r[1] == "Soda");
            Assert.Equal(new[] { "Can", "Drinks", "", "3", "7.50" }, product.Skip(2));
            Assert.Equal(new[] { "Total:", "7.50" }, rows[rows.IndexOf(product) + 1].Skip(5));
            // The grand total is 7.50 + 5 = 12.50.
            Assert.Equal(new[] { "Grand Totals:", "12.50" }, rows.Last().Skip(5));
        }
        [Fact]
        public async Task CrsTransactionsAreTheChannelReservationsChargesAndPaymentsWhenAsked()
        {
            await Insert("GarletorProducts", new { ProductID = 561, Name = "Double", ProductTypeID = 561 });
            await Insert("GarletorProductTypes", new { ProductTypeID = 561, Name = "Rooms", ProductTypeType = 0 });
            // Only 56101 has a ChannelID, and 56102's charge of 999 appears in none of the rows
            // checked.
            await Insert("SdReservations", new { ReservationID = 56101, ChannelID = 4, CRSFolio = "9001" });
            await Insert("SdReservations", new { ReservationID = 56102, CRSFolio = "9002" });
            var day = new DateTime(2028, 11, 3);
            await Transaction(56101, day, 230m, new { ReservationID = 56101, ProductID = 561, Tax1 = "30", BankDate = day, Comments = "Night 1" });
            await Transaction(56102, day, -230m, new { ReservationID = 56101, PaymentTypeID = 1, CRS_TransactionID = 77, Tax1 = "0", BankDate = day, Comments = "Card" });
            await Transaction(56103, day, 999m, new { ReservationID = 56102, ProductID = 561, Tax1 = "0", BankDate = day, Comments = "Walk-in" });
            // With mPayments=false only the charge appears, showing folio 9001, tax 30 and amount
            // 230, followed by the total.
            var charges = Rows(await Get("CRSTransactionsReport?pStartDate=2028-11-01&pEndDate=2028-11-30&mPayments=false&mExtras=false"));
            Assert.Equal(new[] { "9001", "56101", "Night 1", "30.00", "230.00" }, charges[0].Take(5));
            Assert.Equal(new[] { "Total", "", "", "30.00", "230.00" }, charges[1].Take(5));
            var withPayments = Rows(await Get("CRSTransactionsReport?pStartDate=2028-11-01&pEndDate=2028-11-30&mPayments=true&mExtras=false"));
            // Adding payments brings in the -230, so the total amount is 230 - 230 = 0. The tax,
            // 30 + 0, stays at 30.
            Assert.Equal(new[] { "Total", "", "", "30.00", "0.00" }, withPayments[2].Take(5));
        }
        [Fact]
        public async Task RoomingListIsTheRoomsOccupiedOnTheDate()
        {
            await Insert("SdlProducts", new { ProductID = 571, Name = "Room 71" });
            await Insert("SdContacts", new { ContactID = 571, FirstName = "Kim", LastName = "Ng" });
            // Holds the fields both stays share; they are spread into each reservation below.
            var stay = new { IsActive = true, IsConference = false, NoShow = false, TempStorage = false, ProductID = 571, ContactID = 571 };
            await Insert("SdReservations", new { ReservationID = 57101, stay.IsActive, stay.IsConference, stay.NoShow, stay.TempStorage, stay.ProductID, stay.ContactID, GroupName = "Choir", Adults = 2, Child1 = 1, DateArrival = new DateTime(2029, 1, 10, 14, 0, 0), DateDepart = new DateTime(2029, 1, 12) });
            await Insert("SdReservations", new { ReservationID = 57102, stay.IsActive, stay.IsConference, stay.NoShow, stay.TempStorage, stay.ProductID, stay.ContactID, Adults = 1, DateArrival = new DateTime(2029, 1, 8), DateDepart = new DateTime(2029, 1, 10) });
            // The report class is called directly for the night of the 10th, and default fills its
            // last parameter.
            var rows = Rows(await new TorteBex.FrontDesk.RoomingList().RoomingListReport(new DateTime(2029, 1, 10), false, false, true, false, false, default));
            // 57101 arrives that day, at a time past midnight, and is listed. 57102 departs that
            // day and is not, so there is one room row and a total.
            Assert.Equal(new[] { "Room 71", "57101", "Kim Ng", "Choir" }, rows[0].Take(4));
            // Columns 6 and 7 hold the stay's 2 adults and 1 child.
            Assert.Equal(new[] { "2.00", "1.00" }, rows[0].Skip(6).Take(2));
            Assert.Equal(2, rows.Count);
        }

        [Fact]
        public async Task ManagementByDepartmentIsTheMonthEndsSalesByCategory()
        {
            await Insert("SdlMonthEnds", new { MonthEndID = 581, MonthEndDate = new DateTime(2029, 2, 28) });
            await Insert("SdlProductTypes", new { ProductTypeID = 581, Name = "Bar" });
            await Insert("SdlProducts", new { ProductID = 581, Name = "Beer", ProductTypeID = 581 });
            await Transaction(58101, new DateTime(2029, 2, 3), 115m, new { ProductID = 581, MonthEndID = 581 });
            await Transaction(58102, new DateTime(2029, 2, 4), 230m, new { ProductID = 581, MonthEndID = 581 });
            await Transaction(58103, new DateTime(2029, 3, 4), 999m, new { ProductID = 581, MonthEndID = 582 });
            // The report is built without the server, and GetViewer hands back the ReportModel
            // that Rows reads.
            var report = (await TorteBex.Month_End.ManagementByDepartmentNew.CreateAsync(581, 581, false, false)).GetViewer();
            // Bar shows 2 sales, 115 + 230 = 345 gross, helper tax 17.25 + 34.50 = 51.75 and net
            // 345 - 51.75 = 293.25. Month end 582's 999 is left out.
            Assert.Equal(new[] { "Bar", "2.00", "293.25", "51.75", "345.00" }, Rows(report)[0]);
        }

        [Fact]
        public async Task DebtorsClosingBalanceIsEachAccountsBalanceAtTheDayEnd()
        {
            await Insert("SdAccounts", new { AccountID = 591, NAME = "Debtor Co" });
            await Transaction(59101, new DateTime(2029, 4, 1), 500m, new { AccountID = 591, SalesReconID = 590 });
            await Transaction(59102, new DateTime(2029, 4, 2), -120m, new { AccountID = 591, SalesReconID = 591 });
            await Transaction(59103, new DateTime(2029, 4, 3), -80m, new { AccountID = 591, SalesReconID = 592 });
            // The 380 is 500 - 120: postings of recons 590 and 591 count, while the -80 of recon
            // 592 does not.
            var rows = Rows(await new TorteBex.Debtors.DebtorsClosingBalance().DebtorsClosingBalanceReport(591));
            // The row is picked out by its account ID because the report may list other accounts
            // too.
            Assert.Equal(new[] { "591", "Debtor Co", "380.00" }, rows.Single(r => r[0] == "591"));
        }
        [Fact]
        public async Task MarketingContactsSheetKeepsEachContactsFields()
        {
            // There are two contacts, the second with empty email and mobile, so empty fields can
            // be checked to keep their places.
            string contacts = JsonConvert.SerializeObject(new[]
            {
                new { TitleName = "Ms", FirstName = "Ada", LastName = "Obi", EmailAddress = "ada@example.com", CellNumber = "0821234567", NumberOfVisits = 3 },
                new { TitleName = "Mr", FirstName = "Ben", LastName = "Lu", EmailAddress = "", CellNumber = "", NumberOfVisits = 1 }
            });
            using HttpClient client = mFactory.CreateClient();
            // POSTs the list as JSON to the route under the server's path base.
            HttpResponseMessage answer = await client.PostAsync(WEBAPI.Program.PathBase + "/MarketingContactsGetBytes", new StringContent(contacts, System.Text.Encoding.UTF8, "application/json"));
            string text = await answer.Content.ReadAsStringAsync();
            Assert.True(answer.IsSuccessStatusCode, text);
            // The answer is a JSON string that Json.NET turns into the workbook's bytes.
            using (var workbook = new XLWorkbook(new MemoryStream(JsonConvert.DeserializeObject<byte[]>(text))))
            {
                var sheet = workbook.Worksheet(1);
                // Row 1 is the heading, with Mobile in column 5 for CellNumber.
                Assert.Equal("Mobile", sheet.Cell(1, 5).GetString());
                Assert.Equal(new[] { "Ms", "Ada", "Obi", "ada@example.com", "0821234567" }, Enumerable.Range(1, 5).Select(c => sheet.Cell(2, c).GetString()));
                // The visit count is written as a number, not as text.
                Assert.Equal(3, sheet.Cell(2, 6).Value.GetNumber());
                Assert.Equal("Ben", sheet.Cell(3, 2).GetString());
                // The two contacts fill rows 2 and 3, so row 4 stays empty.
                Assert.True(sheet.Cell(4, 1).IsEmpty());
            }
        }
    }
}
