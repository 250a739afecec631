/*
 * Runs the cloud API in process through its own Program and checks the header gate (x-api-key,
 * x-session-token, x-VenueID, x-IsServer), the forwarding of calls to a venue's property server,
 * the error shape, the REST client factory and the address lookup. Each test starts its own
 * loopback property server, and only the first test of the run points the host at an emptied
 * database file. A session is a row inserted with Run plus a MemoryCacher entry url_{venue} that
 * holds the loopback address, so forwarded calls land on the loopback server. That server queues
 * every x-VenueID it receives, and the tests assert on that queue.
 */
using Lordalia.Api.Services.Communication;
using Lordalia.Api.Services.Interfaces;
using Lordalia.Api.Services.Models.Manager;
using Lordalia.Api.Services.Utility;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc.Testing;
using Newtonsoft.Json.Linq;
using RestSharp;
using System.Collections.Concurrent;
using System.IO;
using System.Net;

// The hosts under test share the one DatabaseHandler and the environment of the process.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Tests
{
    /// <summary>
    /// Starts the cloud API through its own Program, beside a loopback property server that
    /// answers the routes that the tests call and records the x-VenueID header it receives.
    /// </summary>
    public class LordaliaApiTests : IClassFixture<WebApplicationFactory<Lordalia.Api.Program>>, IAsyncLifetime
    {
        /// <summary>
        /// Class fixture shared by every test here, so the host it builds is built once and keeps
        /// its database and cache between tests.
        /// </summary>
        private readonly WebApplicationFactory<Lordalia.Api.Program> mFactory;
        private WebApplication mPropertyServer;
        private string mPropertyServerUrl;
        /// <summary>
        /// Static so it outlives the per-test instances and the host's settings are set up only
        /// once in the process.
        /// </summary>
        private static bool mHostStarted;
        /// <summary>
        /// A new queue for each test instance, so a test sees only the headers sent during that
        /// test.
        /// </summary>
        private readonly ConcurrentQueue<string> mVenueHeaders = new ConcurrentQueue<string>();

        public LordaliaApiTests(WebApplicationFactory<Lordalia.Api.Program> pFactory)
        {
            mFactory = pFactory;
        }

        public async Task InitializeAsync()
        {
            mPropertyServer = WebApplication.CreateBuilder().Build();
            // Port 0 lets the system pick a free port, so the address is read back from Urls after
            // StartAsync.
            mPropertyServer.Urls.Add("http://127.0.0.1:0");
            mPropertyServer.MapGet("/LordaliaServer/Web/GetCurrencySymbol", (HttpContext pContext) =>
            {
                // A missing header is stored as an empty string, which lets a caller that sends no
                // venue be told apart from one that was never called.
                mVenueHeaders.Enqueue(pContext.Request.Headers["x-VenueID"].FirstOrDefault() ?? "");
                return Results.Json("$");
            });
            // Answers 500 with a JSON body whose Message is "no users", which is the error that
            // PropertyServerErrorIsAnsweredAsNestedException expects to see nested.
            mPropertyServer.MapGet("/LordaliaServer/Web/GetSuperUsers", () => Results.Content("{\"Message\":\"no users\"}", "application/json", null, 500));
            await mPropertyServer.StartAsync();
            // The route base is kept so the addresses cached for sessions resolve to the routes
            // mapped above.
            mPropertyServerUrl = mPropertyServer.Urls.First() + "/LordaliaServer/Web/";
            if (!mHostStarted)
            {
                // The host reads its settings at start: an empty database file for each run.
                string file = Path.Combine(AppContext.BaseDirectory, "lordalia-api-tests.db");
                // File.Delete does not throw when the file is absent, so the first run needs no
                // check.
                File.Delete(file);
                // The double underscore maps to the Database:ConnectionString setting, and reading
                // mFactory.Services builds and starts the host, which takes the setting at that
                // moment.
                Environment.SetEnvironmentVariable("Database__ConnectionString", "Data Source=" + file);
                _ = mFactory.Services;
                // Cleared at once, so the variable is not left in the process environment for
                // later hosts or lookups.
                Environment.SetEnvironmentVariable("Database__ConnectionString", null);
                mHostStarted = true;
            }
        }

        public async Task DisposeAsync()
        {
            // Stopped after each test, because the next test starts a new server on a new port.
            await mPropertyServer.DisposeAsync();
        }

        #region Helpers

        /// <summary>
        /// Read from the host's own configuration, so the tests always send the key that the host
        /// expects.
        /// </summary>
        private string ApiKey => mFactory.Services.GetRequiredService<IConfiguration>()["MySettings:ApiKey"];

        /// <summary>
        /// An active session of pVenueID, whose property server is the loopback one.
        /// </summary>
        private void AddSession(string pToken, int pVenueID, string pRole)
        {
            // User 1 and status 1 with the current time make an active session for pVenueID with
            // the given role; Wait blocks so the row exists before any request is sent.
            Run("INSERT INTO LoginSessions (SessionToken, SessionLordaliaUserID, SessionLordaliaVenueID, Role, SessionStatus, SessionDateTime) VALUES (@Token, 1, @VenueID, @Role, 1, @Date)",
                pToken, pVenueID, pRole, DateTime.Now).Wait();
            // A cached address is taken before any other source (see the lookup test), so the
            // venue's calls go to the loopback server.
            MemoryCacher.Add($"url_{pVenueID}", new DatabaseConfigManager { ApiPath = mPropertyServerUrl });
        }

        private async Task<HttpResponseMessage> Get(string pRoute, params (string Name, string Value)[] pHeaders)
        {
            HttpRequestMessage request = new HttpRequestMessage(HttpMethod.Get, pRoute);
            // Headers.Add with a name already present adds a second value, which is how the
            // repeated-key case is sent.
            foreach (var header in pHeaders) request.Headers.Add(header.Name, header.Value);
            return await mFactory.CreateClient().SendAsync(request);
        }

        #endregion

        [Fact]
        public async Task GoodKeyAndSessionReachThePropertyServerThroughTheBuilder()
        {
            AddSession("user-501", 501, "User");
            HttpResponseMessage response = await Get("/Dashboard/GetCurrencySymbol", ("x-api-key", ApiKey), ("x-session-token", "user-501"), ("x-VenueID", "501"));
            Assert.Equal(HttpStatusCode.OK, response.StatusCode);
            Assert.Equal("$", (await response.Content.ReadAsStringAsync()).Trim('"'));
            // The forwarded call must carry the venue of the request to the property server.
            Assert.Contains("501", mVenueHeaders);
        }

        [Theory]
        [InlineData(0)]
        [InlineData(1)]
        [InlineData(2)]
        public async Task MissingWrongOrRepeatedKeyIsRefused(int pCase)
        {
            // The session is valid, so the refusal can come only from the key: case 0 sends none,
            // case 1 sends the key with a character appended, and case 2 sends the correct key
            // twice.
            AddSession("user-502-" + pCase, 502, "User");
            (string, string)[] key = pCase == 0 ? new (string, string)[0]
                                   : pCase == 1 ? new[] { ("x-api-key", ApiKey + "x") }
                                   : new[] { ("x-api-key", ApiKey), ("x-api-key", ApiKey) };
            HttpResponseMessage response = await Get("/Dashboard/GetCurrencySymbol", key.Concat(new[] { ("x-session-token", "user-502-" + pCase), ("x-VenueID", "502") }).ToArray());
            Assert.Equal(HttpStatusCode.Unauthorized, response.StatusCode);
        }

        [Fact]
        public async Task ServerCallerPassesOnlyWithTheServerSessionToken()
        {
            AddSession("server-503", 503, "ServerToken");
            // With x-IsServer set, a token other than the venue's ServerToken session is refused,
            // even though the key and venue are right.
            HttpResponseMessage wrong = await Get("/Dashboard/GetCurrencySymbol", ("x-api-key", ApiKey), ("x-session-token", "other-503"), ("x-VenueID", "503"), ("x-IsServer", "1"));
            Assert.Equal(HttpStatusCode.Unauthorized, wrong.StatusCode);
            HttpResponseMessage right = await Get("/Dashboard/GetCurrencySymbol", ("x-api-key", ApiKey), ("x-session-token", "server-503"), ("x-VenueID", "503"), ("x-IsServer", "1"));
            Assert.Equal(HttpStatusCode.OK, right.StatusCode);
        }

        [Theory]
        [InlineData("User", 506, false)]
        [InlineData("ServerToken", 508, true)]
        public async Task SessionOfOneVenueIsRefusedAtAnother(string pRole, int pVenueID, bool pIsServer)
        {
            string token = pRole + "-" + pVenueID;
            AddSession(token, pVenueID, pRole);
            // The neighbouring venue also gets a session and a cached address, so the refusal at
            // pVenueID + 1 comes from the token belonging to pVenueID (for example, User-506
            // asking for venue 507) and not from a venue without an address.
            AddSession(pRole + "-" + (pVenueID + 1), pVenueID + 1, pRole);
            (string, string)[] server = pIsServer ? new[] { ("x-IsServer", "1") } : new (string, string)[0];
            HttpResponseMessage own = await Get("/Dashboard/GetCurrencySymbol", server.Concat(new[] { ("x-api-key", ApiKey), ("x-session-token", token), ("x-VenueID", pVenueID.ToString()) }).ToArray());
            Assert.Equal(HttpStatusCode.OK, own.StatusCode);
            HttpResponseMessage other = await Get("/Dashboard/GetCurrencySymbol", server.Concat(new[] { ("x-api-key", ApiKey), ("x-session-token", token), ("x-VenueID", (pVenueID + 1).ToString()) }).ToArray());
            Assert.Equal(HttpStatusCode.Unauthorized, other.StatusCode);
        }

        [Fact]
        public async Task UnknownUserSessionTokenIsRefused()
        {
            // No session row carries this token.
            HttpResponseMessage response = await Get("/Dashboard/GetCurrencySymbol", ("x-api-key", ApiKey), ("x-session-token", "unknown-505"), ("x-VenueID", "505"));
            Assert.Equal(HttpStatusCode.Unauthorized, response.StatusCode);
        }

        [Fact]
        public async Task PropertyServerErrorIsAnsweredAsNestedException()
        {
            AddSession("user-504", 504, "User");
            HttpResponseMessage response = await Get("/Dashboard/GetSuperUsers", ("x-api-key", ApiKey), ("x-session-token", "user-504"), ("x-VenueID", "504"));
            Assert.Equal(HttpStatusCode.InternalServerError, response.StatusCode);
            JObject answer = JObject.Parse(await response.Content.ReadAsStringAsync());
            // The top-level message is null, and the property server's Message ends up as the
            // message of innerException.
            Assert.Equal(JTokenType.Null, answer["message"].Type);
            Assert.Equal("no users", (string)answer["innerException"]["message"]);
        }

        [Fact]
        public async Task RestClientFactoryRefusesEmptyAddressAndSendsVenueOnlyAboveZero()
        {
            // The wrapper factory registered in the host, taking a client factory, a base address
            // and a venue.
            var factory = mFactory.Services.GetRequiredService<Func<IHttpClientFactory, string, int, ICommunicationWrapper>>();
            IHttpClientFactory httpClientFactory = mFactory.Services.GetRequiredService<IHttpClientFactory>();
            // An empty base address is refused when the wrapper is made, before any call.
            Assert.Throws<ArgumentNullException>(() => factory(httpClientFactory, "", 5));

            await factory(httpClientFactory, mPropertyServerUrl, 0).WebApiCall<string>("GetCurrencySymbol", Method.Get);
            // Venue 0 sends no x-VenueID, so the loopback server records an empty string.
            Assert.True(mVenueHeaders.TryDequeue(out string none));
            Assert.Equal("", none);
            // Venue 7 sends its number as the header.
            await factory(httpClientFactory, mPropertyServerUrl, 7).WebApiCall<string>("GetCurrencySymbol", Method.Get);
            Assert.True(mVenueHeaders.TryDequeue(out string seven));
            Assert.Equal("7", seven);
        }

        [Fact]
        public async Task GetUrlsTriesCacheDevelopmentMachineHostedDatabaseThenRegistry()
        {
            IDatabaseConfigManagerBuilder builder = mFactory.Services.GetRequiredService<IDatabaseConfigManagerBuilder>();
            // The lookup never connects to these port 1 addresses; they only mark which source
            // answered.
            await Run("INSERT INTO DatabaseConfig (CompanyCode, apiValue, apiName, keyValue) VALUES (@Code, @Url, 'api', 'key')", 601, "http://127.0.0.1:1/hosted/");
            try
            {
                Environment.SetEnvironmentVariable("LORDALIA_DEVELOPMENT_PC", "1");
                Environment.SetEnvironmentVariable("LORDALIA_HOSTED", "1");
                MemoryCacher.Add("url_601", new DatabaseConfigManager { ApiPath = "http://127.0.0.1:1/cached/" });
                // A cached entry wins even with both variables set.
                Assert.Equal("http://127.0.0.1:1/cached/", builder.GetUrls(601)[0].ApiPath);

                MemoryCacher.Delete("url_601");
                // Once the cache is empty, the development variable gives the fixed localhost
                // address ahead of the hosted row.
                Assert.Equal("http://localhost:8523/LordaliaServer/Web/", builder.GetUrls(601)[0].ApiPath);

                Environment.SetEnvironmentVariable("LORDALIA_DEVELOPMENT_PC", null);
                // Hosted without development reads the DatabaseConfig row of company 601 and
                // caches it.
                Assert.Equal("http://127.0.0.1:1/hosted/", builder.GetUrls(601)[0].ApiPath);
                Assert.NotNull(MemoryCacher.GetValue("url_601"));
                // A hosted company without a row has no address and no valid one, and nothing is cached for it.
                Assert.Empty(builder.GetUrls(602));
                Assert.False(builder.HasValidUrl(602));
                Assert.Null(MemoryCacher.GetValue("url_602"));

                Environment.SetEnvironmentVariable("LORDALIA_HOSTED", null);
                MemoryCacher.Delete("url_601");
                // With neither variable set and the cache cleared, the lookup gives the localhost
                // address again.
                Assert.Equal("http://localhost:8523/LordaliaServer/Web/", builder.GetUrls(601)[0].ApiPath);
            }
            finally
            {
                // Restored in finally because the variables and the cache are shared by the whole
                // process.
                Environment.SetEnvironmentVariable("LORDALIA_DEVELOPMENT_PC", null);
                Environment.SetEnvironmentVariable("LORDALIA_HOSTED", null);
                MemoryCacher.Delete("url_601");
            }
        }
    }
}
