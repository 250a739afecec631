/*
 * Runs the static FTPClient.FTPClient against two real servers started as python child processes.
 * The Servers fixture gives each server its own temp folder and a loopback port that was free when
 * probed. It waits until each port accepts connections, and on disposal it kills both servers and
 * deletes their folders. The constructor calls the property server's Use before Configure, so the
 * client's name-to-host map ends up on these ports. Tests learn upload outcomes through the static
 * evUploadResult event and check results by reading the server folders directly.
 */
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using Infrastructure.Common.Enums;

namespace Tests
{
    /// <summary>
    /// The FTP client against Debian's FTP server (python3-pyftpdlib) and the SFTP stand-in of
    /// stubs/Sftp, each started here on a free loopback port with a folder of its own.
    /// </summary>
    public class FTPClientTests : IClassFixture<FTPClientTests.Servers>, IClassFixture<DatabaseTests.PropertyServer>
    {
        /// <summary>
        /// Class fixture shared by every test in the class: both servers are started once in the
        /// constructor and stopped once in Dispose.
        /// </summary>
        public class Servers : IDisposable
        {
            /// <summary>
            /// Created when the fixture is built and deleted recursively in Dispose, after the
            /// servers have stopped; tests write into and read from these roots directly.
            /// </summary>
            public readonly string FtpRoot = Directory.CreateTempSubdirectory("ftp-").FullName;
            public readonly string SftpRoot = Directory.CreateTempSubdirectory("sftp-").FullName;
            /// <summary>
            /// Each port comes from freePort and is passed to its server on the command line;
            /// Configure and the tests use the same numbers to reach it.
            /// </summary>
            public readonly int FtpPort = freePort();
            public readonly int SftpPort = freePort();
            /// <summary>
            /// Every process that start has launched, so that Dispose can stop them all.
            /// </summary>
            private readonly List<Process> mProcesses = new List<Process>();

            public Servers()
            {
                // The absolute interpreter path is used when it exists; otherwise the bare name is
                // looked up through PATH, since start runs it without a shell.
                string python = File.Exists("/usr/bin/python3") ? "/usr/bin/python3" : "python3";
                // start splits this string on single spaces into separate arguments, so the temp
                // folder path and the credentials must contain no spaces; the same account logs in
                // again in the upload test and through Interfaces in the last test.
                start(python, "-m pyftpdlib -i 127.0.0.1 -p " + FtpPort + " -w -d " + FtpRoot + " -u <FTP_USERNAME> -P <FTP_PASSWORD>", FtpPort);
                // The SFTP script is found four directories above the build output folder, under
                // stubs/Sftp, so the tests depend on that folder layout.
                string script = Path.GetFullPath(Path.Combine(AppContext.BaseDirectory, "../../../../stubs/Sftp/sftp_server.py"));
                // Two accounts are registered on the one SFTP server and share its root, so both
                // SFTP-side names in Configure write into SftpRoot.
                start(python, script + " --port " + SftpPort + " --root " + SftpRoot + " --user <GUESTREVU_USERNAME>:<GUESTREVU_PASSWORD> --user <MAJESTIC_USERNAME>:<MAJESTIC_PASSWORD>", SftpPort);
            }

            /// <summary>
            /// Points the client at these servers (the property server's start points it at those of
            /// its settings).
            /// </summary>
            public void Configure()
            {
                // Maps each of the four names the client knows to a loopback host:port, two to the
                // FTP server and two to the SFTP server; this replaces whatever the property
                // server set, which is why the constructor calls it last.
                FTPClient.FTPClient.Configure(new Dictionary<string, string>
                {
                    { "Lordalia", "127.0.0.1:" + FtpPort },
                    { "GuestRevu", "127.0.0.1:" + SftpPort },
                    { "Majestic", "127.0.0.1:" + SftpPort },
                    { "Revinate", "127.0.0.1:" + FtpPort }
                });
            }

