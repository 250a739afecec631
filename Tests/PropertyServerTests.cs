using System;
using System.Data;
using System.Net.Http;
using System.Threading.Tasks;
using DatabaseHandlers;
using DatabaseHandlers.DatabaseInterface;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Newtonsoft.Json;
using Xunit;

namespace Tests
{
    /// <summary>
    /// Calls the property server's routes under its path base, through its own Program, on an
    /// empty database of this test run.
    /// </summary>
    public class PropertyServerTests : IClassFixture<DatabaseTests.PropertyServer>
    {
        private readonly DatabaseTests.PropertyServer mFactory;

        public PropertyServerTests(DatabaseTests.PropertyServer pFactory)
        {
            mFactory = pFactory;
            IConfiguration settings = pFactory.Services.GetRequiredService<IConfiguration>();
            DatabaseHandler.Configure(settings["Database:Provider"], settings["Database:ConnectionString"]);
        }

        [Fact]
        public async Task GetDataSet3AnswersTheRowsOfItsQuery()
        {
            using (IDatabase DB = DatabaseHandler.GetDatabaseHandler())
            {
                DB.CreateCommand("INSERT INTO GarletorAccountTypes (AccountTypeID, Name) VALUES (@ID, @Name)");
                DB.AddParameter("@ID", DbType.Int32, 7);
                DB.AddParameter("@Name", DbType.String, "Debtors");
                await DB.ExecuteNonQuery();
            }

            using HttpClient client = mFactory.CreateClient();
            string sql = Uri.EscapeDataString("SELECT TOP 1 AccountTypeID, Name FROM GarletorAccountTypes WITH (NOLOCK) WHERE AccountTypeID = 7");
            string json = await client.GetStringAsync(WEBAPI.Program.PathBase + "/GetDataSet3?pSQLstr=" + sql + "&pSharedDBName=");

            DataTable rows = JsonConvert.DeserializeObject<DataSet>(json).Tables[0];
            Assert.Single(rows.Rows);
            Assert.Equal("Debtors", rows.Rows[0]["Name"]);
        }
    }
}
