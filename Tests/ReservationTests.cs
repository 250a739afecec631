/*
 * Drives reservation work end to end. Each test seeds its own rows through small helpers, calls a
 * server route with Get or Post or calls a helper class directly, then reloads the rows to check
 * what was written. Room and Stay create the products, contacts and reservations that Line and the
 * direct Insert calls attach transactions to. Their keys come from SdlSequence. Rows with no
 * helper, such as product types, month rates, levies and bulk updates, are seeded as raw SQL
 * through Run. Some tests set SdlCache.ActiveVenue or SdlCache.InvoiceLayout; these are static, so
 * the values stay visible to code that runs later in the same process.
 */
using Infrastructure.Common.Enums;
using Infrastructure.Common.Structs;

namespace Tests
{
    /// <summary>
    /// Reservations, their transactions, refunds, invoices and accounts through the property
    /// server's endpoints, on rows made up for each test.
    /// </summary>
    public class ReservationTests : ServerTests<DatabaseTests.PropertyServer>
    {
        /// <summary>
        /// The shared property-server fixture is handed straight to the base class, which supplies
        /// Get, Post, Run and the database the helpers write to.
        /// </summary>
        public ReservationTests(DatabaseTests.PropertyServer pFactory) : base(pFactory)
        {
        }

        /// <summary>
        /// Inserts the row under the table's next key, and answers that key.
        /// </summary>
        private static async Task<int> Insert(string pTable, Dictionary<string, object> pValues)
        {
            // The next key is drawn per table name, so each table's IDs come from their own
            // sequence.
            int id = await SdlSequence.GetNextValue(pTable);
            // The key column is chosen from the table name. SdlProducts gets ProductID,
            // SdReservations gets ReservationID and SdContacts gets ContactID; every other table
            // gets TransactionID. The key is written into the caller's dictionary, so the same
            // dictionary passed twice would carry the first key until it is overwritten.
            pValues[pTable == "SdlProducts" ? "ProductID" : pTable == "SdReservations" ? "ReservationID" : pTable == "SdContacts" ? "ContactID" : "TransactionID"] = id;
            // The row goes in only after the key is set, so the returned ID is the one actually
            // stored.
            await TestDb.Insert(pTable, pValues);
            return id;
        }

        /// <summary>
        /// Creates an active product with only a name; tests that need a product type insert the
        /// product themselves instead.
        /// </summary>
        private static Task<int> Room(string pName)
        {
            // The dictionary is new on each call, so the key Insert writes into it is never shared
            // between rooms.
            return Insert("SdlProducts", new Dictionary<string, object> { ["Name"] = pName, ["IsActive"] = true });
        }

        /// <summary>
        /// Each call creates a new contact first and books the stay on it, so two stays never share
        /// a guest unless a test links them. Status defaults to 1, the creation date is ten days
        /// before arrival, and venue 1 with two adults is fixed.
        /// </summary>
        private static async Task<int> Stay(int pProductID, DateTime pArrival, DateTime pDepart, int pStatus = 1)
        {
            // The contact must exist before the reservation row, because the reservation stores
            // its ContactID.
            int contactID = await Insert("SdContacts", new Dictionary<string, object> { ["FirstName"] = "Ann", ["LastName"] = "Guest" });
            return await Insert("SdReservations", new Dictionary<string, object>
            {
                ["ProductID"] = pProductID, ["ContactID"] = contactID, ["DateArrival"] = pArrival, ["DateDepart"] = pDepart, ["DateCreated"] = pArrival.AddDays(-10),
                ["ReservationStatusID"] = pStatus, ["IsActive"] = true, ["VenueID"] = 1, ["Adults"] = 2
            });
        }

        /// <summary>A charge (pAmount &gt; 0) or a payment of type pPaymentTypeID (pAmount &lt; 0) on the stay.</summary>
        private static async Task<int> Line(int pResID, decimal pAmount, int pPaymentTypeID = 0)
        {
            // The transaction takes its ContactID from the reservation's main contact, so it is
            // billed to the guest and not to an account. Both its effective date and bank date are
            // today, whatever the stay's dates are.
            var values = new Dictionary<string, object> { ["ReservationID"] = pResID, ["ContactID"] = await SdhReservation.GetContactID(pResID), ["Amount"] = pAmount, ["Quantity"] = 1m, ["DateEffective"] = DateTime.Today, ["BankDate"] = DateTime.Today, ["DateCreated"] = DateTime.Now };
            // Whether the row is a payment is decided by pPaymentTypeID alone. Any value above 0
            // sets PaymentTypeID; 0 or below writes ProductTypeType 0 instead, whatever the sign
            // of pAmount.
            if (pPaymentTypeID > 0) values["PaymentTypeID"] = pPaymentTypeID;
            else values["ProductTypeType"] = 0;
            return await Insert("SdTransactions", values);
        }

        /// <summary>Posts pBody as the JSON body and pQuery as the query string.</summary>
        private Task<T> Post<T>(string pRoute, object pBody, string pQuery)
        {
            // The query is always joined with "?", so an empty pQuery, as the
            // TransferAccountTransactions and SaveRoomingListData calls pass, leaves a bare "?" at
            // the end of the route.
            return Post<T>(pRoute + "?" + pQuery, pBody);
        }

        [Fact]
        public async Task ReservationMovesOnlyToAFreeRoom()
        {
            // Room A is held for days 20–23 from today and room B for days 22–25, so the two stays
            // overlap on day 22.
            DateTime arrival = DateTime.Today.AddDays(20);
            int roomA = await Room("A1"), roomB = await Room("B1"), roomC = await Room("C1");
            int resID = await Stay(roomA, arrival, arrival.AddDays(3));
            await Stay(roomB, arrival.AddDays(2), arrival.AddDays(5));
            // The model is loaded once and posted for both moves; only the query's pProductID
            // differs between the two calls.
            SdhReservationModel res = await SdhReservation.Load(resID);

            // Moving into B would clash on day 22, so the route is expected to refuse with a
            // message naming the room.
            ResponseStruct refused = await Post<ResponseStruct>("MoveReservationTo", res, "pProductID=" + roomB + "&pDoRate=false&pApplyTargetRate=false&pActiveUserID=1");
            Assert.False(refused.Result);
            Assert.StartsWith("B1 is not available", refused.MessageText);
            // After a refusal the stored reservation must still be on room A; the reload checks
            // that nothing was written.
            Assert.Equal(roomA, (await SdhReservation.Load(resID)).ProductID);

            // Room C has no stays, so the same request is expected to succeed.
            ResponseStruct moved = await Post<ResponseStruct>("MoveReservationTo", res, "pProductID=" + roomC + "&pDoRate=false&pApplyTargetRate=false&pActiveUserID=1");
            Assert.True(moved.Result, moved.MessageText);
            Assert.Equal(roomC, (await SdhReservation.Load(resID)).ProductID);
            Assert.Equal("C1", await SdhReservation.GetRoomName(resID));
            // The first night's availability is checked on both rooms to show that the move frees
            // A and takes C, not just that ProductID changed.
            Assert.False(await SdhReservation.IsAvailable(arrival, arrival.AddDays(1), roomC));
            Assert.True(await SdhReservation.IsAvailable(arrival, arrival.AddDays(1), roomA));
        }

