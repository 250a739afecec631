/*
 * Runs the property server's report endpoints end to end against rows that each test inserts.
 * Every test takes ids from its own number range, and where a report reads a cached list it sets
 * that cache to null after the inserts. It then fetches one report and checks chosen cells. Rows
 * turns a report into rows of string cells, and Row picks one of them by a text found in it. Most
 * checks read a cell at a fixed column index, so a change to a report's layout moves what they
 * read. A few tests call report classes in-process instead of an endpoint, or round-trip a
 * ClosedXML workbook; amounts come back with two decimals and thousands separators, and dates as
 * day/month/year.
 */
using System.IO;
using Infrastructure.Common.Structs;

namespace Tests
{
    /// <summary>
    /// The debtor, cash-up, conference, company and close reports, a job each: rows made up for it, its
    /// endpoint called on the property server, a figure checked.
    /// </summary>
    public class DebtorAndCashupReportTests : ServerTests<DatabaseTests.PropertyServer>
    {
        /// <summary>
        /// xUnit creates the class afresh for each test, so this constructor runs before every test
        /// in it.
        /// </summary>
        public DebtorAndCashupReportTests(DatabaseTests.PropertyServer pFactory) : base(pFactory)
        {
            // ActiveVenue is static and shared by every test, so it is set to null here to keep a
            // venue set by an earlier test from carrying into this one.
            SdlCache.ActiveVenue = null;
        }

        /// <summary>
        /// Links a contact, an account with a commission and a rate name through one SxAccountRates
        /// row. The account's row must then give the rate name in column 1 and the commission in
        /// column 2. Column 3 holds the contact's first and last names joined by a space, and
        /// column 4 the account's user name.
        /// </summary>
        [Fact]
        public async Task AgentRatesAreEachAccountsRatesWithItsCommissionAndContact()
        {
            await Insert("SdContacts", new { ContactID = 71101, Firstname = "Amy", Lastname = "Agent", IsActive = true });
            await Insert("SdAccounts", new { AccountID = 71101, Name = "Agent Rates Travel", Commission = 12.5m, ContactID = 71101, UserName = "amy@agents.example", IsActive = true });
            await Insert("SdlRateNames", new { RateNameID = 71101, Name = "Agent Rack" });
            await Insert("SxAccountRates", new { AccountID = 71101, RateNameID = 71101 });
            // The accounts cache is set to null after the account is inserted and before the
            // report runs, so no cached list made without the new account is used.
            SdlCache.Accounts = null;
            var row = Row(await Rows("GetAgentRatesReport"), "Agent Rates Travel");
            Assert.Equal(new[] { "Agent Rack", "Amy Agent", "amy@agents.example" }, new[] { row[1], row[3], row[4] });
            // Only the start of the cell is checked, so the commission passes whether it is
            // printed as 12.5 or with more decimals, such as 12.50.
            Assert.StartsWith("12.5", row[2]);
        }

        /// <summary>
        /// The reservation is inactive, and all three of its transactions are linked to one invoice
        /// id through SxInvoiceTransaction. The request covers the whole month for processed guest
        /// lines, with pPayBy and pRefunds left at -1.
        /// </summary>
        [Fact]
        public async Task ProcessedRefundsAreTheInvoicedTransactionsOfSettledClosedReservations()
        {
            await Insert("SdContacts", new { ContactID = 71201, Firstname = "Rita", Lastname = "Refund", IsActive = true });
            await Insert("SdReservations", new { ReservationID = 71201, DateArrival = new DateTime(2027, 8, 3), DateDepart = new DateTime(2027, 8, 5), IsActive = false, IsConference = false, ContactID = 71201 });
            // A charge of 100, a payment of -150 and a line of 50, so the folio nets to 100 - 150
            // + 50 = 0.
            decimal[] amounts = { 100m, -150m, 50m };
            string[] comments = { "A room", "B payment", "C refund" };
            for (int i = 0; i < 3; i++)
            {
                await Insert("SdTransactions", new { TransactionID = 71201 + i, DateCreated = new DateTime(2027, 8, 4), DateEffective = new DateTime(2027, 8, 4), Amount = amounts[i], Quantity = 1, UserID = 3, ReservationID = 71201, ContactID = 71201, Comments = comments[i] });
                await Insert("SxInvoiceTransaction", new { InvoiceID = 71201, TransactionID = 71201 + i, DateCreated = new DateTime(2027, 8, 6), IsCancelled = false });
            }
            var rows = await Rows("GetRefundsReport?pStartDate=2027-08-01&pEndDate=2027-08-31&pProcessed=true&pUnprocessed=false&pAll=false&pAccount=false&pCompany=false&pGuest=true&pPayBy=-1&pRefunds=-1");
            // The folio's heading ends with the contact's first and last names, then a hyphen and
            // the reservation id.
            Assert.Contains(rows, r => r[0].EndsWith("Rita Refund-71201"));
            // The amount of the 50 line is read from column 1 of the row that carries its comment.
            Assert.Equal("50.00", Row(rows, "C refund")[1]);
        }

