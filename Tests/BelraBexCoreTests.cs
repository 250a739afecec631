/*
 * Tests the property server's business logic against its database. Each test seeds tables with
 * Run, then reads the result either through the server's HTTP routes (Get, Post, Call) or by
 * calling the server's classes directly. xUnit builds a new instance for every test, so the
 * constructor's Forget and Dispose's DropVenues wrap each test. AddVenue replaces the only
 * SdVenues row and clears the cached venue, so the next read reloads it. Backup tests point
 * DBBackups.BackupFolder at a fresh temporary folder, script tests write .sql files under the
 * build output's Database/Scripts folder and delete them in finally, and the e-mail test runs a
 * local SMTP process from StartSmtpServer.
 */
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using Infrastructure.Common.Enums;
using Infrastructure.Common.Structs;

namespace Tests
{
    /// <summary>
    /// The core of the business logic through the property server: the venue, users and rights,
    /// the activity log, lookups, backups, database scripts and e-mail.
    /// </summary>
    public class BelraBexCoreTests : ServerTests<DatabaseTests.PropertyServer>, IDisposable
    {
        public BelraBexCoreTests(DatabaseTests.PropertyServer pFactory) : base(pFactory)
        {
            // Runs before every test method, because xUnit creates a fresh instance of the class
            // for each one.
            Forget();
        }

        public void Dispose()
        {
            // xUnit calls Dispose after each test method, so DropVenues runs once per test.
            DropVenues();
        }

        /// <summary>
        /// Seeds the venue table with exactly one venue of 12 rooms; the support columns take
        /// whatever is passed, including an empty string or null.
        /// </summary>
        private static async Task AddVenue(int pVenueID, string pName, string pSupportType, string pVenueSupport)
        {
            // The DELETE comes first so that GetVenueID and LoadAllVenues see only this row and no
            // venue left by an earlier test.
            await Run("DELETE FROM SdVenues; INSERT INTO SdVenues (VenueID, Name, NumberOfRooms, SupportType, VenueSupport) VALUES (@VenueID, @Name, 12, @SupportType, @VenueSupport)", pVenueID, pName, pSupportType, pVenueSupport);
            // Without this, the venue cached by an earlier test would still answer instead of the
            // row just written.
            SdlCache.ActiveVenue = null;
        }

        [Fact]
        public async Task TheVenueIsLoadedFromItsRowAndSavedBack()
        {
            await AddVenue(7, "Hill Lodge", "", null);
            // GetVenueID answers the ID of the only row, 7.
            Assert.Equal(7, await Get<int>("GetVenueID"));
            SdlVenueInfoModel venue = await Get<SdlVenueInfoModel>("GetActiveVenueBase");
            Assert.Equal("Hill Lodge", venue.Name);
            Assert.Equal(12, venue.NumberOfRooms);

            // Loads through the cache and saves the edited copy. The checks below show that the
            // table (still one row, renamed, 14 rooms) and SdlCache.ActiveVenue both carry the new
            // values.
            venue = await VenueInfo.LoadFromCache();
            venue.Name = "Hill Lodge and Spa";
            venue.NumberOfRooms = 14;
            await SdlVenueInfo.Save(venue);
            List<SdlVenueInfoModel> venues = await Get<List<SdlVenueInfoModel>>("LoadAllVenues");
            Assert.Equal("Hill Lodge and Spa", Assert.Single(venues).Name);
            Assert.Equal(14, venues[0].NumberOfRooms);
            Assert.Equal("Hill Lodge and Spa", SdlCache.ActiveVenue.Name);
        }