        /// <summary>
        /// Sends the reservation together with a default StatusChangeAllowed in one body.
        /// pMayCheckout is appended through bool's ToString, so the query carries "True" or
        /// "False". Group handling is switched off, so only the one reservation is changed.
        /// </summary>
        private Task<ChangeResStatusResponse> ChangeStatus(SdhReservationModel pRes, int pStatus, bool pMayCheckout)
        {
            return Post<ChangeResStatusResponse>("ChangeReservationStatus", new { pReservation = pRes, pAllowedStatus = new StatusChangeAllowed() }, "pChangeToStatus=" + pStatus + "&pCheckGroup=false&pActiveUserMayCheckout=" + pMayCheckout + "&pEntireGroup=false&pActiveUserID=1");
        }

        [Fact]
        public async Task StatusChangesFollowTheRules()
        {
            // All three parts of the test use room S1 or rooms made alongside it, so the no-show
            // below can only be booked if the cancellation really freed S1.
            int room = await Room("S1");
            // Cancelled: inactive, dated, and the room free again.
            int cancelID = await Stay(room, DateTime.Today.AddDays(30), DateTime.Today.AddDays(32));
            // Status 5 is requested without checkout authority; a cancellation needs none.
            ChangeResStatusResponse cancelled = await ChangeStatus(await SdhReservation.Load(cancelID), 5, false);
            Assert.True(cancelled.Result, cancelled.ErrMessage);
            SdhReservationModel cancelledRes = await SdhReservation.Load(cancelID);
            Assert.False(cancelledRes.IsActive);
            Assert.Equal(5, cancelledRes.ReservationStatusID);
            // Only the date part of CancelDate is compared, since the time of day it is stamped
            // with varies.
            Assert.Equal(DateTime.Today, cancelledRes.CancelDate.Date);
            Assert.True(await SdhReservation.IsAvailable(DateTime.Today.AddDays(30), DateTime.Today.AddDays(32), room));
            // The cancelled list is expected to carry the room name, so it joins through to the
            // product.
            Assert.Contains((await SdhReservation.GetCancelledReservationStruct(true)), C => C.ReservationID == cancelID && C.RoomName == "S1");

            // A no-show: listed while due, then no longer holding the room.
            int dueID = await Stay(room, DateTime.Today.AddDays(-1), DateTime.Today.AddDays(1));
            // A stay that arrived yesterday and is still at its starting status counts as due, and
            // the list is asked for by today's date with the balance and arrival-date filters off.
            Assert.Contains(await Get<List<NoShowReservations>>("LoadNoShowReservations?pByArrivalDate=false&pByBalance=false&pArrivalDate=" + DateTime.Today.ToString("yyyy-MM-dd")), N => N.ReservationID == dueID);
            Assert.True((await ChangeStatus(await SdhReservation.Load(dueID), 6, false)).Result);
            Assert.Equal(6, (await SdhReservation.Load(dueID)).ReservationStatusID);
            // Once marked status 6 the stay no longer blocks its nights, so the same two days
            // report S1 as free.
            Assert.True(await SdhReservation.IsAvailable(DateTime.Today.AddDays(-1), DateTime.Today.AddDays(1), room));

            // A check-out with a balance only by a user with the authority.
            int stayID = await Stay(await Room("S2"), DateTime.Today.AddDays(-2), DateTime.Today, 2);
            // A charge of 400 and a payment of 150 leave 250 owing: 400 − 150 = 250.
            await Line(stayID, 400m);
            await Line(stayID, -150m, 2);
            // With 250 owing and no authority, check-out is expected to fail with two message keys
            // joined by ". ", and the status must stay at 2.
            ChangeResStatusResponse owing = await ChangeStatus(await SdhReservation.Load(stayID), 3, false);
            Assert.False(owing.Result);
            Assert.Equal("strErrNoCheckOutBalOuts. strReqCorrectAuthority", owing.ErrMessage);
            Assert.Equal(2, (await SdhReservation.Load(stayID)).ReservationStatusID);
            // A second stay owing the full 400 shows that a user with authority may check out
            // despite a balance.
            int authorisedID = await Stay(await Room("S3"), DateTime.Today.AddDays(-2), DateTime.Today, 2);
            await Line(authorisedID, 400m);
            Assert.True((await ChangeStatus(await SdhReservation.Load(authorisedID), 3, true)).Result);
            // A further payment of 250 brings the first stay to 400 − 150 − 250 = 0, so the same
            // request without authority now succeeds.
            await Line(stayID, -250m, 2);
            Assert.True((await ChangeStatus(await SdhReservation.Load(stayID), 3, false)).Result);
            Assert.Equal(3, (await SdhReservation.Load(stayID)).ReservationStatusID);
        }

