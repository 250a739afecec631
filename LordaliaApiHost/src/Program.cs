/*
 * Starts the cloud API's web host. It builds the Autofac container, then adds HTTP clients,
 * AutoMapper and controllers that use Newtonsoft JSON. Before the app is built, it registers the
 * database providers, configures the database layer from configuration and runs the schema script.
 * A failure in any of these steps stops the process before it listens. A middleware turns an
 * UnauthorizedAccessException thrown later in the pipeline into a 401 answer.
 */
using Autofac;
using Autofac.Extensions.DependencyInjection;
using DatabaseHandlers;
using DatabaseHandlers.DatabaseInterface;
using Lordalia.Api.AutofacModules;
using Lordalia.Api.Services.Builders;
using Lordalia.Api.Services.Interfaces;
using Lordalia.Domain;
using Lordalia.Domain.Interfaces;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.DependencyInjection;
using SqlServerStandIn;
using System;
using System.Data.Common;
using System.Data.SqlClient;
using System.IO;

namespace Lordalia.Api
{
    /// <summary>
    /// The cloud API's start: registers RestClientModule, AutoMapper and the builders in Autofac,
    /// opens the cloud API's own database and hosts DashboardController.
    /// </summary>
    public class Program
    {
        public static void Main(string[] pArgs)
        {
            WebApplicationBuilder builder = WebApplication.CreateBuilder(pArgs);
            // Autofac must be the provider factory, or the ContainerBuilder callback below cannot
            // apply.
            builder.Host.UseServiceProviderFactory(new AutofacServiceProviderFactory());
            builder.Host.ConfigureContainer<ContainerBuilder>((pContext, pContainer) =>
            {
                pContainer.RegisterModule<RestClientModule>();
                // One DataFactory per request scope, so the DAOs of a request share its lazily
                // opened database, which is disposed with the scope.
                pContainer.RegisterType<DataFactory>().As<IDataFactory>().InstancePerLifetimeScope();
                pContainer.RegisterType<DatabaseConfigManagerBuilder>().As<IDatabaseConfigManagerBuilder>();
                pContainer.RegisterType<DashboardWebserviceBuilder>();
            });
            builder.Services.AddHttpClient();
            builder.Services.AddAutoMapper(pConfig => { }, typeof(Program));
            builder.Services.AddControllers().AddNewtonsoftJson();

            // Both providers must be registered before Configure names one, and Configure must run
            // before ApplySchema opens a database.
            DbProviderFactories.RegisterFactory("System.Data.SqlClient", SqlClientFactory.Instance);
            DbProviderFactories.RegisterFactory(StandInFactory.ProviderName, StandInFactory.Instance);
            DatabaseHandler.Configure(builder.Configuration["Database:Provider"], builder.Configuration["Database:ConnectionString"]);
            ApplySchema();

            WebApplication app = builder.Build();
            // LordaliaAuthorizeAttribute refuses a request by throwing UnauthorizedAccessException.
            app.Use(async (pContext, pNext) =>
            {
                try
                {
                    // Registered before MapControllers, so this wraps controller execution; other
                    // exceptions pass through.
                    await pNext(pContext);
                }
                catch (UnauthorizedAccessException)
                {
                    pContext.Response.StatusCode = StatusCodes.Status401Unauthorized;
                }
            });
            app.MapControllers();
            app.Run();
        }

        /// <summary>
        /// Creates the cloud API's tables (Schema.sql) where they are missing.
        /// </summary>
        private static void ApplySchema()
        {
            using (IDatabase db = DatabaseHandler.GetDatabaseHandler())
            {
                // The whole script runs as one command, and blocking on it lets a failing script
                // end Main.
                db.CreateCommand(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "Schema.sql")));
                db.ExecuteNonQuery().GetAwaiter().GetResult();
            }
        }
    }
}
