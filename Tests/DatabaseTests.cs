using System.IO;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Mvc.Testing;

namespace Tests
{
    /// <summary>
    /// The property server that the tests start on a database of their own, and the stock take
    /// schedule saved and loaded on it.
    /// </summary>
    public class DatabaseTests : ServerTests<DatabaseTests.PropertyServer>
    {
        /// <summary>
        /// The property server on an empty database file of this test run.
        /// </summary>
        public class PropertyServer : WebApplicationFactory<WEBAPI.Program>
        {
            private readonly string mFile = Path.Combine(Path.GetTempPath(), "Lordalia-tests-" + Guid.NewGuid().ToString("N") + ".db");

            protected override void ConfigureWebHost(IWebHostBuilder pBuilder)
            {
                pBuilder.UseSetting("Database:ConnectionString", "Data Source=" + mFile);
            }

            /// <summary>
            /// Points the one DatabaseHandler of the test process (other hosts of it may have
            /// pointed it elsewhere) at this server's database.
            /// </summary>
            public virtual void Use()
            {
                IConfiguration settings = Services.GetRequiredService<IConfiguration>();
                DatabaseHandler.Configure(settings["Database:Provider"], settings["Database:ConnectionString"]);
            }

            protected override void Dispose(bool pDisposing)
            {
                base.Dispose(pDisposing);
                foreach (string file in new[] { mFile, mFile + "-wal", mFile + "-shm" })
                {
                    File.Delete(file);
                }
            }
        }

        public DatabaseTests(PropertyServer pFactory) : base(pFactory)
        {
        }

        [Fact]
        public async Task StockTakeScheduleIsSavedAndLoaded()
        {
            DateTime date = new DateTime(2026, 5, 1, 8, 0, 0);
            StockTakeScheduleModel saved = await StockTakeSchedule.SaveStockSchedule(new StockTakeScheduleModel { StorageAreaID = 3, ScheduleDate = date });
            Assert.True(saved.Saved);
            StockTakeScheduleModel loaded = await StockTakeSchedule.Load(saved.ScheduleID);
            Assert.Equal(3, loaded.StorageAreaID);
            Assert.Equal(date, loaded.ScheduleDate);
            Assert.True(loaded.IsActive);
            Assert.False(loaded.IsCompleted);
            Assert.True((await StockTakeSchedule.SaveStockSchedule(new StockTakeScheduleModel { StorageAreaID = 3, ScheduleDate = date })).ScheduleID > saved.ScheduleID);
        }
    }
}