        /// <summary>
        /// Seeds a referral, a product with a description, a booking user and one 300 charge on the
        /// reservation. It then asks for the bookings created over the first two days of the month,
        /// with pFilter off.
        /// </summary>
        [Fact]
        public async Task BookingsAreTheReservationsCreatedInThePeriodWithTheirAccommodationValue()
        {
            await Insert("SdlReferals", new { ReferalID = 71301, Name = "Walk in 71301" });
            await Insert("SdlProductTypes", new { ProductTypeID = 71301, Name = "Rooms 71301", ProductTypeType = 0, IsActive = true });
            await Insert("SdlProducts", new { ProductID = 71301, Name = "Room 71301", Description = "Sea room", ProductTypeID = 71301 });
            await Insert("SdContacts", new { ContactID = 71301, Firstname = "Bob", Lastname = "Booker", IsActive = true });
            // The reservation is created at 15:00 on the last day of the period, so it is listed
            // only if the end date takes in the whole of that day.
            await Insert("SdReservations", new { ReservationID = 71301, DateArrival = new DateTime(2027, 9, 10), DateDepart = new DateTime(2027, 9, 12), DateCreated = new DateTime(2027, 9, 2, 15, 0, 0), IsActive = true, IsConference = false, IsConfRoom = false, NoShow = false, ReservationStatusID = 1, Adults = 2, Child1 = 0, Child2 = 0, Child3 = 0, ContactID = 71301, ProductID = 71301, ReferalID = 71301, UserID = 71301 });
            // The user row comes after the reservation that names it; order does not matter here,
            // since the report reads both only when it is called.
            await Insert("SdUsers", new { UserID = 71301, Username = "clerk71301", FirstName = "Cle", LastName = "Rk71301", IsActive = true });
            await Insert("SdTransactions", new { TransactionID = 71301, DateCreated = new DateTime(2027, 9, 2), DateEffective = new DateTime(2027, 9, 10), Amount = 300m, Quantity = 1, UserID = 3, ReservationID = 71301, ContactID = 71301, ProductID = 71301 });
            var row = Row(await Rows("BookingsAndCancellationsReport?pStartDate=2027-09-01&pEndDate=2027-09-02&pFilter=false"), "Booker");
            // The row opens with the reservation id, then the product's description rather than
            // its name.
            Assert.Equal(new[] { "71301", "Sea room" }, row.Take(2));
            Assert.Contains("Walk in 71301", row);
            // The user who made the booking.
            Assert.Contains("Rk71301 Cle", row);
            // The 300 charge must show in exactly two cells of the row; which two columns they are
            // is left unchecked.
            Assert.Equal(2, row.Count(c => c == "300.00"));
        }

        /// <summary>
        /// A conference reservation carries the group name, and a venue reservation under it books
        /// the hall from the 5th to the 6th for 40 adults with set times. The week asked for starts
        /// on the 4th, and out-of-service items are left out.
        /// </summary>
        [Fact]
        public async Task WeeklyFunctionSummaryPutsEachVenueBookingUnderItsDay()
        {
            await Insert("SdlProductTypes", new { ProductTypeID = 71401, Name = "Halls 71401", ProductTypeType = 2, IsActive = true });
            await Insert("SdlProducts", new { ProductID = 71401, Name = "Hall 71401", Description = "Hall 71401", ProductTypeID = 71401, IsActive = true });
            await Insert("SdReservations", new { ReservationID = 71400, DateArrival = new DateTime(2027, 10, 5), DateDepart = new DateTime(2027, 10, 5), IsActive = true, IsConference = true, IsConfRoom = false, ReservationStatusID = 1, GroupName = "Smith Wedding 71400" });
            await Insert("SdReservations", new { ReservationID = 71401, Conf_ReservationID = 71400, DateArrival = new DateTime(2027, 10, 5), DateDepart = new DateTime(2027, 10, 6), IsActive = true, IsConference = false, IsConfRoom = true, ReservationStatusID = 1, ProductID = 71401, Adults = 40, StartTime = "09:00", EndTime = "17:00" });
            // Both product caches are set to null after the hall and its type are inserted, so the
            // report does not work from lists that lack them.
            SdlCache.Products = null;
            SdlCache.ProductTypes = null;
            var rows = await Rows("WeeklyFunctionSummaryReport?pStartDate=2027-10-04&pInclOutOfService=false");
            var venue = rows.FindIndex(r => r[0] == "Hall 71401");
            // When the hall's row is missing, the failure message prints the whole grid, one line
            // per row with cells split by bars, to show what the report returned.
            Assert.True(venue >= 0, string.Join("\n", rows.Select(r => string.Join("|", r))));
            // The 4th is column 1: the booking stands under the 5th and the 6th.
            Assert.Equal(new[] { "", "Ref No - 71400", "Ref No - 71400", "" }, rows[venue].Skip(1).Take(4));
            // Detail rows follow the hall's heading row: the first holds the group name under the
            // 5th, and the second the adult count under the 5th. Four rows down, the start and end
            // times sit under the 6th.
            Assert.Equal("Smith Wedding 71400", rows[venue + 1][2]);
            Assert.StartsWith("40", rows[venue + 2][2]);
            Assert.Equal("09:00 - 17:00", rows[venue + 4][3]);
        }

        /// <summary>
        /// The two lines on invoice 71501, which has no account, give quantity 1 + 2 = 3, tax 15 +
        /// 30 = 45 and gross 115 + 230 = 345, so net 345 - 45 = 300. The 999 line sits on an
        /// invoice with an account, and must stay out of every sum.
        /// </summary>
        [Fact]
        public async Task DepartmentalIncomeSumsTheGuestsInvoicedChargesOfEachProduct()
        {
            await Insert("SdlProducts", new { ProductID = 71501, Name = "Spa 71501", Description = "Massage", ProductTypeID = 71501 });
            await Insert("SdInvoices", new { InvoiceID = 71501, IssueDate = new DateTime(2027, 11, 3), DateCreated = new DateTime(2027, 11, 3), IsCancelled = false });
            await Insert("SdInvoices", new { InvoiceID = 71502, IssueDate = new DateTime(2027, 11, 3), DateCreated = new DateTime(2027, 11, 3), IsCancelled = false, AccountID = 71501 });
            var lines = new[] { (ID: 71501, Invoice: 71501, Amount: 115m, Tax: 15m, Quantity: 1), (ID: 71502, Invoice: 71501, Amount: 230m, Tax: 30m, Quantity: 2), (ID: 71503, Invoice: 71502, Amount: 999m, Tax: 9m, Quantity: 9) };
            foreach (var line in lines)
            {
                await Insert("SdTransactions", new { TransactionID = line.ID, DateCreated = new DateTime(2027, 11, 2), DateEffective = new DateTime(2027, 11, 2), Amount = line.Amount, Tax1 = line.Tax, Quantity = line.Quantity, UserID = 3, ProductID = 71501 });
                await Insert("SxInvoiceTransaction", new { InvoiceID = line.Invoice, TransactionID = line.ID, DateCreated = new DateTime(2027, 11, 3), IsCancelled = false });
            }
            // The account is put on the third transaction by a direct UPDATE after the loop. That
            // line then belongs to an account both through its invoice and by itself.
            using (var DB = DatabaseHandler.GetDatabaseHandler())
            {
                DB.CreateCommand("UPDATE SdTransactions SET AccountID = 71501 WHERE TransactionID = 71503");
                await DB.ExecuteNonQuery();
            }
            // The product's row is labelled by its name and description joined by " - ". Columns 1
            // to 4 must read 3, 300.00, 45.00 and 345.00, as worked out above.
            var row = Row(await Rows("GetDepartmentalIncomeForAllReport?pStartDate=2027-11-01&pEndDate=2027-11-30&pEntity=1&pEffective=0"), "Spa 71501 - Massage");
            Assert.Equal(new[] { "3", "300.00", "45.00", "345.00" }, row.Skip(1).Take(4));
        }

