/*
 * Tests the point of sale against the property server's database through the ServerTests base,
 * using Run and Scalar for SQL and Call and Get for endpoints. makeTab seeds a terminal, products,
 * a payment type and a tab with sales and a part payment. Dockets are queued with DocketSlip, read
 * back formatted from SlipQueueController, and then either passed to the printing service's
 * PrintQueue or marked printed. Order, payout and cash-up slips are built from the same rows. Each
 * test works in its own ID range, because the database is shared. Tests that need
 * SdlCache.ActiveVenue set it and reset it in finally.
 */
using BelraBex.Point_Of_Sale.Controllers.Slip_Controllers;
using BelraBex.Point_Of_Sale.Printing.Formatted;
using Infrastructure.Common.Enums;
using Infrastructure.Common.Structs;

namespace Tests
{
    /// <summary>
    /// The point of sale: tabs, terminals, the slip queue and the printing service's pass over it,
    /// on the property server's database.
    /// </summary>
    public class PointOfSaleTests : ServerTests<DatabaseTests.PropertyServer>
    {
        public PointOfSaleTests(DatabaseTests.PropertyServer pFactory) : base(pFactory)
        {
        }

        /// <summary>
        /// A tab with two products and a part payment, rung up on terminal pTerminalNo.
        /// </summary>
        private static async Task<SdhPosTabModel> makeTab(int pTerminalNo, string pName, int pFirstTransactionID)
        {
            // The terminal's revenue group is 2, and its printer name is the one the slips and the
            // printing service must name.
            await Run("INSERT INTO SdPOSTerminals (TerminalNo,Description,RevGroup,Printer) VALUES (@P0,@P1,'2',@P2)", pTerminalNo, "Bar " + pTerminalNo, "Bar printer " + pTerminalNo);
            await Run("INSERT INTO SdlProducts (ProductID,Name,Price) VALUES (@P0,@P1,@P2)", pFirstTransactionID, "Lager " + pFirstTransactionID, 30m);
            await Run("INSERT INTO SdlProducts (ProductID,Name,Price) VALUES (@P0,@P1,@P2)", pFirstTransactionID + 1, "Burger " + pFirstTransactionID, 95.5m);
            await Run("INSERT INTO SdlPaymentTypes (PaymentTypeID,Name) VALUES (@P0,@P1)", pFirstTransactionID, "Cash " + pFirstTransactionID);
            SdhPosTabModel tab = await SdhPosTab.Save(new SdhPosTabModel { Name = pName, OpenTerminalID = pTerminalNo, HeldByUserID = 7 });
            // Transaction pFirstTransactionID is 2 x Lager for 60, and pFirstTransactionID + 1 is
            // 1 x Burger for 95.5, both on the tab.
            await Run("INSERT INTO SdTransactions (TransactionID,PosTabID,ProductID,Quantity,Amount,TerminalID,UserID) VALUES (@P0,@P1,@P2,2,60,@P3,7)", pFirstTransactionID, tab.PosTabID, pFirstTransactionID, pTerminalNo);
            await Run("INSERT INTO SdTransactions (TransactionID,PosTabID,ProductID,Quantity,Amount,TerminalID,UserID) VALUES (@P0,@P1,@P2,1,95.5,@P3,7)", pFirstTransactionID + 1, tab.PosTabID, pFirstTransactionID + 1, pTerminalNo);
            // pFirstTransactionID + 2 is a cash payment of -50 against the payment type that has
            // the same ID, which leaves 60 + 95.5 - 50 = 105.5 due.
            await Run("INSERT INTO SdTransactions (TransactionID,PosTabID,PaymentTypeID,Amount,TerminalID,UserID) VALUES (@P0,@P1,@P2,-50,@P3,7)", pFirstTransactionID + 2, tab.PosTabID, pFirstTransactionID, pTerminalNo);
            return tab;
        }