        [Fact]
        public async Task RefundAndCancellationFeeSettleACredit()
        {
            // The stay is past and at status 3. A charge of 500 and a payment of 800 leave the
            // guest 300 in credit: 500 − 800 = −300, reported as a refund balance of 300.
            int resID = await Stay(await Room("R1"), DateTime.Today.AddDays(-3), DateTime.Today.AddDays(-1), 3);
            await Line(resID, 500m);
            int paymentID = await Line(resID, -800m, 2);
            Assert.Equal(300m, await Get<decimal>("GetRefundReservationBalance?pResID=" + resID));
            // The payment is the only refundable transaction, with its full 800 and nothing
            // refunded yet.
            RefundTransactions payment = Assert.Single(await Get<List<RefundTransactions>>("GetRefundTransactionsByResID?pResID=" + resID));
            Assert.Equal((paymentID, 800m, 0m), (payment.TransactionID, payment.Amount, payment.RefundedAmount));
            // All four filters are off and the last argument is −1. The reservation is expected in
            // the refund list with its 300 credit and the guest as payer.
            Assert.Contains(await SdhReservation.GetRefundReservations(false, false, false, false, -1), R => R.ReservationID == resID && R.Balance == 300m && R.PaymentBy == "Guest");

            // A fee of 100 is raised against the payment, so the credit drops to 300 − 100 = 200.
            Assert.True(await Get<bool>("CreateCancellationFee?pResID=" + resID + "&pAccountID=0&pAmount=100&pActiveUserID=1&pTerminalID=&pConfID=0&pCancellationTransID=" + paymentID));
            Assert.Equal(200m, await Get<decimal>("GetRefundReservationBalance?pResID=" + resID));
            // Refunding exactly the remaining 200 against the same payment brings the refund
            // balance to 0.
            Assert.True(await Get<bool>("CreateRefund?pResID=" + resID + "&pAccountID=0&pContactID=0&pAmount=200&pRefundTypeID=25&pActiveUserID=1&pTerminalID=&pConfID=0&pOriginalTranID=" + paymentID));
            Assert.Equal(0m, await Get<decimal>("GetRefundReservationBalance?pResID=" + resID));

            List<RefundTransactions> refunded = await Get<List<RefundTransactions>>("GetRefundedTransactions?pPaymentTranID=" + paymentID);
            // Both the fee and the refund are recorded as refunds of the one payment, so it shows
            // 100 + 200 = 300 refunded.
            Assert.Equal(new[] { 100m, 200m }, refunded.Select(R => R.Amount).OrderBy(A => A));
            Assert.Equal(300m, Assert.Single(await Get<List<RefundTransactions>>("GetRefundTransactionsByResID?pResID=" + resID)).RefundedAmount);
            // The fee line is found by ProductID 3. It points back to the payment through
            // CancellationID and is billed to the reservation's contact.
            SdhTransactionModel fee = (await SdhTransaction.GetSingleResTrans(resID)).Single(T => T.ProductID == 3);
            Assert.Equal((paymentID, 100m), (fee.CancellationID, fee.Amount));
            Assert.Equal(await SdhReservation.GetContactID(resID), fee.ContactID);
            // With the first flag set, the settled reservation is still listed, now at a balance
            // of 0.
            Assert.Contains(await SdhReservation.GetRefundReservations(true, false, false, false, -1), R => R.ReservationID == resID && R.Balance == 0m);
            // A refund needs an amount and a refund type.
            Assert.False(await Get<bool>("CreateRefund?pResID=" + resID + "&pAccountID=0&pContactID=0&pAmount=0&pRefundTypeID=25&pActiveUserID=1&pTerminalID=&pConfID=0&pOriginalTranID=" + paymentID));
        }

        [Fact]
        public async Task CheckRefundFindsABalanceLeftOnTheVenuesAccount()
        {
            // CheckRefund looks at transactions on the active venue's account, so the venue is set
            // in the static cache with account 9401 before any row is written.
            SdlCache.ActiveVenue = new SdlVenueInfoModel { VenueID = 1, AccountID = 9401 };
            int resID = await Stay(await Room("R9401"), DateTime.Today.AddDays(-3), DateTime.Today.AddDays(-1), 3);
            // Both rows are written with AccountID 9401 and no contact, so they sit on the venue's
            // account rather than the guest's.
            await Insert("SdTransactions", new Dictionary<string, object> { ["ReservationID"] = resID, ["AccountID"] = 9401, ["Amount"] = 500m, ["Quantity"] = 1m, ["DateEffective"] = DateTime.Today, ["DateCreated"] = DateTime.Now });
            // A charge of 500 left on the account counts as a balance, and CheckRefund answers
            // true.
            Assert.True(await Get<bool>("CheckRefund?pResID=" + resID));
            await Insert("SdTransactions", new Dictionary<string, object> { ["ReservationID"] = resID, ["AccountID"] = 9401, ["Amount"] = -500m, ["PaymentTypeID"] = 2, ["Quantity"] = 1m, ["DateEffective"] = DateTime.Today, ["DateCreated"] = DateTime.Now });
            // The matching payment of −500 brings the account to 0, and the answer turns false.
            Assert.False(await Get<bool>("CheckRefund?pResID=" + resID));
            // The static venue is cleared so later tests start without an active venue.
            SdlCache.ActiveVenue = null;
        }

        [Fact]
        public async Task BalancesFollowWhoPays()
        {
            // Arrival is yesterday, and the report below is asked for that one day with status 2,
            // which is the status this stay is booked with.
            DateTime arrival = DateTime.Today.AddDays(-1);
            int resID = await Stay(await Room("B9"), arrival, arrival.AddDays(2), 2);
            // Charges of 600 and 150 with a payment of 100 leave 650 owing: 600 + 150 − 100 = 650.
            await Line(resID, 600m);
            await Line(resID, 150m);
            await Line(resID, -100m, 2);
            int accountID = (await SdlAccount.Save(new SdlAccountModel { Name = "Payer Ltd" }, 1)).AccountID;

            // An OldAccountID of 0 means the guest's own lines. All of them move to the new
            // account, so the guest owes 0 and the company 650.
            Assert.True(await Post<bool>("TransferAccountTransactions", new TransferAccTransStruct { ResID = resID, OldAccountID = 0, NewAccountID = accountID, ActiveUserID = 1 }, ""));
            OutstandingBalanceReportData row = Assert.Single(await SdhReservation.GetOutstandingBalanceReportData(arrival, arrival, 2), R => R.ReservationID == resID);
            Assert.Equal((0m, 650m, "Ann Guest"), (row.BalanceGuest, row.BalanceCompany, row.GuestName));
            // CalcReservationBalance sums the stay's lines whoever pays them, so it stays at 650
            // after the transfer.
            Assert.Equal(650m, SdhTransaction.CalcReservationBalance(resID));

            // Back to the guest, but only what no invoice holds.
            SdhTransactionModel charge = (await SdhTransaction.GetSingleResTrans(resID)).First(T => T.Amount == 150m);
            // An invoice to the account that holds just the 150 charge ties that line to the
            // company.
            SdhInvoiceModel invoice = new SdhInvoiceModel(1) { ReservationID = resID, AccountID = accountID, Transactions = new List<SdhTransactionModel> { charge } };
            Assert.True(SdhInvoice.SaveInvoice(invoice, 1, out string message).InvoiceID > 0, message);
            // Moving the lines back to the guest leaves the invoiced charge behind. The guest then
            // owes 600 − 100 = 500 and the company keeps 150.
            Assert.True(await Post<bool>("TransferAccountTransactions", new TransferAccTransStruct { ResID = resID, OldAccountID = accountID, NewAccountID = 0, ActiveUserID = 1 }, ""));
            row = Assert.Single(await SdhReservation.GetOutstandingBalanceReportData(arrival, arrival, 2), R => R.ReservationID == resID);
            Assert.Equal((500m, 150m), (row.BalanceGuest, row.BalanceCompany));
        }

