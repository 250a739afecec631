/*
 * Checks database procedures, and the month-end and accounting code that calls them, against the
 * test database. Each test inserts rows under its own IDs and runs one piece of code: a procedure
 * through Call, a static method, or a web endpoint. It then reads the tables back with Select and
 * compares the figures. MakeLedgerRows builds one pair of day ends that several tests start from,
 * and it deletes its fixed rows before inserting them. The table-renaming test has to restore the
 * table in a finally block because the tests after it read that table.
 */
using Infrastructure.Common.Enums;
using Infrastructure.Common.Structs;

namespace Tests
{
    /// <summary>
    /// The stored procedures of Database/Schema.sql, run from the jobs that call them, on rows
    /// made up for each call.
    /// </summary>
    public class ProcedureTests : ServerTests<DatabaseTests.PropertyServer>
    {
        /// <summary>
        /// xUnit injects the shared PropertyServer fixture, which is passed unchanged to the base
        /// class whose Run, Call and Select helpers the tests use.
        /// </summary>
        public ProcedureTests(DatabaseTests.PropertyServer pFactory) : base(pFactory)
        {
        }

        /// <summary>
        /// Product 501 exists and 599 does not, so CheckRates is expected to delete 599's rate.
        /// 501's January row, stored with a NULL Unit and NULL IsActive, should come back as 0 and
        /// active. Its February rate of 850 should stay as it was.
        /// </summary>
        [Fact]
        public async Task CheckRatesDropsTheRatesOfMissingProductsAndFillsEmptyOnes()
        {
            await Run("INSERT INTO SdlProducts (ProductID, Name) VALUES (501, 'Room')");
            await Run("INSERT INTO SdMonthRates (ProductID, RateNameID, YearVal, MonthVal, Unit, IsActive) VALUES (501, 2, 2026, 1, NULL, NULL), (501, 2, 2026, 2, 850, 1), (599, 2, 2026, 1, 300, 1)");

            await Call("CheckRates");

            // The rows are ordered by month, so index 0 is 501's January rate and index 1 its
            // February rate; 599's rate must no longer be among them.
            List<object[]> rates = await Select("SELECT ProductID, MonthVal, Unit, IsActive FROM SdMonthRates WHERE ProductID IN (501, 599) ORDER BY MonthVal");
            Assert.Equal(2, rates.Count);
            Assert.All(rates, r => Assert.Equal(501, r[0]));
            // Unit is compared as text through Convert.ToString, so the check holds whatever
            // numeric type the column maps to.
            Assert.Equal("0", Convert.ToString(rates[0][2]));
            Assert.Equal(true, rates[0][3]);
            Assert.Equal("850", Convert.ToString(rates[1][2]));
        }

        /// <summary>
        /// Product 621 is of an accommodation type (ProductTypeType 0) and stays though nothing
        /// uses it. 622 stays because a transaction refers to it. 623 has only a month rate, which
        /// is not counted as use, so the product and its rate are both expected to be deleted.
        /// </summary>
        [Fact]
        public async Task TheSupportButtonClearsUnusedProductsThatAreNotAccommodation()
        {
            await Run("INSERT INTO SdlProductTypes (ProductTypeID, Name, ProductTypeType) VALUES (611, 'Rooms', 0), (612, 'Bar', 1)");
            await Run("INSERT INTO SdlProducts (ProductID, ProductTypeID, Name) VALUES (621, 611, 'Double'), (622, 612, 'Beer'), (623, 612, 'Wine')");
            await Run("INSERT INTO SdMonthRates (ProductID, RateNameID, YearVal, MonthVal, Unit) VALUES (623, 2, 2026, 1, 90)");
            // The transaction's ID is drawn from the Seq_SdTransactions sequence rather than a
            // fixed number; only its ProductID matters to the test.
            await Run("INSERT INTO SdTransactions (TransactionID, ProductID, Amount) VALUES (NEXT VALUE FOR Seq_SdTransactions, 622, 35)");

            // The procedure name is passed as pName to the route that runs the chosen procedure,
            // here DeleteProducts.
            await Call("SetDataSetStoredProcedure1?pName=DeleteProducts");

            List<object[]> products = await Select("SELECT ProductID FROM SdlProducts WHERE ProductID IN (621, 622, 623) ORDER BY ProductID");
            // ConvertAll reduces each row to its ID so the survivors compare as one list: 621 and
            // 622, with 623 gone.
            Assert.Equal(new object[] { 621, 622 }, products.ConvertAll(p => p[0]));
            Assert.Empty(await Select("SELECT 1 FROM SdMonthRates WHERE ProductID = 623"));
        }
    