        [Fact]
        public async Task PrintingServiceTakesTheDocketOfATabAndRecordsThePrintFailure()
        {
            SdhPosTabModel tab = await makeTab(41, "Table 41", 4100);
            SdhTerminalModel terminal = await SdhTerminal.Load(41);
            Assert.Equal("Bar printer 41", terminal.Printer);

            // Queues a docket for the tab on terminal 41, which adds a SlipQueue row carrying the
            // tab's ID.
            await new DocketSlip().PrintDocket(new List<SdhTransactionModel> { new SdhTransactionModel { TransactionID = 4100, PosTabID = tab.PosTabID } }, terminal, tab.Name, false, "Sam", "", -1, 1);
            int queueID = Convert.ToInt32(await Scalar("SELECT QueueID FROM SlipQueue WHERE PosTabID = @P0", tab.PosTabID));

            // The docket as the service gets it: the tab's lines and what is still due.
            DocketConstructionData docket = (await SlipQueueController.GetFormattedDocketSlipsToPrint()).Single(D => D.SlipQueueID == queueID);
            Assert.Equal("Table 41", docket.TableName);
            Assert.Equal(60m + 95.5m - 50m, docket.BalanceDue);
            Assert.Equal("Bar printer 41", docket.PrinterName);
            Assert.Contains("2 x Lager 4100", docket.PrintText);
            Assert.Contains("1 x Burger 4100", docket.PrintText);
            // 105.50 is the balance due written with two decimals.
            Assert.Contains("105.50", docket.PrintText);

            // No printer can be had here: the printer named fails and the queue keeps the reason.
            UpdateQueueModel result = (await PrintingService.Program.PrintQueue(PrintingService.Program.InstalledPrinters(M => { }), false)).Single(R => R.QueueID == queueID);
            Assert.False(result.Printed);
            Assert.Contains("'Bar printer 41'", result.FailureReason);
            // The failure reason written back to the queue row is the same text as the one
            // returned.
            Assert.Equal(result.FailureReason, Convert.ToString(await Scalar("SELECT FailureReason FROM SlipQueue WHERE QueueID = @P0", queueID)));
        }

        [Fact]
        public async Task APrintedDocketLeavesTheQueueAndIsCounted()
        {
            SdhPosTabModel tab = await makeTab(42, "Table 42", 4200);
            await new DocketSlip().PrintDocket(new List<SdhTransactionModel> { new SdhTransactionModel { TransactionID = 4200, PosTabID = tab.PosTabID } }, await SdhTerminal.Load(42), tab.Name, false, "Sam", "", -1, 1);
            DocketConstructionData docket = (await SlipQueueController.GetFormattedDocketSlipsToPrint()).Single(D => D.PosTab.PosTabID == tab.PosTabID);

            // Marking the docket printed removes its queue row, raises the tab's print count and
            // records the print with the balance then due.
            Assert.True(await SlipQueueController.UpdatePOSPrinterQueue(new List<UpdateQueueModel> { new UpdateQueueModel { QueueID = docket.SlipQueueID, Printed = true, DocketData = docket } }));

            Assert.Equal(0, Convert.ToInt32(await Scalar("SELECT COUNT(*) FROM SlipQueue WHERE QueueID = @P0", docket.SlipQueueID)));
            Assert.Equal(1, Convert.ToInt32(await Scalar("SELECT DocketPrintCount FROM SdPosTabs WHERE POSTabID = @P0", tab.PosTabID)));
            // 105.5 is the balance traced in makeTab.
            Assert.Equal(105.5m, Convert.ToDecimal(await Scalar("SELECT BalanceDue FROM SdPosTabDocketPrints WHERE PosTabID = @P0", tab.PosTabID)));
        }

        [Fact]
        public async Task OrderAndPayoutSlipsListTheirTransactionsForTheTerminalsPrinter()
        {
            SdhPosTabModel tab = await makeTab(43, "Table 43", 4300);
            // A payout has no tab: -120 on terminal 43 with its reason as text.
            await Run("INSERT INTO SdTransactions (TransactionID,PayoutReason,Amount,TerminalID,UserID) VALUES (4310,'Ice delivery',-120,43,7)");

            // Only transaction 4301 (the burger) is ordered, and the printer list names the
            // terminal's printer in upper case while locally is still expected to be true.
            List<SlipConstructorData> order = SlipOrderController.GetSlips(new Infrastructure.Common.Models.PrintingModel.OrderPrintModel { PosTabID = tab.PosTabID, UserID = 7, POSTerminalID = 43, TransactionIDs = new List<int> { 4301 } },
                new List<string> { "BAR PRINTER 43" }, out bool kitchen, out bool locally);
            Assert.True(locally);
            Assert.Contains("Table 43", Assert.Single(order).PrintText);
            Assert.Contains("1 x Burger 4300", order[0].PrintText);
            // Lager 4300 was not part of the order, so it is not on the slip.
            Assert.DoesNotContain("Lager", order[0].PrintText);

            List<SlipConstructorData> payout = await SlipPayoutController.GetSlips(new Infrastructure.Common.Models.PrintingModel.PayoutPrintModel { POSTerminalID = 43, UserID = 7, TransactionsIDs = new List<int> { 4310 } });
            // A payout slip goes to the terminal's printer.
            Assert.Equal("Bar printer 43", Assert.Single(payout).PrinterName);
            Assert.Contains("Ice delivery", payout[0].PrintText);

            // An order of transactions that are not there gives no slip.
            Assert.Empty(SlipOrderController.GetSlips(new Infrastructure.Common.Models.PrintingModel.OrderPrintModel { PosTabID = tab.PosTabID, POSTerminalID = 43, TransactionIDs = new List<int> { 999999 } }, new List<string>(), out kitchen, out locally));
        }