        [Fact]
        public async Task ChargesMovedToAnAccountComeBackToTheGuest()
        {
            // Product type 72 is created with ProductTypeType 0 so the cabin's charge has a type
            // to join to.
            await Run("INSERT INTO SdlProductTypes (ProductTypeID,Name,ProductTypeType) VALUES (72,'Cabins',0)");
            int room = await Insert("SdlProducts", new Dictionary<string, object> { ["Name"] = "Cabin 1", ["ProductTypeID"] = 72, ["IsActive"] = true });
            SdhReservationModel res = await SdhReservation.Load(await Stay(room, DateTime.Today, DateTime.Today.AddDays(2), 2));
            // The charge is written on the guest's contact with no account, like a charge Line
            // would make.
            int chargeID = await Insert("SdTransactions", new Dictionary<string, object> { ["ReservationID"] = res.ReservationID, ["ContactID"] = res.ContactID, ["ProductID"] = room, ["ProductTypeType"] = 0, ["Amount"] = 930m, ["DateEffective"] = DateTime.Today });
            int accountID = (await SdlAccount.Save(new SdlAccountModel { Name = "Back Ltd" }, 1)).AccountID;
            // The count is taken first, so the final check shows that neither move left a row the
            // fix routine would pick up.
            int toFix = await Get<int>("CountTransactionsToFix");

            // Moving to the account is expected to set AccountID and clear ContactID to 0, so the
            // charge has exactly one payer.
            Assert.True(await Post<bool>("ChangeTransactionResposible", res, "pOldAccountID=0&pNewAccountID=" + accountID + "&pActiveUserID=1"));
            SdhTransactionModel charge = await SdhTransaction.Load(chargeID);
            Assert.Equal((accountID, 0), (charge.AccountID, charge.ContactID));
            // Moving back is expected to restore the reservation's contact, not leave the charge
            // with no payer at all.
            Assert.True(await Post<bool>("ChangeTransactionResposible", res, "pOldAccountID=" + accountID + "&pNewAccountID=0&pActiveUserID=1"));
            charge = await SdhTransaction.Load(chargeID);
            Assert.Equal((0, res.ContactID), (charge.AccountID, charge.ContactID));
            Assert.Equal(toFix, await Get<int>("CountTransactionsToFix"));
        }

        [Fact]
        public async Task PaymentMovedToTheNewDatesKeepsTheReason()
        {
            DateTime arrival = DateTime.Today.AddDays(5);
            int resID = await Stay(await Room("D1"), arrival, arrival.AddDays(2));
            int paymentID = await Line(resID, -200m, 2);
            MessagesResponseStruct checkedDates = await Post<MessagesResponseStruct>("CheckTransactionDates", await SdhReservation.Load(resID), "pActiveUserID=1&pOriginalArrivalDate=" + DateTime.Today.ToString("yyyy-MM-dd"));
            Assert.True(checkedDates.Result);
            SdhTransactionModel payment = await SdhTransaction.Load(paymentID);
            Assert.Equal((arrival, -200m, "The dates for this reservation were changed."), (payment.DateEffective, payment.Amount, payment.ChangeReason));
        }

        [Fact]
        public async Task StayIsChargedNightByNightAtItsRates()
        {
            // A rate of 100 + the day of the month for each night of March 2027.
            await Run("INSERT INTO SdlProductTypes (ProductTypeID,Name,ProductTypeType) VALUES (70,'Suites',0);" +
                "INSERT INTO SdMonthRates (MonthRateID,RateNameID,ProductTypeID,MonthVal,YearVal,RateType,IsActive,Unit) VALUES (70,7,70,3,2027,0,1,@Unit)", string.Join(",", Enumerable.Range(1, 31).Select(D => (100 + D).ToString())));
            // The product is inserted directly rather than through Room, because it needs
            // ProductTypeID 70 to match the month rates.
            int room = await Insert("SdlProducts", new Dictionary<string, object> { ["Name"] = "Suite 1", ["ProductTypeID"] = 70, ["IsActive"] = true });
            // Arrival on day 10 and departure on day 14 give four nights, 10 to 13. With a rate of
            // 100 + day, they cost 110, 111, 112 and 113.
            int resID = await Stay(room, new DateTime(2027, 3, 10), new DateTime(2027, 3, 14));
            SdhReservationModel res = await SdhReservation.Load(resID);
            // The rate name is set only on the loaded model, not saved, so the route prices from
            // the model it is sent.
            res.RateNameID = 7;

            // pDoSave=false asks only for the computed charges; the empty reservation list checked
            // below shows that none were stored.
            List<SdhTransactionModel> charges = await Post<List<SdhTransactionModel>>("ChargeReservation2", res, "pDoSave=false&pActiveUserID=1&pActiveTerminalID=&pNoLongStay=false");
            Assert.Equal(new[] { (10, 110m), (11, 111m), (12, 112m), (13, 113m) }, charges.Select(C => (C.DateEffective.Day, C.Amount)));
            Assert.All(charges, C => Assert.Equal((resID, room, ProductTypeTypes.Accommodation), (C.ReservationID, C.ProductID, C.ProductTypeType)));
            Assert.Empty(await SdhTransaction.GetSingleResTrans(resID));

            // A night that is charged already is not charged again.
            await Insert("SdTransactions", new Dictionary<string, object> { ["ReservationID"] = resID, ["ProductID"] = room, ["ProductTypeType"] = 0, ["Amount"] = 111m, ["DateEffective"] = new DateTime(2027, 3, 11) });
            charges = await Post<List<SdhTransactionModel>>("ChargeReservation2", res, "pDoSave=false&pActiveUserID=1&pActiveTerminalID=&pNoLongStay=false");
            // Pricing again skips the stored night and returns 10, 12 and 13, so a stay can be
            // re-priced without charging a night twice.
            Assert.Equal(new[] { 10, 12, 13 }, charges.Select(C => C.DateEffective.Day));
        }

