/*
 * Exposes the venue dashboard over HTTP under the route Dashboard/<action>. Each request builds a
 * fresh DashboardWebserviceBuilder. Builder reads the venue ID from the session's claims and asks
 * the config manager for that venue's URLs, taking the first one's ApiPath. It makes a
 * communication wrapper on that path through the injected factory and wraps the wrapper in the
 * builder. Every action passes its bound arguments straight to the builder method of the same name
 * and returns that task, so any shaping or checking of the data happens in the builder.
 */
using Infrastructure.Common.Models;
using Infrastructure.Common.Structs;
using Lordalia.Api.Attributes;
using Lordalia.Api.Services.Builders;
using Lordalia.Api.Services.Communication;
using Lordalia.Api.Services.Interfaces;
using Lordalia.Domain;
using Microsoft.AspNetCore.Mvc;
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Threading.Tasks;

namespace Lordalia.Api.Controllers
{
    /// <summary>
    /// The dashboard of a venue: each action hands the request to DashboardWebserviceBuilder, which
    /// calls the property server of the session's venue.
    /// </summary>
    [Route("Dashboard")]
    [LordaliaAuthorize]
    [LordaliaException]
    public class DashboardController : Controller
    {
        #region Fields

        /// <summary>
        /// Handed to mRestClientFactory, together with the venue's API path and ID, on each
        /// request.
        /// </summary>
        private IHttpClientFactory mHttpClientFactory;
        /// <summary>
        /// Takes the client factory, the venue's API path and the venue ID, in that order.
        /// </summary>
        private Func<IHttpClientFactory, string, int, ICommunicationWrapper> mRestClientFactory;
        private Func<ICommunicationWrapper, DashboardWebserviceBuilder> mBuilderFactory;
        /// <summary>
        /// Gives the URLs of a venue; only the ApiPath of the first entry is used.
        /// </summary>
        private IDatabaseConfigManagerBuilder mConfigManager;

        #endregion

        public DashboardController(IHttpClientFactory pHttpClientFactory, Func<IHttpClientFactory, string, int, ICommunicationWrapper> pRestClientFactory,
                                   Func<ICommunicationWrapper, DashboardWebserviceBuilder> pBuilderFactory, IDatabaseConfigManagerBuilder pConfigManager)
        {
            mHttpClientFactory = pHttpClientFactory;
            mRestClientFactory = pRestClientFactory;
            mBuilderFactory = pBuilderFactory;
            mConfigManager = pConfigManager;
        }

        /// <summary>
        /// The builder on the property server of the venue that the session belongs to.
        /// </summary>
        private DashboardWebserviceBuilder Builder()
        {
            // FindFirst returns null when the session has no such claim, and then .Value throws
            // NullReferenceException. A claim that is not a number makes Convert.ToInt32 throw
            // FormatException.
            int venueID = Convert.ToInt32(User.FindFirst(nameof(LoginSession.SessionLordaliaVenueID)).Value);
            // GetUrls must give at least one entry, or indexing [0] throws. Nothing is cached, so
            // each action call repeats this lookup.
            return mBuilderFactory(mRestClientFactory(mHttpClientFactory, mConfigManager.GetUrls(venueID)[0].ApiPath, venueID));
        }

        #region Dashboard

        /// <summary>
        /// Simple parameters of these actions are bound by name from the query string. A missing
        /// one binds its type's default, so an absent date arrives as DateTime.MinValue and an
        /// absent int as 0, with no error raised here.
        /// </summary>
        [HttpGet("GetArrivalsDeparturesSummary")]
        public Task<IList<ArrivalsDeparturesStruct>> GetArrivalsDeparturesSummary(DateTime pStartDate, DateTime pEndDate) => Builder().GetArrivalsDeparturesSummary(pStartDate, pEndDate);

        /// <summary>
        /// Builder() runs synchronously before the builder's task exists, so a failure to resolve
        /// the venue is thrown by the action itself rather than returned as a faulted task.
        /// </summary>
        [HttpGet("GetProductsNoCostPrice")]
        public Task<IList<ProductsNoCostPrice>> GetProductsNoCostPrice(DateTime pStartDate) => Builder().GetProductsNoCostPrice(pStartDate);

        [HttpGet("GetOutOfDateNotes")]
        public Task<IList<SdlNoteModel>> GetOutOfDateNotes(DateTime pStartDate) => Builder().GetOutOfDateNotes(pStartDate);

        /// <summary>
        /// A missing pUserID or pTypeID binds as 0 and is passed on as such.
        /// </summary>
        [HttpGet("GetEmployeeTaskNotes")]
        public Task<IList<EmployeeTaskNotes>> GetEmployeeTaskNotes(int pUserID, int pTypeID, DateTime pDate) => Builder().GetEmployeeTaskNotes(pUserID, pTypeID, pDate);

