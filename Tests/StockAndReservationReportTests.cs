/*
 * Report tests against the property server. Each test seeds rows through small builders (Stay,
 * FullStay, Delivery, Sales, Patron, TwoCasesOfTwelveCans), calls one report route through Rows or
 * Sheet, and checks cells of the row found for a key text with Row. The builders give all linked
 * rows the same ID, so a report's output can be found by names such as Room 9721 or Guest9721.
 * Rows and Sheet call Venue before each request, and Dispose calls Forget after each test.
 * OwnWebsiteReportTests reuses FullStay on the web services fixture and sets the answer of the
 * venue-name call before running its report.
 */
using System.Text;

namespace Tests
{
    /// <summary>
    /// A report a job (the stock, account, reservation, revenue, system and transaction reports):
    /// rows made up for it, its endpoint called on the property server, a figure checked against
    /// those rows.
    /// </summary>
    public class StockAndReservationReportTests : ServerTests<DatabaseTests.PropertyServer>, IDisposable
    {
        /// <summary>
        /// The PropertyServer fixture is injected by xUnit and passed to the base class.
        /// </summary>
        public StockAndReservationReportTests(DatabaseTests.PropertyServer pFactory) : base(pFactory)
        {
        }

        #region Helpers

        /// <summary>
        /// xUnit disposes the test class instance after each test, so Forget from the base runs
        /// once for every test here.
        /// </summary>
        public void Dispose()
        {
            Forget();
        }

        /// <summary>
        /// The rows of the report that pRoute answers to the venue as the program has one.
        /// </summary>
        private new Task<List<List<string>>> Rows(string pRoute, object pBody = null)
        {
            // The new modifier hides the base Rows, so every report call in this class goes
            // through Venue first.
            Venue();
            return base.Rows(pRoute, pBody);
        }

        /// <summary>
        /// The texts of the cells of the first sheet of the workbook that pRoute answers.
        /// </summary>
        private async Task<List<string>> Sheet(string pRoute)
        {
            Venue();
            // The route answers with the workbook's bytes, and ClosedXML opens them from a
            // MemoryStream.
            byte[] bytes = await Get<byte[]>(pRoute);
            using var workbook = new ClosedXML.Excel.XLWorkbook(new System.IO.MemoryStream(bytes));
            // Worksheet(1) is the first sheet, as ClosedXML counts sheets from 1. Only cells in
            // use are read, as their text.
            return workbook.Worksheet(1).CellsUsed().Select(c => c.GetString()).ToList();
        }

        #endregion

        /// <summary>
        /// A room of an accommodation type and a guest staying in it from pArrival to pDepart.
        /// </summary>
        internal static async Task Stay(int pID, DateTime pArrival, DateTime pDepart, int pAdults, int pChildren)
        {
            // Type, product, contact and reservation all take pID, so the stay shows as Room pID,
            // Rooms pID and GuestpID. ProductTypeType 0 is the accommodation kind.
            await Insert("SdlProductTypes", new { ProductTypeID = pID, Name = "Rooms " + pID, IsActive = true, ProductTypeType = 0 });
            await Insert("SdlProducts", new { ProductID = pID, Name = "Room " + pID, IsActive = true, ProductTypeID = pID });
            await Insert("SdContacts", new { ContactID = pID, FirstName = "Ann", LastName = "Guest" + pID });
            // DateCreated falls a month before arrival. The newly created report test relies on
            // this: a September stay is created in August.
            await Insert("SdReservations", new { ReservationID = pID, ProductID = pID, ContactID = pID, IsConference = false, IsConfRoom = false, IsActive = true, NoShow = false, TempStorage = false, DateArrival = pArrival, DateDepart = pDepart, Adults = pAdults, Child1 = pChildren, Child2 = 0, Child3 = 0, ETA = "14:00", VenueID = 1, ReservationStatusID = 1, IsTentative = false, DateCreated = pArrival.AddMonths(-1) });
        }

        [Fact]
        public async Task HospitalityListsTheGuestOnEachDayOfTheStay()
        {
            // 2 May to 5 May gives four rows, one for each day including the departure day. The
            // pax cell 3 is 2 adults plus 1 child.
            await Stay(962, new DateTime(2031, 5, 2), new DateTime(2031, 5, 5), 2, 1);
            var rows = (await Rows("HospitalityReport?pStartDate=2031-05-01&pEndDate=2031-05-10")).Where(r => r.Contains("Guest962")).ToList();
            Assert.Equal(4, rows.Count);
            // The first two cells of each row are skipped; the next five are room, room type,
            // guest surname, pax and the ETA set by Stay.
            Assert.Equal(new[] { "Room 962", "Rooms 962", "Guest962", "3", "14:00" }, rows[0].Skip(2).Take(5));
        }

        [Fact]
        public async Task ReservationMonthlyShowsTheStaysPaxOnItsNights()
        {
            await Statuses();
            // Statuses is seeded first, since the monthly report is run with the reservation
            // statuses in place.
            await Stay(963, new DateTime(2031, 6, 2), new DateTime(2031, 6, 5), 2, 1);
            var room = Row(await Rows("ReservationMonthlyReport?pStartDate=2031-06-01"), "Room 963 ");
            // Only the nights of 2, 3 and 4 June show adults | children; the departure day does
            // not. Counting from the 1st at index 2, index 3 is 2 June, the arrival night.
            Assert.Equal(3, room.Count(c => c == "2 | 1"));
            Assert.Equal("2 | 1", room[3]);
        }

        [Fact]
        public async Task ReservationMonthlyTotalsEachSectionsOwnGuests()
        {
            await Statuses();
            await Stay(9631, new DateTime(2033, 6, 2), new DateTime(2033, 6, 5), 2, 1);
            // @ID is bound to the value passed after the SQL. Only 9631's type becomes a 24-hour
            // type, so the two stays fall in different sections.
            await Run("UPDATE SdlProductTypes SET Is24Hours = 1 WHERE ProductTypeID = @ID", 9631);
            await Stay(9632, new DateTime(2033, 6, 3), new DateTime(2033, 6, 4), 1, 0);
            var rows = await Rows("ReservationMonthlyReport?pStartDate=2033-06-01");
            // The day totals under the 24-hour rooms, then under the other rooms, from the 1st.
            var totals = rows.Where(r => r[0] == "Total").ToList();
            // From the 1st: the 24-hour room carries 2 | 1 on the nights of 2, 3 and 4 June, and 0
            // | 0 on the 1st and the departure day.
            Assert.Equal(new[] { "0 | 0", "2 | 1", "2 | 1", "2 | 1", "0 | 0" }, totals[0].Skip(2).Take(5));
            // The other rooms' total shows only 9632's single night of 3 June, 1 | 0, with nothing
            // of 9631 carried into it.
            Assert.Equal(new[] { "0 | 0", "0 | 0", "1 | 0", "0 | 0", "0 | 0" }, totals[1].Skip(2).Take(5));
        }

        [Fact]
        public async Task RevenueByProductAndByProductTypeTotalTheMonthsCharges()
        {
            await Stay(964, new DateTime(2031, 7, 2), new DateTime(2031, 7, 5), 2, 0);
            // One charge of 900 over quantity 3 on 2 July, booked to the room and to category 964.
            await Insert("SdTransactions", new { TransactionID = 96401, ProductID = 964, ReservationID = 964, Amount = 900m, Tax1 = 0m, Quantity = 3, DateEffective = new DateTime(2031, 7, 2), DateCreated = new DateTime(2031, 7, 2), CategoryID = 964, VenueID = 1 });
            // The report is started on 3 July yet still shows the 2 July charge, so it is expected
            // to cover the whole month. Index 6 is the revenue cell in both reports.
            Assert.Equal("R 900.00", Row(await Rows("GetRevByProductReport?pStartDate=2031-07-03"), "Room 964")[6]);
            Assert.Equal("R 900.00", Row(await Rows("GenerateRevenueByProductTypeReport?pStartDate=2031-07-03"), "Rooms 964")[6]);
        }

        /// <summary>
        /// The filter part of the query is a template formatted with pID ({0}). The per-user route
        /// needs no filter, and string.Format leaves the empty text as it is.
        /// </summary>
        [Theory]
        [InlineData(9651, "IssuedStockReport", "pEmployee=-1")]
        [InlineData(9652, "IssuedStockByReasonsReport", "pReason=Spoilt{0}")]
        [InlineData(9653, "IssuedStockPerUserReport", "")]
        [InlineData(9654, "IssuedStockStorageAreaReport", "pStorageAreaID={0}")]
        public async Task IssuedStockListsTheIssuesCost(int pID, string pRoute, string pQuery)
        {
            await Insert("SdlProducts", new { ProductID = pID, Name = "Gin", IsActive = true });
            await Insert("SdlStorageAreas", new { AreaID = pID, Name = "Store " + pID, IsActive = true });
            await Insert("SdUsers", new { UserID = pID, Username = "user" + pID, FirstName = "Re", LastName = "Ceiver" + pID, IsActive = true });
            // Four units issued at a cost of 12.50 from area pID to receiving user pID, with the
            // reason Spoilt followed by pID.
            await Insert("SdlIssuedStock", new { ProductID = pID, ProductName = "Gin " + pID, Quantity = 4m, StorageAreaID = pID, DateIssued = new DateTime(2031, 8, 5, 10, 20, 30), CostPrice = 12.5m, Reason = "Spoilt" + pID, ReceivingUserID = pID, UserIDIssued = 7, Measurement = "Units" });
            var rows = await Rows(pRoute + "?pStartDate=2031-08-01&pEndDate=2031-08-31&" + string.Format(pQuery, pID));
            // The row's first six cells are receiver, product, an empty cell, quantity with its
            // measurement, another empty cell and the storage area.
            Assert.Equal(new[] { "Re Ceiver" + pID, "Gin " + pID, "", "4 x Units", "", "Store " + pID }, Row(rows, "Gin " + pID).Take(6));
            // 4 × 12.50 = 50.00.
            Assert.Equal("R 50.00", Row(rows, "Gin " + pID)[7]);
        }

        [Theory]
        [InlineData(9655, "IssuedStockReport", "pEmployee=-1")]
        [InlineData(9656, "IssuedStockByReasonsReport", "pReason=Spoilt{0}")]
        [InlineData(9657, "IssuedStockPerUserReport", "")]
        [InlineData(9658, "IssuedStockStorageAreaReport", "pStorageAreaID={0}")]
        public async Task IssuedStockWithoutACostPricesTheSmallerUnitPartAtTheProductsCost(int pID, string pRoute, string pQuery)
        {
            // Product pID*10 is the smaller unit, sold in quantities of 25. The gin holds 750 and
            // costs 30, so one gin is 750 ÷ 25 = 30 smaller units at 30 ÷ 30 = 1 each.
            await Insert("SdlProducts", new { ProductID = pID * 10, Name = "Tot", IsActive = true, SalesQuantity = 25m });
            await Insert("SdlProducts", new { ProductID = pID, Name = "Gin", IsActive = true, CostPrice = 30m, SalesQuantity = 750m, SmallUnitProductID = pID * 10 });
            await Insert("SdlStorageAreas", new { AreaID = pID, Name = "Store " + pID, IsActive = true });
            await Insert("SdUsers", new { UserID = pID, Username = "user" + pID, FirstName = "Re", LastName = "Ceiver" + pID, IsActive = true });
            // CostPrice 0 leaves the product's cost to price the issue of 1.5. The whole gin costs
            // 30 and the half, 375 of 750, is 15 smaller units at 1 each, so 30 + 15 = 45.
            await Insert("SdlIssuedStock", new { ProductID = pID, ProductName = "Gin " + pID, Quantity = 1.5m, StorageAreaID = pID, DateIssued = new DateTime(2031, 8, 5, 10, 20, 30), CostPrice = 0m, Reason = "Spoilt" + pID, ReceivingUserID = pID, UserIDIssued = 7, Measurement = "Units" });
            var rows = await Rows(pRoute + "?pStartDate=2031-08-01&pEndDate=2031-08-31&" + string.Format(pQuery, pID));
            Assert.Equal("R 45.00", Row(rows, "Gin " + pID)[7]);
        }

