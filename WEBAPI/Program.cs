using System;
using System.ComponentModel;
using System.Data.Common;
using System.Data.SqlClient;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using DatabaseHandlers;
using DatabaseHandlers.DatabaseInterface;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.ApplicationModels;
using Microsoft.AspNetCore.Mvc.ModelBinding;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Newtonsoft.Json.Linq;
using SqlServerStandIn;
using Wrapper;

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
            builder.Services.AddControllers(pOptions => pOptions.Conventions.Add(new BodyAndQueryConvention())).AddNewtonsoftJson();

            DbProviderFactories.RegisterFactory("System.Data.SqlClient", SqlClientFactory.Instance);
            DbProviderFactories.RegisterFactory(StandInFactory.ProviderName, StandInFactory.Instance);
            DatabaseHandler.Configure(builder.Configuration["Database:Provider"], builder.Configuration["Database:ConnectionString"]);
            ApplySchema();
            CommunicationWrapper.Configure(builder.Configuration.GetSection("WebServices").GetChildren().ToDictionary(pSetting => pSetting.Key, pSetting => pSetting.Value));
            FTPClient.FTPClient.Configure(builder.Configuration.GetSection("FTPServers").GetChildren().ToDictionary(pSetting => pSetting.Key, pSetting => pSetting.Value));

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
    
        /// <summary>
        /// Where the clients put an action's parameters: a complex one (class, struct, list) of a
        /// POST is the JSON body of the request (of a GET, the body where one is sent), a simple one
        /// (number, text, date, flag, enum) is in the query string. An action with several complex
        /// parameters takes each from the property of the body's object that bears its name. A
        /// parameter that names its own source keeps it.
        /// </summary>
        private class BodyAndQueryConvention : IApplicationModelConvention
        {
            public void Apply(ApplicationModel pApplication)
            {
                foreach (ActionModel action in pApplication.Controllers.SelectMany(pController => pController.Actions))
                {
                    int complexCount = action.Parameters.Count(pParameter => pParameter.BindingInfo?.BindingSource == null && isComplex(pParameter.ParameterType));
                    bool isPost = action.Attributes.OfType<HttpPostAttribute>().Any();

                    foreach (ParameterModel parameter in action.Parameters.Where(pParameter => pParameter.BindingInfo?.BindingSource == null))
                    {
                        if (!isComplex(parameter.ParameterType))
                        {
                            parameter.BindingInfo = new BindingInfo { BindingSource = BindingSource.Query };
                        }
                        else if (!isPost)
                        {
                            parameter.BindingInfo = new BindingInfo { BindingSource = BindingSource.Custom, BinderType = typeof(BodyPropertyBinder), BinderModelName = complexCount == 1 ? "" : parameter.ParameterName };
                        }
                        else if (complexCount == 1)
                        {
                            parameter.BindingInfo = new BindingInfo { BindingSource = BindingSource.Body };
                        }
                        else
                        {
                            parameter.BindingInfo = new BindingInfo { BindingSource = BindingSource.Custom, BinderType = typeof(BodyPropertyBinder), BinderModelName = parameter.ParameterName };
                        }
                    }
                }
            }

            private static bool isComplex(Type pType)
            {
                return !TypeDescriptor.GetConverter(pType).CanConvertFrom(typeof(string));
            }
        }

        /// <summary>
        /// Binds a parameter from the property of the JSON body's object that bears its name, or
        /// from the whole body where it is a GET's one complex parameter (read once a request); no
        /// body or no such property leaves the parameter unset.
        /// </summary>
        private class BodyPropertyBinder : IModelBinder
        {
            public async Task BindModelAsync(ModelBindingContext pContext)
            {
                HttpContext context = pContext.HttpContext;
                if (!(context.Items[typeof(BodyPropertyBinder)] is JToken body))
                {
                    using (StreamReader reader = new StreamReader(context.Request.Body))
                    {
                        string text = await reader.ReadToEndAsync();
                        body = text.Trim().Length == 0 ? new JObject() : JToken.Parse(text);
                    }
                    context.Items[typeof(BodyPropertyBinder)] = body;
                }

                JToken value = pContext.ModelName.Length == 0 ? (body.HasValues ? body : null) : (body as JObject)?.GetValue(pContext.ModelName, StringComparison.OrdinalIgnoreCase);
                if (value != null)
                {
                    pContext.Result = ModelBindingResult.Success(value.ToObject(pContext.ModelType));
                }
            }
        }
    }
}