            /// <summary>
            /// Binding to port 0 makes the operating system pick an unused loopback port;
            /// LocalEndpoint gives the number after Start, and Stop releases the port so the child
            /// server can bind it.
            /// </summary>
            private static int freePort()
            {
                TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
                listener.Start();
                int port = ((IPEndPoint)listener.LocalEndpoint).Port;
                listener.Stop();
                return port;
            }

            /// <summary>
            /// Launches pFile, keeps draining its output, and blocks until pPort accepts a TCP
            /// connection, trying up to 100 times at 100 ms intervals, about ten seconds in all.
            /// </summary>
            private void start(string pFile, string pArguments, int pPort)
            {
                ProcessStartInfo info = new ProcessStartInfo(pFile)
                {
                    UseShellExecute = false,
                    RedirectStandardOutput = true,
                    RedirectStandardError = true
                };
                // Split keeps empty entries, so two spaces in a row would pass an empty argument.
                foreach (string argument in pArguments.Split(' '))
                {
                    info.ArgumentList.Add(argument);
                }
                Process process = Process.Start(info);
                // With both streams redirected, the child blocks once a pipe buffer fills unless
                // the output is read; these empty handlers, together with the asynchronous reads
                // below, discard the output as it arrives.
                process.OutputDataReceived += (pSender, pLine) => { };
                process.ErrorDataReceived += (pSender, pLine) => { };
                process.BeginOutputReadLine();
                process.BeginErrorReadLine();
                // Recorded before the wait, so Dispose still stops the process if the wait fails
                // an assertion.
                mProcesses.Add(process);
                for (int i = 0; i < 100; i++)
                {
                    try
                    {
                        // A completed connection is enough to show that the server is listening;
                        // the client is closed at once and the method returns.
                        using (TcpClient client = new TcpClient("127.0.0.1", pPort))
                        {
                            return;
                        }
                    }
                    catch (SocketException)
                    {
                        // A refused connection after the child has exited means the server failed
                        // to start; the assertion reports the full command line instead of waiting
                        // out the remaining tries.
                        Assert.False(process.HasExited, pFile + " " + pArguments + " ended at start");
                        Thread.Sleep(100);
                    }
                }
            }

            /// <summary>
            /// Kill(true) ends the whole process tree, and WaitForExit lets the servers release
            /// their folders before the recursive deletes run.
            /// </summary>
            public void Dispose()
            {
                foreach (Process process in mProcesses)
                {
                    process.Kill(true);
                    process.WaitForExit();
                    process.Dispose();
                }
                Directory.Delete(FtpRoot, true);
                Directory.Delete(SftpRoot, true);
            }
        }

        private readonly Servers mServers;

        /// <summary>
        /// Use must come before Configure because the property server's setup also configures the
        /// client; in the other order the client would be left pointing at other hosts.
        /// </summary>
        public FTPClientTests(Servers pServers, DatabaseTests.PropertyServer pProperty)
        {
            mServers = pServers;
            pProperty.Use();
            pServers.Configure();
        }

