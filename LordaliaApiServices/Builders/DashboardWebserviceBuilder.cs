/*
 * Wraps the dashboard's reads and two writes against a remote web API. Each public method turns
 * its arguments into a relative endpoint path with a query string, awaits one call on the injected
 * communication wrapper, and returns what that call gives back. Dates are sent as the date part
 * only, in yyyy-MM-dd form, so any time of day is dropped. Booleans are sent as "True" or "False".
 * The only shared state is the two injected fields, so the methods are independent and can be
 * called in any order.
 */
using AutoMapper;
using Lordalia.Domain;
using System;
using System.Collections.Generic;
using Infrastructure.Common.Models;
using Infrastructure.Common.Structs;
using Lordalia.Api.Services.Communication;
using Lordalia.Api.Services.Models;
using Infrastructure.Common.Enums;
using System.Threading.Tasks;
using RestSharp;

namespace Lordalia.Api.Services.Builders
{
    /// <summary>
    /// Every method here is a thin pass-through: nothing is validated, cached or transformed beyond
    /// building the request, and any exception from the wrapper reaches the caller.
    /// </summary>
    public class DashboardWebserviceBuilder
    {
        private IMapper _mapper;

        /// <summary>
        /// This is the single channel for all requests below. Endpoint names are passed as relative
        /// paths, so the base address must come from the wrapper itself.
        /// </summary>
        private ICommunicationWrapper _restClient;

        /// <summary>
        /// Neither dependency is null-checked here. A null wrapper would only surface as a
        /// NullReferenceException on the first method call.
        /// </summary>
        public DashboardWebserviceBuilder(IMapper mapper, ICommunicationWrapper restClient)
        {
            _mapper = mapper;

            _restClient = restClient;
        }