        [Fact]
        public async Task NightsOfAMonthWithoutRatesAreChargedNothing()
        {
            // Rates for May 2027 only: the night of 1 June has none.
            await Run("INSERT INTO SdlProductTypes (ProductTypeID,Name,ProductTypeType) VALUES (71,'Lofts',0);" +
                "INSERT INTO SdMonthRates (MonthRateID,RateNameID,ProductTypeID,MonthVal,YearVal,RateType,IsActive,Unit) VALUES (71,8,71,5,2027,0,1,@Unit)", string.Join(",", Enumerable.Range(1, 31).Select(D => (100 + D).ToString())));
            // The loft gets product type 71, which only has May rates. The stay runs from day 30
            // of May to day 2 of June, three nights.
            int room = await Insert("SdlProducts", new Dictionary<string, object> { ["Name"] = "Loft 1", ["ProductTypeID"] = 71, ["IsActive"] = true });
            SdhReservationModel res = await SdhReservation.Load(await Stay(room, new DateTime(2027, 5, 30), new DateTime(2027, 6, 2)));
            res.RateNameID = 8;
            List<SdhTransactionModel> charges = await Post<List<SdhTransactionModel>>("ChargeReservation2", res, "pDoSave=false&pActiveUserID=1&pActiveTerminalID=&pNoLongStay=false");
            // Nights 30 and 31 take 130 and 131 from the May row. The night of 1 June has no rate
            // row, so it is still returned, but at 0.
            Assert.Equal(new[] { (30, 130m), (31, 131m), (1, 0m) }, charges.Select(C => (C.DateEffective.Day, C.Amount)));
        }

        [Fact]
        public async Task SavedChargesCarryTheirRateLevies()
        {
            // The levy lines are made for the active venue; a rate of 110 a night in April 2027
            // with a fixed levy of 10 a night in it.
            SdlCache.ActiveVenue = new SdlVenueInfoModel { VenueID = 1 };
            // Thirty values of 110 fill April. The levy is a fixed 10 (AmountType 1) and is tied
            // to rate name 8 through SxRateNameLevy, so any stay priced at rate 8 carries it.
            await Run("INSERT INTO SdlProductTypes (ProductTypeID,Name,ProductTypeType) VALUES (71,'Chalets',0);" +
                "INSERT INTO SdMonthRates (MonthRateID,RateNameID,ProductTypeID,MonthVal,YearVal,RateType,IsActive,Unit) VALUES (71,8,71,4,2027,0,1,@Unit);" +
                "INSERT INTO SdlLevies (LevyID,Name,Description,Amount,AmountType,AccomOnly,IsActive) VALUES (71,'Tourism','Tourism levy',10,1,0,1);" +
                "INSERT INTO SxRateNameLevy (LevyID,LevyRateType,RateNameID) VALUES (71,1,8)", string.Join(",", Enumerable.Repeat("110", 30)));
            int room = await Insert("SdlProducts", new Dictionary<string, object> { ["Name"] = "Chalet 1", ["ProductTypeID"] = 71, ["IsActive"] = true });
            // Arrival on day 5 and departure on day 7 give two nights, 5 and 6.
            int resID = await Stay(room, new DateTime(2027, 4, 5), new DateTime(2027, 4, 7));
            SdhReservationModel res = await SdhReservation.Load(resID);
            res.RateNameID = 8;

            // pDoSave=true stores the lines; the returned list is not used, and the saved rows are
            // read back instead.
            await Post<List<SdhTransactionModel>>("ChargeReservation2", res, "pDoSave=true&pActiveUserID=1&pActiveTerminalID=&pNoLongStay=false");
            List<SdhTransactionModel> saved = await SdhTransaction.GetSingleResTrans(resID);
            List<SdhTransactionModel> nights = saved.Where(T => T.ProductID == room).OrderBy(T => T.DateEffective).ToList();
            // Each night is stored at 100, the 110 rate less the 10 levy carried in it.
            Assert.Equal(new[] { (5, 100m), (6, 100m) }, nights.Select(T => (T.DateEffective.Day, T.Amount)));
            // Each levy line must point to its night's TransactionID through
            // LevySource_TransactionID, share its date and be 10, in the same date order as the
            // nights.
            Assert.Equal(nights.Select(T => (T.TransactionID, T.DateEffective, 10m)), saved.Where(T => T.LevyID == 71).OrderBy(T => T.DateEffective).Select(T => (T.LevySource_TransactionID, T.DateEffective, T.Amount)));
            // Two nights of 100 plus two levies of 10 give 2 × (100 + 10) = 220.
            Assert.Equal(220m, SdhTransaction.CalcReservationBalance(resID));
        }

        [Fact]
        public async Task InvoiceLayoutIsSavedAndLoadedBack()
        {
            // Clearing the cache makes the next read build the layout afresh; the test relies on
            // the getter returning a layout it can edit.
            SdlCache.InvoiceLayout = null;
            SdhInvoiceLayoutModel layout = SdlCache.InvoiceLayout;
            layout.TransView = 2;
            layout.HeaderText = "Thank you for staying";
            // The route is sent no layout, so the test expects the edits made to the cached object
            // to be what is saved.
            Assert.True(await Get<bool>("SaveInvoiceLayout"));
            // Clearing the cache again forces the read below to load what was saved rather than
            // return the edited object.
            SdlCache.InvoiceLayout = null;
            Assert.Equal((2, "Thank you for staying"), (SdlCache.InvoiceLayout.TransView, SdlCache.InvoiceLayout.HeaderText));
        }

