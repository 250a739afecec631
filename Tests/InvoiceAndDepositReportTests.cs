/*
 * Integration tests for report endpoints on the property server. Each test writes its own rows,
 * either through the Contact, Reservation, Transaction, Deposit and Invoice helpers or through
 * direct Insert calls, then calls one endpoint by its query string and checks a few cells of the
 * rows or workbook that come back. The helpers build a default row and hand any extra
 * anonymous-object columns to InsertWith, so a test only states the columns its report filters on.
 * Each test keeps to its own ID range and date window, and most place a row just outside the
 * period or filter beside the one expected, so the assertions check exclusion as well as
 * inclusion. Some tests clear SdlCache lists after inserting lookup rows, and the mail test
 * changes an environment variable and starts a local SMTP process, restoring both in a finally
 * block.
 */
using System.Diagnostics;
using System.IO;
using System.Net.Sockets;
using System.Text;
using Infrastructure.Common.Models.SdlReportModels;
using Infrastructure.Common.Structs;

namespace Tests
{
    /// <summary>
    /// Reports a job each (invoices, companies, deposits, contacts, front desk, month end, automated reports):
    /// rows made up for it, its endpoint called on the property server, a figure checked.
    /// </summary>
    public class InvoiceAndDepositReportTests : ServerTests<DatabaseTests.PropertyServer>
    {
        /// <summary>
        /// The server fixture goes straight to the base class, and the tests reach the server
        /// through mFactory.
        /// </summary>
        public InvoiceAndDepositReportTests(DatabaseTests.PropertyServer pFactory) : base(pFactory)
        {
            // xUnit builds a new instance for every test, so this runs before each one and every
            // test starts with the static ActiveVenue cleared, whatever an earlier test left
            // there.
            SdlCache.ActiveVenue = null;
        }

        #region Helpers

        /// <summary>
        /// Inserts an active contact with TitleID 1. pMore carries further columns, such as
        /// Birthdate, EmailAddress, AccountID or another TitleID, for InsertWith to add to this
        /// base row.
        /// </summary>
        private static Task Contact(int pID, string pFirstname, string pLastname, object pMore = null)
        {
            return InsertWith("SdContacts", new { ContactID = pID, Firstname = pFirstname, Lastname = pLastname, IsActive = true, TitleID = 1 }, pMore);
        }

        /// <summary>
        /// Inserts an active, non-conference reservation in VenueID 0 with ReservationStatusID 0,
        /// two adults and no children. Pax and bed-night figures in the tests below come from these
        /// defaults unless pMore sets Adults, NoShow, GroupName, ContactID and so on.
        /// </summary>
        private static Task Reservation(int pID, DateTime pArrival, DateTime pDepart, object pMore = null)
        {
            return InsertWith("SdReservations", new { ReservationID = pID, DateArrival = pArrival, DateDepart = pDepart, IsActive = true, IsConference = false, IsConfRoom = false, NoShow = false, TempStorage = false, ReservationStatusID = 0, Adults = 2, Child1 = 0, Child2 = 0, Child3 = 0, VenueID = 0 }, pMore);
        }

        /// <summary>
        /// Inserts a single transaction of quantity 1 by user 3, with created and effective dates
        /// both set to pDate. In these tests the sign of pAmount carries the meaning: charges are
        /// positive, while payments, deposits, credits and commissions are negative.
        /// </summary>
        private static Task Transaction(int pID, DateTime pDate, decimal pAmount, object pMore = null)
        {
            return InsertWith("SdTransactions", new { TransactionID = pID, DateCreated = pDate, DateEffective = pDate, Amount = pAmount, Quantity = 1, UserID = 3 }, pMore);
        }

        #endregion

        [Fact]
        public async Task BirthdaysAreTheContactsBornInThePeriodWithTheirAge()
        {
            // Ann's birthday, 15 March, falls inside the March window of the call below. Ben's, 15
            // April, does not, so only Ann's row should appear.
            await Contact(70101, "Ann", "Birthday", new { Birthdate = new DateTime(1990, 3, 15), EmailAddress = "ann@example.org" });
            await Contact(70102, "Ben", "Later", new { Birthdate = new DateTime(1980, 4, 15) });
            var rows = await Rows(mFactory, "BirthdayAnniversaryReport?pStartDate=2026-03-01&pEndDate=2026-03-31&pBirthday=true&pAnniversary=false&pSelectedViewOption=0");
            // Column 2 of Ann's row holds her age, and the expected text comes from the clock, not
            // from the report period: a run in year Y expects the text of Y − 1990.
            Assert.Equal((DateTime.Now.Year - 1990).ToString(), Row(rows, "Ann Birthday")[2]);
            Assert.DoesNotContain(rows, r => r.Contains("Ben Later"));
        }

        [Fact]
        public async Task GuestOnlineCommentsAreThoseOfThePeriod()
        {
            // Contact and reservation share ID 70201, and both comments below point at them.
            await Contact(70201, "Cara", "Guest");
            await Reservation(70201, new DateTime(2027, 1, 5), new DateTime(2027, 1, 7));
            // Created 6 January, inside the January window.
            await Insert("GuestOnlineComments", new { ReservationID = 70201, ContactID = 70201, DateCreated = new DateTime(2027, 1, 6, 9, 0, 0), Comments = "Lovely view" });
            // Created 6 February, outside the window, so this comment must not show.
            await Insert("GuestOnlineComments", new { ReservationID = 70201, ContactID = 70201, DateCreated = new DateTime(2027, 2, 6, 9, 0, 0), Comments = "Too late" });
            var rows = await Rows(mFactory, "GuestOnlineCommentsReport?pStartDate=2027-01-01&pEndDate=2027-01-31");
            // The row is found by its comment text. Skip(1).Take(2) then takes its columns 1 and
            // 2, which must be the guest's full name and the reservation ID.
            Assert.Equal(new[] { "Cara Guest", "70201" }, Row(rows, "Lovely view").Skip(1).Take(2));
            Assert.DoesNotContain(rows, r => r.Contains("Too late"));
        }

        [Fact]
        public async Task OutstandingDepositsAreTheArrivalsOfTheMonthStillOwing()
        {
            // The reservation asks for a deposit of 500 and arrives on 10 June. One deposit
            // payment of -200 is recorded against it below, so 500 + (-200) = 300 is still owing.
            await Reservation(70401, new DateTime(2027, 6, 10), new DateTime(2027, 6, 12), new { DepositAmount = 500m, DepositDate = new DateTime(2027, 5, 1) });
            await Transaction(70401, new DateTime(2027, 5, 2), -200m, new { ReservationID = 70401, IsDeposit = true, PaymentTypeID = 1 });
            // pArrivingIn=true with pStartDate in June selects the arrivals of that month, and the
            // reservation above arrives on 10 June.
            var rows = await Rows(mFactory, "OutstandingReport?pStartDate=2027-06-01&pAll=false&pOutstanding=false&pArrivingIn=true");
            // The reservation's row must carry the remaining 300.00 among its cells.
            Assert.Contains("300.00", Row(rows, "70401"));
        }

