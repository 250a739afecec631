using System.IO;
using Infrastructure.Common.Enums;
using Infrastructure.Common.Structs;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Newtonsoft.Json.Linq;
using Wrapper;

namespace Tests
{
    /// <summary>
    /// The property server's calls of the company's web services, answered by the stand-in of
    /// stubs/WebServices started here on a free port.
    /// </summary>
    public class WebServicesTests : ServerTests<WebServicesTests.Services>, IDisposable
    {
        /// <summary>
        /// The web services' stand-in, and the property server with its settings WebServices:*
        /// pointing at it.
        /// </summary>
        public class Services : DatabaseTests.PropertyServer
        {
            public readonly WebApplication StandIn = WebServicesStandIn.Program.Build(new[] { "--Urls", "http://127.0.0.1:0" });

            public Services()
            {
                StandIn.StartAsync().GetAwaiter().GetResult();
            }

            protected override void ConfigureWebHost(IWebHostBuilder pBuilder)
            {
                base.ConfigureWebHost(pBuilder);
                foreach (string api in Enum.GetNames(typeof(APIs)).Concat(new[] { "Everlytic", "ActiveCampaign", "Torque", "Zapper", "SageOne" }))
                {
                    pBuilder.UseSetting("WebServices:" + api, StandIn.Urls.First() + "/" + api);
                }
            }

            /// <summary>
            /// Points the shared core's database and web services at this server's.
            /// </summary>
            public override void Use()
            {
                base.Use();
                CommunicationWrapper.Configure(Services.GetRequiredService<IConfiguration>().GetSection("WebServices").GetChildren().ToDictionary(pSetting => pSetting.Key, pSetting => pSetting.Value));
            }

            protected override void Dispose(bool pDisposing)
            {
                base.Dispose(pDisposing);
                StandIn.StopAsync().GetAwaiter().GetResult();
            }
        }

        public WebServicesTests(Services pServices) : base(pServices)
        {
        }

        /// <summary>
        /// xUnit creates and disposes a test class instance per fact, so venues are dropped after
        /// each test.
        /// </summary>
        public void Dispose()
        {
            DropVenues();
        }

        [Fact]
        public async Task UpdateVenueInfoPMSHandsTheVenueAndItsSurveyFlagsToSHD()
        {
            await Run("INSERT INTO SdVenues (VenueID, Name) VALUES (@ID, @Name)", 12, "Hill House");

            using HttpClient client = mFactory.CreateClient();
            HttpResponseMessage answer = await client.PostAsync(WEBAPI.Program.PathBase + "/UpdateVenueInfoPMS?pActivateSurveyInterface=true&pActivateMajesticInterface=false", null);
            answer.EnsureSuccessStatusCode();

            using HttpClient standIn = new HttpClient();
            JObject kept = JObject.Parse(await standIn.GetStringAsync(mFactory.StandIn.Urls.First() + "/GarletorAPI/GarletorVenue/UpdateVenueInfo"));
            Assert.Equal(12, (int)kept["VenueID"]);
            Assert.Equal("Hill House", (string)kept["VenueName"]);
            Assert.True((bool)kept["ActivateSurveyInterface"]);
            Assert.False((bool)kept["ActivateMajesticInterface"]);
        }

        /// <summary>
        /// What the stand-in keeps at pRoute, or sets it answers (/_answers/...) when pBody is given.
        /// </summary>
        private async Task<string> StandIn(string pRoute, string pBody = null)
        {
            using HttpClient standIn = new HttpClient();
            string url = mFactory.StandIn.Urls.First() + pRoute;
            // When pBody is given, the response status is not checked; the response text is
            // returned either way.
            return pBody == null ? await standIn.GetStringAsync(url) : await (await standIn.PostAsync(url, new StringContent(pBody, System.Text.Encoding.UTF8, "application/json"))).Content.ReadAsStringAsync();
        }

        [Fact]
        public async Task ABackupIsUploadedListedOnlineAndRestoredFromThere()
        {
            // A fresh temporary folder keeps other runs' local backups out of GetBackups, which
            // must return exactly one file.
            DBBackups.BackupFolder = Path.Combine(Path.GetTempPath(), "online-backups-" + Guid.NewGuid().ToString("N"));
            await Run("DELETE FROM SdVenues;INSERT INTO SdVenues (VenueID,Name) VALUES (1670,'Cove Inn')");
            SdlCache.ActiveVenue = null;
            Assert.True(FTPClient.FTPClient.UploadBackup(1670));
            string name = Assert.Single(1670.GetBackups()).Name;
            // The online list must give back exactly the uploaded file's name.
            Assert.Equal(name, await Call("GetWebBackups?pVenueID=1670"));

            // Only the online copy is left to restore from.
            Directory.Delete(DBBackups.BackupFolder, true);
            await Run("UPDATE SdVenues SET Name='Changed'");
            // The venue name was changed after the backup and the local folder is gone, so reading
            // the old name back proves the restore came from the online copy.
            MessagesResponseStruct restore = await Get<MessagesResponseStruct>("RestoreDatabase?pFile=" + name + "&pFromInternet=true");
            Assert.True(restore.Result, restore.Messages[0]);
            Assert.Equal("Cove Inn", (await Get<SdlVenueInfoModel>("GetActiveVenueBase")).Name);
            Assert.False(await Get<bool>("DownloadBackupFile?pFilename=none.bak"));
            Directory.Delete(DBBackups.BackupFolder, true);
        }