        [Fact]
        public async Task CashupSlipsTotalTheirPaymentTypes()
        {
            // Cash-up 470 gathers 4700 and 4701 (sales), 4702 (-50 cash, user 7) and 4710 (-30
            // card, user 8).
            await makeTab(47, "Table 47", 4700);
            await Run("INSERT INTO SdlPaymentTypes (PaymentTypeID,Name) VALUES (4710,'Card 4700')");
            await Run("INSERT INTO SdTransactions (TransactionID,PaymentTypeID,Amount,TerminalID,UserID) VALUES (4710,4710,-30,47,8)");
            await Run("UPDATE SdTransactions SET CashUpNumber = 470 WHERE TransactionID IN (4700,4701,4702,4710)");

            SlipConstructorData slip = Assert.Single(await SlipCashupController.GetSlips(new Infrastructure.Common.Models.PrintingModel.CashupPrintingModel { CashupIDs = new List<int> { 470 }, POSTerminalID = 47 }, false));
            Assert.Contains("Cash 4700", slip.PrintText);
            Assert.Contains("Card 4700", slip.PrintText);
            // The payments total -50 + -30 = -80; sales lines such as Lager are not listed.
            Assert.Contains("-80.00", slip.PrintText);
            Assert.DoesNotContain("Lager", slip.PrintText);

            // Of one user only: the card payment of user 8 is left out.
            slip = Assert.Single(await SlipCashupController.GetSlips(new Infrastructure.Common.Models.PrintingModel.CashupPrintingModel { CashupIDs = new List<int> { 470 }, CMSummaryUserIDs = new List<int> { 7 }, POSTerminalID = 47 }, false));
            Assert.DoesNotContain("Card 4700", slip.PrintText);
            // With user 7 only, the card payment of user 8 drops out and the total is -50.
            Assert.Contains("-50.00", slip.PrintText);
        }

        [Fact]
        public async Task OutstandingCashupEndpointsAnswerFromTheTerminalsRevenueCentres()
        {
            await makeTab(44, "Table 44", 4400);

            // User 7's tab transactions from makeTab have no cash-up number yet, so the cash-up is
            // outstanding.
            Assert.Equal("true", await Call("AnyOutstandingPOSCashups?pUserID=7"));
            Assert.Equal("false", await Call("AnyOutstandingPOSCashups?pUserID=8"));
            // Terminal 44's revenue centre is 2.
            Assert.Equal("true", await Call("UserHasCashupForDifferentRevenue?pRevenueID=3&pUserID=7"));
            Assert.Equal("false", await Call("UserHasCashupForDifferentRevenue?pRevenueID=2&pUserID=7"));

            // Gives every row of user 7 a cash-up number, after which nothing is outstanding.
            await Run("UPDATE SdTransactions SET CashUpNumber = 5 WHERE UserID = 7");
            Assert.Equal("false", await Call("AnyOutstandingPOSCashups?pUserID=7"));
            // Transaction 4401 is the burger line, whose product is 4401.
            Assert.Equal("4401", await Call("GetProductIDFromPOSTransaction?pTranID=4401"));
        }

