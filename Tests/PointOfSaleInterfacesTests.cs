/*
 * Tests the point of sale's links to outside services against a web host that the Services fixture
 * runs. Each test writes its own rows with Run, sets SdlCache.ActiveVenue (and SdlCache.Products
 * where needed), calls an interface class, then reads back what was received through the host's
 * GET routes or the POS API's store. ActiveVenue and Products are static and shared by the whole
 * process. Every test therefore restores them in finally, so a later test never runs against this
 * test's venue.
 */
using System.Net;
using System.Text;
using BelraBex.ESD.Malawi;
using Newtonsoft.Json.Linq;
using NightsbridgePosApi.Api;
using NightsbridgePosApi.Models;

namespace Tests
{
    /// <summary>
    /// The interfaces of the point of sale to fiscal devices and partners' services: the VFMS
    /// device and the reservation service on the web services stand-in, the Malawi device's
    /// rules, and the NightsBridge POS API's stand-in.
    /// </summary>
    public class PointOfSaleInterfacesTests : ServerTests<WebServicesTests.Services>
    {
        /// <summary>
        /// Base URL of the host that records what the interfaces send; it is used both as a device
        /// address and to read back what was recorded.
        /// </summary>
        private readonly string mStandIn;

        /// <summary>
        /// The first of the host's URLs is used; the fixture is shared by this class's tests, so
        /// whatever it records is shared too.
        /// </summary>
        public PointOfSaleInterfacesTests(WebServicesTests.Services pServices) : base(pServices)
        {
            mStandIn = pServices.StandIn.Urls.First();
        }

        /// <summary>
        /// Fetches pRoute from the host and returns only its status: OK where something was
        /// recorded for that route, NoContent where nothing was, as the reservation test expects.
        /// </summary>
        private async Task<HttpStatusCode> keptStatus(string pRoute)
        {
            using HttpClient standIn = new HttpClient();
            return (await standIn.GetAsync(mStandIn + pRoute)).StatusCode;
        }

        [Fact]
        public async Task TheVFMSDeviceGetsTheServicesCheckInsAndCheckOutsAtTheVenuesESDAddress()
        {
            Uri device = new Uri(mStandIn);
            // The venue's ESD host and port are the recording host's own, so the interface's calls
            // reach its routes.
            await Run("INSERT INTO SdVenues (VenueID,ESDHostName,ESDPort) VALUES (6100,@P0,@P1)", device.Host, device.Port.ToString());
            SdlCache.ActiveVenue = new SdlVenueInfoModel { VenueID = 6100 };
            try
            {
                // Each endpoint must answer the text true once the device call is made.
                Assert.Equal("true", await Call("SendHotelService", new[] { new { TransactionID = 6100, Amount = 250m, Comments = "Dinner 6100" } }));
                Assert.Equal("true", await Call("CheckInESD", new[] { new { ReservationID = 6101 } }));
                Assert.Equal("true", await Call("CheckOutESD", new[] { new { ReservationID = 6102 } }));

                using HttpClient standIn = new HttpClient();
                // Single requires exactly one recorded service, so a duplicate send fails here.
                JObject service = (JObject)Assert.Single(JArray.Parse(await standIn.GetStringAsync(mStandIn + "/HotelServices")));
                Assert.Equal(6100, (int)service["TransactionID"]);
                Assert.Equal(250m, (decimal)service["Amount"]);
                Assert.Equal("Dinner 6100", (string)service["Comments"]);
                Assert.Equal(6101, (int)JArray.Parse(await standIn.GetStringAsync(mStandIn + "/CheckIn"))[0]["ReservationID"]);
                Assert.Equal(6102, (int)JArray.Parse(await standIn.GetStringAsync(mStandIn + "/CheckOut"))[0]["ReservationID"]);

                // A venue without a device's address sends nothing and says so.
                SdlCache.ActiveVenue = new SdlVenueInfoModel { VenueID = 6109 };
                // Venue 6109 has no SdVenues row and so no ESD address; CheckOut must throw
                // InvalidOperationException rather than send.
                await Assert.ThrowsAsync<InvalidOperationException>(() => VFMSESDInterface.CheckOut(new List<SdhReservationModel> { new SdhReservationModel { ReservationID = 6103 } }));
            }
            finally
            {
                SdlCache.ActiveVenue = null;
            }
        }

