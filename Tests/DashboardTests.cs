/*
 * Checks the cloud API's dashboard routes end to end against the property server's database. The
 * constructor starts an API host on the property server's database provider and connection string,
 * and replaces its IHttpClientFactory with one whose clients reach the property server's
 * in-process test server. It also writes a session row and caches the venue's server path; Dispose
 * removes the cache entry and the host. Each test seeds rows with its own IDs and month, calls
 * Dashboard (which adds the API key, session token and venue headers), and compares fields, often
 * through Ints. Tests that change cached lookup rows clear the matching SdlCache members so the
 * server reads the tables again.
 */
using Lordalia.Api.Services.Models.Manager;
using Lordalia.Api.Services.Utility;
using Microsoft.AspNetCore.Mvc.Testing;
using Microsoft.AspNetCore.TestHost;
using Newtonsoft.Json.Linq;

namespace Tests
{
    /// <summary>
    /// The dashboard of the cloud API (LordaliaApiHost, DashboardWebserviceBuilder) on the property
    /// server's own Program, both on one database, with rows made up for each test in its own
    /// month (dates written in full, as the SQL Server stand-in keeps them).
    /// </summary>
    public class DashboardTests : IClassFixture<DatabaseTests.PropertyServer>, IDisposable
    {
        /// <summary>
        /// The venue in every request's x-VenueID header, in the session row and in the cache key
        /// url_1601. All three must carry the same number for the API to find both the session and
        /// the server path.
        /// </summary>
        private const int cVenueID = 1601;
        /// <summary>
        /// Built in the constructor and disposed in Dispose. xUnit makes a new instance of the
        /// class for each test, so each test gets its own host over the one shared fixture.
        /// </summary>
        private readonly WebApplicationFactory<Lordalia.Api.Program> mApi;

        /// <summary>
        /// Hands the cloud API's calls to the property server in the test process.
        /// </summary>
        private class PropertyServerClients : IHttpClientFactory
        {
            /// <summary>
            /// The class fixture whose in-memory test server answers every request the API host
            /// sends out.
            /// </summary>
            private readonly DatabaseTests.PropertyServer mServer;

            public PropertyServerClients(DatabaseTests.PropertyServer pServer)
            {
                mServer = pServer;
            }

            /// <summary>
            /// The client name is ignored. Every call gets a new HttpClient on the test server's
            /// handler, so the request is served inside the test process and never goes over the
            /// network.
            /// </summary>
            public HttpClient CreateClient(string pName)
            {
                return new HttpClient(mServer.Server.CreateHandler());
            }
        }

        /// <summary>
        /// The steps run in this order: settings are read from the property server, the API host is
        /// configured and built, the fixture's Use is called, and then the session row and the
        /// cached server path are written. Both therefore exist before any test sends its first
        /// request.
        /// </summary>
        public DashboardTests(DatabaseTests.PropertyServer pServer)
        {
            // The API host is pointed at the same database provider and connection string, so it
            // sees the session row and the rows each test seeds.
            IConfiguration settings = pServer.Services.GetRequiredService<IConfiguration>();
            mApi = new WebApplicationFactory<Lordalia.Api.Program>().WithWebHostBuilder(B =>
            {
                B.UseSetting("Database:Provider", settings["Database:Provider"]);
                B.UseSetting("Database:ConnectionString", settings["Database:ConnectionString"]);
                // ConfigureTestServices runs after the app's own registrations. The last
                // IHttpClientFactory registered is the one resolved, so this one takes the place
                // of the app's.
                B.ConfigureTestServices(S => S.AddSingleton<IHttpClientFactory>(new PropertyServerClients(pServer)));
            });
            // WebApplicationFactory builds its host lazily. Reading Services builds it here in the
            // constructor rather than at the first request.
            _ = mApi.Services;
            pServer.Use();
            // Deleting before inserting keeps a single session row with the token 'dashboard',
            // although every test's constructor runs this again. Wait is used because a
            // constructor cannot await. The row ties user 1 and the venue to the token, with
            // SessionStatus 1, role User and the current time.
            Run("DELETE FROM LoginSessions WHERE SessionToken='dashboard';INSERT INTO LoginSessions (SessionToken,SessionLordaliaUserID,SessionLordaliaVenueID,Role,SessionStatus,SessionDateTime) VALUES ('dashboard',1," + cVenueID + ",'User',1,GETDATE())").Wait();
            // The cache entry keyed "url_" plus the venue ID holds the server path the API uses
            // for this venue. MemoryCacher is shared by the whole process, so Dispose deletes the
            // entry again.
            MemoryCacher.Add("url_" + cVenueID, new DatabaseConfigManager { ApiPath = "http://localhost/LordaliaServer/Web/" });
        }

        public void Dispose()
        {
            // Undoes the constructor's cache entry, then disposes the host built for this test.
            MemoryCacher.Delete("url_" + cVenueID);
            mApi.Dispose();
        }

