/*
 * Runs a support-window driver once against a live property server and keeps its output lines as a
 * scenario-to-text map for the tests below. The fixture constructor works in order: pick a port,
 * find the solution root, start the server on a database in a temporary folder, and wait for it.
 * It then copies the window's build output there, compiles the driver with mcs and runs it under
 * mono on a private Xvfb display. The server and the folder last until Dispose.
 */
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;

namespace Tests
{
    /// <summary>
    /// Starts the property server (its own Program, on a free loopback port) and runs the support
    /// window under Mono, on a display server (Xvfb) of its own, through SupportWindow/SupportWindowDriver.cs, pointed at it.
    /// </summary>
    public class SupportWindowFixture : IDisposable
    {
        private readonly string mServerURL;
        private readonly Process mServer;
        /// <summary>
        /// Holds the server's database, the copied build output, the driver's config and the
        /// compiled driver. The Guid keeps separate runs apart.
        /// </summary>
        private readonly string mDir = Path.Combine(Path.GetTempPath(), "SupportWindowTests" + Guid.NewGuid().ToString("N"));

        /// <summary>
        /// The driver's lines, by scenario.
        /// </summary>
        public readonly Dictionary<string, string> Results = new Dictionary<string, string>();

        public SupportWindowFixture()
        {
            // Port 0 lets the OS choose a free loopback port. The listener stops at once so the
            // server can take that port.
            TcpListener vFree = new TcpListener(IPAddress.Loopback, 0);
            vFree.Start();
            mServerURL = "http://127.0.0.1:" + ((IPEndPoint)vFree.LocalEndpoint).Port;
            vFree.Stop();

            string vBin = AppContext.BaseDirectory;
            // BaseDirectory ends in a separator, so Parent.Name is the build configuration: for
            // example, .../bin/Debug/net10.0/ gives "Debug". The other projects' output is looked
            // up under that same configuration.
            string vConfig = new DirectoryInfo(vBin).Parent.Name;
            string vRoot = vBin;

            while (!File.Exists(Path.Combine(vRoot, "Program.sln")))
            {
                // Without trimming the trailing separator, GetDirectoryName of ".../bin/" would
                // return ".../bin" and the loop would not climb.
                vRoot = Path.GetDirectoryName(vRoot.TrimEnd(Path.DirectorySeparatorChar));
            }

            Directory.CreateDirectory(mDir);

            // The server runs on a database of its own, in the test's folder.
            ProcessStartInfo vStart = new ProcessStartInfo("dotnet") { WorkingDirectory = Path.Combine(vRoot, "WEBAPI", "bin", vConfig, "net10.0"), UseShellExecute = false, RedirectStandardOutput = true };
            foreach (string vArg in new[] { "WEBAPI.dll", "--urls", mServerURL, "--Database:ConnectionString", "Data Source=" + Path.Combine(mDir, "Support.db") })
            {
                vStart.ArgumentList.Add(vArg);
            }
            mServer = Process.Start(vStart);
            // The server's output is drained with an empty handler so the server never blocks on a
            // full pipe.
            mServer.OutputDataReceived += (s, e) => { };
            mServer.BeginOutputReadLine();

            try
            {
                waitForServer();
                runDriver(vRoot, vConfig);
            }
            catch
            {
                // A throwing constructor leaves no fixture to dispose, so the server and the
                // folder are cleaned up here before the exception is rethrown.
                Dispose();
                throw;
            }
        }

        private void runDriver(string pRoot, string pConfig)
        {
            // mcs and mono run inside mDir, so the assemblies the driver references must sit
            // beside it. This copies the Server project's net48 output there.
            foreach (string vFile in Directory.GetFiles(Path.Combine(pRoot, "Server", "bin", pConfig, "net48")))
            {
                File.Copy(vFile, Path.Combine(mDir, Path.GetFileName(vFile)));
            }

            // Mono reads appSettings from the .config file named after the executable, so this
            // hands the driver the server address with the web path appended.
            File.WriteAllText(Path.Combine(mDir, "SupportWindowDriver.exe.config"), "<configuration><appSettings><add key=\"ServerURL\" value=\"" + mServerURL + "/LordaliaServer/Web/\" /></appSettings></configuration>");
            run("mcs", "-out:SupportWindowDriver.exe -r:System.Windows.Forms -r:System.Drawing -r:System.Data -r:Newtonsoft.Json.dll -r:SulLordaliaSupport.exe " + Path.Combine(pRoot, "Tests", "SupportWindow", "SupportWindowDriver.cs"));

            // A display server of its own (Xvfb picks a free display and writes its number), stopped
            // by its id once the driver is done.
            using (Process vDisplay = Process.Start(new ProcessStartInfo("Xvfb", "-displayfd 1 -nolisten tcp") { UseShellExecute = false, RedirectStandardOutput = true, RedirectStandardError = true }))
            {
                try
                {
                    vDisplay.ErrorDataReceived += (s, e) => { };
                    vDisplay.BeginErrorReadLine();
                    // Blocks until Xvfb writes its number; for example, "1" becomes ":1".
                    string vDisplayName = ":" + vDisplay.StandardOutput.ReadLine();

                    foreach (string vLine in run("mono", "SupportWindowDriver.exe", vDisplayName).Split('\n'))
                    {
                        // Lines read "<scenario>: <text>" and are split at the first ": ". For
                        // example, "blank: disabled disabled" stores "disabled disabled" under
                        // "blank". Lines without the separator are skipped, and a scenario printed
                        // twice keeps its last text.
                        int vColon = vLine.IndexOf(": ");

                        if (vColon > 0)
                        {
                            Results[vLine.Substring(0, vColon)] = vLine.Substring(vColon + 2);
                        }
                    }
                }
                finally
                {
                    // Runs even if the driver threw, so no display server outlives the fixture.
                    vDisplay.Kill();
                    vDisplay.WaitForExit();
                }
            }
        }