        [Fact]
        public async Task AFileUploadedIsOnTheServerAndDownloadsBackWhereTheCodePutsIt()
        {
            string source = Path.GetTempFileName();
            string target = Path.GetTempFileName();
            // Seeding Random with 17 makes the 70000 bytes identical on every run, so a failed
            // comparison can be reproduced.
            byte[] content = new byte[70000];
            new Random(17).NextBytes(content);
            File.WriteAllBytes(source, content);
            // The upload path names this subfolder, and it has to exist under the FTP root before
            // the upload.
            Directory.CreateDirectory(Path.Combine(mServers.FtpRoot, "Client_Backups"));

            // RunContinuationsAsynchronously keeps the rest of the test off the thread that raises
            // the event.
            TaskCompletionSource<string> result = new TaskCompletionSource<string>(TaskCreationOptions.RunContinuationsAsynchronously);
            // TrySetResult keeps only the first message; later reports are ignored rather than
            // throwing.
            FTPClient.FTPClient.delUploadResult report = pMessage => result.TrySetResult(pMessage);
            FTPClient.FTPClient.evUploadResult += report;
            try
            {
                // UploadFile returns before the outcome is known; the result arrives through
                // evUploadResult and is awaited here for up to 30 seconds, after which WaitAsync
                // throws TimeoutException.
                FTPClient.FTPClient.UploadFile("Client_Backups/Venue12.bak", source, mServers.FtpPort, "127.0.0.1", "<FTP_USERNAME>", "<FTP_PASSWORD>");
                Assert.Equal("File transferred successfully !", await result.Task.WaitAsync(TimeSpan.FromSeconds(30)));
            }
            finally
            {
                // The event is static and shared with other tests, so the handler is removed even
                // when the wait fails.
                FTPClient.FTPClient.evUploadResult -= report;
            }
            // A byte-for-byte comparison with the stored file proves the upload was complete and
            // unaltered.
            Assert.Equal(content, File.ReadAllBytes(Path.Combine(mServers.FtpRoot, "Client_Backups", "Venue12.bak")));

            // Only the file name is passed, so the FTPServerBackups file type has to lead the
            // client to the same Client_Backups folder for the content to match.
            Assert.True(FTPClient.FTPClient.DownloadFile("Venue12.bak", target, FTPFileType.FTPServerBackups));
            Assert.Equal(content, File.ReadAllBytes(target));
            File.Delete(source);
            File.Delete(target);
        }

        [Fact]
        public void SurveyResultsOfTheVenueAreFetchedIntoSurveysAndTakenOffTheServer()
        {
            // This is the remote layout the survey download reads: CSV files named venue_day in
            // ss_download on the SFTP root. Venue 12's file has a .done file beside it, and venue
            // 13's has none.
            string folder = Path.Combine(mServers.SftpRoot, "ss_download");
            Directory.CreateDirectory(folder);
            File.WriteAllText(Path.Combine(folder, "12_20260105.csv"), "12_x_301_x_4410,https://survey/1,20260105101500,9,8,\n");
            File.WriteAllText(Path.Combine(folder, "12_20260105.done"), "byte_size=49\n");
            File.WriteAllText(Path.Combine(folder, "13_20260105.csv"), "13_x_302_x_4411,https://survey/2,20260105101500,7,7,7\n");
            // Downloaded files land in a Surveys folder beside the test binaries.
            string surveys = Path.Combine(AppContext.BaseDirectory, "Surveys");

            FTPClient.FTPClient.DownloadIntelliMetrixxSurveyFiles(12, true);

            Assert.Equal("12_x_301_x_4410,https://survey/1,20260105101500,9,8,\n", File.ReadAllText(Path.Combine(surveys, "12_20260105.csv")));
            Assert.False(File.Exists(Path.Combine(surveys, "13_20260105.csv")));
            // GetFiles lists files only, so this proves venue 12's CSV and its .done were both
            // removed from the server while venue 13's CSV stayed.
            Assert.Equal(new[] { Path.Combine(folder, "13_20260105.csv") }, Directory.GetFiles(folder));
            File.Delete(Path.Combine(surveys, "12_20260105.csv"));
        }