        [Fact]
        public async Task DepositsHeldAreTheDepositsPaidForLaterStays()
        {
            // Both deposits below are for this one stay on 10 August.
            await Reservation(70501, new DateTime(2027, 8, 10), new DateTime(2027, 8, 12));
            // Captured on 2 July, in the month of pStartDate, and falling due on the arrival date.
            await Deposit(70501, 70501, new DateTime(2027, 7, 2), new DateTime(2027, 8, 10), -250m);
            // Captured on 2 August, after that month, so its -90.00 must not appear anywhere in
            // the report.
            await Deposit(70502, 70501, new DateTime(2027, 8, 2), new DateTime(2027, 8, 10), -90m);
            var rows = await Rows(mFactory, "DepositsHeldReport?pStartDate=2027-07-01");
            Assert.DoesNotContain(rows, r => r.Contains("-90.00"));
            Assert.Contains("-250.00", Row(rows, "70501"));
        }
        [Fact]
        public async Task ASavedAutomatedReportOfTheHourIsMailedWithItsSheet()
        {
            // The current value is kept so the finally block can put it back. If it was unset,
            // restoring null removes the variable again.
            string hosted = Environment.GetEnvironmentVariable("LORDALIA_HOSTED");
            using Process smtp = BelraBexCoreTests.StartSmtpServer("report-mail-", out int port, out string mailbox);
            try
            {
                // Set to "1" only for the length of this test, and reset in the finally block
                // below.
                Environment.SetEnvironmentVariable("LORDALIA_HOSTED", "1");
                // Outgoing report mail goes to the local SMTP process on the port it reported,
                // using this sender address.
                SdlMapiEmail.Configure("127.0.0.1", port, "reports@venue.localhost");
                // now is read once and used for three things: the reservation's date, the saved
                // report's Time (its hour) and the expected date in the sheet.
                DateTime now = Infrastructure.Common.Utilities.Methods.GetCurrentDate();
                // Product 706 is the only product of product type 706, the type the saved report
                // is filtered on.
                await Insert("SdlProducts", new { ProductID = 706, Name = "Room 706", ProductTypeID = 706 });
                // A stay starting today for two nights in room 706 with three adults. This is the
                // one row the forecast should count.
                await Reservation(70601, now.Date, now.Date.AddDays(2), new { ProductID = 706, Adults = 3 });
                // Time is the current hour, so the time-based run below falls in the report's
                // hour. The save returns the model as JSON, and its Saved flag is checked next.
                var saved = JsonConvert.DeserializeObject<AutomatedReportsModel>(await Call(mFactory, "SaveAutomatedReport?pUserID=3", new AutomatedReportsModel { AutomatedReportType = 0, ReportID = 18, ReportName = "Room forecast", Frequency = 0, Time = now.Hour.ToString(), ProductTypeID = 706, Email = "manager@example.org" }));
                Assert.True(saved.Saved);
                // This first run should send exactly one mail with the report attached.
                await Call(mFactory, "DoTimeBasedAutomatedReports");
                // Assert.Single fails unless exactly one message file landed in the mailbox's new
                // folder, and it returns that file's path for reading.
                string message = File.ReadAllText(Assert.Single(Directory.GetFiles(Path.Combine(mailbox, "new"))));
                // The mail must name the recipient address saved with the report and the report's
                // name.
                Assert.Contains("manager@example.org", message);
                Assert.Contains("Room forecast", message);
                // The attachment is the report's sheet: today's forecast of one room and three guests.
                string part = message.Substring(message.IndexOf("Content-Disposition: attachment"));
                // Skips the attachment's MIME headers. The encoded body starts two characters past
                // the first blank line, the "\n\n" after the Content-Disposition header.
                part = part.Substring(part.IndexOf("\n\n") + 2);
                // The base64 body runs up to the next "--" boundary. Its line breaks are removed
                // before decoding, giving the raw bytes of the workbook.
                byte[] sheet = Convert.FromBase64String(part.Substring(0, part.IndexOf("--")).Replace("\n", "").Replace("\r", ""));
                // The decoded bytes are opened as an Excel workbook, and only its first worksheet
                // is read.
                using var book = new ClosedXML.Excel.XLWorkbook(new MemoryStream(sheet));
                // Single throws unless exactly one used row has "Forecast" in column 2. That row
                // holds the date in column 1 and the two counts in columns 3 and 4.
                var row = book.Worksheets.First().RowsUsed().Single(r => r.Cell(2).GetString() == "Forecast");
                Assert.Equal(now.Date, row.Cell(1).GetDateTime());
                // One reservation with Adults = 3 gives "1" and "3".
                Assert.Equal(new[] { "1", "3" }, new[] { row.Cell(3).GetString(), row.Cell(4).GetString() });
                // Sent once in the hour: a second run sends nothing more.
                await Call(mFactory, "DoTimeBasedAutomatedReports");
                Assert.Single(Directory.GetFiles(Path.Combine(mailbox, "new")));
            }
            finally
            {
                // Runs even when an assertion above failed. It restores the variable, stops the
                // SMTP process and deletes its mailbox folder with everything in it.
                Environment.SetEnvironmentVariable("LORDALIA_HOSTED", hosted);
                smtp.Kill();
                Directory.Delete(mailbox, true);
            }
        }
        [Fact]
        public async Task GroupPaxAreEachGroupsGuestsAndRoomsOfTheDay()
        {
            // The group's lead reservation stays 1–3 September with the default two adults.
            await Reservation(70701, new DateTime(2027, 9, 1), new DateTime(2027, 9, 3), new { Group_ReservationID = 70701, GroupName = "Choir 707" });
            // Departs on 2 September, the report day, although it has three adults.
            await Reservation(70702, new DateTime(2027, 9, 1), new DateTime(2027, 9, 2), new { Group_ReservationID = 70701, GroupName = "Choir 707", Adults = 3 });
            // Marked as a no-show for the same dates.
            await Reservation(70703, new DateTime(2027, 9, 1), new DateTime(2027, 9, 2), new { Group_ReservationID = 70701, GroupName = "Choir 707", NoShow = true });
            var rows = await Rows(mFactory, "GroupPaxListReport?pStartDate=2027-09-02&pEndDate=2027-09-02");
            // On 2 September only 70701 is in house: 70702 departs that day and 70703 is a
            // no-show. The group's row therefore reads its name, then 2 guests and 1 room, from
            // column 1 on.
            Assert.Equal(new[] { "Choir 707", "2", "1" }, Row(rows, "Choir 707").Skip(1).Take(3));
        }

        [Fact]
        public async Task InvoicesForTaxReturnTotalTheInvoicedChargesOfThePeriod()
        {
            // Invoice 70801 is issued in October, inside the period.
            await Insert("SdInvoices", new { InvoiceID = 70801, IssueDate = new DateTime(2027, 10, 5), DateCreated = new DateTime(2027, 10, 5), IsCancelled = false, UserID = 3 });
            // Invoice 70802 is issued in November, outside the period.
            await Insert("SdInvoices", new { InvoiceID = 70802, IssueDate = new DateTime(2027, 11, 5), DateCreated = new DateTime(2027, 11, 5), IsCancelled = false, UserID = 3 });
            // Each tuple is (transaction ID, invoice ID, amount): 115 and 230 on the October
            // invoice, and 1000 on the November one.
            foreach (var (id, invoice, amount) in new[] { (70801, 70801, 115m), (70802, 70801, 230m), (70803, 70802, 1000m) })
            {
                // Tax1 is the 15% tax inside a tax-inclusive amount. For example, 115 × 15 / 115 =
                // 15 and 230 × 15 / 115 = 30, while 1000 gives about 130.43.
                await Transaction(id, new DateTime(2027, 10, 5), amount, new { ProductID = 1, Tax1Perc = 15m, Tax1 = amount * 15 / 115 });
                await Insert("SxInvoiceTransaction", new { InvoiceID = invoice, TransactionID = id, Amount = amount, IsCancelled = false });
            }
            // pEffective=true and pCreated=false are passed together, and all three transactions
            // carry 5 October as both their created and effective dates.
            var rows = await Rows(mFactory, "GenerateInvoicesForTaxReturnReport?pStartDate=2027-10-01&pEndDate=2027-10-31&pEffective=true&pCreated=false");
            // The October invoice totals 115 + 230 = 345, with tax 15 + 30 = 45. The 1000 line is
            // dated 5 October as well, but it sits on the November invoice, so it is not in these
            // totals.
            Assert.Contains("345.00", Row(rows, "Total"));
            Assert.Contains("45.00", Row(rows, "Total"));
        }