        /// <summary>
        /// The answer of the cloud API's Dashboard/pRoute for the venue's session (a string as text).
        /// </summary>
        private async Task<JToken> Dashboard(string pRoute, string pBody = null)
        {
            // With no body the request is a GET; with one it is a POST whose body is sent as UTF-8
            // JSON.
            HttpRequestMessage request = new HttpRequestMessage(pBody == null ? HttpMethod.Get : HttpMethod.Post, "/Dashboard/" + pRoute);
            if (pBody != null) request.Content = new StringContent(pBody, System.Text.Encoding.UTF8, "application/json");
            // The API key is read from the API host's own configuration, so the header always
            // matches the value that host holds.
            request.Headers.Add("x-api-key", mApi.Services.GetRequiredService<IConfiguration>()["MySettings:ApiKey"]);
            request.Headers.Add("x-session-token", "dashboard");
            request.Headers.Add("x-VenueID", cVenueID.ToString());
            HttpResponseMessage response = await mApi.CreateClient().SendAsync(request);
            string text = await response.Content.ReadAsStringAsync();
            // A failing status fails the test, with the response body as the assertion message.
            Assert.True(response.IsSuccessStatusCode, text);
            // A text/plain answer, such as the currency symbol, is wrapped as a JValue string so
            // callers can cast it. Any other answer is parsed as JSON, so a body of true or false
            // casts to bool.
            return response.Content.Headers.ContentType?.MediaType == "text/plain" ? new JValue(text) : JToken.Parse(text);
        }

        /// <summary>
        /// Projects the named field of each element to an int, in the order the API returned the
        /// elements. An element without the field fails the cast, which fails the test.
        /// </summary>
        private static int[] Ints(System.Collections.Generic.IEnumerable<JToken> pList, string pName)
        {
            return pList.Select(T => (int)T[pName]).ToArray();
        }

        [Fact]
        public async Task ArrivalsDeparturesOccupancyAndStatsOfTheRooms()
        {
            // Two rooms; a confirmed stay in room A from the 1st, an in-house one in room B from
            // the 2nd, a cancelled one, and a provisional one in a third room of a ghost type.
            await Run("INSERT INTO SdlProductTypes (ProductTypeID,Name,ProductTypeType,IsActive,IsGhostRoom) VALUES (1601,'Double',0,1,0),(1602,'Ghost',0,1,1);" +
                "INSERT INTO SdlProducts (ProductID,Name,ProductTypeID,IsActive) VALUES (1601,'A',1601,1),(1602,'B',1601,1),(1603,'G',1602,1);" +
                "INSERT INTO SdReservations (ReservationID,ProductID,DateArrival,DateDepart,ReservationStatusID) VALUES " +
                "(1601,1601,'2026-01-01 14:00','2026-01-03 10:00',1),(1602,1602,'2026-01-02 00:00:00.000','2026-01-03 00:00:00.000',2),(1603,1602,'2026-01-01 00:00:00.000','2026-01-02 00:00:00.000',5),(1604,1603,'2026-01-02 00:00:00.000','2026-01-04 00:00:00.000',0);" +
                "INSERT INTO SdTransactions (TransactionID,ReservationID,Amount,ProductTypeType,DateEffective) VALUES (1601,1601,900,0,'2026-01-01 00:00:00.000'),(1602,1602,600,0,'2026-01-02 00:00:00.000')");

            // Reservation 1601 arrives on the 1st, and 1602 and the provisional 1604 arrive on the
            // 2nd, giving 1, 2, 0; the cancelled 1603 adds no arrival on the 1st. For departures,
            // 1601 and 1602 both leave on the 3rd, giving 0, 0, 2. 1603 leaves on the 2nd but is
            // cancelled, and 1604 leaves after the range.
            JToken days = await Dashboard("GetArrivalsDeparturesSummary?pStartDate=2026-01-01&pEndDate=2026-01-03");
            Assert.Equal(new[] { 1, 2, 0 }, Ints(days, "arrivals"));
            Assert.Equal(new[] { 0, 0, 2 }, Ints(days, "departures"));

            // The ghost room is no room and a provisional stay sells none.
            JToken occupancy = await Dashboard("GetOccupancyAnalysis?pStartDate=2026-01-01&pEndDate=2026-01-03");
            // Only rooms A and B count. The 1st has 1601 in A (1 sold, 50 percent). The 2nd has
            // 1601 in A and 1602 in B (2 sold, 100 percent). On the 3rd both have left (0 sold, 0
            // percent).
            Assert.Equal(new[] { 1, 2, 0 }, Ints(occupancy, "roomsSold"));
            Assert.Equal(new[] { 50m, 100m, 0m }, occupancy.Select(T => (decimal)T["occupancy"]));

            // Over the 1st and 2nd, 3 room nights are sold out of 2 rooms times 2 days, so
            // occupancy is 3 / 4 = 75. The two accommodation charges give 900 + 600 = 1500, so ADR
            // is 1500 / 3 = 500 and revPAR is 1500 / 4 = 375. inHouse is also expected to be 3.
            JToken stats = await Dashboard("GetDashboardStats?pDayEndID=0&pStartDate=2026-01-01&pEndDate=2026-01-02&pIsGeneral=false");
            Assert.Equal(3, (int)stats["inHouse"]);
            Assert.Equal(75m, (decimal)stats["occupancy"]);
            Assert.Equal(500m, (decimal)stats["adr"]);
            Assert.Equal(375m, (decimal)stats["revPAR"]);
        }