        /// <summary>
        /// Day ends 701 and 702: a deposit of 500 taken in 701 for a guest who arrives in 702,
        /// where the room (800) is charged; a sale of 300 on account and a new deposit of 200 in
        /// 702.
        /// </summary>
        private static async Task MakeLedgerRows()
        {
            // The rows use fixed IDs and several tests call this helper against the same database,
            // so last run's rows are deleted first; without this the inserts would collide on
            // their keys.
            await Run("DELETE FROM SdSalesRecon WHERE SalesReconID IN (701, 702)");
            await Run("DELETE FROM SdlPaymentTypes WHERE PaymentTypeID = 731");
            await Run("DELETE FROM SdTransactions WHERE TransactionID BETWEEN 711 AND 714");
            // DayEndTotal of 701 is -500, the one deposit taken that day. That of 702 is 900,
            // which is 800 + 300 - 200 from the three rows posted in it.
            await Run("INSERT INTO SdSalesRecon (SalesReconID, SalesReconDate, DayEndTotal) VALUES (701, @p0, -500), (702, @p1, 900)", new DateTime(2026, 4, 1, 23, 0, 0), new DateTime(2026, 4, 2, 23, 0, 0));
            await Run("INSERT INTO SdlPaymentTypes (PaymentTypeID, Name) VALUES (731, 'Cash')");
            // InHouse_DayEnd and Debtors_DayEnd hold the day end from which a row counts in those
            // ledgers, 0 where it never does. 711 (taken in 701) joins the in-house ledger at 702
            // together with the 800 charge 712. 713 on account 41 is a debtor row from 702. 714 is
            // 702's new deposit.
            await Run("INSERT INTO SdTransactions (TransactionID, ReservationID, SalesReconID, Amount, PaymentTypeID, ProductID, AccountID, InHouse_DayEnd, Debtors_DayEnd, DateEffective) VALUES "
                + "(711, 721, 701, -500, 731, NULL, NULL, 702, 0, '2026-04-01'), (712, 721, 702, 800, NULL, 5, NULL, 702, 0, '2026-04-02'), "
                + "(713, NULL, 702, 300, NULL, 6, 41, 0, 702, '2026-04-02'), (714, 722, 702, -200, 731, NULL, NULL, 0, 0, '2026-04-02')");
        }

