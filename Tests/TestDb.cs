global using System;
global using System.Collections.Generic;
global using System.Data;
global using System.Linq;
global using System.Net.Http;
global using System.Threading.Tasks;
global using BelraBex;
global using DatabaseHandlers;
global using DatabaseHandlers.DatabaseInterface;
global using Infrastructure.Common.Models;
global using Microsoft.Extensions.Configuration;
global using Microsoft.Extensions.DependencyInjection;
global using Newtonsoft.Json;
global using Xunit;
global using static Tests.TestDb;
using System.Data.Common;
using System.Text;
using System.Text.RegularExpressions;

namespace Tests
{
    /// <summary>
    /// The tests' own rows: SQL run through DatabaseHandler with values, rows read back, and the
    /// caches of SdlCache that hold rows forgotten.
    /// </summary>
    internal static class TestDb
    {
        /// <summary>
        /// A command of pSQL, with pValues as the values of its @names in the order in which the
        /// names first stand in it (outside its quoted texts).
        /// </summary>
        private static IDatabase command(string pSQL, object[] pValues)
        {
            IDatabase DB = DatabaseHandler.GetDatabaseHandler();
            DB.CreateCommand(pSQL);
            if (pValues.Length > 0)
            {
                List<string> names = Regex.Matches(Regex.Replace(pSQL, "'[^']*'", ""), @"(?<!@)@\w+").Select(m => m.Value).Distinct(StringComparer.OrdinalIgnoreCase).ToList();
                for (int i = 0; i < pValues.Length; i++)
                {
                    object value = pValues[i];
                    DB.AddParameter(names[i], value is string ? DbType.String : value is decimal ? DbType.Decimal : value is DateTime ? DbType.DateTime : value is bool ? DbType.Boolean : DbType.Int32, value);
                }
            }
            return DB;
        }