        [Fact]
        public async Task TheDetailExportListsTheDayEndsPostings()
        {
            // A day end of 1 December: opening 0 + sales 300 + payments -200 = closing 100. The
            // two transactions below are tied to it through SalesReconID 709.
            await Insert("SdSalesRecon", new { SalesReconID = 709, SalesReconDate = new DateTime(2027, 12, 1), OpeningBalance = 0m, TotalSales = 300m, TotalPayments = -200m, TotalExpenses = 0m, DepositAmount = 0m, DebtorAmount = 0m, GuestAmount = 0m, ClosingBalance = 100m });
            await Transaction(70901, new DateTime(2027, 12, 1), 300m, new { ProductID = 1, SalesReconID = 709 });
            await Transaction(70902, new DateTime(2027, 12, 1), -200m, new { PaymentTypeID = 1, SalesReconID = 709 });
            // The start and end recon IDs are both 709, so the export covers this one day end. The
            // endpoint returns the workbook bytes as JSON, so they are read back as byte[].
            byte[] sheet = JsonConvert.DeserializeObject<byte[]>(await Call(mFactory, "GenerateDetailExportReport?pStartReconID=709&pReconID=709&AccountingType=11&pDisplayRevCentres=false"));
            using var book = new ClosedXML.Excel.XLWorkbook(new MemoryStream(sheet));
            // Every used row becomes the list of its cells' text, so numbers compare as text such
            // as "300", with no decimals.
            var rows = book.Worksheets.First().RowsUsed().Select(r => r.Cells().Select(c => c.GetString()).ToList()).ToList();
            // Sales are expected in column 9 and payments in column 11, and the grand total 300 −
            // 200 = 100 is back in column 9.
            Assert.Equal("300", Row(rows, "Total Sales")[9]);
            Assert.Equal("-200", Row(rows, "Total Payments")[11]);
            Assert.Equal("100", Row(rows, "Grand Total")[9]);
        }
        [Fact]
        public async Task ExportedGLCodesImportBackAsTheyWere()
        {
            var codes = new SdlGLCodesWeb();
            // A product-based code, with IsNonAccom set.
            codes.GLCodes.Add(new SdlGLCodeModel { GLCodeID = 7101, ProductID = 12, IsNonAccom = true, GLAccount = "1000/010", GLAccountDescription = "Bar sales" });
            // A category and subcategory code, with no product.
            codes.GLCodes.Add(new SdlGLCodeModel { GLCodeID = 7102, CategoryID = 4, SubCategoryID = 9, GLAccount = "2000/000", GLAccountDescription = "Rooms" });
            // The export returns the sheet's bytes as JSON. Those same bytes are then posted back
            // as an uploaded xlsx file.
            byte[] sheet = JsonConvert.DeserializeObject<byte[]>(await Call(mFactory, "ExportGLCodesToExcel", codes));
            var back = JsonConvert.DeserializeObject<SdlGLCodesWeb>(await Call(mFactory, "ImportGLCodes", new PostedFile { FileName = "GLCodes.xlsx", Data = sheet }));
            // Comparing the JSON of the two objects checks every property and the list order at
            // once. The import must therefore give back each field the export wrote, unset ones
            // included.
            Assert.Equal(JsonConvert.SerializeObject(codes), JsonConvert.SerializeObject(back));
        }
        [Fact]
        public async Task ContactsAreTheActiveOnesArrivingInThePeriod()
        {
            await Insert("SdlTitles", new { TitleID = 703, Name = "Dr" });
            await Insert("SdAccounts", new { AccountID = 703, Name = "Acme 703" });
            // Dora has the title from SdlTitles, an email address and the company account; Eli has
            // only the title.
            await Contact(70301, "Dora", "Arriving", new { TitleID = 703, EmailAddress = "dora@example.org", AccountID = 703 });
            await Contact(70302, "Eli", "Elsewhen", new { TitleID = 703 });
            // Dora arrives 5 March, inside the period, while Eli's reservation below arrives in
            // May.
            await Reservation(70301, new DateTime(2027, 3, 5), new DateTime(2027, 3, 7), new { ContactID = 70301 });
            await Reservation(70302, new DateTime(2027, 5, 5), new DateTime(2027, 5, 7), new { ContactID = 70302 });
            // Besides the ContactID column, each reservation is also linked to its contact through
            // SxReservationContacts.
            await Insert("SxReservationContacts", new { ReservationID = 70301, ContactID = 70301 });
            await Insert("SxReservationContacts", new { ReservationID = 70302, ContactID = 70302 });
            // ArrivalRadioButton is set, and the country, nationality, province and city filters
            // are all given as -1.
            var filter = new ContactReportModel { ArrivalRadioButton = true, CountryID = -1, NationalityID = -1, ProvinceID = -1, CityID = -1 };
            var rows = await Rows(mFactory, "GetContactsReport?pStartDate=2027-03-01&pEndDate=2027-03-31", filter);
            var dora = Row(rows, "dora@example.org");
            // The first four columns must be the contact ID, the title's name, and the first and
            // last names. The account's name must appear somewhere in the same row.
            Assert.Equal(new[] { "70301", "Dr", "Dora", "Arriving" }, dora.Take(4));
            Assert.Contains("Acme 703", dora);
            Assert.DoesNotContain(rows, r => r.Contains("Eli"));
        }
        /// <summary>
        /// A deposit paid on the reservation (the payment type's row made first).
        /// </summary>
        private static async Task Deposit(int pID, int pReservationID, DateTime pCreated, DateTime pEffective, decimal pAmount, object pMore = null)
        {
            // Inserts payment type 720 and reservation status 0 only where they are missing. Every
            // call after the first then changes nothing, so the helper can run several times in a
            // test and across tests.
            using (IDatabase DB = DatabaseHandler.GetDatabaseHandler())
            {
                DB.CreateCommand("INSERT INTO SdlPaymentTypes (PaymentTypeID, Name, ShowRefund) SELECT 720, 'EFT 720', 0 WHERE NOT EXISTS (SELECT 1 FROM SdlPaymentTypes WHERE PaymentTypeID = 720); "
                    + "INSERT INTO SdlReservationStatuses (ReservationStatusID, Description, IsActive) SELECT 0, 'Confirmed', 1 WHERE NOT EXISTS (SELECT 1 FROM SdlReservationStatuses WHERE ReservationStatusID = 0)");
                await DB.ExecuteNonQuery();
            }
            // Clears the cached reservation statuses now that status 0 exists.
            SdlCache.ReservationStatuses = null;
            // A deposit of payment type 720 on the reservation, captured on pCreated and falling
            // due on pEffective. The effective date is passed among the extra columns, while
            // Transaction's base row sets DateEffective to pCreated.
            await Transaction(pID, pCreated, pAmount, new { ReservationID = pReservationID, IsDeposit = true, PaymentTypeID = 720, VenueID = 0, Refunded = false, DateEffective = pEffective });
            // Further columns, such as AccountID or BankDate, are applied afterwards to the
            // transaction row just written, keyed by its TransactionID.
            if (pMore != null) await InsertWith("SdTransactions", new { TransactionID = pID }, pMore, false);
        }

        [Fact]
        public async Task CompanyDepositsReceivedAreTheAccountsDepositsOfThePeriod()
        {
            // The company all the deposits below are checked against.
            await Insert("SdAccounts", new { AccountID = 721, Name = "Acme 721", AccountTypeID = 1 });
            await Reservation(72101, new DateTime(2028, 2, 10), new DateTime(2028, 2, 12));
            // Captured and banked on 5 January for account 721, so it is the one deposit expected.
            await Deposit(72101, 72101, new DateTime(2028, 1, 5), new DateTime(2028, 2, 10), -400m, new { AccountID = 721, BankDate = new DateTime(2028, 1, 5) });
            // Banked in January, but no AccountID is given, so it names no company.
            await Deposit(72102, 72101, new DateTime(2028, 1, 6), new DateTime(2028, 2, 10), -60m, new { BankDate = new DateTime(2028, 1, 6) });
            // Captured in the period, but banked after it.
            await Deposit(72103, 72101, new DateTime(2028, 1, 20), new DateTime(2028, 2, 10), -70m, new { AccountID = 721, BankDate = new DateTime(2028, 2, 6) });
            // The period is January. All three deposits fall due on the 10 February arrival.
            var rows = await Rows(mFactory, "CompanyDepositsReceivedReport?pStartDate=2028-01-01&pEndDate=2028-01-31");
            Assert.Contains("-400.00", Row(rows, "Acme 721"));
            // -60 has no account, and -70 was banked on 6 February, after the period, so neither
            // may appear.
            Assert.DoesNotContain(rows, r => r.Contains("-60.00") || r.Contains("-70.00"));
        }