        [Fact]
        public async Task IncomeStockAndCashFlowOfARangeOrADayEnd()
        {
            // Accommodation 1000, two drinks of 100 that cost 30 each, a cancelled charge, cash and
            // card payments, one of them in day end 1602, and a deposit in cash.
            await Run("INSERT INTO SdlProducts (ProductID,Name,StockItem) VALUES (1610,'Wine',1);" +
                "INSERT INTO SdlPaymentTypes (PaymentTypeID,Name) VALUES (1601,'Cash'),(1602,'Card');" +
                "INSERT INTO SdTransactions (TransactionID,ProductID,ProductTypeType,PaymentTypeID,Amount,CostPrice,Quantity,DateEffective,SalesReconID,Cancel_TransactionID,IsDeposit) VALUES " +
                "(1610,NULL,0,NULL,1000,NULL,NULL,'2026-02-01 00:00:00.000',1601,NULL,0),(1611,1610,1,NULL,200,30,2,'2026-02-02 00:00:00.000',1602,NULL,0),(1612,1610,1,NULL,500,30,5,'2026-02-02 00:00:00.000',1602,1,0)," +
                "(1613,NULL,NULL,1601,-700,NULL,NULL,'2026-02-01 00:00:00.000',1601,NULL,0),(1614,NULL,NULL,1602,-400,NULL,NULL,'2026-02-02 00:00:00.000',1602,NULL,0),(1615,NULL,NULL,1601,-50,NULL,NULL,'2026-02-02 00:00:00.000',1602,NULL,0)," +
                "(1616,NULL,NULL,1601,-90,NULL,NULL,'2026-03-01 00:00:00.000',NULL,NULL,0)");

            // Accommodation income is 1610's 1000 (ProductTypeType 0) and other income is 1611's
            // 200. The cancelled 1612 and the payments, which carry no ProductTypeType, are not
            // counted, so the total is 1200.
            JToken income = await Dashboard("GetIncomeAnalysis?pDayEndID=0&pStartDate=2026-02-01&pEndDate=2026-02-02");
            Assert.Equal((1000m, 200m, 1200m), ((decimal)income["accommodationIncome"], (decimal)income["otherIncome"], (decimal)income["totalIncome"]));
            // With day end 1602 only its own rows count, which leaves 1611's 200. 1610 belongs to
            // day end 1601, and 1612 is cancelled.
            Assert.Equal(200m, (decimal)(await Dashboard("GetIncomeAnalysis?pDayEndID=1602&pStartDate=2026-02-01&pEndDate=2026-02-02"))["totalIncome"]);

            // Sales are 1611's 200. Cost of sales is its quantity 2 times cost 30 = 60, so gross
            // profit is 200 - 60 = 140. The cancelled 1612 (5 at 30) adds nothing.
            JToken stock = await Dashboard("GetIncomeAnalysisStock?pDayEndID=0&pStartDate=2026-02-01&pEndDate=2026-02-28");
            Assert.Equal((200m, 60m, 140m), ((decimal)stock["sales"], (decimal)stock["costOfSales"], (decimal)stock["grossProfit"]));

            // Payments are summed by type and shown positive: Cash is 700 + 50 = 750 and Card is
            // 400, in that order. 1616, dated 1 March, lies outside February.
            JToken cash = await Dashboard("GetCashFlowSummary?pDayEndID=0&pStartDate=2026-02-01&pEndDate=2026-02-28");
            Assert.Equal(new[] { "Cash", "Card" }, cash.Select(T => (string)T["name"]));
            Assert.Equal(new[] { 750m, 400m }, cash.Select(T => (decimal)T["amount"]));
            // Day end 1602 with Cash leaves only 1615, because 1613 belongs to day end 1601 and
            // 1614 is a card payment.
            JToken dayEnd = await Dashboard("GetCashFlowDetails?pDayEndID=1602&pPaymentTypeID=1601&pStartDate=2026-02-01&pEndDate=2026-02-28");
            Assert.Equal(new[] { 1615 }, Ints(dayEnd, "transactionID"));
        }

