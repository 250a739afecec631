/*
 * Links the local accommodation catalogue to a web service for one venue's online channels. It
 * lists accommodation products with their link state for a channel and property, reports
 * day-by-day availability and rates for a room type, and uploads room types and rooms before
 * linking or unlinking them. Instance methods share the venue, channel and property IDs set in the
 * constructor, plus web room and room-type lists that GetVenueChannelRooms and
 * UploadRoomsToChannel fetch before use. isRoomOnOtherProperty and uploadRoomType read those
 * lists, so they only give meaningful answers after such a fetch. Local data comes from SdlCache
 * and SQL Server queries, and remote data from CommunicationWrapper calls, most of which log
 * failures with CreateLog and rethrow them wrapped in a new Exception.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Threading.Tasks;
using System.Linq;
using Wrapper;
using Infrastructure.Common.PMS2WEB.Models;
using Infrastructure.Common.PMS2WEB.Structs;
using Infrastructure.Common;
using Infrastructure.Common.Models;
using Infrastructure.Common.Structs;
using BelraBex;
using DatabaseHandlers;
using static BelraBex.SdlCache;
using static BelraBex.SdhReservation;
using static BelraBex.SdhAccountRates;
using static BelraBex.SdhMonthRates;
using static BelraBex.SdhProduct;
using static BelraBex.SdhProductType;
using static BelraBex.DBUtils;
using static BelraBex.SdlActivityLog;
using Infrastructure.Common.Structs.ChannelManagement;
using static ChannelManagement.VenueChannels;
using ChannelManagementStructs = Infrastructure.Common.Structs.ChannelManagement;
using static Logging.CustomLogger;
using Infrastructure.Common.Enums;
using static Infrastructure.Common.Models.SdhMonthRatesModel;
using static Infrastructure.Common.Structs.AccountRatesInfo;
using Infrastructure.Common.IntegrationsAPI.Models;
using static DatabaseHandlers.DatabaseHandler;
using RoomsSetup = ChannelManagement.ChannelManagementStructs.RoomsSetup;
using VenueChannelInfo = Infrastructure.Common.PMS2WEB.Structs.VenueChannelInfo;

namespace ChannelManagement
{
    /// <summary>
    /// Each instance serves one venue, channel and channel property. The web lists it caches belong
    /// to that instance, so a new instance starts with nothing cached and must fetch again.
    /// </summary>
    public class Rooms
    {
        /// <summary>
        /// Stays null when the constructor is told not to load it, as GetRoomTypesFromWeb does for
        /// its helper instance. Members that read mChannel from it need an instance built with
        /// loading turned on.
        /// </summary>
        VenueChannelInfo mVenueChannelInfo;
        int mVenueID = 0;
        int mChannelID = 0;
        int mChannelPropertyID = 0;
        /// <summary>
        /// Web copies of the venue's rooms and room types. They are null until GetVenueChannelRooms
        /// or UploadRoomsToChannel fetches them, and each of those calls replaces them.
        /// </summary>
        List<OnlineRoomModel> mWebRooms = null;
        List<OnlineRoomTypeModel> mWebRoomTypes = null;

        #region Constructors

        /// <summary>
        /// Waits on the async GetVenueChannel through .Result, so construction does not return
        /// until that call finishes. The property ID is stored as given; GetRoomTypesFromWeb passes
        /// -1 because its helper only needs venue and channel IDs.
        /// </summary>
        public Rooms(int pVenueID, int pChannelID, int pChannelPropertyID, bool pDoLoadVenueChannelInfo = true)
        {
            if (pDoLoadVenueChannelInfo)
            {
                mVenueChannelInfo = GetVenueChannel(pVenueID, pChannelID).Result;
            }

            mVenueID = pVenueID;
            mChannelID = pChannelID;
            mChannelPropertyID = pChannelPropertyID;
        }

        #endregion

        /// <summary>
        /// Gets Venue channel rooms
        /// </summary>
        /// <returns></returns>
        public async Task<List<RoomsSetup>> GetVenueChannelRooms()
        {
            // Stays empty, and is returned empty, when no channel was loaded or the product caches
            // are not filled.
            List<RoomsSetup> list = new List<RoomsSetup>();

            try
            {
                // When there is no channel in the loaded info, nothing is fetched and the empty
                // list comes back without an error.
                if (mVenueChannelInfo.mChannel != null)
                {
                    mWebRooms = await GetRoomsFromWeb(mVenueID);

                    // Takes the channel ID from the loaded info instead of mChannelID. A positive
                    // ID makes GetRoomTypesFromWeb merge each type's channel data, including the
                    // ChannelPropertyID that isRoomOnOtherProperty reads later.
                    mWebRoomTypes = await GetRoomTypesFromWeb(mVenueID, mVenueChannelInfo.mChannel.ChannelID);  //Get all the property rooms

                    // Links for this venue and channel across all properties. Rows on other
                    // properties are filtered out below.
                    List<OnlineRoomModel.ChannelRooms> channelRooms = await GetChannelRoomsLinkedToChannel();

                    // Only for these three channel IDs are links told apart by channel property.
                    // For any other channel, a link counts whatever property it carries.
                    // isRoomOnOtherProperty tests the same three IDs.
                    bool checkPropertyID = mVenueChannelInfo.mChannel.ChannelID == 545 ||
                        mVenueChannelInfo.mChannel.ChannelID == 549 ||
                        mVenueChannelInfo.mChannel.ChannelID == 84;

                    // If either cache is unloaded, the result is an empty list and not an error.
                    if (SdlCache.ProductTypes != null && SdlCache.Products != null)
                    {
                        foreach (var T in SdlCache.ProductTypes)
                        {
                            // Only active types of the accommodation kind are offered.
                            if (T.IsActive && T.ProductTypeType == ProductTypeTypes.ACCOMODATION)
                            {
                                // Reduces to T.Is24Hours or OwnWebsiteChannel. 24-hour types
                                // appear for every channel; other types appear only for a channel
                                // flagged as the venue's own website.
                                if ((!T.Is24Hours && mVenueChannelInfo.mChannel.OwnWebsiteChannel) || T.Is24Hours)
                                {
                                    // The whole type is hidden when any of its links sits on a
                                    // different positive property. Example: with
                                    // mChannelPropertyID 7, a link for the type on property 9
                                    // hides it, while a link on property 7 or 0 does not.
                                    bool onOtherProperty = checkPropertyID && !ListIsNullOrEmpty(channelRooms) &&
                                        channelRooms.Any(U => U.ChannelPropertyID > 0 && U.ChannelPropertyID != mChannelPropertyID && U.ProductTypeID == T.ProductTypeID);

                                    if (!onOtherProperty)
                                    {
                                        // The web type is looked up only for its dorm flag. If it
                                        // is missing, IsDorm stays false.
                                        OnlineRoomTypeModel room = ListIsNullOrEmpty(mWebRoomTypes) ? null : mWebRoomTypes.FirstOrDefault(R => R.ProductTypeID == T.ProductTypeID);

                                        // Products are scanned once for each qualifying type, so
                                        // rows come out grouped by type, in the cache's type
                                        // order.
                                        foreach (var P in SdlCache.Products)
                                        {
                                            // Inactive and hidden products are left out even when
                                            // their type qualifies.
                                            if (P.IsActive && P.ProductTypeID == T.ProductTypeID && !P.IsHidden)
                                            {
                                                // A product counts as uploaded when a link names it.
                                                // On the property-checked channels, that link must
                                                // also carry this instance's property ID. A null
                                                // channelRooms list gives false.
                                                bool uploaded = channelRooms != null && channelRooms.Any(U => U.ProductID == P.ProductID && (checkPropertyID ? U.ChannelPropertyID == mChannelPropertyID : true));
                                                list.Add(new RoomsSetup
                                                {
                                                    ProductID = P.ProductID,
                                                    ProductTypeID = P.ProductTypeID,
                                                    ProductName = P.Name,
                                                    ProductTypeName = T.Name,
                                                    Uploaded = uploaded,
                                                    IsDorm = room != null && room.IsDorm
                                                });
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Logged against SdlCache's active venue and not against mVenueID. The wrapped
                // exception keeps the original as its inner exception.
                CreateLog(ActiveVenue.VenueID, LordaliaLogType.ExceptionLogging, "", ex);
                throw new Exception("Could not Get Venue Channel Rooms", ex);
            }

            return list;
        }

        /// <summary>
        /// Builds one entry per availability row for a room type, with counts, MaxPax and the rates
        /// of each selected rate name for that day. Each day costs a separate reservation count,
        /// and days outside the start month trigger month reloads, so long ranges make many
        /// database calls.
        /// </summary>
        public async Task<List<OpenAPIRoomRateAvailability>> RoomRateAvailability(int pVenueID, DateTime pStartDate, DateTime pEndDate, int pRoomTypeID, int pAgentID, int pRateNameID)
        {
            var roomRateAvailability = new List<OpenAPIRoomRateAvailability>();
            List<int> rateNameIDs = new List<int>();
            try
            {
                // Bad input returns an empty list and no exception: a non-positive venue or room
                // type, or a start after the end. Equal dates pass. pVenueID is used only in this
                // check; the queries below rely on the current database and cache.
                if (pVenueID <= 0 || pRoomTypeID <= 0 || DateTime.Compare(pStartDate, pEndDate) > 0)
                {
                    return roomRateAvailability;
                }

                // An empty string means no product filter. It stays empty when the instance has no
                // channel, so all products of the type count.
                var productIDs = "";
                if (mChannelID > 0){
                    //If Channel Integration, Get only Products in the Web System
                    var products = await this.GetChannelRoomsLinkedToChannel();
                    var linkedProductIDs = products.Select(R => R.ProductID).ToList();
                    productIDs = string.Join(",", linkedProductIDs);
                    // Gives an empty result when the channel has no linked rooms, or when none of
                    // its linked products belong to the requested room type in the cache.
                    if (string.IsNullOrEmpty(productIDs) || !SdlCache.Products.Any(P => P.ProductTypeID == pRoomTypeID && linkedProductIDs.Any(R => R == P.ProductID)))
                    {
                        return roomRateAvailability;
                    }
                }

                // The end date is moved one day later before the lookup. The product filter is
                // passed as a comma list, for example "12,15".
                var availabilities = (await GetAvailability(pStartDate, pEndDate.AddDays(1), pRoomTypeID, productIDs));

                // FROM clause for the per-day reservation count. The join to products lets the
                // WHERE clause filter on room type.
                var reservationTableSQL = "SdReservations SDR WITH (NOLOCK) INNER JOIN SdlProducts SDP WITH (NOLOCK) ON SDR.ProductID = SDP.ProductID";

                // A reservation overlaps a day when it departs after the day and arrives on or
                // before it. Only active, checked-in, non-temporary, non-no-show reservations of
                // this type count. The two parameter names are handed to CountRows below together
                // with the entry's date.
                var reservationWhereSQL = " WHERE SDR.DateDepart>@DateDepart AND SDR.DateArrival<=@DateArrival AND SDR.ReservationStatusID=" + (int)ReservationStatusType.CheckedIn
                   + " AND SDR.IsActive=" + SQLBoolean(true) + " AND SDR.TempStorage=" + SQLBoolean(false) + " AND SDR.NoShow=" + SQLBoolean(false)
                   + " AND SDP.ProductTypeID =" + pRoomTypeID + ";";

                // The type's MaxPax is read once and copied into every day's entry.
                int maxPax = BelraBex.SdhProductType.GetMaxPax(pRoomTypeID);

                // Counts all active products of the type directly in the table, independent of the
                // channel's product filter built above.
                var roomsTotal = await CountRows("SdlProducts", " WHERE ProductTypeID = " + pRoomTypeID + " AND IsActive = " + SQLBoolean(true));

                foreach (var av in availabilities)
                {
                    // Each day awaits its own count in turn, and that count of checked-in
                    // overlapping reservations becomes OutOfService. Rate starts empty and is
                    // filled per rate name below.
                    roomRateAvailability.Add(new OpenAPIRoomRateAvailability { Date = av.Date, Available = av.Available, Total = roomsTotal, MaxPax = maxPax, OutOfService = await CountRows(reservationTableSQL, av.Date, av.Date, reservationWhereSQL, "@DateArrival", "@DateDepart"), Rate = new List<OpenApiRateReducedModel>() });
                }
                

                // Rate names are chosen in this order: an explicit rate name alone, otherwise
                // every rate of the agent, otherwise the venue's default reservation rate.
                if (pRateNameID > 0)
                {
                    rateNameIDs.Add(pRateNameID);
                }
                else if (pAgentID > 0)
                {
                    var agentRates = await SdhAccountRates.LoadAll(pAgentID);
                    // Each agent rate is added, so a day can end up with several rate entries, one
                    // per rate name that resolves.
                    foreach (var _rate in agentRates.AgentRates)
                    {
                        rateNameIDs.Add(_rate.mRateNameID);
                    }
                } 
                else
                {
                    rateNameIDs.Add(ActiveVenue.DefaultReservationRateNameID);
                }

                // For each rate name, the start month is loaded first. Days that fall in other
                // months get their month from checkRateDetails.
                foreach (var id in rateNameIDs)
                {
                    DateTime date = pStartDate;
                    // date holds pStartDate only for this first load. Inside the day loop it is
                    // reused to hold each entry's date.
                    var rates = await SdhMonthRates.Load(id, date.Month, date.Year);

                    // Fill the Rate Month properties  if neccessary
                    SdhMonthRates.CheckForEmptyRates(ref rates, id, date.Month, date.Year);

                    // When the start month has no values for this room type, this rate name adds
                    // nothing to any day.
                    if (rates.mRateVals != null)
                    {
                        var rate = rates.mRateVals.Find(xr => xr.mProductTypeID == pRoomTypeID);
                        if (rate != null)
                        {
                            foreach (var _rate in roomRateAvailability)
                            {
                                date = _rate.Date;
                                // Zero-based day-of-month index into the month arrays, whatever
                                // month is loaded: the 1st gives 0 and the 31st gives 30.
                                var dateMonth = date.Day - 1;
                                // checkRateDetails replaces rate by ref when the day falls in
                                // another month. After that, rate may be null if that month has no
                                // values for the room type, and later days load their month again.
                                checkRateDetails(ref rate, id, date, pRoomTypeID);
                                if (rate != null)
                                {
                                    // RateType turns the stored number into its RateTypeConsts
                                    // name. VenueDefault marks the venue's default reservation
                                    // rate, and each price field is read at the day index.
                                    _rate.Rate.Add(
                                    new OpenApiRateReducedModel
                                    {
                                        RateNameID = rate.mRateNameID,
                                        RateName = SdhRateName.GetRateName(rate.mRateNameID),
                                        RateType = ((Infrastructure.Common.Enums.RateTypeConsts)rate.mRateType).ToString(),
                                        VenueDefault = rate.mRateNameID == ActiveVenue.DefaultReservationRateNameID,
                                        IsPackage = rate.mIsPackage,
                                        Adult1 = rate.mAdult1[dateMonth],
                                        Adult2 = rate.mAdult2[dateMonth],
                                        Adult3 = rate.mAdult3[dateMonth],
                                        Adult4 = rate.mAdult4[dateMonth],
                                        Adult5 = rate.mAdult5[dateMonth],
                                        Adult6 = rate.mAdult6[dateMonth],
                                        Adult7 = rate.mAdult7[dateMonth],
                                        Adult8 = rate.mAdult8[dateMonth],
                                        Adult9p = rate.mAdult9p[dateMonth],
                                        Child1 = rate.mChild1[dateMonth],
                                        Child2 = rate.mChild2[dateMonth],
                                        Child3 = rate.mChild3[dateMonth],
                                        Unit = rate.mUnit[dateMonth],
                                        Adultpp = rate.mAdultpp[dateMonth],
                                        Child1pp = rate.mChild1pp[dateMonth],
                                        Child2pp = rate.mChild2pp[dateMonth],
                                        Child3pp = rate.mChild3pp[dateMonth]
                                    }
                                    );
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                CreateLog(ActiveVenue.VenueID, default(LordaliaLogType), "", ex);
                throw new Exception("Error getting room rate availibility", ex);
            }

            return roomRateAvailability;
        }

        /// <summary>
        /// Swaps pRate for the matching month's rate values when pQueryDate is outside the month
        /// that pRate holds, or when pRate is null. It blocks on .Result, and may set pRate to null
        /// if the type has no entry.
        /// </summary>
        static void checkRateDetails(ref kRateVals pRate, int pRateID, DateTime pQueryDate, int pRoomTypeID)
        {
            // Reloads only when the month or year differs, or when there is no rate yet. Example:
            // a rate holding month 3 and a query day in month 4 loads month 4, and the next day in
            // month 4 then keeps it.
            if (pRate == null || !(pQueryDate.Year == pRate.mYear && pQueryDate.Month == pRate.mMonth))
            {
                SdhMonthRatesModel rates = BelraBex.SdhMonthRates.Load(pRateID, pQueryDate.Month, pQueryDate.Year).Result;
                BelraBex.SdhMonthRates.CheckForEmptyRates(ref rates, pRateID, pQueryDate.Month, pQueryDate.Year);
                // Replaces the caller's variable, so later days in RoomRateAvailability compare
                // against the month loaded here.
                pRate = rates.mRateVals.Find(xr => xr.mProductTypeID == pRoomTypeID);
            }
        }

        /// <summary>
        /// Returns one row per day, starting at pStartDate and stopping before pEndDate. Each row
        /// has free active rooms, checked-in 24-hour reservations, the count of active rooms and
        /// the type's MaxPax, all from one SQL batch. Example: start on day 1 and end on day 4
        /// gives rows for days 1, 2 and 3. An end on or before the start still gives the start day.
        /// </summary>
        public async Task<List<PMSAvailability>> GetPMSAvailability(DateTime pStartDate, DateTime pEndDate, int pProductTypeID)
        {
            List<PMSAvailability> list = new List<PMSAvailability>();

            // A non-positive type returns an empty list without touching the database.
            if (pProductTypeID > 0)
            {
                var productIDs = "";

                // On a channel, only linked products count. A channel with no linked rooms returns
                // an empty list.
                if (mChannelID > 0)
                {
                    var products = await GetChannelRoomsLinkedToChannel();
                    productIDs = string.Join(",", products.Select(R => R.ProductID).ToList());
                    if (string.IsNullOrEmpty(productIDs))
                    {
                        return list;
                    }
                }

                var filterSQL = "";
                // Becomes text such as "AND ProductID IN (3,8)", appended to the product selection
                // in the batch. The IDs are integers joined from the web list.
                filterSQL = string.IsNullOrEmpty(productIDs) ? "" : "AND ProductID IN (" + productIDs + ")";

                // A reservation occupies a day when it arrives on or before the day and departs
                // after it, or when it arrives and departs on that same day and is not checked in.
                // Example: arrival on day 2 and departure on day 5 occupies days 2, 3 and 4.
                // DateValue is the day column of the batch's recursive CTE.
                var includeReservationSQL = " ((R.DateDepart > DateValue AND R.DateArrival <= DateValue)"
                       + string.Format(" OR (R.DateDepart = DateValue AND R.DateArrival = DateValue AND ReservationStatusID<>{0}))",  (int)ReservationStatusType.CheckedIn);

                // The same predicate decides which rooms are free. The 24-hour count uses
                // includeReservationSQL directly.
                var nightAuditSQL = includeReservationSQL;

                // The batch copies the type's products, filtered if needed, into #Products and
                // ends if there are none. It copies active reservations of those products that
                // overlap the range into #Resers, indexes them, builds the day list with a
                // recursive CTE and counts per day. The temp tables are dropped before and after,
                // so a table already on the connection does not block the CREATE.
                try
                {
                    //Note: use OPTION (MAXRECURSION 0) if number of date ranges go over 100 or remove filters like clusterid from initial selects

                    var sql = $@"
							BEGIN TRY
								IF OBJECT_ID('tempdb..#Products') IS NOT NULL DROP TABLE #Products;
								IF OBJECT_ID('tempdb..#Resers') IS NOT NULL DROP TABLE #Resers;

								CREATE TABLE #Products (
									ProductID INT,
									IsActive BIT
								);

								INSERT INTO #Products (ProductID, IsActive)
								SELECT ProductID
										,IsActive
									FROM SdlProducts WITH (NOLOCK)
									WHERE ProductTypeID = {pProductTypeID}
										{filterSQL};

								IF (NOT EXISTS(SELECT 1 FROM #Products))
								RETURN;

								CREATE TABLE #Resers (
									ProductID INT,
									Is24Hours BIT,
									ReservationStatusID INT,
									DateArrival DATETIME,
									DateDepart DATETIME
								);

								INSERT INTO #Resers (
									ProductID,
									Is24Hours,
									ReservationStatusID,
									DateArrival,
									DateDepart
								)
								SELECT ProductID,
									Is24Hours,
									ReservationStatusID,
									DateArrival,
									DateDepart FROM SdReservations R WITH (NOLOCK)
									WHERE R.DateArrival<=@EndDate 
									AND R.DateDepart>@StartDate 
									AND R.IsActive = {SQLBoolean(true)}
									AND R.TempStorage = {SQLBoolean(false)}
									AND R.NoShow = {SQLBoolean(false)}
									AND EXISTS (SELECT 1 FROM #Products P WHERE P.ProductID=R.ProductID)
	
								-- Step 3: Add index
								CREATE NONCLUSTERED INDEX IX_Resers 
									ON #Resers(
										DateDepart, 
										DateArrival, 
										ReservationStatusID
									);

								WITH mycte AS (
									SELECT CAST(@StartDate AS DATETIME) DateValue
	
									UNION ALL
	
									SELECT DateValue + 1
									FROM mycte
									WHERE DateValue + 1 < @EndDate
								)
								,Pax AS (
									SELECT MaxPax
									FROM SdlproductTypes WITH (NOLOCK)
									WHERE ProductTypeID = {pProductTypeID}
								)
								SELECT DateValue
								,(
									SELECT COUNT(*)
									FROM #Products P
									WHERE P.IsActive = 1
										AND NOT EXISTS (
											SELECT 1
											FROM #Resers R
											WHERE R.ProductID = P.ProductID
												AND {nightAuditSQL}
											)
									)
								,(
									SELECT COUNT(*)
									FROM #Resers R
									WHERE {includeReservationSQL}
										AND R.Is24Hours = {SQLBoolean(true)}
										AND R.ReservationStatusID = {(int)ReservationStatusType.CheckedIn}
									)
								,(SELECT COUNT(*) FROM #Products WHERE IsActive = {SQLBoolean(true)})
								,(SELECT TOP 1 MaxPax FROM Pax)
								FROM mycte
								OPTION (MAXRECURSION 0)
							END TRY
							BEGIN CATCH
							END CATCH

							/*BEGIN Finaly*/
							IF OBJECT_ID('tempdb..#Products') IS NOT NULL DROP TABLE #Products;
							IF OBJECT_ID('tempdb..#Resers') IS NOT NULL DROP TABLE #Resers;
							/*END Finaly*/
							";

                    // Only the two dates are bound as parameters. The type ID, product filter and
                    // status values are written into the SQL text.
                    using (var MyCon = DatabaseHandler.GetDatabaseHandler())
                    {
                        MyCon.CreateCommand(sql);

                        // .Date drops the time, so the CTE counts in whole days from midnight.
                        MyCon.AddParameter("@StartDate", DbType.DateTime, pStartDate.Date, ParameterDirection.Input);
                        MyCon.AddParameter("@EndDate", DbType.DateTime, pEndDate.Date, ParameterDirection.Input);

                        using (var Reader = await MyCon.ExecuteReader(true))
                        {
                            while (await Reader.ReadAsync())
                            {
                                // Columns come in the batch's SELECT order: date, free rooms,
                                // checked-in 24-hour reservations, active room count, MaxPax.
                                PMSAvailability availability = new PMSAvailability();
                                availability.Date = await MyCon.SQLGetDateTime(Reader, 0);
                                availability.Available = await MyCon.SQLGetId(Reader, 1);
                                // The count of checked-in 24-hour reservations on that day is
                                // reported as OutOfService.
                                availability.OutOfService = await MyCon.SQLGetId(Reader, 2);
                                availability.Total = await MyCon.SQLGetId(Reader, 3);
                                // MaxPax is read as a 16-bit value, and becomes -1 when the type
                                // row has no value.
                                availability.MaxPax = await Reader.IsDBNullAsync(4) ? -1 : Reader.GetInt16(4);
                                list.Add(availability);
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    // Errors are logged and not rethrown. The caller gets the rows read before the
                    // failure, or an empty list.
                    CreateLog(ActiveVenue.VenueID, LordaliaLogType.ExceptionLogging, "", ex);
                }
            }

            return list;
        }

        #region Upload to Channel

        /// <summary>
        /// Works in a fixed order: fetch web rooms and types, bulk-delete web rooms of inactive
        /// products, upload each room type, bulk-upload active rooms, then, if pLinkRooms is set,
        /// link or unlink each row and reset availability per type. The first step that fails
        /// returns its response at once, and steps already done stay done. The web lists are
        /// fetched once here and are not refreshed between steps.
        /// </summary>
        public async Task<ResponseStruct> UploadRoomsToChannel(List<RoomsSetup> pData, int pActiveUserID, bool pLinkRooms = true)
        {
            // The default success response. It is returned unless a later step replaces it.
            ResponseStruct resp = new ResponseStruct() { Result = true, MessageText = "Details uploaded successfully !" };

            bool allSaved = true;
            try
            {
                var roomID = -1;

                mWebRooms = await GetRoomsFromWeb(mVenueID);

                // Uses mChannelID, while GetVenueChannelRooms uses the loaded channel's ID. A
                // positive value merges channel property data into each type, which
                // isRoomOnOtherProperty needs.
                mWebRoomTypes = await GetRoomTypesFromWeb(mVenueID, mChannelID);

                // Keyed by product ID and limited to accommodation products. Rows in pData whose
                // product is not in it are ignored by the delete and upload steps. ToDictionary
                // throws if the cache holds a product ID twice.
                var productLookup = SdlCache.Products
                    .Where(p => IsAccommodation(p.ProductID))                     // keep your IsAccommodation check
                    .ToDictionary(p => p.ProductID, p => p);

                // Makes sure each room type is uploaded once. The linking stage clears it and
                // reuses it for availability resets.
                HashSet<int> uploadedRoomTypes = new HashSet<int>();

                OnlineRoomModel room;

                // Delete Inactive rooms
		List<int> roomsToDelete = new List<int>();

		foreach (var roomData in pData)
                {
                    // Only known products that are inactive are candidates. Their web room must
                    // exist with a positive ProductID and must not be placed on another property
                    // by isRoomOnOtherProperty.
                    if (productLookup.TryGetValue(roomData.ProductID, out var p) && !p.IsActive)
                    {
                        var webRoom = mWebRooms.FirstOrDefault(R => R.ProductID == p.ProductID);
                        if (webRoom != null && webRoom.ProductID > 0 && !isRoomOnOtherProperty(webRoom.ProductTypeID))
                        {
                          	roomsToDelete.Add(webRoom.RoomID);
                        }
                    }
                }

		// Skipped when nothing qualifies. A false reply ends the upload before any room type is
		// sent.
		if (roomsToDelete.Any())
                {
                    allSaved = await new Wrapper.CommunicationWrapper(APIs.WebServices).PostAsync<bool>(
                        $"/SdlRoom/BulkDeleteVenueRooms?pVenueID={mVenueID}",
                        roomsToDelete
                    );

                    if(!allSaved)
                    {
                        resp = new ResponseStruct() { Result = false, MessageText = "Could not delete inactive rooms"};
                        return resp;
                    }
                }

                // Upload Room Type
                foreach (var rs in pData.GroupBy(r => r.ProductTypeID))
                {
                    if (!uploadedRoomTypes.Contains(rs.Key))
                    {
                        // The first row of each type group decides the dorm flag for the whole
                        // type.
                        var first = rs.First();
                        // Updates when the web already has the type; otherwise uploadRoomType
                        // builds a new one.
                        bool isUpdate = mWebRoomTypes.Any(R => R.ProductTypeID == first.ProductTypeID); //If exists in web , update

                        // On failure, uploadRoomType's response and message are returned as they
                        // are, and types uploaded earlier stay uploaded.
                        resp = await uploadRoomType(isUpdate, first.ProductTypeID, first.IsDorm);
                        allSaved = resp.Result;
                        if (!allSaved)
                        {
                            return resp;
                        }

                        uploadedRoomTypes.Add(first.ProductTypeID);
                    }
                }

                // Upload Room Info
                var listRooms = new List<OnlineRoomModel>();
                foreach (var roomData in pData)
                {
                    // Only active, known products are sent to the web.
                    if (productLookup.TryGetValue(roomData.ProductID, out var p) && p.IsActive)
                    {
                        room = mWebRooms.FirstOrDefault(R => R.ProductID == p.ProductID);

                        // A web room that exists and is not on another property keeps its RoomID.
                        // Otherwise -1 is sent for that product.
                        if (room != null && room.ProductID > 0 && !isRoomOnOtherProperty(room.ProductTypeID))
                        {
                            roomID = room.RoomID;
                        }
                        else
                        {
                            roomID = -1;
                        }

                        // MaxPax carries the type's maximum only for channels flagged
                        // OpenAPIChannel. For other channels, or when no channel info was loaded,
                        // the ?. chain gives -1.
                        listRooms.Add(new OnlineRoomModel
                        {
                            RoomID = roomID,
                            DispSequence = p.DisplaySequence,
                            ProductID = p.ProductID,
                            ProductTypeID = p.ProductTypeID,
                            ProductName = p.Name,
                            Description = p.Description,
                            VenueID = mVenueID,
                            MaxPax = mVenueChannelInfo?.mChannel?.OpenAPIChannel == true ? 
                            GetMaxPax(p.ProductTypeID) : -1
                        });
                    }
                }

                // One post carries every active room, and an empty list is posted too. Its result
                // gates both the linking stage and the activity log.
                allSaved = await new Wrapper.CommunicationWrapper(APIs.WebServices).PostAsync<bool>("/SdlRoom/BulkUploadRoomInfo", listRooms);

                //Link Rooms if Rooms where inserted successfully and linking is required
                if (allSaved && pLinkRooms)
                {
                    // Linking reads the loaded channel's ID and name, so it needs an instance
                    // built with venue-channel info.
                    var channelID = mVenueChannelInfo.mChannel.ChannelID;

                    // Cleared so that from here on it tracks types whose availability has been
                    // reset.
                    uploadedRoomTypes.Clear();

                    foreach (var typeGroup in pData.GroupBy(r => r.ProductTypeID))
                    {
                        //Link each room to channel (Be it to link or Unlink)
                        foreach (var D in typeGroup) //Room
                        {
                            roomID = -1;
                            // Rows marked Uploaded are linked and the rest are unlinked. Every row
                            // in the group goes through one path or the other.
                            if (D.Uploaded)
                            {
                                room = mWebRooms.FirstOrDefault(R => R.ProductID == D.ProductID);
                                // RoomID stays -1 when no web room exists for the product on this
                                // property, and the link call is still made with that -1.
                                if (room != null && room.ProductID > 0 && !isRoomOnOtherProperty(room.ProductTypeID))
                                {
                                    roomID = room.RoomID;
                                }

                                // A false reply stops the whole upload at this row with the
                                // channel's name in the message. Links made earlier stay in place.
                                if (await new Wrapper.CommunicationWrapper(APIs.WebServices).GetAsync<bool>(string.Format("/SdlRoom/LinkRoomToChannel1?pVenueID={0}&pChannelID={1}&pChannelPropertyID={2}&pRoomID={3}&pProductID={4}", mVenueID, channelID, mChannelPropertyID, roomID, D.ProductID)))
                                {
                                    //if successfull continue
                                }
                                else
                                {
                                    resp = new ResponseStruct() { Result = false, MessageText = $"Could not link rooms for {mVenueChannelInfo.mChannel.Name}, please try again!" };
                                    return resp;
                                }
                            }
                            else // Unlink
                            {
                                // Unlinking needs a positive product ID, a web room with a
                                // positive ProductID that is on this property, and a positive
                                // RoomID. Rows failing any of these are passed over silently.
                                if (D.ProductID > 0)
                                {
                                    room = mWebRooms.FirstOrDefault(R => R.ProductID == D.ProductID);
                                    if (room != null && room.ProductID > 0)
                                    {
                                        if (!isRoomOnOtherProperty(room.ProductTypeID))
                                        {
                                            roomID = room.RoomID;

                                            if (roomID > 0)
                                            {
                                                var response = await new Wrapper.CommunicationWrapper(APIs.WebServices).GetAsync<bool>($"/SdlRoom/RemoveWebRoomsFromChannel?pVenueID={mVenueID}&pChannelID={channelID}&pRoomID={roomID}&pRemoveAll=false&pAllChannelRooms=false");
                                            }

                                        }
                                    }
                                }
                            }
                        }
                        // Reset Availibility
                        if (!uploadedRoomTypes.Contains(typeGroup.Key) && !mVenueChannelInfo.mChannel.OwnWebsiteChannel)
                        {
                            // Availability is reset once per type and only for channels not
                            // flagged as the venue's own website. The reply does not change the
                            // response.
                            var uploadedRoom = typeGroup.FirstOrDefault(r => r.Uploaded && r.ProductID > 0);
                            // RoomsSetup is a struct: with no uploaded row with a positive
                            // ProductID, FirstOrDefault gives an empty row (ProductID 0), and the
                            // group's first row is used.
                            int productID = uploadedRoom.ProductID > 0 ? uploadedRoom.ProductID : typeGroup.First().ProductID;

                            // Posted with no body; the venue, channel and chosen product all
                            // travel in the query string.
                            await new Wrapper.CommunicationWrapper(APIs.WebServices).PostAsync<bool>($"/SdlReservation/ResetAvailabilityNew?venueID={mVenueID}&pChannelID={channelID}&pProductID={productID}");
                            uploadedRoomTypes.Add(typeGroup.Key);
                        }
                    }
                }

                // The activity entry is written only when the last bulk result was true.
                if (allSaved)
                {
                    await AddActivity("User successfully uploaded Venue Room details (Internet)", ActivityCategory.ChannelManagement, -1, pActiveUserID);
                    // With no channel, or with a channel that is neither the own website nor ID
                    // 84, the message becomes the wording without the trailing " !". mChannelID <=
                    // 0 short-circuits, so the channel info is not read in that case.
                    if (mChannelID <= 0 || (!mVenueChannelInfo.mChannel.OwnWebsiteChannel && mVenueChannelInfo.mChannel.ChannelID != 84))
                    {
                        resp = new ResponseStruct() { Result = true, MessageText = "Details uploaded successfully" };
                    }
                }
            }
            catch (Exception ex)
            {
                // Wraps and rethrows any failure from the steps above after logging it against the
                // active venue.
                CreateLog(SdlCache.ActiveVenue.VenueID, LordaliaLogType.ExceptionLogging, "", ex);
                throw new Exception("Could not Upload Rooms To Channel", ex);
            }

            return resp;
        }

        #endregion

        #region Remove rooms from channel
        /// <summary>
        /// Removes Rooms From specified channel
        /// </summary>
        /// <param name="pVenueID"></param>
        /// <param name="pChannelID"></param>
        /// <param name="pMessage"></param>
        /// <returns></returns>
        public static bool RemoveRoomsFromChannel(int pVenueID, int pChannelID, int  pChannelPropertyID, out string pMessage)
        {
            // Set before the call so the out parameter already has a value on every path.
            pMessage = string.Empty;

            try
            {
                // A synchronous call. The reply array is read by position: element 0 is the
                // success flag and element 1 is the message.
                var parameters = new Wrapper.CommunicationWrapper(APIs.WebServices).Get<object[]>(string.Format("/SdlRoom/RemoveWebRoomsFromChannel1?pVenueID={0}&pChannelID={1}&pChannelPropertyID={2}", pVenueID, pChannelID, pChannelPropertyID));

                pMessage = (string)parameters[1];
                return (bool)parameters[0];
            }
            catch (Exception ex)
            {
                CreateLog(SdlCache.ActiveVenue.VenueID, LordaliaLogType.ExceptionLogging, "", ex);
                throw new Exception("Could not remove rooms from channel", ex);
            }

        }
        #endregion

        #region Get Rooms From Web

        /// <summary>
        /// Gets rooms from a web
        /// </summary>
        /// <param name="pVenueID"> Venue ID</param>
        /// <returns></returns>
        public static async Task<List<OnlineRoomModel>> GetRoomsFromWeb(int pVenueID)
        {
            OnlineRoomModel[] rooms = null;

            try
            {
                // Fetches every web room of the venue in one call.
                rooms = await new Wrapper.CommunicationWrapper(APIs.WebServices).GetAsync<OnlineRoomModel[]>(string.Format("/SdlRoom/DownloadRooms?venueID={0}", pVenueID));
            }
            catch (Exception ex)
            {
                CreateLog(SdlCache.ActiveVenue.VenueID, LordaliaLogType.ExceptionLogging, "", ex);
                throw new Exception("Could not Get Rooms from web", ex);
            }

            // A null reply becomes an empty list, so callers can search it with FirstOrDefault
            // without a null check.
            return rooms == null ? new List<OnlineRoomModel>() : rooms.ToList();
        }

        /// <summary>
        /// Gets rooms from a web
        /// </summary>
        /// <param name="pVenueID"> Venue ID</param>
        /// <param name="pProductID"> 0 if you want all rooms</param>
        /// <returns></returns>
        public static async Task<OnlineRoomModel> GetRoomFromWeb(int pVenueID, int pProductID)
        {
            try
            {
                // Unlike GetRoomsFromWeb, the reply is returned as given, with no empty
                // replacement.
                var room = await new Wrapper.CommunicationWrapper(APIs.WebServices)
                     .GetAsync<OnlineRoomModel>(string.Format("/SdlRoom/DownloadRoom?pVenueID={0}&pProductID={1}", pVenueID, pProductID));
                return room;
            }
            catch (Exception ex)
            {
                CreateLog(SdlCache.ActiveVenue.VenueID, LordaliaLogType.ExceptionLogging, "", ex);
                throw new Exception(string.Format("Could not get Room with Product ID '{0}' for Venue ID '{1}' from web", pProductID, pVenueID), ex);
            }
        }

        /// <summary>
        /// Get Room Types from Web API
        /// </summary>
        /// <param name="pVenueID"></param>
        /// <param name="pChannelID">Pass -1 to get room types as normal, -2 if you just want the venue room types not the property, pass a channelID if you want the room types' channel info</param>
        /// <returns></returns>
        public static async Task<List<OnlineRoomTypeModel>> GetRoomTypesFromWeb(int pVenueID, int pChannelID)
        {
            OnlineRoomTypeModel[] webRoomTypes = null;

            try
            {
                // The channel ID goes to the web service as is. Its -1, -2 and positive meanings
                // are described in the summary.
                var roomTypes = await new Wrapper.CommunicationWrapper(APIs.WebServices)
                    .GetAsync<OnlineRoomTypeModel[]>(string.Format("/SdlRoomType/LoadRoomTypes?pVenueID={0}&pChannelID={1}", pVenueID, pChannelID));
                webRoomTypes = roomTypes;

                // Channel data is merged only for a positive channel ID and a non-empty reply.
                if (webRoomTypes != null && webRoomTypes.Length > 0 && pChannelID > 0)
                {
                    // A helper instance without venue-channel info and with property -1 is enough,
                    // because GetChannelRoomTypes uses only the venue and channel IDs.
                    Rooms clsR = new Rooms(pVenueID, pChannelID, -1, false);
                    List<OnlineRoomTypeModel.ChannelRoomType> channelRoomTypes = await clsR.GetChannelRoomTypes();    //Get all channel rooms from web

                    if (!ListIsNullOrEmpty(channelRoomTypes))
                    {
                        for (int i = 0; i < webRoomTypes.Length; i++)
                        {
                            OnlineRoomTypeModel roomType = webRoomTypes[i];
                            // A web type with no channel entry stays as the web gave it, as
                            // when the channel has no entries at all.
                            OnlineRoomTypeModel.ChannelRoomType room = channelRoomTypes.Find(R => webRoomTypes[i].ProductTypeID == R.ProductTypeID);
                            if (room == null) continue;

                            //Add channel info from channel room
                            roomType.ChannelPropertyID = room.ChannelPropertyID;
                            roomType.MaxPax = room.MaxPax;
                            roomType.MaxPaxAdults = room.MaxPaxAdult;
                            roomType.MaxPaxChildren = room.MaxPaxChildren;
                            roomType.MaxPaxChild1 = room.MaxPaxChild1;
                            roomType.MaxPaxChild2 = room.MaxPaxChild2;
                            roomType.MaxPaxChild3 = room.MaxPaxChild3;
                            roomType.OnlineRoomType = room.OnlineRoomType;
                            roomType.ChannelName = room.ChannelName;

                            //Get Bed setups that are linked to this property only
                            roomType.BedSetups = roomType.BedSetups.Where(B => B.ChannelPropertyID == room.ChannelPropertyID).ToList();

                            //Get Facilities that are linked to this property only
                            roomType.Facilities = roomType.Facilities.Where(B => B.ChannelID == pChannelID && B.ChannelPropertyID == room.ChannelPropertyID).ToList();

                            webRoomTypes[i] = roomType;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                CreateLog(SdlCache.ActiveVenue.VenueID, LordaliaLogType.ExceptionLogging, "", ex);
                throw new Exception("Could not Get Room types from web", ex);
            }

            // A null reply becomes an empty list, so callers never receive null.
            return webRoomTypes == null ? new List<OnlineRoomTypeModel>() : webRoomTypes.ToList();
        }

        public static async Task<List<OnlineRoomTypeModel.PolicySetup>> GetChannelRoomRates(int pVenueID, int pChannelID, int pChannelPropertyID)
        {
            List<OnlineRoomTypeModel.PolicySetup> channelPolicies = new List<OnlineRoomTypeModel.PolicySetup>();

            try
            {
                // Policies without a positive product type are dropped. A missing type name is
                // filled from GetProductType, and each type found is kept in prodTypes so a
                // repeated ID is looked up only once.
                var parameters = await new Wrapper.CommunicationWrapper(APIs.WebServices).GetAsync<List<OnlineRoomTypeModel.PolicySetup>>("/SdlRoomType/GetChannelRoomRates?pVenueID=" + pVenueID + "&pChannelID=" + pChannelID + "&pChannelPropertyID=" + pChannelPropertyID);

                List<SdhProductTypeModel> prodTypes = new List<SdhProductTypeModel>();
                if (!ListIsNullOrEmpty(parameters))
                {
                    for (int i = 0; i < parameters.Count; i++)
                    {
                        var policy = parameters[i];
                        if (policy.ProductTypeID > 0)
                        {
                            if (string.IsNullOrEmpty(policy.ProductTypeName))
                            {
                                var p = prodTypes.Find(T => T.ProductTypeID == policy.ProductTypeID);
                                if (p == null)
                                {
                                    // A policy whose type cannot be found is dropped and not
                                    // returned without a name.
                                    p = GetProductType(policy.ProductTypeID);
                                    if (p != null)
                                        prodTypes.Add(p);
                                    else
                                        continue;
                                }
                                policy.ProductTypeName = p.Name;
                            }
                            channelPolicies.Add(policy);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                CreateLog(ActiveVenue.VenueID, LordaliaLogType.ExceptionLogging, "", ex);
                throw new Exception("Could not Get Room types from web", ex);
            }

            return channelPolicies;
        }

        /// <summary>
        /// Gets web room type
        /// </summary>
        /// <param name="pVenueID">Venue ID</param>
        /// <param name="pChannelID">-2 if you just want the venue room types not the property, pass a channelID if you want the bookingcomid in the collection</param>
        /// <returns></returns>
        public static async Task<List<OnlineRoomTypeModel>> GetWebRoomTypes(int pVenueID, int pChannelID)
        {

            // Copies GetRoomTypesFromWeb's list into a new list, which is never null because that
            // method already replaces null with an empty list.
            List<OnlineRoomTypeModel> webRoomTypes = (await GetRoomTypesFromWeb(pVenueID, pChannelID)).ToList();
            List<OnlineRoomTypeModel> roomTypes = new List<OnlineRoomTypeModel>();

            if (!ListIsNullOrEmpty(webRoomTypes))
            {
                for (int i = 0; i < webRoomTypes.Count; i++)
                    roomTypes.Add(webRoomTypes[i]);
            }

            return roomTypes;
        }

        /// <summary>
        /// Uploads policy setups to web
        /// </summary>
        /// <param name="pPolicies"> pass null if you want to remove all policies</param>
        /// <param name="pToBookingCom"> True if you want to send policy info to booking.com</param>
        /// <param name="pVenueID"></param>
        /// <param name="pMessage"></param>
        /// <returns>If successfull</returns>
        public static bool UploadPolicySetups(List<OnlineRoomTypeModel.PolicySetup> pPolicies, bool pToBookingCom, int pVenueID, int pChannelPropertyID, out string pMessage)
        {
            // Null or empty input becomes an empty list in the upload payload.
            List<OnlineRoomTypeModel.PolicySetup> policySetup = new List<OnlineRoomTypeModel.PolicySetup>();

            if (!ListIsNullOrEmpty(pPolicies))
            {
                for (int i = 0; i < pPolicies.Count; i++)
                    policySetup.Add(pPolicies[i]);
            }

            BDCUploadStruct uploadInfo = new BDCUploadStruct() { VenueID = pVenueID, UploadInfoToBookingCom = pToBookingCom, RoomTypeRateSetup = policySetup };

            // Synchronous post. The reply array is read by position: element 0 is the success flag
            // and element 1 is the message.
            var response = new Wrapper.CommunicationWrapper(APIs.WebServices).Post<Object[]>("/SdlRoomType/UploadPolicySetups?pChannelPropertyID=" + pChannelPropertyID, uploadInfo);
            pMessage = (string)response[1];
            return (bool)(response[0]);
        }

        public static async Task<List<RoomTypeImageStruct>> GetRoomTypeImages(int pVenueID, int pChannelID, int pChannelPropertyID, List<int> pRoomTypes)
        {
            List<RoomTypeImageStruct> roomTypeImages = new List<RoomTypeImageStruct>();

            try
            {
                try
                {
                    // The requested room type IDs are posted as the body. Returned images are
                    // grouped by TagID, and each group becomes one entry whose ProductTypeID is
                    // that TagID.
                    List<ImageStruct> roomImages = await new Wrapper.CommunicationWrapper(APIs.WebServices)
                    .PostAsync<List<ImageStruct>>("/SdlImage/LoadChannelRoomTypeImages?pVenueID=" + pVenueID + "&pChannelID=" + pChannelID + "&pChannelPropertyID=" + pChannelPropertyID, pRoomTypes);

                    if (!ListIsNullOrEmpty(roomImages))
                    {
                        var RoomTypesGroup = roomImages.GroupBy(img => img.TagID).ToList();
                        foreach (var rs in RoomTypesGroup)
                        {
                            SdlImageModel image1 = null, image2 = null, image3 = null, image4 = null;

                            foreach (var r in rs)
                            {
                                // TagFieldName picks one of four slots. Other names are ignored,
                                // and a later image with the same name replaces an earlier one.
                                switch (r.TagFieldName)
                                {
                                    case "Image1": image1 = SdlImage.Map(r); break;
                                    case "Image2": image2 = SdlImage.Map(r); break;
                                    case "Image3": image3 = SdlImage.Map(r); break;
                                    case "Image4": image4 = SdlImage.Map(r); break;
                                }
                            }

                            roomTypeImages.Add(new RoomTypeImageStruct { ProductTypeID = rs.Key, Image1 = image1, Image2 = image2, Image3 = image3, Image4 = image4 });
                        }
                    }
                }
                catch
                {
                }
            }
            catch (Exception ex)
            {
                CreateLog(ActiveVenue.VenueID, LordaliaLogType.ExceptionLogging, "", ex);
                throw new Exception("Could not load Room types images", ex);
            }

            return roomTypeImages;
        }

        public static async Task<List<OnlineRoomTypeModel.OnlineRoomTypeFacility>> GetAllRoomTypeFacilities()
        {
            List<OnlineRoomTypeModel.OnlineRoomTypeFacility> facilities = new List<OnlineRoomTypeModel.OnlineRoomTypeFacility>();
            try
            {
                facilities = await new Wrapper.CommunicationWrapper(APIs.WebServices).GetAsync<List<OnlineRoomTypeModel.OnlineRoomTypeFacility>>("/SdlRoomType/GetAllRoomTypeFacilities");
                // Sorted by description when the reply has items. A null reply is returned as
                // null.
                if (facilities != null && facilities.Count > 0)
                {
                    facilities = facilities.OrderBy(F => F.Description).ToList();
                }
            }
            catch (Exception ex)
            {
                CreateLog(ActiveVenue.VenueID, LordaliaLogType.ExceptionLogging, "", ex);
                throw new Exception("Could not load Room types images", ex);
            }
            return facilities;
        }

        public static async Task<ChannelManagementStructs.InternetRoomTypeDetails> GetInternetRoomTypeDetails(int pVenueID, int pProductTypeID)
        {
            ChannelManagementStructs.InternetRoomTypeDetails roomTypeDetails = new ChannelManagementStructs.InternetRoomTypeDetails();
            try
            {
                var roomType = new OnlineRoomTypeModel();
                // -1 asks for room types without channel merging. When no type matches, the
                // default-constructed details are returned.
                roomType = (await GetRoomTypesFromWeb(pVenueID, -1)).FirstOrDefault(RT => RT.ProductTypeID == pProductTypeID);

                if (roomType != null)
                {
                    roomTypeDetails = new ChannelManagementStructs.InternetRoomTypeDetails
                    {
                        ProductTypeID = roomType.ProductTypeID,
                        Name = roomType.ProductTypeName,
                        Description = roomType.ProductTypeDescription,
                        Smoking = roomType.Smoking,
                        FloorSize = roomType.FloorSize,
                        BookingComRoomTypeID = roomType.BookingComRoomTypeID,
                        BedSetups = roomType.BedSetups,
                        ChildPolicy = roomType.ChildPolicy,
                        Facilities = roomType.Facilities,
                        CheckInDays = roomType.CheckInDays
                    };
                }

            }
            catch (Exception ex)
            {
                CreateLog(ActiveVenue.VenueID, LordaliaLogType.ExceptionLogging, "", ex);
                throw new Exception("Could not load Room types images", ex);
            }

            return roomTypeDetails;
        }

        #endregion

        #region Helpers

        /// <summary>
        /// helper method that checks if more than one property is linked to the room
        /// </summary>
        /// <param name="pProdTypeID"></param>
        /// <returns></returns>
        bool isRoomOnOtherProperty(int pProdTypeID)
        {
            bool isOnOtherProp = false;

            // Always false for any channel other than the three property-checked IDs, and when no
            // venue-channel info or web types are loaded.
            if (mVenueChannelInfo != null && mVenueChannelInfo.mChannel != null && (mVenueChannelInfo.mChannel.ChannelID == 545 || mVenueChannelInfo.mChannel.ChannelID == 549 || mVenueChannelInfo.mChannel.ChannelID == 84))
            {
                if (mWebRoomTypes != null)
                {
                    foreach (OnlineRoomTypeModel w in mWebRoomTypes)
                    {
                        // Only the first web type with this ID decides. A ChannelPropertyID of 0
                        // or less leaves the answer false. Example: with mChannelPropertyID 7, a
                        // type on property 9 gives true, and one on 7 or 0 gives false.
                        if (w.ProductTypeID == pProdTypeID)
                        {
                            if (w.ChannelPropertyID > 0)
                                isOnOtherProp = w.ChannelPropertyID != mChannelPropertyID;
                            break;
                        }
                    }
                }
            }

            return isOnOtherProp;
        }

        /// <summary>
        /// Gets Rooms Linked to Channel
        /// </summary>
        /// <returns></returns>
        public async Task<List<OnlineRoomModel.ChannelRooms>> GetChannelRoomsLinkedToChannel()
        {
            List<OnlineRoomModel.ChannelRooms> rooms = new List<OnlineRoomModel.ChannelRooms>();
            try
            {
                // Uses the stored venue and channel IDs. The reply is returned as given.
                rooms = await new Wrapper.CommunicationWrapper(APIs.WebServices).GetAsync<List<OnlineRoomModel.ChannelRooms>>("/SdlRoom/GetChannelRoomsLinkedToChannel?pVenueID=" + mVenueID + "&pChannelID=" + mChannelID);
            }
            catch (Exception ex)
            {
                CreateLog(ActiveVenue.VenueID, LordaliaLogType.ExceptionLogging, "", ex);
                throw new Exception("Could not Get Rooms Linked To Channel ProductIds", ex);
            }
            return rooms;
        }

        /// <summary>
        /// Gets Channel Room Types
        /// </summary>
        /// <returns></returns>
        public async Task<List<OnlineRoomTypeModel.ChannelRoomType>> GetChannelRoomTypes()
        {
            List<OnlineRoomTypeModel.ChannelRoomType> channelRoomTypes = new List<OnlineRoomTypeModel.ChannelRoomType>();
            try
            {
                // Uses only the stored venue and channel IDs, which is why GetRoomTypesFromWeb can
                // call it on a helper without channel info.
                channelRoomTypes = await new Wrapper.CommunicationWrapper(APIs.WebServices).GetAsync<List<OnlineRoomTypeModel.ChannelRoomType>>("/SdlRoomType/GetChannelRoomTypes?pVenueID=" + mVenueID + "&pChannelID=" + mChannelID);
            }
            catch (Exception ex)
            {
                CreateLog(ActiveVenue.VenueID, LordaliaLogType.ExceptionLogging, "", ex);
                throw new Exception("Could not Get Channel RoomTypes", ex);
            }
            return channelRoomTypes;
        }

        //Upload a room type to the web
        async Task<ResponseStruct> uploadRoomType(bool pUpdate, int pProductTypeID, bool pIsDorm)
        {
            ResponseStruct resp = new ResponseStruct { Result = true };

            // For an update, the object fetched earlier is changed in place, so mWebRoomTypes also
            // holds the new values. The caller asks for an update only when that object exists.
            OnlineRoomTypeModel roomType = pUpdate ?
                mWebRoomTypes.FirstOrDefault(R => R.ProductTypeID == pProductTypeID) : //From local memory
                new OnlineRoomTypeModel();

            roomType.VenueID = mVenueID;
            roomType.ProductTypeID = pProductTypeID;
            // Name and MaxPax are always taken from the local product type, replacing whatever the
            // web copy held.
            roomType.ProductTypeName = SdhProductType.GetName(pProductTypeID);
            roomType.MaxPax = GetMaxPax(pProductTypeID);
            roomType.ChannelPropertyID = mChannelPropertyID;

            if (pUpdate)
            {
                // IsDorm is written only on updates, so a new type keeps the model's default.
                roomType.IsDorm = pIsDorm;
            }

            // ProductTypeID has just been set from the argument, so a non-positive ID skips the
            // post and still reports success.
            if (roomType.ProductTypeID > 0)
            {
                // Upload

                if (await new Wrapper.CommunicationWrapper(APIs.WebServices).PostAsync<bool>(string.Format("/SdlRoomType/UploadRoomTypeInfoFromChannel1?pChannelID={0}&pChannelPropertyID={1}", mChannelID, mChannelPropertyID), roomType))
                {
                    //Sucessfully Uploaded RoomType
                }
                else
                {
                    // UploadRoomsToChannel returns this response as its result. The message names
                    // the type that failed.
                    resp = new ResponseStruct { Result = false, MessageText = "Could not upload room type, Failed while uploading room type - " + roomType.ProductTypeName + ", please try again !" };
                }
            }

            return resp;
        }
        #endregion
    }
}
