using System;
using System.Data;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using DatabaseHandlers;
using DatabaseHandlers.DatabaseInterface;
using Infrastructure.Common.Enums;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Newtonsoft.Json.Linq;
using Wrapper;
using Xunit;

namespace Tests
{
    /// <summary>
    /// The property server's calls of the company's web services, answered by the stand-in of
    /// stubs/WebServices started here on a free port.
    /// </summary>
    public class WebServicesTests : IClassFixture<WebServicesTests.Services>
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
                foreach (string api in Enum.GetNames(typeof(APIs)))
                {
                    pBuilder.UseSetting("WebServices:" + api, StandIn.Urls.First() + "/" + api);
                }
            }

            protected override void Dispose(bool pDisposing)
            {
                base.Dispose(pDisposing);
                StandIn.StopAsync().GetAwaiter().GetResult();
            }
        }

        private readonly Services mServices;

        public WebServicesTests(Services pServices)
        {
            mServices = pServices;
            // Other hosts of this test process may have pointed the shared core elsewhere.
            IConfiguration settings = pServices.Services.GetRequiredService<IConfiguration>();
            DatabaseHandler.Configure(settings["Database:Provider"], settings["Database:ConnectionString"]);
            CommunicationWrapper.Configure(settings.GetSection("WebServices").GetChildren().ToDictionary(pSetting => pSetting.Key, pSetting => pSetting.Value));
        }

        [Fact]
        public async Task UpdateVenueInfoPMSHandsTheVenueAndItsSurveyFlagsToSHD()
        {
            using (IDatabase DB = DatabaseHandler.GetDatabaseHandler())
            {
                DB.CreateCommand("INSERT INTO SdVenues (VenueID, Name) VALUES (@ID, @Name)");
                DB.AddParameter("@ID", DbType.Int32, 12);
                DB.AddParameter("@Name", DbType.String, "Hill House");
                await DB.ExecuteNonQuery();
            }

            using HttpClient client = mServices.CreateClient();
            HttpResponseMessage answer = await client.PostAsync(WEBAPI.Program.PathBase + "/UpdateVenueInfoPMS?pActivateSurveyInterface=true&pActivateMajesticInterface=false", null);
            answer.EnsureSuccessStatusCode();

            using HttpClient standIn = new HttpClient();
            JObject kept = JObject.Parse(await standIn.GetStringAsync(mServices.StandIn.Urls.First() + "/GarletorAPI/GarletorVenue/UpdateVenueInfo"));
            Assert.Equal(12, (int)kept["VenueID"]);
            Assert.Equal("Hill House", (string)kept["VenueName"]);
            Assert.True((bool)kept["ActivateSurveyInterface"]);
            Assert.False((bool)kept["ActivateMajesticInterface"]);
        }
    }
}