        [Fact]
        public async Task BookingAnalysisItsReservationsAndProjectedNights()
        {
            // Two reservations of the type Leisure (one of three nights over a month's end), one of
            // Business and a cancelled one.
            await Run("INSERT INTO SdlReservationTypes (ReservationTypeID,Description) VALUES (1601,'Leisure'),(1602,'Business');" +
                "INSERT INTO SdReservations (ReservationID,ReservationTypeID,DateArrival,DateDepart,ReservationStatusID,RateTotal,DateCreated) VALUES " +
                "(1620,1601,'2026-03-30 00:00:00.000','2026-04-02 00:00:00.000',1,300,'2026-03-01 00:00:00.000'),(1621,1601,'2026-03-05 00:00:00.000','2026-03-06 00:00:00.000',2,120,'2026-03-01 00:00:00.000')," +
                "(1622,1602,'2026-03-10 00:00:00.000','2026-03-12 00:00:00.000',1,400,'2026-03-02 00:00:00.000'),(1623,1602,'2026-03-10 00:00:00.000','2026-03-12 00:00:00.000',5,999,'2026-03-02 00:00:00.000')");

            // Leisure has 1620 and 1621. All three of 1620's nights count, two of them in April,
            // so its room nights are 3 + 1 = 4. Business has 1622's two nights. The cancelled 1623
            // is left out of both counts.
            JToken analysis = await Dashboard("GetBookingAnalysis?pTypeID=0&pStartDate=2026-03-01&pEndDate=2026-03-31");
            Assert.Equal(new[] { "Leisure", "Business" }, analysis.Select(T => (string)T["name"]));
            Assert.Equal(new[] { 2, 1 }, Ints(analysis, "bookings"));
            Assert.Equal(new[] { 4, 2 }, Ints(analysis, "roomNights"));
            // The folios are sorted before the comparison, so the order the API lists them in does
            // not matter.
            Assert.Equal(new[] { 1620, 1621 }, Ints(await Dashboard("GetReservationDetails?pStartDate=2026-03-01&pEndDate=2026-03-31&pTypeID=0&pID=1601"), "folio").OrderBy(F => F));
            // Two reservations were created on each of the 1st and the 2nd, and two are of each
            // type. Either way the expected 2 and 2 include the cancelled 1623.
            Assert.Equal(new[] { 2, 2 }, Ints(await Dashboard("GetBookingAnalysisCount?pStartDate=2026-03-01&pEndDate=2026-03-02"), "count"));

            // By month: the Leisure stay has two nights in March at 100 and one in April.
            JToken projected = await Dashboard("GetProjectedTypes?pTypeID=0&pStartDate=2026-03-01&pEndDate=2026-04-30&pPeriodTypeID=2");
            // The three rows fit this split: March Leisure has 1620's two March nights plus 1621's
            // one (3 nights, 2 x 100 + 120 = 320). March Business is 1622 (2 nights, 400). April
            // Leisure is 1620's last night (1 night, 100). 1620's rate of 300 over its 3 nights
            // makes 100 a night.
            Assert.Equal(new[] { 3, 2, 1 }, Ints(projected, "roomNights"));
            Assert.Equal(new[] { 320m, 400m, 100m }, projected.Select(T => (decimal)T["amount"]));
        }

