/*
 * Tests channel management's calls to the company's web services, whose test server's base URL is
 * kept in mStandIn. A test first posts what a route should answer, either under /_answers/ plus
 * the route's path or straight to the route's path for data it lists. It then calls the channel
 * classes or the server's own routes, and reads back what an upload sent with a GET on the same
 * path. Tests that need local data call Venue and seed tables with Run. rateRules and inactiveRule
 * build the rule sets for room type 3.
 */
using System.Text;
using ChannelManagement;
using Newtonsoft.Json.Linq;

namespace Tests
{
    /// <summary>
    /// Channel management's uploads to the company's web services, kept by the stand-in of
    /// stubs/WebServices, and its reads of what the services keep.
    /// </summary>
    public class ChannelManagementTests : ServerTests<WebServicesTests.Services>
    {
        /// <summary>
        /// The first URL the test web-services server listens on.
        /// </summary>
        private readonly string mStandIn;

        public ChannelManagementTests(WebServicesTests.Services pServices) : base(pServices)
        {
            // pServices is also passed to the base class; the server's own routes are reached
            // through mFactory.
            mStandIn = pServices.StandIn.Urls.First();
        }

        private static StringContent json(object pBody)
        {
            // Serializes with Newtonsoft.Json into a UTF-8 body with the application/json content
            // type.
            return new StringContent(JsonConvert.SerializeObject(pBody), Encoding.UTF8, "application/json");
        }

        [Fact]
        public async Task UploadOpportunityHandsTheOpportunityToTheChannelServiceAndAnswersWhatItSaid()
        {
            using HttpClient standIn = new HttpClient();
            // What the channel service answers an upload: its result and its message.
            (await standIn.PostAsync(mStandIn + "/_answers/MVT/AirBNB/UploadBDCPromotions", json(new object[] { false, "Opportunity 4471 is closed" }))).EnsureSuccessStatusCode();

            using HttpClient client = mFactory.CreateClient();
            // The server's route passes the opportunity on to the channel service and answers with
            // the result and message posted above.
            HttpResponseMessage answer = await client.PostAsync(WEBAPI.Program.PathBase + "/UploadOpportunity", json(new { OpportunityID = 4471, Name = "Genius week" }));
            answer.EnsureSuccessStatusCode();
            JObject response = JObject.Parse(await answer.Content.ReadAsStringAsync());
            // False and the message come from the posted answer, not from the server, which shows
            // the answer is passed through.
            Assert.False((bool)response["result"]);
            Assert.Equal("Opportunity 4471 is closed", (string)response["messageText"]);

            // A GET on the route's path returns the body the upload sent, with the opportunity's
            // ID and name unchanged.
            JObject kept = JObject.Parse(await standIn.GetStringAsync(mStandIn + "/MVT/AirBNB/UploadBDCPromotions"));
            Assert.Equal(4471, (int)kept["OpportunityID"]);
            Assert.Equal("Genius week", (string)kept["Name"]);
        }

        private static Rates.RateRuleValues inactiveRule()
        {
            // No weekday is set and Active is left unset.
            return new Rates.RateRuleValues { WeekDays = new Rates.RateRuleWeekDays() };
        }

        /// <summary>
        /// The rules of room type 3: pCloseRoom and pMinLengthOfStay, the others inactive.
        /// </summary>
        private static Rates.RateRules rateRules(Rates.RateRuleValues pCloseRoom, Rates.RateRuleValues pMinLengthOfStay)
        {
            // Only CloseRoom and MinLengthOfStay carry values; the other five rules are inactive.
            return new Rates.RateRules
            {
                ProductTypeID = 3,
                CloseRoom = pCloseRoom,
                MinLengthOfStay = pMinLengthOfStay,
                MaxLengthOfStay = inactiveRule(),
                ClosedOnArrival = inactiveRule(),
                ClosedOnDeparture = inactiveRule(),
                MinAdvance = inactiveRule(),
                MaxAdvance = inactiveRule()
            };
        }