        /// <summary>
        /// Runs pSQL with pValues as the values of its @names, in the order of their first use.
        /// </summary>
        internal static async Task Run(string pSQL, params object[] pValues)
        {
            using (IDatabase DB = command(pSQL, pValues))
            {
                await DB.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// The first value that pSQL selects.
        /// </summary>
        internal static async Task<object> Scalar(string pSQL, params object[] pValues)
        {
            using (IDatabase DB = command(pSQL, pValues))
            {
                return await DB.ExecuteScalar();
            }
        }

        /// <summary>
        /// The rows that pSQL selects, a row an array of its values.
        /// </summary>
        internal static async Task<List<object[]>> Select(string pSQL, params object[] pValues)
        {
            List<object[]> rows = new List<object[]>();
            using (IDatabase DB = command(pSQL, pValues))
            using (DbDataReader reader = await DB.ExecuteReader())
            {
                while (await reader.ReadAsync())
                {
                    object[] values = new object[reader.FieldCount];
                    reader.GetValues(values);
                    rows.Add(values);
                }
            }
            return rows;
        }

        /// <summary>
        /// Inserts a row of the named columns' values (a dictionary's, or an object's properties)
        /// into the table.
        /// </summary>
        internal static Task Insert(string pTable, object pRow)
        {
            IDictionary<string, object> columns = pRow as IDictionary<string, object> ?? pRow.GetType().GetProperties().ToDictionary(c => c.Name, c => c.GetValue(pRow));
            return Run("INSERT INTO " + pTable + " (" + string.Join(", ", columns.Keys) + ") VALUES (" + string.Join(", ", columns.Keys.Select(c => "@" + c)) + ")", columns.Values.ToArray());
        }

        /// <summary>
        /// Inserts the row (unless pInsert is false), then sets the further columns of pMore on it
        /// (the first column is its key).
        /// </summary>
        internal static async Task InsertWith(string pTable, object pRow, object pMore, bool pInsert = true)
        {
            if (pInsert) await Insert(pTable, pRow);
            var key = pRow.GetType().GetProperties()[0];
            foreach (var column in pMore?.GetType().GetProperties() ?? new System.Reflection.PropertyInfo[0])
            {
                await Run("UPDATE " + pTable + " SET " + column.Name + " = @Value WHERE " + key.Name + " = @ID", column.GetValue(pMore), key.GetValue(pRow));
            }
        }

        /// <summary>
        /// Leaves no venue for the tests of other classes to load (the reports show the loaded
        /// venue's currency).
        /// </summary>
        internal static void DropVenues()
        {
            Run("DELETE FROM SdVenues").Wait();
            SdlCache.ActiveVenue = null;
        }

        /// <summary>
        /// The venue as the program has one, and the lookup lists read again from the rows.
        /// </summary>
        internal static void Venue()
        {
            Forget();
            SdlCache.ActiveVenue = new SdlVenueInfoModel { VenueID = 1, Name = "Test Venue", CurrencySymbol = "R", YearEnd = 2 };
        }

        /// <summary>
        /// Forgets the venue and the lookup lists, so that they are read again from the rows.
        /// </summary>
        internal static void Forget()
        {
            SdlCache.ActiveVenue = null;
            SdlCache.Products = null;
            SdlCache.ProductTypes = null;
            SdlCache.StorageAreas = null;
            SdlCache.RateNames = null;
            SdlCache.PaymentTypes = null;
            SdlCache.ExpenseTypes = null;
            SdlCache.Accounts = null;
            SdlCache.ReservationStatuses = null;
            SdlCache.MarketCategories = null;
            SdlCache.ReservationReasons = null;
            SdlCache.Referals = null;
            SdlCache.ResTypes = null;
            SdlCache.ConferenceTypes = null;
            SdlCache.Users = null;
            SdlCache.Countries = null;
            SdlCache.ReservationText3s = null;
            SdlCache.LuLookupTitles = null;
            SdlCache.SalesProductTypes = null;
            SdlCache.Levies = null;
        }
    }

    /// <summary>
    /// A test class on the property server of its fixture, with the one DatabaseHandler (and the
    /// rest of the shared core) pointed at it, and its routes' answers.
    /// </summary>
    public abstract class ServerTests<TServer> : IClassFixture<TServer> where TServer : DatabaseTests.PropertyServer
    {
        protected readonly TServer mFactory;

        protected ServerTests(TServer pFactory)
        {
            mFactory = pFactory;
            pFactory.Use();
        }

        /// <summary>
        /// The text that the route under the path base answers, pBody posted as JSON when given.
        /// </summary>
        public static async Task<string> Call(DatabaseTests.PropertyServer pFactory, string pRoute, object pBody = null)
        {
            using HttpClient client = pFactory.CreateClient();
            string url = WEBAPI.Program.PathBase + "/" + pRoute;
            HttpResponseMessage answer = pBody == null ? await client.GetAsync(url) : await client.PostAsync(url, new StringContent(JsonConvert.SerializeObject(pBody), Encoding.UTF8, "application/json"));
            string text = await answer.Content.ReadAsStringAsync();
            Assert.True(answer.IsSuccessStatusCode, text);
            return text;
        }

        protected Task<string> Call(string pRoute, object pBody = null)
        {
            return Call(mFactory, pRoute, pBody);
        }

        protected async Task<T> Get<T>(string pRoute)
        {
            return JsonConvert.DeserializeObject<T>(await Call(pRoute));
        }

        protected async Task<T> Post<T>(string pRoute, object pBody)
        {
            return JsonConvert.DeserializeObject<T>(await Call(pRoute, pBody));
        }

        /// <summary>
        /// The texts of the report's rows, of all its sections and pages, a row a list.
        /// </summary>
        public static List<List<string>> Rows(ReportModel pReport)
        {
            return pReport.Sections.Concat(pReport.Pages.SelectMany(p => p.Sections)).SelectMany(s => s.Rows).Select(r => r.Cells.Select(c => c.Text).ToList()).ToList();
        }

        /// <summary>
        /// The rows of the report that the route answers.
        /// </summary>
        public static async Task<List<List<string>>> Rows(DatabaseTests.PropertyServer pFactory, string pRoute, object pBody = null)
        {
            return Rows(JsonConvert.DeserializeObject<ReportModel>(await Call(pFactory, pRoute, pBody)));
        }

        protected Task<List<List<string>>> Rows(string pRoute, object pBody = null)
        {
            return Rows(mFactory, pRoute, pBody);
        }

        /// <summary>
        /// The one row that holds the text.
        /// </summary>
        public static List<string> Row(List<List<string>> pRows, string pText)
        {
            var found = pRows.Where(r => r.Contains(pText)).ToList();
            Assert.True(found.Count == 1, string.Join("\n", pRows.Select(r => string.Join("|", r))));
            return found[0];
        }
    }
}