        [Fact]
        public async Task LedgerTransactionsGiveTheClosingRowsAndTheMovementOfTheDayEnd()
        {
            await MakeLedgerRows();

            // The arguments are the day end, the ledger, the day end before it and that one's
            // closing time. The movement figures come back through the out parameter, and the rows
            // are returned with a Section number each.
            List<AccountingTransStruct> deposits = SdlMonthEnds.GetLedgerTransactions(702, LedgerType.DepositLedger, 701, new DateTime(2026, 4, 1, 23, 0, 0), out DayEndAnalysisClass.LedgerMovements moves);

            // The close of -200 is 714 alone, because 711 left the deposit ledger at 702. The
            // movement of 300 is that close less the previous close of -500: -200 - (-500) = 300.
            Assert.Equal(-200m, moves.ClosingBal);
            Assert.Equal(300m, moves.Movement);
            // The deposit of 702, the one row of the close, stands once: in the deposits received.
            Assert.DoesNotContain(deposits, t => t.Section == 0);
            // Section 1 lists deposits applied: 711, shown as 500 with the sign of its stored -500
            // turned.
            AccountingTransStruct applied = Assert.Single(deposits, t => t.Section == 1);
            Assert.Equal(711, applied.TransactionID);
            Assert.Equal(500m, applied.Amount);
            // Section 2 lists deposits received in 702, with the payment type's name joined from
            // SdlPaymentTypes, the table the failure test removes.
            AccountingTransStruct received = Assert.Single(deposits, t => t.Section == 2);
            Assert.Equal(714, received.TransactionID);
            Assert.Equal("Cash", received.PaymentTypeDescription);

            // The same out variable is reused. For the in-house ledger the close is 711's -500
            // plus 712's 800 = 300, and Sales is expected as the pair (0, 800).
            SdlMonthEnds.GetLedgerTransactions(702, LedgerType.InHouseGuestLedger, 701, new DateTime(2026, 4, 1, 23, 0, 0), out moves);
            Assert.Equal(300m, moves.ClosingBal);
            Assert.Equal(new KeyValuePair<decimal, decimal>(0, 800m), moves.Sales);

            // With true as the last argument, and -2 and DateTime.MinValue in place of a previous
            // day end, only closing rows (Section 0) are expected. Here that is 711's -500 still
            // held as a deposit at 701.
            List<AccountingTransStruct> closingOnly = SdlMonthEnds.GetLedgerTransactions(701, LedgerType.DepositLedger, -2, DateTime.MinValue, out moves, true);
            Assert.Equal(-500m, moves.ClosingBal);
            Assert.All(closingOnly, t => Assert.Equal(0, t.Section));
        }

        [Fact]
        public async Task LedgerTransactionsThatFailToReadAreAFailureNotAnEmptyDayEnd()
        {
            await MakeLedgerRows();
            // The procedure's payment types are missing, so the database fails the read.
            await Run("ALTER TABLE SdlPaymentTypes RENAME TO SdlPaymentTypesGone");
            // The table is renamed back in finally, so a failed assertion cannot leave
            // SdlPaymentTypes missing for the tests that run after this one.
            try
            {
                // ThrowsAny passes for any exception type; a call that returned normally, even
                // with an empty list, fails the test.
                Assert.ThrowsAny<Exception>(() => SdlMonthEnds.GetLedgerTransactions(702, LedgerType.DepositLedger, 701, new DateTime(2026, 4, 1, 23, 0, 0), out DayEndAnalysisClass.LedgerMovements moves));
            }
            finally
            {
                await Run("ALTER TABLE SdlPaymentTypesGone RENAME TO SdlPaymentTypes");
            }
        }

        /// <summary>
        /// The tests in this class read and write one database, so each builds its rows again with
        /// MakeLedgerRows.
        /// </summary>
        [Fact]
        public async Task ReconBalancesCloseFromTheLedgersAndRollTheOpeningForward()
        {
            await MakeLedgerRows();

            // UpdateReconBalances receives the first day end, its opening balance of 1000 and
            // true; 702 changing as well shows that later day ends are rolled forward from it.
            await GarletorMonthEnds.UpdateReconBalances(701, 1000m, true);

            List<object[]> recons = await Select("SELECT SalesReconID, OpeningBalance, ClosingBalance, DepositLedger_Closing, InHouseLedger_Closing, DebtorLedger_Opening, DebtorLedger_Closing FROM SdSalesRecon WHERE SalesReconID IN (701, 702) ORDER BY SalesReconID");
            // 701 opens at 1000 and closes at 1000 - 500 = 500. Its deposit ledger holds 711's
            // -500, and nothing is yet in the in-house or debtor ledgers.
            Assert.Equal(new object[] { 701, 1000m, 500m, -500m, 0m, 0m, 0m }, recons[0]);
            // 702 opens at 701's closing 500 and closes at 500 + 900 = 1400. The deposit ledger
            // holds 714's -200 and the in-house ledger -500 + 800 = 300. The debtor ledger moves
            // from 0 to 713's 300.
            Assert.Equal(new object[] { 702, 500m, 1400m, -200m, 300m, 0m, 300m }, recons[1]);
        }

