using Infrastructure.Common.Enums;

namespace Tests
{
    /// <summary>
    /// The tables of the older names (Garletor..), synonyms of the current ones (Sdl..) in
    /// Database/Schema.sql, through the property server's own Program.
    /// </summary>
    public class SynonymTests : ServerTests<DatabaseTests.PropertyServer>
    {
        public SynonymTests(DatabaseTests.PropertyServer pFactory) : base(pFactory)
        {
        }

        [Fact]
        public async Task AnExportStampedByTheCurrentCodeIsSeenUnderTheOlderName()
        {
            await Run("INSERT INTO SdlAccountingExports (AccountingExportID,DateClosed,DateExported) VALUES (1,'2026-03-01','2026-03-02'),(2,'2026-03-02',NULL)");
            using HttpClient client = mFactory.CreateClient();
            string route = WEBAPI.Program.PathBase + "/LastCloseHasExportDate";

            // The support window's check reads GarletorAccountingExports; the export stamps SdlAccountingExports.
            Assert.Equal("false", await client.GetStringAsync(route));
            Assert.True(await SdlMonthEnds.UpdateDateExported(ReportAccountingType.BankSummaries, 2));
            Assert.Equal("true", await client.GetStringAsync(route));
        }
    }
}