        [Fact]
        public async Task TheSupportAgreementRefusesAnExpiredOrMissingAgreementAndNoBackupIsMade()
        {
            // A folder of its own per run, so backups written by other tests cannot show up in
            // GetBackups.
            string folder = Path.Combine(Path.GetTempPath(), "backups-" + Guid.NewGuid().ToString("N"));
            DBBackups.BackupFolder = folder;
            // Support type Standard with an end date of 2020-01-31, which is already past. The
            // check answers false and returns that date as its message.
            await AddVenue(3, "Bay Inn", "Standard", "2020-01-31");
            ResponseStruct answer = await Get<ResponseStruct>("CheckSupportAgreement");
            Assert.False(answer.Result);
            Assert.Equal("2020-01-31", answer.MessageText);

            // With the agreement refused, this backup call leaves no file for venue 3.
            LordaliaSupport.BackupDatabase(false, 3);
            Assert.Empty(3.GetBackups());

            // An empty support type and an empty end date are refused as well.
            await AddVenue(3, "Bay Inn", "", "");
            Assert.False((await Get<ResponseStruct>("CheckSupportAgreement")).Result);
        }

        [Fact]
        public async Task ABackupIsListedAndRestored()
        {
            DBBackups.BackupFolder = Path.Combine(Path.GetTempPath(), "backups-" + Guid.NewGuid().ToString("N"));
            await AddVenue(4, "River Camp", "", null);
            // Messages[1] of the answer is the backup's file name, which the listing for venue 4
            // must match. Venue 5 has no backups.
            MessagesResponseStruct backup = await Get<MessagesResponseStruct>("DataBaseBackUp2?pVenueID=4&pIsSymDSClient=false");
            Assert.True(backup.Result);
            Assert.Equal(backup.Messages[1], Assert.Single(4.GetBackups()).Name);
            Assert.Empty(5.GetBackups());

            // Changes the row after the backup, so the restore can be seen bringing back "River
            // Camp".
            await Run("UPDATE SdVenues SET Name = 'Changed'");
            MessagesResponseStruct restore = await Get<MessagesResponseStruct>("RestoreDatabase?pFile=" + backup.Messages[1] + "&pFromInternet=false");
            Assert.True(restore.Result);
            Assert.Equal("River Camp", (await Get<SdlVenueInfoModel>("GetActiveVenueBase")).Name);

            // A file name with no backup behind it makes the restore answer false.
            restore = await Get<MessagesResponseStruct>("RestoreDatabase?pFile=none.bak&pFromInternet=false");
            Assert.False(restore.Result);
            Directory.Delete(DBBackups.BackupFolder, true);
        }

        [Fact]
        public async Task UsersAreNamedAndTheirRightsChecked()
        {
            // User 22 has neither a first nor a last name, so its display name falls back to the
            // username "bob".
            await Run("DELETE FROM SdUsers; INSERT INTO SdUsers (UserID, FirstName, LastName, Username) VALUES (21, 'Ann', 'Lee', 'ann'), (22, NULL, NULL, 'bob')");
            // Only user 21 holds right 113, so user 22 is refused.
            await Run("DELETE FROM SxUserAppSecurity; INSERT INTO SxUserAppSecurity (UserID, AppSecurityID) VALUES (21, 113)");
            Assert.Equal("Ann Lee", await Call("getFirstandLastNameFromCache?pUserID=21"));
            Assert.Equal("bob", SdlUser.UserDisplayName(22));
            Assert.Equal("ann", SdlUser.GetUserFromUserID(21).Name);
            // An unknown user ID gives null rather than an exception.
            Assert.Null(SdlUser.GetUserFromUserID(23));
            Assert.True(await SdhUserSecurity.UserMayExecute(21, 113));
            Assert.False(await SdhUserSecurity.UserMayExecute(22, 113));
        }