        [Fact]
        public async Task DayEndsAreListedNewestFirstWithTheirPeriod()
        {
            await MakeLedgerRows();

            using HttpClient client = mFactory.CreateClient();
            // The list is fetched by posting to the web endpoint with no body, so the route, its
            // query binding and the JSON shape are tested along with the query.
            HttpResponseMessage response = await client.PostAsync(WEBAPI.Program.PathBase + "/loadDayEnds?pFrom=0&pSpecialText=", null);
            List<DayEndDataTableModel> dayEnds = JsonConvert.DeserializeObject<List<DayEndDataTableModel>>(await response.Content.ReadAsStringAsync());

            // Index 0 is the newest day end. Its Opening is 701's closing time and its Closing its
            // own, so the period is 23:00 on 1 April to 23:00 on 2 April.
            DayEndDataTableModel last = dayEnds[0];
            Assert.Equal(702, last.ID);
            Assert.Equal(new DateTime(2026, 4, 1, 23, 0, 0), last.Opening);
            Assert.Equal(new DateTime(2026, 4, 2, 23, 0, 0), last.Closing);
            Assert.Equal(900m, last.Total);
            Assert.Equal(701, dayEnds[1].ID);
        }
    
        [Fact]
        public async Task DebtorsClosingBalanceSumsTheDebtorLedgerRowsByAccount()
        {
            await MakeLedgerRows();
            // Account 41 is deleted and inserted again so its name is the one this test expects,
            // whatever earlier runs left.
            await Run("DELETE FROM SdAccounts WHERE AccountID = 41");
            await Run("INSERT INTO SdAccounts (AccountID, NAME) VALUES (41, 'Acme Travel')");

            // Only 713 is a debtor row at 702, so the report is expected to hold one account with
            // a balance of 300.
            AccountingReconStruct data = SdhDebtors.DebtorsClosingBalance.GetReportData(702, new DateTime(2026, 4, 2, 23, 0, 0));

            AccountingDebtorStruct account = Assert.Single(data.Accounts);
            Assert.Equal(41, account.AccountID);
            Assert.Equal("Acme Travel", account.Debtor);
            Assert.Equal(300m, account.Balance);
        }

        [Fact]
        public async Task AccountingSummaryCoversTheDayEndAndTheReversalsItMade()
        {
            await MakeLedgerRows();
            // Marking 711 as reversed at 702 is what brings a row posted in 701 into 702's
            // summary.
            await Run("UPDATE SdTransactions SET Reversed_SalesReconID = 702 WHERE TransactionID = 711");
            // The GL row of payment type 731 is replaced so the reversal's code is known as 8400.
            await Run("DELETE FROM SdlGLCodes WHERE PaymentTypeID = 731");
            await Run("INSERT INTO SdlGLCodes (PaymentTypeID, GLAccount, GLAccountDescription) VALUES (731, '8400', 'Cash on hand')");

            AccountingExportStruct summary = JsonConvert.DeserializeObject<AccountingExportStruct>(await Call("GetAcountingSummaryData?pType=4&pReconID=702"));

            // The summary may hold rows from other tests, so only IDs 711 to 714 are kept; all
            // four are expected, in ID order.
            List<AccountingTransStruct> trans = summary.Transactions.FindAll(t => t.TransactionID >= 711 && t.TransactionID <= 714);
            Assert.Equal(new[] { 711, 712, 713, 714 }, trans.ConvertAll(t => t.TransactionID));
            // The reversal keeps its own day end, 701, shows 500 with the sign turned, and takes
            // the GL code of its cash payment type.
            Assert.True(trans[0].IsReversal);
            Assert.Equal(701, trans[0].ReconID);
            Assert.Equal(500m, trans[0].Amount);
            Assert.Equal("8400", trans[0].GLCode);
            Assert.False(trans[1].IsReversal);
            // 712, a product charge with no payment type, is expected to fall back to the code
            // Undefined.
            Assert.Equal("Undefined", trans[1].GLCode);
        }