        [Fact]
        public async Task SelectedIssuedStockIsTheIssueOfThatSecondByItsUser()
        {
            await Insert("SdlProducts", new { ProductID = 966, Name = "Rum", IsActive = true });
            // One issue of 2 at 10 by user 8, stamped to the second.
            await Insert("SdlIssuedStock", new { ProductID = 966, ProductName = "Rum 966", Quantity = 2m, StorageAreaID = 966, DateIssued = new DateTime(2031, 8, 6, 9, 0, 5), CostPrice = 10m, Reason = "Bar", ReceivingUserID = 2, UserIDIssued = 8, Measurement = "Units" });
            // The issue date and the issuing user select the issue: 2 × 10 = 20.00.
            Assert.Equal("R 20.00", Row(await Rows("SelectedIssuedStockReport?pIssueDate=2031-08-06T09:00:05&pIssueUserID=8"), "Rum 966")[7]);
            // The same second with user 9 must not bring back user 8's issue.
            Assert.DoesNotContain(await Rows("SelectedIssuedStockReport?pIssueDate=2031-08-06T09:00:05&pIssueUserID=9"), r => r.Contains("Rum 966"));
        }

        /// <summary>
        /// The reservation statuses, as the program has them.
        /// </summary>
        internal static async Task Statuses()
        {
            // IDs 0 to 6, seven statuses; the stays built by Stay use status 1.
            foreach (int status in Enumerable.Range(0, 7))
            {
                await Insert("SdlReservationStatuses", new { ReservationStatusID = status, Description = "Status " + status, IsActive = true, FontColor = 0, FillColor = 0 });
            }
        }

        /// <summary>
        /// A stay of the guest "Guest{pID}" with its room, account, user, source, market category,
        /// country, province, type, rate, reason and voucher all numbered pID, and R 300.00 charged to it.
        /// </summary>
        internal static async Task FullStay(int pID)
        {
            await Statuses();
            // The stay runs from 2 to 5 September 2031, three nights, for 2 adults and 1 child.
            await Stay(pID, new DateTime(2031, 9, 2), new DateTime(2031, 9, 5), 2, 1);
            await Insert("SdAccounts", new { AccountID = pID, NAME = "Tours " + pID, AccountTypeID = 1, IsActive = true });
            await Insert("SdUsers", new { UserID = pID, Username = "clerk" + pID, FirstName = "Cle", LastName = "Rk", IsActive = true });
            await Insert("SdlReferals", new { ReferalID = pID, Name = "Web " + pID });
            await Insert("SdlMarketCategories", new { MarketCategoryID = pID, Name = "Leisure " + pID, IsActive = true });
            await Insert("SlCountries", new { CountryID = pID, Name = "Country " + pID });
            await Insert("GarletorProvinces", new { ProvinceID = pID, Name = "Province " + pID, CountryID = pID });
            await Insert("SdlReservationTypes", new { ReservationTypeID = pID, Name = "FIT " + pID, Description = "FIT", IsActive = true, IsComplimentary = false });
            await Insert("SdlRateNames", new { RateNameID = pID, Name = "Rack " + pID, Description = "Rack", IsActive = true });
            await Insert("SdlReservationReasons", new { ReservationReasonID = pID, Description = "Holiday " + pID });
            // One batch links the contact's country and typed postal province, and every lookup of
            // the reservation, to pID. The voucher is V followed by pID.
            await Run("UPDATE SdContacts SET CountryID = @ID, AddressPostalProv = 'Province ' + CONVERT(VARCHAR(10), @ID) WHERE ContactID = @ID; UPDATE SdReservations SET Other_AccountID = @ID, Agent_AccountID = @ID, UserID = @ID, Responsible_UserID = @ID, ReferalID = @ID, MarketCategoryID = @ID, ReservationTypeID = @ID, RateNameID = @ID, ReservationReasonID = @ID, Voucher = 'V' + CONVERT(VARCHAR(10), @ID) WHERE ReservationID = @ID", pID);
            // ID pID*100+1 leaves pID*100+2 and pID*100+99 free for the tests that add a second
            // charge or a payment to the same stay.
            await Insert("SdTransactions", new { TransactionID = pID * 100 + 1, ProductID = pID, ReservationID = pID, Amount = 300m, Tax1 = 0m, Quantity = 3, DateEffective = new DateTime(2031, 9, 2), DateCreated = new DateTime(2031, 9, 2), VenueID = 1 });
        }

        [Theory]
        [InlineData(9701, "ReservationByEmployeeReport", "pEmployee={0}&pCreatedEmployee=true")]
        [InlineData(9702, "ReservationByBookedByReport", "pBookedBy={0}&pAll=false&pAccount=false&pCompany=true&pGuest=false")]
        [InlineData(9703, "ReservationByBusinessSourceReport", "pBusSource={0}")]
        [InlineData(9704, "ReservationByResText1Report", "pResText1={0}")]
        [InlineData(9705, "ReservationByNationalityReport", "pNationality={0}")]
        [InlineData(9706, "ReservationByPayResponsibilityReport", "pBookedBy={0}&pAll=false&pAccount=false&pCompany=true")]
        [InlineData(9707, "ReservationByRoomReport", "pRoom={0}")]
        [InlineData(9708, "ReservationByRoomTypeReport", "pRoomType={0}")]
        [InlineData(9709, "ReservationByStatusReport", "pReservationStatus=1")]
        [InlineData(9710, "ReservationByTypeReport", "pType={0}&pIncCompTypes=true")]
        [InlineData(9711, "ReservationByVoucherReport", "pVoucher=V{0}")]
        [InlineData(9712, "ReservationByRateReport", "pSelectedRate={0}")]
        [InlineData(9713, "ReservationByReasonReport", "pResReason={0}")]
        [InlineData(9714, "ReservationListReport", "")]
        [InlineData(9715, "ReservationByProvinceReport", "pCountry={0}&pProvince={0}")]
        public async Task ReservationByListsTheChosenStaysWithTheirCharges(int pID, string pRoute, string pQuery)
        {
            await FullStay(pID);
            // Each route's filter is formatted with pID, and the body posts the Arrival and
            // Confirmed choices. ReservationByStatus filters on status 1, the status Stay sets.
            var rows = await Rows(pRoute + "?pStartDate=2031-09-01&pEndDate=2031-09-30&pUseRepServer=false&" + string.Format(pQuery, pID), new { Arrival = true, Confirmed = true });
            // Single requires exactly one row naming the guest, so a stay listed twice would fail
            // the test.
            var stay = rows.Single(r => r.Any(c => c.Contains("Guest" + pID)));
            // The stay's row must show its number as a cell, together with its 300.00 charge.
            Assert.Contains(pID.ToString(), stay);
            Assert.Contains("R 300.00", stay);
        }

        [Fact]
        public async Task ReservationByProvinceListsTheTypedProvincesOfACountryWithoutDivisions()
        {
            await FullStay(9716);
            // The province row is deleted, so the contact keeps only its typed province text, and
            // the postal country is set to 9716.
            await Run("DELETE FROM GarletorProvinces WHERE ProvinceID = @ID; UPDATE SdContacts SET AddressPostalCntryID = @ID WHERE ContactID = @ID", 9716);
            // pProvince=-1 asks for all provinces of country 9716.
            var rows = await Rows("ReservationByProvinceReport?pStartDate=2031-09-01&pEndDate=2031-09-30&pUseRepServer=false&pCountry=9716&pProvince=-1", new { Arrival = true, Confirmed = true });
            Assert.Contains("R 300.00", rows.Single(r => r.Any(c => c.Contains("Guest9716"))));
        }

        [Fact]
        public async Task ReservationByTypeLeavesOutTheConferenceTypeOfTheChosenTypesNumber()
        {
            await FullStay(9717);
            await Insert("SdlConferenceTypes", new { ConferenceTypeID = 9717, Name = "Wedding 9717", IsActive = true });
            await Stay(97171, new DateTime(2031, 9, 10), new DateTime(2031, 9, 11), 1, 0);
            // The conference stay's ConferenceTypeID has the same number as the chosen reservation
            // type, 9717. It is expected to stay out, while 9717's own stay is listed.
            await Run("UPDATE SdReservations SET IsConference = 1, ConferenceTypeID = 9717 WHERE ReservationID = @ID", 97171);
            var rows = await Rows("ReservationByTypeReport?pStartDate=2031-09-01&pEndDate=2031-09-30&pUseRepServer=false&pType=9717&pIncCompTypes=true", new { Arrival = true, Confirmed = true });
            Assert.Contains(rows, r => r.Contains("Ann Guest9717"));
            Assert.DoesNotContain(rows, r => r.Any(c => c.Contains("Guest97171")));
        }

        /// <summary>
        /// A delivery "PO{pID}" from a supplier of 10 units at R 10.00 plus 15% tax, 2 of them
        /// returned, all numbered pID.
        /// </summary>
        private static async Task Delivery(int pID)
        {
            await Insert("SdlProductTypes", new { ProductTypeID = pID, Name = "Drinks " + pID, IsActive = true, ProductTypeType = 1 });
            await Insert("SdlProducts", new { ProductID = pID, Name = "Cola " + pID, IsActive = true, ProductTypeID = pID });
            await Insert("SdlStorageAreas", new { AreaID = pID, Name = "Store " + pID, IsActive = true });
            await Insert("SdUsers", new { UserID = pID, Username = "user" + pID, FirstName = "Re", LastName = "Ceiver" + pID, IsActive = true });
            await Insert("SdAccounts", new { AccountID = pID, NAME = "Supplier " + pID, AccountTypeID = 5, IsActive = true });
            // InvoiceAmount 115 is 10 units × 10 = 100 plus 15% tax of 15.
            await Insert("SdlGoodsReceivedHeader", new { OrderNumber = "PO" + pID, InvoiceNumber = "INV" + pID, DateTimeReceived = new DateTime(2031, 10, 10, 9, 0, 0), DateCreated = new DateTime(2031, 10, 10, 9, 0, 0), SupplierID = pID, StorageAreaID = pID, ReceivingUserID = pID, InvoiceAmount = 115m, DiscountAmount = 0m, DeliveryCost = 0m });
            await Insert("SdlGoodsReceivedDetail", new { GoodsID = pID, OrderNumber = "PO" + pID, ProductID = pID, NumUnitsReceived = 10m, UnitPrice = 10m, TaxPerc = 15m, NumUnitsReturned = 0m });
            // Two units returned at 10 make 20 plus 3 in tax, two days after the delivery.
            await Insert("SdlGoodsReturnedDetail", new { OrderNumber = "PO" + pID, ProductID = pID, NumUnitsReturned = 2m, UnitPrice = 10m, TaxPerc = 15m, DateReturned = new DateTime(2031, 10, 12), StorageAreaID = pID });
        }

