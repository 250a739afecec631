using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;
using BelraBex;
using DatabaseHandlers;
using Infrastructure.Common.Models;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Newtonsoft.Json;
using Xunit;

namespace Tests
{
    /// <summary>
    /// The rest of the reports of ReportTestsA's folders, a job each: rows made up for it, its
    /// endpoint called on the property server, a figure checked.
    /// </summary>
    public class ReportTestsA2 : IClassFixture<DatabaseTests.PropertyServer>
    {
        private readonly DatabaseTests.PropertyServer mFactory;

        public ReportTestsA2(DatabaseTests.PropertyServer pFactory)
        {
            mFactory = pFactory;
            IConfiguration settings = pFactory.Services.GetRequiredService<IConfiguration>();
            DatabaseHandler.Configure(settings["Database:Provider"], settings["Database:ConnectionString"]);
            SdlCache.ActiveVenue = null;
        }

        private static Task Insert(string pTable, object pRow) => ReportTests.Insert(pTable, pRow);

        /// <summary>
        /// The texts of all the report's rows (those of its pages after), a row a list.
        /// </summary>
        private async Task<List<List<string>>> Rows(string pRoute)
        {
            using HttpClient client = mFactory.CreateClient();
            HttpResponseMessage answer = await client.GetAsync(WEBAPI.Program.PathBase + "/" + pRoute);
            string text = await answer.Content.ReadAsStringAsync();
            Assert.True(answer.IsSuccessStatusCode, text);
            ReportModel report = JsonConvert.DeserializeObject<ReportModel>(text);
            return report.Sections.Concat(report.Pages.SelectMany(p => p.Sections)).SelectMany(s => s.Rows).Select(r => r.Cells.Select(c => c.Text).ToList()).ToList();
        }

        /// <summary>
        /// The one row that holds the text.
        /// </summary>
        private static List<string> Row(List<List<string>> pRows, string pText)
        {
            var found = pRows.Where(r => r.Contains(pText)).ToList();
            Assert.True(found.Count == 1, string.Join("\n", pRows.Select(r => string.Join("|", r))));
            return found[0];
        }

        [Fact]
        public async Task AgentRatesAreEachAccountsRatesWithItsCommissionAndContact()
        {
            await Insert("SdContacts", new { ContactID = 71101, Firstname = "Amy", Lastname = "Agent", IsActive = true });
            await Insert("SdAccounts", new { AccountID = 71101, Name = "Agent Rates Travel", Commission = 12.5m, ContactID = 71101, UserName = "amy@agents.example", IsActive = true });
            await Insert("SdlRateNames", new { RateNameID = 71101, Name = "Agent Rack" });
            await Insert("SxAccountRates", new { AccountID = 71101, RateNameID = 71101 });
            SdlCache.Accounts = null;
            var row = Row(await Rows("GetAgentRatesReport"), "Agent Rates Travel");
            Assert.Equal(new[] { "Agent Rack", "Amy Agent", "amy@agents.example" }, new[] { row[1], row[3], row[4] });
            Assert.StartsWith("12.5", row[2]);
        }
    }
}