        /// <summary>
        /// Of 741 to 745 only 741 and 742 are expected to be invoiced. 743 is already on invoice
        /// -77, 744 carries a Cancel_TransactionID, and 745 is product 4 rather than 3.
        /// </summary>
        [Fact]
        public async Task ClosingTheAccountsFirstInvoicesTheOpenCancellationFeesByReservation()
        {
            await Run("DELETE FROM SdTransactions WHERE TransactionID BETWEEN 741 AND 745");
            await Run("INSERT INTO SdReservations (ReservationID, DateCreated) VALUES (751, @p0), (752, @p1)", new DateTime(2026, 6, 2), new DateTime(2026, 6, 3));
            await Run("INSERT INTO SdTransactions (TransactionID, ReservationID, ContactID, ProductID, Amount, Cancel_TransactionID) VALUES "
                + "(741, 752, 9, 3, 100, NULL), (742, 751, 9, 3, 80, NULL), (743, 751, 9, 3, 60, NULL), (744, 751, 9, 3, 40, 745), (745, 751, 9, 4, 50, NULL)");
            await Run("INSERT INTO SxInvoiceTransaction (InvoiceID, TransactionID, Amount, IsCancelled) VALUES (-77, 743, 60, 0)");

            // Close takes the closing time and 7, and reports success as true.
            Assert.True(await SdlAccountingExports.Close(new DateTime(2026, 6, 30, 23, 0, 0), 7));

            List<object[]> lines = await Select("SELECT X.TransactionID, I.ReservationID, I.IssueDate, I.Pastel_ExportID, I.Comments FROM SxInvoiceTransaction X INNER JOIN SdInvoices I ON I.InvoiceID = X.InvoiceID WHERE X.TransactionID BETWEEN 741 AND 745 ORDER BY X.TransactionID");
            Assert.Equal(new object[] { 741, 742 }, lines.ConvertAll(l => l[0]));
            // Each reservation gets its own invoice, issued on the reservation's DateCreated and
            // commented with its folio number: 752 on 3 June, 751 on 2 June.
            Assert.Equal(new object[] { 752, new DateTime(2026, 6, 3), "Folio 752" }, new[] { lines[0][1], lines[0][2], lines[0][4] });
            Assert.Equal(new object[] { 751, new DateTime(2026, 6, 2), "Folio 751" }, new[] { lines[1][1], lines[1][2], lines[1][4] });
            // The highest AccountingExportID after Close must appear on every new invoice in the
            // export ID column.
            object exportID = (await Select("SELECT MAX(AccountingExportID) FROM SdlAccountingExports"))[0][0];
            Assert.All(lines, l => Assert.Equal(Convert.ToInt32(exportID), Convert.ToInt32(l[3])));
        }