        /// <summary>
        /// The issue date is taken 45 days before today, so the invoice falls in the same ageing
        /// column on whatever day the test runs.
        /// </summary>
        [Fact]
        public async Task AgedAnalysisAgesEachInvoicesBalanceByItsIssueDate()
        {
            DateTime issued = DateTime.Today.AddDays(-45);
            await Insert("SdAccounts", new { AccountID = 71601, Name = "Aged Debtor 71601", AccountTypeID = 1, IsActive = true });
            await Insert("SdInvoices", new { InvoiceID = 71601, AccountID = 71601, IssueDate = issued, DateCreated = issued, IsCancelled = false, Comments = "Conference 71601" });
            await Insert("SdTransactions", new { TransactionID = 71601, DateCreated = issued, DateEffective = issued, Amount = 500m, Quantity = 1, UserID = 3, AccountID = 71601 });
            await Insert("SdTransactions", new { TransactionID = 71602, DateCreated = issued, DateEffective = issued, BankDate = issued, Amount = -200m, Quantity = 1, UserID = 3, AccountID = 71601, PaymentTypeID = 1 });
            await Insert("SxInvoiceTransaction", new { InvoiceID = 71601, TransactionID = 71601, Amount = 500m, DateCreated = issued, IsCancelled = false, IsAllocated = false });
            // Both lines are linked to the invoice, so its balance is 500 - 200 = 300. At 45 days
            // old that 300 lands in the 30-day column, and current and the older columns stay
            // 0.00.
            await Insert("SxInvoiceTransaction", new { InvoiceID = 71601, TransactionID = 71602, Amount = -200m, DateCreated = issued, IsCancelled = false, IsAllocated = false });
            // pBookedBy names the account, and the row is found by the invoice's comment, not by
            // the account name.
            var row = Row(await Rows("AgedAnalysisInvoicesReport?pBookedBy=71601&pAll=false&pGuest=false&pCompany=true&pInclContact=false"), "Conference 71601");
            // Charges, allocated and balance, then current, 30, 60, 90 and 120 days.
            Assert.Equal(new[] { "500.00", "-200.00", "300.00", "0.00", "300.00", "0.00", "0.00", "0.00" }, row.Skip(5).Take(8));
        }

        /// <summary>
        /// The 500 charge is linked to the invoice, but the -50 payment is booked only to the
        /// account, with no invoice link. The debtor's balance must still take it off: 500 - 50 =
        /// 450.
        /// </summary>
        [Fact]
        public async Task TheDebtorsStatementBalanceIsItsInvoicesLessItsPayments()
        {
            DateTime issued = DateTime.Today.AddDays(-45);
            await Insert("SdAccounts", new { AccountID = 71651, Name = "Statement Co 71651", AccountTypeID = 1, IsActive = true });
            await Insert("SdInvoices", new { InvoiceID = 71651, AccountID = 71651, IssueDate = issued, DateCreated = issued, IsCancelled = false });
            await Insert("SdTransactions", new { TransactionID = 71651, DateCreated = issued, DateEffective = issued, Amount = 500m, Quantity = 1, UserID = 3, AccountID = 71651 });
            await Insert("SxInvoiceTransaction", new { InvoiceID = 71651, TransactionID = 71651, Amount = 500m, DateCreated = issued, IsCancelled = false, IsAllocated = false });
            await Insert("SdTransactions", new { TransactionID = 71652, DateCreated = issued, DateEffective = issued, BankDate = issued, Amount = -50m, Quantity = 1, UserID = 3, AccountID = 71651, PaymentTypeID = 2 });
            // The balance to date that the statements and the accounts report show.
            Assert.Equal(450m, Assert.Single(await SdhDebtor.GetDebtorAgeingDebtorsAsync(), D => D.AccountID == 71651).Balance);
        }

        /// <summary>
        /// Two closes are inserted a day apart, and the report asks for the later one, pExportId
        /// 71701, with the invoice's day as the close date and an opening balance of 0.
        /// </summary>
        [Fact]
        public async Task TheSelectedCompanysExportListsItsInvoicedSales()
        {
            foreach (int id in new[] { 71700, 71701 })
            {
                // id - 71699 turns the two ids into the 1st and 2nd of the month for both the
                // close date and the creation date.
                await Insert("SdlAccountingExports", new { AccountingExportID = id, DateClosed = new DateTime(2028, 1, id - 71699), DateCreated = new DateTime(2028, 1, id - 71699) });
            }
            await Insert("SdAccounts", new { AccountID = 71701, Name = "Exported Co 71701", AccountTypeID = 1, IsActive = true });
            await Insert("SdInvoices", new { InvoiceID = 71701, AccountID = 71701, IssueDate = new DateTime(2028, 1, 2), DateCreated = new DateTime(2028, 1, 2), IsCancelled = false, Pastel_ExportID = 1, Comments = "Export 71701" });
            await Insert("SdTransactions", new { TransactionID = 71701, DateCreated = new DateTime(2028, 1, 2), DateEffective = new DateTime(2028, 1, 2), Amount = 115m, Tax1 = 15m, Tax1Perc = 15m, Quantity = 1, UserID = 3, AccountID = 71701, ProductID = 1, Pastel_ExportID = 1 });
            await Insert("SxInvoiceTransaction", new { InvoiceID = 71701, TransactionID = 71701, Amount = 115m, DateCreated = new DateTime(2028, 1, 2), IsCancelled = false, IsAllocated = false });
            // The account name is searched for with its surrounding quotes, as the report's cell
            // holds it quoted.
            var row = Row(await Rows("SelectedCompanyReport?pExportId=71701&pSummarise=false&pCloseDate=2028-01-02&pOpenBal=0&pAccount=71701"), "\"Exported Co 71701\"");
            // Column 0 is the invoice date in day/month/year, column 2 the invoice id and column 8
            // must read 1. The last non-empty cell is the gross 115, which includes its 15 tax.
            Assert.Equal(new[] { "02/01/2028", "71701", "1", "115.00" }, new[] { row[0], row[2], row[8], row.Last(c => c != "") });
        }