        [Fact]
        public async Task DepositsReceivedAndAppliedAreThoseCapturedAndThoseFallingDueInThePeriod()
        {
            // Arrives in April. Its deposit below is captured in March, inside the period.
            await Reservation(72201, new DateTime(2028, 4, 10), new DateTime(2028, 4, 12));
            // Arrives on 20 March. Its deposit below was captured in February but falls due in
            // March.
            await Reservation(72202, new DateTime(2028, 3, 20), new DateTime(2028, 3, 22));
            await Deposit(72201, 72201, new DateTime(2028, 3, 5), new DateTime(2028, 4, 10), -310m);
            await Deposit(72202, 72202, new DateTime(2028, 2, 5), new DateTime(2028, 3, 20), -220m);
            var rows = await Rows(mFactory, "ReceivedAndAppliedReport?pStartDate=2028-03-01&pEndDate=2028-03-31");
            Assert.Contains("-310.00", Row(rows, "72201"));
            Assert.Contains("-220.00", Row(rows, "72202"));
            // The row of 72202 must come before the first row holding "Deposits Received". The
            // deposits falling due in the period are therefore listed ahead of those received in
            // it.
            Assert.True(rows.FindIndex(r => r.Contains("72202")) < rows.FindIndex(r => r.Contains("Deposits Received")));
        }
        /// <summary>
        /// An invoice of the day with its lines: a line a transaction, each (ID, amount, further columns).
        /// </summary>
        private static async Task Invoice(int pID, DateTime pDate, params (int ID, decimal Amount, object More)[] pLines)
        {
            // The invoice is not cancelled and belongs to VenueID 0. Each line becomes a
            // transaction on the invoice date plus an unallocated link row with the same amount,
            // so an invoice's total is the sum of its line amounts.
            await Insert("SdInvoices", new { InvoiceID = pID, IssueDate = pDate, DateCreated = pDate, IsCancelled = false, UserID = 3, VenueID = 0 });
            foreach (var line in pLines)
            {
                await Transaction(line.ID, pDate, line.Amount, line.More);
                await Insert("SxInvoiceTransaction", new { InvoiceID = pID, TransactionID = line.ID, Amount = line.Amount, IsCancelled = false, IsAllocated = false });
            }
        }

        [Fact]
        public async Task InvoiceDetailsAreEachInvoicesChargesAndPayments()
        {
            // The May invoice carries charges of 115 + 230 = 345 and a payment of -100. Both
            // figures are expected in its row.
            await Invoice(73001, new DateTime(2028, 5, 3), (73001, 115m, new { ProductID = 1 }), (73002, 230m, new { ProductID = 2 }), (73003, -100m, new { PaymentTypeID = 1 }));
            // The June invoice falls outside the May period, so no row may carry its ID.
            await Invoice(73002, new DateTime(2028, 6, 3), (73004, 999m, new { ProductID = 1 }));
            var rows = await Rows(mFactory, "GetInvoiceDetailsReport?pStartDate=2028-05-01&pEndDate=2028-05-31&pByDate=0&pIncludeESD=false");
            var invoice = Row(rows, "73001");
            Assert.Contains("345.00", invoice);
            Assert.Contains("-100.00", invoice);
            Assert.DoesNotContain(rows, r => r.Contains("73002"));
        }

        [Fact]
        public async Task AllInvoicesListTheInvoicesOfThePeriodWithTheirTotals()
        {
            // 80 + 40 = 120 on the September invoice. Invoice 73202 is issued in October and stays
            // out.
            await Invoice(73201, new DateTime(2028, 9, 3), (73201, 80m, new { ProductID = 1 }), (73202, 40m, new { ProductID = 2 }));
            await Invoice(73202, new DateTime(2028, 10, 3), (73203, 999m, new { ProductID = 1 }));
            var rows = await Rows(mFactory, "GetAllInvoicesReport?pStartDate=2028-09-01&pEndDate=2028-09-30", new AllInvoicesSelectionStruct { Entity = 0, ByDate = 0, SummarisedBy = 0 });
            Assert.Contains("120.00", Row(rows, "73201"));
            Assert.DoesNotContain(rows, r => r.Contains("73202"));
        }
        [Fact]
        public async Task ActiveCompanyInvoicesAreTheAccountsInvoiceLines()
        {
            await Insert("SdAccounts", new { AccountID = 740, Name = "Acme 740", AccountTypeID = 3 });
            await Invoice(74001, new DateTime(2028, 11, 3), (74001, 100m, new { ProductID = 1, Comments = "Hall hire" }), (74002, 50m, new { ProductID = 2, Comments = "Coffee" }));
            // Sets AccountID 740 on invoice 74001 after Invoice wrote it. Invoice 74002 below
            // stays without an account, so its line "Guest tea" is excluded.
            await InsertWith("SdInvoices", new { InvoiceID = 74001 }, new { AccountID = 740 }, false);
            await Invoice(74002, new DateTime(2028, 11, 4), (74003, 70m, new { ProductID = 2, Comments = "Guest tea" }));
            var rows = await Rows(mFactory, "ActiveCompanyInvoicesReport?pStartDate=2028-11-01&pEndDate=2028-11-30&pByEffective=true");
            // Each line of the company invoice shows in its own row, found by the line's comment.
            Assert.Contains("100.00", Row(rows, "Hall hire"));
            Assert.Contains("50.00", Row(rows, "Coffee"));
            Assert.DoesNotContain(rows, r => r.Contains("Guest tea"));
        }

        [Fact]
        public async Task CancelledInvoiceDetailsAreTheInvoicesCancelledInThePeriod()
        {
            await Invoice(74101, new DateTime(2028, 12, 3), (74101, 60m, new { ProductID = 1 }), (74102, 15m, new { ProductID = 2 }));
            // Marks invoice 74101 as cancelled on 5 December, inside the period, with a reason.
            // Later, the row holding that reason carries the invoice's total.
            await InsertWith("SdInvoices", new { InvoiceID = 74101 }, new { IsCancelled = true, CancelDate = new DateTime(2028, 12, 5), CancelReason = "Wrong guest" }, false);
            // Its link rows are marked cancelled as well, by invoice ID.
            await InsertWith("SxInvoiceTransaction", new { InvoiceID = 74101 }, new { IsCancelled = true }, false);
            await Invoice(74102, new DateTime(2028, 12, 3), (74103, 99m, new { ProductID = 1 }));
            var rows = await Rows(mFactory, "GetCancelledInvoiceDetailsReport?pStartDate=2028-12-01&pEndDate=2028-12-31&pByDate=2");
            // 60 + 15 = 75 is the cancelled invoice's total. Invoice 74102 is never cancelled, so
            // it does not appear.
            Assert.Contains("75.00", Row(rows, "Wrong guest"));
            Assert.DoesNotContain(rows, r => r.Contains("74102"));
        }
        [Fact]
        public async Task UninvoicedTransactionsAreTheChargesOnNoInvoice()
        {
            await Reservation(75001, new DateTime(2029, 1, 10), new DateTime(2029, 1, 12));
            // Columns shared by both transactions. They are copied field by field into each
            // anonymous object, each with its own Comments.
            var charge = new { ReservationID = 75001, ProductID = 1, VenueID = 0, Refunded = false };
            // This charge is on no invoice, so it is the one row expected.
            await Transaction(75001, new DateTime(2029, 1, 10), 200m, new { charge.ReservationID, charge.ProductID, charge.VenueID, charge.Refunded, Comments = "Dinner 750" });
            // The same kind of charge, but written through Invoice and therefore linked to invoice
            // 75002.
            await Invoice(75002, new DateTime(2029, 1, 11), (75002, 300m, new { charge.ReservationID, charge.ProductID, charge.VenueID, charge.Refunded, Comments = "Lunch 750" }));
            var rows = await Rows(mFactory, "AllUninvoicedTransactionsReport?pStartDate=2029-01-01&pEndDate=2029-01-31&pCharges=true&pExpenses=false&pPayments=false");
            Assert.Contains("200.00", Row(rows, "Dinner 750"));
            Assert.DoesNotContain(rows, r => r.Contains("Lunch 750"));
        }