        [Fact]
        public async Task ActivitiesAreLoggedAndFilteredByCategoryUserAndReservation()
        {
            await Run("DELETE FROM SdActivityLog");
            // One activity goes through the route, with the category passed as its int value, and
            // two go through the class. That gives reservation links 40 and 41 by user 21, and
            // stock link 5 by user 22.
            Assert.True(await Get<bool>("AddActivity?pDescription=Checked+in&pCategory=" + (int)ActivityCategory.Reservation + "&pLinkID=40&pActiveUserID=21"));
            await SdlActivityLog.AddActivity("Stock counted", ActivityCategory.Stock, 5, 22);
            await SdlActivityLog.AddActivity("Moved", ActivityCategory.Reservation, 41, 21);

            DateTime today = DateTime.Today;
            // With -1 in the link, category and user positions, and a range from yesterday to
            // tomorrow, all three of today's rows come back.
            List<ActivityDetails> all = await GarletorActivityLog.GetActivities(today.AddDays(-1), today.AddDays(1), -1, "", true, -1, -1, -1, false);
            Assert.Equal(3, all.Count);
            // Link 40 alone picks the entry written through the route.
            ActivityDetails entry = Assert.Single(await GarletorActivityLog.GetActivities(today, today, 40, "", true, -1, -1, -1, false));
            Assert.Equal("Checked in", entry.Description);
            Assert.Equal(21, entry.UserID);
            // The seventh argument, user 21, leaves the two reservation entries.
            Assert.Equal(2, (await GarletorActivityLog.GetActivities(today, today, -1, "", false, -1, 21, -1, false)).Count);
            Assert.Equal("Stock counted", Assert.Single(await GarletorActivityLog.GetActivities(today, today, -1, "", false, (int)ActivityCategory.Stock, -1, -1, false)).Description);
            // A range that starts tomorrow holds none of today's entries.
            Assert.Empty(await GarletorActivityLog.GetActivities(today.AddDays(1), today.AddDays(2), -1, "", true, -1, -1, -1, false));
        }

        [Fact]
        public async Task LookupsAndListsAnswerTheirRows()
        {
            // Title 3 is missing, and Search answers an empty string for it.
            await Run("DELETE FROM SdlTitles; INSERT INTO SdlTitles (TitleID, Name) VALUES (1, 'Mr'), (2, 'Dr')");
            // Only the FACP row should be returned for that lookup code; the OTHR row checks that
            // the code filters.
            await Run("DELETE FROM SdlLookups; INSERT INTO SdlLookups (LookupCode, ID, Name, Description) VALUES ('FACP', 1, 'Bar', 'Main bar'), ('OTHR', 1, 'x', 'y')");
            Assert.Equal("Dr", SdlLookupList.Search(2, SdlCache.LuLookupTitles.List));
            Assert.Equal("", SdlLookupList.Search(3, SdlCache.LuLookupTitles.List));
            Assert.Equal("Main bar", Assert.Single(Lookup.GetAllLookups("FACP", new SQLCommandList()).Items).Description);

            await Run("DELETE FROM SdContacts; INSERT INTO SdContacts (ContactID, FirstName, LastName, Birthdate, AnniversaryDate) VALUES (5, 'Ann', 'Lee', '1990-03-15', '2010-12-30'), (6, 'Bob', 'Ray', '1985-04-02', NULL)");
            // March 2026 holds only Ann's birthday (15 March); it comes back dated in 2026, not
            // 1990. Bob's birthday is 2 April.
            BirthdaysStruct birthday = Assert.Single(await Get<List<BirthdaysStruct>>("GetBirthdays?pStartDate=2026-03-01&pEndDate=2026-03-31"));
            Assert.Equal(new DateTime(2026, 3, 15), birthday.Date);
            // This range crosses the year end: 30 December 2026 lies inside it, so contact 5 is
            // found although the range ends in January 2027. Bob's anniversary is NULL.
            Assert.Equal(5, Assert.Single(await Get<List<AnniversariesStruct>>("GetAnniversaries?pStartDate=2026-12-20&pEndDate=2027-01-10")).ContactID);

            // Saving a new referral answers the model with its assigned ReferalID.
            SdlReferalModel referal = await Post<SdlReferalModel>("SaveReferal", new SdlReferalModel { Name = "Walk-in" });
            Assert.Equal("Walk-in", SdlReferal.GetName(referal.ReferalID));
            SdlReservationTypeModel resType = await Post<SdlReservationTypeModel>("SaveReservationType", new SdlReservationTypeModel { Code = "FIT", Name = "Free traveller", IsActive = true });
            resType.Name = "Independent traveller";
            // Saving the model again with its ID keeps that ID, so the second save updates the row
            // instead of adding one; the name read after it is the new one.
            Assert.Equal(resType.ReservationTypeID, (await Post<SdlReservationTypeModel>("SaveReservationType", resType)).ReservationTypeID);
            Assert.Equal("Independent traveller", SdlReservationType.GetName(resType.ReservationTypeID));
        }