        /// <summary>
        /// The reservation arrives after the close date. Its payments are linked to export 71801 by
        /// Pastel_ExportID, which is also the pExportId asked for.
        /// </summary>
        [Fact]
        public async Task DepositsOnHandAreTheClosedPaymentsForLaterStays()
        {
            await Insert("SdContacts", new { ContactID = 71801, Firstname = "Dee", Lastname = "Deposit", IsActive = true });
            await Insert("SdReservations", new { ReservationID = 71801, DateArrival = new DateTime(2028, 3, 10), DateDepart = new DateTime(2028, 3, 12), IsActive = true, ContactID = 71801 });
            // Paid and closed (export 71801) before the close date, effective after it: on hand.
            await Insert("SdTransactions", new { TransactionID = 71801, DateCreated = new DateTime(2028, 2, 20), BankDate = new DateTime(2028, 2, 20), DateEffective = new DateTime(2028, 3, 10), Amount = -500m, Quantity = 1, UserID = 3, ReservationID = 71801, ContactID = 71801, PaymentTypeID = 71801, Pastel_ExportID = 71801 });
            // Effective by the close date: no longer a deposit.
            await Insert("SdTransactions", new { TransactionID = 71802, DateCreated = new DateTime(2028, 2, 20), BankDate = new DateTime(2028, 2, 20), DateEffective = new DateTime(2028, 2, 25), Amount = -70m, Quantity = 1, UserID = 3, ReservationID = 71801, ContactID = 71801, PaymentTypeID = 71801, Pastel_ExportID = 71801 });
            var rows = await Rows("DepositsOnHandReport?pCloseDate=2028-02-28&pExportId=71801");
            // Both payments carry this reservation id. The amount check in column 8 shows that the
            // row picked is the 500 deposit still on hand.
            var row = Row(rows, "71801");
            // Column 1 is the bank date, column 2 the effective date, column 7 the contact's full
            // name and column 8 the amount, with its sign kept.
            Assert.Equal(new[] { "20/02/2028", "10/03/2028", "Dee Deposit", "-500.00" }, new[] { row[1], row[2], row[7], row[8] });
        }

        /// <summary>
        /// One company invoice with a 400 line and a 100 line, cancelled a week after issue with a
        /// reason. The request covers the month with pDateFilter 3.
        /// </summary>
        [Fact]
        public async Task CancelledCompanyInvoicesListTheLinesOfTheCompaniesCancelledInvoices()
        {
            await Insert("SdAccounts", new { AccountID = 71901, Name = "Cancelled Co 71901", AccountTypeID = 1, IsActive = true });
            await Insert("SdInvoices", new { InvoiceID = 71901, AccountID = 71901, IssueDate = new DateTime(2028, 4, 2), DateCreated = new DateTime(2028, 4, 2), CancelDate = new DateTime(2028, 4, 9), IsCancelled = true, UserID = 3, Cancel_UserID = 3, CancelReason = "Wrong company", Comments = "Invoice 71901" });
            foreach (var (id, amount, comments) in new[] { (71901, 400m, "Room night 71901"), (71902, 100m, "Dinner 71901") })
            {
                await Insert("SdTransactions", new { TransactionID = id, DateCreated = new DateTime(2028, 4, 2), DateEffective = new DateTime(2028, 4, 2), Amount = amount, Quantity = 1, UserID = 3, AccountID = 71901, Comments = comments });
                // The invoice links are marked cancelled too, the same as the invoice itself.
                await Insert("SxInvoiceTransaction", new { InvoiceID = 71901, TransactionID = id, Amount = amount, DateCreated = new DateTime(2028, 4, 2), IsCancelled = true });
            }
            var rows = await Rows("GetCancelledCompanyInvoicesReport?pStartDate=2028-04-01&pEndDate=2028-04-30&pDateFilter=3");
            Assert.Contains("400.00", Row(rows, "Room night 71901"));
            // The cancel note is a single cell that starts with the cancel date and ends with the
            // reason.
            Assert.Contains(rows, r => r.Any(c => c.StartsWith("Cancelled on : 09/04/2028") && c.EndsWith("Reason: Wrong company")));
            // The total row sums the invoice's lines: 400 + 100 = 500.
            Assert.Contains("500.00", Row(rows, "Total"));
        }

        /// <summary>
        /// Two deposits are taken before the stay on one company reservation, one effective in May
        /// and the other in June. A May period must list only the first.
        /// </summary>
        [Fact]
        public async Task CompanyDepositsAppliedAreTheCompaniesDepositsEffectiveInThePeriod()
        {
            await Insert("SdlPaymentTypes", new { PaymentTypeID = 72001, Name = "EFT 72001" });
            await Insert("SdAccounts", new { AccountID = 72001, Name = "Deposit Co 72001", AccountTypeID = 1, IsActive = true });
            await Insert("SdlReservationStatuses", new { ReservationStatusID = 72001, Description = "Confirmed 72001", IsActive = true });
            await Insert("SdReservations", new { ReservationID = 72001, DateArrival = new DateTime(2028, 5, 10), DateDepart = new DateTime(2028, 5, 12), IsActive = true, ReservationStatusID = 72001 });
            // The status cache is set to null after the new status is inserted, so the report can
            // show its description.
            SdlCache.ReservationStatuses = null;
            foreach (var (id, effective, amount) in new[] { (72001, new DateTime(2028, 5, 10), -600m), (72002, new DateTime(2028, 6, 10), -90m) })
            {
                await Insert("SdTransactions", new { TransactionID = id, DateCreated = new DateTime(2028, 4, 1), BankDate = new DateTime(2028, 4, 1), DateEffective = effective, Amount = amount, Quantity = 1, UserID = 3, AccountID = 72001, ReservationID = 72001, PaymentTypeID = 72001, IsDeposit = true, VenueID = 0, Comments = "Deposit " + id });
            }
            var rows = await Rows("CompanyDepositsAppliedReport?pStartDate=2028-05-01&pEndDate=2028-05-31");
            var row = Row(rows, "Deposit 72001");
            // Column 0 holds the reservation id and column 4 the company name; column 9 holds the
            // deposit amount and column 11 the reservation status's description.
            Assert.Equal(new[] { "72001", "Deposit Co 72001" }, new[] { row[0], row[4] });
            Assert.Equal(new[] { "-600.00", "Confirmed 72001" }, new[] { row[9], row[11] });
            Assert.DoesNotContain(rows, r => r.Contains("Deposit 72002"));
        }