        [Fact]
        public async Task CommissionTransactionsAreTheAccountsCommissionsOfThePeriod()
        {
            await Insert("SdAccounts", new { AccountID = 751, Name = "Agent 751", AccountTypeID = 3 });
            // February's commission, inside the period.
            await Transaction(75101, new DateTime(2029, 2, 3), -45m, new { AccountID = 751, ExpenseTypeID = 2, VenueID = 0 });
            // March's commission, outside the February period.
            await Transaction(75102, new DateTime(2029, 3, 3), -99m, new { AccountID = 751, ExpenseTypeID = 2, VenueID = 0 });
            var rows = await Rows(mFactory, "CommissionTransactionsReport?pStartDate=2029-02-01&pEndDate=2029-02-28&pByEffective=true");
            Assert.Contains("-45.00", Row(rows, "Agent 751"));
            Assert.DoesNotContain(rows, r => r.Contains("-99.00"));
        }
        [Fact]
        public async Task MonthEndBalancesAreEachReservationsMonthEndTransactions()
        {
            // Month end 760 closes at the last second of 30 April, with an opening balance of
            // 1000.
            await Insert("SdlMonthEnds", new { MonthEndID = 760, MonthEndDate = new DateTime(2029, 4, 30, 23, 59, 59), OpenBalance = 1000m });
            await Reservation(76001, new DateTime(2029, 4, 10), new DateTime(2029, 4, 12), new { GroupName = "Team 760" });
            await Transaction(76001, new DateTime(2029, 4, 10), 300m, new { ReservationID = 76001, ProductID = 1, MonthEndID = 760 });
            await Transaction(76002, new DateTime(2029, 4, 11), -100m, new { ReservationID = 76001, PaymentTypeID = 1, MonthEndID = 760 });
            // This transaction belongs to month end 761, so its -999 stays out of the April
            // figures.
            await Transaction(76003, new DateTime(2029, 5, 11), -999m, new { ReservationID = 76001, PaymentTypeID = 1, MonthEndID = 761 });
            var rows = await Rows(mFactory, "GetMonthEndBalanceReport?pStartDate=2029-04-01&pEndDate=2029-04-30");
            // From column 6 on, the reservation's row holds charges 300, two zero columns,
            // payments -100, another zero column, and the balance 300 − 100 = 200.
            Assert.Equal(new[] { "300.00", "0.00", "0.00", "-100.00", "0.00", "200.00" }, Row(rows, "76001").Skip(6));
            // The closing balance is 1000 + 200 = 1200, written with a thousands separator.
            Assert.Equal("1,200.00", Row(rows, "Closing Balance")[1]);
        }
        [Fact]
        public async Task FunctionsWithCreditBalancesAreThePastFunctionsOverpaid()
        {
            // Both functions are conference reservations that ended well before the time of any
            // run.
            await Reservation(77001, new DateTime(2025, 1, 1), new DateTime(2025, 1, 2), new { GroupName = "Gala 770", IsConference = true });
            await Reservation(77002, new DateTime(2025, 1, 1), new DateTime(2025, 1, 2), new { GroupName = "Fair 770", IsConference = true });
            await Transaction(77001, new DateTime(2025, 1, 1), 500m, new { ReservationID = 77001, Conf_ReservationID = 77001, ProductID = 1 });
            await Transaction(77002, new DateTime(2025, 1, 1), -800m, new { ReservationID = 77001, Conf_ReservationID = 77001, PaymentTypeID = 1 });
            await Transaction(77003, new DateTime(2025, 1, 1), 100m, new { ReservationID = 77002, Conf_ReservationID = 77002, ProductID = 1 });
            var rows = await Rows(mFactory, "FunctionsWithCreditBalancesReport");
            // Gala was charged 500 and paid -800, leaving a credit of -300. Fair only owes 100, so
            // it is left out.
            Assert.Contains("-300.00", Row(rows, "Gala 770"));
            Assert.DoesNotContain(rows, r => r.Contains("Fair 770"));
        }
        [Fact]
        public async Task InvoicedTransactionsByGLCodeTotalEachCodesLines()
        {
            // Maps product 780 to GL account 4000/780.
            await Insert("SdlGLCodes", new { GLCodeID = 780, ProductID = 780, GLAccount = "4000/780", GLAccountDescription = "Spa" });
            // June invoice lines: 115 with tax 15 and 230 with tax 30.
            await Invoice(78001, new DateTime(2029, 6, 3), (78001, 115m, new { ProductID = 780, Tax1 = 15m, VenueID = 0 }), (78002, 230m, new { ProductID = 780, Tax1 = 30m, VenueID = 0 }));
            await Invoice(78002, new DateTime(2029, 7, 3), (78003, 999m, new { ProductID = 780, Tax1 = 0m, VenueID = 0 }));
            var rows = await Rows(mFactory, "GetInvoiceTransByGLCodeReport?pStartDate=2029-06-01&pEndDate=2029-06-30&pByDate=0");
            // The whole row is checked: the account, net 345 − 45 = 300, tax 45 and gross 345. The
            // July invoice's 999 is not added.
            Assert.Equal(new[] { "4000/780", "300.00", "45.00", "345.00" }, Row(rows, "4000/780"));
        }