        [Fact]
        public async Task ListsOfTheManagementAlerts()
        {
            // A provisional arrival, an active out with a balance of 150 whose accommodation is
            // charged, a confirmed stay with none, a stock item without cost sold, a stock take
            // not completed, a rate that ends and a day end.
            await Run("INSERT INTO SdReservations (ReservationID,DateArrival,DateDepart,ReservationStatusID) VALUES (1630,'2026-05-02 00:00:00.000','2026-05-03 00:00:00.000',0),(1631,'2026-05-01 00:00:00.000','2026-05-02 00:00:00.000',4),(1632,'2026-05-03 00:00:00.000','2026-05-04 00:00:00.000',1);" +
                "INSERT INTO SdTransactions (TransactionID,ReservationID,ProductID,ProductTypeType,Amount,DateEffective) VALUES (1630,1631,NULL,0,250,'2026-05-01 00:00:00.000'),(1631,1631,NULL,NULL,-100,'2026-05-01 00:00:00.000'),(1632,NULL,1630,1,30,'2026-05-02 00:00:00.000');" +
                "INSERT INTO SdlProducts (ProductID,Name,StockItem,IsActive,CostPrice) VALUES (1630,'Beer',1,1,0),(1631,'Cider',1,1,5);" +
                "INSERT INTO SdlStockSchedule (ScheduleID,StorageAreaID,ScheduledDateTime,IsActive,IsCompleted) VALUES (1630,1,'2026-05-02 00:00:00.000',1,0),(1631,1,'2026-05-02 00:00:00.000',1,1),(1632,1,'2026-06-02 00:00:00.000',1,0);" +
                "INSERT INTO SdlRateNames (RateNameID,Name,IsActive,LastDate) VALUES (1630,'Winter',1,'2026-05-04 00:00:00.000'),(1631,'Summer',1,'2026-12-31 00:00:00.000');" +
                "INSERT INTO SdSalesRecon (SalesReconID,SalesReconDate) VALUES (1630,'2026-05-01 00:00:00.000'),(1631,'2026-05-02 00:00:00.000')");

            // Only 1630 has status 0 in May; 1631 is active out and 1632 is confirmed.
            Assert.Equal(new[] { 1630 }, Ints(await Dashboard("GetUnprocessedProvisionalConfirmed?pStartDate=2026-05-01&pEndDate=2026-05-31&pReservationStatus=0"), "folio"));
            JToken activeOut = await Dashboard("GetActiveOutReservations?pStartDate=2026-05-01&pEndDate=2026-05-31");
            // 1631 is charged 250 and pays 100, so its balance is 250 - 100 = 150.
            Assert.Equal((1631, 150m), ((int)activeOut[0]["folio"], (decimal)activeOut[0]["amount"]));
            // 1632 is confirmed and has no charges. The provisional 1630, which is not charged
            // either, is not listed.
            Assert.Equal(new[] { 1632 }, Ints(await Dashboard("GetZeroAccomBalanceReservations?pStartDate=2026-05-01&pEndDate=2026-05-31"), "folio"));
            // Beer has a cost price of 0 and is sold on 2 May in transaction 1632. Cider has a
            // cost of 5 and stays off the list.
            Assert.Equal(new[] { 1630 }, Ints(await Dashboard("GetProductsNoCostPrice?pStartDate=2026-05-01"), "productID"));
            // Of the schedules, 1631 is completed and 1632 falls in June, after pDate, so only
            // 1630 is open on 31 May.
            Assert.Equal(new[] { 1630 }, Ints(await Dashboard("GetIncompleteStockTakes?pDate=2026-05-31"), "scheduleID"));
            // Winter's last date, 4 May, is on or before 31 May; Summer runs to the end of
            // December.
            Assert.Equal(new[] { 1630 }, Ints(await Dashboard("GetExpiryRates?pDate=2026-05-31"), "rateNameID"));
            // Day ends are expected newest first, 1631 (2 May) before 1630 (1 May); Take(2)
            // ignores any others.
            Assert.Equal(new[] { 1631, 1630 }, Ints(await Dashboard("GetDashboardDayEnds"), "dayEndID").Take(2));
        }