        [Fact]
        public async Task ANoteIsSavedForItsUserByTheOneWhoWroteIt()
        {
            await Run("DELETE FROM SdNotes");
            using HttpClient client = mFactory.CreateClient();
            string note = JsonConvert.SerializeObject(new SdlNoteModel { Description = "Call the guest", UserID = 21, DueDate = new DateTime(2026, 6, 1) });
            // The note is for user 21, but the query string names user 22 as the active user. The
            // saved row below keeps 21 as UserID and 22 as UserCreatedID.
            HttpResponseMessage answer = await client.PostAsync(WEBAPI.Program.PathBase + "/SaveNote?pActiveUserID=22", new StringContent(note, System.Text.Encoding.UTF8, "application/json"));
            Assert.True(JsonConvert.DeserializeObject<bool>(await answer.Content.ReadAsStringAsync()));
            // Type OWN with the minimum date lists user 21's notes; only the one just saved is
            // there.
            EmployeeTaskNotes saved = Assert.Single(await Get<List<EmployeeTaskNotes>>("GetAllEmployeeTaskNotes?pUserID=21&pTypeID=OWN&pDate=0001-01-01"));
            Assert.Equal(("Call the guest", 21, 22, new DateTime(2026, 6, 1)), (saved.Description, saved.UserID, saved.UserCreatedID, saved.DueDate));
        }

        [Fact]
        public async Task ReservationsOnAProductAreCountedInThePeriod()
        {
            await Run("DELETE FROM SdReservations");
            // All May 2026: reservation 1 on product 9 from the 1st to the 4th, 2 on product 9
            // from the 4th to the 6th, 3 on product 9 from the 2nd to the 3rd and cancelled, 4 on
            // product 8 from the 2nd to the 5th.
            foreach ((int id, int product, int arrival, int departure, bool cancelled) in new[] { (1, 9, 1, 4, false), (2, 9, 4, 6, false), (3, 9, 2, 3, true), (4, 8, 2, 5, false) })
            {
                await Run("INSERT INTO SdReservations (ReservationID, ProductID, DateArrival, DateDepart, CancelDate) VALUES (@ID, @ProductID, @DateArrival, @DateDepart, @CancelDate)",
                    id, product, new DateTime(2026, 5, arrival), new DateTime(2026, 5, departure), cancelled ? new DateTime(2026, 4, 1) : (object)DBNull.Value);
            }
            // Period 3 to 4 May: reservation 1 overlaps it, while 2 arrives on the 4th and does
            // not, so product 9 counts 1.
            Assert.Equal(1, await Get<int>("CountReservationsOnProduct1?pDateArrival=2026-05-03&pDateDeparture=2026-05-04&pStartTime=&pEndTime=&pProductID=9&pIgnoreResID=-1"));
            // Period 3 to 5 May overlaps both 1 and 2 on product 9, giving 2.
            Assert.Equal(2, await Get<int>("CountReservationsOnProduct1?pDateArrival=2026-05-03&pDateDeparture=2026-05-05&pStartTime=&pEndTime=&pProductID=9&pIgnoreResID=-1"));
            // Ignoring reservation 2 leaves only reservation 1.
            Assert.Equal(1, await Get<int>("CountReservationsOnProduct1?pDateArrival=2026-05-03&pDateDeparture=2026-05-05&pStartTime=&pEndTime=&pProductID=9&pIgnoreResID=2"));
            List<int> products = await Get<List<int>>("CountReservationsOnAllProducts?pDateArrival=2026-05-03&pDateDeparture=2026-05-05&pStartTime=&pEndTime=&pIgnoreResID=-1");
            // Product IDs come back one per counted reservation over 3 to 5 May: 9 twice
            // (reservations 1 and 2) and 8 once (reservation 4). Sorting makes the order fixed.
            Assert.Equal(new[] { 8, 9, 9 }, products.OrderBy(pID => pID));
        }