        [Fact]
        public async Task TheTrailForCancelledInvoicesListsTheCancelledInvoicesLines()
        {
            await Invoice(78101, new DateTime(2029, 8, 3), (78101, 60m, new { ProductID = 1, Comments = "Wine 781" }), (78102, 15m, new { ProductID = 2, Comments = "Bread 781" }));
            // Cancels invoice 78101 on 5 August, inside the period, and its link rows are
            // cancelled on the next line.
            await InsertWith("SdInvoices", new { InvoiceID = 78101 }, new { IsCancelled = true, CancelDate = new DateTime(2029, 8, 5), CancelReason = "Duplicate 781" }, false);
            await InsertWith("SxInvoiceTransaction", new { InvoiceID = 78101 }, new { IsCancelled = true }, false);
            await Invoice(78102, new DateTime(2029, 8, 3), (78103, 99m, new { ProductID = 1, Comments = "Kept 781" }));
            var rows = await Rows(mFactory, "GetTrailForCancelledInvoicesReport?pStartDate=2029-08-01&pEndDate=2029-08-31&pByDate=2");
            // Each line of the cancelled invoice is a two-cell row: its comment and its amount.
            Assert.Equal(new[] { "Wine 781", "60.00" }, Row(rows, "Wine 781"));
            // The total row is 60 + 15 = 75. The kept invoice 78102 has no lines in the trail.
            Assert.Equal(new[] { "Total", "75.00" }, Row(rows, "Total"));
            Assert.DoesNotContain(rows, r => r.Contains("Kept 781"));
        }
        [Fact]
        public async Task CrmGroupsEachGuestsStaysByEmailWithTheirNightsAndSpend()
        {
            await Contact(79001, "Fay", "Regular", new { EmailAddress = "fay790@example.org" });
            // Two stays for Fay: 1–3 September (2 nights) and 10–13 September (3 nights).
            await Reservation(79001, new DateTime(2029, 9, 1), new DateTime(2029, 9, 3), new { ContactID = 79001 });
            await Reservation(79002, new DateTime(2029, 9, 10), new DateTime(2029, 9, 13), new { ContactID = 79001 });
            await Transaction(79001, new DateTime(2029, 9, 1), -200m, new { ReservationID = 79001, PaymentTypeID = 1, VenueID = 0 });
            await Transaction(79002, new DateTime(2029, 9, 10), -300m, new { ReservationID = 79002, PaymentTypeID = 1, VenueID = 0 });
            var rows = await Rows(mFactory, "CRMReport?pStartDate=2029-09-01&pEndDate=2029-09-30");
            // The row is keyed by email address. It holds 2 + 3 = 5 nights, 2 stays and spend -200
            // + -300 = -500, and its fourth column is empty.
            Assert.Equal(new[] { "Fay", "Regular", "fay790@example.org", "", "5", "2", "-500.00" }, Row(rows, "fay790@example.org"));
        }
        [Fact]
        public async Task AllocatedRetainedCreditsAreThePaidCreditNotesOfThePeriod()
        {
            await Insert("SdAccounts", new { AccountID = 791, Name = "Acme 791", AccountTypeID = 3 });
            // Two paid credit notes in October, -80 and -20 below, and one unpaid.
            await Transaction(79101, new DateTime(2029, 10, 3), -80m, new { AccountID = 791, PaymentTypeID = 31, CreditNotePaid = true, Comments = "Credit 791" });
            await Transaction(79102, new DateTime(2029, 10, 4), -20m, new { AccountID = 791, PaymentTypeID = 31, CreditNotePaid = true, Comments = "Credit 791b" });
            await Transaction(79103, new DateTime(2029, 10, 5), -55m, new { AccountID = 791, PaymentTypeID = 31, CreditNotePaid = false, Comments = "Open 791" });
            var rows = await Rows(mFactory, "AllocatedRetainCreditReport?pStartDate=2029-10-01&pEndDate=2029-10-31");
            Assert.Contains("-80.00", Row(rows, "Credit 791"));
            // -80 + -20 = -100. The unpaid -55 credit is neither listed nor counted.
            Assert.Contains("-100.00", Row(rows, "Total"));
            Assert.DoesNotContain(rows, r => r.Contains("Open 791"));
        }
        [Fact]
        public async Task CompaniesUninvoicedTransactionsAreTheAccountsChargesOnNoInvoice()
        {
            await Insert("SdAccounts", new { AccountID = 792, Name = "Acme 792", AccountTypeID = 3 });
            // A company charge that is not invoiced, so it is the one expected.
            await Transaction(79201, new DateTime(2029, 11, 3), 120m, new { AccountID = 792, ProductID = 1, VenueID = 0 });
            // The same kind of charge, but on invoice 79202.
            await Invoice(79202, new DateTime(2029, 11, 4), (79202, 333m, new { AccountID = 792, ProductID = 1, VenueID = 0 }));
            // A charge on no invoice, but with no account.
            await Transaction(79203, new DateTime(2029, 11, 5), 444m, new { ProductID = 1, VenueID = 0 });
            var rows = await Rows(mFactory, "UninvoicedTransactionCompanyReport?pStartDate=2029-11-01&pEndDate=2029-11-30&pCharges=true&pExpenses=false&pPayments=false");
            Assert.Contains("120.00", Row(rows, "Acme 792"));
            Assert.DoesNotContain(rows, r => r.Contains("333.00") || r.Contains("444.00"));
        }
        [Fact]
        public async Task PaymentsReceivedFromCompaniesAreTheirPaymentsBankedInThePeriodByType()
        {
            // Payment type 800 is written first, so its name can show on the report.
            await Insert("SdlPaymentTypes", new { PaymentTypeID = 800, Name = "Card 800", ShowRefund = false });
            await Insert("SdAccounts", new { AccountID = 800, Name = "Acme 800", AccountTypeID = 3 });
            // Paid by account 800 and banked on 5 March, so it is the one expected.
            await Transaction(80001, new DateTime(2030, 3, 5), -250m, new { AccountID = 800, PaymentTypeID = 800, BankDate = new DateTime(2030, 3, 5), VenueID = 0, Comments = "Pay 800" });
            // Banked in March too, but with no account, so it stays out.
            await Transaction(80002, new DateTime(2030, 3, 6), -75m, new { PaymentTypeID = 800, BankDate = new DateTime(2030, 3, 6), VenueID = 0, Comments = "Guest 800" });
            // Clears the cached payment types now that type 800 exists.
            SdlCache.PaymentTypes = null;
            var rows = await Rows(mFactory, "GetCompaniesPaymentsReceivedReport?pStartDate=2030-03-01&pEndDate=2030-03-31");
            Assert.Contains("-250.00", Row(rows, "Pay 800"));
            // With one payment listed, the grand total equals it.
            Assert.Contains("-250.00", Row(rows, "Grand Total"));
            Assert.DoesNotContain(rows, r => r.Contains("Guest 800"));
        }