        [Fact]
        public async Task AChangedClockInKeepsTheOriginalAndWhoChangedIt()
        {
            DateTime clockIn = new DateTime(2026, 3, 2, 8, 0, 0);
            // The first save records the shift, with false and 1 passed.
            await TimeAndAttendance.SaveUserTimeAndAttendance(new List<TimeAndAttendanceModel> { new TimeAndAttendanceModel { UserID = 12, DateTimeClockin = clockIn, DateTimeClockout = clockIn.AddHours(8), Rate = 50m } }, false, 1);
            // The second save moves the clock-in 30 minutes earlier with true and 3 and passes the
            // first time as OriginalClockInDate.
            await TimeAndAttendance.SaveUserTimeAndAttendance(new List<TimeAndAttendanceModel> { new TimeAndAttendanceModel { UserID = 12, DateTimeClockin = clockIn.AddMinutes(-30), DateTimeClockout = clockIn.AddHours(8), OriginalClockInDate = clockIn, Rate = 50m } }, true, 3);

            TimeAndAttendanceModel loaded = Assert.Single(await TimeAndAttendance.LoadAllClockedInUsers(clockIn.AddDays(-1), clockIn.AddDays(1)), T => T.UserID == 12);
            Assert.Equal(clockIn.AddMinutes(-30), loaded.DateTimeClockin);
            Assert.Equal(clockIn, loaded.OriginalClockInDate);
            Assert.Equal(3, loaded.ChangedClockInUserID);
            // The clock-out was not changed, so no user is recorded against it.
            Assert.Equal(0, loaded.ChangedClockOutUserID);
        }

        [Fact]
        public async Task OnlineOrderingTakesTheTerminalsProductsAtTheRateAndTheirCategories()
        {
            await Run("INSERT INTO SdlProductTypes (ProductTypeID,Name) VALUES (4500,'Mains')");
            await Run("INSERT INTO SdlSubCategories (SubCategoryID,Name) VALUES (4501,'Grills')");
            await Run("INSERT INTO SdlProducts (ProductID,Name,Price,IsActive,ProductTypeID,SubCategoryID) VALUES (4500,'Steak',150,1,4500,4501)");
            await Run("INSERT INTO SdlProducts (ProductID,Name,Price,IsActive,ProductTypeID) VALUES (4502,'Ribs',120,1,4500)");
            // Inactive, so it must not be offered online.
            await Run("INSERT INTO SdlProducts (ProductID,Name,Price,IsActive,ProductTypeID) VALUES (4503,'Old dish',99,0,4500)");
            DateTime today = Infrastructure.Common.Utilities.Methods.GetCurrentDate();
            // Unit holds a value a day of the month: 135 today, 1 on every other day.
            string unit = string.Join(",", Enumerable.Range(1, DateTime.DaysInMonth(today.Year, today.Month)).Select(D => D == today.Day ? "135" : "1"));
            await Run("INSERT INTO SdMonthRates (ProductID,RateNameID,MonthVal,YearVal,Unit,IsActive) VALUES (4502,45,@P0,@P1,@P2,1)", today.Month, today.Year, unit);
            // Online ordering on terminal 45 uses rate name 45, the rate given to Ribs above.
            await Run("INSERT INTO OnlineOrderingSetup (OnlineOrderingSetupID,TerminalID,RateNameID,IsActive) VALUES (1,45,45,1)");

            Assert.Equal("true", await Call("CheckExistingOOSettings"));
            Assert.Equal("true", await Call("OnlineOrderingTerminalExecuteUpdateProcedure?pTerminalID=45&pRateNameID=45"));

            // Filtered to this test's ID range, because other tests also add products.
            var products = (await Get<List<OnlineOrderingProductModel>>("GetOnlineOrderingProductsTable?pViewInactive=false&pTerminalID=45")).Where(P => P.ProductID >= 4500 && P.ProductID < 4600).ToList();
            // The inactive product is not taken; today's value of the rate prices Ribs.
            Assert.Equal(new[] { "Ribs", "Steak" }, products.Select(P => P.Name));
            // Ribs takes today's rate value of 135 instead of its list price of 120, while Steak
            // has no rate and keeps 150.
            Assert.Equal(135m, products[0].Price);
            Assert.Equal(150m, products[1].Price);

            var category = Assert.Single(await Get<List<OnlineOrderingCategoryModel>>("GetOnlineOrderingCategories?pTerminalID=45"));
            Assert.Equal("Mains", category.Name);
            // The sub-category comes back under product type 4500 because Steak carries both.
            Assert.Equal("Grills", Assert.Single(SdlOnlineOrderingProduct.GetSubCategoryItems(4500)).Name);

            // Once the category is deactivated, it is no longer displayed for terminal 45, and it
            // remains listed but not selected.
            Assert.Equal("true", await Call("DeactivateOnlineOrderingCategory?pCatID=4500&pDeactivate=true"));
            Assert.Empty(await SdlOnlineOrderingProduct.LoadOnlineOrderingProductCategoriesDisplay(45));
            Assert.False(Assert.Single(await SdlOnlineOrderingProduct.GetOnlineOrderingSelectedCategories(45)).Selected);
        }