        [Fact]
        public async Task TheGuestsOfTheStaysGoToEverlyticTorqueAndActiveCampaign()
        {
            // A confirmed stay of the venue that departs in two days, its guest with an e-mail
            // address; ActiveCampaign knows the guest as contact 88.
            await Run("DELETE FROM SdVenues;INSERT INTO SdVenues (VenueID,Name) VALUES (1671,'Cove Inn');INSERT INTO SdlProducts (ProductID,Name,ExcludeFromSurveys) VALUES (1671,'C1',0);" +
                "INSERT INTO SdContacts (ContactID,FirstName,LastName,EmailAddress,TelNumberCell) VALUES (1671,'Thandi','Mokoena','thandi@example.org','0821234567');" +
                "INSERT INTO SdReservations (ReservationID,ContactID,VenueID,ProductID,DateArrival,DateDepart,RateTotal,Adults,Child1,Child2,Child3,IsActive,NoShow,IsConference,IsConfRoom,SurveyUploaded,ReservationStatusID) " +
                "VALUES (1671,1671,1671,1671,@Arrival,@Depart,900,2,0,0,0,1,0,0,0,0,1)", DateTime.Today, DateTime.Today.AddDays(2));
            SdlCache.ActiveVenue = null;
            SdlCache.Interfaces = new SdlInterfacesModel { EverlyticUserName = "cove", EverlyticAPIKey = "key", ActiveCampaignAPIKey = "token", ActiveCampaignAccName = "cove" };
            // Presets the contact-sync answer before the upload runs. Its id is what the last
            // assertion expects to find written to the contact row.
            await StandIn("/_answers/ActiveCampaign/cove/api/3/contact/sync", "{\"contact\":{\"id\":\"88\"}}");
            try
            {
                await FTPClient.FTPClient.UploadSurveyFiles(false, false, false, false, false, true, true, true);
            }
            finally
            {
                // Interfaces is shared static state, so it is cleared even when the upload throws.
                SdlCache.Interfaces = null;
            }

            JObject everlytic = JObject.Parse(await StandIn("/Everlytic/contacts"));
            Assert.Equal(("thandi@example.org", "Thandi", "Mokoena", "0821234567"), ((string)everlytic["email"], (string)everlytic["name"], (string)everlytic["lastname"], (string)everlytic["mobile"]));
            // Single also fails if the reservation was sent more than once.
            JToken torque = Assert.Single(JArray.Parse(await StandIn("/Torque/reservations?venueID=1671")));
            Assert.Equal((1671, "thandi@example.org", 900m), ((int)torque["ReservationID"], (string)torque["Email"], (decimal)torque["RateTotal"]));
            DataTable contact = SdlCache.GetDataTable(await SdlCache.GetDataSet("SELECT ActiveCampaignID FROM SdContacts WHERE ContactID=1671", "", null));
            Assert.Equal(88, Convert.ToInt32(contact.Rows[0][0]));
        }

        [Fact]
        public async Task GoogleHotelSettingsAndAChannelsContractGoThroughTheWebServices()
        {
            SdlCache.ActiveVenue = new SdlVenueInfoModel { VenueID = 1672, SMSConfNumbers = "0821234567", AllowPayLater = true };
            try
            {
                ResponseStruct answer = await ChannelManagement.GoogleHotels.UploadLordaliaGoogleHotelSettings(new ChannelManagement.GoogleHotels.LordaliaGoogleHotelSettings { GoogleHotelPropertyName = "Cove Inn", GoogleHotelActivated = true }, 1);
                Assert.True(answer.Result);
                JObject kept = JObject.Parse(await StandIn("/PMS2WEB/SdlVenue/UploadLordaliaVenueInfo_V2"));
                // The uploaded venue info carries the active venue's SMS numbers and pay-later
                // flag. The settings' property name is written back into the active venue.
                Assert.Equal(("0821234567", true), ((string)kept["SMSConfNumbers"], (bool)kept["AllowPayLater"]));
                Assert.Equal("Cove Inn", SdlCache.ActiveVenue.GoogleHotelPropertyName);
            }
            finally
            {
                SdlCache.ActiveVenue = null;
            }

            // The preset answer is a quoted JSON string. GetChannelContractURL returns it without
            // the quotes, and channel 6, with nothing preset, gives null.
            await StandIn("/CRS/ChannelContract/GetContractUrl?pChannelID=5", "\"https://contracts.example/5\"");
            Assert.Equal("https://contracts.example/5", ChannelManagement.VenueChannels.GetChannelContractURL(5));
            Assert.Null(ChannelManagement.VenueChannels.GetChannelContractURL(6));
        }
    }
}