        [Fact]
        public async Task TheReservationServiceResetsTheAvailabilityOfTheRoomsOfCurrentReservations()
        {
            // Dates are relative to the server's current date, so the same rows are current or
            // departed whenever the test runs.
            DateTime today = Infrastructure.Common.Utilities.Methods.GetCurrentDate().Date;
            // Reservation 6201 arrived yesterday and departs in two days, so its stay is current.
            await Run("INSERT INTO SdReservations (ReservationID,ProductID,IsActive,DateArrival,DateDepart) VALUES (6201,6211,@P0,@P1,@P2)", true, today.AddDays(-1), today.AddDays(2));
            // Reservation 6202 departed two days ago.
            await Run("INSERT INTO SdReservations (ReservationID,ProductID,IsActive,DateArrival,DateDepart) VALUES (6202,6212,@P0,@P1,@P2)", true, today.AddDays(-5), today.AddDays(-2));
            // Reservation 6203 departed yesterday; only AddAvail is asked to send it.
            await Run("INSERT INTO SdReservations (ReservationID,ProductID,IsActive,DateArrival,DateDepart) VALUES (6203,6213,@P0,@P1,@P2)", true, today.AddDays(-2), today.AddDays(-1));
            SdlCache.ActiveVenue = new SdlVenueInfoModel { VenueID = 62 };
            try
            {
                // The route the host records for an availability reset of one product for venue 62
                // on channel -1.
                string reset(int pProductID) => "/WebServices/SdlReservation/ResetAvailabilityNew?venueID=62&pChannelID=-1&pProductID=" + pProductID;

                // A changed reservation sends its room (the departed one here too).
                await SRSInterface.AddAvail(6203);
                // AddAvail sends the reservation's room whatever its dates, so room 6213 is
                // recorded even though its stay has ended.
                Assert.Equal(HttpStatusCode.OK, await keptStatus(reset(6213)));

                // Sent again: the rooms of the reservations that have not departed.
                await SRSInterface.ResendSRSReservations();
                Assert.Equal(HttpStatusCode.OK, await keptStatus(reset(6211)));
                // Room 6212's stay is past, so the resend skipped it and the host answers
                // NoContent.
                Assert.Equal(HttpStatusCode.NoContent, await keptStatus(reset(6212)));
            }
            finally
            {
                SdlCache.ActiveVenue = null;
            }
        }

        [Fact]
        public async Task ATaxZeroBuyerOfTheMalawiDeviceIsChargedNoLevies()
        {
            await Run("INSERT INTO SdlProducts (ProductID,Name,Price,ProductTypeID) VALUES (6300,'Room 6300',1000,1)");
            await Run("INSERT INTO SdlLevies (LevyID,Name,Amount,AmountType,AccomOnly,IsActive) VALUES (6310,'Tourism levy 6310',10,0,0,1)");
            await Run("INSERT INTO SxRateNameLevy (RateNameID,LevyID,LevyRateType) VALUES (6320,6310,@P0)", (int)Infrastructure.Common.Enums.LevyRateTypes.Levy);
            // The account's BuyerInvoiceType 2 and the contact's 1 are read below as TaxZero and
            // Normal.
            await Run("INSERT INTO SdAccounts (AccountID,Name,BuyerInvoiceType) VALUES (6330,'Embassy 6330',2)");
            await Run("INSERT INTO SdContacts (ContactID,FirstName,BuyerInvoiceType) VALUES (6340,'Normal 6340',1)");
            // The reservation's guest is the Normal contact, but its agent account is TaxZero.
            await Run("INSERT INTO SdReservations (ReservationID,ContactID,Agent_AccountID) VALUES (6350,6340,6330)");
            SdlCache.ActiveVenue = new SdlVenueInfoModel { VenueID = 63 };
            try
            {
                // One dictionary serves both calls and is passed to ResolveBuyerInvoiceTypeCached
                // as its cache.
                Dictionary<string, BuyerInvoiceType> types = new Dictionary<string, BuyerInvoiceType>();
                // Only the reservation ID is given (the others are -1), and the agent account's
                // TaxZero outweighs the guest's Normal.
                Assert.Equal(BuyerInvoiceType.TaxZero, await MalawiESD.ResolveBuyerInvoiceTypeCached(types, -1, -1, 6350, -1));
                // Given only the contact, its own Normal type is returned.
                Assert.Equal(BuyerInvoiceType.Normal, await MalawiESD.ResolveBuyerInvoiceTypeCached(types, -1, 6340, -1, -1));

                // The embassy's stay takes no levy line, and its whole amount stays.
                decimal amount = 0, tax = 0;
                SdhTransactionModel stay = new SdhTransactionModel(63) { ProductID = 6300, RateNameID = 6320, Amount = 1000m, AccountID = 6330 };
                // With the TaxZero account on the stay, the result is null rather than an empty
                // list, and amount is set to the stay's full 1000.
                Assert.Null(SdhTransaction.GenerateLevyTrans(stay, ref amount, ref tax, -1, false));
                Assert.Equal(1000m, amount);

                // The guest's own stay takes the levy.
                stay = new SdhTransactionModel(63) { ProductID = 6300, RateNameID = 6320, Amount = 1000m, ContactID = 6340 };
                // The contact's Normal type lets the rate's one levy through as a single
                // transaction for levy 6310.
                SdhTransactionModel levy = Assert.Single(SdhTransaction.GenerateLevyTrans(stay, ref amount, ref tax, -1, false));
                Assert.Equal(6310, levy.LevyID);
            }
            finally
            {
                SdlCache.ActiveVenue = null;
            }
        }