        /// <summary>2 cases of 12 cans on hand, a case sold at R 120.00 and a can at R 12.00 on the rate.</summary>
        private static async Task TwoCasesOfTwelveCans(int pID, int pRateNameID)
        {
            await Delivery(pID);
            // The can is product pID*10, sold in ones.
            await Insert("SdlProducts", new { ProductID = pID * 10, Name = "Can " + pID, IsActive = true, SalesQuantity = 1m });
            // The case pID is made to hold 12 cans, with the can as its smaller unit.
            await Run("UPDATE SdlProducts SET SalesQuantity = 12, SmallUnitProductID = @Small WHERE ProductID = @ID", pID * 10, pID);
            await Insert("SdlGoodsOnHand", new { GoodsOnHandID = pID, ProductID = pID, StorageAreaID = pID, BalanceAvail = 2m, UnitCost = 10m, DateTimeReceived = new DateTime(2031, 10, 10) });
            // The rates are dated by GetCurrentDate, so they fall in the month in which the report
            // runs.
            DateTime today = Infrastructure.Common.Utilities.Methods.GetCurrentDate();
            foreach (var (id, price) in new[] { (pID, "120"), (pID * 10, "12") })
            {
                // Unit holds 31 comma-separated copies of the price, enough for every day of any
                // month. The case sells at 120 and the can at 12 on rate pRateNameID.
                await Insert("SdMonthRates", new { MonthRateID = id, VenueID = 1, RateNameID = pRateNameID, ProductID = id, RateType = 0, IsActive = true, IsPackage = false, MonthVal = today.Month, YearVal = today.Year, Unit = string.Join(",", Enumerable.Repeat(price, 31)) });
            }
        }

        [Fact]
        public async Task GoodsReceivedListsTheDeliveryAndItsLines()
        {
            await Delivery(9801);
            // The filter asks for goods received in October, by date, for receiving user 9801.
            var rows = await Rows("GoodsReceivedReport?pStartDate=2031-10-01&pEndDate=2031-10-31&pByDate=true&pLordaliaVariance=true&pEmployee=9801&pFilterByDateCreated=false");
            // After its first eight cells the order's row shows supplier, storage area, receiver
            // and invoice total.
            Assert.Equal(new[] { "Supplier 9801", "Store 9801", "Re Ceiver9801", "R 115.00" }, Row(rows, "PO9801").Skip(8));
            // The line shows unit price 10.00, tax rate 15%, tax 15.00 and the net 100.00 of 10
            // units.
            Assert.Equal(new[] { "R 10.00", "15%", "R 15.00", "R 100.00" }, Row(rows, "Cola 9801").Skip(3).Take(4));
        }

        [Fact]
        public async Task GoodsReceivedPerCategoryTotalsTheCategorysLines()
        {
            await Delivery(9802);
            var rows = await Rows("GoodsReceivedPerCatReport?pStartDate=2031-10-01&pEndDate=2031-10-31&pInclLordaliaVariance=true&pCategoryID=9802&pSubCategoryID=-1&pFilterByDateCreated=false&pSplitBySubCategory=false");
            // After seven cells the order's row carries net 100.00, tax 15.00 and gross 115.00 for
            // the category's one line.
            Assert.Equal(new[] { "R 100.00", "R 15.00", "R 115.00" }, Row(rows, "PO9802").Skip(7));
        }

        [Fact]
        public async Task GoodsReceivedPerSupplierTotalsTheSuppliersInvoices()
        {
            await Delivery(9803);
            var rows = await Rows("GoodsReceivedPerSupplierReport?pStartDate=2031-10-01&pEndDate=2031-10-31&pInclLordaliaVariance=true&pSupplierID=9803&pFilterByDateCreated=false");
            Assert.Equal(new[] { "Supplier 9803", "Store 9803", "Re Ceiver9803", "R 115.00" }, Row(rows, "PO9803").Skip(8).Take(4));
            // The last Totals row holds the supplier's invoices in cell 11: one invoice of 115.00.
            Assert.Equal("R 115.00", rows.Last(r => r.Any(c => c.StartsWith("Totals")))[11]);
        }

        [Fact]
        public async Task GoodsReturnedListsTheReturnedLines()
        {
            await Delivery(9804);
            var rows = await Rows("GoodsReturnedReport?pStartDate=2031-10-01&pEndDate=2031-10-31&pByDate=true&pEmployee=9804");
            // 2 × 10 = 20.00 net, and 15% of that is 3.00 tax.
            Assert.Equal(new[] { "2 x Units", "", "R 10.00", "15%", "R 3.00", "R 20.00", "Store 9804" }, Row(rows, "Cola 9804").Skip(1).Take(7));
        }

        [Fact]
        public async Task StockTransferListsTheTransfersValue()
        {
            await Delivery(9805);
            // Eight units on hand at a cost of 10 give the transfer a unit cost.
            await Insert("SdlGoodsOnHand", new { GoodsOnHandID = 9805, ProductID = 9805, StorageAreaID = 9805, BalanceAvail = 8m, UnitCost = 10m, DateTimeReceived = new DateTime(2031, 10, 10) });
            await Insert("SdlStockTransfer", new { FromStorageAreaID = 9805, ToStorageAreaID = 9805, ProductID = 9805, TransferDate = new DateTime(2031, 10, 15, 8, 0, 0), Units = 6m, UserID = 9805 });
            var rows = await Rows("StockTransferReport?pStartDate=2031-10-01&pEndDate=2031-10-31&pFromStorageAreaID=9805&pToStorageAreaID=-1&pProductID=-1&pCategoryID=-1&pSubCategoryID=-1");
            // 6 units × 10 = 60.00. From and to are both Store 9805, as the helper built only one
            // area.
            Assert.Equal(new[] { "6 x Units", "Store 9805", "Store 9805", "Re Ceiver9805", "R 10.00", "R 60.00" }, Row(rows, "Cola 9805").Skip(3));
            // The single transfer is found again by its time and user.
            var selected = await Rows("SelectedStockTransferReport?pDate=2031-10-15T08:00:00&pUserID=9805");
            Assert.Equal("R 60.00", Row(selected, "Cola 9805").Last());
        }

        [Fact]
        public async Task StockOnHandPerProductValuesTheGoodsOnHand()
        {
            await Delivery(9806);
            await Insert("SdlGoodsOnHand", new { GoodsOnHandID = 9806, ProductID = 9806, StorageAreaID = 9806, BalanceAvail = 8m, UnitCost = 10m, DateTimeReceived = new DateTime(2031, 10, 10) });
            // 8 on hand at a unit cost of 10 give 80.00.
            Assert.Equal(new[] { "8 x Units", "0", "8 Unit", "R 80.00", "R 10.00" }, Row(await Rows("StockOnHandPerProductReport"), "Cola 9806").Skip(2).Take(5));
        }

        [Fact]
        public async Task StockOnHandPerProductCountsASmallerUnitsStockOnceInTheTotalSellingValue()
        {
            await TwoCasesOfTwelveCans(9807, 0);
            var rows = await Rows("StockOnHandPerProductReport");
            // Selling value 288 counts the two cases as 24 cans at 12, rather than adding the
            // cases at 2 × 120 = 240 to the cans' own value. The cells are 288.00, the can price
            // 12.00, 240.00 and the case price 120.00.
            Assert.Equal(new[] { "R 288.00", "R 12.00", "R 240.00", "R 120.00" }, Row(rows, "Cola 9807").Skip(8).Take(4));
            Assert.Contains("Total Selling Value: R 288.00", rows.Last());
            // 24 cans at R 12.00 less a twelfth of the case's last cost of R 10.00 each.
            Assert.Contains("Total Gross Profit (Excl.): R 268.00", rows.Last());
        }

        /// <summary>
        /// A stock product "Soda {pID}" of its own category, sold from its storage area at a POS
        /// tab: 2 at R 30.00 and 3 at R 45.00, each at a cost of R 5.00 a unit.
        /// </summary>
        private static async Task Sales(int pID)
        {
            await Insert("SdlProductTypes", new { ProductTypeID = pID, Name = "Drinks " + pID, IsActive = true, ProductTypeType = 1 });
            await Insert("SdlProducts", new { ProductID = pID, Name = "Soda " + pID, StockItem = true, IsActive = true, IsBulkProduct = false, ProductTypeID = pID });
            await Insert("SdlStorageAreas", new { AreaID = pID, Name = "Bar " + pID, IsActive = true });
            await Insert("SdPosTabs", new { PosTabID = pID, Name = "Take Out " + pID, DateCreated = new DateTime(2031, 11, 2) });
            // Amount is the line total: 30 for 2 units and 45 for 3 units, 75 over 5 units at a
            // cost of 5 each. One row has StockUpdated true and one false, and the reports below
            // count both.
            await Insert("SdTransactions", new { TransactionID = pID * 10 + 1, ProductID = pID, StorageAreaID = pID, PosTabID = pID, CategoryID = pID, Amount = 30m, Tax1 = 0m, Quantity = 2, CostPrice = 5m, ProductTypeType = 1, DateEffective = new DateTime(2031, 11, 2), DateCreated = new DateTime(2031, 11, 2), StockUpdated = true, VenueID = 1 });
            await Insert("SdTransactions", new { TransactionID = pID * 10 + 2, ProductID = pID, StorageAreaID = pID, PosTabID = pID, CategoryID = pID, Amount = 45m, Tax1 = 0m, Quantity = 3, CostPrice = 5m, ProductTypeType = 1, DateEffective = new DateTime(2031, 11, 3), DateCreated = new DateTime(2031, 11, 3), StockUpdated = false, VenueID = 1 });
        }

        [Fact]
        public async Task BottomMoversListsTheLeastSoldProducts()
        {
            await Sales(9901);
            // Quantities and amounts of both sales are summed: 2 + 3 = 5 units for 30 + 45 =
            // 75.00.
            var rows = await Rows("BottomMoversReport?pStartDate=2031-11-01&pEndDate=2031-11-30&pUseMainCat=false&pProducts=10&pCategoryID=9901");
            Assert.Equal(new[] { "Soda 9901", "5 x Units", "R 75.00" }, Row(rows, "Soda 9901"));
        }

        [Fact]
        public async Task IncomeAnalysisByCategoryGivesTheProductsCostAndProfit()
        {
            await Sales(9902);
            var rows = await Rows("IncomeAnalByCategoryReport?pStartDate=2031-11-01&pEndDate=2031-11-30");
            // Cost 5 × 5 = 25.00, average price 75 ÷ 5 = 15.00, profit 75 - 25 = 50.00, and margin
            // 50 ÷ 75 = 66.67%. Each figure appears twice in this report.
            Assert.Equal(new[] { "5 x Units", "", "R 5.00", "R 5.00", "R 25.00", "R 25.00", "R 15.00", "R 15.00", "R 75.00", "R 75.00", "R 50.00", "R 50.00", "66.67%" }, Row(rows, "Soda 9902").Skip(1));
        }

        [Fact]
        public async Task IncomeBySalesTypeListsTheTabsSales()
        {
            await Sales(9903);
            // Each sale is its own row on the tab's name, so two rows are expected.
            var rows = (await Rows("IncomeBySalesTypeReport?pStartDate=2031-11-01&pEndDate=2031-11-30&pStatusID=2")).Where(r => r.Contains("Take Out 9903")).ToList();
            // Quantity is in cell 9 and amount in cell 12, in posting order: 2 for 30.00, then 3
            // for 45.00.
            Assert.Equal(new[] { "2", "3" }, rows.Select(r => r[9]));
            Assert.Equal(new[] { "R 30.00", "R 45.00" }, rows.Select(r => r[12]));
            Assert.Equal("Drinks 9903", rows[0][6]);
        }

