/*
 * Checks the revenue against budget report for one day end over HTTP. The test inserts a product,
 * a day end record and three transactions, then posts a DailyRevenueDetails body to the server
 * made by the PropertyServer factory. It flattens every section of the returned ReportModel into
 * rows of cell texts and asserts chosen cells against figures worked from the inserted rows.
 */
using System.Text;

namespace Tests
{
    /// <summary>
    /// The day end's revenue and adjustments report against the day end's own figures.
    /// </summary>
    public class DailyRevenueTests : ServerTests<DatabaseTests.PropertyServer>, IDisposable
    {
        /// <summary>
        /// xUnit passes in the shared PropertyServer fixture, which the test reaches as mFactory.
        /// </summary>
        public DailyRevenueTests(DatabaseTests.PropertyServer pFactory) : base(pFactory)
        {
        }

        /// <summary>
        /// xUnit makes a new instance for each test and disposes it afterwards, so Forget runs once
        /// after every test.
        /// </summary>
        public void Dispose()
        {
            Forget();
        }

        [Fact]
        public async Task RevenueVSBudgetNetsTheDayEndsPostingsLessItsReversals()
        {
            await Insert("SdlProductTypes", new { ProductTypeID = 1590, Name = "Spa 1590", IsActive = true, Is24Hours = true, IsGhostRoom = false, ProductTypeType = 1 });
            await Insert("SdlProducts", new { ProductID = 1590, Name = "Massage", IsActive = true, ProductTypeID = 1590 });
            await Insert("SdSalesRecon", new { SalesReconID = 1590, SalesReconDate = new DateTime(2032, 3, 4), TotalSales = 400m, TB_Revenue = 380m });
            // Posted at the day end; posted and reversed at it; posted at another day end.
            await Insert("SdTransactions", new { TransactionID = 15901, ProductID = 1590, Amount = 300m, Tax1 = 30m, SalesReconID = 1590, VenueID = 1 });
            // Cancel_TransactionID and Reversed_SalesReconID put this transaction's reversal in
            // the same day end, so its 200 counts as both posted and reversed.
            await Insert("SdTransactions", new { TransactionID = 15902, ProductID = 1590, Amount = 200m, Tax1 = 0m, SalesReconID = 1590, Cancel_TransactionID = 15904, Reversed_SalesReconID = 1590, VenueID = 1 });
            // This transaction belongs to day end 1589, so its 500 must appear in none of the
            // figures for 1590.
            await Insert("SdTransactions", new { TransactionID = 15903, ProductID = 1590, Amount = 500m, Tax1 = 0m, SalesReconID = 1589, VenueID = 1 });

            Venue();
            using HttpClient client = mFactory.CreateClient();
            var details = new DailyRevenueDetails { ReconID = 1590, IncludeComp = true, DayEndDate = new DateTime(2032, 3, 4) };
            HttpResponseMessage answer = await client.PostAsync(WEBAPI.Program.PathBase + "/PrintRevenueVSBudget", new StringContent(JsonConvert.SerializeObject(details), Encoding.UTF8, "application/json"));
            string text = await answer.Content.ReadAsStringAsync();
            Assert.True(answer.IsSuccessStatusCode, text);
            ReportModel report = JsonConvert.DeserializeObject<ReportModel>(text);
            // Rows of the report's own sections and of each page's sections are joined into one
            // list, so the asserts don't depend on where a row sits.
            List<List<string>> rows = report.Sections.Concat(report.Pages.SelectMany(p => p.Sections)).SelectMany(s => s.Rows).Select(r => r.Cells.Select(c => c.Text).ToList()).ToList();

            // Excluding tax: 270 + 200 posted, 200 reversed.
            Assert.Equal(new[] { "R 470.00", "R 200.00", "R 270.00" }, rows.First(r => r.Contains("Spa 1590")).Skip(3).Take(3));
            // Column 5 of Totals is the net, 470 less 200; only the Spa row adds to it here.
            Assert.Equal("R 270.00", rows.First(r => r.Contains("Totals"))[5]);
            // The Total Sales row shows the day end's TotalSales of 400, not a sum of
            // transactions, which would give 470.
            Assert.Equal("R 400.00", rows.First(r => r.Contains("Total Sales"))[3]);
        }
    }
}