        [Fact]
        public async Task RateRulesUploadedInPiecesAreListedAgainAsOneRulePerUpload()
        {
            // Both rules cover Monday 5 to Sunday 18 January 2026. Closed has no weekdays, while
            // minimum stay applies on Friday and Saturday only, which are the 9th–10th and the
            // 16th–17th.
            Rates.RateRules data = rateRules(
                // Closed for the whole span, every day.
                new Rates.RateRuleValues { RuleType = 0, Active = true, Value = 1, FromDate = new DateTime(2026, 1, 5), ToDate = new DateTime(2026, 1, 18), PublicRateID = 21, WeekDays = new Rates.RateRuleWeekDays() },
                // Two nights at least, on Fridays and Saturdays only: a piece in each week.
                new Rates.RateRuleValues { RuleType = 1, Active = true, Value = 2, FromDate = new DateTime(2026, 1, 5), ToDate = new DateTime(2026, 1, 18), PublicRateID = 21, WeekDays = new Rates.RateRuleWeekDays { Friday = true, Saturday = true } });

            Assert.True(await Rates.UploadRateRules(data, 12, 5, 30, 1));

            using HttpClient standIn = new HttpClient();
            JArray uploaded = JArray.Parse(await standIn.GetStringAsync(mStandIn + "/PMS2WEB/RateRule/UploadRateRulesInfo"));
            // The close rule goes up as one span. The weekday rule goes up as one Friday–Saturday
            // span per week, so 3 uploads in all.
            Assert.Equal(new[] { "2026-01-05..2026-01-18", "2026-01-09..2026-01-10", "2026-01-16..2026-01-17" },
                uploaded.Select(R => ((DateTime)R["FromDate"]).ToString("yyyy-MM-dd") + ".." + ((DateTime)R["ToDate"]).ToString("yyyy-MM-dd")));
            Assert.All(uploaded, R => Assert.Equal(3, (int)R["ProductTypeID"]));
            // Both pieces of the weekday rule carry the same Guid.
            Assert.Equal((Guid)uploaded[1]["Guid"], (Guid)uploaded[2]["Guid"]);

            // The service lists what it keeps as rules of the venue's channel and rate.
            int id = 100;
            // Reshapes the uploaded rows into what the listing route answers, with RateRuleID 100,
            // 101 and 102 in upload order.
            var listed = uploaded.Select(R => new
            {
                RateRuleID = id++,
                ProductTypeID = (int)R["ProductTypeID"],
                Guid = (Guid)R["Guid"],
                FromDate = (DateTime)R["FromDate"],
                ToDate = (DateTime)R["ToDate"],
                RuleType = (int)R["Type"],
                RuleValue = (int)R["Value"],
                OffsetType = (string)R["OffsetType"],
                DateCreated = new DateTime(2026, 1, 1),
                PublicRateID = (int)R["PublicRateID"],
                IsActive = (bool)R["IsActive"]
            }).ToList();
            (await standIn.PostAsync(mStandIn + "/PMS2WEB/RateRule/GetVenueChannelRateRules?pVenueID=12&pChannelID=5&pPublicRateID=21&pChannelPropertyID=30", json(listed))).EnsureSuccessStatusCode();

            // Arguments are room type 3 and rate 21, then the same venue 12, channel 5 and
            // property 30 as the listing URL.
            List<Rates.UploadedRateRule> rules = await Rates.GetUploadedRateRules(3, 21, 12, 5, 30);

            // The two pieces sharing a Guid come back as one rule, so three rows become two rules.
            Assert.Equal(2, rules.Count);
            // The close rule's value shows as "Yes", with its span to the 18th and no weekdays.
            Assert.Equal("Yes", rules[0].Value);
            Assert.Equal(new DateTime(2026, 1, 18), rules[0].ToDate);
            Assert.Empty(rules[0].WeekDays);
            // The merged rule keeps the ID of its first piece, 101, and runs from that piece's
            // start (the 9th) to the last piece's end (the 17th), with its days Friday and
            // Saturday.
            Assert.Equal(101, rules[1].RateRuleID);
            Assert.Equal("2", rules[1].Value);
            Assert.Equal(new DateTime(2026, 1, 9), rules[1].FromDate);
            Assert.Equal(new DateTime(2026, 1, 17), rules[1].ToDate);
            Assert.Equal(new[] { "Friday", "Saturday" }, rules[1].WeekDays.OrderBy(D => D));

            // Another room type has none of them.
            Assert.Empty(await Rates.GetUploadedRateRules(4, 21, 12, 5, 30));
        }