        [Fact]
        public async Task ATabletRestaurantsCodeIsTakenOnce()
        {
            Assert.Equal("true", await Call("AddPOSRestaurants?pTabletPOSName=Terrace&pTabletPOSCode=T46"));
            // The code T46 is already taken, so the second restaurant is refused whatever its
            // name.
            Assert.Equal("false", await Call("AddPOSRestaurants?pTabletPOSName=Other&pTabletPOSCode=T46"));

            POSRestaurant terrace = Assert.Single(await Get<List<POSRestaurant>>("LoadPOSRestaurants"), R => R.TabletPOSCode == "T46");
            terrace.TabletPOSName = "Roof terrace";
            // The loaded restaurant is saved back with a new name and keeps its code.
            Assert.True(await TabletPOSInterface.SavePOSRestaurants(new List<POSRestaurant> { terrace }));
            Assert.Equal("Roof terrace", Assert.Single(await TabletPOSInterface.LoadPOSRestaurants(), R => R.TabletPOSCode == "T46").TabletPOSName);
        }
        [Fact]
        public async Task AStandalonePosDownloadsTheUsersAndTheCountriesWithTheirDivisions()
        {
            await Run("INSERT INTO SlCountries (CountryID,Name) VALUES (4801,'Malawi 48'),(4802,'Zambia 48')");
            await Run("INSERT INTO GarletorProvinces (ProvinceID,Name,CountryID) VALUES (4811,'Central 48',4801),(4812,'Southern 48',4801)");
            await Run("INSERT INTO SdUsers (UserID,FirstName,LastName,Username,IsActive) VALUES (4820,'Grace','Banda 48','grace48',1),(4821,'Old','User 48','old48',0)");
            // ActiveVenue is static and shared, so it is reset in finally.
            SdlCache.ActiveVenue = new SdlVenueInfoModel { VenueID = 48 };
            try
            {
                    // Only this test's countries, which end in " 48", are compared.
                    List<SdlCountryModel> countries = (await Get<List<SdlCountryModel>>("GetPOSCountries")).Where(C => C.Name.EndsWith(" 48")).ToList();
                Assert.Equal(new[] { "Malawi 48", "Zambia 48" }, countries.Select(C => C.Name));
                Assert.Equal(new[] { "Central 48", "Southern 48" }, countries[0].Divisions.Select(D => D.Name));
                // Zambia 48 has no province rows, so it has no divisions.
                Assert.False(countries[1].HasDivisions);

                SyncDownModel data = await Get<SyncDownModel>("GetSyncDownData");
                Assert.Equal(2, data.Countries.Single(C => C.CountryID == 4801).Divisions.Count);
                // The inactive user 4821 is left out, and FullName joins the first and last names.
                Assert.Equal("Grace Banda 48", Assert.Single(data.Users, U => U.UserID >= 4820 && U.UserID <= 4821).FullName);
            }
            finally
            {
                SdlCache.ActiveVenue = null;
            }
        }