        [Fact]
        public async Task TransactionsWithoutAPayerAreFixed()
        {
            int resID = await Stay(await Room("F1"), DateTime.Today, DateTime.Today.AddDays(1), 2);
            int before = await Get<int>("CountTransactionsToFix");
            // The row has neither ContactID nor AccountID, so the count of transactions to fix
            // goes up by exactly one.
            int tranID = await Insert("SdTransactions", new Dictionary<string, object> { ["ReservationID"] = resID, ["Amount"] = 80m, ["DateEffective"] = DateTime.Today });
            Assert.Equal(before + 1, await Get<int>("CountTransactionsToFix"));
            Assert.True(await Get<bool>("FixTransactions?pActiveUserID=1"));
            // After FixTransactions the count is expected to be 0 overall, not only back to its
            // earlier value.
            Assert.Equal(0, await Get<int>("CountTransactionsToFix"));
            // The fix gives the row the reservation's contact as payer.
            Assert.Equal(await SdhReservation.GetContactID(resID), (await SdhTransaction.Load(tranID)).ContactID);
        }

        [Fact]
        public async Task CommissionFollowsTheAgent()
        {
            int agentID = (await SdlAccount.Save(new SdlAccountModel { Name = "Agent Ten" }, 1)).AccountID;
            // The 10% commission is set by SQL, since the saved account model is not given it
            // here.
            await Run("UPDATE SdAccounts SET Commission=10 WHERE AccountID=" + agentID);
            int agentRes = await Stay(await Room("C1"), DateTime.Today, DateTime.Today.AddDays(2), 2);
            int directRes = await Stay(await Room("C2"), DateTime.Today, DateTime.Today.AddDays(2), 2);
            // Only agentRes names the account as its agent. directRes links it through
            // Other_AccountID, which should earn no commission.
            await Run("UPDATE SdReservations SET Agent_AccountID=" + agentID + " WHERE ReservationID=" + agentRes + "; UPDATE SdReservations SET Other_AccountID=" + agentID + " WHERE ReservationID=" + directRes);
            await Line(agentRes, 500m);
            await Line(directRes, 500m);
            // A commission-style line (ExpenseTypeID 2) of −50 is planted on directRes so
            // VerifyCommisions has something to remove.
            await Insert("SdTransactions", new Dictionary<string, object> { ["ReservationID"] = directRes, ["AccountID"] = agentID, ["ExpenseTypeID"] = 2, ["Amount"] = -50m, ["DateEffective"] = DateTime.Today });

            // The agent's 10% of the charges, once, and again when the charges change.
            await SdhCommission.CheckCommissionForReservation(agentRes, 1);
            // Running the check twice must still leave a single line, so it replaces or keeps its
            // line rather than adding another.
            await SdhCommission.CheckCommissionForReservation(agentRes, 1);
            Func<int, Task<List<SdhTransactionModel>>> commissions = async R => (await SdhTransaction.GetSingleResTrans(R)).Where(T => T.ExpenseTypeID == 2).ToList();
            SdhTransactionModel commission = Assert.Single(await commissions(agentRes));
            // 10% of the 500 charge is −50, booked to the agent's account.
            Assert.Equal((-50m, agentID), (commission.Amount, commission.AccountID));
            await Line(agentRes, 100m);
            await SdhCommission.CheckCommissionForReservation(agentRes, 1);
            // After a further 100 charge the single line becomes 10% of 600, that is −60.
            Assert.Equal(-60m, Assert.Single(await commissions(agentRes)).Amount);

            // A reservation without an agent keeps no commission.
            Assert.True(await Get<bool>("VerifyCommisions?pStartDate=" + DateTime.Today.AddDays(-1).ToString("yyyy-MM-dd") + "&pEndDate=" + DateTime.Today.ToString("yyyy-MM-dd") + "&pActiveUser=1"));
            Assert.Empty(await commissions(directRes));
            // With the planted −50 gone, the direct stay owes just its 500 charge.
            Assert.Equal(500m, SdhTransaction.CalcReservationBalance(directRes));
        }

        [Fact]
        public async Task InvoiceLinesCarryTheirLevies()
        {
            int resID = await Stay(await Room("L1"), DateTime.Today.AddDays(-1), DateTime.Today.AddDays(1), 2);
            // The payment is inserted before the charge, so it has the lower TransactionID and any
            // ordering by ID alone would put it first.
            int paymentID = await Line(resID, -230m, 2);
            int chargeID = await Line(resID, 200m);
            // The levy points to the charge through LevySource_TransactionID and carries LevyID 1.
            int levyID = await Insert("SdTransactions", new Dictionary<string, object> { ["ReservationID"] = resID, ["LevyID"] = 1, ["LevySource_TransactionID"] = chargeID, ["Amount"] = 30m, ["DateEffective"] = DateTime.Today });
            List<sTransDispInfo> lines = await Get<List<sTransDispInfo>>("LoadInvoiceSetupDataOnRes?pResID=" + resID + "&pQuoteID=0&pIsQuote=false");
            // A line each, the levy on its charge's line, the charge before the payment of the same day.
            Assert.Equal(new[] { new[] { chargeID, levyID }, new[] { paymentID } }, lines.Select(L => L.mTransacts.Select(T => T.TransactionID).ToArray()));
        }

