/*
 * Serves the dashboard's GET routes. Most routes build SQL text and pass it to DashRows, which
 * opens a database handler, binds the @Start and @End day bounds plus extra name and value pairs,
 * and loads every row into memory. Each route then reads columns by position through DBUtils into
 * its model, sometimes counting or grouping per day in memory. Transaction routes switch between a
 * date range and a day end through DashTranPeriod. Some routes are built on others: the
 * all-reservations summary uses the breakdown, the alerts count the other lists, and the stats
 * combine movements, occupancy and income.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Linq;
using System.Threading.Tasks;
using BelraBex;
using DatabaseHandlers;
using DatabaseHandlers.DatabaseInterface;
using Infrastructure.Common.Enums;
using Infrastructure.Common.Models;
using Infrastructure.Common.Structs;
using Microsoft.AspNetCore.Mvc;

namespace WEBAPI.Controllers
{
    /// <summary>
    /// The routes of the cloud API's dashboard (DashboardWebserviceBuilder). A date range runs from
    /// the start of pStartDate to the end of pEndDate; a pDayEndID above 0 takes the transactions
    /// of that day end instead of the range.
    /// </summary>
    public partial class GetController : Controller
    {
        #region Dashboard

        /// <summary>
        /// A reservation's folio, room, guest, arrival and departure, columns 0 to 4.
        /// </summary>
        private const string cDashResColumns = "R.ReservationID,(SELECT P.Name FROM SdlProducts P WITH (NOLOCK) WHERE P.ProductID=R.ProductID)," +
            "(SELECT C.FirstName + ' ' + C.LastName FROM SdContacts C WITH (NOLOCK) WHERE C.ContactID=R.ContactID),R.DateArrival,R.DateDepart";

        /// <summary>
        /// The groups of the booking analysis by pTypeID: 0 reservation type, 1 market category,
        /// 2 referral, 3 agent. Column and name of the group.
        /// </summary>
        private static (string Column, string Name) DashGroup(int pTypeID)
        {
            // Column is used both as the grouping key in GetBookingAnalysis and as the filter in
            // GetReservationDetails. Name is a subquery on the same foreign key, so it always
            // names that key. Any pTypeID other than 1 to 3, including negative values, falls to
            // the reservation type.
            switch (pTypeID)
            {
                case 1: return ("R.MarketCategoryID", "(SELECT M.Name FROM SdlMarketCategories M WITH (NOLOCK) WHERE M.MarketCategoryID=R.MarketCategoryID)");
                case 2: return ("R.ReferalID", "(SELECT F.Name FROM SdlReferals F WITH (NOLOCK) WHERE F.ReferalID=R.ReferalID)");
                case 3: return ("R.Agent_AccountID", "(SELECT A.Name FROM SdAccounts A WITH (NOLOCK) WHERE A.AccountID=R.Agent_AccountID)");
                default: return ("R.ReservationTypeID", "(SELECT Y.Description FROM SdlReservationTypes Y WITH (NOLOCK) WHERE Y.ReservationTypeID=R.ReservationTypeID)");
            }
        }

        /// <summary>
        /// The rows that pSQL selects with @Start (start of pStartDate), @End (end of pEndDate) and
        /// the other parameters as pairs of name and value.
        /// </summary>
        private static async Task<List<DataRow>> DashRows(string pSQL, DateTime pStartDate, DateTime pEndDate, params object[] pParams)
        {
            // The using block disposes the handler once the rows are read. The returned DataRows
            // live on in the DataTable, which has already been filled into memory.
            using (IDatabase DB = DatabaseHandler.GetDatabaseHandler())
            {
                DB.CreateCommand(pSQL);
                // Dropping the time makes the range start at midnight of pStartDate, whatever time
                // the caller sends.
                DB.AddParameter("@Start", DbType.DateTime, pStartDate.Date);
                // @End is midnight after pEndDate. Queries compare with < @End, so all of the last
                // day counts. For example, when start and end fall on the same day, the window is
                // that day's midnight up to the next midnight.
                DB.AddParameter("@End", DbType.DateTime, pEndDate.Date.AddDays(1));
                // pParams must hold pairs of name and value; an odd count throws on pParams[i +
                // 1]. Every pair is bound even when the SQL text never mentions it, as with @Type
                // when pResType is 0 or less.
                for (int i = 0; i < pParams.Length; i += 2)
                {
                    // The type comes from the value: a bool binds as Boolean and anything else as
                    // Int32. Callers therefore pass only ints and bools as extra parameters.
                    DB.AddParameter((string)pParams[i], pParams[i + 1] is bool ? DbType.Boolean : DbType.Int32, pParams[i + 1]);
                }
                DataTable table = new DataTable();
                using (DbDataAdapter DA = await DB.CreateAdapter())
                {
                    // Fill runs the command with all the parameters bound above and loads the
                    // whole result at once.
                    DA.Fill(table);
                }
                // Callers read columns by index, so the order of each select list is what ties the
                // SQL to the mapping code.
                return table.Rows.Cast<DataRow>().ToList();
            }
        }

        /// <summary>
        /// The condition on transaction T of the day end pDayEndID, or of the date range when it is 0 or less.
        /// </summary>
        private static string DashTranPeriod(int pDayEndID)
        {
            // With a day end, only SalesReconID matters and the dates are ignored. Otherwise the
            // half-open range is applied to DateEffective. The leading AND lets the fragment be
            // appended to an existing WHERE. Callers always bind @DayEnd because either branch may
            // be chosen.
            return pDayEndID > 0 ? " AND T.SalesReconID=@DayEnd" : " AND T.DateEffective >= @Start AND T.DateEffective < @End";
        }

        [HttpGet("GetArrivalDeparturesDashboardSummary")]
        public async Task<List<ArrivalsDeparturesStruct>> GetArrivalDeparturesDashboardSummary(DateTime pStartDate, DateTime pEndDate)
        {
            // A row is fetched when its arrival or its departure falls in the range, and cancelled
            // reservations are excluded. A stay that arrives before the range and departs after it
            // is not fetched, since it neither arrives nor departs inside it.
            List<DataRow> rows = await DashRows("SELECT R.DateArrival,R.DateDepart FROM SdReservations R WITH (NOLOCK) WHERE R.ReservationStatusID<>@Cancelled " +
                "AND ((R.DateArrival >= @Start AND R.DateArrival < @End) OR (R.DateDepart >= @Start AND R.DateDepart < @End))", pStartDate, pEndDate, "@Cancelled", (int)ReservationStatus.Cancelled);
            List<ArrivalsDeparturesStruct> days = new List<ArrivalsDeparturesStruct>();
            // There is one entry for each day from start to end inclusive, including days with
            // zero counts. When pEndDate is before pStartDate, the list is empty. Each day scans
            // all rows.
            for (DateTime day = pStartDate.Date; day <= pEndDate.Date; day = day.AddDays(1))
            {
                days.Add(new ArrivalsDeparturesStruct
                {
                    Date = day,
                    Arrivals = rows.Count(R => DBUtils.SQLObjectGetDateTime(R[0]).Date == day),
                    Departures = rows.Count(R => DBUtils.SQLObjectGetDateTime(R[1]).Date == day)
                });
            }
            return days;
        }

        [HttpGet("GetProductsNoCostPrice")]
        public async Task<List<ProductsNoCostPrice>> GetProductsNoCostPrice(DateTime pStartDate)
        {
            // ISNULL treats a missing cost price as zero. A product is listed only if some
            // uncancelled transaction used it on or after the start of pStartDate. pStartDate
            // fills both dates because only @Start is used, and @True binds as Boolean.
            List<DataRow> rows = await DashRows("SELECT P.ProductID,P.Name,P.Description FROM SdlProducts P WITH (NOLOCK) WHERE P.IsActive=@True AND P.StockItem=@True AND ISNULL(P.CostPrice,0)=0 " +
                "AND EXISTS (SELECT 1 FROM SdTransactions T WITH (NOLOCK) WHERE T.ProductID=P.ProductID AND T.Cancel_TransactionID IS NULL AND T.DateEffective >= @Start) ORDER BY P.Name", pStartDate, pStartDate, "@True", true);
            return rows.ConvertAll(R => new ProductsNoCostPrice { ProductID = DBUtils.SQLObjectGetId(R[0]), Name = DBUtils.SQLObjectGetString(R[1]), Description = DBUtils.SQLObjectGetString(R[2]) });
        }

        [HttpGet("GetUnInvoicedCheckedOutResersDataTable")]
        public async Task<List<UnInvoicedCheckedOutReservations>> GetUnInvoicedCheckedOutResersDataTable(DateTime pStartDate, bool pInclActiveOut, bool pInclInHouse, bool pInclCheckedOut)
        {
            // This delegates to SdhReservation. The explicit cast requires its result to be a List
            // of UnInvoicedCheckedOutReservations at run time, or it throws InvalidCastException.
            return (List<UnInvoicedCheckedOutReservations>)await SdhReservation.GetUnInvoicedCheckedOutReservations(pStartDate, pInclInHouse, pInclActiveOut, pInclCheckedOut, false);
        }

        [HttpGet("GetUnprocessedProvisionalConfirmedDataTable")]
        public async Task<List<UnprocessedConfirmedProvisional>> GetUnprocessedProvisionalConfirmedDataTable(DateTime pStartDate, DateTime pEndDate, int pReservationStatus)
        {
            // Columns 0 to 4 come from cDashResColumns, and the status follows as column 5. Only
            // the status given by the caller, arriving in the range, is returned.
            List<DataRow> rows = await DashRows("SELECT " + cDashResColumns + ",R.ReservationStatusID FROM SdReservations R WITH (NOLOCK) WHERE R.ReservationStatusID=@Status " +
                "AND R.DateArrival >= @Start AND R.DateArrival < @End ORDER BY R.DateArrival,R.ReservationID", pStartDate, pEndDate, "@Status", pReservationStatus);
            return rows.ConvertAll(R => new UnprocessedConfirmedProvisional
            {
                Folio = DBUtils.SQLObjectGetId(R[0]), Room = DBUtils.SQLObjectGetString(R[1]), GuestName = DBUtils.SQLObjectGetString(R[2]),
                ArrivalDate = DBUtils.SQLObjectGetDateTime(R[3]), DepartureDate = DBUtils.SQLObjectGetDateTime(R[4]), ReservationStatusID = DBUtils.SQLObjectGetId(R[5])
            });
        }

        [HttpGet("GetAllReservationsDashboardSummary")]
        public async Task<List<AllReservationsStruct>> GetAllReservationsDashboardSummary(DateTime pStartDate, DateTime pEndDate)
        {
            // Passing -1 fails the pResType > 0 test, so the type filter is left out and all
            // reservation types count. The Amount of each status is dropped.
            List<ReservationsBreakdownModel> breakdown = await GetReservationsBreakdownDashboardData(-1, pStartDate, pEndDate);
            return breakdown.ConvertAll(B => new AllReservationsStruct { ReservationStatusID = B.ReservationStatusID, ReservationStatus = B.ReservationStatus, Count = B.Count });
        }

        /// <summary>
        /// The reservations staying in the range by status, of the reservation type pResType (all above 0).
        /// </summary>
        [HttpGet("GetReservationsBreakdownDashboardData")]
        public async Task<List<ReservationsBreakdownModel>> GetReservationsBreakdownDashboardData(int pResType, DateTime pStartDate, DateTime pEndDate)
        {
            // The overlap test keeps stays with any time in the range. A stay that departs exactly
            // at midnight of pStartDate fails DateDepart > @Start and is left out. One row is
            // returned per status, with NULL rates summed as 0.
            List<DataRow> rows = await DashRows("SELECT R.ReservationStatusID,(SELECT S.Description FROM SdlReservationStatuses S WITH (NOLOCK) WHERE S.ReservationStatusID=R.ReservationStatusID),COUNT(*),SUM(ISNULL(R.RateTotal,0)) " +
                "FROM SdReservations R WITH (NOLOCK) WHERE R.DateArrival < @End AND R.DateDepart > @Start" + (pResType > 0 ? " AND R.ReservationTypeID=@Type" : "") +
                " GROUP BY R.ReservationStatusID ORDER BY R.ReservationStatusID", pStartDate, pEndDate, "@Type", pResType);
            // Column 2 is COUNT(*), read as a plain integer, and column 3 is the summed rate
            // total.
            return rows.ConvertAll(R => new ReservationsBreakdownModel
            {
                ReservationStatusID = DBUtils.SQLObjectGetId(R[0]), ReservationStatus = DBUtils.SQLObjectGetString(R[1]), Count = DBUtils.SQLGetObjectZeroId(R[2]), Amount = DBUtils.SQLObjectGetDecimal(R[3])
            });
        }

        /// <summary>
        /// The charges, without the reservations of complimentary types unless pIncludeCompTypes.
        /// </summary>
        [HttpGet("GetIncomeAnalysisDashboardData")]
        public async Task<IncomeAnalysisModel> GetIncomeAnalysisDashboardData(DateTime pStartDate, DateTime pEndDate, bool pIncludeCompTypes, int pDayEndID)
        {
            // A single pass splits amounts with CASE: accommodation goes to the first sum and
            // everything else to the second. Rows with a payment or expense type, and cancelled
            // rows, are excluded, so only charges remain. NOT EXISTS keeps transactions with no
            // reservation, because the subquery finds nothing for them.
            List<DataRow> rows = await DashRows("SELECT SUM(CASE WHEN T.ProductTypeType=@Accom THEN T.Amount ELSE 0 END),SUM(CASE WHEN T.ProductTypeType=@Accom THEN 0 ELSE T.Amount END) FROM SdTransactions T WITH (NOLOCK) " +
                "WHERE T.Cancel_TransactionID IS NULL AND T.PaymentTypeID IS NULL AND T.ExpenseTypeID IS NULL" + DashTranPeriod(pDayEndID) +
                (pIncludeCompTypes ? "" : " AND NOT EXISTS (SELECT 1 FROM SdReservations R WITH (NOLOCK) INNER JOIN SdlReservationTypes Y WITH (NOLOCK) ON Y.ReservationTypeID=R.ReservationTypeID WHERE R.ReservationID=T.ReservationID AND Y.IsComplimentary=@True)"),
                pStartDate, pEndDate, "@Accom", (int)ProductTypeTypes.Accommodation, "@DayEnd", pDayEndID, "@True", true);
            // An aggregate without GROUP BY always returns exactly one row, so rows[0] exists even
            // when nothing matches. The two sums are then NULL.
            IncomeAnalysisModel income = new IncomeAnalysisModel { AccommodationIncome = DBUtils.SQLObjectGetDecimal(rows[0][0]), OtherIncome = DBUtils.SQLObjectGetDecimal(rows[0][1]) };
            // The total is added in code from the two sums rather than in the query.
            income.TotalIncome = income.AccommodationIncome + income.OtherIncome;
            return income;
        }

        [HttpGet("GetIncomeAnalysisStockDashboardData")]
        public async Task<DashboardIncomeAnalysisStockModel> GetIncomeAnalysisStockDashboardData(DateTime pStartDate, DateTime pEndDate, int pDayEndID)
        {
            // The inner join keeps only transactions whose product is a stock item. Cost is
            // CostPrice times Quantity, with a missing cost taken as 0 and a missing quantity as
            // 1. For example, a cost of 2.50 with a NULL quantity gives 2.50, and with quantity 4
            // gives 10.00.
            List<DataRow> rows = await DashRows("SELECT SUM(T.Amount),SUM(ISNULL(T.CostPrice,0) * ISNULL(T.Quantity,1)) FROM SdTransactions T WITH (NOLOCK) INNER JOIN SdlProducts P WITH (NOLOCK) ON P.ProductID=T.ProductID " +
                "WHERE P.StockItem=@True AND T.Cancel_TransactionID IS NULL AND T.PaymentTypeID IS NULL AND T.ExpenseTypeID IS NULL" + DashTranPeriod(pDayEndID), pStartDate, pEndDate, "@True", true, "@DayEnd", pDayEndID);
            DashboardIncomeAnalysisStockModel stock = new DashboardIncomeAnalysisStockModel { Sales = DBUtils.SQLObjectGetDecimal(rows[0][0]), CostOfSales = DBUtils.SQLObjectGetDecimal(rows[0][1]) };
            // Gross profit is sales minus cost of sales; for example, 100 minus 60 gives 40.
            stock.GrossProfit = stock.Sales - stock.CostOfSales;
            return stock;
        }

        /// <summary>
        /// The revenue summary, with tax, of the product type pProductType (all at 0 or less).
        /// Commission is an expense of no product type: the summary holds none either way.
        /// </summary>
        [HttpGet("GetRevenueReportDashboardData")]
        public async Task<DashboardRevenueModel> GetRevenueReportDashboardData(int pProductType, bool pIncludeCommission, DateTime pStartDate, DateTime pEndDate)
        {
            // A product type above 0 is passed as a one-item list, and 0 or less as an empty list,
            // which the summary reads as all types.
            return await Dashboard.GetRevenueSummaryReportData(pProductType > 0 ? new List<int> { pProductType } : new List<int>(), true, pStartDate, pEndDate);
        }

        [HttpGet("GetRoomTypesSelection")]
        public async Task<List<ComboStruct>> GetRoomTypesSelection(bool pOnlyActive)
        {
            // The query uses no dates, but DashRows requires them, so today's date fills both.
            // Only accommodation product types are listed, and they are narrowed to active ones
            // when pOnlyActive is set.
            List<DataRow> rows = await DashRows("SELECT PT.ProductTypeID,PT.Name FROM SdlProductTypes PT WITH (NOLOCK) WHERE PT.ProductTypeType=@Accom" +
                (pOnlyActive ? " AND PT.IsActive=@True" : "") + " ORDER BY PT.Name", DateTime.Today, DateTime.Today, "@Accom", (int)ProductTypeTypes.Accommodation, "@True", true);
            return rows.ConvertAll(R => new ComboStruct { ID = DBUtils.SQLObjectGetId(R[0]), Text = DBUtils.SQLObjectGetString(R[1]) });
        }

        [HttpGet("GetDepositAnalysisDashboardSummary")]
        public async Task<List<DepositAnalysisStruct>> GetDepositAnalysisDashboardSummary(DateTime pStartDate, DateTime pEndDate, int pDayEndID)
        {
            // This reuses the cash flow summary with an added deposit condition. The fragment from
            // GetIsDepositString is built for alias T, which matches the summary's transaction
            // alias, and it follows the " AND " prefix.
            return (await GetCashFlowSummary(pDayEndID, pStartDate, pEndDate, " AND " + SdhTransaction.GetIsDepositString("T")))
                .ConvertAll(C => new DepositAnalysisStruct { PaymentTypeID = C.PaymentTypeID, Name = C.Name, Amount = C.Amount });
        }

        [HttpGet("GetCurrencySymbol")]
        public string GetCurrencySymbol()
        {
            // The symbol is read from the cached active venue, with no database call.
            return SdlCache.ActiveVenue.CurrencySymbol;
        }

        /// <summary>
        /// The payments by payment type, received amounts positive.
        /// </summary>
        [HttpGet("GetCashFlowSummary")]
        public Task<List<CashFlowChartData>> GetCashFlowSummary(int pDayEndID, DateTime pStartDate, DateTime pEndDate)
        {
            // With four arguments, overload resolution picks the private method. An empty
            // condition means all payment types.
            return GetCashFlowSummary(pDayEndID, pStartDate, pEndDate, "");
        }

        private static async Task<List<CashFlowChartData>> GetCashFlowSummary(int pDayEndID, DateTime pStartDate, DateTime pEndDate, string pWhere)
        {
            // Negating the sum makes received amounts positive; for example, stored amounts of
            // -100 and -50 for one payment type give 150. pWhere is inserted raw before GROUP BY,
            // so it must start with AND and refer to alias T.
            List<DataRow> rows = await DashRows("SELECT T.PaymentTypeID,(SELECT PT.Name FROM SdlPaymentTypes PT WITH (NOLOCK) WHERE PT.PaymentTypeID=T.PaymentTypeID),-SUM(T.Amount) FROM SdTransactions T WITH (NOLOCK) " +
                "WHERE T.PaymentTypeID IS NOT NULL AND T.Cancel_TransactionID IS NULL" + DashTranPeriod(pDayEndID) + pWhere + " GROUP BY T.PaymentTypeID ORDER BY T.PaymentTypeID", pStartDate, pEndDate, "@DayEnd", pDayEndID);
            return rows.ConvertAll(R => new CashFlowChartData { PaymentTypeID = DBUtils.SQLObjectGetId(R[0]), Name = DBUtils.SQLObjectGetString(R[1]), Amount = DBUtils.SQLObjectGetDecimal(R[2]) });
        }

        [HttpGet("GetCashFlowDetails")]
        public async Task<List<CashFlowPayemnt>> GetCashFlowDetails(int pDayEndID, DateTime pStartDate, DateTime pEndDate, int pPaymentTypeID)
        {
            // Each row is negated the same way as the summary, so the details of a payment type
            // add up to its summary amount for the same period or day end.
            List<DataRow> rows = await DashRows("SELECT T.TransactionID,T.DateEffective,T.ReservationID,T.Comments,-T.Amount FROM SdTransactions T WITH (NOLOCK) " +
                "WHERE T.PaymentTypeID=@PaymentType AND T.Cancel_TransactionID IS NULL" + DashTranPeriod(pDayEndID) + " ORDER BY T.DateEffective,T.TransactionID", pStartDate, pEndDate, "@DayEnd", pDayEndID, "@PaymentType", pPaymentTypeID);
            return rows.ConvertAll(R => new CashFlowPayemnt
            {
                TransactionID = DBUtils.SQLObjectGetId(R[0]), DateEffective = DBUtils.SQLObjectGetDateTime(R[1]), ReservationID = DBUtils.SQLObjectGetId(R[2]), Comments = DBUtils.SQLObjectGetString(R[3]), Amount = DBUtils.SQLObjectGetDecimal(R[4])
            });
        }

        /// <summary>
        /// The active rates whose last date is on or before pDate.
        /// </summary>
        [HttpGet("GetExpiryRates")]
        public async Task<List<SdhRateNameModel>> GetExpiryRates(DateTime pDate)
        {
            // LastDate values at or below SqlDateTime's minimum, which includes a default
            // DateTime, count as no last date and are skipped. Only the date parts are compared,
            // so a rate ending on pDate is included.
            return (await SdhRateName.LoadAll(true)).FindAll(R => R.LastDate > System.Data.SqlTypes.SqlDateTime.MinValue.Value && R.LastDate.Date <= pDate.Date);
        }

        /// <summary>
        /// The reservations active out (checked out with a balance) that departed in the range, with their balance.
        /// </summary>
        [HttpGet("GetActiveOutReservations")]
        public async Task<List<ActiveOutReservations>> GetActiveOutReservations(DateTime pStartDate, DateTime pEndDate)
        {
            // The status is bound as the Int32 value 4. Column 5 is the sum of the reservation's
            // uncancelled transactions, which is NULL when there are none. Only the departure date
            // is matched against the range.
            List<DataRow> rows = await DashRows("SELECT " + cDashResColumns + ",(SELECT SUM(T.Amount) FROM SdTransactions T WITH (NOLOCK) WHERE T.ReservationID=R.ReservationID AND T.Cancel_TransactionID IS NULL) " +
                "FROM SdReservations R WITH (NOLOCK) WHERE R.ReservationStatusID=@ActiveOut AND R.DateDepart >= @Start AND R.DateDepart < @End ORDER BY R.DateDepart,R.ReservationID", pStartDate, pEndDate, "@ActiveOut", 4);
            return rows.ConvertAll(R => new ActiveOutReservations
            {
                Folio = DBUtils.SQLObjectGetId(R[0]), Room = DBUtils.SQLObjectGetString(R[1]), GuestName = DBUtils.SQLObjectGetString(R[2]),
                ArrivalDate = DBUtils.SQLObjectGetDateTime(R[3]), DepartureDate = DBUtils.SQLObjectGetDateTime(R[4]), Amount = DBUtils.SQLObjectGetDecimal(R[5])
            });
        }

        /// <summary>
        /// The counts of the dashboard's alerts: the lists of the other routes for the range
        /// (stock takes, rates and products by its end, unallocated amounts since its start).
        /// </summary>
        [HttpGet("GetDashboardManagementAlerts")]
        public async Task<ManagementAlerts> GetDashboardManagementAlerts(DateTime pStartDate, DateTime pEndDate)
        {
            // The seven lists are loaded one after another, each opening its own handler, and only
            // their Count is kept. The alert numbers therefore match what the detail routes return
            // for the same arguments. The unprocessed count uses the reserved status.
            return new ManagementAlerts
            {
                ActiveOutReservations = (await GetActiveOutReservations(pStartDate, pEndDate)).Count,
                UnprocessedProvisional = (await GetUnprocessedProvisionalConfirmedDataTable(pStartDate, pEndDate, (int)ReservationStatus.reserved)).Count,
                ZeroAccomBalanceReservations = (await GetZeroAccomBalanceReservations(pStartDate, pEndDate)).Count,
                ProductsNoCostPrice = (await GetProductsNoCostPrice(pStartDate)).Count,
                IncompleteStockTakes = (await GetIncompleteStockTakes(false, pEndDate)).Count,
                ExpiryRates = (await GetExpiryRates(pEndDate)).Count,
                UnAllocatedPaymentsExpenses = (await GetUnAllocatedPaymentsExpenses(pStartDate)).Count
            };
        }

        /// <summary>
        /// Rooms are the active products of the active room types that are no ghost rooms; a room
        /// is sold on a night that a reservation, not cancelled or provisional, stays in it.
        /// </summary>
        [HttpGet("GetOccupancyAnalysisDashboardData")]
        public async Task<List<OccupancyAnalysisModel>> GetOccupancyAnalysisDashboardData(DateTime pStartDate, DateTime pEndDate)
        {
            // A NULL IsGhostRoom counts as not a ghost room. The room list reflects current
            // settings and is used for every day of the range.
            List<DataRow> rooms = await DashRows("SELECT P.ProductID FROM SdlProducts P WITH (NOLOCK) INNER JOIN SdlProductTypes PT WITH (NOLOCK) ON PT.ProductTypeID=P.ProductTypeID " +
                "WHERE PT.ProductTypeType=@Accom AND P.IsActive=@True AND PT.IsActive=@True AND ISNULL(PT.IsGhostRoom,0)=0", pStartDate, pEndDate, "@Accom", (int)ProductTypeTypes.Accommodation, "@True", true);
            // The provisional parameter is bound to ReservationStatus.reserved. The overlap test
            // fetches every stay that touches the range, and per-day counting is done below.
            List<DataRow> stays = await DashRows("SELECT R.ProductID,R.DateArrival,R.DateDepart FROM SdReservations R WITH (NOLOCK) WHERE R.ReservationStatusID NOT IN (@Cancelled,@Provisional) " +
                "AND R.DateArrival < @End AND R.DateDepart > @Start", pStartDate, pEndDate, "@Cancelled", (int)ReservationStatus.Cancelled, "@Provisional", (int)ReservationStatus.reserved);
            // The set gives fast lookups and the number of rooms, with duplicate IDs collapsed.
            HashSet<int> roomIDs = rooms.Select(R => DBUtils.SQLObjectGetId(R[0])).ToHashSet();
            List<OccupancyAnalysisModel> days = new List<OccupancyAnalysisModel>();
            for (DateTime day = pStartDate.Date; day <= pEndDate.Date; day = day.AddDays(1))
            {
                // A night is sold when arrival is on or before the day and departure is after it,
                // so the departure day is not a night. For example, arrival on day 1 and departure
                // on day 3 sell days 1 and 2. Distinct counts a room once even if two stays share
                // it, and stays in products outside the room set are ignored.
                int sold = stays.Where(R => roomIDs.Contains(DBUtils.SQLObjectGetId(R[0])) && DBUtils.SQLObjectGetDateTime(R[1]).Date <= day && DBUtils.SQLObjectGetDateTime(R[2]).Date > day)
                                .Select(R => DBUtils.SQLObjectGetId(R[0])).Distinct().Count();
                // Occupancy is a percentage rounded to 2 places; for example, 7 sold of 20 rooms
                // gives 35.00. With no rooms it is 0, which avoids dividing by zero.
                days.Add(new OccupancyAnalysisModel { Date = day, Rooms = roomIDs.Count, RoomsSold = sold, Occupancy = roomIDs.Count == 0 ? 0 : Math.Round(sold * 100m / roomIDs.Count, 2) });
            }
            return days;
        }

        /// <summary>
        /// The active stock takes scheduled by the end of pDate that are not completed, a list
        /// whether pDoCount or not (the builder reads a list).
        /// </summary>
        [HttpGet("GetIncompleteStockTakes")]
        public async Task<List<IncompleteStockTakes>> GetIncompleteStockTakes(bool pDoCount, DateTime pDate)
        {
            // @Date is midnight after pDate, so stock takes scheduled at any time on pDate are
            // included. The condition is appended to LoadStockTakes' own filter and starts with
            // AND.
            DataTable table = await StockTakeSchedule.LoadStockTakes(true, " AND IsCompleted=" + DatabaseHandler.SQLBoolean(false) + " AND ScheduledDateTime < @Date", pDate.Date.AddDays(1));
            // Columns 6, 0 and 1 are read by position from the table that LoadStockTakes returns,
            // so they depend on that method's select order.
            return table.Rows.Cast<DataRow>().Select(R => new IncompleteStockTakes { ScheduleID = DBUtils.SQLObjectGetId(R[6]), StorageArea = DBUtils.SQLObjectGetString(R[0]), ScheduledDateTime = DBUtils.SQLObjectGetDateTime(R[1]) }).ToList();
        }

        /// <summary>
        /// The unallocated payments and expenses of accounts created since pStartDate.
        /// </summary>
        [HttpGet("GetUnAllocatedPaymentsExpenses")]
        public async Task<List<UnAllocatedPayExp>> GetUnAllocatedPaymentsExpenses(DateTime pStartDate)
        {
            // All unallocated items are loaded and then filtered in memory, from the start of
            // pStartDate onward with no upper bound.
            return (await SdlMonthEnds.GetUnallocatedPaymentsOrExpenses()).Where(U => U.DateCreated >= pStartDate.Date).Select(U => new UnAllocatedPayExp
            {
                TransactionID = U.TransactionID, CompanyName = U.CompanyName, DateCreated = U.DateCreated, Comments = U.Comments, UnallocatedAmount = U.UnallocatedAmount
            }).ToList();
        }

        /// <summary>
        /// The reservations staying in the range, confirmed, in house, checked out or active out,
        /// with no accommodation charged.
        /// </summary>
        [HttpGet("GetZeroAccomBalanceReservations")]
        public async Task<List<zeroAccomReservations>> GetZeroAccomBalanceReservations(DateTime pStartDate, DateTime pEndDate)
        {
            // The status list is fixed in the SQL as 1 to 4. ISNULL makes reservations with no
            // accommodation charge count as zero. Charges that net to zero also qualify; for
            // example, 500 and -500 sum to 0.
            List<DataRow> rows = await DashRows("SELECT " + cDashResColumns + " FROM SdReservations R WITH (NOLOCK) WHERE R.ReservationStatusID IN (1,2,3,4) AND R.DateArrival < @End AND R.DateDepart > @Start " +
                "AND ISNULL((SELECT SUM(T.Amount) FROM SdTransactions T WITH (NOLOCK) WHERE T.ReservationID=R.ReservationID AND T.Cancel_TransactionID IS NULL AND T.PaymentTypeID IS NULL AND T.ExpenseTypeID IS NULL AND T.ProductTypeType=@Accom),0)=0 " +
                "ORDER BY R.DateArrival,R.ReservationID", pStartDate, pEndDate, "@Accom", (int)ProductTypeTypes.Accommodation);
            return rows.ConvertAll(R => new zeroAccomReservations
            {
                Folio = DBUtils.SQLObjectGetId(R[0]), Room = DBUtils.SQLObjectGetString(R[1]), GuestName = DBUtils.SQLObjectGetString(R[2]),
                ArrivalDate = DBUtils.SQLObjectGetDateTime(R[3]), DepartureDate = DBUtils.SQLObjectGetDateTime(R[4])
            });
        }

        /// <summary>
        /// The reservations arriving in the range, not cancelled, by the group pTypeID (DashGroup).
        /// </summary>
        [HttpGet("GetBookingAnalysis")]
        public async Task<List<BookingAnalysisModel>> GetBookingAnalysis(int pTypeID, DateTime pStartDate, DateTime pEndDate)
        {
            (string column, string name) = DashGroup(pTypeID);
            // Unlike the occupancy and projection queries, this one matches arrivals in the range,
            // not stays that overlap it. Column 0 is the group key and column 1 its name.
            List<DataRow> rows = await DashRows("SELECT " + column + "," + name + ",R.DateArrival,R.DateDepart,R.RateTotal FROM SdReservations R WITH (NOLOCK) " +
                "WHERE R.ReservationStatusID<>@Cancelled AND R.DateArrival >= @Start AND R.DateArrival < @End", pStartDate, pEndDate, "@Cancelled", (int)ReservationStatus.Cancelled);
            // Grouping is done in memory on the key, ordered by key, and each group's name comes
            // from its first row. Room nights are the departure date minus the arrival date,
            // counted in full even past the range; for example, arrival on day 1 and departure on
            // day 4 gives 3.
            return rows.GroupBy(R => DBUtils.SQLObjectGetId(R[0])).OrderBy(G => G.Key).Select(G => new BookingAnalysisModel
            {
                ID = G.Key, Name = DBUtils.SQLObjectGetString(G.First()[1]), Bookings = G.Count(),
                RoomNights = G.Sum(R => (DBUtils.SQLObjectGetDateTime(R[3]).Date - DBUtils.SQLObjectGetDateTime(R[2]).Date).Days), Amount = G.Sum(R => DBUtils.SQLObjectGetDecimal(R[4]))
            }).ToList();
        }

        /// <summary>
        /// The reservations of the booking analysis's group pID of pTypeID.
        /// </summary>
        [HttpGet("GetReservationDetails")]
        public async Task<List<ReservationDetails>> GetReservationDetails(DateTime pStartDate, DateTime pEndDate, int pTypeID, int pID)
        {
            // ISNULL maps a missing group value to -1, so a pID of -1 lists reservations with no
            // value in the group column. The other conditions repeat GetBookingAnalysis so the
            // details match its groups.
            List<DataRow> rows = await DashRows("SELECT " + cDashResColumns + ",R.RateTotal FROM SdReservations R WITH (NOLOCK) WHERE R.ReservationStatusID<>@Cancelled " +
                "AND R.DateArrival >= @Start AND R.DateArrival < @End AND ISNULL(" + DashGroup(pTypeID).Column + ",-1)=@ID ORDER BY R.DateArrival,R.ReservationID", pStartDate, pEndDate, "@Cancelled", (int)ReservationStatus.Cancelled, "@ID", pID);
            return rows.ConvertAll(R => new ReservationDetails
            {
                Folio = DBUtils.SQLObjectGetId(R[0]), Room = DBUtils.SQLObjectGetString(R[1]), GuestName = DBUtils.SQLObjectGetString(R[2]),
                ArrivalDate = DBUtils.SQLObjectGetDateTime(R[3]), DepartureDate = DBUtils.SQLObjectGetDateTime(R[4]), Amount = DBUtils.SQLObjectGetDecimal(R[5])
            });
        }

        /// <summary>
        /// The reservations made on each day of the range.
        /// </summary>
        [HttpGet("GetBookingAnalysisCount")]
        public async Task<List<BookingAnalysisCount>> GetBookingAnalysisCount(DateTime pStartDate, DateTime pEndDate)
        {
            // Only creation dates in the range are fetched, and they are counted per day below in
            // the same way as arrivals.
            List<DataRow> rows = await DashRows("SELECT R.DateCreated FROM SdReservations R WITH (NOLOCK) WHERE R.DateCreated >= @Start AND R.DateCreated < @End", pStartDate, pEndDate);
            List<BookingAnalysisCount> days = new List<BookingAnalysisCount>();
            for (DateTime day = pStartDate.Date; day <= pEndDate.Date; day = day.AddDays(1))
            {
                // Each day in the range gets an entry, including days with a zero count.
                days.Add(new BookingAnalysisCount { Date = day, Count = rows.Count(R => DBUtils.SQLObjectGetDateTime(R[0]).Date == day) });
            }
            return days;
        }

        /// <summary>
        /// The day ends, the latest first.
        /// </summary>
        [HttpGet("GetDashboardDayEnds")]
        public async Task<List<DayEndInfo>> GetDashboardDayEnds()
        {
            // The query uses no dates, so today fills the required arguments. SalesReconID breaks
            // ties between day ends with the same date.
            List<DataRow> rows = await DashRows("SELECT SalesReconID,SalesReconDate FROM SdSalesRecon WITH (NOLOCK) ORDER BY SalesReconDate DESC,SalesReconID DESC", DateTime.Today, DateTime.Today);
            return rows.ConvertAll(R => new DayEndInfo { DayEndID = DBUtils.SQLObjectGetId(R[0]), DayEndDate = DBUtils.SQLObjectGetDateTime(R[1]) });
        }

        /// <summary>
        /// Arrivals, departures, the nights in house and the occupancy of the range (of the day
        /// end's date when pDayEndID is above 0); unless pIsGeneral, the accommodation revenue
        /// with the average rate of a room night sold (ADR) and of a room night there is (RevPAR).
        /// </summary>
        [HttpGet("GetDashboardStats")]
        public async Task<DashStatsModel> GetDashboardStats(int pDayEndID, DateTime pStartDate, DateTime pEndDate, bool pIsGeneral)
        {
            // A day end replaces the range with its own date, so every figure below covers that
            // one day.
            if (pDayEndID > 0)
            {
                pStartDate = pEndDate = await Dashboard.GetSalesReconDate(pDayEndID);
            }
            List<ArrivalsDeparturesStruct> movements = await GetArrivalDeparturesDashboardSummary(pStartDate, pEndDate);
            List<OccupancyAnalysisModel> occupancy = await GetOccupancyAnalysisDashboardData(pStartDate, pEndDate);
            // These are sums over days: rooms is the room count times the days, and sold is the
            // room nights sold. For example, 20 rooms over 3 days gives 60, and 45 sold gives an
            // occupancy of 75.00. InHouse therefore holds room nights.
            int rooms = occupancy.Sum(O => O.Rooms), sold = occupancy.Sum(O => O.RoomsSold);
            DashStatsModel stats = new DashStatsModel
            {
                Arrivals = movements.Sum(M => M.Arrivals), Departures = movements.Sum(M => M.Departures), InHouse = sold,
                Occupancy = rooms == 0 ? 0 : Math.Round(sold * 100m / rooms, 2)
            };
            if (!pIsGeneral)
            {
                // Complimentary types are included. With a day end, revenue follows that day end's
                // SalesReconID, while occupancy follows its date.
                stats.Revenue = (await GetIncomeAnalysisDashboardData(pStartDate, pEndDate, true, pDayEndID)).AccommodationIncome;
                // With revenue 9000, 45 nights sold and 60 room nights, ADR is 200.00 and RevPAR
                // is 150.00. A zero divisor gives 0.
                stats.ADR = sold == 0 ? 0 : Math.Round(stats.Revenue / sold, 2);
                stats.RevPAR = rooms == 0 ? 0 : Math.Round(stats.Revenue / rooms, 2);
            }
            return stats;
        }

        /// <summary>
        /// The room nights in the range of the reservations, not cancelled, by the group pTypeID
        /// (DashGroup) and period pPeriodTypeID (0 day, 1 week from Monday, 2 month), each night
        /// worth the reservation's rate total over its nights.
        /// </summary>
        [HttpGet("GetProjectedTypes")]
        public async Task<List<ProjectedTypesModel>> GetProjectedTypes(int pTypeID, DateTime pStartDate, DateTime pEndDate, int pPeriodTypeID)
        {
            (string column, string name) = DashGroup(pTypeID);
            // Stays that overlap the range are fetched, so nights that started before the range
            // still count.
            List<DataRow> rows = await DashRows("SELECT " + column + "," + name + ",R.DateArrival,R.DateDepart,R.RateTotal FROM SdReservations R WITH (NOLOCK) " +
                "WHERE R.ReservationStatusID<>@Cancelled AND R.DateArrival < @End AND R.DateDepart > @Start", pStartDate, pEndDate, "@Cancelled", (int)ReservationStatus.Cancelled);
            var nights = rows.SelectMany(R =>
            {
                DateTime arrival = DBUtils.SQLObjectGetDateTime(R[2]).Date, depart = DBUtils.SQLObjectGetDateTime(R[3]).Date;
                // The rate per night is the rate total divided by the nights; for example, 900
                // over 3 nights gives 300 each. A stay of zero or negative nights gets a rate of
                // 0.
                decimal rate = (depart - arrival).Days > 0 ? DBUtils.SQLObjectGetDecimal(R[4]) / (depart - arrival).Days : 0;
                // The nights run from arrival to the night before departure, and only those within
                // the range are kept. Math.Max stops Range from receiving a negative count. For
                // example, a stay from day 1 to day 4 in a range of days 2 to 5 yields the nights
                // of days 2 and 3.
                return Enumerable.Range(0, Math.Max(0, (depart - arrival).Days)).Select(D => arrival.AddDays(D)).Where(D => D >= pStartDate.Date && D <= pEndDate.Date)
                                 .Select(D => (ID: DBUtils.SQLObjectGetId(R[0]), Name: DBUtils.SQLObjectGetString(R[1]), Night: D, Rate: rate));
            });
            // DayOfWeek counts Sunday as 0, so (day + 6) % 7 gives the days since Monday: Monday
            // gives 0 and Sunday gives 6. Type 2 maps to the first of the month, and any other
            // value keeps the day itself.
            Func<DateTime, DateTime> period = pPeriodTypeID == 1 ? D => D.AddDays(-(((int)D.DayOfWeek + 6) % 7)) : pPeriodTypeID == 2 ? D => new DateTime(D.Year, D.Month, 1) : D => D;
            // Nights are grouped by period start and group ID. The amount is rounded after
            // summing, so the rounding error is not multiplied.
            return nights.GroupBy(N => (Period: period(N.Night), N.ID)).OrderBy(G => G.Key.Period).ThenBy(G => G.Key.ID).Select(G => new ProjectedTypesModel
            {
                PeriodStart = G.Key.Period, ID = G.Key.ID, Name = G.First().Name, RoomNights = G.Count(), Amount = Math.Round(G.Sum(N => N.Rate), 2)
            }).ToList();
        }

        /// <summary>
        /// The notes not complete that were due before pStartDate.
        /// </summary>
        [HttpGet("GetOutOfDateNotes")]
        public async Task<List<SdlNoteModel>> GetOutOfDateNotes(DateTime pStartDate)
        {
            // @Start is midnight of pStartDate, so notes due at any time on that day are not yet
            // out of date. A NULL IsComplete counts as not complete, and every note is marked
            // Saved.
            List<DataRow> rows = await DashRows("SELECT N.Description,N.UserCreatedID,N.IsReminded,N.UserID,N.DueDate,N.EmployeeGroupID FROM SdNotes N WITH (NOLOCK) " +
                "WHERE ISNULL(N.IsComplete,0)=0 AND N.DueDate < @Start ORDER BY N.DueDate", pStartDate, pStartDate);
            return rows.ConvertAll(R => new SdlNoteModel
            {
                Description = DBUtils.SQLObjectGetString(R[0]), UserCreatedID = DBUtils.SQLObjectGetId(R[1]), IsReminded = DBUtils.SQLGetObjectBoolean(R[2]),
                UserID = DBUtils.SQLObjectGetId(R[3]), DueDate = DBUtils.SQLObjectGetDateTime(R[4]), EmployeeGroupID = DBUtils.SQLObjectGetId(R[5]), Saved = true
            });
        }

        /// <summary>
        /// The task notes not complete of pUserID (OWN), or else those that pUserID gave other
        /// users, due by the end of pDate (all when pDate is the first day there is). pTypeID comes
        /// as a number, or as the name OWN.
        /// </summary>
        [HttpGet("GetAllEmployeeTaskNotes")]
        public async Task<List<EmployeeTaskNotes>> GetAllEmployeeTaskNotes(int pUserID, string pTypeID, DateTime pDate)
        {
            // Enum.TryParse accepts both the name and a numeric string. Any value that fails to
            // parse, or parses to something other than OWN, selects notes this user created for
            // others. DateTime.MinValue drops the due-date condition; otherwise @End is midnight
            // after pDate.
            List<DataRow> rows = await DashRows("SELECT N.NoteID,N.Description,N.UserID,N.UserCreatedID,N.DueDate FROM SdNotes N WITH (NOLOCK) WHERE ISNULL(N.IsComplete,0)=0 AND " +
                (Enum.TryParse(pTypeID, out NoteEntityStatusTypes type) && type == NoteEntityStatusTypes.OWN ? "N.UserID=@User" : "N.UserCreatedID=@User AND N.UserID<>@User") + (pDate == DateTime.MinValue ? "" : " AND N.DueDate < @End") +
                " ORDER BY N.DueDate,N.NoteID", pDate, pDate, "@User", pUserID);
            return rows.ConvertAll(R => new EmployeeTaskNotes
            {
                NoteID = DBUtils.SQLObjectGetId(R[0]), Description = DBUtils.SQLObjectGetString(R[1]), UserID = DBUtils.SQLObjectGetId(R[2]),
                UserCreatedID = DBUtils.SQLObjectGetId(R[3]), DueDate = DBUtils.SQLObjectGetDateTime(R[4])
            });
        }

        /// <summary>
        /// Each user's task notes not complete that are due by the end of pDate, and how many of
        /// them were due before it.
        /// </summary>
        [HttpGet("GetEmployeeTaskNotesDashboardSummary")]
        public async Task<List<EmployeeTasksStruct>> GetEmployeeTaskNotesDashboardSummary(DateTime pDate)
        {
            // Tasks counts notes due before midnight after pDate, and Overdue counts those due
            // before midnight of pDate. For example, notes due yesterday and today give Tasks 2
            // and Overdue 1. Notes with no UserID form one NULL group.
            List<DataRow> rows = await DashRows("SELECT N.UserID,(SELECT U.FirstName + ' ' + U.LastName FROM SdUsers U WITH (NOLOCK) WHERE U.UserID=N.UserID),COUNT(*)," +
                "SUM(CASE WHEN N.DueDate < @Start THEN 1 ELSE 0 END) FROM SdNotes N WITH (NOLOCK) WHERE ISNULL(N.IsComplete,0)=0 AND N.DueDate < @End GROUP BY N.UserID ORDER BY N.UserID", pDate, pDate);
            return rows.ConvertAll(R => new EmployeeTasksStruct
            {
                UserID = DBUtils.SQLObjectGetId(R[0]), Name = DBUtils.SQLObjectGetString(R[1]), Tasks = DBUtils.SQLGetObjectZeroId(R[2]), Overdue = DBUtils.SQLGetObjectZeroId(R[3])
            });
        }

        /// <summary>
        /// The users that hold every right of the program (SdlAppSecurities).
        /// </summary>
        [HttpGet("GetSuperUsers")]
        public async Task<List<SdlUserModel>> GetSuperUsers()
        {
            // The double NOT EXISTS keeps users for whom no right lacks a grant. If
            // SdlAppSecurities is empty, every user qualifies.
            List<DataRow> rows = await DashRows("SELECT U.UserID FROM SdUsers U WITH (NOLOCK) WHERE NOT EXISTS (SELECT 1 FROM SdlAppSecurities S WITH (NOLOCK) " +
                "WHERE NOT EXISTS (SELECT 1 FROM SxUserAppSecurity X WITH (NOLOCK) WHERE X.UserID=U.UserID AND X.AppSecurityID=S.AppSecurityID))", DateTime.Today, DateTime.Today);
            HashSet<int> superUsers = rows.Select(R => DBUtils.SQLObjectGetId(R[0])).ToHashSet();
            // All users are loaded and then filtered in memory to the IDs found above.
            return (await SdlUser.LoadAll()).FindAll(U => superUsers.Contains(U.UserID));
        }

        [HttpGet("LoadAllDashboardItems")]
        public async Task<List<DashboardItem>> LoadAllDashboardItems()
        {
            // Every item is returned, active or not, ordered by ID, and the dates are unused.
            List<DataRow> rows = await DashRows("SELECT DashboardItemID,Name,IsActive FROM SdlDashboardItems WITH (NOLOCK) ORDER BY DashboardItemID", DateTime.Today, DateTime.Today);
            return rows.ConvertAll(R => new DashboardItem { DashboardItemID = DBUtils.SQLObjectGetId(R[0]), Name = DBUtils.SQLObjectGetString(R[1]), IsActive = DBUtils.SQLGetObjectBoolean(R[2]) });
        }

        #endregion Dashboard
    }
}