        [Fact]
        public async Task ReservationsByStatusUninvoicedRevenueDepositsAndAlertsOfAMonth()
        {
            // In August 2031: an active out stay (charged 500, a deposit of 200 in day end 1650),
            // an in-house one (300 invoiced, wine of 50 not), a checked-out one (100), a provisional
            // and a confirmed one with nothing charged; an account's payment of 1000 of which 600
            // is allocated and one of 300 allocated in full.
            await Run("DELETE FROM SdlReservationStatuses WHERE ReservationStatusID IN (0,1,2,3,4);INSERT INTO SdlReservationStatuses (ReservationStatusID,Description) VALUES (0,'Provisional'),(1,'Confirmed'),(2,'In house'),(3,'Checked out'),(4,'Active out');" +
                "INSERT INTO SdlProductTypes (ProductTypeID,Name,ProductTypeType,IsActive,IsGhostRoom) VALUES (1650,'Suite',0,1,0),(1651,'Bar',1,1,0);" +
                "INSERT INTO SdlProducts (ProductID,Name,ProductTypeID,IsActive,StockItem,CostPrice) VALUES (1650,'S1',1650,1,0,0),(1651,'S2',1650,1,0,0),(1655,'Wine',1651,1,1,0);" +
                "INSERT INTO SdContacts (ContactID,FirstName,LastName) VALUES (1650,'Ann','Lee');INSERT INTO SdAccounts (AccountID,Name) VALUES (1650,'Acme');INSERT INTO SdlPaymentTypes (PaymentTypeID,Name) VALUES (1650,'EFT');" +
                "INSERT INTO SdSalesRecon (SalesReconID,SalesReconDate) VALUES (1650,'2031-08-01 00:00:00.000'),(1651,'2031-08-02 00:00:00.000');" +
                "INSERT INTO SdReservations (ReservationID,ContactID,ProductID,ReservationTypeID,DateArrival,DateDepart,ReservationStatusID,RateTotal) VALUES " +
                "(1650,1650,1650,1650,'2031-08-01 00:00:00.000','2031-08-03 00:00:00.000',4,500),(1651,1650,1651,1650,'2031-08-02 00:00:00.000','2031-08-05 00:00:00.000',2,350),(1652,1650,1650,1651,'2031-08-03 00:00:00.000','2031-08-04 00:00:00.000',3,100)," +
                "(1653,1650,1651,1650,'2031-08-10 00:00:00.000','2031-08-11 00:00:00.000',0,80),(1654,1650,1651,1651,'2031-08-20 00:00:00.000','2031-08-21 00:00:00.000',1,0);" +
                "INSERT INTO SdTransactions (TransactionID,ReservationID,ProductID,ProductTypeType,PaymentTypeID,AccountID,Amount,Tax1,DateEffective,DateCreated,SalesReconID,Cancel_TransactionID,IsDeposit) VALUES " +
                "(1650,1650,1650,0,NULL,NULL,500,65,'2031-08-01 00:00:00.000',NULL,1650,NULL,0),(1651,1650,NULL,NULL,1650,NULL,-200,NULL,'2031-08-01 00:00:00.000',NULL,1650,NULL,1)," +
                "(1652,1651,1651,0,NULL,NULL,300,0,'2031-08-02 00:00:00.000',NULL,1651,NULL,0),(1653,1651,1655,1,NULL,NULL,50,0,'2031-08-02 00:00:00.000',NULL,1651,NULL,0),(1654,1652,1650,0,NULL,NULL,100,0,'2031-08-03 00:00:00.000',NULL,1651,NULL,0)," +
                "(1655,NULL,NULL,NULL,1650,1650,-1000,NULL,'2031-08-05 00:00:00.000','2031-08-05 00:00:00.000',NULL,NULL,0),(1656,NULL,NULL,NULL,1650,1650,-300,NULL,'2031-08-05 00:00:00.000','2031-08-05 00:00:00.000',NULL,NULL,0)," +
                "(1657,1652,1655,1,NULL,NULL,999,0,'2031-08-03 00:00:00.000',NULL,1651,1,0);" +
                "INSERT INTO SxInvoiceTransaction (TransactionID,Amount,IsCancelled,IsAllocated) VALUES (1652,300,0,0),(1655,-600,0,1),(1656,-300,0,1)");
            // The status rows were replaced above, so the cached statuses and the cached venue are
            // cleared for the server to read them again.
            SdlCache.ReservationStatuses = null;
            SdlCache.ActiveVenue = null;

            // One reservation of each status falls in August, listed by status ID: 1653
            // provisional, 1654 confirmed, 1651 in house, 1652 checked out and 1650 active out.
            JToken all = await Dashboard("GetAllReservations?pStartDate=2031-08-01&pEndDate=2031-08-31");
            Assert.Equal(new[] { "Provisional", "Confirmed", "In house", "Checked out", "Active out" }, all.Select(T => (string)T["reservationStatus"]));
            Assert.Equal(new[] { 1, 1, 1, 1, 1 }, Ints(all, "count"));
            // Reservation type 1650 covers 1653 (status 0, rate 80), 1651 (status 2, rate 350) and
            // 1650 (status 4, rate 500), listed by status. 1652 and 1654 are of type 1651.
            JToken breakdown = await Dashboard("GetReservationsBreakdownData?pResType=1650&pStartDate=2031-08-01&pEndDate=2031-08-31");
            Assert.Equal(new[] { 0, 2, 4 }, Ints(breakdown, "reservationStatusID"));
            Assert.Equal(new[] { 80m, 350m, 500m }, breakdown.Select(T => (decimal)T["amount"]));

            // What is not invoiced: of an active out, in-house or checked-out stay its balance.
            JToken uninvoiced = await Dashboard("GetUnInvoicedCheckedOutResers?pStartDate=2031-09-01&pInclActiveOut=true&pInclInHouse=true&pInclCheckedOut=true");
            // Other tests' reservations may also be uninvoiced, so only folios 1650 to 1659 are
            // compared.
            JToken[] ours = uninvoiced.Where(T => (int)T["folio"] >= 1650 && (int)T["folio"] < 1660).ToArray();
            // These are balances not on an invoice. 1650 is charged 500 and pays a deposit of 200,
            // leaving 300. Of 1651, the room's 300 is invoiced and the wine's 50 is not. 1652 has
            // 100, because its 999 is cancelled.
            Assert.Equal(new[] { 1650, 1651, 1652 }, Ints(ours, "folio"));
            Assert.Equal(new[] { 300m, 50m, 100m }, ours.Select(T => (decimal)T["amount"]));
            // The guest name is built from contact 1650's first and last names.
            Assert.Equal("Ann Lee", (string)ours[0]["guestName"]);
            // With only active-out stays asked for, 1651 (in house) and 1652 (checked out) drop
            // out.
            Assert.Equal(new[] { 1650 }, Ints((await Dashboard("GetUnInvoicedCheckedOutResers?pStartDate=2031-09-01&pInclActiveOut=true&pInclInHouse=false&pInclCheckedOut=false")).Where(T => (int)T["folio"] >= 1650 && (int)T["folio"] < 1660), "folio"));

            // Accommodation is 500 + 300 + 100 = 900 and the bar is 50. The cancelled 999 and the
            // payments are not revenue, so the total is 950.
            JToken revenue = await Dashboard("GetRevenueSummary?pProductTypeID=0&pIncludeCommission=false&pStartDate=2031-08-01&pEndDate=2031-08-31");
            Assert.Equal(new[] { 900m, 50m }, revenue["items"].Select(T => (decimal)T["amount"]));
            Assert.Equal(950m, (decimal)revenue["total"]);
            // Product type 1651 alone gives the wine's 50. No commission rows exist, so including
            // commission changes nothing.
            Assert.Equal(50m, (decimal)(await Dashboard("GetRevenueSummary?pProductTypeID=1651&pIncludeCommission=true&pStartDate=2031-08-01&pEndDate=2031-08-31"))["total"]);
            // Product type 1650 is sent in the body and summed net of tax: 900 less 1650's tax of
            // 65 is 835.
            Assert.Equal(835m, (decimal)(await Dashboard("GetRevenueSummaryData?pGross=false&pStartDate=2031-08-01&pEndDate=2031-08-31", "[1650]"))["total"]);

            // The day end picks the rows, not the dates, which lie in January. Day end 1650 holds
            // 1651's EFT deposit of 200, shown positive.
            JToken deposits = await Dashboard("GetDepositAnalysis?pDayEndID=1650&pStartDate=2031-01-01&pEndDate=2031-01-01");
            Assert.Equal(("EFT", 200m), ((string)deposits.Single()["name"], (decimal)deposits.Single()["amount"]));
            // Day end 1651 holds charges but no deposit.
            Assert.Empty(await Dashboard("GetDepositAnalysis?pDayEndID=1651&pStartDate=2031-08-01&pEndDate=2031-08-31"));

            // Day end 1651 is of the 2nd: one arrival, two rooms sold, its accommodation 400.
            JToken stats = await Dashboard("GetDashboardStats?pDayEndID=1651&pStartDate=2031-01-01&pEndDate=2031-01-31&pIsGeneral=false");
            Assert.Equal((1, 0, 2), ((int)stats["arrivals"], (int)stats["departures"], (int)stats["inHouse"]));
            Assert.Equal((400m, 200m), ((decimal)stats["revenue"], (decimal)stats["adr"]));

            // 1655 pays 1000, of which 600 is allocated, leaving -1000 + 600 = -400. 1656's 300 is
            // allocated in full and is not listed.
            JToken unallocated = (await Dashboard("GetUnAllocatedPaymentsExpenses?pStartDate=2031-08-01")).Single();
            Assert.Equal((1655, "Acme", -400m), ((int)unallocated["transactionID"], (string)unallocated["companyName"], (decimal)unallocated["unallocatedAmount"]));

            // For August the five counts are: 1650 active out, 1653 provisional, 1654 confirmed
            // with nothing charged, the wine without a cost price, and 1655 unallocated.
            JToken alerts = await Dashboard("GetManagementAlerts?pStartDate=2031-08-01&pEndDate=2031-08-31");
            Assert.Equal(new[] { 1, 1, 1, 1, 1 }, new[] { "activeOutReservations", "unprocessedProvisional", "zeroAccomBalanceReservations", "productsNoCostPrice", "unAllocatedPaymentsExpenses" }.Select(N => (int)alerts[N]));
            // Stock takes and expiring rates come from rows this test does not make. Their alert
            // counts are therefore compared with the lengths of their own lists.
            Assert.Equal((await Dashboard("GetIncompleteStockTakes?pDate=2031-08-31")).Count(), (int)alerts["incompleteStockTakes"]);
            Assert.Equal((await Dashboard("GetExpiryRates?pDate=2031-08-31")).Count(), (int)alerts["expiryRates"]);
        }