        [Fact]
        public async Task IncomeByRateGivesEachRatesShareOfTheMonthsRoomRevenue()
        {
            await Run("DELETE FROM SdTransactions WHERE TransactionID BETWEEN 771 AND 775");
            // Rate 766 is inactive, so its revenue is expected under a row named Inactive and not
            // under its own name.
            await Run("INSERT INTO SdlRateNames (RateNameID, Name, IsActive) VALUES (764, 'Rack', 1), (765, 'Special', 1), (766, 'Old', 0)");
            await Run("INSERT INTO SdlProductTypes (ProductTypeID, Name, ProductTypeType) VALUES (781, 'Suites', 0), (782, 'Spa', 1)");
            await Run("INSERT INTO SdlProducts (ProductID, ProductTypeID, Name) VALUES (791, 781, 'Suite'), (792, 782, 'Massage')");
            await Run("INSERT INTO SdReservations (ReservationID, RateNameID) VALUES (761, 764), (762, 765), (763, 766)");
            await Run("INSERT INTO SdAccounts (AccountID, NAME) VALUES (767, 'Tours')");
            // January's accommodation revenue is 1200 (Rack) + 500 (Special, on account 767) + 300
            // (the inactive rate) = 2000. 773's 300 is on the Spa product, whose type is not
            // accommodation, and is left out. March holds only 772's 800.
            await Run("INSERT INTO SdTransactions (TransactionID, ReservationID, ProductID, Amount, DateEffective, AccountID) VALUES "
                + "(771, 761, 791, 1200, '2031-01-10', NULL), (772, 761, 791, 800, '2031-03-05', NULL), (773, 761, 792, 300, '2031-01-10', NULL), "
                + "(774, 762, 791, 500, '2031-01-20', 767), (775, 763, 791, 300, '2031-01-25', NULL)");
            // The cached rate names are set to null so that a list cached before this test's
            // inserts does not hide the new names.
            SdlCache.RateNames = null;

            Dictionary<string, List<string>> rows = ReportRows(await Call("IncomePercentageByRateReport?pStartDate=2031-01-01&pAccountID=0"));
            // The cells after the name are January, February and March. 1200 ÷ 2000 gives 60.0%,
            // February has no revenue (0.0%), and Rack is March's only rate (100.0%).
            Assert.Equal(new[] { "60.0%", "0.0%", "100.0%" }, new[] { rows["Rack"][1], rows["Rack"][2], rows["Rack"][3] });
            // 500 ÷ 2000 = 25.0% for Special, and 300 ÷ 2000 = 15.0% for the inactive rate.
            Assert.Equal("25.0%", rows["Special"][1]);
            Assert.Equal("15.0%", rows["Inactive"][1]);
            Assert.False(rows.ContainsKey("Old"));

            // Filtered to account 767, January holds only 774, so Special takes 100.0% and Rack
            // 0.0%.
            rows = ReportRows(await Call("IncomePercentageByRateReport?pStartDate=2031-01-01&pAccountID=767"));
            Assert.Equal(new[] { "0.0%", "100.0%" }, new[] { rows["Rack"][1], rows["Special"][1] });
        }

        /// <summary>
        /// The cells of a report's rows by the text of their first cell.
        /// </summary>
        private static Dictionary<string, List<string>> ReportRows(string pReport)
        {
            // The indexer assigns rather than adds, so a later row with the same first cell
            // replaces an earlier one instead of throwing.
            Dictionary<string, List<string>> rows = new Dictionary<string, List<string>>();
            // Only the first section of the report is read.
            foreach (ReportModel.Row row in JsonConvert.DeserializeObject<ReportModel>(pReport).Sections[0].Rows)
            {
                rows[row.Cells[0].Text] = row.Cells.ConvertAll(c => c.Text);
            }
            return rows;
        }