        [Fact]
        public async Task ASurveyFileWithABadRowIsImportedOnceWithoutIt()
        {
            // SdlCache is static: these values make venue 15 active with the survey interface flag
            // on, and the finally block resets both so other tests start clean.
            BelraBex.SdlCache.ActiveVenue = new Infrastructure.Common.Models.SdlVenueInfoModel { VenueID = 15 };
            BelraBex.SdlCache.Interfaces = new Infrastructure.Common.Models.SdlInterfacesModel { GuestRevuActive = true };
            string done = Path.Combine(AppContext.BaseDirectory, "Surveys", "15_20260106.done");
            try
            {
                // A good row, then one whose reference has no reservation part.
                Directory.CreateDirectory(Path.Combine(mServers.SftpRoot, "ss_download"));
                // The first reference's fifth underscore-separated part, 4430, is the reservation
                // the assertions look up.
                File.WriteAllText(Path.Combine(mServers.SftpRoot, "ss_download", "15_20260106.csv"), "15_x_303_x_4430,https://survey/3,20260106101500,9,8,7\n15_x_303,https://survey/4,20260106101500,6,6,6\n");

                // Syncing twice checks that an already imported file is not imported again.
                Assert.True(await FTPClient.SyncSurveys.Sync());
                Assert.True(await FTPClient.SyncSurveys.Sync());

                // Exactly one row exists for the venue after two syncs: the good row was imported
                // once and the bad row was skipped both times.
                Assert.Equal(1, Convert.ToInt32(await Scalar("SELECT COUNT(*) FROM SdContactSurveys WHERE VenueID=15")));
                // The expected 7 is the third of the good row's scores, 9, 8 and 7.
                Assert.Equal(7, Convert.ToInt32(await Scalar("SELECT Result3 FROM SdContactSurveys WHERE ReservationID=4430")));
                // The .done written locally beside the fetched CSV marks the file as imported.
                Assert.True(File.Exists(done));
            }
            finally
            {
                // Both local files are removed whatever the outcome, so later runs start with no
                // venue 15 files in Surveys.
                File.Delete(done);
                File.Delete(Path.ChangeExtension(done, ".csv"));
                BelraBex.SdlCache.ActiveVenue = null;
                BelraBex.SdlCache.Interfaces = null;
            }
        }

        [Fact]
        public async Task TheVenuesStaysForASurveyGoToTheSurveyServerWithTheirSize()
        {
            // Venue 12 is active, matching the venue the reservation below is inserted under.
            BelraBex.SdlCache.ActiveVenue = new Infrastructure.Common.Models.SdlVenueInfoModel { VenueID = 12 };
            try
            {
                // Run's trailing values fill @ID, @Venue, @Arrival, @Depart, @Yes, @No and @Status
                // in order. The result is a confirmed, active, three-night stay for two adults and
                // one child, not yet uploaded.
                await Run("INSERT INTO SdContacts (ContactID,FirstName,LastName,EmailAddress) VALUES (301,'Thandi','Mokoena','thandi@example.org');"
                    + "INSERT INTO SdReservations (ReservationID,ContactID,VenueID,DateArrival,DateDepart,RateTotal,Adults,Child1,Child2,Child3,IsActive,NoShow,IsConference,IsConfRoom,SurveyUploaded,ReservationStatusID)"
                    + " VALUES (@ID,301,@Venue,@Arrival,@Depart,4500,2,1,0,0,@Yes,@No,@No,@No,@No,@Status)", 4410, 12, new DateTime(2026, 1, 5), new DateTime(2026, 1, 8), true, false, (int)ReservationStatus.Confirmed);

                // Only the first of the eight flags is set; the call is awaited, so the files are
                // on the server when it returns.
                await FTPClient.FTPClient.UploadSurveyFiles(true, false, false, false, false, false, false, false);

                // Single fails when no file, or more than one, matches the venue's name pattern,
                // so exactly one upload happened.
                string sent = Directory.GetFiles(mServers.SftpRoot, "lordalia__12__*.csv").Single();
                // The line opens with the email address, the first and last names and the rate
                // total to two decimals; the 3 agrees with the two adults plus one child inserted.
                Assert.StartsWith("thandi@example.org|Thandi|Mokoena|4500.00|0|3|", File.ReadAllText(sent));
                // Arrival and departure are written as yyyyMMdd.
                Assert.Contains("|20260105|20260108|", File.ReadAllText(sent));
                // The companion .done file states the CSV's exact length in bytes, which is
                // compared with the size on disk.
                Assert.Equal("byte_size=" + new FileInfo(sent).Length, File.ReadAllText(Path.ChangeExtension(sent, ".done")).Trim());

                // The stay is sent once.
                Assert.True(Convert.ToBoolean(await Scalar("SELECT SurveyUploaded FROM SdReservations WHERE ReservationID=4410")));
            }
            finally
            {
                // Reset because SdlCache is static and shared with every other test.
                BelraBex.SdlCache.ActiveVenue = null;
            }
        }