        [Fact]
        public async Task TheVenuesCurrencyRoomTypesSuperUsersAndDashboardItems()
        {
            // A venue in euros; an active and an inactive room type and a bar; user 1660 holds
            // every right there is, user 1661 one of them; two dashboard items.
            await Run("DELETE FROM SdVenues;INSERT INTO SdVenues (VenueID,Name,CurrencyNumber) VALUES (1660,'Dune Lodge',978);" +
                "INSERT INTO SdlProductTypes (ProductTypeID,Name,ProductTypeType,IsActive) VALUES (1660,'Loft',0,1),(1661,'Old wing',0,0),(1662,'Spa',1,1);" +
                "INSERT INTO SdUsers (UserID,FirstName,LastName,Username) VALUES (1660,'Zoe','Admin','zoe'),(1661,'Zak','Clerk','zak');" +
                "INSERT INTO SdlAppSecurities (AppSecurityID,Name) VALUES (1660,'Day end'),(1661,'Rates');" +
                "INSERT INTO SxUserAppSecurity (UserID,AppSecurityID) SELECT 1660,AppSecurityID FROM SdlAppSecurities;INSERT INTO SxUserAppSecurity (UserID,AppSecurityID) VALUES (1661,1660);" +
                "INSERT INTO SdlDashboardItems (DashboardItemID,Name,IsActive) VALUES (1660,'Arrivals',1),(1661,'Cash flow',0)");
            // Both caches are cleared so the new venue and users are read from the tables.
            SdlCache.ActiveVenue = null;
            SdlCache.Users = null;
            try
            {
                // The symbol comes back as text/plain, which Dashboard wraps as a JValue string.
                Assert.Equal("€", (string)await Dashboard("GetCurrencySymbol"));
            }
            finally
            {
                // The reports of other tests show no venue's currency.
                await Run("DELETE FROM SdVenues WHERE VenueID=1660");
                // The cached venue is cleared as well, so the deleted row is not served from
                // memory.
                SdlCache.ActiveVenue = null;
            }
            // The inactive 1661 and the bar 1662 (ProductTypeType 1) are left out; the active room
            // type 1660 is listed.
            JToken types = await Dashboard("GetRoomTypesSelection");
            Assert.Contains(types, T => (int)T["id"] == 1660 && (string)T["text"] == "Loft");
            Assert.DoesNotContain(types, T => (int)T["id"] == 1661 || (int)T["id"] == 1662);
            // User 1660 holds every right and is a super user; 1661, with one right, is not.
            JToken superUsers = await Dashboard("GetSuperUsers");
            Assert.Contains(superUsers, T => (int)T["userID"] == 1660);
            Assert.DoesNotContain(superUsers, T => (int)T["userID"] == 1661);
            JToken items = await Dashboard("LoadAllDashboardItems");
            // Items of other tests are skipped by ID. Both items come back, the inactive one with
            // isActive false.
            Assert.Equal(new[] { ("Arrivals", true), ("Cash flow", false) }, items.Where(T => (int)T["dashboardItemID"] >= 1660).Select(T => ((string)T["name"], (bool)T["isActive"])));
        }

