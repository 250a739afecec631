using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Data.SqlClient;
using System.Drawing.Printing;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using BelraBex.Point_Of_Sale.Controllers.Slip_Controllers;
using BelraBex.Point_Of_Sale.Printing.Formatted;
using DatabaseHandlers;
using Infrastructure.Common.Enums;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;
using PrintingService.SlipPrinters;
using SqlServerStandIn;

namespace PrintingService
{
    /// <summary>
    /// The slip printing service's start: over and over, it takes the slips, dockets and cash
    /// drawers of SlipQueue, prints each with FormattedPrinting, opens each drawer with CashDrawer
    /// and reports every outcome back to the queue. It reads the database that the property server
    /// writes (settings in appsettings.json).
    /// </summary>
    public class Program
    {
        public static void Main(string[] pArgs)
        {
            // The settings beside the program; the database file is found from the folder it runs in.
            HostApplicationBuilder builder = Host.CreateApplicationBuilder(new HostApplicationBuilderSettings { Args = pArgs, ContentRootPath = AppContext.BaseDirectory });

            DbProviderFactories.RegisterFactory("System.Data.SqlClient", SqlClientFactory.Instance);
            DbProviderFactories.RegisterFactory(StandInFactory.ProviderName, StandInFactory.Instance);
            DatabaseHandler.Configure(builder.Configuration["Database:Provider"], builder.Configuration["Database:ConnectionString"]);

            builder.Services.AddHostedService<SlipPrintingWorker>();
            builder.Build().Run();
        }

        /// <summary>
        /// The printers installed on this machine. Off Windows, System.Drawing needs libgdiplus:
        /// without it the list cannot be read, and the reason is told to pLog.
        /// </summary>
        public static List<string> InstalledPrinters(Action<string> pLog)
        {
            try
            {
                return PrinterSettings.InstalledPrinters.Cast<string>().ToList();
            }
            catch (Exception ex)
            {
                pLog("Could not read the installed printers: " + (ex.InnerException ?? ex).Message);
                return new List<string>();
            }
        }

        /// <summary>
        /// One pass over the queue: prints the slips and dockets, opens the cash drawers, and
        /// reports each queued row's outcome with UpdatePOSPrinterQueue. Answers the reports.
        /// </summary>
        public static async Task<List<UpdateQueueModel>> PrintQueue(List<string> pInstalledPrinters, bool pIsStandalone)
        {
            var lResults = new List<UpdateQueueModel>();
            var lPrinter = new FormattedPrinting();

            // A queued row can give several slips: it is printed when all of them are.
            var lSlips = await SlipQueueController.GetSlipsToPrint(pInstalledPrinters, pIsStandalone);
            foreach (var lRow in lSlips.GroupBy(S => S.SlipQueueID))
            {
                var lErrors = lRow.Select(S => lPrinter.Print(S.SlipType, S.PrinterName, S.PrintText)).Where(E => !string.IsNullOrEmpty(E)).ToList();
                lResults.Add(new UpdateQueueModel { QueueID = lRow.Key, Printed = lErrors.Count == 0, FailureReason = string.Join("; ", lErrors) });
            }

            foreach (var lDocket in await SlipQueueController.GetFormattedDocketSlipsToPrint(pIsStandalone))
            {
                string lError = lPrinter.Print(SlipTypes.Docket, lDocket.PrinterName, lDocket.PrintText);
                lResults.Add(new UpdateQueueModel { QueueID = lDocket.SlipQueueID, Printed = string.IsNullOrEmpty(lError), FailureReason = lError, DocketData = lDocket });
            }

            foreach (var lDrawer in await SlipQueueController.GetCashDrawerItemsToOpen(pIsStandalone))
            {
                string lError;
                try
                {
                    lError = CashDrawer.OpenCashDrawer(lDrawer.PrinterName) ? "" : "Could not open the cash drawer on printer '" + lDrawer.PrinterName + "'";
                }
                catch (Exception ex)
                {
                    lError = "Could not open the cash drawer: " + ex.Message;
                }
                lResults.Add(new UpdateQueueModel { QueueID = lDrawer.SlipQueueID, Printed = string.IsNullOrEmpty(lError), FailureReason = lError });
            }

            if (lResults.Count > 0)
            {
                await SlipQueueController.UpdatePOSPrinterQueue(lResults);
            }
            return lResults;
        }
    }

    /// <summary>
    /// Runs the passes over the queue every PrintingService:PollSeconds.
    /// </summary>
    public class SlipPrintingWorker : BackgroundService
    {
        private readonly ILogger<SlipPrintingWorker> mLogger;
        private readonly IConfiguration mConfiguration;

        public SlipPrintingWorker(ILogger<SlipPrintingWorker> pLogger, IConfiguration pConfiguration)
        {
            mLogger = pLogger;
            mConfiguration = pConfiguration;
        }

        protected override async Task ExecuteAsync(CancellationToken pStoppingToken)
        {
            int lPollSeconds = mConfiguration.GetValue("PrintingService:PollSeconds", 5);
            bool lIsStandalone = mConfiguration.GetValue("PrintingService:IsStandalone", false);
            List<string> lPrinters = Program.InstalledPrinters(M => mLogger.LogWarning(M));
            mLogger.LogInformation("Printing service: {Count} printers installed, polling every {Seconds}s", lPrinters.Count, lPollSeconds);

            while (!pStoppingToken.IsCancellationRequested)
            {
                try
                {
                    foreach (var lResult in await Program.PrintQueue(lPrinters, lIsStandalone))
                    {
                        if (lResult.Printed)
                            mLogger.LogInformation("Slip {QueueID} printed", lResult.QueueID);
                        else
                            mLogger.LogWarning("Slip {QueueID} not printed: {Reason}", lResult.QueueID, lResult.FailureReason);
                    }
                }
                catch (Exception ex)
                {
                    mLogger.LogError(ex, "Printing service pass failed");
                }
                await Task.Delay(TimeSpan.FromSeconds(lPollSeconds), pStoppingToken);
            }
        }
    }
}