        [Fact]
        public async Task AFailedDatabaseScriptIsReportedWithItsError()
        {
            // Script 0 would create ScriptMade; script 1 updates a table that does not exist.
            await Run("DELETE FROM SsScripts; INSERT INTO SsScripts (ScriptID, Name, ReplicationOnly, Script) VALUES (0, 'Start', 0, 'CREATE TABLE ScriptMade (ID int)'), (1, 'Broken', 0, 'UPDATE NoSuchTable SET A = 1')");
            // Before anything runs, scripts not yet processed make the answer false.
            Assert.False((await Get<MessagesResponseStruct>("GetUnprocessedAndErrorScripts")).Result);
            Assert.False(await SdlDBScripts.ExecuteScripts(await SdlDBScripts.LoadScripts(), 1));
            MessagesResponseStruct left = await Get<MessagesResponseStruct>("GetUnprocessedAndErrorScripts");
            Assert.False(left.Result);
            // After the run, only the broken script is listed: its ID and name, then its error
            // text.
            Assert.StartsWith("Script 1 Broken: ", Assert.Single(left.Messages));
            // ScriptMade has no rows afterwards.
            Assert.Equal(0L, Convert.ToInt64(await DBUtils.CountRows("ScriptMade", "")));
        }

        [Fact]
        public async Task AShippedScriptThatFailsMakesTheUpdateAnswerFalse()
        {
            await Run("DELETE FROM SsScripts");
            // The file name starts with the script number 8; its statement names a missing table.
            string file = Path.Combine(AppContext.BaseDirectory, "Database", "Scripts", "8_Room notes.sql");
            File.WriteAllText(file, "UPDATE NoSuchTable SET Note = 'Late'");
            try
            {
                Assert.False(await Get<bool>("RunBackgroundScripts"));
            }
            finally
            {
                // Deleted in finally, so a failed assert does not leave the broken script for
                // later calls of RunBackgroundScripts.
                File.Delete(file);
            }
        }

        [Fact]
        public async Task AScriptShippedWithTheServerRunsOnceOverTwoStarts()
        {
            // Clears the script log and creates the table the shipped script fills.
            await Run("DELETE FROM SsScripts; CREATE TABLE GuestWishes (ID int, Wish nvarchar(50))");
            string file = Path.Combine(AppContext.BaseDirectory, "Database", "Scripts", "7_Guest wishes.sql");
            Directory.CreateDirectory(Path.GetDirectoryName(file));
            // Two batches separated by GO; the second inserts only an ID.
            File.WriteAllText(file, "INSERT INTO GuestWishes (ID, Wish) VALUES (1, 'Sea view')\nGO\nINSERT INTO GuestWishes (ID) VALUES (2)");
            try
            {
                Assert.True(await Get<bool>("RunBackgroundScripts"));
                // The second run must not insert again; the count of 2 below proves the script ran
                // once.
                Assert.True(await Get<bool>("RunBackgroundScripts"));
            }
            finally
            {
                File.Delete(file);
            }
            Assert.Equal(2, await DBUtils.CountRows("GuestWishes", ""));
            // The log afterwards holds script IDs 0 and 7, the 7 being the number in the file
            // name.
            Assert.Equal(new[] { 0, 7 }, (await Select("SELECT ScriptID FROM SsScripts ORDER BY ScriptID")).Select(pRow => Convert.ToInt32(pRow[0])));
            // Nothing is left to load, and no unprocessed or failed script makes the check false.
            Assert.Empty(await Get<List<DBScriptInfo>>("LoadDBScripts"));
            Assert.True((await Get<MessagesResponseStruct>("GetUnprocessedAndErrorScripts")).Result);
        }