        [Fact]
        public async Task ATabIsPostedToTheNightsBridgeRoomOnceAndLinkedToItsBooking()
        {
            // NightsBridgeBBID is the key under which the POS API's store for this venue is found.
            SdlCache.ActiveVenue = new SdlVenueInfoModel { VenueID = 64, NightsBridgeBBID = "BB6400", CurrencyNumber = 710 };
            // Kept so that finally can put the cache's own products back.
            List<SdhProductModel> products = SdlCache.Products;
            try
            {
                // Registers one in-house booking for BB6400, staying from yesterday until two days
                // from now, so it counts as in house today.
                PosApi.AddHouseGuest("BB6400", new HouseGuest { BookingID = 6401, AccountID = 6402, RoomID = 6403, RoomName = "Room 3", ArrivalDate = DateTime.Today.AddDays(-1), DepartureDate = DateTime.Today.AddDays(2), Clients = new List<Client>() });
                await Run("INSERT INTO SdlProducts (ProductID,Name,Price) VALUES (6410,'Wine 6410',180)");
                SdhPosTabModel tab = await SdhPosTab.Save(new SdhPosTabModel { Name = "Table 64", OpenTerminalID = 64, HeldByUserID = 7 });
                // A wine line of 2 at 90, 180 in all, posted to the tab.
                await Run("INSERT INTO SdTransactions (TransactionID,PosTabID,ProductID,Quantity,UnitPrice,Amount,Comments,UserID) VALUES (6420,@P0,6410,2,90,180,'Wine',7)", tab.PosTabID);
                // A cash payment of -50 on the same tab.
                await Run("INSERT INTO SdTransactions (TransactionID,PosTabID,PaymentTypeID,UnitPrice,Amount,Comments,UserID) VALUES (6421,@P0,1,-50,-50,'Cash',7)", tab.PosTabID);
                // The venue's products as its cache holds them.
                SdlCache.Products = new List<SdhProductModel> { new SdhProductModel { ProductID = 6410, Name = "Wine 6410" } };

                NightsBridgePosAPI api = new NightsBridgePosAPI();
                // The booking added above is the only one in house, with its room.
                POSNightsBridgeInHouseRoom room = Assert.Single(api.GetInHouseReservations());
                Assert.Equal(6403, room.RoomID);

                string message = null;
                // message receives the failure text, which is shown if the post fails.
                Assert.True(api.PostTable(tab.PosTabID, room, ref message), message);
                PosApi.Store store = PosApi.GetStore("BB6400");
                Extra wine = Assert.Single(store.Extras);
                // Price times Quantity checks the 180 without depending on how the line is split.
                Assert.Equal(180m, wine.Price * wine.Quantity);
                Assert.Equal(6403, wine.RoomID);
                // Abs checks only the payment's size of 50, whatever its sign.
                Assert.Equal(50m, Math.Abs(Assert.Single(store.Payments).Amount));
                // The post writes the booking's ID 6401 onto the tab.
                Assert.Equal(6401, (await SdhPosTab.Load(tab.PosTabID)).ExternalReservationID);

                // Posted again, the tab sends nothing new.
                Assert.False(api.PostTable(tab.PosTabID, room, ref message));
                // The store still holds one extra, so the second post added nothing.
                Assert.Single(store.Extras);
            }
            finally
            {
                SdlCache.Products = products;
                // ActiveVenue is cleared last, after the products are restored.
                SdlCache.ActiveVenue = null;
            }
        }
    }
}