        [Fact]
        public async Task WithMajesticAndRevinateOnEachServerGetsTheFileUnderItsOwnName()
        {
            // Venue 14's stay is the one uploaded; the Interfaces credentials are the FTP server's
            // account, so the FTP-side upload can log in there.
            BelraBex.SdlCache.ActiveVenue = new Infrastructure.Common.Models.SdlVenueInfoModel { VenueID = 14 };
            BelraBex.SdlCache.Interfaces = new Infrastructure.Common.Models.SdlInterfacesModel { RevinateUsername = "<FTP_USERNAME>", RevinatePassword = "<FTP_PASSWORD>" };
            // Majestic's transfers report before UploadSurveyFiles returns, Revinate's upload after.
            bool sent = false;
            TaskCompletionSource<string> result = new TaskCompletionSource<string>(TaskCreationOptions.RunContinuationsAsynchronously);
            // sent becomes true only after UploadSurveyFiles returns, so messages raised during
            // the call leave the task incomplete and the first message afterwards completes it.
            FTPClient.FTPClient.delUploadResult report = pMessage => { if (sent) result.TrySetResult(pMessage); };
            FTPClient.FTPClient.evUploadResult += report;
            try
            {
                // The SFTP-side upload writes into a files folder, which must exist under the SFTP
                // root.
                Directory.CreateDirectory(Path.Combine(mServers.SftpRoot, "files"));
                await Run("INSERT INTO SdContacts (ContactID,FirstName,LastName,EmailAddress) VALUES (302,'Lerato','Dube','lerato@example.org');"
                    + "INSERT INTO SdReservations (ReservationID,ContactID,VenueID,DateArrival,DateDepart,RateTotal,Adults,Child1,Child2,Child3,IsActive,NoShow,IsConference,IsConfRoom,SurveyUploaded,ReservationStatusID)"
                    + " VALUES (@ID,302,@Venue,@Arrival,@Depart,3000,2,0,0,0,@Yes,@No,@No,@No,@No,@Status)", 4420, 14, new DateTime(2026, 2, 9), new DateTime(2026, 2, 11), true, false, (int)ReservationStatus.Confirmed);

                // The third and fifth flags select the two destinations used here.
                await FTPClient.FTPClient.UploadSurveyFiles(false, false, true, false, true, false, false, false);
                sent = true;

                // Waiting for the later report makes sure the FTP-side file exists before it is
                // read.
                Assert.Equal("File transferred successfully !", await result.Task.WaitAsync(TimeSpan.FromSeconds(30)));
                string majestic = Directory.GetFiles(Path.Combine(mServers.SftpRoot, "files"), "lordalia__14__*.csv").Single();
                Assert.StartsWith("|Lerato|Dube|", File.ReadAllText(majestic));
                string revinate = Directory.GetFiles(mServers.FtpRoot, "lordalia__14__*.csv").Single();
                Assert.Equal(Path.GetFileName(majestic), Path.GetFileName(revinate));
                // The FTP copy holds an empty field, the names, the email address and the stay's
                // dates in day/month/year form, a different layout from the SFTP copy with the
                // same file name.
                Assert.StartsWith("|Lerato|Dube|lerato@example.org|09/02/2026|11/02/2026", File.ReadAllText(revinate));
            }
            finally
            {
                // The handler is removed and the cache reset even on failure, since all three are
                // static.
                FTPClient.FTPClient.evUploadResult -= report;
                BelraBex.SdlCache.ActiveVenue = null;
                BelraBex.SdlCache.Interfaces = null;
            }
        }
    }
}