        /// <summary>
        /// Debian's SMTP server on a free loopback port, keeping each message in a new Maildir
        /// (pPrefix names its folder); answers once the server takes connections.
        /// </summary>
        internal static Process StartSmtpServer(string pPrefix, out int pPort, out string pMailbox)
        {
            // Binding to port 0 lets the operating system pick a free loopback port. It is read
            // back, then released for the SMTP process to take.
            using (TcpListener free = new TcpListener(IPAddress.Loopback, 0))
            {
                free.Start();
                pPort = ((IPEndPoint)free.LocalEndpoint).Port;
                free.Stop();
            }
            // A Maildir needs the tmp, new and cur folders; aiosmtpd's Mailbox handler writes each
            // received message into new.
            pMailbox = Path.Combine(Path.GetTempPath(), pPrefix + Guid.NewGuid().ToString("N"));
            foreach (string folder in new[] { "tmp", "new", "cur" })
            {
                Directory.CreateDirectory(Path.Combine(pMailbox, folder));
            }
            Process smtp = Process.Start(new ProcessStartInfo("/usr/bin/python3", "-m aiosmtpd -n -l 127.0.0.1:" + pPort + " -c aiosmtpd.handlers.Mailbox " + pMailbox) { UseShellExecute = false });
            bool listening = false;
            // At most 50 rounds of a 200 ms sleep plus a 200 ms connect attempt, so about 20
            // seconds. The process is returned even if no attempt connected.
            for (int i = 0; i < 50 && !listening; i++)
            {
                Thread.Sleep(200);
                using (TcpClient probe = new TcpClient())
                {
                    try
                    {
                        // Wait(200) gives false when the connect does not finish within 200 ms, so
                        // listening stays false for another round.
                        listening = probe.ConnectAsync(IPAddress.Loopback, pPort).Wait(200) && probe.Connected;
                    }
                    catch (AggregateException)
                    {
                        // Refused: the server is not listening yet.
                    }
                }
            }
            return smtp;
        }

        [Fact]
        public async Task AnEmailGoesOutThroughTheSmtpServerOfTheSettings()
        {
            using Process smtp = StartSmtpServer("mail-", out int port, out string mailbox);
            try
            {
                // Points the mail code at the local server's host and port and sets the sender
                // address.
                SdlMapiEmail.Configure("127.0.0.1", port, "reservations@venue.localhost");
                // One HTML attachment named Statement, which must arrive as Statement.html.
                Assert.True(await SdlMapiEmail.SendServer(new Email { TO = new List<string> { "guest@example.org" }, Subject = "Your statement", Body = "<p>Balance 120.00</p>", AttachHTML = new List<SdhHTMLDocModel> { new SdhHTMLDocModel { Name = "Statement", HTMLBody = "<p>Statement</p>" } } }));
                // Exactly one message file must have arrived in the new folder.
                string message = File.ReadAllText(Assert.Single(Directory.GetFiles(Path.Combine(mailbox, "new"))));
                Assert.Contains("Subject: Your statement", message);
                Assert.Contains("guest@example.org", message);
                Assert.Contains("Statement.html", message);
            }
            finally
            {
                // The process is killed before its Maildir is deleted, so it is no longer writing
                // there.
                smtp.Kill();
                Directory.Delete(mailbox, true);
            }
        }
    }
}