        [Fact]
        public async Task ActiveReservationsListTheStaysWithTheirCharges()
        {
            await FullStay(9721);
            // After three cells come surname, adults, children, the account set by FullStay and
            // the 300.00 charge.
            var stay = Row(await Rows("ActiveReservationsReport?pStartDate=2031-09-01&pEndDate=2031-09-30"), "9721");
            Assert.Equal(new[] { "Guest9721", "2", "1", "Tours 9721", "R 300.00" }, stay.Skip(3).Take(5));
        }

        [Fact]
        public async Task AllOutstandingBalancesAreTheStaysChargesLessPayments()
        {
            await FullStay(9722);
            await Insert("SdlPaymentTypes", new { PaymentTypeID = 9722, Name = "Cash 9722" });
            // A payment of -100 on the same stay, two days into it.
            await Insert("SdTransactions", new { TransactionID = 972299, PaymentTypeID = 9722, ReservationID = 9722, Amount = -100m, Tax1 = 0m, Quantity = 1, DateEffective = new DateTime(2031, 9, 3), DateCreated = new DateTime(2031, 9, 3), VenueID = 1 });
            var stay = Row(await Rows("AllOutstandingBalancesReport?pReservationStatus=1"), "9722");
            Assert.Equal("Ann Guest9722", stay[5]);
            Assert.Equal("R 300.00", stay[8]);
            // The outstanding balance is 300 - 100 = 200.00, with the charge itself in cell 8.
            Assert.Contains("R 200.00", stay);
        }

        [Fact]
        public async Task ResText1PaxListPlacesTheGuestOnTheDaysOfTheStay()
        {
            await FullStay(9723);
            // The row is found by the market category that FullStay gives the stay.
            var category = Row(await Rows("ResText1PaxListReport?pStartDate=2031-09-01&pEndDate=2031-09-30"), "Leisure 9723");
            // The guest is named once for each day from 2 to 5 September, four times, with the
            // room name in the cell before.
            Assert.Equal(4, category.Count(c => c == "Ann Guest9723"));
            Assert.Equal("Room 9723", category[category.IndexOf("Ann Guest9723") - 1]);
        }

        [Fact]
        public async Task ReservationContactListsTheGuestsOfTheStays()
        {
            await FullStay(9724);
            var stay = Row(await Rows("ReservationContactReport?pStartDate=2031-09-01&pEndDate=2031-09-30"), "9724");
            // The guest's first name and surname come as separate cells, and the market category
            // also appears in the row.
            Assert.Equal(new[] { "Ann", "Guest9724" }, stay.Skip(3).Take(2));
            Assert.Contains("Leisure 9724", stay);
        }

        [Fact]
        public async Task ReservationsRevenueGivesTheStaysNightsAndIncome()
        {
            await FullStay(9725);
            // The body posts the product type to report on, here the stay's own type.
            var stay = Row(await Rows("ReservationsRevenueReport?pStartDate=2031-09-01&pEndDate=2031-09-30", new[] { new { TypeID = 9725 } }), "9725");
            Assert.Equal(new[] { "Tours 9725", "Ann Guest9725" }, stay.Skip(1).Take(2));
            // 3 nights, 9 pax-nights (3 guests × 3 nights), quantity 3, income 300.00, and 300 ÷ 9
            // = 33.33 a pax-night, under rate Rack.
            Assert.Equal(new[] { "3", "9", "3", "R 300.00", "R 33.33", "Rack 9725" }, stay.Skip(6).Take(6));
        }

        [Theory]
        [InlineData(9726, "RoomIncomeSummarisedByRoomReport")]
        [InlineData(9727, "RoomIncomeIncludingResReport")]
        public async Task RoomIncomeIsTheRoomsAccommodationPostedOrTransferred(int pID, string pRoute)
        {
            await FullStay(pID);
            // A second room charge of 450 is tied only through TransferedFrom_ReservationID, with
            // no ReservationID of its own.
            await Insert("SdTransactions", new { TransactionID = pID * 100 + 2, ProductID = pID, TransferedFrom_ReservationID = pID, Amount = 450m, Tax1 = 0m, Quantity = 1, DateEffective = new DateTime(2031, 9, 3), DateCreated = new DateTime(2031, 9, 3), VenueID = 1 });
            var rows = await Rows(pRoute + "?pStartDate=2031-09-01&pEndDate=2031-09-30", new[] { new { TypeID = pID } });
            // The room's income is the 300 posted plus the 450 transferred: 750.00 in the row's
            // last cell.
            Assert.Equal("R 750.00", rows.First(r => r.Contains(pID.ToString()) || r.Contains("Room " + pID)).Last());
        }

        [Fact]
        public async Task EmployeeActivityLogListsTheUsersActions()
        {
            await Insert("SdUsers", new { UserID = 9741, Username = "clerk9741", FirstName = "Cle", LastName = "Rk", IsActive = true });
            // Category 3 is logged for this user; the next row, for user 9742, is the one the user
            // filter must drop.
            await Insert("SdActivityLog", new { Category = 3, UserID = 9741, ActionDate = new DateTime(2031, 5, 4, 11, 0, 0), Tag = "9741", Description = "Moved room" });
            await Insert("SdActivityLog", new { Category = 3, UserID = 9742, ActionDate = new DateTime(2031, 5, 4, 12, 0, 0), Tag = "9742", Description = "Other user" });
            // Rows of a single cell are dropped before the user's action is looked for.
            var rows = (await Rows("EmployeeActivityLogReport?pStartDate=2031-05-01&pEndDate=2031-05-31&pResID=&pSelectedCategory=-1&pSearchDates=true&pUserID=9741&pTableName=")).Where(r => r.Count > 1).ToList();
            var action = Assert.Single(rows, r => r.Contains("clerk9741"));
            // The cells after the first two are the tag, the category name (3 shows as
            // Transaction) and the description.
            Assert.Equal(new[] { "9741", "Transaction", "Moved room" }, action.Skip(2));
            Assert.DoesNotContain(rows, r => r.Contains("Other user"));
        }

        [Fact]
        public async Task EmployeeActivityLogNamesEachCategoryAsLogged()
        {
            await Insert("SdUsers", new { UserID = 9743, Username = "clerk9743", FirstName = "Cle", LastName = "Rk", IsActive = true });
            foreach (string category in new[] { "Reservation", "System", "Transaction", "Stock", "AutomatedReport", "General" })
            {
                // AddActivity takes the category by name and answers true once the entry is
                // logged.
                Assert.True(await Get<bool>("AddActivity?pDescription=Did " + category + "&pCategory=" + category + "&pLinkID=9743&pActiveUserID=9743"));
            }
            var rows = await Rows("EmployeeActivityLogReport?pStartDate=2000-01-01&pEndDate=2100-12-31&pResID=&pSelectedCategory=-1&pSearchDates=true&pUserID=9743&pTableName=");
            // The report lists General first although it was logged last. It shows General as
            // Unknown and AutomatedReport as Automated Reports; the other names are unchanged.
            Assert.Equal(new[] { "Did General Unknown", "Did Reservation Reservation", "Did System System", "Did Transaction Transaction", "Did Stock Stock", "Did AutomatedReport Automated Reports" },
                rows.Where(r => r.Contains("clerk9743")).Select(r => r[4] + " " + r[3]));
        }

        [Theory]
        [InlineData(9751, "IncomeCompProductReport", "Room 9751 - ")]
        [InlineData(9752, "IncomeCompProductTypeReport", "Rooms 9752 - ")]
        [InlineData(9753, "IncomeCompProductMonthlyReport", "Room 9753 - ")]
        [InlineData(9754, "IncomeCompProductTypeMonthlyReport", "Rooms 9754 - ")]
        public async Task IncomeComparisonGivesTheRoomsAndTheirIncome(int pID, string pRoute, string pIncomeRow)
        {
            await FullStay(pID);
            // The room's type becomes a 24-hour type with a maximum of two guests.
            await Run("UPDATE SdlProductTypes SET Is24Hours = 1, MaxPax = 2 WHERE ProductTypeID = @ID", pID);
            // An extra charged only in another month: its empty row goes, not a row of the statistics.
            await Insert("SdlProductTypes", new { ProductTypeID = pID * 10, Name = "Extras " + pID, IsActive = true, ProductTypeType = 1 });
            await Insert("SdlProducts", new { ProductID = pID * 10, Name = "Wine " + pID, IsActive = true, ProductTypeID = pID * 10 });
            // The extra's only charge is on 2 October, outside the September range.
            await Insert("SdTransactions", new { TransactionID = pID * 100 + 2, ProductID = pID * 10, Amount = 40m, Tax1 = 0m, Quantity = 1, DateEffective = new DateTime(2031, 10, 2), DateCreated = new DateTime(2031, 10, 2), VenueID = 1 });
            // This route takes its dates and product types in the posted body rather than the
            // query.
            var rows = await Rows(pRoute, new { StartDate = new DateTime(2031, 9, 1), EndDate = new DateTime(2031, 9, 30), ProductTypes = new[] { new { TypeID = pID } } });
            // One room of the chosen type over the 30 days of September gives 30 room-days, of
            // which the stay sold 3.
            Assert.Equal("30", Row(rows, "Total Rooms")[1]);
            Assert.Equal("3", Row(rows, "No. of Accom Rooms Sold")[1]);
            Assert.Equal("R 300.00", Row(rows, pIncomeRow)[1]);
        }

        /// <summary>
        /// A patron account with R 120.00 on an invoice, R 55.00 on a cancelled invoice and
        /// R 80.00 not invoiced, all in June 2031.
        /// </summary>
        private static async Task Patron(int pID)
        {
            // Account type 7 is a patron account; the payments test relies on the same type.
            await Insert("SdAccounts", new { AccountID = pID, NAME = "Patron " + pID, AccountTypeID = 7, IsActive = true });
            await Insert("SdUsers", new { UserID = pID, Username = "clerk" + pID, FirstName = "Cle", LastName = "Rk" + pID, IsActive = true });
            await Insert("SdInvoices", new { InvoiceID = pID, AccountID = pID, IssueDate = new DateTime(2031, 6, 5), DateCreated = new DateTime(2031, 6, 5), IsCancelled = false, UserID = pID, Comments = "Tab " + pID });
            // The second invoice, pID + 1, is cancelled the day after it was issued, with a reason
            // and the cancelling user.
            await Insert("SdInvoices", new { InvoiceID = pID + 1, AccountID = pID, IssueDate = new DateTime(2031, 6, 7), DateCreated = new DateTime(2031, 6, 7), IsCancelled = true, UserID = pID, Comments = "Wrong tab " + pID, CancelDate = new DateTime(2031, 6, 8), Cancel_UserID = pID, CancelReason = "Duplicate" });
            int line = 0;
            // Each tuple gives amount, invoice and whether the invoice line is cancelled. Invoice
            // 0 marks the charge that is placed on no invoice.
            foreach (var (amount, invoice, cancelled) in new[] { (120m, pID, false), (55m, pID + 1, true), (80m, 0, false) })
            {
                // The counter numbers the charges pID*10+1 to +3, dates them 5, 6 and 7 June, and
                // names them Line pID.1 to .3.
                line++;
                await Insert("SdTransactions", new { TransactionID = pID * 10 + line, AccountID = pID, ProductID = pID, Amount = amount, Tax1 = 0m, Quantity = 1, DateEffective = new DateTime(2031, 6, 4 + line), DateCreated = new DateTime(2031, 6, 4 + line), VenueID = 1, Comments = "Line " + pID + "." + line });
                if (invoice > 0)
                {
                    await Insert("SxInvoiceTransaction", new { InvoiceID = invoice, TransactionID = pID * 10 + line, IsCancelled = cancelled, Amount = amount });
                }
            }
        }

