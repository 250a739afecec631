// A short example of the front-desk program's use of three libraries: a stay rule uploaded to a
// channel (ChannelManagement), the currencies of the Zapper interface (ZapperInterface), and a file sent to the FTP server
// and fetched back (FTPClient). It runs against the stand-ins that README starts, at the addresses of
// appsettings.json:
//
//     dotnet run --project Example -- [file to send] [minimum nights]
using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using ChannelManagement;
using Infrastructure.Common.Enums;
using Infrastructure.Common.PMS2WEB.Models;
using Newtonsoft.Json.Linq;
using Wrapper;
using ZapperInterface;

namespace Example
{
    public class Program
    {
        public static async Task Main(string[] pArgs)
        {
            string file = Path.GetFullPath(pArgs.Length > 0 ? pArgs[0] : "README.md");
            int nights = pArgs.Length > 1 ? Convert.ToInt32(pArgs[1]) : 2;
            JObject settings = JObject.Parse(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "appsettings.json")));
            CommunicationWrapper.Configure(((JObject)settings["WebServices"]).Properties().ToDictionary(P => P.Name, P => (string)P.Value));
            FTPClient.FTPClient.Configure(((JObject)settings["FTPServers"]).Properties().ToDictionary(P => P.Name, P => (string)P.Value));
            BelraBex.SdlCache.ActiveVenue = new Infrastructure.Common.Models.SdlVenueInfoModel { VenueID = 1 }; // the venue it works for, which its logs name

            // ChannelManagement: a minimum length of stay (rule type 1): at least so many nights for arrivals on Fridays and Saturdays of the next four
            // weeks, on channel 5 of venue 1; the channel's service keeps one rule a weekend.
            Rates.RateRuleValues off() => new Rates.RateRuleValues { WeekDays = new Rates.RateRuleWeekDays() };
            Rates.RateRules rules = new Rates.RateRules
            {
                ProductTypeID = 1,
                CloseRoom = off(),
                MinLengthOfStay = new Rates.RateRuleValues { RuleType = 1, Active = true, Value = nights, FromDate = DateTime.Today, ToDate = DateTime.Today.AddDays(27), WeekDays = new Rates.RateRuleWeekDays { Friday = true, Saturday = true } },
                MaxLengthOfStay = off(),
                ClosedOnArrival = off(),
                ClosedOnDeparture = off(),
                MinAdvance = off(),
                MaxAdvance = off()
            };
            Console.WriteLine("Channel management: stay rules uploaded: " + await Rates.UploadRateRules(rules, 1, 5, 1, 1));
            foreach (OnlineRateRuleModel rule in await new CommunicationWrapper(APIs.PMS2WEB).GetAsync<OnlineRateRuleModel[]>("/RateRule/UploadRateRulesInfo"))
            {
                Console.WriteLine("  kept by the channel: at least " + rule.Value + " nights from " + rule.FromDate.ToString("ddd yyyy-MM-dd") + " to " + rule.ToDate.ToString("ddd yyyy-MM-dd"));
            }

            // ZapperInterface: the currencies that a Zapper site can be set up with.
            Console.WriteLine("Zapper: currencies: " + string.Join(", ", SuhZapperInterFace.getZapperCurrencies().Select(C => C.Text + " " + C.ID)));
            SuhZapperInterFace.StopListener();

            // FTPClient: the file to the server's downloads, and back.
            string[] server = ((string)settings["FTPServers"]["Lordalia"]).Split(':');
            TaskCompletionSource<string> sent = new TaskCompletionSource<string>();
            FTPClient.FTPClient.evUploadResult += pMessage => sent.TrySetResult(pMessage);
            FTPClient.FTPClient.UploadFile("Downloads/" + Path.GetFileName(file), file, Convert.ToInt32(server[1]), server[0], "<FTP_USERNAME>", "<FTP_PASSWORD>");
            Console.WriteLine("FTP: " + Path.GetFileName(file) + " (" + new FileInfo(file).Length + " bytes) sent: " + await sent.Task.WaitAsync(TimeSpan.FromSeconds(60)));
            string copy = Path.Combine(Path.GetTempPath(), "copy-of-" + Path.GetFileName(file));
            if (FTPClient.FTPClient.DownloadFile(Path.GetFileName(file), copy, FTPFileType.FTPServerDownloads))
            {
                Console.WriteLine("FTP: fetched back to " + copy + " (" + new FileInfo(copy).Length + " bytes), the same as sent: " + File.ReadAllBytes(copy).SequenceEqual(File.ReadAllBytes(file)));
            }
            else
            {
                Console.WriteLine("FTP: could not fetch " + Path.GetFileName(file) + " back");
            }
        }
    }
}
