/*
 * Loads and prices reservations for arrivals and departures. One query lists reservations arriving
 * on a date, with guest names, room text and housekeeping status. Another lists reservations
 * departing on a date, with the balances owed by the guest and by up to three linked accounts. A
 * third lists a reservation's bill accounts, and a forecast method totals a room charge from a
 * custom rate or from monthly rate tables walked night by night. Each query opens its own database
 * handler, reads columns by ordinal, and wraps any failure in a new Exception that carries the
 * original as its inner exception.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Threading.Tasks;
using DatabaseHandlers;
using Infrastructure.Common;
using Infrastructure.Common.Enums;
using Infrastructure.Common.Models;
using Infrastructure.Common.Structs;
using Logging;
using Newtonsoft.Json.Linq;
using DatabaseHandlers.DatabaseInterface;
using System.Data.Common;

namespace BelraBex
{
    public partial class SdhReservation
    {
        #region Functions::Public

        /// <summary>
        /// Returns one entry per row of an arrival-date query. With pCheckAllGuests, each contact
        /// linked to a reservation yields its own entry; otherwise only the reservation's main
        /// contact does. An empty list means nothing matched. The date is compared for equality, so
        /// its time part must equal the stored arrival value.
        /// </summary>
        public static async Task<List<ReadyForCheckInReservations>> loadReadyForCheckInReservations(DateTime pArrivalDate,
            bool pCheckAllGuests)
        {
            var resers = new List<ReadyForCheckInReservations>();

            try
            {
                // The column order fixes the ordinals read below: 0 reservation, 1 product, 2
                // contact, 3-4 first and last name, 5 remarks, 6 group, 7-8 arrival and departure,
                // 9-10 the pre-check-in values from the link table X.
                var strQ = "SELECT A.ReservationID,A.ProductID,C.ContactID,C.Firstname,C.Lastname,";
                strQ += "A.Remarks,A.GroupName,A.DateArrival,A.DateDepart,X.PreCheckInSent,X.PreCheckIn ";
                strQ += "FROM SdReservations A WITH (NOLOCK)";

                // With all guests, an inner join on the reservation-contact link gives one row per
                // linked contact and drops reservations that have no link rows. Otherwise the main
                // contact is joined directly and the link table is left-joined only for its
                // pre-check-in columns, so those can be null when the main contact has no link
                // row.
                if (pCheckAllGuests)
                    strQ += " INNER JOIN SxReservationContacts X WITH (NOLOCK) ON A.ReservationID=X.ReservationID INNER JOIN " + SdlCache.GetSharedTableName("SdContacts") + " C WITH (NOLOCK) ON X.ContactID=C.ContactID";
                else
                    strQ += " INNER JOIN " + SdlCache.GetSharedTableName("SdContacts") + " C WITH (NOLOCK) ON A.ContactID=C.ContactID LEFT JOIN SxReservationContacts X WITH (NOLOCK) ON X.ContactID=A.ContactID AND A.ReservationID=X.ReservationID ";

                // Leaves out status ids 2, 3 and 5, no-shows, conference rooms, conferences and
                // inactive rows. The boolean literals are rendered by DatabaseHandler.SQLBoolean,
                // and only the arrival date is passed as a parameter.
                strQ += " WHERE A.DateArrival=@DateArrival" +
                        " AND A.ReservationStatusID<>" +
                        2 +
                        " AND A.ReservationStatusID<>" +
                        3 +
                        " AND A.ReservationStatusID<>" +
                        5 +
                        " AND A.NoShow=" +
                        DatabaseHandler.SQLBoolean(false) +
                        " AND A.IsConfRoom=" +
                        DatabaseHandler.SQLBoolean(false) +
                        " AND A.IsConference=" +
                        DatabaseHandler.SQLBoolean(false) +
                        " AND A.IsActive=" +
                        DatabaseHandler.SQLBoolean(true);

                // The handler is disposed when the block ends, including when a read throws.
                using (IDatabase DB = DatabaseHandler.GetDatabaseHandler())
                {
                    DB.CreateCommand(strQ);
                    // Passing the date as a parameter keeps its value out of the SQL text.
                    DB.AddParameter("@DateArrival", DbType.DateTime, pArrivalDate, ParameterDirection.Input);

                    using (var SQLdta = await DB.ExecuteReader(true))
                    {
                        // Rows are mapped by ordinal, so any change to the SELECT column order
                        // must be mirrored in these reads.
                        while (await SQLdta.ReadAsync())
                        {
                            var res = new ReadyForCheckInReservations();

                            res.ReservationID = await DB.SQLGetId(SQLdta, 0);
                            res.ProductID = await DB.SQLGetId(SQLdta, 1);
                            res.ContactID = await DB.SQLGetId(SQLdta, 2);
                            // The room text does not come from the query; it is built from product
                            // lookups as "name - description".
                            res.RoomName = SdhProduct.GetProductName(res.ProductID) + " - " + SdhProduct.GetProductDescription(res.ProductID);
                            res.FirstName = await DB.SQLGetString(SQLdta, 3);
                            res.LastName = await DB.SQLGetString(SQLdta, 4);
                            res.Remarks = await DB.SQLGetString(SQLdta, 5);
                            res.GroupName = await DB.SQLGetString(SQLdta, 6);
                            res.ArrivalDate = await DB.SQLGetDateTime(SQLdta, 7);
                            res.DepartureDate = await DB.SQLGetDateTime(SQLdta, 8);
                            res.PreCheckInSent = await DB.SQLGetDateTime(SQLdta, 9);
                            res.PreCheckIn = await DB.SQLGetDateTime(SQLdta, 10);

                            //* Room Status
                            res.HousekeepingStatus = SdhProductStatus.LoadRoomStatus(res.ProductID).ProductStatusName;

                            // Rows are added in reader order; the query has no ORDER BY, so the
                            // order is whatever the database returns.
                            resers.Add(res);
                            res = new ReadyForCheckInReservations();
                        }
                    }
                }
            }
            catch (Exception exc)
            {
                // Any failure, including in the product or room-status lookups, surfaces as a
                // plain Exception with this message; callers need InnerException for the cause.
                throw new Exception("Could not load reservations", exc);
            }

            return resers;
        }

        /// <summary>
        /// Estimates a reservation's room charge and returns 0 for a null reservation. RateNameID 1
        /// selects a custom rate, whose total is one figure from the occupancy with no per-night
        /// multiplication. Any other rate name is priced night by night from monthly rate tables
        /// for the room's product type.
        /// </summary>
        public static async Task<decimal> GetReservationRateForcast(SdhReservationModel pRes)
        {
            decimal total = 0;

            if (pRes == null)
                return total;

            try
            {
                // Custom-rate branch. A CustomRateID of zero or less leaves the total at 0 without
                // loading anything.
                if (pRes.RateNameID == 1)
                {
                    if (pRes.CustomRateID <= 0)
                        return total;

                    var custRate = await SdhCustomRate.Load(pRes.CustomRateID);

                    // Unit returns the flat Unit figure whatever the occupancy. Per-person
                    // example: Adultpp 100 with two adults, plus Child1pp 40 with one child in
                    // band 1, gives 200 + 40 = 240. A rate type not listed leaves the total at 0.
                    switch (custRate.RateType)
                    {
                        case DefEnums.RateType.Unit:
                            total = custRate.Unit;
                            break;
                        case DefEnums.RateType.PersonPerPeron:

                            total += custRate.Adultpp*pRes.Adults;
                            total += ((pRes.Child1 > 0) ? custRate.Child1pp*pRes.Child1 : 0);
                            total += ((pRes.Child2 > 0) ? custRate.Child2pp*pRes.Child2 : 0);
                            total += ((pRes.Child3 > 0) ? custRate.Child3pp*pRes.Child3 : 0);

                            break;
                        case DefEnums.RateType.PersonPerRoom:
                            // Per-room pricing takes the per-adult price for the exact adult count
                            // and multiplies it by that count; for example, Adult3 of 80 with
                            // three adults gives 240. Nine adults use Adult9p. Zero adults or more
                            // than nine match no case and add nothing for adults, but children are
                            // still added.
                            switch (pRes.Adults)
                            {
                                case 1: total = custRate.Adult1; break;
                                case 2: total = custRate.Adult2*2; break;
                                case 3: total = custRate.Adult3*3; break;
                                case 4: total = custRate.Adult4*4; break;
                                case 5: total = custRate.Adult5*5; break;
                                case 6: total = custRate.Adult6*6; break;
                                case 7: total = custRate.Adult7*7; break;
                                case 8: total = custRate.Adult8*8; break;
                                case 9: total = custRate.Adult9p*9; break;
                            }

                            // Each child band adds its per-room child price times its child count,
                            // on top of the adult figure; bands with no children add nothing.
                            total += ((pRes.Child1 > 0) ? custRate.Child1 * pRes.Child1 : 0);
                            total += ((pRes.Child2 > 0) ? custRate.Child2 * pRes.Child2 : 0);
                            total += ((pRes.Child3 > 0) ? custRate.Child3 * pRes.Child3 : 0);

                            break;
                    }
                    return total;
                }

                var startDate = pRes.DateArrival;
                var endDate = pRes.DateDeparture;

                var rateType = DefEnums.RateType.Unit;
                // The product type picks which rate row of each month table prices the room.
                var productType = SdhProduct.GetProductTypeID(pRes.ProductID);

                // The night count is the whole days between the dates, and a same-day or reversed
                // stay counts as one night. For example, arrival 30 Jan and departure 2 Feb give 3
                // nights.
                var days = (endDate - startDate).Days;
                if (days <= 0)
                    days = 1;

                // index is the zero-based position into the month table's daily arrays, so arrival
                // on the 30th gives 29.
                var index = startDate.Day - 1;

                // The arrival month's table is loaded first. In the loop the next month's table is
                // loaded when the stay crosses into it, and the index starts again at its first day.
                var rateNameMonth = await SdhMonthRates.Load(pRes.RateNameID, startDate.Month, startDate.Year);

                // Trace for 30 Jan to 2 Feb: the nights of 30 and 31 Jan read January at indices
                // 29 and 30. On 1 Feb the table's month no longer matches, so February is loaded,
                // index resets to 0 and that night reads entry 0.
                for (var i = 0; i < days; i++)
                {
                    // A night is skipped, adding nothing, when the current table holds no rate
                    // values.
                    if (rateNameMonth.mRateVals == null)
                        continue;

                    // The table's month and year are read from its first rate row, which is taken
                    // to describe the whole table.
                    if (rateNameMonth.mRateVals[0].mMonth != startDate.AddDays(i).Month ||
                        rateNameMonth.mRateVals[0].mYear != startDate.AddDays(i).Year)
                    {
                        rateNameMonth = await SdhMonthRates.Load(pRes.RateNameID, startDate.AddDays(i).Month, startDate.AddDays(i).Year);
                        // A newly loaded month always starts at its first day, because a stay can
                        // only enter a month on the 1st.
                        index = 0;

                        if (rateNameMonth.mRateVals == null)
                            continue;
                    }

                    if (rateNameMonth.mRateVals[0].mMonth == startDate.AddDays(i).Month &&
                        rateNameMonth.mRateVals[0].mYear == startDate.AddDays(i).Year)
                    {
                        rateNameMonth = await SdhMonthRates.Load(pRes.RateNameID, startDate.AddDays(i).Month, startDate.AddDays(i).Year);

                        if (rateNameMonth != null && rateNameMonth.mRateVals != null)
                        {
                            // Only the first rate row whose product type equals the room's type is
                            // used. The break after the switch ends the scan, so later rows of the
                            // same type are ignored, and a night with no matching row adds
                            // nothing.
                            for (var r = 0; r < rateNameMonth.mRateVals.Count; r++)
                            {
                                if (rateNameMonth.mRateVals[r].mProductTypeID != productType) continue;

                                // The rate type is read from the row for each night, so different
                                // months can price the same room differently.
                                rateType = (DefEnums.RateType) rateNameMonth.mRateVals[r].mRateType;

                                switch (rateType)
                                {
                                    case DefEnums.RateType.Unit:
                                        // Unit adds the night's room price from the daily Unit
                                        // array.
                                        total += rateNameMonth.mRateVals[r].mUnit[index];
                                        break;
                                    case DefEnums.RateType.PersonPerPeron:

                                        // Per-person: the night's adult price times the adult
                                        // count, plus each child band's price times its count when
                                        // that count is positive.
                                        total += rateNameMonth.mRateVals[r].mAdultpp[index]*pRes.Adults;
                                        total += ((pRes.Child1 > 0) ? rateNameMonth.mRateVals[r].mChild1pp[index]*pRes.Child1 : 0);
                                        total += ((pRes.Child2 > 0) ? rateNameMonth.mRateVals[r].mChild2pp[index]*pRes.Child2 : 0);
                                        total += ((pRes.Child3 > 0) ? rateNameMonth.mRateVals[r].mChild3pp[index]*pRes.Child3 : 0);

                                        break;
                                    case DefEnums.RateType.PersonPerRoom:
                                        switch (pRes.Adults)
                                        {
                                            // Per-room follows the same rule as the custom branch,
                                            // using the night's entry in each daily array. For
                                            // example, two adults with mAdult2[index] of 90 add
                                            // 180 for that night.
                                            case 1: total += rateNameMonth.mRateVals[r].mAdult1[index]; break;
                                            case 2: total += rateNameMonth.mRateVals[r].mAdult2[index] * 2; break;
                                            case 3: total += rateNameMonth.mRateVals[r].mAdult3[index] * 3; break;
                                            case 4: total += rateNameMonth.mRateVals[r].mAdult4[index] * 4; break;
                                            case 5: total += rateNameMonth.mRateVals[r].mAdult5[index] * 5; break;
                                            case 6: total += rateNameMonth.mRateVals[r].mAdult6[index] * 6; break;
                                            case 7: total += rateNameMonth.mRateVals[r].mAdult7[index] * 7; break;
                                            case 8: total += rateNameMonth.mRateVals[r].mAdult8[index] * 8; break;
                                            case 9: total += rateNameMonth.mRateVals[r].mAdult9p[index] * 9; break;
                                        }

                                        // Child bands use the per-room child arrays for the same
                                        // night index.
                                        total += ((pRes.Child1 > 0) ? rateNameMonth.mRateVals[r].mChild1[index] * pRes.Child1 : 0);
                                        total += ((pRes.Child2 > 0) ? rateNameMonth.mRateVals[r].mChild2[index] * pRes.Child2 : 0);
                                        total += ((pRes.Child3 > 0) ? rateNameMonth.mRateVals[r].mChild3[index] * pRes.Child3 : 0);
                                        break;
                                }
                                break;
                            }
                        }
                    }
                    else
                        index = 0;

                    // Moves to the next day of the month for the following night.
                    index++;
                }

            }
            catch (Exception exc)
            {
                // Any failure while loading or reading rate tables surfaces with this message and
                // the original as inner exception.
                throw new Exception("Could not get reservation rate forecast", exc);
            }

            // For non-custom rates, the result is the sum over all nights priced.
            return total;
        }

        /// <summary>
        /// Lists reservations departing on pDepartureDate, with the balance owed by each party. The
        /// query returns one row per linked guest. The first row of a reservation builds the
        /// account entries and the guest entry; later rows of the same reservation build only
        /// further guest entries. When pZeroBalanceIsActive is true, an entry is added only if its
        /// balance is above zero; otherwise it is added whatever the balance.
        /// </summary>
        public static async Task<List<ReadyForCheckOutReservations>> loadReadyForCheckOutReservations(
            DateTime pDepartureDate, bool pZeroBalanceIsActive)
        {
            // Records the reservation ids already seen, so that account entries come only from the
            // first row of each reservation.
            var ResIDs = new List<int>();
            var resers = new List<ReadyForCheckOutReservations>();

            try
            {
                // Each OUTER APPLY sums the reservation's non-cancelled transactions for one
                // party: the guest's own charges (no account, this contact) and those posted to
                // the Other, Agent and Agent2 accounts. Ordinals: 0 id, 1 conference flag, 2-3
                // product, 4-5 dates, 6 contact, 7-9 accounts, 10 group, 11-12 names, 13-16
                // balances. Status ids 3, 4 and 5, inactive rows, conference rooms and conferences
                // are excluded.
                var strQ = @"
SELECT SdReservations.ReservationID,SdReservations.IsConference,SdlProducts.Name,SdlProducts.Description,SdReservations.DateArrival,
SdReservations.DateDepart,SxReservationContacts.ContactID,SdReservations.Other_AccountID,SdReservations.Agent_AccountID,SdReservations.Agent2_AccountID,
SdReservations.GroupName,SC.Firstname,SC.Lastname,GuestBal.BalanceGuest,OtherBal.BalanceOther,AgentBal.BalanceAgent,Agent2Bal.BalanceAgent2
FROM SdReservations WITH (NOLOCK) 
INNER JOIN SxReservationContacts WITH (NOLOCK) ON SxReservationContacts.ReservationID=SdReservations.ReservationID
LEFT JOIN SdlProducts WITH (NOLOCK) ON SdlProducts.ProductID=SdReservations.ProductID
LEFT JOIN " + SdlCache.GetSharedTableName("SdContacts") + @" SC WITH (NOLOCK) ON SC.ContactID=SxReservationContacts.ContactID
OUTER APPLY (
  SELECT SUM(T.Amount) AS BalanceGuest
  FROM SdTransactions T WITH (NOLOCK)
  WHERE T.ReservationID=SdReservations.ReservationID
  AND T.AccountID IS NULL
  AND T.ContactID=SxReservationContacts.ContactID
  AND T.Cancel_TransactionID IS NULL
) AS GuestBal
OUTER APPLY (
  SELECT SUM(T.Amount) AS BalanceOther
  FROM SdTransactions T WITH (NOLOCK)
  WHERE T.ReservationID=SdReservations.ReservationID
  AND T.AccountID=SdReservations.Other_AccountID
  AND T.Cancel_TransactionID IS NULL
) AS OtherBal
OUTER APPLY (
  SELECT SUM(T.Amount) AS BalanceAgent
  FROM SdTransactions T WITH (NOLOCK)
  WHERE T.ReservationID=SdReservations.ReservationID
  AND T.AccountID=SdReservations.Agent_AccountID
  AND T.Cancel_TransactionID IS NULL
) AS AgentBal
OUTER APPLY (
  SELECT SUM(T.Amount) AS BalanceAgent2
  FROM SdTransactions T WITH (NOLOCK)
  WHERE T.ReservationID=SdReservations.ReservationID
  AND T.AccountID=SdReservations.Agent2_AccountID
  AND T.Cancel_TransactionID IS NULL
) AS Agent2Bal
WHERE SdReservations.IsActive=" + DatabaseHandler.SQLBoolean(true) +
" AND SdReservations.IsConfRoom=" + DatabaseHandler.SQLBoolean(false) +
" AND SdReservations.IsConference=" + DatabaseHandler.SQLBoolean(false) +
" AND SdReservations.DateDepart=@DateDepart" +
" AND SdReservations.ReservationStatusID<>" + 3 +
" AND SdReservations.ReservationStatusID<>" + 4 +
" AND SdReservations.ReservationStatusID<>" + 5;

                using (IDatabase DB = DatabaseHandler.GetDatabaseHandler())
                {
                    DB.CreateCommand(strQ);
                    // Only the departure date is passed as a parameter; like the check-in query,
                    // it is compared for equality.
                    DB.AddParameter("@DateDepart", DbType.DateTime, pDepartureDate, ParameterDirection.Input);

                    using (var SQLdta = await DB.ExecuteReader(true))
                    {
                        while (await SQLdta.ReadAsync())
                        {
                            var res = new ReadyForCheckOutReservations();
                            // These values are read once per row and shared by every entry built
                            // from that row.
                            var resID = await DB.SQLGetId(SQLdta, 0);
                            var isConference = await DB.SQLGetBoolean(SQLdta, 1);
                            // The room text is the product name and description, each trimmed and
                            // joined with " - ".
                            var room = (await DB.SQLGetString(SQLdta, 2)).Trim() + " - " + (await DB.SQLGetString(SQLdta, 3)).Trim();
                            var arrival = await DB.SQLGetDateTime(SQLdta, 4);
                            var departure = await DB.SQLGetDateTime(SQLdta, 5);
                            var group = (await DB.SQLGetString(SQLdta, 10)).Trim();
                            // The four balances come from the OUTER APPLY sums in the order guest,
                            // Other, Agent, Agent2.
                            var balanceGuest = await DB.SQLGetDecimal(SQLdta, 13);
                            var balanceOther = await DB.SQLGetDecimal(SQLdta, 14);
                            var balanceAgent = await DB.SQLGetDecimal(SQLdta, 15);
                            var balanceAgent2 = await DB.SQLGetDecimal(SQLdta, 16);

                            // Only the first row seen for a reservation takes this branch.
                            if (ResIDs.Contains(resID) == false)
                            {
                                ResIDs.Add(resID);

                                // In the conference handling, Other_AccountID (column 7) is
                                // treated as the booking company and Agent_AccountID (column 8) as
                                // the paying company.
                                if (isConference)
                                {
                                    var bookByCompanyID = await DB.SQLGetId(SQLdta, 7);
                                    var payByCompanyID = await DB.SQLGetId(SQLdta, 8);
                                    string strQBillAccounts;

                                    // A booking company gets an entry with the Other balance and
                                    // the account's name. Without one, the guest gets the entry
                                    // instead, named "first - last" and carrying the guest
                                    // balance.
                                    if (bookByCompanyID > 0)
                                    {
                                        if (pZeroBalanceIsActive)
                                        {
                                            if (balanceOther > 0)
                                            {
                                                res.ReservationID = resID;
                                                res.ContactID = await DB.SQLGetId(SQLdta, 6);
                                                res.AccountID = bookByCompanyID;
                                                res.Room = "Conference";
                                                res.Name = await SdlAccount.GetName(await DB.SQLGetId(SQLdta, 7));
                                                res.Group = "";
                                                res.ArrivalDate = arrival;
                                                res.DepartureDate = departure;
                                                res.Balance = balanceOther;
                                                resers.Add(res);
                                            }
                                        }
                                        else
                                        {
                                            res.ReservationID = resID;
                                            res.ContactID = await DB.SQLGetId(SQLdta, 6);
                                            res.AccountID = bookByCompanyID;
                                            res.Room = "Conference";
                                            res.Name = await SdlAccount.GetName(await DB.SQLGetId(SQLdta, 7));
                                            res.Group = "";
                                            res.ArrivalDate = arrival;
                                            res.DepartureDate = departure;
                                            res.Balance = balanceOther;
                                            resers.Add(res);
                                        }
                                    }
                                    else
                                    {
                                        if (pZeroBalanceIsActive)
                                        {
                                            if (balanceGuest > 0)
                                            {
                                                res.ReservationID = resID;
                                                res.ContactID = await DB.SQLGetId(SQLdta, 6);
                                                // AccountID -1 marks an entry that belongs to the
                                                // guest rather than to an account.
                                                res.AccountID = -1;
                                                res.Room = "Conference";
                                                res.Name = (await DB.SQLGetString(SQLdta, 11)).Trim() + " - " + (await DB.SQLGetString(SQLdta, 12)).Trim();
                                                res.Group = "";
                                                res.ArrivalDate = arrival;
                                                res.DepartureDate = departure;
                                                res.Balance = balanceGuest;
                                                resers.Add(res);
                                            }
                                        }
                                        else
                                        {
                                            res.ReservationID = resID;
                                            res.ContactID = await DB.SQLGetId(SQLdta, 6);
                                            res.AccountID = -1;
                                            res.Room = "Conference";
                                            res.Name = (await DB.SQLGetString(SQLdta, 11)).Trim() + " - " + (await DB.SQLGetString(SQLdta, 12)).Trim();
                                            res.Group = "";
                                            res.ArrivalDate = arrival;
                                            res.DepartureDate = departure;
                                            res.Balance = balanceGuest;
                                            resers.Add(res);
                                        }
                                    }

                                    // The paying company gets its own entry, with the Agent
                                    // balance, only when it is set and differs from the booking
                                    // company.
                                    if (payByCompanyID > 0 && bookByCompanyID != payByCompanyID)
                                    {
                                        if (pZeroBalanceIsActive)
                                        {
                                            if (balanceAgent > 0)
                                            {
                                                res.ReservationID = resID;
                                                res.ContactID = await DB.SQLGetId(SQLdta, 6);
                                                res.AccountID = payByCompanyID;
                                                res.Room = "Conference";
                                                res.Name = await SdlAccount.GetName(payByCompanyID);
                                                res.Group = "";
                                                res.ArrivalDate = arrival;
                                                res.DepartureDate = departure;
                                                res.Balance = balanceAgent;
                                                resers.Add(res);
                                            }
                                        }
                                        else
                                        {
                                            res.ReservationID = resID;
                                            res.ContactID = await DB.SQLGetId(SQLdta, 6);
                                            res.AccountID = payByCompanyID;
                                            res.Room = "Conference";
                                            res.Name = await SdlAccount.GetName(payByCompanyID);
                                            res.Group = "";
                                            res.ArrivalDate = arrival;
                                            res.DepartureDate = departure;
                                            res.Balance = balanceAgent;
                                            resers.Add(res);
                                        }
                                    }

                                    // Next come the conference's bill accounts, keeping only rows
                                    // whose contact or account exists in the shared tables. In
                                    // this query, column 0 is ContactID and column 1 is AccountID.
                                    strQBillAccounts =
                                        "SELECT S.ContactID,S.AccountID FROM SxReservationBillAccounts S WITH (NOLOCK) WHERE S.ReservationID=" +
                                        DBUtils.SQLSetIdParm(resID) +
                                        @" AND (S.ContactID IN (SELECT ContactID FROM " + SdlCache.GetSharedTableName("SdContacts") + @" C WITH (NOLOCK) WHERE C.ContactID=S.ContactID)
OR S.AccountID IN (SELECT AccountID FROM " + SdlCache.GetSharedTableName("SdAccounts") + " A WITH (NOLOCK) WHERE A.AccountID=S.AccountID))";                                    
                                    
                                    DB.CreateCommand(strQBillAccounts);
                                    using (var SQLdta1 = await DB.ExecuteReader(true))
                                    {
                                        while (await SQLdta1.ReadAsync())
                                        {
                                            // A bill row is named by its account when AccountID is
                                            // positive; otherwise it is named by its contact as
                                            // "first - last", if that contact loads.
                                            if ((await DB.SQLGetId(SQLdta1, 1)) > 0)
                                                res.Name = await SdlAccount.GetName(await DB.SQLGetId(SQLdta1, 1));
                                            else if ((await DB.SQLGetId(SQLdta1, 0)) > 0)
                                            {
                                                var con = await SdlContact.getContact(await DB.SQLGetId(SQLdta1, 0));
                                                if (con != null)
                                                    res.Name = con.Firstname + " - " + con.Lastname;
                                            }

                                            // Bill-account entries are added only when zero
                                            // balances are shown. They always carry balance 0 and
                                            // the bill row's AccountID.
                                            if (pZeroBalanceIsActive == false)
                                            {
                                                res.ReservationID = resID;
                                                res.ContactID = await DB.SQLGetId(SQLdta, 6);
                                                res.AccountID = await DB.SQLGetId(SQLdta1, 1);
                                                res.Room = "Conference";
                                                res.Group = "";
                                                res.ArrivalDate = arrival;
                                                res.DepartureDate = departure;
                                                res.Balance = 0;
                                                resers.Add(res);
                                            }
                                        }
                                    }
                                }
                                else
                                {
                                    // Non-conference: a positive Other_AccountID (column 7) yields
                                    // an account entry with ContactID -1, the account's name, the
                                    // room, the group and the Other balance.
                                    if (await DB.SQLGetId(SQLdta, 7) > 0)
                                    {
                                        if (pZeroBalanceIsActive)
                                        {
                                            if (balanceOther > 0)
                                            {
                                                res.ReservationID = resID;
                                                res.ContactID = -1;
                                                res.AccountID = await DB.SQLGetId(SQLdta, 7);
                                                res.Room = room;
                                                res.Name = await SdlAccount.GetName(await DB.SQLGetId(SQLdta, 7));
                                                res.Group = group;
                                                res.ArrivalDate = arrival;
                                                res.DepartureDate = departure;
                                                res.Balance = balanceOther;
                                                resers.Add(res);
                                            }
                                        }
                                        else
                                        {
                                            res.ReservationID = resID;
                                            res.ContactID = -1;
                                            res.AccountID = await DB.SQLGetId(SQLdta, 7);
                                            res.Room = room;
                                            res.Name = await SdlAccount.GetName(await DB.SQLGetId(SQLdta, 7));
                                            res.Group = group;
                                            res.ArrivalDate = arrival;
                                            res.DepartureDate = departure;
                                            res.Balance = balanceOther;
                                            resers.Add(res);
                                        }
                                    }

                                    // The Agent account gets an entry only when it is positive and
                                    // differs from Other. Agent2 gets one only when it differs
                                    // from both, so an account filling several roles is listed
                                    // once. For example, Other 12, Agent 12 and Agent2 30 give
                                    // entries for 12 (Other balance) and 30 (Agent2 balance).
                                    if ((await DB.SQLGetId(SQLdta, 8) > 0) &&
                                        (await DB.SQLGetId(SQLdta, 7) != await DB.SQLGetId(SQLdta, 8)))
                                    {
                                        if (pZeroBalanceIsActive)
                                        {
                                            if (balanceAgent > 0)
                                            {
                                                res.ReservationID = resID;
                                                res.ContactID = -1;
                                                res.AccountID = await DB.SQLGetId(SQLdta, 8);
                                                res.Room = room;
                                                res.Name = await SdlAccount.GetName(await DB.SQLGetId(SQLdta, 8));
                                                res.Group = group;
                                                res.ArrivalDate = arrival;
                                                res.DepartureDate = departure;
                                                res.Balance = balanceAgent;
                                                resers.Add(res);
                                            }
                                        }
                                        else
                                        {
                                            res.ReservationID = resID;
                                            res.ContactID = -1;
                                            res.AccountID = await DB.SQLGetId(SQLdta, 8);
                                            res.Room = room;
                                            res.Name = await SdlAccount.GetName(await DB.SQLGetId(SQLdta, 8));
                                            res.Group = group;
                                            res.ArrivalDate = arrival;
                                            res.DepartureDate = departure;
                                            res.Balance = balanceAgent;
                                            resers.Add(res);
                                        }
                                    }

                                    if ((await DB.SQLGetId(SQLdta, 9) > 0) &&
                                        (await DB.SQLGetId(SQLdta, 9) != await DB.SQLGetId(SQLdta, 7)) &&
                                        (await DB.SQLGetId(SQLdta, 9) != await DB.SQLGetId(SQLdta, 8)))
                                    {
                                        if (pZeroBalanceIsActive)
                                        {
                                            if (balanceAgent2 > 0)
                                            {
                                                res.ReservationID = resID;
                                                res.ContactID = -1;
                                                res.AccountID = await DB.SQLGetId(SQLdta, 9);
                                                res.Room = room;
                                                res.Name = await SdlAccount.GetName(await DB.SQLGetId(SQLdta, 9));
                                                res.Group = group;
                                                res.ArrivalDate = arrival;
                                                res.DepartureDate = departure;
                                                res.Balance = balanceAgent2;
                                                resers.Add(res);
                                            }
                                        }
                                        else
                                        {
                                            res.ReservationID = resID;
                                            res.ContactID = -1;
                                            res.AccountID = await DB.SQLGetId(SQLdta, 9);
                                            res.Room = room;
                                            res.Name = await SdlAccount.GetName(await DB.SQLGetId(SQLdta, 9));
                                            res.Group = group;
                                            res.ArrivalDate = arrival;
                                            res.DepartureDate = departure;
                                            res.Balance = balanceAgent2;
                                            resers.Add(res);
                                        }
                                    }

                                    // After the accounts, the guest on this first row gets an
                                    // entry with the guest balance, AccountID -1 and "first -
                                    // last" as name.
                                    if (pZeroBalanceIsActive)
                                    {
                                        if (balanceGuest > 0)
                                        {
                                            res.ReservationID = resID;
                                            res.ContactID = await DB.SQLGetId(SQLdta, 6);
                                            res.AccountID = -1;
                                            res.Room = room;
                                            res.Name = (await DB.SQLGetString(SQLdta, 11)).Trim() + " - " +
                                                       (await DB.SQLGetString(SQLdta, 12)).Trim();
                                            res.Group = group;
                                            res.ArrivalDate = arrival;
                                            res.DepartureDate = departure;
                                            res.Balance = balanceGuest;
                                            resers.Add(res);
                                        }
                                    }
                                    else
                                    {
                                        res.ReservationID = resID;
                                        res.ContactID = await DB.SQLGetId(SQLdta, 6);
                                        res.AccountID = -1;
                                        res.Room = room;
                                        res.Name = (await DB.SQLGetString(SQLdta, 11)).Trim() + " - " +
                                                   (await DB.SQLGetString(SQLdta, 12)).Trim();
                                        res.Group = group;
                                        res.ArrivalDate = arrival;
                                        res.DepartureDate = departure;
                                        res.Balance = balanceGuest;
                                        resers.Add(res);
                                    }
                                }
                            }
                            else
                            {
                                // Rows of a reservation already seen describe another linked
                                // guest, so only that guest's own balance is considered here.
                                if (isConference)
                                {
                                    res.Group = "";
                                    res.Name = group;
                                }
                                else
                                {
                                    res.Name = (await DB.SQLGetString(SQLdta, 11)).Trim() + " - " +
                                               (await DB.SQLGetString(SQLdta, 12)).Trim();
                                }

                                // The entry for this additional contact uses the reservation's
                                // room and group and this contact's own guest balance.
                                if (pZeroBalanceIsActive)
                                {
                                    if (balanceGuest > 0)
                                    {
                                        res.ReservationID = resID;
                                        res.ContactID = await DB.SQLGetId(SQLdta, 6);
                                        res.AccountID = -1;
                                        res.Room = room;
                                        res.Name = (await DB.SQLGetString(SQLdta, 11)).Trim() + " - " +
                                                   (await DB.SQLGetString(SQLdta, 12)).Trim();
                                        res.Group = group;
                                        res.ArrivalDate = arrival;
                                        res.DepartureDate = departure;
                                        res.Balance = balanceGuest;
                                        resers.Add(res);
                                    }
                                }
                                else
                                {
                                    res.ReservationID = resID;
                                    res.ContactID = await DB.SQLGetId(SQLdta, 6);
                                    res.AccountID = -1;
                                    res.Room = room;
                                    res.Name = (await DB.SQLGetString(SQLdta, 11)).Trim() + " - " +
                                               (await DB.SQLGetString(SQLdta, 12)).Trim();
                                    res.Group = group;
                                    res.ArrivalDate = arrival;
                                    res.DepartureDate = departure;
                                    res.Balance = balanceGuest;
                                    resers.Add(res);
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception exc)
            {
                // Any failure, including the account and contact name lookups, surfaces with this
                // message.
                throw new Exception("Could not find reservations", exc);
            }
            return resers;
        }

        /// <summary>
        /// Lists every bill account linked to a reservation, without checking that the account or
        /// contact still exists. Display text is the account's name when AccountID is positive,
        /// otherwise the contact's name and surname. An empty list means the reservation has no
        /// bill rows.
        /// </summary>
        public static async Task<List<BillAccount>> GetConfBillAccounts(int pReservationID)
        {
            var accounts = new List<BillAccount>();

            try
            {
                // The column order is AccountID then ContactID, the reverse of the bill-account
                // query in loadReadyForCheckOutReservations. The integer id is concatenated into
                // the SQL text rather than passed as a parameter.
                var strQ = "SELECT AccountID,ContactID FROM SxReservationBillAccounts WITH (NOLOCK) WHERE ReservationID=" + pReservationID;

                using (IDatabase DB = DatabaseHandler.GetDatabaseHandler())
                {
                    DB.CreateCommand(strQ);

                    using (var SQLdta = await DB.ExecuteReader(true))
                    {
                        while (await SQLdta.ReadAsync())
                        {
                            var bill = new BillAccount();

                            bill.AccountID = await DB.SQLGetId(SQLdta, 0);
                            bill.ContactID = await DB.SQLGetId(SQLdta, 1);

                            // AccountID takes priority, so a row with both ids set is shown by its
                            // account name.
                            if (bill.AccountID > 0)
                            {
                                string accName = await SdlAccount.GetName(bill.AccountID);
                                bill.DisplayText = accName;
                            }
                            else
                            {
                                // Rows with no positive account id are named from ContactID,
                                // whatever its value.
                                string conName = await SdlContact.GetNameSurname(bill.ContactID);
                                bill.DisplayText = conName;
                            }

                            accounts.Add(bill);
                            bill = new BillAccount();
                        }
                    }
                }
            }
            catch (Exception exc)
            {
                // Any failure, including a name lookup, surfaces with this message and the
                // original as inner exception.
                throw new Exception("Could not load Conf Bill Account", exc);
            }
            return accounts;
        }
        #endregion
    }
}