        [Fact]
        public async Task KeyStatsYearlySumEachBookersAccommodationByMonth()
        {
            await Insert("SdAccounts", new { AccountID = 793, Name = "Agent 793", AccountTypeID = 3 });
            await Insert("SdlProductTypes", new { ProductTypeID = 793, Name = "Rooms 793", ProductTypeType = 0, IsActive = true });
            await Insert("SdlProducts", new { ProductID = 793, Name = "Room 793", ProductTypeID = 793, IsActive = true });
            await Contact(79301, "Gus", "Booked");
            // The stay is booked through account 793 as Other_AccountID, with product 793 and
            // ReservationTypeID 2.
            await Reservation(79301, new DateTime(2030, 1, 5), new DateTime(2030, 1, 7), new { ContactID = 79301, Other_AccountID = 793, ProductID = 793, ReservationTypeID = 2 });
            // Three charges on the one stay: 200 + 200 in January and 150 in February.
            foreach (var (id, day, amount) in new[] { (79301, new DateTime(2030, 1, 5), 200m), (79302, new DateTime(2030, 1, 6), 200m), (79303, new DateTime(2030, 2, 6), 150m) })
            {
                await Transaction(id, day, amount, new { ReservationID = 79301, TransferedFrom_ReservationID = 79301, IsTransferred = false, ProductID = 793 });
            }
            // Both caches are cleared after the product and product type rows are written.
            SdlCache.Products = null;
            SdlCache.ProductTypes = null;
            // The posted list selects product type 793.
            var rows = await Rows(mFactory, "KeyStatsYearlyReport?pStartDate=2030-01-01&pBookedBy=true", new List<TypeStruct> { new TypeStruct { TypeID = 793 } });
            var agent = Row(rows, "Agent 793");
            // Columns 1–4 of the agent's row hold January's 400 and February's 150, each followed
            // by a column expected to read 100.
            Assert.Equal(new[] { "400.00", "100", "150.00", "100" }, agent.Skip(1).Take(4));
            // Column 25 holds the year's total, 400 + 150 = 550.
            Assert.Equal("550.00", agent[25]);
        }
        [Fact]
        public async Task InvoicesByProductTypeTotalEachTypesInvoicedLines()
        {
            await Insert("SdlProductTypes", new { ProductTypeID = 731, Name = "Suites 731", IsActive = true });
            await Insert("SdlProducts", new { ProductID = 731, Name = "Suite 731", ProductTypeID = 731, IsActive = true });
            // 150 + 250 = 400 on the July invoice, while August's 999 falls outside the period.
            await Invoice(73101, new DateTime(2028, 7, 3), (73101, 150m, new { ProductID = 731 }), (73102, 250m, new { ProductID = 731 }));
            await Invoice(73102, new DateTime(2028, 8, 3), (73103, 999m, new { ProductID = 731 }));
            SdlCache.Products = null;
            SdlCache.ProductTypes = null;
            var rows = await Rows(mFactory, "GetInvoicesByProdTypeReport?pStartDate=2028-07-01&pEndDate=2028-07-31&pByEffective=true");
            var suites = Row(rows, "Suites 731");
            // The type's row shows 400 in column 3 and in its last column.
            Assert.Equal("400.00", suites[3]);
            Assert.Equal("400.00", suites.Last());
        }
        [Fact]
        public async Task CommissionsOutstandingAreTheUnpaidUninvoicedCommissionsOfOthersBookings()
        {
            await Insert("SdAccounts", new { AccountID = 811, Name = "Agent 811", AccountTypeID = 3 });
            // Reservation 81001 is booked with Other_AccountID 810 and Agent_AccountID 811.
            await Reservation(81001, new DateTime(2030, 4, 10), new DateTime(2030, 4, 12), new { Other_AccountID = 810, Agent_AccountID = 811 });
            var commission = new { ReservationID = 81001, AccountID = 811, ExpenseTypeID = 2, IsIncome = false, VenueID = 0 };
            // An unpaid commission to the agent, expected in the report.
            await Transaction(81001, new DateTime(2030, 4, 10), -60m, new { commission.ReservationID, commission.AccountID, commission.ExpenseTypeID, commission.IsIncome, commission.VenueID, CommissionPaid = false });
            // The same kind of commission, but marked paid, so its -99 must not appear.
            await Transaction(81002, new DateTime(2030, 4, 11), -99m, new { commission.ReservationID, commission.AccountID, commission.ExpenseTypeID, commission.IsIncome, commission.VenueID, CommissionPaid = true });
            var rows = await Rows(mFactory, "GetCommissionsOutstandingReport");
            Assert.Contains("-60.00", Row(rows, "Agent 811"));
            Assert.DoesNotContain(rows, r => r.Contains("-99.00"));
        }
        [Fact]
        public async Task CommissionsPaidAreTheCommissionsAndAllowancesMarkedPaid()
        {
            await Insert("SdAccounts", new { AccountID = 812, Name = "Agent 812", AccountTypeID = 3 });
            // Two paid rows: expense types 2 and 6.
            await Transaction(81201, new DateTime(2030, 5, 10), -70m, new { AccountID = 812, ExpenseTypeID = 2, CommissionPaid = true, VenueID = 0 });
            await Transaction(81202, new DateTime(2030, 5, 11), -30m, new { AccountID = 812, ExpenseTypeID = 6, CommissionPaid = true, VenueID = 0 });
            // An unpaid commission, so it must not be listed as paid.
            await Transaction(81203, new DateTime(2030, 5, 12), -99m, new { AccountID = 812, ExpenseTypeID = 2, CommissionPaid = false, VenueID = 0 });
            var rows = await Rows(mFactory, "GetCommissionsPaidReport");
            // The two paid transactions give exactly two rows naming the agent, one of them with
            // the -30 of expense type 6.
            Assert.Equal(2, rows.Count(r => r.Contains("Agent 812")));
            Assert.Contains(rows, r => r.Contains("Agent 812") && r.Contains("-30.00"));
            Assert.DoesNotContain(rows, r => r.Contains("Agent 812") && r.Contains("-99.00"));
        }
        [Fact]
        public async Task IncomeAnalysisIsEachStaysMonthEndIncome()
        {
            // Month end 820 closes on 30 June.
            await Insert("SdlMonthEnds", new { MonthEndID = 820, MonthEndDate = new DateTime(2030, 6, 30, 23, 59, 59) });
            await Contact(82001, "Hal", "Income");
            await Reservation(82001, new DateTime(2030, 6, 10), new DateTime(2030, 6, 12), new { ContactID = 82001 });
            await Transaction(82001, new DateTime(2030, 6, 10), 300m, new { ReservationID = 82001, ProductID = 1, MonthEndID = 820 });
            await Transaction(82002, new DateTime(2030, 6, 11), 200m, new { ReservationID = 82001, ProductID = 1, MonthEndID = 820 });
            // This one belongs to month end 821, so its 999 must stay out.
            await Transaction(82003, new DateTime(2030, 7, 11), 999m, new { ReservationID = 82001, ProductID = 1, MonthEndID = 821 });
            var rows = await Rows(mFactory, "MonthEndIncomeAnalysisReport?pMonthEndID=820");
            // The first seven columns: the reservation, its arrival and departure written
            // day/month/year, "Income", two empty cells, and 300 + 200 = 500.
            Assert.Equal(new[] { "82001", "10/06/2030", "12/06/2030", "Income", "", "", "500.00" }, Row(rows, "82001").Take(7));
            // The last cell of the month's total row is 500 as well.
            Assert.Equal("500.00", Row(rows, "GP Income for the month").Last());
        }
        [Fact]
        public async Task TopTourOperatorsRankTheBookersByTheirStaysRevenue()
        {
            await Insert("SdAccounts", new { AccountID = 830, Name = "Tours 830", AccountTypeID = 4 });
            await Insert("SdlProductTypes", new { ProductTypeID = 830, Name = "Rooms 830", ProductTypeType = 0, IsActive = true });
            await Insert("SdlProducts", new { ProductID = 830, Name = "Room 830", ProductTypeID = 830, IsActive = true });
            // Two nights for the default two adults.
            await Reservation(83001, new DateTime(2030, 8, 10), new DateTime(2030, 8, 12), new { Other_AccountID = 830, ProductID = 830, ReservationTypeID = 2 });
            // One night for one adult.
            await Reservation(83002, new DateTime(2030, 8, 11), new DateTime(2030, 8, 12), new { Other_AccountID = 830, ProductID = 830, ReservationTypeID = 2, Adults = 1 });
            await Transaction(83001, new DateTime(2030, 8, 10), 400m, new { ReservationID = 83001, ProductID = 830 });
            await Transaction(83002, new DateTime(2030, 8, 11), 100m, new { ReservationID = 83002, ProductID = 830 });
            // Pax 2 + 1 = 3, bed nights 2 × 2 + 1 × 1 = 5, rooms 2, revenue 400 + 100 = 500, and
            // 500 / 5 = 100 per bed night.
            var rows = await Rows(mFactory, "GetTopTourOperatorReport?pIncludeCompTypes=false&pStartDate=2030-08-01&pEndDate=2030-08-31", new List<TypeStruct> { new TypeStruct { TypeID = 830 } });
            // A page each for the ranking by bed nights, revenue and yield: pax, bed nights, rooms, revenue, revenue a bed night.
            Assert.All(rows.Where(r => r.Contains("Tours 830")), r => Assert.Equal(new[] { "Tours 830", "3", "5", "2", "500.00", "100.00" }, r));
            // Exactly three rows may name the operator, one for each ranking page, and each one
            // must match the full row above.
            Assert.Equal(3, rows.Count(r => r.Contains("Tours 830")));
        }
        [Fact]
        public async Task AnEmployeesSecurityReportMarksTheRightsGranted()
        {
            await Insert("SdlAppSecurities", new { AppSecurityID = 840, Name = "Refunds 840", Description = "May refund" });
            await Insert("SdlAppSecurities", new { AppSecurityID = 841, Name = "Voids 841", Description = "May void" });
            // The cached rights are cleared once both rows exist.
            SdlCache.AppSecurities = null;
            // Only right 840 is in the posted list.
            var rows = await Rows(mFactory, "GetEmployeeReport?pUserID=3", new List<int> { 840 });
            // The granted right's row starts "Yes"; the next line checks that 841 reads "No". Both
            // rows then give the right's ID, name and description.
            Assert.Equal(new[] { "Yes", "840", "Refunds 840", "May refund" }, Row(rows, "Refunds 840"));
            Assert.Equal(new[] { "No", "841", "Voids 841", "May void" }, Row(rows, "Voids 841"));
        }
        [Fact]
        public async Task AStockTakeSheetRecordsEachProductsCountAndCompletesTheStockTake()
        {
            // A stock item with MeasurementTypeID 0.
            await Insert("SdlProducts", new { ProductID = 850, Name = "Flour 850", IsActive = true, StockItem = true, MeasurementTypeID = 0 });
            await Insert("SdlStockSchedule", new { ScheduleID = 850, StorageAreaID = 850, IsActive = true, IsCompleted = false });
            // The product's stock take line on schedule 850, which is still open.
            await Insert("SdlStockTake", new { ScheduleID = 850, ProductID = 850, StorageAreaID = 850 });
            SdlCache.Products = null;
            byte[] sheet;
            using (var book = new ClosedXML.Excel.XLWorkbook())
            {
                var counts = book.AddWorksheet("Stock take");
                // The sheet has the "Product" header in A7, the product's name in A8, and its
                // count of 12.6 in D8.
                counts.Cell(7, 1).Value = "Product";
                counts.Cell(8, 1).Value = "Flour 850";
                counts.Cell(8, 4).Value = 12.6;
                using var stream = new MemoryStream();
                book.SaveAs(stream);
                sheet = stream.ToArray();
            }
            // Posted as an uploaded xlsx file for schedule 850 and storage area 850 by user 3.
            var answer = JsonConvert.DeserializeObject<MessagesResponseStruct>(await Call(mFactory, "ImportStockTake?pStockTakeScheduleID=850&pStorageAreaID=850&pActiveUserID=3", new PostedFile { FileName = "count.xlsx", Data = sheet }));
            // Result must be true; otherwise the returned messages become the failure text.
            Assert.True(answer.Result, string.Join(" ", answer.Messages));
            using IDatabase DB = DatabaseHandler.GetDatabaseHandler();
            // Reads the units recorded on the line and the schedule's IsCompleted flag together,
            // in one row.
            DB.CreateCommand("SELECT UnitsRecorded, (SELECT IsCompleted FROM SdlStockSchedule WHERE ScheduleID = 850) FROM SdlStockTake WHERE ScheduleID = 850 AND ProductID = 850");
            using var row = await DB.ExecuteReader();
            Assert.True(await row.ReadAsync());
            // The count of 12.6 is expected back as 12.
            Assert.Equal(12m, Convert.ToDecimal(row.GetValue(0)));
            // The schedule is now completed.
            Assert.True(Convert.ToBoolean(row.GetValue(1)));
        }
        [Fact]
        public async Task DepositsOnHandAtMonthEndAreThoseHeldBroughtForward()
        {
            // Arrives in October, with a deposit captured on 20 September.
            await Reservation(86001, new DateTime(2030, 10, 15), new DateTime(2030, 10, 17));
            // Arrives on 25 September, so its deposit was already applied before October.
            await Reservation(86002, new DateTime(2030, 9, 25), new DateTime(2030, 9, 27));
            await Deposit(86001, 86001, new DateTime(2030, 9, 20), new DateTime(2030, 10, 15), -430m);
            await Deposit(86002, 86002, new DateTime(2030, 9, 20), new DateTime(2030, 9, 25), -210m);
            var rows = await Rows(mFactory, "OnHandAtMonthEndReport?pStartDate=2030-10-01");
            // Column 2 of the row labelled "Deposits Applied" holds the October deposit of -430.
            Assert.Equal("-430.00", Row(rows, "Deposits Applied")[2]);
            Assert.Contains(rows, r => r.Contains("86001") && r.Contains("-430.00"));
            // 86002's deposit fell due in September, so it is not among October's deposits.
            Assert.DoesNotContain(rows, r => r.Contains("86002"));
        }
        [Fact]
        public async Task ADepositCapturedAfterTheMonthButAppliedInItIsNotCarriedForward()
        {
            await Reservation(86101, new DateTime(2031, 1, 20), new DateTime(2031, 1, 22));
            // Captured on 3 February but falling due on 20 January. It was never on hand at
            // January's end, so nothing is carried forward.
            await Deposit(86101, 86101, new DateTime(2031, 2, 3), new DateTime(2031, 1, 20), -150m);
            var rows = await Rows(mFactory, "OnHandAtMonthEndReport?pStartDate=2031-01-01");
            Assert.Equal("0.00", Row(rows, "Deposits Carried Forward")[2]);
        }
        [Fact]
        public async Task AnUnallocatedRetainedCreditOfTheMonthIsAppliedInIt()
        {
            // Payment type 31 is named before the credit that uses it.
            await Insert("SdlPaymentTypes", new { PaymentTypeID = 31, Name = "Retained Credit", ShowRefund = false });
            // An unallocated credit of -75 on 4 March, inside the month of the report.
            await Transaction(86201, new DateTime(2031, 3, 4), -75m, new { PaymentTypeID = 31, CreditNotePaid = false, VenueID = 0, Refunded = false, Comments = "Credit 86201" });
            var rows = await Rows(mFactory, "OnHandAtMonthEndReport?pStartDate=2031-03-01");
            // The applied sheet's unallocated credits: its heading is the third of the four sheets', up to its grand total.
            int applied = rows.Select((r, i) => (r, i)).Where(x => x.r[0] == "Unallocated Retained Credits").ElementAt(2).i;
            // Scans from the third heading up to the next row containing "Grand Total". A match on
            // another sheet therefore does not count. ElementAt throws if fewer than three
            // headings exist.
            Assert.Contains(rows.Skip(applied).TakeWhile(r => !r.Contains("Grand Total")), r => r.Contains("Credit 86201") && r.Contains("-75.00"));
        }
        [Fact]
        public async Task TheSummarisedPastelExportOfAMonthEndIsAZipOfItsGLTotals()
        {
            await Insert("SdlMonthEnds", new { MonthEndID = 870, MonthEndDate = new DateTime(2030, 11, 30, 23, 59, 59) });
            // Maps product 870 to GL account 1000/870.
            await Insert("SdlGLCodes", new { GLCodeID = 870, ProductID = 870, GLAccount = "1000/870" });
            await Transaction(87001, new DateTime(2030, 11, 3), 115m, new { ProductID = 870, Tax1 = 15m, MonthEndID = 870 });
            await Transaction(87002, new DateTime(2030, 11, 4), 230m, new { ProductID = 870, Tax1 = 30m, MonthEndID = 870 });
            // Belongs to month end 871, so it is not in month end 870's export.
            await Transaction(87003, new DateTime(2030, 12, 4), 999m, new { ProductID = 870, Tax1 = 0m, MonthEndID = 871 });
            // The month end export is requested summarised, and it comes back as the bytes of a
            // zip, as JSON.
            byte[] zip = JsonConvert.DeserializeObject<byte[]>(await Call(mFactory, "DownloadZipFile?pPastelExportID=870&pSummarise=true&pGroupAccounts=false&pMonthEndFilter=0&pIsDayEnd=false"));
            using var archive = new System.IO.Compression.ZipArchive(new MemoryStream(zip));
            // Assert.Single requires exactly one entry in the zip.
            using var reader = new StreamReader(Assert.Single(archive.Entries).Open());
            // The summarised line for account 1000/870 carries the month end date, 115 + 230 = 345
            // and tax 15 + 30 = 45.
            Assert.Contains("30/11/2030,Charges,1000/870,,Charges,345.00,45.00", reader.ReadToEnd());
        }
        [Fact]
        public async Task InvoicesByProductTotalEachProductsInvoicedLinesByDay()
        {
            await Insert("SdlProductTypes", new { ProductTypeID = 890, Name = "Bar 890", IsActive = true });
            await Insert("SdlProducts", new { ProductID = 890, Name = "Beer 890", ProductTypeID = 890, IsActive = true });
            // 30 + 45 = 75 on the February invoice, while March's 999 falls outside the period.
            await Invoice(89001, new DateTime(2031, 2, 2), (89001, 30m, new { ProductID = 890 }), (89002, 45m, new { ProductID = 890 }));
            await Invoice(89002, new DateTime(2031, 3, 2), (89003, 999m, new { ProductID = 890 }));
            SdlCache.Products = null;
            SdlCache.ProductTypes = null;
            var rows = await Rows(mFactory, "InvoicesByProdReport?pStartDate=2031-02-01&pEndDate=2031-02-28&pByEffective=true");
            // The product's row is found by the text "Beer 890 - ", and its figure appears in
            // column 2 and in its last column.
            var beer = Row(rows, "Beer 890 - ");
            Assert.Equal("75.00", beer[2]);
            Assert.Equal("75.00", beer.Last());
        }
    }
}
