using System.Text;
using Wrapper;
using ZapperInterface;

namespace Tests
{
    /// <summary>
    /// The Zapper interface against the payment service's stand-in (stubs/WebServices at the
    /// setting WebServices:Zapper), which holds a payment only where the test has made one.
    /// </summary>
    public class ZapperTests : ServerTests<WebServicesTests.Services>
    {
        private readonly string mStandIn;

        public ZapperTests(WebServicesTests.Services pServices) : base(pServices)
        {
            mStandIn = pServices.StandIn.Urls.First();
        }

        [Fact]
        public async Task APaymentMadeOnZapperForATabIsBookedOnItAndClosesIt()
        {
            SdlCache.ActiveVenue = new SdlVenueInfoModel { VenueID = 12, InterfaceUserID = 1, ZapperMerchantID = 3301, ZapperSiteID = 77, ZapperKey = Guid.NewGuid() };
            try
            {
                await Run("INSERT INTO SdPosTabs (POSTabID,Name,Closed,IsDeleted,UserID,DateCreated) VALUES (501,@Name,@No,@No,1,@Date)", "Table 4", false, DateTime.Today);
                await Run("INSERT INTO SdTransactions (TransactionID,VenueID,PosTabID,Amount,DateEffective) VALUES (90501,12,501,@Amount,@Date)", 150m, DateTime.Today);
                Assert.Equal(150m, await SuhZapperInterFace.GetTabBalanceFromDatabase(501));

                // The guest pays the tab's 150.00 with a 15.00 tip (amounts in cents), under the
                // tab's name as the reference.
                using HttpClient standIn = new HttpClient();
                string payment = "[{\"paymentReference\":\"ZP-501-1\",\"invoiceExternalReference\":\"Table_4\",\"paymentUTCDate\":\"2026-01-05T19:30:00\",\"tenderedAmount\":15000,\"tipAmount\":1500,\"invoicedAmount\":15000,\"currencyISOCode\":\"ZAR\",\"status\":1}]";
                (await standIn.PostAsync(mStandIn + "/Zapper/business/api/v1/merchants/3301/sites/77/payments?externalReference=Table_4", new StringContent(payment, Encoding.UTF8, "application/json"))).EnsureSuccessStatusCode();

                // Each call waits the code's own minute before it looks; bounded here.
                SdhTransactionModel booked = await SuhZapperInterFace.GetZapperPayments(77, 501).WaitAsync(TimeSpan.FromSeconds(90));

                Assert.True(booked.Saved);
                Assert.Equal("ZP-501-1", booked.ZapperID);
                Assert.Equal(501, booked.PosTabID);
                Assert.Equal((int)SdlConstants.PaymentMethod.Zapper, booked.PaymentTypeID);
                Assert.Equal(-165m, booked.Amount);
                SdhPosTabModel tab = await SdhPosTab.Load(501);
                Assert.True(tab.Closed);
                Assert.Equal(1, tab.Closed_UserID);
                // The tip is owed on, so the tab stands at nil, and its docket is queued.
                Assert.Equal(0m, await SuhZapperInterFace.GetTabBalanceFromDatabase(501));
                Assert.Equal(1, Convert.ToInt32(await Scalar("SELECT COUNT(*) FROM SlipQueue WHERE PosTabID = 501")));

                // The payment is booked once: a second look finds it already filed.
                Assert.Null(await SuhZapperInterFace.GetZapperPayments(77, 501).WaitAsync(TimeSpan.FromSeconds(90)));
            }
            finally
            {
                SdlCache.ActiveVenue = null;
            }
        }
    }
}