        [Fact]
        public async Task RateRulesThatTheChannelRefusesAnswerFalse()
        {
            using HttpClient standIn = new HttpClient();
            (await standIn.PostAsync(mStandIn + "/_answers/PMS2WEB/RateRule/UploadRateRulesInfo", json(false))).EnsureSuccessStatusCode();
            // The finally sets the answer back to true, so later uploads in the run are accepted
            // again.
            try
            {
                Rates.RateRules data = rateRules(inactiveRule(), new Rates.RateRuleValues { RuleType = 1, Active = true, Value = 3, FromDate = new DateTime(2026, 2, 2), ToDate = new DateTime(2026, 2, 8), WeekDays = new Rates.RateRuleWeekDays() });

                // The channel's false answer becomes the method's false result.
                Assert.False(await Rates.UploadRateRules(data, 12, 5, 30, 1));
            }
            finally
            {
                (await standIn.PostAsync(mStandIn + "/_answers/PMS2WEB/RateRule/UploadRateRulesInfo", json(true))).EnsureSuccessStatusCode();
            }
        }

        [Fact]
        public async Task RoomRateAvailabilityOverAMonthEndAnswersTheDaysOfAMonthWithoutRatesWithoutRates()
        {
            // Room type 926 with one room and rate 926 of 100 + the day for January 2027 only.
            Venue();
            // Unit holds 31 comma-separated values, day D at 100 + D, so the 30th is 130 and the
            // 31st is 131. There is no row for February 2027.
            await Run("INSERT INTO SdlProductTypes (ProductTypeID,Name,ProductTypeType) VALUES (926,'Garden rooms',0);" +
                "INSERT INTO SdlProducts (ProductID,Name,ProductTypeID,IsActive) VALUES (926,'Garden 1',926,1);" +
                "INSERT INTO SdMonthRates (MonthRateID,RateNameID,ProductTypeID,MonthVal,YearVal,RateType,IsActive,Unit) VALUES (926,926,926,1,2027,0,1,@Unit)", string.Join(",", Enumerable.Range(1, 31).Select(D => (100 + D).ToString())));

            // Asks for 30 January to 2 February 2027 on room type 926 and rate 926.
            var days = await new Rooms(1, -1, -1, false).RoomRateAvailability(1, new DateTime(2027, 1, 30), new DateTime(2027, 2, 2), 926, 0, 926);

            // January days carry their unit from the month row; the February days are still listed
            // but with no rate.
            Assert.Equal(new[] { "01-30 130", "01-31 131", "02-01 ", "02-02 " }, days.Select(D => D.Date.ToString("MM-dd ") + string.Join(",", D.Rate.Select(R => R.Unit))));
        }

        [Fact]
        public async Task WebRoomTypesOfAChannelTakeTheChannelsSettingsWhereItHasThem()
        {
            // Web room types 938 and 939; channel 938 has settings for 938 only.
            Venue();
            using HttpClient standIn = new HttpClient();
            (await standIn.PostAsync(mStandIn + "/WebServices/SdlRoomType/LoadRoomTypes?pVenueID=1&pChannelID=938", json(new[]
            {
                new { ProductTypeID = 938, MaxPax = 2, BedSetups = new[] { new { ChannelPropertyID = 7 }, new { ChannelPropertyID = 8 } }, Facilities = new object[0] },
                new { ProductTypeID = 939, MaxPax = 4, BedSetups = new[] { new { ChannelPropertyID = 8 } }, Facilities = new object[0] }
            }))).EnsureSuccessStatusCode();
            (await standIn.PostAsync(mStandIn + "/WebServices/SdlRoomType/GetChannelRoomTypes?pVenueID=1&pChannelID=938", json(new[] { new { ProductTypeID = 938, ChannelPropertyID = 7, MaxPax = 3 } }))).EnsureSuccessStatusCode();

            // The venue's web room types are merged with channel 938's settings.
            var types = await Rooms.GetRoomTypesFromWeb(1, 938);

            // Type 938 takes the channel's property 7 and MaxPax 3, and is left with one bed setup
            // of its two. Type 939 has no channel settings, so it has property 0, its own MaxPax 4
            // and its one setup.
            Assert.Equal(new[] { "938 7 3 1", "939 0 4 1" }, types.Select(T => $"{T.ProductTypeID} {T.ChannelPropertyID} {T.MaxPax} {T.BedSetups.Count}"));
        }