        [Theory]
        [InlineData(9761, "DetailedActiveInvoicesReport?pEffective=true&pCreated=false", "Tab 9761", "Line 9761.1", "R 120.00")]
        [InlineData(9763, "DetailedCancelledInvoicesReport?pEffective=true&pCreated=false&pCancelled=false", "Wrong tab 9763", "Line 9763.2", "R 55.00")]
        public async Task DetailedInvoicesListTheAccountsInvoiceLines(int pID, string pRoute, string pInvoice, string pLine, string pAmount)
        {
            await Patron(pID);
            var rows = await Rows(pRoute + "&pStartDate=2031-06-01&pEndDate=2031-06-30");
            // The invoice's heading row starts with its comment and a dash. The line and the
            // invoice total are expected in the two rows straight after it.
            int invoice = rows.FindIndex(r => r[0].StartsWith(pInvoice + " - "));
            // For 9763 the route lists cancelled invoices, so it is invoice pID + 1 and its line
            // .2 that are expected.
            Assert.Equal(new[] { pLine, pAmount }, rows[invoice + 1]);
            Assert.Equal(new[] { "Total", pAmount }, rows[invoice + 2]);
        }

        [Fact]
        public async Task UninvoicedTransactionsAreTheAccountsChargesOnNoInvoice()
        {
            await Patron(9765);
            var rows = await Rows("UninvoicedTransactionsAccountsReport?pStartDate=2031-06-01&pEndDate=2031-06-30&pCharges=true&pExpenses=false&pPayments=false");
            // Line .2 sits only on a cancelled invoice, so it counts as uninvoiced alongside .3;
            // cell 7 holds the line's comment.
            Assert.Equal(new[] { "Line 9765.2", "Line 9765.3" }, rows.Where(r => r.Contains("Patron 9765")).Select(r => r[7]));
            // After the comment come the account, 0.00 and the 80.00 charge.
            Assert.Equal(new[] { "Patron 9765", "R 0.00", "R 80.00" }, Row(rows, "Line 9765.3").Skip(8).Take(3));
        }

        [Fact]
        public async Task PaymentsReceivedAreThePatronAndEmployeePaymentsBankedInThePeriodByType()
        {
            await Insert("SdAccounts", new { AccountID = 9811, NAME = "Staff 9811", AccountTypeID = 2, IsActive = true });
            await Insert("SdAccounts", new { AccountID = 9812, NAME = "Patron 9812", AccountTypeID = 7, IsActive = true });
            await Insert("SdAccounts", new { AccountID = 9813, NAME = "Agent 9813", AccountTypeID = 3, IsActive = true });
            await Insert("SdlPaymentTypes", new { PaymentTypeID = 9811, Name = "Cash 9811", ShowRefund = false });
            await Insert("SdlPaymentTypes", new { PaymentTypeID = 9812, Name = "Card 9812", ShowRefund = false });
            // Each tuple gives number, account, payment type, amount, day and cancelled. The
            // agent's -7, the cancelled -8 and the staff's -9 on 31 July (after the 30 July end)
            // are expected to be left out.
            foreach (var (id, account, type, amount, day, cancelled) in new[] { (1, 9811, 9811, -100m, 3, false), (2, 9812, 9811, -40m, 4, false), (3, 9812, 9812, -60m, 5, false),
                (4, 9813, 9811, -7m, 5, false), (5, 9812, 9812, -8m, 5, true), (6, 9811, 9812, -9m, 31, false) })
            {
                // The ternary needs a common type, so the cast to object lets DBNull.Value stand
                // where no cancellation is linked.
                await Insert("SdTransactions", new { TransactionID = 98110 + id, AccountID = account, PaymentTypeID = type, Amount = amount, Quantity = 1, DateEffective = new DateTime(2031, 7, day), DateCreated = new DateTime(2031, 7, day), BankDate = new DateTime(2031, 7, day), VenueID = 1, Comments = "Paid 9811." + id, Cancel_TransactionID = cancelled ? 1 : (object)DBNull.Value });
            }
            var rows = await Rows("PaymentsReceivedReport?pStartDate=2031-07-01&pEndDate=2031-07-30");
            // The staff payment shows the account, its comment and -100.00 after the row's first
            // four cells.
            Assert.Equal(new[] { "Staff 9811", "Paid 9811.1", "-R 100.00" }, Row(rows, "Paid 9811.1").Skip(4).Take(3));
            // Card payments come before cash, and within cash .2 is listed before .1.
            Assert.Equal(new[] { "Paid 9811.3", "Paid 9811.2", "Paid 9811.1" }, rows.Where(r => r.Count > 5 && r[5].StartsWith("Paid")).Select(r => r[5]));
            // Card totals -60 (payment 3). Cash totals -100 - 40 = -140. The grand total is -200.
            Assert.Equal(new[] { "Total -R 60.00", "Total -R 140.00", "Grand Total -R 200.00" }, rows.Where(r => r[0].EndsWith("Total")).Select(r => r[0] + " " + r.Last(c => c.Length > 0)));
        }

        [Fact]
        public async Task SummarisedByProductTotalsEachProductsCharges()
        {
            await FullStay(9771);
            // Quantity 3, amount 300.00, tax 0.00 and total 300.00 for the room's product.
            Assert.Equal(new[] { "3", "R 300.00", "R 0.00", "R 300.00" }, Row(await Rows("GetSummarisedByProductReport?pStartDate=2031-09-01&pEndDate=2031-09-30"), "Room 9771 - ").Skip(1));
        }

        [Fact]
        public async Task SummarisedByReservationTotalsEachStaysCharges()
        {
            await FullStay(9772);
            // pDeparture=false selects the stays by arrival date.
            var stay = Row(await Rows("GetSummarisedByResReport?pStartDate=2031-09-01&pEndDate=2031-09-30&pDeparture=false"), "9772");
            // After three cells: room, an empty cell, guest, country, account and rate, all
            // numbered 9772.
            Assert.Equal(new[] { "Room 9772", "", "Ann Guest9772", "Country 9772", "Tours 9772", "Rack 9772" }, stay.Skip(3).Take(6));
            // Adults 2, children 1, two empty child classes, quantity 3 and the 300.00 charge.
            Assert.Equal(new[] { "2", "1", "0", "0", "3", "R 300.00" }, stay.Skip(12).Take(6));
        }

        [Fact]
        public async Task IncomeByRevenueCentreListsTheProductsSalesWithTheirProfit()
        {
            await Sales(9773);
            var rows = await Rows("GetIncomeRevCentreReport?pStartDate=2031-11-01&pEndDate=2031-11-30&pRevenueCentreID=-1&pCategoryID=-1&pProductID=9773&pActiveUserID=1");
            // The total row for product 9773 over both sales: 5 units, 75.00 in sales, 50.00
            // profit and a 66.67% margin, as in the category analysis.
            Assert.Equal(new[] { "5", "R 10.00", "R 0.00", "R 30.00", "R 75.00", "R 75.00", "R 50.00", "66.67%" }, Row(rows, "Total: ").Skip(8));
        }

        [Fact]
        public async Task ReversedTransactionsListTheReversalsOfThePeriod()
        {
            await FullStay(9774);
            // A second room charge of 200, reversed on 4 September by user 9774 with the reason
            // Wrong room.
            await Insert("SdTransactions", new { TransactionID = 977499, ReservationID = 9774, ProductID = 9774, Amount = 200m, Tax1 = 0m, Quantity = 1, DateEffective = new DateTime(2031, 9, 3), DateCreated = new DateTime(2031, 9, 3), DateChanged = new DateTime(2031, 9, 4), Cancel_TransactionID = 977498, Change_UserID = 9774, ChangeReason = "Wrong room", Comments = "Room charge", VenueID = 1 });
            var reversal = Row(await Rows("GetReversedTransactionsReport?pStartDate=2031-09-01&pEndDate=2031-09-30"), "9774");
            // After five cells come product, comment, amount, the changing user's name and the
            // reason.
            Assert.Equal(new[] { "Room 9774", "Room charge", "R 200.00", "Cle Rk", "Wrong room" }, reversal.Skip(5));
        }

        [Fact]
        public async Task StorageAreaVarianceFlagsTheProductsBelowTheirReorderLevel()
        {
            await Sales(9904);
            // ReOrderLevel 10 against 8 on hand leaves the product 2 short.
            await Run("UPDATE SdlProducts SET ReOrderLevel = 10 WHERE ProductID = @ID", 9904);
            // The category is linked to the storage area, so the report lists this product under
            // the area.
            await Insert("SxCategoryStorageArea", new { CategoryID = 9904, StorageAreaID = 9904 });
            await Insert("SdlGoodsOnHand", new { GoodsOnHandID = 9904, ProductID = 9904, StorageAreaID = 9904, BalanceAvail = 8m, UnitCost = 10m, DateTimeReceived = new DateTime(2031, 10, 10) });
            var rows = await Rows("StorageAreaVarianceReport", new { SelectedCategoryIDs = new[] { 9904 }, SelectedStorageIDs = new[] { 9904 } });
            // Area, product, an empty cell, 8 on hand, an empty cell, the level of 10 and the
            // shortfall 10 - 8 = 2.
            Assert.Equal(new[] { "Bar 9904", "Soda 9904", "", "8 x Units", "", "10", "2 x Units" }, Row(rows, "Soda 9904").Take(7));
            Assert.Equal("Product requires re-order", Row(rows, "Soda 9904").Last());
        }

        [Fact]
        public async Task PricelistGivesTheRatesPriceCostAndProfitAndItsSheetOpens()
        {
            await Sales(9905);
            await Insert("SdlRateNames", new { RateNameID = 9905, Name = "POS 9905", Description = "POS", IsActive = true });
            await Insert("SdlGoodsReceivedDetail", new { GoodsID = 9905, OrderNumber = "PO9905", ProductID = 9905, NumUnitsReceived = 10m, UnitPrice = 10m, TaxPerc = 0m, NumUnitsReturned = 0m });
            DateTime today = Infrastructure.Common.Utilities.Methods.GetCurrentDate();
            // The price of 23 is set for the current month, in the same way as the rates in
            // TwoCasesOfTwelveCans.
            await Insert("SdMonthRates", new { MonthRateID = 9905, VenueID = 1, RateNameID = 9905, ProductID = 9905, ProductTypeID = 9905, RateType = 0, IsActive = true, IsPackage = false, MonthVal = today.Month, YearVal = today.Year, Unit = string.Join(",", Enumerable.Repeat("23", 31)) });
            // Last cost 10.00 from the received detail, price 23.00, profit 23 - 10 = 13.00, and
            // margin 13 ÷ 23 = 56.52%.
            Assert.Equal(new[] { "Soda 9905", "", "R 10.00", "R 23.00", "R 23.00", "R 13.00", "56.52%" }, Row(await Rows("PricelistReport?pRateID=9905&pStockOnHandOnly=false&pActiveUserID=1"), "Soda 9905"));
            // The workbook route is checked only for opening and naming the product.
            Assert.Contains("Soda 9905", await Sheet("PricelistGetBytes?pRateID=9905&pStockOnHandOnly=false&pActiveUserID=1"));
        }

        [Fact]
        public async Task PricelistOfStockOnHandCountsASmallerUnitsStockOnceInTheTotals()
        {
            await TwoCasesOfTwelveCans(9808, 9808);
            // The last row holds the totals for rate 9808.
            var totals = (await Rows("PricelistReport?pRateID=9808&pStockOnHandOnly=true&pActiveUserID=1")).Last();
            Assert.Contains("Total Selling Value: R 288.00", totals);
            // 24 cans at R 12.00 less a twelfth of the case's last cost of R 10.00 each.
            Assert.Contains("Total Gross Profit (Excl.): R 268.00", totals);
        }