        /// <summary>
        /// Sends both ends of the range as separate query values. The wrapper's List result is
        /// returned through the wider IList type.
        /// </summary>
        public async Task<IList<ArrivalsDeparturesStruct>> GetArrivalsDeparturesSummary(DateTime pStartDate, DateTime pEndDate)
        {
            // Each method wraps its call in a try/catch whose bare throw rethrows the original
            // exception with its stack trace intact, so callers see exactly what the wrapper
            // raised.
            try
            {
                return await _restClient.WebApiCall<List<ArrivalsDeparturesStruct>>($"GetArrivalDeparturesDashboardSummary?pStartDate={pStartDate.ToString("yyyy-MM-dd")}&pEndDate={pEndDate.ToString("yyyy-MM-dd")}", Method.Get);
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Only a start date is sent. Any end of the range is left to the endpoint.
        /// </summary>
        public async Task<IList<ProductsNoCostPrice>> GetProductsNoCostPrice(DateTime pStartDate)
        {
            try
            {
                return await _restClient.WebApiCall<List<ProductsNoCostPrice>>($"GetProductsNoCostPrice?pStartDate={pStartDate.ToString("yyyy-MM-dd")}", Method.Get);
            }
            catch (Exception)
            {
                throw;
            }
        }

        public async Task<IList<SdlNoteModel>> GetOutOfDateNotes(DateTime pStartDate)
        {
            try
            {
                return await _restClient.WebApiCall<List<SdlNoteModel>>($"GetOutOfDateNotes?pStartDate={pStartDate.ToString("yyyy-MM-dd")}", Method.Get);
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// pTypeID and pUserID are sent as plain integers. With pUserID 7, pTypeID 2 and a date
        /// carrying a time of day, the query holds pUserID=7&amp;pTypeID=2 and only the calendar
        /// date.
        /// </summary>
        public async Task<IList<EmployeeTaskNotes>> GetEmployeeTaskNotes(int pUserID, int pTypeID, DateTime pDate)
        {
            try
            {
                return await _restClient.WebApiCall<List<EmployeeTaskNotes>>($"GetAllEmployeeTaskNotes?pUserID={pUserID}&pTypeID={pTypeID}&pDate={pDate.ToString("yyyy-MM-dd")}", Method.Get);
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Calls the same endpoint as GetEmployeeTaskNotes, but fixes the type to
        /// NoteEntityStatusTypes.OWN. The date is fixed to DateTime.MinValue, which formats as year
        /// 0001, so no caller-supplied date narrows the result.
        /// </summary>
        public async Task<IList<EmployeeTaskNotes>> GetOwnTaskNotes(int pUserID)
        {
            try
            {
                return await _restClient.WebApiCall<List<EmployeeTaskNotes>>($"GetAllEmployeeTaskNotes?pUserID={pUserID}&pTypeID={NoteEntityStatusTypes.OWN}&pDate={DateTime.MinValue.ToString("yyyy-MM-dd")}", Method.Get);
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Returns EmployeeTasksStruct rows from the summary endpoint, unlike the note-level lists
        /// above, keyed only by a single date.
        /// </summary>
        public async Task<IList<EmployeeTasksStruct>> GetTaskNotes(DateTime pDate)
        {
            try
            {
                return await _restClient.WebApiCall<List<EmployeeTasksStruct>>($"GetEmployeeTaskNotesDashboardSummary?pDate={pDate.ToString("yyyy-MM-dd")}", Method.Get);
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// One of two POST methods. The whole parameter object travels as the request body, and the
        /// endpoint's boolean answer is returned unchanged.
        /// </summary>
        public async Task<bool> CompleteEmployeeTaskNotes(CompleteEmployeeTaskNotesParams pData)
        {
            try
            {
                return await _restClient.WebApiCall<bool>("CompleteEmployeeTaskNotes", pData, Method.Post);
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// The three flags choose which reservation groups are included. Each is sent as True or
        /// False, so pInclActiveOut = true gives pInclActiveOut=True in the query.
        /// </summary>
        public async Task<IList<UnInvoicedCheckedOutReservations>> GetUnInvoicedCheckedOutResers(DateTime pStartDate, bool pInclActiveOut, bool pInclInHouse, bool pInclCheckedOut)
        {
            try
            {
                return await _restClient.WebApiCall<List<UnInvoicedCheckedOutReservations>>($"GetUnInvoicedCheckedOutResersDataTable?pStartDate={pStartDate.ToString("yyyy-MM-dd")}&pInclActiveOut={pInclActiveOut}&pInclInHouse={pInclInHouse}&pInclCheckedOut={pInclCheckedOut}", Method.Get);
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// pReservationStatus is forwarded as a raw integer with no check on its range.
        /// </summary>
        public async Task<IList<UnprocessedConfirmedProvisional>> GetUnprocessedProvisionalConfirmed(DateTime pStartDate, DateTime pEndDate, int pReservationStatus)
        {
            try
            {
                return await _restClient.WebApiCall<List<UnprocessedConfirmedProvisional>>($"GetUnprocessedProvisionalConfirmedDataTable?pStartDate={pStartDate.ToString("yyyy-MM-dd")}&pEndDate={pEndDate.ToString("yyyy-MM-dd")}&pReservationStatus={pReservationStatus}", Method.Get);
            }
            catch (Exception)
            {
                throw;
            }
        }

        public async Task<IList<AllReservationsStruct>> GetAllReservations(DateTime pStartDate, DateTime pEndDate)
        {
            try
            {
                return await _restClient.WebApiCall<List<AllReservationsStruct>>($"GetAllReservationsDashboardSummary?pStartDate={pStartDate.ToString("yyyy-MM-dd")}&pEndDate={pEndDate.ToString("yyyy-MM-dd")}", Method.Get);
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// pResType is sent first and then the date range, all as query values on a GET.
        /// </summary>
        public async Task<IList<ReservationsBreakdownModel>> GetReservationsBreakdownData(int pResType, DateTime pStartDate, DateTime pEndDate)
        {
            try
            {
                return await _restClient.WebApiCall<List<ReservationsBreakdownModel>>($"GetReservationsBreakdownDashboardData?pResType={pResType}&pStartDate={pStartDate.ToString("yyyy-MM-dd")}&pEndDate={pEndDate.ToString("yyyy-MM-dd")}", Method.Get);
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// pIncludeCompTypes is always sent as true. Callers cannot turn it off, and pDayEndID is
        /// converted to text explicitly.
        /// </summary>
        public async Task<IncomeAnalysisModel> GetIncomeAnalysis(int pDayEndID, DateTime pStartDate, DateTime pEndDate)
        {
            try
            {
                return await _restClient.WebApiCall<IncomeAnalysisModel>($"GetIncomeAnalysisDashboardData?pStartDate={pStartDate.ToString("yyyy-MM-dd")}&pEndDate={pEndDate.ToString("yyyy-MM-dd")}&pIncludeCompTypes=true&pDayEndID={pDayEndID.ToString()}", Method.Get);
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Same query shape as GetIncomeAnalysis without the fixed pIncludeCompTypes flag, and it
        /// returns a single stock model rather than a list.
        /// </summary>
        public async Task<DashboardIncomeAnalysisStockModel> GetIncomeAnalysisStock(int pDayEndID, DateTime pStartDate, DateTime pEndDate)
        {
            try
            {
                return await _restClient.WebApiCall<DashboardIncomeAnalysisStockModel>($"GetIncomeAnalysisStockDashboardData?pStartDate={pStartDate.ToString("yyyy-MM-dd")}&pEndDate={pEndDate.ToString("yyyy-MM-dd")}&pDayEndID={pDayEndID}", Method.Get);
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// The pProductTypeID argument is sent under the query key pProductType, so the key and the
        /// parameter name differ.
        /// </summary>
        public async Task<DashboardRevenueModel> GetRevenueSummary(int pProductTypeID, bool pIncludeCommission, DateTime pStartDate, DateTime pEndDate)
        {
            try
            {
                return await _restClient.WebApiCall<DashboardRevenueModel>($"GetRevenueReportDashboardData?pProductType={pProductTypeID}&pIncludeCommission={pIncludeCommission}&pStartDate={pStartDate.ToString("yyyy-MM-dd")}&pEndDate={pEndDate.ToString("yyyy-MM-dd")}", Method.Get);
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// The second POST: the list of product type IDs becomes the request body, while pGross and
        /// the dates stay in the query string. An empty list is still posted as-is.
        /// </summary>
        public async Task<DashboardRevenueModel> GetRevenueSummaryData(List<int> pProductTypeID, bool pGross, DateTime pStartDate, DateTime pEndDate)
        {
            try
            {
                return await _restClient.WebApiCall<DashboardRevenueModel>($"GetRevenueSummaryReportDashboardData?pGross={pGross}&pStartDate={pStartDate.ToString("yyyy-MM-dd")}&pEndDate={pEndDate.ToString("yyyy-MM-dd")}", pProductTypeID, Method.Post);
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// No arguments. pOnlyActive=true is fixed in the path, so only active room types are
        /// requested.
        /// </summary>
        public async Task<List<ComboStruct>> GetRoomTypesSelection()
        {
            try
            {
                return await _restClient.WebApiCall<List<ComboStruct>>($"GetRoomTypesSelection?pOnlyActive=true", Method.Get);
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Same day-end plus date-range pattern as the income analysis calls, returning a list of
        /// DepositAnalysisStruct.
        /// </summary>
        public async Task<IList<DepositAnalysisStruct>> GetDepositAnalysis(int pDayEndID, DateTime pStartDate, DateTime pEndDate)
        {
            try
            {
                return await _restClient.WebApiCall<List<DepositAnalysisStruct>>($"GetDepositAnalysisDashboardSummary?pStartDate={pStartDate.ToString("yyyy-MM-dd")}&pEndDate={pEndDate.ToString("yyyy-MM-dd")}&pDayEndID={pDayEndID}", Method.Get);
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// If the call yields null, the null-coalescing operator substitutes "R". An empty string
        /// is not null and is returned as-is. Exceptions still propagate rather than falling back.
        /// </summary>
        public async Task<string> GetCurrencySymbol()
        {
            try
            {
                return await _restClient.WebApiCall<string>($"GetCurrencySymbol", Method.Get) ?? "R";
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// pDayEndID leads the query here, followed by the dates. Results come back as chart data
        /// points.
        /// </summary>
        public async Task<List<CashFlowChartData>> GetCashFlowSummary(int pDayEndID, DateTime pStartDate, DateTime pEndDate)
        {
            try
            {
                return await _restClient.WebApiCall<List<CashFlowChartData>>($"GetCashFlowSummary?pDayEndID={pDayEndID}&pStartDate={pStartDate.ToString("yyyy-MM-dd")}&pEndDate={pEndDate.ToString("yyyy-MM-dd")}", Method.Get);
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Detail companion to GetCashFlowSummary. It adds pPaymentTypeID after the dates, which
        /// narrows the result to one payment type.
        /// </summary>
        public async Task<List<CashFlowPayemnt>> GetCashFlowDetails(int pDayEndID, int pPaymentTypeID, DateTime pStartDate, DateTime pEndDate)
        {
            try
            {
                return await _restClient.WebApiCall<List<CashFlowPayemnt>>($"GetCashFlowDetails?pDayEndID={pDayEndID}&pStartDate={pStartDate.ToString("yyyy-MM-dd")}&pEndDate={pEndDate.ToString("yyyy-MM-dd")}&pPaymentTypeID={pPaymentTypeID}", Method.Get);
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Plain GET with no query string.
        /// </summary>
        public async Task<List<SdlUserModel>> GetSuperUsers()
        {
            try
            {
                return await _restClient.WebApiCall<List<SdlUserModel>>("GetSuperUsers", Method.Get);
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// A single date is the only filter sent for rates.
        /// </summary>
        public async Task<List<SdhRateNameModel>> GetExpiryRates(DateTime pDate)
        {
            try
            {
                return await _restClient.WebApiCall<List<SdhRateNameModel>>($"GetExpiryRates?pDate={pDate.ToString("yyyy-MM-dd")}", Method.Get);
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Start and end dates are sent unchanged. No check is made that pStartDate precedes
        /// pEndDate.
        /// </summary>
        public async Task<List<ActiveOutReservations>> GetActiveOutReservations(DateTime pStartDate, DateTime pEndDate)
        {
            try
            {
                return await _restClient.WebApiCall<List<ActiveOutReservations>>($"GetActiveOutReservations?pStartDate={pStartDate.ToString("yyyy-MM-dd")}&pEndDate={pEndDate.ToString("yyyy-MM-dd")}", Method.Get);
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Returns one ManagementAlerts object for the range rather than a list.
        /// </summary>
        public async Task<ManagementAlerts> GetManagementAlerts(DateTime pStartDate, DateTime pEndDate)
        {
            try
            {
                return await _restClient.WebApiCall<ManagementAlerts>($"GetDashboardManagementAlerts?pStartDate={pStartDate.ToString("yyyy-MM-dd")}&pEndDate={pEndDate.ToString("yyyy-MM-dd")}", Method.Get);
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Date-range-only request returning one OccupancyAnalysisModel per row the endpoint sends.
        /// </summary>
        public async Task<List<OccupancyAnalysisModel>> GetOccupancyAnalysis(DateTime pStartDate, DateTime pEndDate)
        {
            try
            {
                return await _restClient.WebApiCall<List<OccupancyAnalysisModel>>($"GetOccupancyAnalysisDashboardData?pStartDate={pStartDate.ToString("yyyy-MM-dd")}&pEndDate={pEndDate.ToString("yyyy-MM-dd")}", Method.Get);
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// The interpolated literal false formats as "False", so the query always carries
        /// pDoCount=False followed by the date.
        /// </summary>
        public async Task<List<IncompleteStockTakes>> GetIncompleteStockTakes(DateTime pDate)
        {
            try
            {
                return await _restClient.WebApiCall<List<IncompleteStockTakes>>($"GetIncompleteStockTakes?pDoCount={false}&pDate={pDate.ToString("yyyy-MM-dd")}", Method.Get);
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Takes no parameters and fetches the full dashboard item list in one GET.
        /// </summary>
        public async Task<List<DashboardItem>> LoadAllDashboardItems()
        {
            try
            {
                return await _restClient.WebApiCall<List<DashboardItem>>("LoadAllDashboardItems", Method.Get);
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Start date only, like GetProductsNoCostPrice.
        /// </summary>
        public async Task<List<UnAllocatedPayExp>> GetUnAllocatedPaymentsExpenses(DateTime pStartDate)
        {
            try
            {
                return await _restClient.WebApiCall<List<UnAllocatedPayExp>>($"GetUnAllocatedPaymentsExpenses?pStartDate={pStartDate.ToString("yyyy-MM-dd")}", Method.Get);
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Result rows use the zeroAccomReservations type exactly as named.
        /// </summary>
        public async Task<List<zeroAccomReservations>> GetZeroAccomBalanceReservations(DateTime pStartDate, DateTime pEndDate)
        {
            try
            {
                return await _restClient.WebApiCall<List<zeroAccomReservations>>($"GetZeroAccomBalanceReservations?pStartDate={pStartDate.ToString("yyyy-MM-dd")}&pEndDate={pEndDate.ToString("yyyy-MM-dd")}", Method.Get);
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// pTypeID comes before the date range in the query.
        /// </summary>
        public async Task<List<BookingAnalysisModel>> GetBookingAnalysis(int pTypeID, DateTime pStartDate, DateTime pEndDate)
        {
            try
            {
                return await _restClient.WebApiCall<List<BookingAnalysisModel>>($"GetBookingAnalysis?pTypeID={pTypeID}&pStartDate={pStartDate.ToString("yyyy-MM-dd")}&pEndDate={pEndDate.ToString("yyyy-MM-dd")}", Method.Get);
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// pTypeID and pID are appended after the dates. Both are forwarded as raw integers.
        /// </summary>
        public async Task<List<ReservationDetails>> GetReservationDetails(DateTime pStartDate, DateTime pEndDate, int pTypeID, int pID)
        {
            try
            {
                return await _restClient.WebApiCall<List<ReservationDetails>>($"GetReservationDetails?pStartDate={pStartDate.ToString("yyyy-MM-dd")}&pEndDate={pEndDate.ToString("yyyy-MM-dd")}&pTypeID={pTypeID}&pID={pID}", Method.Get);
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Same range-only query as GetBookingAnalysis, without a type ID.
        /// </summary>
        public async Task<List<BookingAnalysisCount>> GetBookingAnalysisCount(DateTime pStartDate, DateTime pEndDate)
        {
            try
            {
                return await _restClient.WebApiCall<List<BookingAnalysisCount>>($"GetBookingAnalysisCount?pStartDate={pStartDate.ToString("yyyy-MM-dd")}&pEndDate={pEndDate.ToString("yyyy-MM-dd")}", Method.Get);
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Parameterless GET that lists the day ends. The other methods take a pDayEndID parameter.
        /// </summary>
        public async Task<List<DayEndInfo>> GetDashboardDayEnds()
        {
            try
            {
                return await _restClient.WebApiCall<List<DayEndInfo>>("GetDashboardDayEnds", Method.Get);
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// pIsGeneral is the last query value and is sent as True or False. The result is a single
        /// stats model.
        /// </summary>
        public async Task<DashStatsModel> GetDashboardStats(int pDayEndID, DateTime pStartDate, DateTime pEndDate, bool pIsGeneral)
        {
            try
            {
                return await _restClient.WebApiCall<DashStatsModel>($"GetDashboardStats?pDayEndID={pDayEndID}&pStartDate={pStartDate.ToString("yyyy-MM-dd")}&pEndDate={pEndDate.ToString("yyyy-MM-dd")}&pIsGeneral={pIsGeneral}", Method.Get);
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// pPeriodTypeID is sent after the date range as a raw integer, alongside pTypeID.
        /// </summary>
        public async Task<List<ProjectedTypesModel>> GetProjectedTypes(int pTypeID, DateTime pStartDate, DateTime pEndDate, int pPeriodTypeID)
        {
            try
            {
                return await _restClient.WebApiCall<List<ProjectedTypesModel>>($"GetProjectedTypes?pTypeID={pTypeID}&pStartDate={pStartDate.ToString("yyyy-MM-dd")}&pEndDate={pEndDate.ToString("yyyy-MM-dd")}&pPeriodTypeID={pPeriodTypeID}", Method.Get);
            }
            catch (Exception)
            {
                throw;
            }
        }
    }
}
