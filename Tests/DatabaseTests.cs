using System.Data.Common;
using System.IO;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Mvc.Testing;

namespace Tests
{
    /// <summary>
    /// The database through DatabaseHandler as the jobs use it, on the database that the property
    /// server configures and gives its schema at start.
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

        private static async Task<int> NextTransactionID(IDatabase pDB)
        {
            pDB.CreateCommand("SELECT NEXT VALUE FOR [Seq_SdTransactions]");
            return Convert.ToInt32(await pDB.ExecuteScalar());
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

        [Fact]
        public async Task ParameterisedInsertReadsBackTyped()
        {
            using (IDatabase DB = DatabaseHandler.GetDatabaseHandler(""))
            {
                int id = await NextTransactionID(DB);
                DateTime date = new DateTime(2026, 3, 4, 17, 5, 6, 789);
                DB.CreateCommand("INSERT INTO SdTransactions (TransactionID,DateEffective,Refunded,Amount,AccountID,Comments) VALUES (@ID,@Date,@Refunded,@Amount,@AccountID,@Comments)");
                DB.AddParameter("@ID", DbType.Int32, id);
                DB.AddParameter("@Date", DbType.DateTime, date, ParameterDirection.Input);
                DB.AddParameter("@Refunded", DbType.Boolean, true);
                DB.AddParameter("@Amount", DbType.Currency, 1234.56m);
                DB.AddParameter("@AccountID", DbType.Int32, null);
                DB.AddParameter("@Comments", DbType.String, "O'Brien");
                Assert.Equal(1, await DB.ExecuteNonQuery());

                DB.CreateCommand("SELECT DateEffective,Refunded,Amount,TransactionID,AccountID,Comments FROM SdTransactions WITH (NOLOCK) WHERE TransactionID=@ID");
                DB.AddParameter("@ID", DbType.Int32, id);
                using (DbDataReader SQLdta = await DB.ExecuteReader(true))
                {
                    Assert.True(await SQLdta.ReadAsync());
                    Assert.Equal(date, SQLdta.GetValue(0));
                    Assert.Equal(true, SQLdta.GetValue(1));
                    Assert.Equal(1234.56m, SQLdta.GetValue(2));
                    Assert.Equal(id, SQLdta.GetValue(3));
                    Assert.Equal(date, await DB.SQLGetDateTime(SQLdta, 0));
                    Assert.True(await DB.SQLGetBoolean(SQLdta, 1));
                    Assert.Equal(1234.56m, await DB.SQLGetDecimal(SQLdta, 2));
                    Assert.Equal(0, await DB.SQLGetId(SQLdta, 4));
                    Assert.Equal("O'Brien", await DB.SQLGetString(SQLdta, 5));
                }
            }
        }

        [Fact]
        public async Task TransactionRollsBackOnError()
        {
            int id;
            using (IDatabase DB = DatabaseHandler.GetDatabaseHandler(""))
            {
                id = await NextTransactionID(DB);
                DbTransaction dbTran = await DB.BeginTransaction();
                try
                {
                    DB.CreateCommand("INSERT INTO SdTransactions (TransactionID,Amount) VALUES (@ID,10)", dbTran);
                    DB.AddParameter("@ID", DbType.Int32, id);
                    await DB.ExecuteNonQuery();
                    DB.CreateCommand("UPDATE SdNoSuchTable SET Amount=0", dbTran);
                    await DB.ExecuteNonQuery();
                    dbTran.Commit();
                }
                catch (Exception)
                {
                    dbTran.Rollback();
                }
            }
            using (IDatabase DB = DatabaseHandler.GetDatabaseHandler(""))
            {
                DB.CreateCommand("SELECT COUNT(*) FROM SdTransactions WITH (NOLOCK) WHERE TransactionID=@ID");
                DB.AddParameter("@ID", DbType.Int32, id);
                Assert.Equal(0, Convert.ToInt32(await DB.ExecuteScalar()));
            }
        }

        [Fact]
        public async Task AdapterFillsDataSet()
        {
            using (IDatabase DB = DatabaseHandler.GetDatabaseHandler(""))
            {
                DB.CreateCommand("SELECT TableName,NextValue FROM SsSequences WITH (NOLOCK) WHERE TableName='SdTransactions'");
                DataSet dataSet = new DataSet();
                using (DbDataAdapter adapter = await DB.CreateAdapter())
                {
                    adapter.Fill(dataSet);
                }
                Assert.Single(dataSet.Tables[0].Rows);
                Assert.Equal(typeof(int), dataSet.Tables[0].Columns[1].DataType);
            }
        }

        [Fact]
        public async Task FileQueryWithHintsTopIsNullAndJoinRuns()
        {
            using (IDatabase DB = DatabaseHandler.GetDatabaseHandler(""))
            {
                int id = await NextTransactionID(DB);
                DB.CreateCommand("INSERT INTO SdInvoices (InvoiceID,IsCancelled,IssueDate) VALUES (@ID,0,GETDATE()); INSERT INTO SxInvoiceTransaction (InvoiceID,TransactionID,IsCancelled,Amount) VALUES (@ID,@ID,0,5); INSERT INTO SdTransactions (TransactionID,Amount,Comments) VALUES (@ID,5,N'Tip')");
                DB.AddParameter("@ID", DbType.Int32, id);
                await DB.ExecuteNonQuery();

                // As TorteBex's UserSelected report selects a transaction's invoice and amount.
                DB.CreateCommand("SELECT SdTransactions.TransactionID, (SELECT TOP 1 SdInvoices.InvoiceID FROM SdInvoices WITH (NOLOCK) INNER JOIN SxInvoiceTransaction WITH (NOLOCK) ON SdInvoices.InvoiceID=SxInvoiceTransaction.InvoiceID WHERE SxInvoiceTransaction.TransactionID=SdTransactions.TransactionID AND SxInvoiceTransaction.IsCancelled=" + DatabaseHandler.SQLBoolean(false) + ") AS InvoiceID, ISNULL(SdTransactions.Tax1,0) + SdTransactions.Amount, ISNULL(SdTransactions.Comments,'') + ' (' + CONVERT(VARCHAR, SdTransactions.TransactionID) + ')' FROM SdTransactions WITH (NOLOCK) WHERE SdTransactions.TransactionID=@ID");
                DB.AddParameter("@ID", DbType.Int32, id);
                using (DbDataReader SQLdta = await DB.ExecuteReader(true))
                {
                    Assert.True(await SQLdta.ReadAsync());
                    Assert.Equal(id, await DB.SQLGetId(SQLdta, 1));
                    Assert.Equal(5m, await DB.SQLGetDecimal(SQLdta, 2));
                    Assert.Equal("Tip (" + id + ")", await DB.SQLGetString(SQLdta, 3));
                }
            }
        }
    }
}