        [Fact]
        public async Task ReservationWeeklyShowsTheGuestFromTheArrivalDay()
        {
            await Statuses();
            await Stay(9781, new DateTime(2031, 12, 2), new DateTime(2031, 12, 5), 2, 1);
            // The reservation is linked to its contact in SxReservationContacts, and the weekly
            // report shows the guest through that link.
            await Insert("SxReservationContacts", new { ReservationID = 9781, ContactID = 9781 });
            // A guest in a 24-hour room, counted only under its own section.
            await Stay(97811, new DateTime(2031, 12, 3), new DateTime(2031, 12, 4), 1, 0);
            // 97811 is made a 24-hour type, like 9631 in the monthly test.
            await Run("UPDATE SdlProductTypes SET Is24Hours = 1 WHERE ProductTypeID = @ID", 97811);
            await Insert("SxReservationContacts", new { ReservationID = 97811, ContactID = 97811 });
            var rows = await Rows("ReservationWeeklyReport?pStartDate=2031-12-01&pInclRemarks=false&pGroupNameAndPax=false");
            // From the 1st, the room's cells are blank on 1 December and name the guest from 2
            // December, the arrival day.
            Assert.Equal(new[] { "", "Ann Guest9781" }, Row(rows, "Room 9781 ").Skip(2).Take(2));
            // The last Total row shows 9781 alone, 2 / 1 on the nights of 2 to 4 December. 97811's
            // 1 / 0 on the 3rd is not added to it.
            Assert.Equal(new[] { "0 / 0", "2 / 1", "2 / 1", "2 / 1", "0 / 0" }, rows.Last(r => r[0] == "Total").Skip(2).Take(5));
        }

        [Fact]
        public async Task ReservationByPayPercentageIsThePartOfTheChargesPaid()
        {
            await FullStay(9783);
            await Insert("SdlPaymentTypes", new { PaymentTypeID = 9783, Name = "Cash 9783" });
            await Insert("SdTransactions", new { TransactionID = 978399, ReservationID = 9783, PaymentTypeID = 9783, Amount = -150m, Tax1 = 0m, Quantity = 1, DateEffective = new DateTime(2031, 9, 3), DateCreated = new DateTime(2031, 9, 3), VenueID = 1 });
            // The query parameter is named mInclConfRes, as the route expects it.
            var stay = Row(await Rows("ReservationByPayPercentageReport?pStartDate=2031-09-01&pEndDate=2031-09-30&mInclConfRes=false"), "9783");
            Assert.Equal(new[] { "Room 9783", "", "Tours 9783" }, stay.Skip(1).Take(3));
            // The charges are 300.00 and the payment -150.00, so 150 ÷ 300 = 50.00% paid.
            Assert.Equal(new[] { "R 300.00", "-R 150.00", "50.00%" }, stay.Skip(12).Take(3));
        }

        [Theory]
        [InlineData(9784, "NoShowsReport?pStartDate=2031-09-01&pEndDate=2031-09-30", "UPDATE SdReservations SET NoShow = 1 WHERE ReservationID = @ID")]
        [InlineData(9785, "NewlyCreatedReport?pStartDate=2031-08-01&pEndDate=2031-08-31", "")]
        public async Task NoShowsAndNewlyCreatedListTheStaysWithTheirCharges(int pID, string pRoute, string pUpdate)
        {
            await FullStay(pID);
            // Only the no-show case needs an update; the newly created case runs with an empty
            // statement, which is skipped.
            if (pUpdate != "")
            {
                await Run(pUpdate, pID);
            }
            // The newly created range is August because FullStay's reservation is created a month
            // before its 2 September arrival.
            var stay = Row(await Rows(pRoute), pID.ToString());
            Assert.Contains("Guest" + pID, stay);
            Assert.Contains("R 300.00", stay);
        }

        [Fact]
        public async Task RevenueForecastGivesTheStaysRateForecastAndCharges()
        {
            await FullStay(9786);
            // A rate of 120 a day for the stay's product type in September 2031, for rate 9786.
            await Insert("SdMonthRates", new { MonthRateID = 9786, VenueID = 1, RateNameID = 9786, ProductTypeID = 9786, RateType = 0, IsActive = true, IsPackage = false, MonthVal = 9, YearVal = 2031, Unit = string.Join(",", Enumerable.Repeat("120", 30)) });
            var stay = Row(await Rows("RevenueForecastReport?pStartDate=2031-09-01&pEndDate=2031-09-30&pComplimentary=true", new[] { new { TypeID = 9786 } }), "9786");
            // Adults 2, children 1, pax-nights 9, nights 3, forecast 3 × 120 = 360.00 and charges
            // 300.00.
            Assert.Equal(new[] { "2", "1", "9", "3", "R 360.00", "R 300.00" }, stay.Skip(10).Take(6));

            // A stay from 29 September to 2 October takes two nights at September's 120 and one at October's 150.
            await FullStay(9780);
            // The dates are moved after FullStay, since FullStay always places its stay on 2 to 5
            // September.
            await Run("UPDATE SdReservations SET DateArrival = '2031-09-29 00:00:00.000', DateDepart = '2031-10-02 00:00:00.000' WHERE ReservationID = @ID", 9780);
            await Insert("SdMonthRates", new { MonthRateID = 9780, VenueID = 1, RateNameID = 9780, ProductTypeID = 9780, RateType = 0, IsActive = true, IsPackage = false, MonthVal = 9, YearVal = 2031, Unit = string.Join(",", Enumerable.Repeat("120", 30)) });
            await Insert("SdMonthRates", new { MonthRateID = 9782, VenueID = 1, RateNameID = 9780, ProductTypeID = 9780, RateType = 0, IsActive = true, IsPackage = false, MonthVal = 10, YearVal = 2031, Unit = string.Join(",", Enumerable.Repeat("150", 31)) });
            var crossing = Row(await Rows("RevenueForecastReport?pStartDate=2031-09-01&pEndDate=2031-09-30&pComplimentary=true", new[] { new { TypeID = 9780 } }), "9780");
            Assert.Equal("R 390.00", crossing[14]);
        }

        [Theory]
        [InlineData(9766, "AccountDepositsReceivedReport")]
        [InlineData(9768, "AccountDepositsAppliedReport")]
        public async Task AccountDepositsListTheDepositsOnPatronAccounts(int pID, string pRoute)
        {
            // The cases step by two because Patron(pID + 1) takes the next number.
            await FullStay(pID);
            await Patron(pID + 1);
            await Insert("SdlPaymentTypes", new { PaymentTypeID = pID, Name = "Cash " + pID, ShowRefund = false });
            // A deposit of -250 on patron account pID + 1, tied to reservation pID and taken by
            // user pID + 1.
            await Insert("SdTransactions", new { TransactionID = pID * 100 + 99, AccountID = pID + 1, ReservationID = pID, PaymentTypeID = pID, IsDeposit = true, Amount = -250m, Tax1 = 0m, Quantity = 1, DateEffective = new DateTime(2031, 6, 9), DateCreated = new DateTime(2031, 6, 9), VenueID = 1, Comments = "Deposit " + pID, UserID = pID + 1 });
            var deposit = Row(await Rows(pRoute + "?pStartDate=2031-06-01&pEndDate=2031-06-30"), "Deposit " + pID);
            // After four cells come the patron account and the surname of the reservation's guest.
            Assert.Equal(new[] { "Patron " + (pID + 1), "Guest" + pID }, deposit.Skip(4).Take(2));
            // Then the amount, the user's name and the reservation's status, Status 1.
            Assert.Equal(new[] { "-R 250.00", "Cle Rk" + (pID + 1), "Status 1" }, deposit.Skip(9).Take(3));
        }

        [Fact]
        public async Task CoversGivesEachTabsSalesPerCover()
        {
            await Sales(9906);
            // The terminal's RevGroup takes the ID, and so does the tab through
            // Open_POSTerminalID.
            await Insert("SdPOSTerminals", new { TerminalNo = 9906, RevGroup = 9906 });
            await Run("UPDATE SdPosTabs SET Covers = 4, IsDeleted = 0, Open_POSTerminalID = @ID WHERE PosTabID = @ID", 9906);
            var tab = Row(await Rows("CoversReport?pStartDate=2031-11-01&pEndDate=2031-11-30"), "Take Out 9906");
            Assert.Equal("9906", tab[1]);
            // 4 covers, sales 75.00 twice, 0.00 twice, and 75 ÷ 4 = 18.75 a cover.
            Assert.Equal(new[] { "4", "R 75.00", "R 75.00", "R 0.00", "R 0.00", "R 18.75" }, tab.Skip(4));
        }

        [Fact]
        public async Task POSReturnsListTheReturnedItemsAndTheirSheetOpens()
        {
            await Sales(9907);
            await Insert("SdUsers", new { UserID = 9907, Username = "user9907", FirstName = "Wai", LastName = "Ter", IsActive = true });
            // One unit returned on 3 November at -15, with ReturnedReason Spilt and user 9907.
            await Insert("SdTransactions", new { TransactionID = 99079, ProductID = 9907, PosTabID = 9907, Amount = -15m, Tax1 = 0m, Quantity = -1, DateEffective = new DateTime(2031, 11, 3), DateCreated = new DateTime(2031, 11, 3), ReturnedDate = new DateTime(2031, 11, 3, 12, 0, 0), ReturnedReason = "Spilt", UserID = 9907, StockUpdated = true, VenueID = 1 });
            // After the first cell come product, amount, tab, user, Yes and the reason.
            Assert.Equal(new[] { "Soda 9907", "-R 15.00", "Take Out 9907", "Wai Ter", "Yes", "Spilt" }, Row(await Rows("POSReturnsGetViewer?pStartDate=2031-11-01&pEndDate=2031-11-30"), "Soda 9907").Skip(1));
            Assert.Contains("Spilt", await Sheet("POSReturnsGetBytes?pStartDate=2031-11-01&pEndDate=2031-11-30"));
        }

        [Fact]
        public async Task DetailedCancelledReservationsListTheCancelledStays()
        {
            await FullStay(9787);
            // IsActive 0 together with a cancel date, user and reason marks the stay cancelled on
            // 15 August.
            await Run("UPDATE SdReservations SET IsActive = 0, CancelDate = '2031-08-15', Cancel_UserID = @ID, CancelReason = 'Changed plans' WHERE ReservationID = @ID", 9787);
            var stay = Row(await Rows("DetailedCancelledReservationsReport?pStartDate=2031-09-01&pEndDate=2031-09-30&pByArrival=true&pByCancelled=false"), "9787");
            // The guest shows surname first, and the cancelling user likewise as Rk Cle.
            Assert.Equal(new[] { "Guest9787 Ann" }, stay.Skip(2).Take(1));
            // Adults, children, rate, the account twice (agent and other account are the same) and
            // the cancelling user.
            Assert.Equal(new[] { "2", "1", "Rack 9787", "Tours 9787", "Tours 9787", "Rk Cle" }, stay.Skip(5).Take(6));
            Assert.Equal("Changed plans", stay[12]);
        }