        /// <summary>
        /// Two deposits, both held since the 20th of November: one for a stay arriving in
        /// mid-December and one for a stay that arrived in late November. Asked from the 1st of
        /// December, only the first must be listed.
        /// </summary>
        [Fact]
        public async Task DepositsOnHandAtMonthEndWithoutRefundsAreThoseHeldBroughtForward()
        {
            // The payment type has ShowRefund set to false, and neither deposit is marked
            // refunded.
            await Insert("SdlPaymentTypes", new { PaymentTypeID = 72101, Name = "EFT 72101", ShowRefund = false });
            await Insert("SdlReservationStatuses", new { ReservationStatusID = 72101, Description = "Confirmed 72101", IsActive = true });
            // The status cache is set to null after the new status is inserted and before the
            // report runs.
            SdlCache.ReservationStatuses = null;
            foreach (var (id, arrival, amount) in new[] { (72101, new DateTime(2030, 12, 15), -440m), (72102, new DateTime(2030, 11, 25), -220m) })
            {
                // Each reservation departs two days after arrival, and each deposit is effective
                // on its arrival day.
                await Insert("SdReservations", new { ReservationID = id, DateArrival = arrival, DateDepart = arrival.AddDays(2), IsActive = true, ReservationStatusID = 72101, VenueID = 0 });
                await Insert("SdTransactions", new { TransactionID = id, DateCreated = new DateTime(2030, 11, 20), BankDate = new DateTime(2030, 11, 20), DateEffective = arrival, Amount = amount, Quantity = 1, UserID = 3, ReservationID = id, PaymentTypeID = 72101, IsDeposit = true, VenueID = 0, Refunded = false });
            }
            var rows = await Rows("OnHandAtMonthEndExcludingRefundsReport?pStartDate=2030-12-01");
            Assert.Contains(rows, r => r.Contains("72101") && r.Contains("-440.00"));
            Assert.DoesNotContain(rows, r => r.Contains("72102"));
        }

        /// <summary>
        /// A guest reservation sits under a conference reservation whose Conf_ReservationID points
        /// to itself. The guest's folio holds a 1000 charge under the 24-hour type and a 150 charge
        /// under the other type.
        /// </summary>
        [Fact]
        public async Task SalesRevenueByReservationSplitsEachFoliosChargesByProduct()
        {
            await Insert("SdlProductTypes", new { ProductTypeID = 72201, Name = "Rooms 72201", ProductTypeType = 0, Is24Hours = true, IsActive = true });
            await Insert("SdlProductTypes", new { ProductTypeID = 72202, Name = "Drinks 72202", ProductTypeType = 1, Is24Hours = false, IsActive = true });
            await Insert("SdlProducts", new { ProductID = 72201, Name = "Room 72201", ProductTypeID = 72201, IsActive = true });
            await Insert("SdlProducts", new { ProductID = 72202, Name = "Wine 72202", ProductTypeID = 72202, IsActive = true });
            await Insert("SdContacts", new { ContactID = 72201, Firstname = "Sal", Lastname = "Revenue72201", IsActive = true });
            await Insert("SdReservations", new { ReservationID = 72200, Conf_ReservationID = 72200, DateArrival = new DateTime(2031, 3, 4), DateDepart = new DateTime(2031, 3, 6), IsActive = true, IsConference = true, ReservationStatusID = 1, VenueID = 0, Adults = 0, Child1 = 0, Child2 = 0, Child3 = 0 });
            await Insert("SdReservations", new { ReservationID = 72201, Conf_ReservationID = 72200, DateArrival = new DateTime(2031, 3, 4), DateDepart = new DateTime(2031, 3, 6), IsActive = true, ReservationStatusID = 1, VenueID = 0, ProductID = 72201, ContactID = 72201, Adults = 2, Child1 = 0, Child2 = 0, Child3 = 0 });
            foreach (var (id, product, amount) in new[] { (72201, 72201, 1000m), (72202, 72202, 150m) })
            {
                await Insert("SdTransactions", new { TransactionID = id, DateCreated = new DateTime(2031, 3, 4), DateEffective = new DateTime(2031, 3, 4), Amount = amount, Quantity = 1, UserID = 3, ReservationID = 72201, ProductID = product, VenueID = 0 });
            }
            SdlCache.Products = null;
            SdlCache.ProductTypes = null;
            // pInclConf is false, yet the guest's row must still appear. Columns 17 to 20 must
            // then read the 1000 room charge, 0.00, the 150 in its own column and 1000 + 150 =
            // 1,150.00.
            var rows = await Rows("SalesRevResReport?pStartDate=2031-03-01&pEndDate=2031-03-31&pInclConf=false");
            // Accommodation, levies, the wine's own column and the folio's total charges.
            Assert.Equal(new[] { "1,000.00", "0.00", "150.00", "1,150.00" }, Row(rows, "Sal Revenue72201").Skip(17).Take(4));
        }