        [HttpGet("GetOwnTaskNotes")]
        public Task<IList<EmployeeTaskNotes>> GetOwnTaskNotes(int pUserID) => Builder().GetOwnTaskNotes(pUserID);

        [HttpGet("GetTaskNotes")]
        public Task<IList<EmployeeTasksStruct>> GetTaskNotes(DateTime pDate) => Builder().GetTaskNotes(pDate);

        /// <summary>
        /// The body is read as JSON into CompleteEmployeeTaskNotesParams. An empty or unreadable
        /// body leaves pData null, and it goes to the builder as it is.
        /// </summary>
        [HttpPost("CompleteEmployeeTaskNotes")]
        public Task<bool> CompleteEmployeeTaskNotes([FromBody] CompleteEmployeeTaskNotesParams pData) => Builder().CompleteEmployeeTaskNotes(pData);

        /// <summary>
        /// Each of the three flags is false when it is left out of the query.
        /// </summary>
        [HttpGet("GetUnInvoicedCheckedOutResers")]
        public Task<IList<UnInvoicedCheckedOutReservations>> GetUnInvoicedCheckedOutResers(DateTime pStartDate, bool pInclActiveOut, bool pInclInHouse, bool pInclCheckedOut) => Builder().GetUnInvoicedCheckedOutResers(pStartDate, pInclActiveOut, pInclInHouse, pInclCheckedOut);

        [HttpGet("GetUnprocessedProvisionalConfirmed")]
        public Task<IList<UnprocessedConfirmedProvisional>> GetUnprocessedProvisionalConfirmed(DateTime pStartDate, DateTime pEndDate, int pReservationStatus) => Builder().GetUnprocessedProvisionalConfirmed(pStartDate, pEndDate, pReservationStatus);

        [HttpGet("GetAllReservations")]
        public Task<IList<AllReservationsStruct>> GetAllReservations(DateTime pStartDate, DateTime pEndDate) => Builder().GetAllReservations(pStartDate, pEndDate);

        [HttpGet("GetReservationsBreakdownData")]
        public Task<IList<ReservationsBreakdownModel>> GetReservationsBreakdownData(int pResType, DateTime pStartDate, DateTime pEndDate) => Builder().GetReservationsBreakdownData(pResType, pStartDate, pEndDate);

        /// <summary>
        /// pDayEndID binds as 0 when absent, and the builder receives it unchanged along with the
        /// two dates.
        /// </summary>
        [HttpGet("GetIncomeAnalysis")]
        public Task<IncomeAnalysisModel> GetIncomeAnalysis(int pDayEndID, DateTime pStartDate, DateTime pEndDate) => Builder().GetIncomeAnalysis(pDayEndID, pStartDate, pEndDate);

        [HttpGet("GetIncomeAnalysisStock")]
        public Task<DashboardIncomeAnalysisStockModel> GetIncomeAnalysisStock(int pDayEndID, DateTime pStartDate, DateTime pEndDate) => Builder().GetIncomeAnalysisStock(pDayEndID, pStartDate, pEndDate);

        [HttpGet("GetRevenueSummary")]
        public Task<DashboardRevenueModel> GetRevenueSummary(int pProductTypeID, bool pIncludeCommission, DateTime pStartDate, DateTime pEndDate) => Builder().GetRevenueSummary(pProductTypeID, pIncludeCommission, pStartDate, pEndDate);

        /// <summary>
        /// The product type IDs come from the JSON body as an array, while pGross and the dates
        /// still come from the query string.
        /// </summary>
        [HttpPost("GetRevenueSummaryData")]
        public Task<DashboardRevenueModel> GetRevenueSummaryData([FromBody] List<int> pProductTypeID, bool pGross, DateTime pStartDate, DateTime pEndDate) => Builder().GetRevenueSummaryData(pProductTypeID, pGross, pStartDate, pEndDate);

        [HttpGet("GetRoomTypesSelection")]
        public Task<List<ComboStruct>> GetRoomTypesSelection() => Builder().GetRoomTypesSelection();

        [HttpGet("GetDepositAnalysis")]
        public Task<IList<DepositAnalysisStruct>> GetDepositAnalysis(int pDayEndID, DateTime pStartDate, DateTime pEndDate) => Builder().GetDepositAnalysis(pDayEndID, pStartDate, pEndDate);

        /// <summary>
        /// A string result is written by MVC's string formatter as plain text rather than as a JSON
        /// string when the client accepts text.
        /// </summary>
        [HttpGet("GetCurrencySymbol")]
        public Task<string> GetCurrencySymbol() => Builder().GetCurrencySymbol();