        [Fact]
        public async Task HistoryIsInvoicedOncePerReservationAndParty()
        {
            // The stay is past at status 3 and fully paid, 900 − 900 = 0; it is the one the
            // history run should invoice.
            int resID = await Stay(await Room("H1"), DateTime.Today.AddDays(-5), DateTime.Today.AddDays(-2), 3);
            int chargeID = await Line(resID, 900m);
            int paymentID = await Line(resID, -900m, 2);
            // The second stay is at status 2 and owes 50, and it is expected to stay uninvoiced.
            int openID = await Stay(await Room("H2"), DateTime.Today.AddDays(-5), DateTime.Today.AddDays(-2), 2);
            await Line(openID, 50m);
            Assert.False(await Get<bool>("IsReservationFullyInvoiced?pResID=" + resID));
            // The cancellation fees first: only the fee of a cancelled stay, not its payment.
            int cancelledID = await Stay(await Room("H3"), DateTime.Today.AddDays(-4), DateTime.Today.AddDays(-3), 5);
            // The fee is marked by ProductID 3 on a stay at status 5, and is paid by the −75
            // payment below.
            int feeID = await Insert("SdTransactions", new Dictionary<string, object> { ["ReservationID"] = cancelledID, ["ProductID"] = 3, ["Amount"] = 75m, ["DateEffective"] = DateTime.Today });
            int keptID = await Line(cancelledID, -75m, 2);
            Assert.True(await Get<bool>("InvoiceAllHistoryCancellationFees?pInvDate=" + DateTime.Today.ToString("yyyy-MM-dd") + "&pActiveUserID=1"));
            Assert.True(SdhTransaction.IsInvoiced(feeID));
            // The fee run must touch only the fee: neither the cancelled stay's payment nor the
            // open history charge.
            Assert.False(SdhTransaction.IsInvoiced(keptID) || SdhTransaction.IsInvoiced(chargeID));

            ResponseStruct first = await Get<ResponseStruct>("InvoiceAllHistoryTransactions?pInvDate=" + DateTime.Today.ToString("yyyy-MM-dd") + "&pActiveUserID=1");
            Assert.True(first.Result, first.MessageText);
            Assert.True(await Get<bool>("IsReservationFullyInvoiced?pResID=" + resID));
            Assert.False(await SdhInvoice.IsReservationFullyInvoiced(openID));
            using (IDatabase DB = DatabaseHandler.GetDatabaseHandler())
            {
                // The query reads three values for the first stay: the number of invoices, the sum
                // of their invoiced amounts and the number of payment rows.
                DB.CreateCommand("SELECT COUNT(DISTINCT X.InvoiceID),SUM(X.Amount),SUM(CASE WHEN X.IsPayment=1 THEN 1 ELSE 0 END) FROM SxInvoiceTransaction X INNER JOIN SdInvoices I ON I.InvoiceID=X.InvoiceID WHERE I.ReservationID=" + resID);
                using (var SQLdta = await DB.ExecuteReader(true))
                {
                    Assert.True(await SQLdta.ReadAsync());
                    // The expected values are one invoice, a sum of 900 − 900 = 0 and exactly one
                    // payment row.
                    Assert.Equal((1, 0m, 1), (await DB.SQLGetInt(SQLdta, 0), await DB.SQLGetDecimal(SQLdta, 1), await DB.SQLGetInt(SQLdta, 2)));
                }
            }
            Assert.True(SdhTransaction.IsInvoiced(chargeID) && SdhTransaction.IsInvoiced(paymentID));
            // A second run finds nothing left to invoice and answers with an ID of 0.
            ResponseStruct again = await Get<ResponseStruct>("InvoiceAllHistoryTransactions?pInvDate=" + DateTime.Today.ToString("yyyy-MM-dd") + "&pActiveUserID=1");
            Assert.Equal(0, again.ID);
        }

        [Fact]
        public async Task RoomingListAddsFreeRoomsToTheGroup()
        {
            DateTime arrival = DateTime.Today.AddDays(40);
            int groupID = await Stay(await Room("G0"), arrival, arrival.AddDays(2));
            // Pointing Group_ReservationID at itself makes this stay the group's head, named and
            // marked as charge master.
            await Run("UPDATE SdReservations SET Group_ReservationID=ReservationID,GroupName='Smith Wedding',ChargeMaster=1 WHERE ReservationID=" + groupID);
            int free = await Room("G1"), busy = await Room("G2");
            // The busy room is taken from day 41 to day 43, which overlaps the group's days 40 to
            // 42.
            await Stay(busy, arrival.AddDays(1), arrival.AddDays(3));
            var list = new RoomingListSaveDataStruct
            {
                GroupReservationID = groupID, ActiveUserID = 1,
                Rows = new List<RoomingListRow> { new RoomingListRow { ProductID = free, FirstName = "Tom", LastName = "Smith", Adults = 2 }, new RoomingListRow { ProductID = busy, FirstName = "Sue", LastName = "Smith", Adults = 1 } }
            };
            // The save reports the clash on the busy row but still saves the free row, so one
            // failure does not undo the other rows.
            MessagesResponseStruct saved = await Post<MessagesResponseStruct>("SaveRoomingListData", list, "");
            Assert.False(saved.Result);
            Assert.Equal("G2 is not available for Sue Smith.", Assert.Single(saved.Messages));

            SdhReservationModel member = Assert.Single(await SdhReservation.Load("WHERE SdReservations.Group_ReservationID=" + groupID + " AND SdReservations.ReservationID<>" + groupID));
            // The new member takes the group's dates and charge-master flag, the room and adult
            // count from its row, and a contact made from the row's name.
            Assert.Equal((free, arrival, arrival.AddDays(2), (short)2, true), (member.ProductID, member.DateArrival, member.DateDeparture, member.Adults, member.ChargeMaster));
            Assert.Equal("Tom Smith", await SdhReservation.GetGuestName(member.ReservationID));
            GroupInfo group = Assert.Single(await Get<List<GroupInfo>>("LoadGroups?pDateArrive=" + arrival.ToString("yyyy-MM-dd")), G => G.GroupReservationID == groupID);
            Assert.Equal(("Smith Wedding", 1, 2, false), (group.GroupName, group.Rooms, group.Adults, group.IsTentative));

            // The same guest again keeps the contact; the group can be made tentative as a whole.
            list.Rows = new List<RoomingListRow> { new RoomingListRow { ReservationID = member.ReservationID, FirstName = "Tom", LastName = "Smith", Adults = 3 } };
            Assert.True((await Post<MessagesResponseStruct>("SaveRoomingListData", list, "")).Result);
            SdhReservationModel again = await SdhReservation.Load(member.ReservationID);
            Assert.Equal((member.ContactID, (short)3), (again.ContactID, again.Adults));
            // The tentative flag is applied to the group as a whole, and the member's status is
            // set to 0.
            Assert.True(await Get<bool>("ChangeGroupTentative?pResID=" + member.ReservationID + "&pGroupResID=" + groupID + "&pIsTentative=true&pStatusChanged=true"));
            Assert.True(Assert.Single(await SdhGroupReservation.LoadGroups(arrival), G => G.GroupReservationID == groupID).IsTentative);
            Assert.Equal(0, (await SdhReservation.Load(member.ReservationID)).ReservationStatusID);
        }