        /// <summary>
        /// One 800 room charge is invoiced on the departure day, and the report covers the month of
        /// the stay.
        /// </summary>
        [Fact]
        public async Task SalesRevenueByInvoicesOfReservationsSumsTheirInvoicedCharges()
        {
            await Insert("SdlProductTypes", new { ProductTypeID = 72301, Name = "Rooms 72301", ProductTypeType = 0, Is24Hours = true, IsActive = true });
            await Insert("SdlProducts", new { ProductID = 72301, Name = "Room 72301", ProductTypeID = 72301, IsActive = true });
            await Insert("SdContacts", new { ContactID = 72301, Firstname = "Ivy", Lastname = "Invoiced72301", IsActive = true });
            await Insert("SdReservations", new { ReservationID = 72301, DateArrival = new DateTime(2031, 5, 4), DateDepart = new DateTime(2031, 5, 6), IsActive = true, ReservationStatusID = 1, VenueID = 0, ProductID = 72301, ContactID = 72301, Adults = 2, Child1 = 0, Child2 = 0, Child3 = 0 });
            await Insert("SdInvoices", new { InvoiceID = 72301, ReservationID = 72301, IssueDate = new DateTime(2031, 5, 6), DateCreated = new DateTime(2031, 5, 6), IsCancelled = false });
            await Insert("SdTransactions", new { TransactionID = 72301, DateCreated = new DateTime(2031, 5, 4), DateEffective = new DateTime(2031, 5, 4), Amount = 800m, Quantity = 1, UserID = 3, ReservationID = 72301, ProductID = 72301, VenueID = 0 });
            await Insert("SxInvoiceTransaction", new { InvoiceID = 72301, TransactionID = 72301, Amount = 800m, DateCreated = new DateTime(2031, 5, 6), IsCancelled = false });
            SdlCache.Products = null;
            SdlCache.ProductTypes = null;
            var rows = await Rows("SalesRevByInvoicesRESReport?pStartDate=2031-05-01&pEndDate=2031-05-31");
            // The row is picked by the reservation id. Its last three cells must be 0.00, then
            // 800.00 twice.
            var row = Row(rows, "72301");
            Assert.Equal(new[] { "0.00", "800.00", "800.00" }, row.Skip(row.Count - 3));
            // One room night of the 31 days of May: 1/31 of 100.
            Assert.Contains("3.23", Row(rows, "Occupancy Days"));
        }

        /// <summary>
        /// Two accounts each owe 250 on an invoice dated the day before the report date. Only the
        /// AccountTypeID 2 account must appear, with 250.00 in column 7 and its comment in column
        /// 8; the AccountTypeID 1 account must not.
        /// </summary>
        [Fact]
        public async Task PatronAccountsAreTheAgedBalancesOfThePatronTypeAccounts()
        {
            await Insert("SdAccounts", new { AccountID = 72401, Name = "Patron 72401", AccountTypeID = 2, IsActive = true, Comment = "Member" });
            await Insert("SdAccounts", new { AccountID = 72402, Name = "Company 72402", AccountTypeID = 1, IsActive = true });
            foreach (int id in new[] { 72401, 72402 })
            {
                await Insert("SdInvoices", new { InvoiceID = id, AccountID = id, IssueDate = new DateTime(2031, 7, 30), DateCreated = new DateTime(2031, 7, 30), IsCancelled = false });
                await Insert("SdTransactions", new { TransactionID = id, DateCreated = new DateTime(2031, 7, 30), DateEffective = new DateTime(2031, 7, 30), Amount = 250m, Quantity = 1, UserID = 3, AccountID = id, ProductID = 1 });
                await Insert("SxInvoiceTransaction", new { InvoiceID = id, TransactionID = id, Amount = 250m, DateCreated = new DateTime(2031, 7, 30), IsCancelled = false, IsAllocated = false });
            }
            // The accounts cache is set to null after both accounts are inserted, so the report
            // does not use an older list.
            SdlCache.Accounts = null;
            var rows = await Rows("PatronAccountsCustomReport?pStartDate=2031-07-31");
            var row = Row(rows, "Patron 72401");
            Assert.Equal(new[] { "250.00", "Member" }, row.Skip(7).Take(2));
            Assert.DoesNotContain(rows, r => r.Contains("Company 72402"));
        }

        /// <summary>
        /// Builds an .xlsx in memory whose used range is B2:C3 and posts it as a file named
        /// data.xlsx. The table that comes back as JSON is then deserialised into a DataTable.
        /// </summary>
        [Fact]
        public async Task AnImportedSheetIsReadIntoATableOfItsUsedRange()
        {
            byte[] sheet;
            using (var book = new ClosedXML.Excel.XLWorkbook())
            {
                var data = book.AddWorksheet("Data");
                data.Cell(2, 2).Value = "Code";
                data.Cell(2, 3).Value = "Amount";
                data.Cell(3, 2).Value = "A1";
                data.Cell(3, 3).Value = 12.5;
                using var stream = new MemoryStream();
                book.SaveAs(stream);
                // ToArray copies out the stream's whole content whatever its position, so the
                // stream need not be rewound after SaveAs.
                sheet = stream.ToArray();
            }
            var table = JsonConvert.DeserializeObject<System.Data.DataTable>(await Call(mFactory, "ReadFileToDataTable", new PostedFile { FileName = "data.xlsx", Data = sheet }));
            // A count of two means the heading row comes back as a data row, and the empty first
            // row and first column are not part of the table.
            Assert.Equal(2, table.Rows.Count);
            // The second row holds the code, and the number comes back as the text 12.5.
            Assert.Equal(new object[] { "A1", "12.5" }, table.Rows[1].ItemArray);
        }

