using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Net.Http;
using System.Threading.Tasks;
using DatabaseHandlers;
using DatabaseHandlers.DatabaseInterface;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Xunit;

namespace Tests
{
    /// <summary>
    /// The stored procedures of Database/Schema.sql, run from the jobs that call them, on rows
    /// made up for each call.
    /// </summary>
    public class ProcedureTests : IClassFixture<DatabaseTests.PropertyServer>
    {
        private readonly DatabaseTests.PropertyServer mFactory;

        public ProcedureTests(DatabaseTests.PropertyServer pFactory)
        {
            mFactory = pFactory;
            IConfiguration settings = pFactory.Services.GetRequiredService<IConfiguration>();
            DatabaseHandler.Configure(settings["Database:Provider"], settings["Database:ConnectionString"]);
        }

        private static async Task Run(string pSql, params object[] pValues)
        {
            using (IDatabase DB = DatabaseHandler.GetDatabaseHandler())
            {
                DB.CreateCommand(pSql);
                for (int i = 0; i < pValues.Length; i++)
                {
                    DB.AddParameter("@p" + i, pValues[i] is DateTime ? DbType.DateTime : pValues[i] is decimal ? DbType.Decimal : pValues[i] is string ? DbType.String : DbType.Int32, pValues[i]);
                }
                await DB.ExecuteNonQuery();
            }
        }

        private static async Task<List<object[]>> Rows(string pSql)
        {
            List<object[]> rows = new List<object[]>();
            using (IDatabase DB = DatabaseHandler.GetDatabaseHandler())
            {
                DB.CreateCommand(pSql);
                using (DbDataReader reader = await DB.ExecuteReader())
                {
                    while (await reader.ReadAsync())
                    {
                        object[] values = new object[reader.FieldCount];
                        reader.GetValues(values);
                        rows.Add(values);
                    }
                }
            }
            return rows;
        }

        private async Task<string> Get(string pRoute)
        {
            using HttpClient client = mFactory.CreateClient();
            return await client.GetStringAsync(WEBAPI.Program.PathBase + "/" + pRoute);
        }

        [Fact]
        public async Task CheckRatesDropsTheRatesOfMissingProductsAndFillsEmptyOnes()
        {
            await Run("INSERT INTO SdlProducts (ProductID, Name) VALUES (501, 'Room')");
            await Run("INSERT INTO SdMonthRates (ProductID, RateNameID, YearVal, MonthVal, Unit, IsActive) VALUES (501, 2, 2026, 1, NULL, NULL), (501, 2, 2026, 2, 850, 1), (599, 2, 2026, 1, 300, 1)");

            await Get("CheckRates");

            List<object[]> rates = await Rows("SELECT ProductID, MonthVal, Unit, IsActive FROM SdMonthRates WHERE ProductID IN (501, 599) ORDER BY MonthVal");
            Assert.Equal(2, rates.Count);
            Assert.All(rates, r => Assert.Equal(501, r[0]));
            Assert.Equal("0", Convert.ToString(rates[0][2]));
            Assert.Equal(true, rates[0][3]);
            Assert.Equal("850", Convert.ToString(rates[1][2]));
        }

        [Fact]
        public async Task ClearProductsDeletesUnusedProductsThatAreNotAccommodation()
        {
            await Run("INSERT INTO SdlProductTypes (ProductTypeID, Name, ProductTypeType) VALUES (611, 'Rooms', 0), (612, 'Bar', 1)");
            await Run("INSERT INTO SdlProducts (ProductID, ProductTypeID, Name) VALUES (621, 611, 'Double'), (622, 612, 'Beer'), (623, 612, 'Wine')");
            await Run("INSERT INTO SdMonthRates (ProductID, RateNameID, YearVal, MonthVal, Unit) VALUES (623, 2, 2026, 1, 90)");
            await Run("INSERT INTO SdTransactions (TransactionID, ProductID, Amount) VALUES (NEXT VALUE FOR Seq_SdTransactions, 622, 35)");

            await Get("ClearProducts");

            List<object[]> products = await Rows("SELECT ProductID FROM SdlProducts WHERE ProductID IN (621, 622, 623) ORDER BY ProductID");
            Assert.Equal(new object[] { 621, 622 }, products.ConvertAll(p => p[0]));
            Assert.Empty(await Rows("SELECT 1 FROM SdMonthRates WHERE ProductID = 623"));
        }
    }
}