        [Fact]
        public async Task CancelledReservationsListTheCancelledStaysWithTheirReason()
        {
            await FullStay(9788);
            await Run("UPDATE SdReservations SET IsActive = 0, CancelDate = '2031-08-15', Cancel_UserID = @ID, CancelReason = 'No flights' WHERE ReservationID = @ID", 9788);
            using HttpClient client = mFactory.CreateClient();
            // The route is read with GET and answers JSON whose property names start in lower
            // case, as the keys below show.
            var cancelled = JsonConvert.DeserializeObject<List<Dictionary<string, object>>>(await client.GetStringAsync(WEBAPI.Program.PathBase + "/GetCancelledReservationStruct?pFutureChecked=false"));
            var stay = Assert.Single(cancelled, c => Convert.ToInt32(c["reservationID"]) == 9788);
            Assert.Equal(new object[] { "Ann Guest9788", "Room 9788", "No flights" }, new[] { stay["guestName"], stay["roomName"], stay["cancelReason"] });
        }

        [Fact]
        public async Task ReservationExportListsTheGuestsAndTheirStays()
        {
            await Statuses();
            await Stay(9789, new DateTime(2032, 1, 2), new DateTime(2032, 1, 5), 2, 1);
            await Insert("SdlTitles", new { TitleID = 9789, Name = "Ms" });
            await Insert("SdlReservationText3s", new { ReservationText3ID = 9789, Name = "Text 9789" });
            // Title and reservation text 3 are set only on 9789.
            await Run("UPDATE SdContacts SET TitleID = @ID WHERE ContactID = @ID; UPDATE SdReservations SET ReservationText3ID = @ID WHERE ReservationID = @ID", 9789);
            // A guest with no title is listed too, with the title left blank.
            await Stay(9780, new DateTime(2032, 1, 3), new DateTime(2032, 1, 4), 1, 0);
            var rows = await Rows("ReservationExportReport?pStartDate=2032-01-01&pEndDate=2032-01-31", new { Arrival = true, Confirmed = true });
            // The untitled guest's first cells are an empty title, first name and surname.
            Assert.Equal(new[] { "", "Ann", "Guest9780" }, Row(rows, "Guest9780").Take(3));
            var stay = Row(rows, "Guest9789");
            Assert.Equal(new[] { "Ms", "Ann", "Guest9789" }, stay.Take(3));
            // Room, adults and children follow from cell 22 of the export row.
            Assert.Equal(new[] { "Room 9789", "2", "1" }, stay.Skip(22).Take(3));
            Assert.Contains("Text 9789", stay);
        }

        [Fact]
        public async Task POSIncomeAnalysisGivesTheProductsSalesCostAndProfit()
        {
            await Sales(9908);
            // pGroupBy=0 lists products in category 9908.
            var product = Row(await Rows("POSIncomeAnalysisReport?pStartDate=2031-11-01&pEndDate=2031-11-30&pCategoryID=9908&pSubCategoryID=-1&pGroupBy=0"), "Soda 9908");
            Assert.Equal("5 x Units", product[3]);
            // The nine cells from index 7 are cost 25.00, average price 15.00, sales 75.00 and
            // profit 50.00 (each twice), then the 66.67% margin.
            Assert.Equal(new[] { "R 25.00", "R 25.00", "R 15.00", "R 15.00", "R 75.00", "R 75.00", "R 50.00", "R 50.00", "66.67%" }, product.Skip(7));
        }

        [Fact]
        public async Task POSIncomeAnalysisListsAProductWhoseSalesWereAllReturned()
        {
            await Sales(9930);
            // A return of -5 units for -75 on 4 November cancels both sales.
            await Insert("SdTransactions", new { TransactionID = 99303, ProductID = 9930, StorageAreaID = 9930, PosTabID = 9930, CategoryID = 9930, Amount = -75m, Tax1 = 0m, Quantity = -5, CostPrice = 5m, ProductTypeType = 1, DateEffective = new DateTime(2031, 11, 4), DateCreated = new DateTime(2031, 11, 4), VenueID = 1 });
            var product = Row(await Rows("POSIncomeAnalysisReport?pStartDate=2031-11-01&pEndDate=2031-11-30&pCategoryID=9930&pSubCategoryID=-1&pGroupBy=0"), "Soda 9930");
            // The product is still listed, with a net quantity of 0.
            Assert.Equal("0 x Units", product[3]);
        }

        [Theory]
        [InlineData(9909, "StockOnHandReport?pStorageAreaID=9909&pCategoryID=9909&pSubCategoryID=-1&pShowBulkProducts=false", 9, "R 80.00")]
        [InlineData(9910, "StockMarginsReport?pStorageAreaID=9910&pCategoryID=9910&pIsAllProducts=true", 11, "R 10.00")]
        public async Task StockOnHandAndMarginsValueTheAreasStock(int pID, string pRoute, int pCostColumn, string pCost)
        {
            await Sales(pID);
            // Eight units on hand at 10 in the sales' storage area.
            await Insert("SdlGoodsOnHand", new { GoodsOnHandID = pID, ProductID = pID, StorageAreaID = pID, BalanceAvail = 8m, UnitCost = 10m, DateTimeReceived = new DateTime(2031, 10, 10) });
            // The received detail gives the product a last cost of 10.
            await Insert("SdlGoodsReceivedDetail", new { GoodsID = pID, OrderNumber = "PO" + pID, ProductID = pID, NumUnitsReceived = 10m, UnitPrice = 10m, TaxPerc = 0m, NumUnitsReturned = 0m });
            var product = Row(await Rows(pRoute), "Soda " + pID);
            Assert.Contains("Bar " + pID, product);
            Assert.Contains("8", product);
            // Cell 9 of the stock on hand row holds its value, 8 × 10 = 80.00. Cell 11 of the
            // margins row holds the cost, 10.00.
            Assert.Equal(pCost, product[pCostColumn]);
        }

        [Fact]
        public async Task StockOnHandCountsASmallerUnitsStockOnceInTheTotalCost()
        {
            await Sales(9931);
            await Insert("SdlProducts", new { ProductID = 99310, Name = "Glass 9931", StockItem = true, IsActive = true, IsBulkProduct = false, ProductTypeID = 9931, SalesQuantity = 1m });
            // The case 9931 is made to hold 12 glasses of product 99310.
            await Run("UPDATE SdlProducts SET SalesQuantity = 12, SmallUnitProductID = 99310 WHERE ProductID = @ID", 9931);
            await Insert("SdlGoodsOnHand", new { GoodsOnHandID = 9931, ProductID = 9931, StorageAreaID = 9931, BalanceAvail = 8m, UnitCost = 10m, DateTimeReceived = new DateTime(2031, 10, 10) });
            await Insert("SdlGoodsOnHand", new { GoodsOnHandID = 99310, ProductID = 99310, StorageAreaID = 9931, BalanceAvail = 4m, UnitCost = 2m, DateTimeReceived = new DateTime(2031, 10, 10) });
            var rows = await Rows("StockOnHandReport?pStorageAreaID=9931&pCategoryID=9931&pSubCategoryID=-1&pShowBulkProducts=false");
            var total = rows.Last(r => r.Contains("Total Cost Value :"));
            // 8 cases × 10 + 4 glasses × 2 = 88. The glasses' own stock is added once, and the
            // figure is shown without a currency prefix.
            Assert.Equal("88", total[total.IndexOf("Total Cost Value :") + 1]);
        }

        [Fact]
        public async Task SummarisedByProductTypeTotalsEachCategorysSales()
        {
            await Sales(9911);
            var category = Row(await Rows("GetSummarisedByProdTypeReport?pStartDate=2031-11-01&pEndDate=2031-11-30&pMainCategory=true"), "Drinks 9911");
            // Both sales under the main category Drinks 9911: 5 units for 75.00, repeated in the
            // last cell as the total.
            Assert.Equal(new[] { "5", "R 75.00" }, category.Skip(1).Take(2));
            Assert.Equal("R 75.00", category.Last());
        }

        [Fact]
        public async Task PerDayByProductTypeSpreadsTheCategorysSalesOverTheDays()
        {
            await Sales(9912);
            var category = Row(await Rows("GetPerDayProdTypeReport?pStartDate=2031-11-01&pEndDate=2031-11-30&pIncludeInActive=true&pMainCategory=true"), "Drinks 9912");
            // From 1 November: 0.00, then 30.00 on the 2nd and 45.00 on the 3rd, then 0.00; the
            // last cell totals 75.00.
            Assert.Equal(new[] { "R 0.00", "R 30.00", "R 45.00", "R 0.00" }, category.Skip(1).Take(4));
            Assert.Equal("R 75.00", category.Last());
        }

        [Fact]
        public async Task OutstandingBalancesAreTheGuestAndCompanyBalancesAndTheirSheetOpens()
        {
            await FullStay(9790);
            // The balances are set directly on the reservation.
            await Run("UPDATE SdReservations SET BalanceGuest = 120, BalanceCompany = 30 WHERE ReservationID = @ID", 9790);
            var stay = Row(await Rows("OutstandingBalancesReport?pStartDate=2031-09-01&pEndDate=2031-09-30&pReservationStatus=1"), "9790");
            Assert.Equal("Room 9790", stay[1]);
            // After four cells: guest, account, guest balance, company balance and 120 + 30 =
            // 150.00.
            Assert.Equal(new[] { "Ann Guest9790", "Tours 9790", "R 120.00", "R 30.00", "R 150.00" }, stay.Skip(4));
            Assert.Contains("Ann Guest9790", await Sheet("OutstandingBalancesGetBytes?pStartDate=2031-09-01&pEndDate=2031-09-30&pReservationStatus=1"));
        }

        [Fact]
        public async Task GroupForecastListsTheGroupsStaysWithTheirBalances()
        {
            await FullStay(9791);
            // The stay is made its own group under the name Choir.
            await Run("UPDATE SdReservations SET Group_ReservationID = @ID, GroupName = 'Choir', BalanceGuest = 120, BalanceCompany = 30 WHERE ReservationID = @ID", 9791);
            var stay = Row(await Rows("GroupForecastReport?pStartDate=2031-09-01&pEndDate=2031-09-30"), "9791");
            Assert.Equal(new[] { "Choir", "Tours 9791", "Tours 9791" }, stay.Skip(2).Take(3));
            // Adults, children, an empty cell, then 120.00, 30.00 and 150.00 as in the outstanding
            // balances report.
            Assert.Equal(new[] { "2", "1", "", "R 120.00", "R 30.00", "R 150.00" }, stay.Skip(7));
        }

        [Fact]
        public async Task ThreeMonthForecastCountsTheRoomNightsOfEachReservationType()
        {
            await Statuses();
            await Stay(9792, new DateTime(2032, 2, 2), new DateTime(2032, 2, 5), 2, 0);
            // The type's Name is FIT for every run, so the row is found by the Description FIT
            // 9792.
            await Insert("SdlReservationTypes", new { ReservationTypeID = 9792, Name = "FIT", Description = "FIT 9792", IsActive = true, IsComplimentary = false });
            await Run("UPDATE SdReservations SET ReservationTypeID = @ID WHERE ReservationID = @ID", 9792);
            var rows = await Rows("ThreeMonthForecastReport?pMonthID=1&pPackage=false&pYear=2032");
            // The stay's 2 to 5 February gives 3 room nights (RN) in the first figure and again in
            // the last total; all other figures are 0.
            Assert.Equal(new[] { "RN", "3", "0", "", "0", "0", "", "0", "0", "", "3", "0" }, Row(rows, "FIT 9792").Skip(1));
        }

        [Fact]
        public async Task MonthlyAnalysisGivesEachProductsSalesOfTheMonth()
        {
            await FullStay(9793);
            // The flags switch on each section of the analysis. The room's product row carries the
            // 300.00 charge in cell 1.
            var rows = await Rows("GetMontlhyAnalysisReport?pStartDate=2031-09-01&pHeldBF=true&pReceived=true&pApplied=true&pHeldCF=true&pAccomIncome=true");
            Assert.Equal("R 300.00", Row(rows, "Room 9793 - ")[1]);
        }