        /// <summary>
        /// Cash-up 725 gets two payments of -30 and -20 and a sale of 50. A 15 sale from cash-up
        /// 724, reversed in 725, is added after them.
        /// </summary>
        [Fact]
        public async Task TheDetailedCashupListsTheCashupsTransactionsBySection()
        {
            await Insert("SdlPaymentTypes", new { PaymentTypeID = 72501, Name = "Cash 72501" });
            await Insert("SdlProducts", new { ProductID = 72501, Name = "Lunch 72501", ProductTypeID = 1 });
            // The third item of each tuple is read only for the name of its first property, and
            // that name picks which UPDATE runs. The (object) cast gives the three tuples one
            // common type.
            foreach (var (id, amount, more) in new[] { (72501, -30m, (object)new { PaymentTypeID = 72501 }), (72502, -20m, new { PaymentTypeID = 72501 }), (72503, 50m, new { ProductID = 72501 }) })
            {
                await Insert("SdTransactions", new { TransactionID = id, DateCreated = new DateTime(2031, 9, 1), DateEffective = new DateTime(2031, 9, 1), Amount = amount, Quantity = 1, UserID = 3, CashUpNumber = 725, Comments = "Cashup " + id });
                // A fresh handler is opened and disposed on each pass of the loop, once the
                // transaction for that pass has been inserted.
                using var DB = DatabaseHandler.GetDatabaseHandler();
                DB.CreateCommand(more.GetType().GetProperties()[0].Name == "PaymentTypeID" ? "UPDATE SdTransactions SET PaymentTypeID = 72501 WHERE TransactionID = " + id : "UPDATE SdTransactions SET ProductID = 72501 WHERE TransactionID = " + id);
                await DB.ExecuteNonQuery();
            }
            // A sale of an earlier cash-up, cancelled in this one.
            await Insert("SdTransactions", new { TransactionID = 72504, DateCreated = new DateTime(2031, 8, 30), DateEffective = new DateTime(2031, 8, 30), Amount = 15m, Quantity = 1, UserID = 3, CashUpNumber = 724, ProductID = 72501, Cancel_TransactionID = 72504, Reversed_CashUpNumber = 725, Change_UserID = 3, Comments = "Altered 72504" });
            SdlCache.Products = null;
            var detailed = await Rows("GetCashupDetailedReport?pUserID=-1&pCashUpID=725&pExcludeChecked=false");
            // Amounts are read from column 8 of the row that carries each transaction's comment.
            Assert.Equal("50.00", Row(detailed, "Cashup 72503")[8]);
            Assert.Equal(new[] { "-30.00", "-20.00" }, new[] { Row(detailed, "Cashup 72501")[8], Row(detailed, "Cashup 72502")[8] });
            // The payment type's total and the total of all payments both equal -30 + -20 = -50.
            Assert.Equal("-50.00", Row(detailed, "Total Cash 72501")[8]);
            Assert.Equal("-50.00", Row(detailed, "Total Payments")[8]);
            // The reversed 15 sale is counted negated under the altered transactions by user.
            Assert.Equal("-15.00", Row(detailed, "Total Altered Transactions by User")[8]);
        }

        /// <summary>
        /// SxConsCashup rows fold cash-ups 726 and 727 into consolidated number 7260. Cash-up 728
        /// is not folded in, so its 99 sale must not show.
        /// </summary>
        [Fact]
        public async Task TheConsolidatedCashupSumsItsCashupsSales()
        {
            await Insert("SdlProducts", new { ProductID = 72601, Name = "Dinner 72601", ProductTypeID = 1 });
            foreach (var (id, cashup, amount) in new[] { (72601, 726, 40m), (72602, 727, 60m), (72603, 728, 99m) })
            {
                await Insert("SdTransactions", new { TransactionID = id, DateCreated = new DateTime(2031, 10, 1), DateEffective = new DateTime(2031, 10, 1), Amount = amount, Quantity = 1, UserID = 3, CashUpNumber = cashup, ProductID = 72601, Comments = "Consolidated " + id });
            }
            foreach (int cashup in new[] { 726, 727 })
            {
                await Insert("SxConsCashup", new { CashUpNumber = cashup, ConsCashUpNumber = 7260, DateCashedUp = new DateTime(2031, 10, 2) });
            }
            SdlCache.Products = null;
            var rows = await Rows("GetCashupConsolidatedReport?pUserID=-1&pCashUpID=7260&pExcludeChecked=false");
            // Total sales come only from the two folded cash-ups: 40 + 60 = 100.
            Assert.Equal("100.00", Row(rows, "Total Sales")[8]);
            Assert.DoesNotContain(rows, r => r.Contains("Consolidated 72603"));
        }

        /// <summary>
        /// Posts two ready-made lines to the export and opens the workbook it returns. The first
        /// nine cells of each used row on the first sheet are then read as text.
        /// </summary>
        [Fact]
        public async Task ThePostedDepositsSheetHasARowAPostedLine()
        {
            var lines = new List<AccountingSummaryDepositsModel>
            {
                new AccountingSummaryDepositsModel { Folio = "72701", EffectiveDate = "10/11/2031", BankDate = "01/11/2031", CaptureDate = "01/11/2031", PaymentDescription = "EFT", GuestName = "Gus Guest", CompanyName = "Co", Amount = "-1,500.00", RefundAmount = "200.00", CancellationFee = "50.00" },
                new AccountingSummaryDepositsModel { Folio = "Total", Amount = "-1,500.00" }
            };
            // The report type goes into the query string as the integer value of the enum member.
            byte[] sheet = JsonConvert.DeserializeObject<byte[]>(await Call(mFactory, "AccountingSummaryDepositsExport?pReportType=" + (int)Infrastructure.Common.Enums.AccountingSummaryDepositsReportType.DepositsOnHandSummary, lines));
            using var book = new ClosedXML.Excel.XLWorkbook(new MemoryStream(sheet));
            var rows = book.Worksheets.First().RowsUsed().Select(r => r.Cells(1, 9).Select(c => c.GetString()).ToList()).ToList();
            // A heading row starting with Folio is written above the two posted lines.
            Assert.Equal(new[] { "Folio", "72701", "Total" }, rows.Select(r => r[0]));
            // From column 5, the guest and company names share one cell joined by a space. The
            // amount strings come back as plain numbers, so -1,500.00 reads -1500 and 200.00 reads
            // 200.
            Assert.Equal(new[] { "Gus Guest Co", "-1500", "200", "50" }, rows[1].Skip(5));
        }

