using System;
using System.IO;
using BelraBex;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Newtonsoft.Json;

namespace WEBAPI
{
    public partial class Program
    {
        /// <summary>
        /// Hands the settings to the business logic, lets the answers carry files (FileInfo), and
        /// brings the database's scripts up to date (DBScripts) for the venue of the database.
        /// </summary>
        private static void StartBelraBex(IConfiguration pConfiguration, IServiceCollection pServices)
        {
            ConfigResolver.Configure(pConfiguration["Databases:AuthPrefix"], pConfiguration["Databases:Merchant"]);
            DBBackups.BackupFolder = pConfiguration["Databases:BackupFolder"] ?? DBBackups.BackupFolder;
            SdlAttachment.AttachmentFolder = pConfiguration["Databases:AttachmentFolder"] ?? SdlAttachment.AttachmentFolder;
            SdlMapiEmail.Configure(pConfiguration["Email:SmtpHost"], Convert.ToInt32(pConfiguration["Email:SmtpPort"] ?? "25"), pConfiguration["Email:From"]);
            pServices.Configure<MvcNewtonsoftJsonOptions>(pOptions => pOptions.SerializerSettings.Converters.Add(new FileInfoConverter()));

            int venueID = SdlVenueInfo.GetVenueID().Result;
            try
            {
                DBScripts.UpdateDBScripts(venueID).Wait();
            }
            catch (Exception e)
            {
                // The server still serves; the failed update runs again at the next start.
                Console.Error.WriteLine("Could not update the database scripts of venue " + venueID + ": " + e);
            }
        }

        /// <summary>
        /// A file as its name, path, size and times.
        /// </summary>
        private class FileInfoConverter : JsonConverter<FileInfo>
        {
            public override bool CanRead => false;

            public override FileInfo ReadJson(JsonReader pReader, Type pObjectType, FileInfo pExistingValue, bool pHasExistingValue, JsonSerializer pSerializer)
            {
                throw new NotSupportedException();
            }

            public override void WriteJson(JsonWriter pWriter, FileInfo pValue, JsonSerializer pSerializer)
            {
                pSerializer.Serialize(pWriter, new { pValue.Name, pValue.FullName, pValue.Length, pValue.CreationTime, pValue.LastWriteTime });
            }
        }
    }
}