        [HttpGet("GetCashFlowSummary")]
        public Task<List<CashFlowChartData>> GetCashFlowSummary(int pDayEndID, DateTime pStartDate, DateTime pEndDate) => Builder().GetCashFlowSummary(pDayEndID, pStartDate, pEndDate);

        [HttpGet("GetCashFlowDetails")]
        public Task<List<CashFlowPayemnt>> GetCashFlowDetails(int pDayEndID, int pPaymentTypeID, DateTime pStartDate, DateTime pEndDate) => Builder().GetCashFlowDetails(pDayEndID, pPaymentTypeID, pStartDate, pEndDate);

        [HttpGet("GetSuperUsers")]
        public Task<List<SdlUserModel>> GetSuperUsers() => Builder().GetSuperUsers();

        [HttpGet("GetExpiryRates")]
        public Task<List<SdhRateNameModel>> GetExpiryRates(DateTime pDate) => Builder().GetExpiryRates(pDate);

        [HttpGet("GetActiveOutReservations")]
        public Task<List<ActiveOutReservations>> GetActiveOutReservations(DateTime pStartDate, DateTime pEndDate) => Builder().GetActiveOutReservations(pStartDate, pEndDate);

        [HttpGet("GetManagementAlerts")]
        public Task<ManagementAlerts> GetManagementAlerts(DateTime pStartDate, DateTime pEndDate) => Builder().GetManagementAlerts(pStartDate, pEndDate);

        [HttpGet("GetOccupancyAnalysis")]
        public Task<List<OccupancyAnalysisModel>> GetOccupancyAnalysis(DateTime pStartDate, DateTime pEndDate) => Builder().GetOccupancyAnalysis(pStartDate, pEndDate);

        [HttpGet("GetIncompleteStockTakes")]
        public Task<List<IncompleteStockTakes>> GetIncompleteStockTakes(DateTime pDate) => Builder().GetIncompleteStockTakes(pDate);

        /// <summary>
        /// Takes no arguments: the venue comes only from the session through Builder.
        /// </summary>
        [HttpGet("LoadAllDashboardItems")]
        public Task<List<DashboardItem>> LoadAllDashboardItems() => Builder().LoadAllDashboardItems();

        [HttpGet("GetUnAllocatedPaymentsExpenses")]
        public Task<List<UnAllocatedPayExp>> GetUnAllocatedPaymentsExpenses(DateTime pStartDate) => Builder().GetUnAllocatedPaymentsExpenses(pStartDate);

        [HttpGet("GetZeroAccomBalanceReservations")]
        public Task<List<zeroAccomReservations>> GetZeroAccomBalanceReservations(DateTime pStartDate, DateTime pEndDate) => Builder().GetZeroAccomBalanceReservations(pStartDate, pEndDate);

        [HttpGet("GetBookingAnalysis")]
        public Task<List<BookingAnalysisModel>> GetBookingAnalysis(int pTypeID, DateTime pStartDate, DateTime pEndDate) => Builder().GetBookingAnalysis(pTypeID, pStartDate, pEndDate);

        [HttpGet("GetReservationDetails")]
        public Task<List<ReservationDetails>> GetReservationDetails(DateTime pStartDate, DateTime pEndDate, int pTypeID, int pID) => Builder().GetReservationDetails(pStartDate, pEndDate, pTypeID, pID);

        [HttpGet("GetBookingAnalysisCount")]
        public Task<List<BookingAnalysisCount>> GetBookingAnalysisCount(DateTime pStartDate, DateTime pEndDate) => Builder().GetBookingAnalysisCount(pStartDate, pEndDate);

        [HttpGet("GetDashboardDayEnds")]
        public Task<List<DayEndInfo>> GetDashboardDayEnds() => Builder().GetDashboardDayEnds();

        /// <summary>
        /// pIsGeneral binds as false when it is left out of the query.
        /// </summary>
        [HttpGet("GetDashboardStats")]
        public Task<DashStatsModel> GetDashboardStats(int pDayEndID, DateTime pStartDate, DateTime pEndDate, bool pIsGeneral) => Builder().GetDashboardStats(pDayEndID, pStartDate, pEndDate, pIsGeneral);

        /// <summary>
        /// Query binding is by name, so the four values may come in any order in the URL, but each
        /// must use its parameter name.
        /// </summary>
        [HttpGet("GetProjectedTypes")]
        public Task<List<ProjectedTypesModel>> GetProjectedTypes(int pTypeID, DateTime pStartDate, DateTime pEndDate, int pPeriodTypeID) => Builder().GetProjectedTypes(pTypeID, pStartDate, pEndDate, pPeriodTypeID);
        #endregion Dashboard
    }
}