        [Fact]
        public async Task CheckInListShowsTheLinkedGuests()
        {
            int resID = await Stay(await Room("K1"), DateTime.Today, DateTime.Today.AddDays(2));
            SdhReservationModel res = await SdhReservation.Load(resID);
            int secondID = await Insert("SdContacts", new Dictionary<string, object> { ["FirstName"] = "Kim", ["LastName"] = "Second" });
            // The main contact is added as well as the second guest, so the reservation's guest
            // list holds both.
            await Post<object>("AddContactModel", res, "pContactID=" + res.ContactID);
            await Post<object>("AddContactModel", res, "pContactID=" + secondID);
            DateTime sent = DateTime.Today.AddHours(9);
            // Only the main contact's link row gets a pre-check-in time, 09:00 today.
            await Run("UPDATE SxReservationContacts SET PreCheckInSent=@Sent WHERE ReservationID=@ResID AND ContactID=@ContactID", sent, resID, res.ContactID);
            string route = "loadReadyForCheckInReservations?pArrivalDate=" + DateTime.Today.ToString("yyyy-MM-dd") + "&pCheckAllGuests=";
            // With pCheckAllGuests=true the list returns one row per linked guest on the
            // reservation.
            List<ReadyForCheckInReservations> all = (await Get<List<ReadyForCheckInReservations>>(route + "true")).FindAll(R => R.ReservationID == resID);
            Assert.Equal(new[] { "Ann", "Kim" }, all.Select(R => R.FirstName).OrderBy(N => N));
            // With false, only the main guest is listed, carrying the pre-check-in time set above.
            ReadyForCheckInReservations main = Assert.Single(await Get<List<ReadyForCheckInReservations>>(route + "false"), R => R.ReservationID == resID);
            Assert.Equal(("Ann", sent), (main.FirstName, main.PreCheckInSent));
        }

        [Fact]
        public async Task GuestsAndRemarksAreAddedToAReservation()
        {
            int resID = await Stay(await Room("N1"), DateTime.Today.AddDays(5), DateTime.Today.AddDays(6));
            SdhReservationModel res = await SdhReservation.Load(resID);
            int secondID = await Insert("SdContacts", new Dictionary<string, object> { ["FirstName"] = "Bob", ["LastName"] = "Second" });
            await Post<object>("AddContactModel", res, "pContactID=" + secondID);
            // Adding the same contact twice must leave one link; the list expects the main contact
            // first and then the second guest.
            await Post<object>("AddContactModel", res, "pContactID=" + secondID);
            Assert.Equal(new[] { res.ContactID, secondID }, (await SdhReservation.Load(resID)).Contacts.Select(C => C.ContactID));

            await Post<object>("SaveLegacyRemark", new DownloadStruct { ReservationID = resID, Remark = "Late arrival" }, "pActiveUserID=1");
            // Each remark is appended on a new line after the earlier ones rather than replacing
            // them.
            await Post<object>("SaveLegacyRemark", new DownloadStruct { ReservationID = resID, Remark = "Cot needed" }, "pActiveUserID=1");
            Assert.Equal("Late arrival" + Environment.NewLine + "Cot needed", (await SdhReservation.Load(resID)).Remarks);
        }

        [Fact]
        public async Task CheckInListFindsArrivalsWrittenAsDateLiterals()
        {
            // One stay's arrival set by a literal in SQL, another stay inserted with literal dates:
            // both arrive on the day that the check-in list is asked for as a parameter.
            int updated = await Stay(await Room("L1"), new DateTime(2031, 3, 16), new DateTime(2031, 3, 19));
            // The arrival is rewritten in SQL as a string literal, not passed as a parameter.
            await Run("UPDATE SdReservations SET DateArrival = '2031-03-17' WHERE ReservationID = @P0", updated);
            // The key is drawn from the sequence by hand because this row is inserted in raw SQL
            // rather than through Insert.
            int inserted = await SdlSequence.GetNextValue("SdReservations");
            // The row is inserted with literal dates and only the listed columns, using a new room
            // and the first stay's contact.
            await Run("INSERT INTO SdReservations (ReservationID,ProductID,ContactID,DateArrival,DateDepart,ReservationStatusID,IsActive) VALUES (@P0,@P1,@P2,'2031-03-17','2031-03-18',1,1)",
                inserted, await Room("L2"), await SdhReservation.GetContactID(updated));

            // Both stays must be found when the same day is passed as a route parameter, however
            // the stored arrival was written.
            List<ReadyForCheckInReservations> arrivals = await Get<List<ReadyForCheckInReservations>>("loadReadyForCheckInReservations?pArrivalDate=2031-03-17&pCheckAllGuests=false");
            Assert.Equal(new[] { updated, inserted }, arrivals.Select(R => R.ReservationID).OrderBy(I => I));
        }

        [Fact]
        public async Task AccountIsSavedAndLoaded()
        {
            SdlAccountModel account = new SdlAccountModel { Name = "Acme Travel", AccountNumber = "ACM001", AccountTypeID = 2, EmailAddress = "desk@acme.test", TelNo = "021 555", BuyerInvoiceType = 2 };
            // Saving a new account is expected to return it with its new AccountID filled in.
            SdlAccountModel saved = await Post<SdlAccountModel>("SaveAccount", account, "pActiveUserID=1");
            Assert.True(saved.AccountID > 0);
            SdlAccountModel loaded = await SdlAccount.Load(saved.AccountID);
            Assert.Equal(("Acme Travel", "ACM001", 2, "desk@acme.test", "021 555", 2), (loaded.Name, loaded.AccountNumber, loaded.AccountTypeID, loaded.EmailAddress, loaded.TelNo, loaded.BuyerInvoiceType));
            Assert.Equal("Acme Travel", await SdlAccount.GetName(saved.AccountID));

            loaded.Name = "Acme Tours";
            // Saving a loaded account keeps its ID, so the route updates rather than inserts when
            // an AccountID is present.
            Assert.Equal(saved.AccountID, (await Post<SdlAccountModel>("SaveAccount", loaded, "pActiveUserID=1")).AccountID);
            // GetAccountName is read synchronously here and must already return the new name after
            // the update.
            Assert.Equal("Acme Tours", SdlAccount.GetAccountName(saved.AccountID));
            // The number is held by only one account so far, so it is not reported as a duplicate.
            Assert.DoesNotContain("ACM001", await Get<List<string>>("GetDuplicateAccNumbers"));
            await Post<SdlAccountModel>("SaveAccount", new SdlAccountModel { Name = "Acme Copy", AccountNumber = "ACM001" }, "pActiveUserID=1");
            // A second account saved with the same number makes it a duplicate; the save itself is
            // not refused.
            Assert.Contains("ACM001", await Get<List<string>>("GetDuplicateAccNumbers"));
        }
    }
}