        [Fact]
        public async Task AChargedFreightInsuranceKeepsItsOwnTerminalAndOtherLinesTheTill()
        {
            SdlCache.ActiveVenue = new SdlVenueInfoModel { VenueID = 1 };
            try
            {
                await Run("INSERT INTO SdAccounts (AccountID,Name,IsActive) VALUES (5101,'Freight Co 5101',1)");
                ChargeProductTransStruct freight = new ChargeProductTransStruct { ExpenseTypeID = (int)ExpenseTypes.IntlFreightInsurance, Quantity = 1, Amount = 80m };
                ChargeProductTransStruct revenue = new ChargeProductTransStruct { ExpenseTypeID = (int)ExpenseTypes.REVENUE, Quantity = 1, Amount = 20m };
                // Charges an 80 freight insurance line and a 20 revenue line to account 5101, with
                // 51 passed as the till.
                await SdhTransaction.SaveCackeSale(new List<ChargeProductTransStruct> { freight, revenue }, 51, 1, 5101, 0, false);
                // The freight insurance line is expected not to take the till's terminal 51.
                Assert.Equal("One", Convert.ToString(await Scalar("SELECT TerminalID FROM SdTransactions WHERE AccountID = 5101 AND Amount = 80")));
                Assert.Equal("51", Convert.ToString(await Scalar("SELECT TerminalID FROM SdTransactions WHERE AccountID = 5101 AND Amount = 20")));
            }
            finally
            {
                SdlCache.ActiveVenue = null;
            }
        }

        [Fact]
        public async Task AChargeWithALineThatIsNotSavedIsNotReportedAsSaved()
        {
            SdlCache.ActiveVenue = new SdlVenueInfoModel { VenueID = 1 };
            try
            {
                await Run("INSERT INTO SdReservations (ReservationID,DateArrival,DateDepart) VALUES (5201,'2026-06-01','2026-06-03')");
                // Linked to reservation 5201; the same struct is passed twice in the list below.
                ChargeProductTransStruct bar = new ChargeProductTransStruct { ReservationID = 5201, ExpenseTypeID = (int)ExpenseTypes.REVENUE, Quantity = 1, Amount = 10m };
                // Without the reservation, nor an account or contact, the line is linked to nothing and not saved.
                ChargeProductTransStruct unlinked = new ChargeProductTransStruct { ExpenseTypeID = (int)ExpenseTypes.REVENUE, Quantity = 1, Amount = 20m, Comments = "Minibar 5201" };
                // Account 0 and no contact, so nothing links the unlinked line.
                ResponseStruct response = await SdhTransaction.SaveCackeSale(new List<ChargeProductTransStruct> { bar, unlinked, bar }, 52, 1, 0, 0, false);
                Assert.Equal(0, Convert.ToInt32(await Scalar("SELECT COUNT(*) FROM SdTransactions WHERE Comments = 'Minibar 5201'")));
                // Because one line was not saved, the charge as a whole is reported as not saved.
                Assert.False(response.Result);
            }
            finally
            {
                SdlCache.ActiveVenue = null;
            }
        }

        [Fact]
        public async Task OnlineOrderingModifiersAreSavedUnderTheirProductAndChanged()
        {
            // Both modifiers go under product 4900, and they are read back in the order they were
            // saved.
            Assert.Equal("true", await Call("SaveOnlineOrderingModifiers", new[] { new SellingOptionsModel { Comment = "No onions", ProductID = 4900 }, new SellingOptionsModel { Comment = "Extra cheese", ProductID = 4900 } }));
            List<SellingOptionsModel> saved = await Get<List<SellingOptionsModel>>("GetOnlineOrderingProductModifiers?pProductID=4900");
            Assert.Equal(new[] { "No onions", "Extra cheese" }, saved.Select(M => M.Comment));

            saved[0].Comment = "No onions, no garlic";
            // Passing back the loaded modifier changes it in place, so the product still has two
            // modifiers and the second is unchanged.
            Assert.Equal("true", await Call("SaveOnlineOrderingModifiers", new[] { saved[0] }));
            saved = await Get<List<SellingOptionsModel>>("GetOnlineOrderingProductModifiers?pProductID=4900");
            Assert.Equal(new[] { "No onions, no garlic", "Extra cheese" }, saved.Select(M => M.Comment));
        }

        [Fact]
        public async Task AReasonIsFoundInTheTableAndFieldNamed()
        {
            await Run("INSERT INTO SdlReservationReasons (ReservationReasonID,Description) VALUES (5001,'Flight delayed 50')");
            // The table and field are named in the query, and the reason is URL-encoded, with %20
            // for each space.
            string path = "CheckReasonExists?pTableName=SdlReservationReasons&pFieldName=Description&pReason=";
            Assert.Equal("true", await Call(path + "Flight%20delayed%2050"));
            // Only the exact description is found.
            Assert.Equal("false", await Call(path + "Flight%20delayed%2051"));
        }
    }
}
