
/*
 * Calls the property server's HTTP routes end to end. A row is written straight to the test
 * database, a route under WEBAPI.Program.PathBase is called, and its JSON answer is deserialized
 * and checked. The second test sends a GET that carries a JSON body, to show which parameters bind
 * from the body and which from the query string.
 */
namespace Tests
{
    /// <summary>
    /// Calls the property server's routes under its path base, through its own Program, on an
    /// empty database of this test run.
    /// </summary>
    public class PropertyServerTests : ServerTests<DatabaseTests.PropertyServer>
    {
        public PropertyServerTests(DatabaseTests.PropertyServer pFactory) : base(pFactory)
        {
        }

        [Fact]
        public async Task GetDataSet3AnswersTheRowsOfItsQuery()
        {
            // The two values after the SQL fill @ID and @Name, and the query below reads the row
            // back by ID 7.
            await Run("INSERT INTO GarletorAccountTypes (AccountTypeID, Name) VALUES (@ID, @Name)", 7, "Debtors");

            // The SQL travels in the query string, so its spaces and equals sign are
            // percent-escaped before they are appended.
            string sql = Uri.EscapeDataString("SELECT TOP 1 AccountTypeID, Name FROM GarletorAccountTypes WITH (NOLOCK) WHERE AccountTypeID = 7");
            string json = await Call("GetDataSet3?pSQLstr=" + sql + "&pSharedDBName=");

            // The route answers a serialized DataSet, and its first table holds the rows of the
            // query.
            DataTable rows = JsonConvert.DeserializeObject<DataSet>(json).Tables[0];
            Assert.Single(rows.Rows);
            Assert.Equal("Debtors", rows.Rows[0]["Name"]);
        }

        [Fact]
        public async Task AGetsStructParameterComesFromTheBodyAndItsSimpleOnesFromTheQuery()
        {
            using HttpClient client = mFactory.CreateClient();
            string route = WEBAPI.Program.PathBase + "/GetAccountingExportData?pReconID=987654&pDateExported=2026-04-30";
            HttpRequestMessage request = new HttpRequestMessage(HttpMethod.Get, route)
            {
                Content = new StringContent("{\"Debtor\":\"Acme\",\"OpeningBalance\":150.5,\"ClosingBalance\":-20}", System.Text.Encoding.UTF8, "application/json")
            };
            HttpResponseMessage response = await client.SendAsync(request);
            Assert.True(response.IsSuccessStatusCode, await response.Content.ReadAsStringAsync());
            Infrastructure.Common.Structs.AccountingExportStruct export = JsonConvert.DeserializeObject<Infrastructure.Common.Structs.AccountingExportStruct>(await response.Content.ReadAsStringAsync());
            // The decimals 150.5 and -20 in the body arrive in Balances, while ExportDate comes
            // from pDateExported in the query.
            Assert.Equal(("Acme", 150.5m, -20m), (export.Balances.Debtor, export.Balances.OpeningBalance, export.Balances.ClosingBalance));
            Assert.Equal(new DateTime(2026, 4, 30), export.ExportDate);
            Assert.Empty(export.Transactions);

            // Without a body the struct is left unset.
            export = JsonConvert.DeserializeObject<Infrastructure.Common.Structs.AccountingExportStruct>(await client.GetStringAsync(route));
            Assert.Null(export.Balances.Debtor);
        }
    }
}