        [Fact]
        public async Task TaskNotesAreListedSummedAndCompleted()
        {
            // User 1 has a note from user 2 due on the 1st and one of his own on the 3rd; user 2 one
            // of his own long done.
            await Run("INSERT INTO SdUsers (UserID,FirstName,LastName) VALUES (1,'Ann','Lee'),(2,'Bob','Kay');" +
                "INSERT INTO SdNotes (Description,UserCreatedID,UserID,DueDate,IsComplete) VALUES ('Call the bank',2,1,'2026-07-01 09:00:00.000',0),('Order wine',1,1,'2026-07-03 09:00:00.000',0),('Paint',2,2,'2026-06-01 09:00:00.000',1)");

            // As of 2 July only "Call the bank" is out of date: it is open and was due on the 1st.
            // "Paint" is complete, and "Order wine" is due on the 3rd.
            Assert.Equal(new[] { "Call the bank" }, (await Dashboard("GetOutOfDateNotes?pStartDate=2026-07-02")).Select(T => (string)T["description"]));
            JToken summary = await Dashboard("GetTaskNotes?pDate=2026-07-02");
            // User 1 comes first, with tasks 1 and overdue 1 across its two open notes, one due
            // before the 2nd and one after it.
            Assert.Equal((1, "Ann Lee", 1, 1), ((int)summary[0]["userID"], (string)summary[0]["name"], (int)summary[0]["tasks"], (int)summary[0]["overdue"]));
            // User 2 created "Call the bank" for user 1 and "Paint" for itself, and "Paint" is
            // complete; only the first is listed.
            Assert.Equal(new[] { "Call the bank" }, (await Dashboard("GetEmployeeTaskNotes?pUserID=2&pTypeID=1&pDate=2026-07-31")).Select(T => (string)T["description"]));

            // Both open notes of user 1 are listed by due date; the first one's ID is used below.
            JToken own = await Dashboard("GetOwnTaskNotes?pUserID=1");
            Assert.Equal(new[] { "Call the bank", "Order wine" }, own.Select(T => (string)T["description"]));
            // Completing that note succeeds and leaves only "Order wine" open.
            Assert.True((bool)await Dashboard("CompleteEmployeeTaskNotes", "{\"NoteIDs\":[" + (int)own[0]["noteID"] + "]}"));
            Assert.Equal(new[] { "Order wine" }, (await Dashboard("GetOwnTaskNotes?pUserID=1")).Select(T => (string)T["description"]));
            // A list holding that already completed note and the ID 99999, for which this test
            // makes no note, returns false.
            Assert.False((bool)await Dashboard("CompleteEmployeeTaskNotes", "{\"NoteIDs\":[" + (int)own[0]["noteID"] + ",99999]}"));
        }
    }
}