        [Fact]
        public async Task ClearingHistoryDeletesWhatCameBeforeTheDate()
        {
            // The cut-off is 2020-03-01 at 15:00. 801 (27 February) is expected to go, and 802,
            // dated midnight on 1 March, to stay. Midnight is earlier than 15:00, so the test
            // expects the comparison by day and not by time.
            await Run("INSERT INTO SdTransactions (TransactionID, ReservationID, Amount, DateEffective) VALUES (801, 811, 100, @p0), (802, 812, 200, @p1)", new DateTime(2020, 2, 27), new DateTime(2020, 3, 1));
            // Reservation 811 departs on 28 February and is expected to go; 812 departs on 2 March
            // and stays.
            await Run("INSERT INTO SdReservations (ReservationID, DateDepart) VALUES (811, @p0), (812, @p1)", new DateTime(2020, 2, 28), new DateTime(2020, 3, 2));
            await Run("INSERT INTO SdlIssuedStock (ProductID, DateIssued) VALUES (821, @p0), (822, @p1)", new DateTime(2020, 2, 20), new DateTime(2020, 3, 5));
            await Run("INSERT INTO SdlStockTake (ProductID, StockTakeDateTime) VALUES (821, @p0), (822, @p1)", new DateTime(2020, 2, 20), new DateTime(2020, 3, 5));

            // Both routes answer with the JSON text true, compared as a string.
            Assert.Equal("true", await Call("ClearHistory?pHistoryDate=2020-03-01T15:00:00&pActiveUserID=5"));
            Assert.Equal("true", await Call("ClearStockHistory?pHistoryDate=2020-03-01T15:00:00&pActiveUserID=5"));

            Assert.Equal(new object[] { 802 }, (await Select("SELECT TransactionID FROM SdTransactions WHERE TransactionID IN (801, 802)")).ConvertAll(r => r[0]));
            Assert.Equal(new object[] { 812 }, (await Select("SELECT ReservationID FROM SdReservations WHERE ReservationID IN (811, 812)")).ConvertAll(r => r[0]));
            Assert.Equal(new object[] { 822 }, (await Select("SELECT ProductID FROM SdlIssuedStock WHERE ProductID IN (821, 822)")).ConvertAll(r => r[0]));
            Assert.Equal(new object[] { 822 }, (await Select("SELECT ProductID FROM SdlStockTake WHERE ProductID IN (821, 822)")).ConvertAll(r => r[0]));
            // Each clear is expected to log one activity entry for user 5 that mentions the
            // history before the date, two in all.
            Assert.Equal(2, (await Select("SELECT 1 FROM SdActivityLog WHERE UserID = 5 AND Description LIKE '%history before%'")).Count);
        }

        [Fact]
        public async Task StockTakeOpeningBalanceIsTheFirstCountInUnits()
        {
            // Wine and flour are bulk products with measurement types 1 and 2; cola is not bulk.
            await Run("INSERT INTO SdlProducts (ProductID, Name, IsBulkProduct, MeasurementTypeID) VALUES (831, 'Wine', 1, 1), (832, 'Flour', 1, 2), (833, 'Cola', 0, 1)");
            await Run("INSERT INTO SdlStockTake (ScheduleID, StorageAreaID, ProductID, StockTakeDateTime, BalanceAvailable) VALUES "
                + "(842, 851, 831, '2026-05-02', 2500), (841, 851, 831, '2026-05-01', 7500), (841, 852, 831, '2026-04-30', 9000), (843, 851, 831, '2026-04-01', 4000), "
                + "(841, 851, 832, '2026-05-01', 2500000), (841, 851, 833, '2026-05-01', 12)");

            // Schedule 841 first counted wine in area 851 at 7500 on 1 May, which comes back as
            // 7.5. The 842 row of 2 May and the 843 row of 1 April are not taken.
            Assert.Equal(7.5m, await StockTakeSchedule.GetStockOpenBalanceForProductsFirstAppearance(841, 842, 851, 831));
            // With area 0 the earliest 841 count in any area is taken: 9000 in area 852 on 30
            // April, giving 9, rather than the sum 7500 + 9000.
            Assert.Equal(9m, await StockTakeSchedule.GetStockOpenBalanceForProductsFirstAppearance(841, 842, 0, 831));
            // Flour, of measurement type 2, is divided by a million where type 1 wine was divided
            // by a thousand: 2,500,000 gives 2.5.
            Assert.Equal(2.5m, await StockTakeSchedule.GetStockOpenBalanceForProductsFirstAppearance(841, 0, 851, 832));
            // Cola is not a bulk product, so its count of 12 units is returned unchanged.
            Assert.Equal(12m, await StockTakeSchedule.GetStockOpenBalanceForProductsFirstAppearance(841, 0, 851, 833));
        }
    }
}