        /// <summary>
        /// Tries 120 times, 250 ms apart, for about 30 seconds, and then returns without an error.
        /// Any HTTP answer counts as ready, since GetAsync throws only when no response arrives.
        /// </summary>
        private void waitForServer()
        {
            using (HttpClient vClient = new HttpClient())
            {
                for (int A = 0; A < 120; A++)
                {
                    try
                    {
                        vClient.GetAsync(mServerURL + "/").Wait();
                        return;
                    }
                    catch (AggregateException)
                    {
                        Thread.Sleep(250);
                    }
                }
            }
        }

        private string run(string pFile, string pArgs, string pDisplay = null)
        {
            ProcessStartInfo vStart = new ProcessStartInfo(pFile, pArgs) { WorkingDirectory = mDir, UseShellExecute = false, RedirectStandardOutput = true, RedirectStandardError = true };
            if (pDisplay != null)
            {
                vStart.Environment["DISPLAY"] = pDisplay;
            }

            using (Process vProcess = Process.Start(vStart))
            {
                string vError = "";
                // Standard error is read on events while standard output is read on this thread,
                // so neither pipe can fill and stall the child.
                vProcess.ErrorDataReceived += (s, e) => { vError += e.Data + "\n"; };
                vProcess.BeginErrorReadLine();
                string vOutput = vProcess.StandardOutput.ReadToEnd();

                // Mono may fail while it shuts the window's drawing down, after the driver's lines
                // are out; only the compiler's exit code counts.
                if (!vProcess.WaitForExit(180000))
                {
                    // 180000 ms is three minutes. Kill(true) ends the whole process tree.
                    vProcess.Kill(true);
                    throw new Exception(pFile + " did not end:\n" + vOutput + vError);
                }
                if (pFile == "mcs" && vProcess.ExitCode != 0)
                {
                    throw new Exception(pFile + " failed:\n" + vOutput + vError);
                }

                return vOutput;
            }
        }

        /// <summary>
        /// The server is killed before the folder holding its database is deleted.
        /// </summary>
        public void Dispose()
        {
            mServer.Kill();
            mServer.Dispose();
            Directory.Delete(mDir, true);
        }
    }

    /// <summary>
    /// The support window's start, the handlers that need no password, and Legacy2API's calls to
    /// the server that the buttons behind the passwords make.
    /// </summary>
    public class SupportWindowTests : IClassFixture<SupportWindowFixture>
    {
        /// <summary>
        /// Filled once by the shared fixture. A scenario the driver never printed fails with
        /// KeyNotFoundException.
        /// </summary>
        private readonly Dictionary<string, string> mResults;

        public SupportWindowTests(SupportWindowFixture pFixture)
        {
            mResults = pFixture.Results;
        }

        [Fact]
        public void ProgramMainOpensTheWindow()
        {
            Assert.Equal("SulLordaliaSupport []", mResults["start"]);
        }

        [Fact]
        public void ExecuteAndOpenTableNeedText()
        {
            Assert.Equal("disabled disabled", mResults["blank"]);
            Assert.Equal("enabled enabled", mResults["text"]);
        }

        [Fact]
        public void OpenTableRefusesChangesBeforeAskingForThePassword()
        {
            Assert.Equal("MessageBoxForm [Lordalia] Only Select Statements are Allowed !!", mResults["table-update"]);
            // A query asks for the execute password; cancelled, no table is opened.
            Assert.Equal("SupportExecutePassword [Execute Password]", mResults["table-select"]);
        }

        [Fact]
        public void CheckRatesReportsTheServersAnswerAndFreesTheForm()
        {
            Assert.StartsWith("MessageBoxForm [Lordalia] ", mResults["checkrates"]);
            Assert.EndsWith(" / busy False", mResults["checkrates"]);
        }

        [Fact]
        public void CheckCommsShowsTheServersDatabaseName()
        {
            // The server answers a string as plain text.
            Assert.EndsWith(" answers. Database : Support", mResults["comms"]);
        }

        [Fact]
        public void ParametersTravelAsJsonTextAndRowsComeBack()
        {
            Assert.Equal("1 1 57", mResults["sequence"]);
        }

        [Fact]
        public void AFailedQueryThrowsWithItsEndpoint()
        {
            Assert.Contains("GetDataSet3 : 500", mResults["bad-query"]);
        }
    }
}
