using System;
using System.Data.Common;
using System.Data.SqlClient;
using System.IO;
using System.Text.RegularExpressions;
using DatabaseHandlers;
using DatabaseHandlers.DatabaseInterface;
using Microsoft.AspNetCore.Builder;
using Microsoft.Extensions.DependencyInjection;
using SqlServerStandIn;

namespace WEBAPI
{
    /// <summary>
    /// The property server's start: hosts GetController and PostController under the path base
    /// that the clients call (http://127.0.0.1:8523/LordaliaServer/Web/ on a development machine).
    /// </summary>
    public partial class Program
    {
        public const string PathBase = "/LordaliaServer/Web";

        public static void Main(string[] pArgs)
        {
            WebApplicationBuilder builder = WebApplication.CreateBuilder(pArgs);
            builder.Services.AddControllers().AddNewtonsoftJson();

            DbProviderFactories.RegisterFactory("System.Data.SqlClient", SqlClientFactory.Instance);
            DbProviderFactories.RegisterFactory(StandInFactory.ProviderName, StandInFactory.Instance);
            DatabaseHandler.Configure(builder.Configuration["Database:Provider"], builder.Configuration["Database:ConnectionString"]);
            ApplySchema();

            StartBelraBex(builder.Configuration, builder.Services);
            WebApplication app = builder.Build();
            app.UsePathBase(PathBase);
            app.UseRouting();
            app.MapControllers();
            app.Run();
        }

        /// <summary>
        /// Creates the tables of Database/Schema.sql (batches split at GO lines) when the database
        /// is empty.
        /// </summary>
        private static void ApplySchema()
        {
            using (IDatabase DB = DatabaseHandler.GetDatabaseHandler())
            {
                DB.CreateCommand("SELECT CASE WHEN OBJECT_ID('SdTransactions') IS NULL THEN 0 ELSE 1 END");
                if (Convert.ToInt32(DB.ExecuteScalar().Result) == 1)
                {
                    return;
                }
                string schema = File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "Database", "Schema.sql"));
                foreach (string batch in Regex.Split(schema, @"^\s*GO\s*$", RegexOptions.Multiline | RegexOptions.IgnoreCase))
                {
                    if (batch.Trim().Length > 0)
                    {
                        DB.CreateCommand(batch);
                        DB.SetCommandTimeout(0);
                        DB.ExecuteNonQuery().Wait();
                    }
                }
            }
        }
    }
}