        /// <summary>
        /// A single sales recon holds 300 of sales and -200 of payments, and the export runs from
        /// that recon to the same one.
        /// </summary>
        [Fact]
        public async Task TheSummaryExportTotalsTheDayEndsPostings()
        {
            await Insert("SdSalesRecon", new { SalesReconID = 728, SalesReconDate = new DateTime(2031, 12, 1), OpeningBalance = 0m, TotalSales = 300m, TotalPayments = -200m, TotalExpenses = 0m, DepositAmount = 0m, DebtorAmount = 0m, GuestAmount = 0m, ClosingBalance = 100m });
            await Insert("SdTransactions", new { TransactionID = 72801, DateCreated = new DateTime(2031, 12, 1), DateEffective = new DateTime(2031, 12, 1), Amount = 300m, Quantity = 1, UserID = 3, ProductID = 1, SalesReconID = 728 });
            await Insert("SdTransactions", new { TransactionID = 72802, DateCreated = new DateTime(2031, 12, 1), DateEffective = new DateTime(2031, 12, 1), Amount = -200m, Quantity = 1, UserID = 3, PaymentTypeID = 1, SalesReconID = 728 });
            var rows = await Rows("GenerateSummaryExportReport?pFromReconID=728&pReconID=728&pReportAccountingType=11&pDisplayRevCentres=false");
            // Sales are read from column 9 of their total row, and payments from column 11 of
            // theirs.
            Assert.Equal("300.00", Row(rows, "Total Sales")[9]);
            Assert.Equal("-200.00", Row(rows, "Total Payments")[11]);
            // The grand total is 300 - 200 = 100, the same as the recon row's closing balance.
            Assert.Equal("100.00", Row(rows, "Grand Total")[9]);
        }

        /// <summary>
        /// Month end 729 holds a 700 charge and a -300 payment on one account, both linked to it by
        /// MonthEndID.
        /// </summary>
        [Fact]
        public async Task TheDebtorMovementOfAMonthEndIsEachFoliosChargesAndPayments()
        {
            await Insert("SdlMonthEnds", new { MonthEndID = 729, MonthEndDate = new DateTime(2032, 1, 31), OpenBalance = 0m });
            await Insert("SdAccounts", new { AccountID = 72901, Name = "Moving Co 72901", AccountTypeID = 1, IsActive = true });
            await Insert("SdTransactions", new { TransactionID = 72901, DateCreated = new DateTime(2032, 1, 5), DateEffective = new DateTime(2032, 1, 5), Amount = 700m, Quantity = 1, UserID = 3, ProductID = 1, AccountID = 72901, MonthEndID = 729 });
            await Insert("SdTransactions", new { TransactionID = 72902, DateCreated = new DateTime(2032, 1, 6), DateEffective = new DateTime(2032, 1, 6), Amount = -300m, Quantity = 1, UserID = 3, PaymentTypeID = 1, AccountID = 72901, MonthEndID = 729 });
            // The automated reports' "Debtor Account Movement" builds it so.
            var rows = Rows(await new TorteBex.Month_End.DebtorMonthlyMovement().GetMonthEndMovementReport(729));
            // From column 8, the account's row reads the 700 charge, two zero columns, the -300
            // payment, another zero and the closing 700 - 300 = 400.
            Assert.Equal(new[] { "700.00", "0.00", "0.00", "-300.00", "0.00", "400.00" }, Row(rows, "Moving Co 72901").Skip(8));
            // The last cell of the carried-forward row equals the one account's 400, since the
            // month end's opening balance is 0.
            Assert.Equal("400.00", Row(rows, "Debtors total carried forward").Last());
        }

        /// <summary>
        /// Two closes fall on the 1st and 2nd. The invoice's two lines of 115 and 85 are linked to
        /// it, leaving 115 + 85 = 200 owing on the account.
        /// </summary>
        [Fact]
        public async Task TheOutstandingDebtorsOfACloseAreTheirExportedInvoicesBalances()
        {
            foreach (int id in new[] { 73000, 73001 })
            {
                await Insert("SdlAccountingExports", new { AccountingExportID = id, DateClosed = new DateTime(2032, 2, id - 72999), DateCreated = new DateTime(2032, 2, id - 72999) });
            }
            await Insert("SdAccounts", new { AccountID = 73001, Name = "Owing Co 73001", AccountTypeID = 1, IsActive = true });
            await Insert("SdInvoices", new { InvoiceID = 73001, AccountID = 73001, IssueDate = new DateTime(2032, 2, 2), DateCreated = new DateTime(2032, 2, 2), IsCancelled = false, Pastel_ExportID = 1 });
            foreach (var (id, amount) in new[] { (73001, 115m), (73002, 85m) })
            {
                await Insert("SdTransactions", new { TransactionID = id, DateCreated = new DateTime(2032, 2, 2), DateEffective = new DateTime(2032, 2, 2), Amount = amount, Quantity = 1, UserID = 3, AccountID = 73001, ProductID = 1, Pastel_ExportID = 1 });
                await Insert("SxInvoiceTransaction", new { InvoiceID = 73001, TransactionID = id, Amount = amount, DateCreated = new DateTime(2032, 2, 2), IsCancelled = false, IsAllocated = false });
            }
            // The automated reports' "Debtors Reports" builds it so.
            var rows = Rows(new TorteBex.Accounting_Close_and_Post.DebtorsReports().GetReport(TorteBex.Accounting_Close_and_Post.DebtorsReports.DebtorType.All, false, 73001, new DateTime(2032, 2, 2)));
            // Column 1 of the account's row holds the 200 still owing.
            Assert.Equal("200.00", Row(rows, "Owing Co 73001")[1]);
        }

        /// <summary>
        /// With no debtor balance making up the close's recorded 500, verification must return
        /// false; an exception would fail the test.
        /// </summary>
        [Fact]
        public async Task VerifyingTheClosesFailsOnAPeriodWhoseDebtorsMissItsCloseBalance()
        {
            // The first close records 500 owing, which no debtor of its reports makes up.
            await Insert("SdlAccountingExports", new { AccountingExportID = 1, DateClosed = new DateTime(2033, 1, 31), DateCreated = new DateTime(2033, 1, 31), CloseBalance = 500m });
            Assert.False(await TorteBex.Accounting_Close_and_Post.DebtorsReports.VerifyCloseAndPost());
        }
    }
}