        [Fact]
        public async Task TimeAndAttendanceGivesEachShiftsTimeAndWage()
        {
            await Insert("SdUsers", new { UserID = 9794, Username = "user9794", FirstName = "Shi", LastName = "Ft9794", IsActive = true });
            await Insert("SdTimeAndAttendance", new { UserID = 9794, DateTimeClockin = new DateTime(2032, 3, 4, 8, 0, 0), DateTimeClockout = new DateTime(2032, 3, 4, 16, 30, 0), Rate = 20m });
            var shift = Row(await Rows("GenerateTimeAndAttendanceReport?pStartDate=2032-03-01&pEndDate=2032-03-31"), "Shi Ft9794");
            // 8:00 to 16:30 is 8 hours 30 minutes.
            Assert.Equal("8 hours, 30 minutes", shift[3]);
            // 8.5 hours × 20 = 170, shown with no space after the R.
            Assert.Equal(new[] { "R20.00", "R170.00" }, shift.Skip(9));
        }

        [Fact]
        public async Task ActivityScheduleListsTheGuestsOnEachDaysPage()
        {
            await FullStay(9795);
            // The reservation is linked to its contact, as in the weekly report test.
            await Insert("SxReservationContacts", new { ReservationID = 9795, ContactID = 9795 });
            var rows = (await Rows("ActivityScheduleReport?pStartDate=2031-09-02&pEndDate=2031-09-03", new[] { new { TypeID = 9795 } })).Where(r => r[0] == "Room 9795").ToList();
            // The range of 2 and 3 September gives one page, and one row, per day.
            Assert.Equal(2, rows.Count);
            Assert.Equal(new[] { "Ann Guest9795", "Tours 9795" }, rows[0].Skip(1).Take(2));
            // Cells 5 and 17 both show 3, the stay's 2 adults and 1 child.
            Assert.Equal(new[] { "3", "3" }, new[] { rows[0][5], rows[0][17] });
        }

        [Fact]
        public async Task IncomeAnalysisByRoomGivesEachRoomsReservationsAndCharges()
        {
            await FullStay(9796);
            // Started on 10 September, the report still gives the room 1.00 reservation and
            // 300.00, so the whole month is covered.
            Assert.Equal(new[] { "Room 9796", "1.00", "300.00" }, Row(await Rows("GetIncomeAnalRoomReport?pStartDate=2031-09-10&pComplimentary=true&pGhostHouse=true&pHourly=true&pTaxInclusive=true"), "Room 9796"));
        }

        [Fact]
        public async Task StockTakeListListsTheScheduledProductsByCategoryAndItsSheetOpens()
        {
            await Sales(9913);
            // One scheduled count of Soda 9913 in area 9913 under schedule 9913.
            await Insert("SdlStockTake", new { StockTakeID = 9913, ScheduleID = 9913, ProductID = 9913, ProductTypeID = 9913, StorageAreaID = 9913 });
            var rows = await Rows("StockTakeListToReport?pScheduleID=9913&pStorageAreaID=9913&pOrderBy=Category");
            // Ordered by category, the category heading comes before the product; other rows have
            // an empty first cell.
            Assert.Equal(new[] { "Drinks 9913", "Soda 9913" }, rows.Where(r => r[0] != "").Select(r => r[0]));
            Assert.Equal("Units", Row(rows, "Soda 9913")[2]);
            Assert.Contains("Soda 9913", await Sheet("StockTakeListGetBytes?pScheduleID=9913&pStorageAreaID=9913&pOrderBy=Category"));
        }

        [Fact]
        public async Task RecipeProductsListEachRecipesLinesAndCostAndItsSheetOpens()
        {
            await Sales(9914);
            await Insert("SdlProducts", new { ProductID = 99140, Name = "Mix 9914", IsActive = true, IsRecipe = true, ProductTypeID = 9914 });
            // The recipe Mix 9914 takes 2 of Soda 9914 at a cost price of 10, dated from 2020.
            await Insert("SdlRecipeProductsQty", new { RecipeID = 99140, ProductID = 9914, Qty = 2m, CostPrice = 10m, DateFrom = new DateTime(2020, 1, 1) });
            var rows = await Rows("RecipeProductsReport?pRecalculate=false&pActiveUserID=1&pPrintHeader=false");
            int line = rows.FindIndex(r => r[0] == "Soda 9914");
            // The recipe's line shows the quantity as 2 -  Units, with two spaces, and its cost
            // 10.00.
            Assert.Equal(new[] { "Soda 9914", "2 -  Units", "R 10.00" }, rows[line]);
            // The first Recipe Cost Price row after the line is 10.00, from its one line.
            Assert.Equal("R 10.00", rows.Skip(line).First(r => r[1].StartsWith("Recipe Cost Price"))[2]);
            Assert.Contains("Mix 9914", await Sheet("RecipeProductsGetBytes?pRecalculate=false&pActiveUserID=1"));
        }

        [Fact]
        public async Task ProductListListsTheMenuProductsOfTheSellingCategory()
        {
            await Sales(9915);
            // Type 8 is given to the product's own category, along with the description Fizzy.
            await Run("UPDATE SdlProductTypes SET ProductTypeType = 8 WHERE ProductTypeID = @ID; UPDATE SdlProducts SET Description = 'Fizzy' WHERE ProductID = @ID", 9915);
            await Insert("SdlSalesProductTypes", new { SalesProductTypeID = 9915, Name = "Menu 9915", IsActive = true });
            // The product is linked to the selling category Menu 9915.
            await Insert("SxSalesCategoryProducts", new { ProductID = 9915, SalesProductTypeID = 9915 });
            var product = Row(await Rows("ProductListReport?pNotActive=false&pByProduct=true&pCategoryID=9915&pSubCategoryID=-1&pMainCategory=false"), "Soda 9915");
            // Name, description, own category, an empty cell, then the selling category.
            Assert.Equal(new[] { "Soda 9915", "Fizzy", "Drinks 9915", "", "Menu 9915" }, product.Take(5));
        }

        [Fact]
        public async Task ByGLCodesTotalsTheChargesOfEachCode()
        {
            await FullStay(9797);
            // The GL code is linked to the room's product.
            await Insert("SdlGLCodes", new { GLCodeID = 9797, GLAccount = "GL9797", ProductID = 9797 });
            var rows = await Rows("ByGLCodesReportGetViewer?pStartDate=2031-09-01&pEndDate=2031-09-30", new { InclCompTypes = true, ProductTypeIDs = new[] { 9797 } });
            // The code's row: code, 300.00, 0.00 and 300.00.
            Assert.Equal(new[] { "GL9797", "R 300.00", "R 0.00", "R 300.00" }, Row(rows, "GL9797"));
        }

        [Fact]
        public async Task UsersSelectedListsTheTransactionsOfTheChosenProduct()
        {
            await FullStay(9798);
            // TransOptionsID picks product 9798, with -1 for every user and account.
            var rows = await Rows("GetUsersSelectedReport?pStartDate=2031-09-01&pEndDate=2031-09-30", new { UserID = -1, AccountID = -1, ByDateRadio = 0, CategoryTypeSelection = 0, TransOptionsID = 9798, FilterBySelection = 0, DetailedTrans = true });
            // After five cells: product, an empty cell, quantity 3, 0.00 and 300.00.
            Assert.Equal(new[] { "Room 9798", "", "3", "R 0.00", "R 300.00" }, Row(rows, "9798").Skip(5).Take(5));
            // Cell 9 of the Total row is 300.00.
            Assert.Equal("R 300.00", Row(rows, "Total")[9]);
        }

        [Fact]
        public async Task DailyPrepSheetSumsEachStorageAreasSales()
        {
            await Insert("SdlStorageAreas", new { AreaID = 961, Name = "Cellar 961", IsActive = true });
            await Insert("SdlProducts", new { ProductID = 961, Name = "Lager 961", StockItem = true, IsActive = true });
            await Insert("SdTransactions", new { TransactionID = 96101, ProductID = 961, StorageAreaID = 961, PosTabID = 5, Amount = 30m, Quantity = 2, DateEffective = new DateTime(2031, 3, 2), StockUpdated = true });
            await Insert("SdTransactions", new { TransactionID = 96102, ProductID = 961, StorageAreaID = 961, PosTabID = 6, Amount = 45m, Quantity = 3, DateEffective = new DateTime(2031, 3, 3), StockUpdated = false });
            // The April sale of 99 falls outside the range.
            await Insert("SdTransactions", new { TransactionID = 96103, ProductID = 961, StorageAreaID = 961, PosTabID = 6, Amount = 99m, Quantity = 9, DateEffective = new DateTime(2031, 4, 3), StockUpdated = false });
            var rows = await Rows("DailyPrepSheetReport?pStartDate=2031-03-01&pEndDate=2031-03-31");
            // The two March sales for area 961 are summed: 30 + 45 = 75.00 over 2 + 3 = 5 units.
            Assert.Equal(new[] { "Lager 961", "R 75.00", "5" }, Row(rows, "Lager 961").Take(3));
        }
    }
    /// <summary>
    /// The own website report, whose venues' names come from the company's web services (their
    /// stand-in here).
    /// </summary>
    public class OwnWebsiteReportTests : ServerTests<WebServicesTests.Services>, IDisposable
    {
        /// <summary>
        /// The web services fixture is injected by xUnit and handed to the base.
        /// </summary>
        public OwnWebsiteReportTests(WebServicesTests.Services pServices) : base(pServices)
        {
        }

        public void Dispose()
        {
            // As in the class above, Forget runs after each test.
            Forget();
        }

        [Fact]
        public async Task OwnWebsiteListsTheWebsitesStaysUnderTheirVenuesName()
        {
            await StockAndReservationReportTests.FullStay(9799);
            // FromVenueID 1 is the venue number that the answer below names.
            await Run("UPDATE SdReservations SET FromOwnWebsite = 1, WebResNumber = 'S-9799', FromVenueID = 1 WHERE ReservationID = @ID", 9799);
            using HttpClient standIn = new HttpClient();
            (await standIn.PostAsync(mFactory.StandIn.Urls.First() + "/_answers/GarletorAPI/GarletorVenue/GetVenueNamesFromSHD", new StringContent("[\"1,Own Site\"]", Encoding.UTF8, "application/json"))).EnsureSuccessStatusCode();
            Venue();
            using HttpClient client = mFactory.CreateClient();
            // The report is posted with the Arrival and Confirmed choices as its JSON body.
            HttpResponseMessage answer = await client.PostAsync(WEBAPI.Program.PathBase + "/OwnWebsiteReport?pStartDate=2031-09-01&pEndDate=2031-09-30", new StringContent("{\"Arrival\":true,\"Confirmed\":true}", Encoding.UTF8, "application/json"));
            string text = await answer.Content.ReadAsStringAsync();
            // The response text is the assertion's message, so a failed call shows what the server
            // answered.
            Assert.True(answer.IsSuccessStatusCode, text);
            // The report has one section for each venue. Single picks the section holding stay
            // 9799.
            var venue = JsonConvert.DeserializeObject<ReportModel>(text).Sections.Single(s => s.Rows.Any(r => r.Cells.Any(c => c.Text == "9799")));
            // The section's first column heading is the name returned for venue 1.
            Assert.Equal("Own Site", venue.Columns[0].Text);
            var stay = venue.Rows.Single(r => r.Cells.Any(c => c.Text == "9799")).Cells.Select(c => c.Text).ToList();
            Assert.Contains("Ann Guest9799", stay);
            Assert.Contains("R 300.00", stay);
        }
    }
}
