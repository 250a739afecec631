/*
 * Moves files between this venue and remote FTP and SFTP servers: database backups, files from the
 * main server's Client_Backups, Downloads and Documentation folders, guest survey exports built
 * from reservation rows, and survey result files pulled back down. Server addresses live in static
 * fields that Configure may overwrite. Every transfer reads those fields when it runs, so
 * Configure must run before a transfer for its values to apply. Each survey export starts in
 * loadSurveyReservations, which builds one SurveyInfo per qualifying reservation and may flag
 * those rows as uploaded; each enabled interface then writes its own pipe-delimited file or hands
 * the list on. Transfer outcomes reach callers only through the static evUploadResult event via
 * sendResult, and most failures are logged and swallowed rather than thrown.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlTypes;
using System.IO;
using System.Linq;
using System.Net;
using System.Threading.Tasks;

namespace FTPClient
{
    public class FTPClient
    {
        // Fields
        private static int mLordaliaPort = 21;
        /// <summary>
        /// Main FTP server that BuildServerUri and DownloadFile target. Configure may replace its
        /// hostname and port, but nothing here changes its username or password.
        /// </summary>
        private static string mLordaliaHostname = "files.vendor-host.example";
        private static string mLordaliaUsername = "<FTP_USERNAME>";
        private static string mLordaliaPassword = "<FTP_PASSWORD>";
        /// <summary>
        /// SFTP server used by the pActivateSurveyInterface export,
        /// DownloadIntelliMetrixxSurveyFiles and deleteFiles. All three connect with these same
        /// credentials, on the port set here or by Configure.
        /// </summary>
        private static int mGuestRevuPort = 22;
        private static string mGuestRevuHostname = "pmsftp.guestrevu.com";
        private static string mGuestRevuUsername = "<GUESTREVU_USERNAME>";
        private static string mGuestRevuPassword = "<GUESTREVU_PASSWORD>";
        /// <summary>
        /// SFTP server for the pActivateMajesticInterface export; Configure may override its host
        /// and port.
        /// </summary>
        private static int mMajesticPort = 22;
        private static string mMajesticHostname = "sftp.majesticinteractive.co.za";
        private static string mMajesticUsername = "<MAJESTIC_USERNAME>";
        private static string mMajesticPassword = "<MAJESTIC_PASSWORD>";
        /// <summary>
        /// Only the address of this FTP server is held here. Its login comes from
        /// SdlCache.Interfaces at upload time, and that export is skipped when either value is
        /// empty.
        /// </summary>
        private static int mRevinatePort = 21;
        private static string mRevinateHostname = "upload.revinate.com";

        // Events
        public static event delUploadResult evUploadResult;

        // Handlers
        public delegate void delUploadResult(string pMessage);

        // Methods
        /// <summary>
        /// Points the servers at the addresses of the settings FTPServers:&lt;name&gt; ("host:port";
        /// the names Lordalia, GuestRevu, Majestic and Revinate); a server not named keeps its own.
        /// </summary>
        public static void Configure(IDictionary<string, string> pServers)
        {
            foreach (KeyValuePair<string, string> server in pServers)
            {
                // The last colon splits host from port, so "h:2121" gives host "h" and port 2121.
                // A value with no colon keeps the whole string as the host and yields port -1.
                int colon = server.Value.LastIndexOf(':');
                string host = colon < 0 ? server.Value : server.Value.Substring(0, colon);
                // A non-numeric port makes Convert.ToInt32 throw. Nothing here catches it, so the
                // exception reaches the caller and entries after it are not applied.
                int port = colon < 0 ? -1 : Convert.ToInt32(server.Value.Substring(colon + 1));
                // Keys are matched case-sensitively, and any other key is skipped without error.
                switch (server.Key)
                {
                    case "Lordalia":
                        mLordaliaHostname = host;
                        // The host is always replaced, but a port of zero or less, including the
                        // -1 for a missing colon, keeps the current port; so "h" alone changes
                        // only the host.
                        mLordaliaPort = port > 0 ? port : mLordaliaPort;
                        break;
                    case "GuestRevu":
                        mGuestRevuHostname = host;
                        mGuestRevuPort = port > 0 ? port : mGuestRevuPort;
                        break;
                    case "Majestic":
                        mMajesticHostname = host;
                        mMajesticPort = port > 0 ? port : mMajesticPort;
                        break;
                    case "Revinate":
                        mRevinateHostname = host;
                        mRevinatePort = port > 0 ? port : mRevinatePort;
                        break;
                }
            }
        }

        private static Uri BuildServerUri(string pPath, Infrastructure.Common.Enums.FTPFileType pFileType)
        {
            switch (pFileType)
            {
                case Infrastructure.Common.Enums.FTPFileType.FTPServerBackups:
                    pPath = "Client_Backups/" + pPath;
                    break;
                case Infrastructure.Common.Enums.FTPFileType.FTPServerDownloads:
                    pPath = "Downloads/" + pPath;
                    break;
                case Infrastructure.Common.Enums.FTPFileType.FTPServerDocumentation:
                    pPath = "Documentation/" + pPath;
                    break;
            }

            return new Uri(string.Format("ftp://{0}:{1}/{2}", FTPClient.mLordaliaHostname, FTPClient.mLordaliaPort, pPath));
        }

        /// <summary>
        /// Makes a database backup for pVenueID through DBBackups and uploads the file only when
        /// that step reports success. The out directory and filename are joined directly, so the
        /// directory value must already end in a separator. Returns false when the backup step
        /// fails or anything throws. The error is logged against the active venue, not pVenueID.
        /// </summary>
        public static bool UploadBackup(int pVenueID)
        {
            bool result = false;

            try
            {
                string backupDir;
                string backupFilename;

                if (BelraBex.DBBackups.DataBaseBackup(pVenueID, BelraBex.SdlCache.ActiveVenue.IsSymDSSlave, out backupDir, out backupFilename, Infrastructure.Common.Utilities.Methods.GetCurrentDate(), false))
                {
                    BelraBex.DBBackups.UploadBackupFile(backupDir + backupFilename, backupFilename);
                    result = true;
                }
            }
            catch (Exception error)
            {
                Logging.CustomLogger.CreateLog(BelraBex.SdlCache.ActiveVenue.VenueID, Infrastructure.Common.Enums.LordaliaLogType.SystemException, "", error);
                result = false;
            }

            return result;
        }

        /// <summary>
        /// Completion handler that UploadFile attaches to each client. When the asynchronous upload
        /// ends, it turns the outcome into an evUploadResult message, passing the transfer error's
        /// text on failure.
        /// </summary>
        private static void request_UploadDataCompleted(object sender, UploadDataCompletedEventArgs e)
        {
            try
            {
                if (e.Error == null)
                {
                    sendResult(true, "");
                }
                else
                {
                    sendResult(false, e.Error.Message);
                }
            }
            catch (Exception error)
            {
                Logging.CustomLogger.CreateLog(BelraBex.SdlCache.ActiveVenue.VenueID, Infrastructure.Common.Enums.LordaliaLogType.SystemException, "", error);
            }
        }

        /// <summary>
        /// Reads the whole local file pSource into memory, starts an asynchronous FTP upload of
        /// those bytes to pFilename on the given server, and returns at once. The transfer's own
        /// success or failure is reported later through request_UploadDataCompleted. Only errors
        /// raised before the upload starts, such as a missing source file, are reported here, both
        /// through evUploadResult and the log.
        /// </summary>
        public static void UploadFile(string pFilename, string pSource, int pPort, string pHostname, string pUsername, string pPassword)
        {
            try
            {
                FileStream fs = new FileStream(pSource, FileMode.Open);
                byte[] buffer = new byte[fs.Length];
                int bytesLeft = (int)fs.Length;
                int index = 0;

                // Read may return fewer bytes than asked, so the loop advances index and shrinks
                // bytesLeft until everything is in; a 10-byte file read as 6 then 4 ends with
                // index 10. A zero return means end of file and stops the loop, leaving any
                // unfilled tail of the buffer as zeros.
                while (bytesLeft > 0)
                {
                    int bytesRead = fs.Read(buffer, index, bytesLeft);
                    if (bytesRead == 0)
                    {
                        break;
                    }
                    index += bytesRead;
                    bytesLeft -= bytesRead;
                }

                bytesLeft = buffer.Length;
                // The file is closed before the upload starts, with its bytes already held in
                // buffer. This is why callers may delete or rewrite pSource as soon as this method
                // returns.
                fs.Close();

                Uri address = new Uri(string.Format("ftp://{0}:{1}/{2}", pHostname, pPort, pFilename));
                MyWebClient client = new MyWebClient();
                client.Credentials = new NetworkCredential(pUsername, pPassword);
                client.UploadDataCompleted += request_UploadDataCompleted;
                client.UploadDataAsync(address, buffer);
            }
            catch (Exception error)
            {
                sendResult(false, error.Message);
                Logging.CustomLogger.CreateLog(BelraBex.SdlCache.ActiveVenue.VenueID, Infrastructure.Common.Enums.LordaliaLogType.SystemException, "", error);
            }
        }

        /// <summary>
        /// Fetches pFilename from the main server's folder for pFileType and writes it to the local
        /// path pSource, replacing any existing file there. The whole file is held in memory
        /// between download and write. Returns true only when both steps finish. A failed download
        /// leaves the local file untouched, because it is opened only after the data arrives.
        /// </summary>
        public static bool DownloadFile(string pFilename, string pSource, Infrastructure.Common.Enums.FTPFileType pFileType)
        {
            bool result = false;

            try
            {
                WebClient request = new WebClient();
                request.Credentials = new NetworkCredential(mLordaliaUsername, mLordaliaPassword);
                byte[] bytes = request.DownloadData(BuildServerUri(pFilename, pFileType));
                FileStream stream = new FileStream(pSource, FileMode.Create);
                stream.Write(bytes, 0, bytes.Length);
                stream.Close();
                result = true;
            }
            catch (Exception error)
            {
                Logging.CustomLogger.CreateLog(BelraBex.SdlCache.ActiveVenue.VenueID, Infrastructure.Common.Enums.LordaliaLogType.SystemException, "", error);
                result = false;
            }

            return result;
        }

        /// <summary>
        /// Newlines and tabs are dropped first. Every remaining character whose code lies outside
        /// 65–90 and 97–127 is then written as a decimal numeric entity, so "Ab 1" becomes
        /// "Ab&amp;#32;&amp;#49;" and a carriage return becomes "&amp;#13;". If anything throws,
        /// the error is logged and the text is returned as far as it had been cleaned.
        /// </summary>
        private static string getXMLText(string pText)
        {
            try
            {
                pText = pText.Replace("\n", "").Replace("\t", "");
                char[] array = pText.ToCharArray();
                List<string> text = new List<string>();

                for (int i = 0; i < array.Length; i++)
                {
                    // The character is widened to its UTF-16 code so it can be range-tested and
                    // printed as a number. A character outside the basic multilingual plane
                    // arrives as two surrogate halves, and each half is encoded separately.
                    decimal val = array[i];
                    if (((val < 65) || (val > 127)) || ((val > 90) && (val < 97)))
                    {
                        text.Add("&#" + val.ToString() + ";");
                    }
                    else
                    {
                        text.Add(array[i].ToString());
                    }
                }

                return string.Join("", text.ToArray());
            }
            catch (Exception error)
            {
                Logging.CustomLogger.CreateLog(BelraBex.SdlCache.ActiveVenue.VenueID, Infrastructure.Common.Enums.LordaliaLogType.SystemException, "", error);
                return pText;
            }
        }

        /// <summary>
        /// Runs every enabled guest export in turn. One reservation list, loaded once, feeds the
        /// pActivateSurveyInterface, pActivateMajesticInterface, pActivateRevinateInterface and
        /// pActivateEverlyticInterface steps, while the pActivateTorqueInterface and
        /// pActivateActiveCampaignInterface steps each reload their own list with other filters.
        /// Each file-based export has its own try/catch, so a failure there is logged and the next
        /// export still runs. A failure to load reservations aborts everything after it and is
        /// reported through evUploadResult.
        /// </summary>
        public static async Task UploadSurveyFiles(bool pActivateSurveyInterface, bool pSurveyManualControl, bool pActivateMajesticInterface, bool pGuestSurvInterface, bool pActivateRevinateInterface, bool pActivateEverlyticInterface, bool pActivateTorqueInterface, bool pActivateActiveCampaignInterface)
        {
            try
            {
                if (pActivateSurveyInterface || pActivateMajesticInterface || pGuestSurvInterface || pActivateRevinateInterface || pActivateEverlyticInterface)
                {
                    // Loaded with the pActivateTorqueInterface and ActiveCampaign options off, so
                    // only unsent, active, confirmed or checked-out reservations come back. Unless
                    // pGuestSurvInterface is true, those rows are flagged SurveyUploaded during
                    // the load, before any file is sent.
                    List<Infrastructure.Common.Structs.SurveyInfo> reservs = await loadSurveyReservations(pGuestSurvInterface, false, false);
                    if (reservs != null && reservs.Count > 0)
                    {
                        // Base name shared by every export of this run: the venue ID plus the UTC
                        // time to the second. Venue 7 gives "lordalia__7__" followed by 14 digits,
                        // and each export adds its own extension.
                        string filename = "lordalia__" + BelraBex.SdlCache.ActiveVenue.VenueID.ToString() + "__" + DateTime.UtcNow.ToString("yyyyMMddHHmmss");
                        // Every branch reuses this one temporary path in the application folder.
                        // That is why each branch deletes it before writing; otherwise
                        // FileMode.Append would add to a leftover file.
                        string fileToSend = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, filename + ".tmp");

                        if (pActivateSurveyInterface)
                        {
                            try
                            {
                                // File.Delete does not throw when the file is absent, so a first
                                // run passes straight through.
                                File.Delete(fileToSend);

                                Tamir.SharpSsh.SshTransferProtocolBase sshCp = new Tamir.SharpSsh.Sftp(mGuestRevuHostname, mGuestRevuUsername, mGuestRevuPassword);
                                sshCp.OnTransferStart += new Tamir.SharpSsh.FileTransferEvent(sshCp_OnTransferStart);
                                sshCp.OnTransferProgress += new Tamir.SharpSsh.FileTransferEvent(sshCp_OnTransferProgress);
                                sshCp.OnTransferEnd += new Tamir.SharpSsh.FileTransferEvent(sshCp_OnTransferEnd);
                                // If the connection does not come up, nothing is written or sent
                                // and no error is raised for this branch.
                                sshCp.Connect(mGuestRevuPort);
                                if (sshCp.Connected)
                                {
                                    FileStream dataStream = new FileStream(fileToSend, FileMode.Append, FileAccess.Write);
                                    StreamWriter streamWriter = new StreamWriter(dataStream);

                                    foreach (Infrastructure.Common.Structs.SurveyInfo info in reservs)
                                    {
                                        // The survey address replaces the guest's email only when
                                        // all three hold: the run allows manual control, the
                                        // reservation is flagged for it, and a survey address is
                                        // configured. The RequestFlag column below is set to 1
                                        // under the same test; otherwise the guest email goes out
                                        // and the flag is 0.
                                        string dataLine = pSurveyManualControl && info.SurveyManualControl && !string.IsNullOrEmpty(BelraBex.SdlCache.Interfaces.SurveyEmailAddress) ? BelraBex.SdlCache.Interfaces.SurveyEmailAddress : info.Email; //Email
                                        dataLine += "|" + info.FirstName; //FirstName
                                        dataLine += "|" + info.LastName; //LastName
                                        // Written with two fixed decimals, so 1234.5 becomes
                                        // 1234.50; the decimal separator follows the current
                                        // culture.
                                        dataLine += "|" + info.RateTotal.ToString("0.00"); //TotalSpent
                                        dataLine += "|" + info.Visits.ToString(); //TotalVisits
                                        dataLine += "|" + info.Pax.ToString(); //PartySize
                                        dataLine += "|" + info.BusinessSource; //BusinessSource
                                        dataLine += "|" + info.ReservationType; //BusinessType
                                        dataLine += "|" + info.Arrival.ToString("yyyyMMdd"); //CheckIn
                                        dataLine += "|" + info.Departure.ToString("yyyyMMdd"); //CheckOut
                                        dataLine += "|" + info.Nationality; //Country
                                        // A birth date not later than SqlDateTime.MinValue, which
                                        // includes the DateTime default, is written as an empty
                                        // field.
                                        dataLine += "|" + ((info.BirthDate > SqlDateTime.MinValue.Value) ? info.BirthDate.ToString("yyyyMMdd") : ""); //DOB
                                        dataLine += "|" + info.Reference; //Reference
                                        dataLine += "|" + (pSurveyManualControl && info.SurveyManualControl && !string.IsNullOrEmpty(BelraBex.SdlCache.Interfaces.SurveyEmailAddress) ? "1" : "0"); //RequestFlag
                                        dataLine += "|" + info.Room; //RoomNumber
                                        dataLine += "|" + info.Title; //Title
                                        // The parts are joined with spaces and trimmed, so a
                                        // missing title gives "Ann Lee" rather than a leading
                                        // space.
                                        dataLine += "|" + (info.Title + " " + info.FirstName + " " + info.LastName).Trim(); //Name                                
                                        dataLine += "|" + info.RateName; //RateCode
                                        dataLine += "|" + info.RoomType; //RoomType
                                        dataLine += "|" + ""; //Email2
                                        dataLine += "|" + info.HomeAddress; //Address
                                        dataLine += "|" + ""; //Address2
                                        dataLine += "|" + ""; //Address3
                                        dataLine += "|" + info.HomeProvince; //Province
                                        dataLine += "|" + info.HomeCity; //City
                                        dataLine += "|" + info.HomePostalCode; //PostalCode
                                        dataLine += "|" + info.HomeCountry; //Country/Region
                                        dataLine += "|" + info.Language; //PreferredLanguage
                                        dataLine += "|" + info.ContactNum; //ContactNumber
                                        try
                                        {
                                            // First throws when no cached status has this ID. The
                                            // catch then writes an empty field, so every line
                                            // keeps the same number of columns.
                                            dataLine += "|" + BelraBex.SdlCache.ReservationStatuses.Where(s => s.ReservationStatusID == info.ReservationStatusID).First().Description; //ReservationStatus
                                        }
                                        catch
                                        {
                                            dataLine += "|";
                                        }

                                        // WriteLine already ends the line, so the extra "\n"
                                        // leaves a blank line after each record.
                                        streamWriter.WriteLine(dataLine + "\n");
                                    }

                                    // The writer must be closed before the upload so its buffered
                                    // text reaches the file.
                                    streamWriter.Close();
                                    dataStream.Close();

                                    sshCp.Put(fileToSend, filename + ".csv");

                                    // After the data file is sent, its local size is measured
                                    // before the file is deleted. The temporary file is then
                                    // rewritten as a one-line marker, "byte_size=N"
                                    // (byte_size=2048 for a 2048-byte file). That marker is sent
                                    // as the matching .done file, so it always follows its data
                                    // file.
                                    FileInfo file = new FileInfo(fileToSend);
                                    long size = file.Length;
                                    File.Delete(fileToSend);
                                    dataStream = new FileStream(fileToSend, FileMode.Append, FileAccess.Write);
                                    streamWriter = new StreamWriter(dataStream);
                                    streamWriter.WriteLine("byte_size=" + size.ToString());
                                    streamWriter.Close();
                                    dataStream.Close();
                                    sshCp.Put(fileToSend, filename + ".done");
                                    // The temporary file is removed only on this path. An
                                    // exception above leaves it behind, and the next branch's
                                    // delete clears it.
                                    File.Delete(fileToSend);

                                    sshCp.Close();
                                }
                            }
                            catch (Exception error)
                            {
                                Logging.CustomLogger.CreateLog(BelraBex.SdlCache.ActiveVenue.VenueID, Infrastructure.Common.Enums.LordaliaLogType.SystemException, "", error);
                            }
                        }

                        // Follows the same connect, write, send and marker sequence as the survey
                        // branch, but with this server's credentials, a ten-column layout and
                        // remote paths under files/.
                        if (pActivateMajesticInterface)
                        {
                            try
                            {
                                File.Delete(fileToSend);

                                Tamir.SharpSsh.SshTransferProtocolBase sshCp = new Tamir.SharpSsh.Sftp(mMajesticHostname, mMajesticUsername, mMajesticPassword);
                                sshCp.OnTransferStart += new Tamir.SharpSsh.FileTransferEvent(sshCp_OnTransferStart);
                                sshCp.OnTransferProgress += new Tamir.SharpSsh.FileTransferEvent(sshCp_OnTransferProgress);
                                sshCp.OnTransferEnd += new Tamir.SharpSsh.FileTransferEvent(sshCp_OnTransferEnd);
                                sshCp.Connect(mMajesticPort);
                                if (sshCp.Connected)
                                {
                                    FileStream dataStream = new FileStream(fileToSend, FileMode.Append, FileAccess.Write);
                                    StreamWriter streamWriter = new StreamWriter(dataStream);

                                    foreach (Infrastructure.Common.Structs.SurveyInfo info in reservs)
                                    {
                                        string dataLine = info.Title; //Title
                                        dataLine += "|" + info.FirstName; //FName
                                        dataLine += "|" + info.LastName; //LName
                                        // Dates here use month/day/year order. A birth or
                                        // anniversary date not later than SqlDateTime.MinValue is
                                        // left empty.
                                        dataLine += "|" + ((info.BirthDate > SqlDateTime.MinValue.Value) ? info.BirthDate.ToString("MM/dd/yyyy") : ""); //Birthdate
                                        dataLine += "|" + ((info.AnniversaryDate > SqlDateTime.MinValue.Value) ? info.AnniversaryDate.ToString("MM/dd/yyyy") : ""); //Anniversry
                                        dataLine += "|" + info.Mobile; //Tel1
                                        dataLine += "|" + info.WorkTel; //Tel2
                                        dataLine += "|" + info.Email; //Email
                                        dataLine += "|" + info.Arrival.ToString("MM/dd/yyyy"); //DateIn
                                        // Remarks is the only field wrapped in double quotes.
                                        dataLine += "|\"" + info.Remarks + "\""; //Field1

                                        streamWriter.WriteLine(dataLine + "\n");
                                    }

                                    streamWriter.Close();
                                    dataStream.Close();

                                    sshCp.Put(fileToSend, "files/" + filename + ".csv");

                                    FileInfo file = new FileInfo(fileToSend);
                                    long size = file.Length;
                                    File.Delete(fileToSend);
                                    dataStream = new FileStream(fileToSend, FileMode.Append, FileAccess.Write);
                                    streamWriter = new StreamWriter(dataStream);
                                    streamWriter.WriteLine("byte_size=" + size.ToString());
                                    streamWriter.Close();
                                    dataStream.Close();
                                    sshCp.Put(fileToSend, "files/" + filename + ".done");
                                    File.Delete(fileToSend);

                                    sshCp.Close();
                                }
                            }
                            catch (Exception error)
                            {
                                Logging.CustomLogger.CreateLog(BelraBex.SdlCache.ActiveVenue.VenueID, Infrastructure.Common.Enums.LordaliaLogType.SystemException, "", error);
                            }
                        }

                        // This export goes over plain FTP through UploadFile instead of SFTP. It
                        // is skipped silently when the login stored in SdlCache.Interfaces is
                        // incomplete, and no .done marker is sent to this server.
                        if (pActivateRevinateInterface)
                        {
                            try
                            {
                                if (!string.IsNullOrEmpty(BelraBex.SdlCache.Interfaces.RevinateUsername) && !string.IsNullOrEmpty(BelraBex.SdlCache.Interfaces.RevinatePassword))
                                {
                                    File.Delete(fileToSend);

                                    FileStream dataStream = new FileStream(fileToSend, FileMode.Append, FileAccess.Write);
                                    StreamWriter streamWriter = new StreamWriter(dataStream);

                                    foreach (Infrastructure.Common.Structs.SurveyInfo info in reservs)
                                    {
                                        string dataLine = info.Title;
                                        dataLine += "|" + info.FirstName;
                                        dataLine += "|" + info.LastName;
                                        dataLine += "|" + info.Email;
                                        dataLine += "|" + info.Arrival.ToString("dd/MM/yyyy");
                                        dataLine += "|" + info.Departure.ToString("dd/MM/yyyy");

                                        streamWriter.WriteLine(dataLine + "\n");
                                    }

                                    streamWriter.Close();
                                    dataStream.Close();

                                    // UploadFile reads the whole file into memory before
                                    // returning. Later branches may therefore delete and rewrite
                                    // the temporary file while this transfer is still in progress.
                                    if (File.Exists(fileToSend))
                                    {
                                        UploadFile(filename + ".csv", fileToSend, mRevinatePort, mRevinateHostname, BelraBex.SdlCache.Interfaces.RevinateUsername, BelraBex.SdlCache.Interfaces.RevinatePassword);
                                    }
                                }
                            }
                            catch (Exception error)
                            {
                                Logging.CustomLogger.CreateLog(BelraBex.SdlCache.ActiveVenue.VenueID, Infrastructure.Common.Enums.LordaliaLogType.SystemException, "", error);
                            }
                        }

                        // Hands the same list to UploadEverlytic. This call has no local
                        // try/catch, so an exception from it skips the remaining steps and is
                        // reported by the outer catch.
                        if (pActivateEverlyticInterface)
                        {
                            Everlytic.Everlytic.UploadEverlytic(BelraBex.SdlCache.Interfaces.EverlyticUserName, BelraBex.SdlCache.Interfaces.EverlyticAPIKey, reservs);
                        }
                    }
                }

                if (pActivateTorqueInterface)
                {
                    // Loaded with pActivateTorqueInterface set, so the filter becomes departures
                    // on or after the current date, and SurveyUploaded is neither checked nor set.
                    List<Infrastructure.Common.Structs.SurveyInfo> reservs = await loadSurveyReservations(pGuestSurvInterface, true, false);
                    if (reservs != null && reservs.Count > 0)
                    {
                        Everlytic.Torque.UploadTorque(BelraBex.SdlCache.ActiveVenue.VenueID, reservs);
                    }
                    else
                    {
                        // An empty result is logged as a plain entry with venue -1 rather than
                        // reported through evUploadResult.
                        Logging.CustomLogger.CreateLog(-1, Infrastructure.Common.Enums.LordaliaLogType.LogEntry, "No Reservations Found!", null, false);
                    }
                }

                if (pActivateActiveCampaignInterface)
                {
                    // Uses the same date filter as the list above, and also fills column 41 with
                    // each contact's stored ActiveCampaignID.
                    List<Infrastructure.Common.Structs.SurveyInfo> reservs = await loadSurveyReservations(pGuestSurvInterface, true, true);
                    if (reservs == null || reservs.Count <= 0)
                    {
                        Logging.CustomLogger.CreateLog(-1, Infrastructure.Common.Enums.LordaliaLogType.LogEntry, "No Reservations Found!", null, false);
                    }
                    else
                    {
                        // reservs is passed by ref, so the loop reads whatever
                        // UploadActiveCampaign leaves in the list. Only entries it marked with
                        // SaveActiveCampaignID have their ID written back.
                        if (Everlytic.ActiveCampaign.UploadActiveCampaign(BelraBex.SdlCache.ActiveVenue.VenueID, ref reservs, BelraBex.SdlCache.Interfaces.ActiveCampaignAPIKey, BelraBex.SdlCache.Interfaces.ActiveCampaignAccName))
                        {
                            foreach (Infrastructure.Common.Structs.SurveyInfo info in reservs)
                            {
                                if (info.SaveActiveCampaignID)
                                {
                                    // The new ID goes in as a bound parameter, while the numeric
                                    // contact ID taken from the query is placed in the text. Each
                                    // update opens its own database handle and runs only after the
                                    // previous one completes.
                                    string SQL = "UPDATE " + BelraBex.SdlCache.GetSharedTableName("SdContacts") + " SET ActiveCampaignID=@ActiveCampaignID WHERE ContactID=" + info.ContactID.ToString() + ";";
                                    using (DatabaseHandlers.DatabaseInterface.IDatabase DB = DatabaseHandlers.DatabaseHandler.GetDatabaseHandler())
                                    {
                                        DB.CreateCommand(SQL);
                                        DB.AddParameter("@ActiveCampaignID", System.Data.DbType.String, info.ActiveCampaignID, ParameterDirection.Input);
                                        await DB.ExecuteNonQuery();
                                    }
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception error)
            {
                // Reached mainly when loadSurveyReservations throws. Listeners then receive the
                // wrapper's message, "Could not load reservation info".
                Logging.CustomLogger.CreateLog(BelraBex.SdlCache.ActiveVenue.VenueID, Infrastructure.Common.Enums.LordaliaLogType.SystemException, "", error);
                sendResult(false, error.Message);
            }
        }

        /// <summary>
        /// Pulls this venue's survey result files from the survey SFTP server into a local Surveys
        /// folder, then removes from the server those that now exist locally. It does nothing
        /// unless pActivateSurveyInterface is set, and nothing further if the connection does not
        /// come up.
        /// </summary>
        public static void DownloadIntelliMetrixxSurveyFiles(int pVenueID, bool pActivateSurveyInterface)
        {
            if (!pActivateSurveyInterface)
            {
                return;
            }

            try
            {
                Tamir.SharpSsh.Sftp sshCp = new Tamir.SharpSsh.Sftp(mGuestRevuHostname, mGuestRevuUsername, mGuestRevuPassword);
                sshCp.OnTransferStart += new Tamir.SharpSsh.FileTransferEvent(sshCp_OnTransferStart);
                sshCp.OnTransferProgress += new Tamir.SharpSsh.FileTransferEvent(sshCp_OnTransferProgress);
                sshCp.OnTransferEnd += new Tamir.SharpSsh.FileTransferEvent(sshCp_OnTransferEnd);
                sshCp.Connect(mGuestRevuPort);
                if (sshCp.Connected)
                {
                    if (!Directory.Exists(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Surveys")))
                    {
                        Directory.CreateDirectory(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Surveys"));
                    }

                    List<string> list = new List<string>();
                    // The remote pattern narrows the listing to names such as 12_x.csv for venue
                    // 12 in ../ss_download. The name test below is still applied to each entry,
                    // dropping . and .. and anything without the venue prefix and .csv suffix.
                    string[] filelist = sshCp.GetFileList("../ss_download/" + pVenueID.ToString() + "_*.csv");
                    foreach (string file in filelist)
                    {
                        if (file != "." && file != ".." && file.StartsWith(pVenueID.ToString() + "_") && file.EndsWith(".csv"))
                        {
                            // Every matching name joins the list, including files not fetched this
                            // time. deleteFiles may therefore remove any of them from the server
                            // once a local copy exists.
                            list.Add(file);

                            // A local file with the same name but a .done suffix stops the
                            // download. Without one, any earlier local copy is deleted first and
                            // the file is fetched fresh.
                            if (!File.Exists(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Surveys", file.Replace(".csv", ".done"))))
                            {
                                if (File.Exists(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Surveys", file)))
                                {
                                    File.Delete(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Surveys", file));
                                }

                                // If this transfer ends short, sshCp_OnTransferEnd deletes the
                                // partial local file. That in turn keeps deleteFiles from removing
                                // the remote copy.
                                sshCp.Get("../ss_download/" + file.ToString(), Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Surveys", file));
                            }
                        }
                    }
                    sshCp.Close();

                    // Deletion runs over a separate session, opened after this one is closed.
                    deleteFiles(list, pVenueID);
                }
            }
            catch (Exception error)
            {
                Logging.CustomLogger.CreateLog(BelraBex.SdlCache.ActiveVenue.VenueID, Infrastructure.Common.Enums.LordaliaLogType.SystemException, "", error);
                sendResult(false, error.Message);
            }
        }

        private static string SurveyWhere(bool pActivateTorqueInterface)
        {
            //only non conference reservations
            string retVal = " WHERE SdReservations.IsConference = " + DatabaseHandlers.DatabaseHandler.SQLBoolean(false) + " AND SdReservations.NoShow = " + DatabaseHandlers.DatabaseHandler.SQLBoolean(false) + " AND SdReservations.IsConfRoom = " + DatabaseHandlers.DatabaseHandler.SQLBoolean(false) + " AND SdReservations.VenueID = " + BelraBex.SdlCache.ActiveVenue.VenueID.ToString();
            if (pActivateTorqueInterface)
            {
                retVal += " AND SdReservations.DateDepart>=@CurrentDate";
            }
            else
            {
                //only active reservations upload survey
                //only confirmed or checked out reservations 
                retVal += " AND SdReservations.IsActive=" + DatabaseHandlers.DatabaseHandler.SQLBoolean(true) + " AND SdReservations.SurveyUploaded=" + DatabaseHandlers.DatabaseHandler.SQLBoolean(false) + " AND SdReservations.ProductID NOT IN (SELECT SdlProducts.ProductID FROM SdlProducts WITH (NOLOCK) WHERE SdlProducts.ExcludeFromSurveys=" + DatabaseHandlers.DatabaseHandler.SQLBoolean(true) + ") AND (SdReservations.ReservationStatusID=" + ((int)Infrastructure.Common.Enums.ReservationStatus.Confirmed).ToString() + " OR SdReservations.ReservationStatusID=" + ((int)Infrastructure.Common.Enums.ReservationStatus.CheckedOut).ToString() + ")";
            }

            return retVal;
        }

        /// <summary>
        /// Runs one large SELECT over SdReservations, one row per reservation, and maps each row
        /// into a SurveyInfo by column position, so the select list and the ordinals below must
        /// change together. When neither pGuestSurvInterface nor pActivateTorqueInterface is set,
        /// the rows read are then flagged SurveyUploaded; two such calls in a row return each
        /// reservation only once. Any failure is rethrown wrapped, unlike the rest of the class,
        /// which logs and swallows.
        /// </summary>
        private static async Task<List<Infrastructure.Common.Structs.SurveyInfo>> loadSurveyReservations(bool pGuestSurvInterface, bool pActivateTorqueInterface, bool pActiveCampaign)
        {
            List<Infrastructure.Common.Structs.SurveyInfo> resers = new List<Infrastructure.Common.Structs.SurveyInfo>();

            try
            {
                string sharedContacts = BelraBex.SdlCache.GetSharedTableName("SdContacts");
                string sharedAccounts = BelraBex.SdlCache.GetSharedTableName("SdAccounts");

                // Column 0 is the party size, and column 1 counts this contact's links to active,
                // shown reservations. Most other columns are subqueries on the shared contacts
                // table, where TOP 1 makes each yield at most one value. The last column is NULL
                // unless pActiveCampaign is set.
                string SQL = "SELECT (SdReservations.Adults + SdReservations.Child1 + SdReservations.Child2 + SdReservations.Child3),(SELECT COUNT(*) FROM SxReservationContacts WITH (NOLOCK) WHERE SxReservationContacts.ContactID=SdReservations.ContactID AND SxReservationContacts.ReservationID IN (SELECT R.ReservationID FROM SdReservations R WHERE R.IsActive=" + DatabaseHandlers.DatabaseHandler.SQLBoolean(true) + " AND R.NoShow=" + DatabaseHandlers.DatabaseHandler.SQLBoolean(false) + ")),"
                            + "SdReservations.DateArrival,SdReservations.DateDepart,"
                            + "(SELECT TOP 1 Birthdate FROM " + sharedContacts + " WITH (NOLOCK) WHERE " + sharedContacts + ".ContactID=SdReservations.ContactID),"
                            + "(SELECT TOP 1 EmailAddress FROM " + sharedContacts + " WITH (NOLOCK) WHERE " + sharedContacts + ".ContactID=SdReservations.ContactID),"
                            + "(SELECT TOP 1 Firstname FROM " + sharedContacts + " WITH (NOLOCK) WHERE " + sharedContacts + ".ContactID=SdReservations.ContactID),"
                            + "(SELECT TOP 1 Lastname FROM " + sharedContacts + " WITH (NOLOCK) WHERE " + sharedContacts + ".ContactID=SdReservations.ContactID),SdReservations.RateTotal,SdReservations.ReferalID,"
                            + "(SELECT TOP 1 CountryID FROM " + sharedContacts + " WITH (NOLOCK) WHERE " + sharedContacts + ".ContactID=SdReservations.ContactID),SdReservations.ReservationTypeID,SdReservations.Remarks,"
                            + "(SELECT TOP 1 AnniversaryDate FROM " + sharedContacts + " WITH (NOLOCK) WHERE " + sharedContacts + ".ContactID=SdReservations.ContactID),"
                            + "(SELECT TOP 1 TitleID FROM " + sharedContacts + " WITH (NOLOCK) WHERE " + sharedContacts + ".ContactID=SdReservations.ContactID),"
                            + "(SELECT TOP 1 TelNumberCell FROM " + sharedContacts + " WITH (NOLOCK) WHERE " + sharedContacts + ".ContactID=SdReservations.ContactID),"
                            + "(SELECT TOP 1 TelNumberWork FROM " + sharedContacts + " WITH (NOLOCK) WHERE " + sharedContacts + ".ContactID=SdReservations.ContactID),SdReservations.VenueID,SdReservations.ContactID,SdReservations.ReservationID,SdReservations.SurveyManualControl,"
                            + "(SELECT TOP 1 IDNo FROM " + sharedContacts + " WITH (NOLOCK) WHERE " + sharedContacts + ".ContactID=SdReservations.ContactID),"
                            + "(SELECT Name FROM " + sharedAccounts + " WITH (NOLOCK) WHERE " + sharedAccounts + ".AccountID=SdReservations.Other_AccountID),"
                            + "(SELECT SdlProducts.Name FROM SdlProducts WITH (NOLOCK) WHERE SdlProducts.ProductID=SdReservations.ProductID),"
                            + "(SELECT SdlRateNames.Name FROM SdlRateNames WITH (NOLOCK) WHERE SdlRateNames.RateNameID=SdReservations.RateNameID),"
                            + "(SELECT SdlProductTypes.Name FROM SdlProductTypes WITH (NOLOCK) WHERE SdlProductTypes.ProductTypeID=(SELECT SdlProducts.ProductTypeID FROM SdlProducts WITH (NOLOCK) WHERE SdlProducts.ProductID=SdReservations.ProductID)),"
                            + "(SELECT TOP 1 AddressHomeAddress FROM " + sharedContacts + " WITH (NOLOCK) WHERE " + sharedContacts + ".ContactID=SdReservations.ContactID),"
                            + "(SELECT TOP 1 AddressHomeProv FROM " + sharedContacts + " WITH (NOLOCK) WHERE " + sharedContacts + ".ContactID=SdReservations.ContactID),"
                            + "(SELECT TOP 1 AddressHomeCity FROM " + sharedContacts + " WITH (NOLOCK) WHERE " + sharedContacts + ".ContactID=SdReservations.ContactID),"
                            + "(SELECT TOP 1 AddressHomeCode FROM " + sharedContacts + " WITH (NOLOCK) WHERE " + sharedContacts + ".ContactID=SdReservations.ContactID),"
                            + "(SELECT " + BelraBex.SdlCache.GetSharedTableName("SlCountries") + ".Name FROM " + BelraBex.SdlCache.GetSharedTableName("SlCountries") + " WITH (NOLOCK) WHERE " + BelraBex.SdlCache.GetSharedTableName("SlCountries") + ".CountryID=(SELECT TOP 1 AddressHomeCntryID FROM " + sharedContacts + " WITH (NOLOCK) WHERE " + sharedContacts + ".ContactID=SdReservations.ContactID)),"
                            + "(SELECT " + BelraBex.SdlCache.GetSharedTableName("SdlLanguages") + ".Name FROM " + BelraBex.SdlCache.GetSharedTableName("SdlLanguages") + " WITH (NOLOCK) WHERE " + BelraBex.SdlCache.GetSharedTableName("SdlLanguages") + ".LanguageID=(SELECT TOP 1 LanguageID FROM " + sharedContacts + " WITH (NOLOCK) WHERE " + sharedContacts + ".ContactID=SdReservations.ContactID)),"
                            + "(SELECT TOP 1 TelNumberCell FROM " + sharedContacts + " WITH (NOLOCK) WHERE " + sharedContacts + ".ContactID=SdReservations.ContactID),"
                            + "(SELECT TOP 1 TelNumberHome FROM " + sharedContacts + " WITH (NOLOCK) WHERE " + sharedContacts + ".ContactID=SdReservations.ContactID),"
                            + "SdReservations.ReservationStatusID,(SELECT SdlReservationStatuses.Description FROM SdlReservationStatuses WITH (NOLOCK) WHERE SdlReservationStatuses.ReservationStatusID=SdReservations.ReservationStatusID),SdReservations.Adults,(SdReservations.Child1 + SdReservations.Child2 + SdReservations.Child3),(SELECT TOP 1 isnull(Firstname, '') + ' ' + isnull(Lastname,'')  FROM " + sharedContacts + " WITH (NOLOCK) WHERE " + sharedContacts + ".ContactID=SdReservations.Account_ContactID),"
                            + "(SELECT SdlReservationReasons.Description FROM SdlReservationReasons WITH (NOLOCK) WHERE SdlReservationReasons.ReservationReasonID = SdReservations.ReservationReasonID),"
                            + "(SELECT TOP 1 StatusComment FROM " + sharedContacts + " WITH (NOLOCK) WHERE " + sharedContacts + ".ContactID=SdReservations.ContactID)" + (!pActiveCampaign ? ",NULL" : ",(SELECT TOP 1 ActiveCampaignID FROM " + sharedContacts + " WITH (NOLOCK) WHERE " + sharedContacts + ".ContactID=SdReservations.ContactID)")
                            + " FROM SdReservations WITH (NOLOCK)" + SurveyWhere(pActivateTorqueInterface);

                using (DatabaseHandlers.DatabaseInterface.IDatabase DB = DatabaseHandlers.DatabaseHandler.GetDatabaseHandler())
                {
                    DB.CreateCommand(SQL);
                    // @CurrentDate is bound on every call, even when SurveyWhere did not put it in
                    // the clause.
                    DB.AddParameter("@CurrentDate", System.Data.DbType.DateTime, Infrastructure.Common.Utilities.Methods.GetCurrentDate(), ParameterDirection.Input);
                    using (System.Data.Common.DbDataReader SQLdta = await DB.ExecuteReader(true))
                    {
                        if (SQLdta.HasRows)
                        {
                            while (await SQLdta.ReadAsync())
                            {
                                resers.Add(new Infrastructure.Common.Structs.SurveyInfo
                                {
                                    Pax = !(await SQLdta.IsDBNullAsync(0)) ? Convert.ToInt16(SQLdta[0]) : 1,
                                    Visits = !(await SQLdta.IsDBNullAsync(1)) ? Convert.ToInt16(SQLdta[1]) : 1,
                                    Arrival = await DB.SQLGetDateTime(SQLdta, 2),
                                    Departure = await DB.SQLGetDateTime(SQLdta, 3),
                                    BirthDate = await DB.SQLGetDateTime(SQLdta, 4),
                                    Email = (await DB.SQLGetString(SQLdta, 5)).Replace("..", "."),
                                    FirstName = await DB.SQLGetString(SQLdta, 6),
                                    LastName = await DB.SQLGetString(SQLdta, 7),
                                    RateTotal = await DB.SQLGetDecimal(SQLdta, 8),
                                    BusinessSource = BelraBex.SdlReferal.GetName(await DB.SQLGetId(SQLdta, 9)),
                                    Nationality = BelraBex.SdlCountry.GetCountryString(await DB.SQLGetId(SQLdta, 10)),
                                    ReservationType = BelraBex.SdlReservationType.GetName(await DB.SQLGetId(SQLdta, 11)),
                                    Remarks = await DB.SQLGetString(SQLdta, 12),
                                    AnniversaryDate = await DB.SQLGetDateTime(SQLdta, 13),
                                    Title = BelraBex.SdlLookupList.Search(await DB.SQLGetId(SQLdta, 14), BelraBex.SdlCache.LuLookupTitles.List),
                                    Mobile = await DB.SQLGetString(SQLdta, 15),
                                    WorkTel = await DB.SQLGetString(SQLdta, 16),
                                    Reference = (await DB.SQLGetId(SQLdta, 17)).ToString() + "__" + (await DB.SQLGetId(SQLdta, 18)).ToString() + "__" + (await DB.SQLGetId(SQLdta, 19)).ToString(),
                                    ContactID = await DB.SQLGetId(SQLdta, 18),
                                    ReservationID = await DB.SQLGetId(SQLdta, 19),
                                    SurveyManualControl = !(await SQLdta.IsDBNullAsync(20)) && SQLdta.GetBoolean(20),
                                    IDNo = await DB.SQLGetString(SQLdta, 21),
                                    BookedBy = await DB.SQLGetString(SQLdta, 22),
                                    Room = await DB.SQLGetString(SQLdta, 23),
                                    RateName = await DB.SQLGetString(SQLdta, 24),
                                    RoomType = await DB.SQLGetString(SQLdta, 25),
                                    HomeAddress = await DB.SQLGetString(SQLdta, 26),
                                    HomeProvince = await DB.SQLGetString(SQLdta, 27),
                                    HomeCity = await DB.SQLGetString(SQLdta, 28),
                                    HomePostalCode = await DB.SQLGetString(SQLdta, 29),
                                    HomeCountry = await DB.SQLGetString(SQLdta, 30),
                                    Language = await DB.SQLGetString(SQLdta, 31),
                                    ContactNum = !(await SQLdta.IsDBNullAsync(32)) ? SQLdta.GetString(32) : (!(await SQLdta.IsDBNullAsync(33)) ? SQLdta.GetString(33) : string.Empty),
                                    ReservationStatusID = await DB.SQLGetId(SQLdta, 34),
                                    ReservationStatus = await DB.SQLGetString(SQLdta, 35),
                                    Adults = !(await SQLdta.IsDBNullAsync(36)) ? Convert.ToInt16(SQLdta[36]) : 0,
                                    Children = !(await SQLdta.IsDBNullAsync(37)) ? Convert.ToInt16(SQLdta[37]) : 0,
                                    BookedByContact = await DB.SQLGetString(SQLdta, 38),
                                    ReservationReason = await DB.SQLGetString(SQLdta, 39),
                                    ContactRequests = await DB.SQLGetString(SQLdta, 40),
                                    ActiveCampaignID = await DB.SQLGetString(SQLdta, 41),
                                    SaveActiveCampaignID = false
                                });
                            }
                        }
                    }
                }

                // Rows are flagged only when the list is non-empty. The update reapplies the
                // non-pActivateTorqueInterface filter and limits it to the IDs just read, so a
                // reservation that stopped qualifying in between stays unflagged.
                if (!pGuestSurvInterface && !pActivateTorqueInterface && (resers != null) && (resers.Count > 0))
                {
                    SQL = "UPDATE SdReservations SET SurveyUploaded=" + DatabaseHandlers.DatabaseHandler.SQLBoolean(true) + SurveyWhere(pActivateTorqueInterface: false) + " AND SdReservations.ReservationID IN (" + string.Join(",", resers.Select(r => r.ReservationID.ToString())) + ")";
                    using (DatabaseHandlers.DatabaseInterface.IDatabase DB = DatabaseHandlers.DatabaseHandler.GetDatabaseHandler())
                    {
                        DB.CreateCommand(SQL);
                        DB.SetCommandTimeout(0);
                        await DB.ExecuteNonQuery();
                    }
                }
            }
            catch (Exception error)
            {
                throw new Exception("Could not load reservation info", error);
            }

            return resers;
        }

        /// <summary>
        /// Removes each listed CSV and its matching .done file from the remote ../ss_download
        /// folder, but only for names that pass the venue and extension test and already exist in
        /// the local Surveys folder. It opens its own session and SFTP channel with the survey
        /// server's credentials. An empty list returns before any connection is made, and any
        /// failure is logged and stops the remaining deletions.
        /// </summary>
        private static void deleteFiles(List<string> pFiles, int pVenueID)
        {
            try
            {
                if (pFiles.Count <= 0)
                {
                    return;
                }

                Tamir.SharpSsh.jsch.Session session = new Tamir.SharpSsh.jsch.JSch().getSession(mGuestRevuUsername, mGuestRevuHostname, mGuestRevuPort);
                Tamir.SharpSsh.jsch.UserInfo userInfo = new UInfo(mGuestRevuPassword);
                session.setUserInfo(userInfo);
                session.connect();

                Tamir.SharpSsh.jsch.ChannelSftp channel = (Tamir.SharpSsh.jsch.ChannelSftp)session.openChannel("sftp");
                channel.connect();

                foreach (string file in pFiles)
                {
                    if (file != "." && file != ".." && file.StartsWith(pVenueID.ToString() + "_") && file.EndsWith(".csv") && File.Exists(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Surveys", file)))
                    {
                        channel.rm("../ss_download/" + file.ToString());
                        // The .done name comes from replacing .csv, so removing "12_a.csv" also
                        // removes "12_a.done".
                        channel.rm("../ss_download/" + file.Replace(".csv", ".done").ToString());
                    }
                }

                channel.disconnect();
                session.disconnect();
            }
            catch (Exception error)
            {
                Logging.CustomLogger.CreateLog(BelraBex.SdlCache.ActiveVenue.VenueID, Infrastructure.Common.Enums.LordaliaLogType.SystemException, "", error);
            }
        }

        /// <summary>
        /// Transfer start and progress are subscribed on every SFTP client but take no action.
        /// </summary>
        private static void sshCp_OnTransferStart(string src, string dst, int transferredBytes, int totalBytes, string message)
        {
        }

        private static void sshCp_OnTransferProgress(string src, string dst, int transferredBytes, int totalBytes, string message)
        {
        }

        /// <summary>
        /// Runs when any SFTP put or get finishes, so one export can raise several results. A full
        /// byte count reports success and a short one reports failure. For a short download from
        /// ss_download, the incomplete local file is also deleted, so it is neither kept nor used
        /// to remove the server copy.
        /// </summary>
        private static void sshCp_OnTransferEnd(string src, string dst, int transferredBytes, int totalBytes, string message)
        {
            try
            {
                if (transferredBytes == totalBytes)
                {
                    sendResult(true);
                }
                else
                {
                    if (src.Contains("ss_download") && File.Exists(dst))
                    {
                        File.Delete(dst);
                    }
                    sendResult(false);
                }
            }
            catch (Exception error)
            {
                Logging.CustomLogger.CreateLog(BelraBex.SdlCache.ActiveVenue.VenueID, Infrastructure.Common.Enums.LordaliaLogType.SystemException, "", error);
            }
        }

        private static void sendResult(bool pResult)
        {
            sendResult(pResult, "");
        }

        /// <summary>
        /// Raises evUploadResult with a fixed success text, or with a failure text that ends in
        /// pError, for example "Could not transfer file - timeout". With no subscriber nothing
        /// happens. An exception thrown by a subscriber is logged here instead of reaching the
        /// transfer code.
        /// </summary>
        private static void sendResult(bool pResult, string pError)
        {
            try
            {
                if (evUploadResult != null)
                {
                    if (pResult)
                    {
                        evUploadResult("File transferred successfully !");
                    }
                    else
                    {
                        evUploadResult(string.Format("Could not transfer file - {0}", pError));
                    }
                }
            }
            catch (Exception error)
            {
                Logging.CustomLogger.CreateLog(BelraBex.SdlCache.ActiveVenue.VenueID, Infrastructure.Common.Enums.LordaliaLogType.SystemException, "", error);
            }
        }
    }
}