        [Fact]
        public async Task ICalendarRoomsListARoomNotYetLinkedToTheChannelWithExportOff()
        {
            // Chalets 931 and 932, online both; only 931 is linked to the iCalendar channel (580).
            Venue();
            // Two active rooms of one chalet type, both listed by DownloadRooms; only 931 appears
            // in the linked list below.
            await Run("INSERT INTO SdlProductTypes (ProductTypeID,Name,ProductTypeType) VALUES (931,'Chalets',0);" +
                "INSERT INTO SdlProducts (ProductID,Name,ProductTypeID,IsActive) VALUES (931,'Chalet 1',931,1);" +
                "INSERT INTO SdlProducts (ProductID,Name,ProductTypeID,IsActive) VALUES (932,'Chalet 2',931,1)");
            using HttpClient standIn = new HttpClient();
            (await standIn.PostAsync(mStandIn + "/WebServices/SdlRoom/DownloadRooms?venueID=1", json(SdlCache.Products.Select(P => new { P.ProductID })))).EnsureSuccessStatusCode();
            (await standIn.PostAsync(mStandIn + "/PMS2WEB/SdICalendarFeed/GetICalendarFeeds?pVenueID=1", json(new object[0]))).EnsureSuccessStatusCode();
            (await standIn.PostAsync(mStandIn + "/PMS2WEB/SdlRoom/GetChannelRoomsLinkedToChannel?pVenueID=1&pChannelID=580", json(new[] { new { ProductID = 931, ExportToCalendarFile = true } }))).EnsureSuccessStatusCode();

            // No iCalendar feeds are posted, so the rooms come only from the web room list and the
            // channel's links.
            var rooms = await ChannelManagement.Channels.ICalendar.GetICalendarRooms();

            // The linked room keeps the channel's flag; the unlinked room is still listed, with
            // export off.
            Assert.True(rooms.Single(R => R.ProductID == 931).ExportToICalendarFile);
            Assert.False(rooms.Single(R => R.ProductID == 932).ExportToICalendarFile);
        }

        [Fact]
        public async Task PackageExtrasAreTheProductRowsOfTheMonthAndNotItsRoomRow()
        {
            // Package rate 933 this month: its room row (no product, per room) and breakfast 934 per person.
            DateTime today = Infrastructure.Common.Utilities.Methods.GetCurrentDate();
            // Package rate 933 for this month: one row with product 0 and rate type 2, and one row
            // for product 934 with rate type 0.
            await Run("INSERT INTO SdMonthRates (MonthRateID,RateNameID,ProductID,ProductTypeID,MonthVal,YearVal,RateType,IsActive) VALUES (933,933,0,926,@Month,@Year,2,1);" +
                "INSERT INTO SdMonthRates (MonthRateID,RateNameID,ProductID,MonthVal,YearVal,RateType,IsActive) VALUES (934,933,934,@Month,@Year,0,1)", today.Month, today.Year);

            string message;
            // Only product 934 is returned; the row with product 0 is left out, and no message is
            // set.
            Assert.Equal(new[] { 934 }, new Rates(0, 0).GetPackageProducts(933, out message));
            Assert.Empty(message);
        }
    }
}
