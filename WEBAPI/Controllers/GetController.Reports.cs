/*
 * Exposes report generation over HTTP GET. Each action binds its query-string values to
 * parameters, creates a fresh report object, awaits or calls that object's build method and
 * returns the ReportModel, byte array or list it yields. Because every request constructs its own
 * instance, no report state is shared between requests or actions. The only required call order is
 * inside the two-step actions: a build or generate call must finish on an instance before bytes or
 * a viewer model are read from that same instance. The automated-report actions call static
 * members and create no instance.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Infrastructure.Common.Models;
using Infrastructure.Common.Models.SdlReportModels;
using Microsoft.AspNetCore.Mvc;

namespace WEBAPI.Controllers
{
  /// <summary>
  /// An endpoint for each report of TorteBex that no other action offers, named after the
  /// report's method and taking its parameters.
  /// </summary>
  public partial class GetController : Controller
  {
    #region Reports

    /// <summary>
    /// Both values go to the report unchanged. A query value that is absent reaches it as
    /// DateTime.MinValue or 0, because simple value-type parameters bind to their defaults and
    /// nothing here checks them.
    /// </summary>
    [HttpGet("DepositsOnHandReport")]
    public async Task<ReportModel> DepositsOnHandReport(DateTime pCloseDate, int pExportId)
    {
      // Awaiting frees the request thread while the report builds. No try/catch surrounds the
      // call, so any exception the report throws leaves the action and is handled by the pipeline.
      return await new TorteBex.Accounting_Close_and_Post.DepositsonHand().DepositsOnHandReport(pCloseDate, pExportId);
    }

    /// <summary>
    /// The five query values map to the report method in the same order. The opening balance binds
    /// as a decimal from query text, which ASP.NET Core parses with the invariant culture, so
    /// "1234.50" is read as 1234.5.
    /// </summary>
    [HttpGet("SelectedCompanyReport")]
    public async Task<ReportModel> SelectedCompanyReport(int pExportId, bool pSummarise, DateTime pCloseDate, decimal pOpenBal, int pAccount)
    {
      return await new TorteBex.Accounting_Close_and_Post.SelectedCompany().SelectedCompanyReport(pExportId, pSummarise, pCloseDate, pOpenBal, pAccount);
    }

    /// <summary>
    /// Only the outlet id is taken. If the caller omits it, 0 is passed through without any check.
    /// </summary>
    [HttpGet("GetBookingCashUpReport")]
    public async Task<ReportModel> GetBookingCashUpReport(int pOutletId)
    {
      return await new TorteBex.Cashup.CashUpNewReport().GetBookingCashUpReport(pOutletId);
    }

    /// <summary>
    /// The date pair and the pByEffective flag are forwarded as given. The action does not check
    /// that the start date precedes the end date.
    /// </summary>
    [HttpGet("ActiveCompanyInvoicesReport")]
    public async Task<ReportModel> ActiveCompanyInvoicesReport(DateTime pStartDate, DateTime pEndDate, bool pByEffective)
    {
      return await new TorteBex.Companies.ActiveCompanyInvoices().ActiveCompanyInvoicesReport(pStartDate, pEndDate, pByEffective);
    }

    /// <summary>
    /// This action is synchronous. It returns ReportModel directly, so the whole report is built on
    /// the request thread with nothing awaited.
    /// </summary>
    [HttpGet("GetAgentRatesReport")]
    public ReportModel GetAgentRatesReport()
    {
      return new TorteBex.Companies.AgentRates().GetAgentRatesReport();
    }

    /// <summary>
    /// pDateFilter is an int that is passed straight through. No range is checked here, so any
    /// integer, including 0 when omitted, reaches the report.
    /// </summary>
    [HttpGet("GetCancelledCompanyInvoicesReport")]
    public async Task<ReportModel> GetCancelledCompanyInvoicesReport(DateTime pStartDate, DateTime pEndDate, int pDateFilter)
    {
      return await new TorteBex.Companies.CancelledCompanyInvoices().GetCancelledCompanyInvoicesReport(pStartDate, pEndDate, pDateFilter);
    }

    /// <summary>
    /// Same shape as the invoice action above, with a date range and an effective-date flag, but it
    /// targets the commission transactions class.
    /// </summary>
    [HttpGet("CommissionTransactionsReport")]
    public async Task<ReportModel> CommissionTransactionsReport(DateTime pStartDate, DateTime pEndDate, bool pByEffective)
    {
      return await new TorteBex.Companies.CommissionTransactions().CommissionTransactionsReport(pStartDate, pEndDate, pByEffective);
    }

    /// <summary>
    /// Takes no parameters, so every request builds the full report from scratch.
    /// </summary>
    [HttpGet("GetCommissionsOutstandingReport")]
    public async Task<ReportModel> GetCommissionsOutstandingReport()
    {
      return await new TorteBex.Companies.CommissionsOutstanding().GetCommissionsOutstandingReport();
    }

    /// <summary>
    /// Synchronous like the agent rates action. The request thread is held until the report is
    /// complete.
    /// </summary>
    [HttpGet("GetCommissionsPaidReport")]
    public ReportModel GetCommissionsPaidReport()
    {
      return new TorteBex.Companies.CommissionsPaid().GetCommissionsPaidReport();
    }

    /// <summary>
    /// The applied and received deposit actions below take the same date pair but call separate
    /// classes, so they share nothing.
    /// </summary>
    [HttpGet("CompanyDepositsAppliedReport")]
    public async Task<ReportModel> CompanyDepositsAppliedReport(DateTime pStartDate, DateTime pEndDate)
    {
      return await new TorteBex.Companies.CompanyDepositsApplied().CompanyDepositsAppliedReport(pStartDate, pEndDate);
    }

    [HttpGet("CompanyDepositsReceivedReport")]
    public async Task<ReportModel> CompanyDepositsReceivedReport(DateTime pStartDate, DateTime pEndDate)
    {
      return await new TorteBex.Companies.CompanyDepositsReceived().CompanyDepositsReceivedReport(pStartDate, pEndDate);
    }

    /// <summary>
    /// The route and method names differ from the class name PaymentsReceivedFromCompanies. Callers
    /// use the route text exactly as written.
    /// </summary>
    [HttpGet("GetCompaniesPaymentsReceivedReport")]
    public async Task<ReportModel> GetCompaniesPaymentsReceivedReport(DateTime pStartDate, DateTime pEndDate)
    {
      return await new TorteBex.Companies.PaymentsReceivedFromCompanies().GetCompaniesPaymentsReceivedReport(pStartDate, pEndDate);
    }

    /// <summary>
    /// The three bool flags bind to false when omitted. A request that names none of them therefore
    /// sends false, false, false to the report.
    /// </summary>
    [HttpGet("UninvoicedTransactionCompanyReport")]
    public async Task<ReportModel> UninvoicedTransactionCompanyReport(DateTime pStartDate, DateTime pEndDate, bool pCharges, bool pExpenses, bool pPayments)
    {
      return await new TorteBex.Companies.UninvoicedTransactionCompany().UninvoicedTransactionCompanyReport(pStartDate, pEndDate, pCharges, pExpenses, pPayments);
    }

    /// <summary>
    /// Takes no parameters and returns whatever the report class builds for the current data.
    /// </summary>
    [HttpGet("FunctionsWithCreditBalancesReport")]
    public async Task<ReportModel> FunctionsWithCreditBalancesReport()
    {
      return await new TorteBex.Conference.FunctionsWithCreditBalances().FunctionsWithCreditBalancesReport();
    }

    /// <summary>
    /// The CMS and RES routes both construct SalesRevByInvoicesCMS. They differ only in which
    /// method of that class they call.
    /// </summary>
    [HttpGet("SalesRevByInvoicesCMSReport")]
    public async Task<ReportModel> SalesRevByInvoicesCMSReport(DateTime pStartDate, DateTime pEndDate)
    {
      return await new TorteBex.Conference.SalesRevByInvoicesCMS().SalesRevByInvoicesCMSReport(pStartDate, pEndDate);
    }

    /// <summary>
    /// Uses the same class as the CMS action above but calls its RES method. This works because
    /// each request creates its own instance.
    /// </summary>
    [HttpGet("SalesRevByInvoicesRESReport")]
    public async Task<ReportModel> SalesRevByInvoicesRESReport(DateTime pStartDate, DateTime pEndDate)
    {
      return await new TorteBex.Conference.SalesRevByInvoicesCMS().SalesRevByInvoicesRESReport(pStartDate, pEndDate);
    }

    /// <summary>
    /// pInclConf is forwarded unchanged alongside the date range.
    /// </summary>
    [HttpGet("SalesRevResReport")]
    public async Task<ReportModel> SalesRevResReport(DateTime pStartDate, DateTime pEndDate, bool pInclConf)
    {
      return await new TorteBex.Conference.SalesRevRes().SalesRevResReport(pStartDate, pEndDate, pInclConf);
    }

    /// <summary>
    /// Takes only a start date and no end date. Any span beyond that date is decided inside the
    /// report class.
    /// </summary>
    [HttpGet("WeeklyFunctionSummaryReport")]
    public async Task<ReportModel> WeeklyFunctionSummaryReport(DateTime pStartDate, bool pInclOutOfService)
    {
      return await new TorteBex.Conference.WeeklyFunctionSummary().WeeklyFunctionSummaryReport(pStartDate, pInclOutOfService);
    }

    /// <summary>
    /// pSelectedViewOption is an int passed through as is. The birthday and anniversary flags are
    /// independent, so both may be true at once.
    /// </summary>
    [HttpGet("BirthdayAnniversaryReport")]
    public async Task<ReportModel> BirthdayAnniversaryReport(DateTime pStartDate, DateTime pEndDate, bool pBirthday, bool pAnniversary, int pSelectedViewOption)
    {
      return await new TorteBex.Contact_And_Accounts.BirthdayAnniversary().BirthdayAnniversaryReport(pStartDate, pEndDate, pBirthday, pAnniversary, pSelectedViewOption);
    }

    [HttpGet("CRMReport")]
    public async Task<ReportModel> CRMReport(DateTime pStartDate, DateTime pEndDate)
    {
      return await new TorteBex.Contact_And_Accounts.CRM().CRMReport(pStartDate, pEndDate);
    }

    /// <summary>
    /// The five parameters are bound by name, so their order in the query string does not matter.
    /// They reach the report in the order declared.
    /// </summary>
    [HttpGet("AgedAnalysisInvoicesReport")]
    public async Task<ReportModel> AgedAnalysisInvoicesReport(int pBookedBy, bool pAll, bool pGuest, bool pCompany, bool pInclContact)
    {
      return await new TorteBex.Debtors.AgedAnalysisInvoices().AgedAnalysisInvoicesReport(pBookedBy, pAll, pGuest, pCompany, pInclContact);
    }

    /// <summary>
    /// Same parameter shape as the company and accounts uninvoiced actions, but it targets the
    /// debtors class.
    /// </summary>
    [HttpGet("AllUninvoicedTransactionsReport")]
    public async Task<ReportModel> AllUninvoicedTransactionsReport(DateTime pStartDate, DateTime pEndDate, bool pCharges, bool pExpenses, bool pPayments)
    {
      return await new TorteBex.Debtors.AllUninvoicedTransactions().AllUninvoicedTransactionsReport(pStartDate, pEndDate, pCharges, pExpenses, pPayments);
    }

    [HttpGet("AllocatedRetainCreditReport")]
    public async Task<ReportModel> AllocatedRetainCreditReport(DateTime pStartDate, DateTime pEndDate)
    {
      return await new TorteBex.Debtors.AllocatedRetainCredit().AllocatedRetainCreditReport(pStartDate, pEndDate);
    }

    /// <summary>
    /// Takes a start date only. When the date is omitted, DateTime.MinValue is passed.
    /// </summary>
    [HttpGet("PatronAccountsCustomReport")]
    public async Task<ReportModel> PatronAccountsCustomReport(DateTime pStartDate)
    {
      return await new TorteBex.Debtors.PatronAccountsCustom().PatronAccountsCustomReport(pStartDate);
    }

    /// <summary>
    /// Ten values are forwarded positionally. Query binding is by name and case-insensitive, so
    /// "pstartdate" also binds, and any flag left out arrives as false.
    /// </summary>
    [HttpGet("GetRefundsReport")]
    public async Task<ReportModel> GetRefundsReport(DateTime pStartDate, DateTime pEndDate, bool pProcessed, bool pUnprocessed, bool pAll, bool pAccount, bool pCompany, bool pGuest, int pPayBy, int pRefunds)
    {
      return await new TorteBex.Debtors.RefundsReport().GetRefundsReport(pStartDate, pEndDate, pProcessed, pUnprocessed, pAll, pAccount, pCompany, pGuest, pPayBy, pRefunds);
    }

    /// <summary>
    /// The deposits actions below each take a start date and build through their own class
    /// instance.
    /// </summary>
    [HttpGet("DepositsHeldReport")]
    public async Task<ReportModel> DepositsHeldReport(DateTime pStartDate)
    {
      return await new TorteBex.Deposits.DepositsHeld().DepositsHeldReport(pStartDate);
    }

    [HttpGet("OnHandAtMonthEndReport")]
    public async Task<ReportModel> OnHandAtMonthEndReport(DateTime pStartDate)
    {
      return await new TorteBex.Deposits.OnHandAtMonthEnd().OnHandAtMonthEndReport(pStartDate);
    }

    /// <summary>
    /// Constructs OnHandAtMonthEnd again, like the action above, but calls its excluding-refunds
    /// method. The two requests never share the instance.
    /// </summary>
    [HttpGet("OnHandAtMonthEndExcludingRefundsReport")]
    public async Task<ReportModel> OnHandAtMonthEndExcludingRefundsReport(DateTime pStartDate)
    {
      return await new TorteBex.Deposits.OnHandAtMonthEnd().OnHandAtMonthEndExcludingRefundsReport(pStartDate);
    }

    /// <summary>
    /// The three filter flags are forwarded together. Nothing here makes them mutually exclusive.
    /// </summary>
    [HttpGet("OutstandingReport")]
    public async Task<ReportModel> OutstandingReport(DateTime pStartDate, bool pAll, bool pOutstanding, bool pArrivingIn)
    {
      return await new TorteBex.Deposits.Outstanding().OutstandingReport(pStartDate, pAll, pOutstanding, pArrivingIn);
    }

    [HttpGet("ReceivedAndAppliedReport")]
    public async Task<ReportModel> ReceivedAndAppliedReport(DateTime pStartDate, DateTime pEndDate)
    {
      return await new TorteBex.Deposits.ReceivedAndApplied().ReceivedAndAppliedReport(pStartDate, pEndDate);
    }

    /// <summary>
    /// pFilter is a single bool passed through with the date range.
    /// </summary>
    [HttpGet("BookingsAndCancellationsReport")]
    public async Task<ReportModel> BookingsAndCancellationsReport(DateTime pStartDate, DateTime pEndDate, bool pFilter)
    {
      return await new TorteBex.FrontDesk.BookingsAndCancellations().BookingsAndCancellationsReport(pStartDate, pEndDate, pFilter);
    }

    [HttpGet("GroupPaxListReport")]
    public async Task<ReportModel> GroupPaxListReport(DateTime pStartDate, DateTime pEndDate)
    {
      return await new TorteBex.FrontDesk.GroupPaxList().GroupPaxListReport(pStartDate, pEndDate);
    }

    [HttpGet("GuestOnlineCommentsReport")]
    public async Task<ReportModel> GuestOnlineCommentsReport(DateTime pStartDate, DateTime pEndDate)
    {
      return await new TorteBex.FrontDesk.GuestOnlineComments().GuestOnlineCommentsReport(pStartDate, pEndDate);
    }

    /// <summary>
    /// pByDate is an int in the invoice actions, unlike the bool of the same name in the goods
    /// actions further down.
    /// </summary>
    [HttpGet("GetCancelledInvoiceDetailsReport")]
    public async Task<ReportModel> GetCancelledInvoiceDetailsReport(DateTime pStartDate, DateTime pEndDate, int pByDate)
    {
      return await new TorteBex.Invoices.CancelledInvoiceDetails().GetCancelledInvoiceDetailsReport(pStartDate, pEndDate, pByDate);
    }

    /// <summary>
    /// Synchronous, with two int selectors forwarded without checks. The response waits for the
    /// full build on the request thread.
    /// </summary>
    [HttpGet("GetDepartmentalIncomeForAllReport")]
    public ReportModel GetDepartmentalIncomeForAllReport(DateTime pStartDate, DateTime pEndDate, int pEntity, int pEffective)
    {
      return new TorteBex.Invoices.DepartmentalInvoices().GetDepartmentalIncomeForAllReport(pStartDate, pEndDate, pEntity, pEffective);
    }

    /// <summary>
    /// pIncludeESD is forwarded with the date range and the pByDate selector.
    /// </summary>
    [HttpGet("GetInvoiceDetailsReport")]
    public async Task<ReportModel> GetInvoiceDetailsReport(DateTime pStartDate, DateTime pEndDate, int pByDate, bool pIncludeESD)
    {
      return await new TorteBex.Invoices.InvoiceDetails().GetInvoiceDetailsReport(pStartDate, pEndDate, pByDate, pIncludeESD);
    }

    [HttpGet("GetInvoiceTransByGLCodeReport")]
    public async Task<ReportModel> GetInvoiceTransByGLCodeReport(DateTime pStartDate, DateTime pEndDate, int pByDate)
    {
      return await new TorteBex.Invoices.InvoiceTransByGLCode().GetInvoiceTransByGLCodeReport(pStartDate, pEndDate, pByDate);
    }

    [HttpGet("InvoicesByProdReport")]
    public async Task<ReportModel> InvoicesByProdReport(DateTime pStartDate, DateTime pEndDate, bool pByEffective)
    {
      return await new TorteBex.Invoices.InvoicesByProd().InvoicesByProdReport(pStartDate, pEndDate, pByEffective);
    }

    /// <summary>
    /// The route adds a Get prefix that the product action above lacks. Callers must use each route
    /// text exactly as written.
    /// </summary>
    [HttpGet("GetInvoicesByProdTypeReport")]
    public async Task<ReportModel> GetInvoicesByProdTypeReport(DateTime pStartDate, DateTime pEndDate, bool pByEffective)
    {
      return await new TorteBex.Invoices.InvoicesByProdType().GetInvoicesByProdTypeReport(pStartDate, pEndDate, pByEffective);
    }

    /// <summary>
    /// Both trail routes are spelled "Trail", while the classes they construct are named
    /// TrialForCancelledInvoices and TrialForInvoices.
    /// </summary>
    [HttpGet("GetTrailForCancelledInvoicesReport")]
    public async Task<ReportModel> GetTrailForCancelledInvoicesReport(DateTime pStartDate, DateTime pEndDate, int pByDate)
    {
      return await new TorteBex.Invoices.TrialForCancelledInvoices().GetTrailForCancelledInvoicesReport(pStartDate, pEndDate, pByDate);
    }

    [HttpGet("GetTrailForInvoicesReport")]
    public async Task<ReportModel> GetTrailForInvoicesReport(DateTime pStartDate, DateTime pEndDate, int pByDate)
    {
      return await new TorteBex.Invoices.TrialForInvoices().GetTrailForInvoicesReport(pStartDate, pEndDate, pByDate);
    }

    /// <summary>
    /// pAccountID is an int, so an omitted value sends 0.
    /// </summary>
    [HttpGet("IncomePercentageByRateReport")]
    public async Task<ReportModel> IncomePercentageByRateReport(DateTime pStartDate, int pAccountID)
    {
      return await new TorteBex.Marketing.IncomePercentageByRate().IncomePercentageByRateReport(pStartDate, pAccountID);
    }

    /// <summary>
    /// The constructor takes all five options and DownloadZipFile takes none, so the instance
    /// carries the settings into the download. Returning a raw byte[] instead of a file result
    /// leaves its encoding to the configured output formatter.
    /// </summary>
    [HttpGet("DownloadZipFile")]
    public byte[] DownloadZipFile(int pPastelExportID, bool pSummarise, bool pGroupAccounts, int pMonthEndFilter, bool pIsDayEnd)
    {
      return new TorteBex.Month_End.ExportToPastel(pPastelExportID, pSummarise, pGroupAccounts, pMonthEndFilter, pIsDayEnd).DownloadZipFile();
    }

    /// <summary>
    /// The MonthEnd prefix keeps this route distinct from POSIncomeAnalysisReport. Both call an
    /// IncomeAnalysis class in different namespaces, and two actions cannot share one route
    /// template.
    /// </summary>
    [HttpGet("MonthEndIncomeAnalysisReport")]
    public async Task<ReportModel> MonthEndIncomeAnalysisReport(int pMonthEndID)
    {
      return await new TorteBex.Month_End.IncomeAnalysis().IncomeAnalysisReport(pMonthEndID);
    }

    /// <summary>
    /// pEffective and pCreated are both forwarded. Nothing here prevents both, or neither, from
    /// being true.
    /// </summary>
    [HttpGet("GenerateInvoicesForTaxReturnReport")]
    public async Task<ReportModel> GenerateInvoicesForTaxReturnReport(DateTime pStartDate, DateTime pEndDate, bool pEffective, bool pCreated)
    {
      return await new TorteBex.Month_End.InvoicesForTaxReturn().GenerateInvoicesForTaxReturnReport(pStartDate, pEndDate, pEffective, pCreated);
    }

    /// <summary>
    /// Takes a plain date pair, while the cashflow summary below is selected by month-end id
    /// instead.
    /// </summary>
    [HttpGet("GetMonthEndBalanceReport")]
    public async Task<ReportModel> GetMonthEndBalanceReport(DateTime pStartDate, DateTime pEndDate)
    {
      return await new TorteBex.Month_End.MonthEndBalances().GetMonthEndBalanceReport(pStartDate, pEndDate);
    }

    [HttpGet("GetMonthEndCashflowSummaryReport")]
    public async Task<ReportModel> GetMonthEndCashflowSummaryReport(int pMonthEndID)
    {
      return await new TorteBex.Month_End.MonthEndCashflowSummary().GetMonthEndCashflowSummaryReport(pMonthEndID);
    }

    /// <summary>
    /// The five values are forwarded in order. pProducts and pCategoryID are ints with no range
    /// check here.
    /// </summary>
    [HttpGet("BottomMoversReport")]
    public async Task<ReportModel> BottomMoversReport(DateTime pStartDate, DateTime pEndDate, bool pUseMainCat, int pProducts, int pCategoryID)
    {
      return await new TorteBex.POS_And_Stock.BottomMovers().BottomMoversReport(pStartDate, pEndDate, pUseMainCat, pProducts, pCategoryID);
    }

    [HttpGet("CoversReport")]
    public async Task<ReportModel> CoversReport(DateTime pStartDate, DateTime pEndDate)
    {
      return await new TorteBex.POS_And_Stock.Covers().CoversReport(pStartDate, pEndDate);
    }

    [HttpGet("DailyPrepSheetReport")]
    public async Task<ReportModel> DailyPrepSheetReport(DateTime pStartDate, DateTime pEndDate)
    {
      return await new TorteBex.POS_And_Stock.DailyPrepSheet().DailyPrepSheetReport(pStartDate, pEndDate);
    }

    /// <summary>
    /// pByDate is a bool in this action. pEmployee is an int id that binds to 0 when omitted.
    /// </summary>
    [HttpGet("GoodsReceivedReport")]
    public async Task<ReportModel> GoodsReceivedReport(DateTime pStartDate, DateTime pEndDate, bool pByDate, bool pLordaliaVariance, int pEmployee, bool pFilterByDateCreated)
    {
      return await new TorteBex.POS_And_Stock.GoodsReceived().GoodsReceivedReport(pStartDate, pEndDate, pByDate, pLordaliaVariance, pEmployee, pFilterByDateCreated);
    }

    /// <summary>
    /// Seven parameters are forwarded positionally. The category and subcategory ids are both
    /// passed, whatever their values.
    /// </summary>
    [HttpGet("GoodsReceivedPerCatReport")]
    public async Task<ReportModel> GoodsReceivedPerCatReport(DateTime pStartDate, DateTime pEndDate, bool pInclLordaliaVariance, int pCategoryID, int pSubCategoryID, bool pFilterByDateCreated, bool pSplitBySubCategory)
    {
      return await new TorteBex.POS_And_Stock.GoodsReceivedPerCat().GoodsReceivedPerCatReport(pStartDate, pEndDate, pInclLordaliaVariance, pCategoryID, pSubCategoryID, pFilterByDateCreated, pSplitBySubCategory);
    }

    /// <summary>
    /// The supplier id is forwarded with the same variance and date-created flags as the
    /// per-category action.
    /// </summary>
    [HttpGet("GoodsReceivedPerSupplierReport")]
    public async Task<ReportModel> GoodsReceivedPerSupplierReport(DateTime pStartDate, DateTime pEndDate, bool pInclLordaliaVariance, int pSupplierID, bool pFilterByDateCreated)
    {
      return await new TorteBex.POS_And_Stock.GoodsReceivedPerSupplier().GoodsReceivedPerSupplierReport(pStartDate, pEndDate, pInclLordaliaVariance, pSupplierID, pFilterByDateCreated);
    }

    [HttpGet("GoodsReturnedReport")]
    public async Task<ReportModel> GoodsReturnedReport(DateTime pStartDate, DateTime pEndDate, bool pByDate, int pEmployee)
    {
      return await new TorteBex.POS_And_Stock.GoodsReturned().GoodsReturnedReport(pStartDate, pEndDate, pByDate, pEmployee);
    }

    [HttpGet("IncomeAnalByCategoryReport")]
    public async Task<ReportModel> IncomeAnalByCategoryReport(DateTime pStartDate, DateTime pEndDate)
    {
      return await new TorteBex.POS_And_Stock.IncomeAnalByCategory().IncomeAnalByCategoryReport(pStartDate, pEndDate);
    }

    /// <summary>
    /// The POS prefix keeps this route separate from the month-end income analysis. The method
    /// called is IncomeAnalysisReport on the POS_And_Stock class.
    /// </summary>
    [HttpGet("POSIncomeAnalysisReport")]
    public async Task<ReportModel> POSIncomeAnalysisReport(DateTime pStartDate, DateTime pEndDate, int pCategoryID, int pSubCategoryID, int pGroupBy)
    {
      return await new TorteBex.POS_And_Stock.IncomeAnalysis().IncomeAnalysisReport(pStartDate, pEndDate, pCategoryID, pSubCategoryID, pGroupBy);
    }

    [HttpGet("IncomeBySalesTypeReport")]
    public async Task<ReportModel> IncomeBySalesTypeReport(DateTime pStartDate, DateTime pEndDate, int pStatusID)
    {
      return await new TorteBex.POS_And_Stock.IncomeBySalesType().IncomeBySalesTypeReport(pStartDate, pEndDate, pStatusID);
    }

    [HttpGet("IncomeByTypeReport")]
    public async Task<ReportModel> IncomeByTypeReport(DateTime pStartDate, DateTime pEndDate)
    {
      return await new TorteBex.POS_And_Stock.IncomeByType().IncomeByTypeReport(pStartDate, pEndDate);
    }

    /// <summary>
    /// This action and the next both construct IssuedStock. The selected variant takes a single
    /// issue date and user id instead of a range.
    /// </summary>
    [HttpGet("SelectedIssuedStockReport")]
    public async Task<ReportModel> SelectedIssuedStockReport(DateTime pIssueDate, int pIssueUserID)
    {
      return await new TorteBex.POS_And_Stock.IssuedStock().SelectedIssuedStockReport(pIssueDate, pIssueUserID);
    }

    [HttpGet("IssuedStockReport")]
    public async Task<ReportModel> IssuedStockReport(DateTime pStartDate, DateTime pEndDate, int pEmployee)
    {
      return await new TorteBex.POS_And_Stock.IssuedStock().IssuedStockReport(pStartDate, pEndDate, pEmployee);
    }

    /// <summary>
    /// pReason is a reference type, so when it is omitted it arrives as null rather than an empty
    /// string, and is forwarded that way.
    /// </summary>
    [HttpGet("IssuedStockByReasonsReport")]
    public async Task<ReportModel> IssuedStockByReasonsReport(DateTime pStartDate, DateTime pEndDate, String pReason)
    {
      return await new TorteBex.POS_And_Stock.IssuedStockByReasons().IssuedStockByReasonsReport(pStartDate, pEndDate, pReason);
    }

    [HttpGet("IssuedStockPerUserReport")]
    public async Task<ReportModel> IssuedStockPerUserReport(DateTime pStartDate, DateTime pEndDate)
    {
      return await new TorteBex.POS_And_Stock.IssuedStockPerUser().IssuedStockPerUserReport(pStartDate, pEndDate);
    }

    /// <summary>
    /// The storage area id is forwarded with the date range and is not checked here.
    /// </summary>
    [HttpGet("IssuedStockStorageAreaReport")]
    public async Task<ReportModel> IssuedStockStorageAreaReport(DateTime pStartDate, DateTime pEndDate, int pStorageAreaID)
    {
      return await new TorteBex.POS_And_Stock.IssuedStockStorageArea().IssuedStockStorageAreaReport(pStartDate, pEndDate, pStorageAreaID);
    }

    /// <summary>
    /// POSReturns receives its date range through its constructor, and GetViewer takes no
    /// arguments. The view is built from the state set at construction.
    /// </summary>
    [HttpGet("POSReturnsGetViewer")]
    public ReportModel POSReturnsGetViewer(DateTime pStartDate, DateTime pEndDate)
    {
      return new TorteBex.POS_And_Stock.POSReturns(pStartDate, pEndDate).GetViewer();
    }

    /// <summary>
    /// Constructs its own POSReturns instance, so nothing prepared for the viewer action is reused.
    /// Fetching both forms means two separate requests and two instances.
    /// </summary>
    [HttpGet("POSReturnsGetBytes")]
    public byte[] POSReturnsGetBytes(DateTime pStartDate, DateTime pEndDate)
    {
      return new TorteBex.POS_And_Stock.POSReturns(pStartDate, pEndDate).GetBytes();
    }

    /// <summary>
    /// pPrintHeader and pRecalculate are optional and default to false when the query omits them.
    /// Callers who want the printable header must send it explicitly.
    /// </summary>
    [HttpGet("PricelistReport")]
    public async Task<ReportModel> PricelistReport(int pRateID, bool pStockOnHandOnly, int pActiveUserID, bool pPrintHeader = false, bool pRecalculate = false)
    {
      return await new TorteBex.POS_And_Stock.Pricelist().PricelistReport(pRateID, pStockOnHandOnly, pActiveUserID, pPrintHeader, pRecalculate);
    }

    /// <summary>
    /// Five selectors are forwarded. An omitted category id arrives as 0.
    /// </summary>
    [HttpGet("ProductListReport")]
    public async Task<ReportModel> ProductListReport(bool pNotActive, bool pByProduct, int pCategoryID, int pSubCategoryID, bool pMainCategory)
    {
      return await new TorteBex.POS_And_Stock.ProductList().ProductListReport(pNotActive, pByProduct, pCategoryID, pSubCategoryID, pMainCategory);
    }

    [HttpGet("PromotionalLossReport")]
    public async Task<ReportModel> PromotionalLossReport(DateTime pStartDate, DateTime pEndDate, int pCategoryID, int pProductID)
    {
      return await new TorteBex.POS_And_Stock.PromotionalLoss().PromotionalLossReport(pStartDate, pEndDate, pCategoryID, pProductID);
    }

    /// <summary>
    /// pPrintHeader is optional and comes last. The RecipeProductsGetBytes action below always
    /// forces it to true.
    /// </summary>
    [HttpGet("RecipeProductsReport")]
    public async Task<ReportModel> RecipeProductsReport(bool pRecalculate, int pActiveUserID, bool pPrintHeader = false)
    {
      return await new TorteBex.POS_And_Stock.RecipeProducts().RecipeProductsReport(pRecalculate, pActiveUserID, pPrintHeader);
    }

    /// <summary>
    /// pIsAllProducts is forwarded alongside the storage area and category ids.
    /// </summary>
    [HttpGet("StockMarginsReport")]
    public async Task<ReportModel> StockMarginsReport(int pStorageAreaID, int pCategoryID, bool pIsAllProducts)
    {
      return await new TorteBex.POS_And_Stock.StockMargins().StockMarginsReport(pStorageAreaID, pCategoryID, pIsAllProducts);
    }

    [HttpGet("StockOnHandReport")]
    public async Task<ReportModel> StockOnHandReport(int pStorageAreaID, int pCategoryID, int pSubCategoryID, bool pShowBulkProducts)
    {
      return await new TorteBex.POS_And_Stock.StockOnHand().StockOnHandReport(pStorageAreaID, pCategoryID, pSubCategoryID, pShowBulkProducts);
    }

    [HttpGet("StockOnHandPerProductReport")]
    public async Task<ReportModel> StockOnHandPerProductReport()
    {
      return await new TorteBex.POS_And_Stock.StockOnHandPerProduct().StockOnHandPerProductReport();
    }

    /// <summary>
    /// pOrderBy binds from the query text through the enum's converter, which accepts member names
    /// or numeric values. GenerateExcel must be awaited first, because GetBytes reads what it
    /// produced on this same instance.
    /// </summary>
    [HttpGet("StockTakeListGetBytes")]
    public async Task<byte[]> StockTakeListGetBytes(int pScheduleID, int pStorageAreaID, TorteBex.POS_And_Stock.StockTakeList.OrderByType pOrderBy)
    {
      var report = new TorteBex.POS_And_Stock.StockTakeList();
      await report.GenerateExcel(pScheduleID, pStorageAreaID, pOrderBy);
      return report.GetBytes();
    }

    /// <summary>
    /// Repeats the generate step on a new instance before ToReport. Output produced for the byte
    /// action is never cached for this one.
    /// </summary>
    [HttpGet("StockTakeListToReport")]
    public async Task<ReportModel> StockTakeListToReport(int pScheduleID, int pStorageAreaID, TorteBex.POS_And_Stock.StockTakeList.OrderByType pOrderBy)
    {
      var report = new TorteBex.POS_And_Stock.StockTakeList();
      await report.GenerateExcel(pScheduleID, pStorageAreaID, pOrderBy);
      return report.ToReport();
    }

    /// <summary>
    /// This action and the stock transfer report below both construct StockTransfer. One takes a
    /// single date and user, the other a range with five id filters.
    /// </summary>
    [HttpGet("SelectedStockTransferReport")]
    public async Task<ReportModel> SelectedStockTransferReport(DateTime pDate, int pUserID)
    {
      return await new TorteBex.POS_And_Stock.StockTransfer().SelectedStockTransferReport(pDate, pUserID);
    }

    [HttpGet("StockTransferReport")]
    public async Task<ReportModel> StockTransferReport(DateTime pStartDate, DateTime pEndDate, int pFromStorageAreaID, int pToStorageAreaID, int pProductID, int pCategoryID, int pSubCategoryID)
    {
      return await new TorteBex.POS_And_Stock.StockTransfer().StockTransferReport(pStartDate, pEndDate, pFromStorageAreaID, pToStorageAreaID, pProductID, pCategoryID, pSubCategoryID);
    }

    /// <summary>
    /// The deposit and invoice actions in this group forward their parameters to classes in the
    /// Patron_and_Employee_Accounts namespace.
    /// </summary>
    [HttpGet("AccountDepositsAppliedReport")]
    public async Task<ReportModel> AccountDepositsAppliedReport(DateTime pStartDate, DateTime pEndDate)
    {
      return await new TorteBex.Patron_and_Employee_Accounts.AccountDepositsApplied().AccountDepositsAppliedReport(pStartDate, pEndDate);
    }

    [HttpGet("AccountDepositsReceivedReport")]
    public async Task<ReportModel> AccountDepositsReceivedReport(DateTime pStartDate, DateTime pEndDate)
    {
      return await new TorteBex.Patron_and_Employee_Accounts.AccountDepositsReceived().AccountDepositsReceivedReport(pStartDate, pEndDate);
    }

    [HttpGet("DetailedActiveInvoicesReport")]
    public async Task<ReportModel> DetailedActiveInvoicesReport(DateTime pStartDate, DateTime pEndDate, bool pEffective, bool pCreated)
    {
      return await new TorteBex.Patron_and_Employee_Accounts.DetailedActiveInvoices().DetailedActiveInvoicesReport(pStartDate, pEndDate, pEffective, pCreated);
    }

    /// <summary>
    /// Three date-kind flags are forwarded together, with no exclusivity check.
    /// </summary>
    [HttpGet("DetailedCancelledInvoicesReport")]
    public async Task<ReportModel> DetailedCancelledInvoicesReport(DateTime pStartDate, DateTime pEndDate, bool pEffective, bool pCreated, bool pCancelled)
    {
      return await new TorteBex.Patron_and_Employee_Accounts.DetailedCancelledInvoices().DetailedCancelledInvoicesReport(pStartDate, pEndDate, pEffective, pCreated, pCancelled);
    }

    [HttpGet("PaymentsReceivedReport")]
    public async Task<ReportModel> PaymentsReceivedReport(DateTime pStartDate, DateTime pEndDate)
    {
      return await new TorteBex.Patron_and_Employee_Accounts.PaymentsReceived().PaymentsReceivedReport(pStartDate, pEndDate);
    }

    [HttpGet("UninvoicedTransactionsAccountsReport")]
    public async Task<ReportModel> UninvoicedTransactionsAccountsReport(DateTime pStartDate, DateTime pEndDate, bool pCharges, bool pExpenses, bool pPayments)
    {
      return await new TorteBex.Patron_and_Employee_Accounts.UninvoicedTransactionsAccounts().UninvoicedTransactionsAccountsReport(pStartDate, pEndDate, pCharges, pExpenses, pPayments);
    }

    [HttpGet("ActiveReservationsReport")]
    public async Task<ReportModel> ActiveReservationsReport(DateTime pStartDate, DateTime pEndDate)
    {
      return await new TorteBex.Reservations.ActiveReservations().ActiveReservationsReport(pStartDate, pEndDate);
    }

    /// <summary>
    /// pReservationStatus is an int that is forwarded as is. It arrives as 0 when omitted.
    /// </summary>
    [HttpGet("AllOutstandingBalancesReport")]
    public async Task<ReportModel> AllOutstandingBalancesReport(int pReservationStatus)
    {
      return await new TorteBex.Reservations.AllOutstandingBalances().AllOutstandingBalancesReport(pReservationStatus);
    }

    /// <summary>
    /// The last two parameters are named mPayments and mExtras. Because binding is by parameter
    /// name, the query must use those keys, not pPayments or pExtras.
    /// </summary>
    [HttpGet("CRSTransactionsReport")]
    public async Task<ReportModel> CRSTransactionsReport(DateTime pStartDate, DateTime pEndDate, Boolean mPayments, Boolean mExtras)
    {
      return await new TorteBex.Reservations.CRSTransactions().CRSTransactionsReport(pStartDate, pEndDate, mPayments, mExtras);
    }

    [HttpGet("CancelledPercentageReservationsReport")]
    public async Task<ReportModel> CancelledPercentageReservationsReport(DateTime pStartDate, DateTime pEndDate)
    {
      return await new TorteBex.Reservations.CancelledPercentageReservations().CancelledPercentageReservationsReport(pStartDate, pEndDate);
    }

    /// <summary>
    /// pByArrival and pByCancelled are both forwarded. The action does not choose between them.
    /// </summary>
    [HttpGet("DetailedCancelledReservationsReport")]
    public async Task<ReportModel> DetailedCancelledReservationsReport(DateTime pStartDate, DateTime pEndDate, bool pByArrival, bool pByCancelled)
    {
      return await new TorteBex.Reservations.DetailedCancelledReservations().DetailedCancelledReservationsReport(pStartDate, pEndDate, pByArrival, pByCancelled);
    }

    [HttpGet("GroupForecastReport")]
    public async Task<ReportModel> GroupForecastReport(DateTime pStartDate, DateTime pEndDate)
    {
      return await new TorteBex.Reservations.GroupForecast().GroupForecastReport(pStartDate, pEndDate);
    }

    [HttpGet("HospitalityReport")]
    public async Task<ReportModel> HospitalityReport(DateTime pStartDate, DateTime pEndDate)
    {
      return await new TorteBex.Reservations.Hospitality().HospitalityReport(pStartDate, pEndDate);
    }

    /// <summary>
    /// Takes no parameters and builds the report from current data on every call.
    /// </summary>
    [HttpGet("InHouseGuestBalanceReport")]
    public async Task<ReportModel> InHouseGuestBalanceReport()
    {
      return await new TorteBex.Reservations.InHouseGuestBalance().InHouseGuestBalanceReport();
    }

    [HttpGet("NewlyCreatedReport")]
    public async Task<ReportModel> NewlyCreatedReport(DateTime pStartDate, DateTime pEndDate)
    {
      return await new TorteBex.Reservations.NewlyCreated().NewlyCreatedReport(pStartDate, pEndDate);
    }

    [HttpGet("NoShowsReport")]
    public async Task<ReportModel> NoShowsReport(DateTime pStartDate, DateTime pEndDate)
    {
      return await new TorteBex.Reservations.NoShows().NoShowsReport(pStartDate, pEndDate);
    }

    /// <summary>
    /// pPrintHeader defaults to false here. OutstandingBalancesGetBytes reuses the same method with
    /// the flag forced to true.
    /// </summary>
    [HttpGet("OutstandingBalancesReport")]
    public async Task<ReportModel> OutstandingBalancesReport(DateTime pStartDate, DateTime pEndDate, int pReservationStatus, bool pPrintHeader = false)
    {
      return await new TorteBex.Reservations.OutstandingBalances().OutstandingBalancesReport(pStartDate, pEndDate, pReservationStatus, pPrintHeader);
    }

    [HttpGet("ResText1PaxListReport")]
    public async Task<ReportModel> ResText1PaxListReport(DateTime pStartDate, DateTime pEndDate)
    {
      return await new TorteBex.Reservations.ResText1PaxList().ResText1PaxListReport(pStartDate, pEndDate);
    }

    /// <summary>
    /// The inclusion flag is named mInclConfRes, so the query key must be spelled that way to bind.
    /// </summary>
    [HttpGet("ReservationByPayPercentageReport")]
    public async Task<ReportModel> ReservationByPayPercentageReport(DateTime pStartDate, DateTime pEndDate, bool mInclConfRes)
    {
      return await new TorteBex.Reservations.ReservationByPayPercentage().ReservationByPayPercentageReport(pStartDate, pEndDate, mInclConfRes);
    }

    [HttpGet("ReservationContactReport")]
    public async Task<ReportModel> ReservationContactReport(DateTime pStartDate, DateTime pEndDate)
    {
      return await new TorteBex.Reservations.ReservationContact().ReservationContactReport(pStartDate, pEndDate);
    }

    [HttpGet("ReservationMonthlyReport")]
    public async Task<ReportModel> ReservationMonthlyReport(DateTime pStartDate)
    {
      return await new TorteBex.Reservations.ReservationMonthly().ReservationMonthlyReport(pStartDate);
    }

    /// <summary>
    /// Both bool options go through with the start date. When omitted, each arrives as false.
    /// </summary>
    [HttpGet("ReservationWeeklyReport")]
    public async Task<ReportModel> ReservationWeeklyReport(DateTime pStartDate, bool pInclRemarks, bool pGroupNameAndPax)
    {
      return await new TorteBex.Reservations.ReservationWeekly().ReservationWeeklyReport(pStartDate, pInclRemarks, pGroupNameAndPax);
    }

    /// <summary>
    /// pMonthID and pYear are plain ints with no range check here. For example, a month value of 13
    /// is passed through unchanged.
    /// </summary>
    [HttpGet("ThreeMonthForecastReport")]
    public async Task<ReportModel> ThreeMonthForecastReport(int pMonthID, bool pPackage, int pYear)
    {
      return await new TorteBex.Reservations.ThreeMonthForecast().ThreeMonthForecastReport(pMonthID, pPackage, pYear);
    }

    /// <summary>
    /// pResID and pTableName are strings and arrive as null when omitted. The five other values are
    /// forwarded in declared order.
    /// </summary>
    [HttpGet("EmployeeActivityLogReport")]
    public async Task<ReportModel> EmployeeActivityLogReport(DateTime pStartDate, DateTime pEndDate, string pResID, int pSelectedCategory, bool pSearchDates, int pUserID, string pTableName)
    {
      return await new TorteBex.SystemReports.EmployeeActivityLog().EmployeeActivityLogReport(pStartDate, pEndDate, pResID, pSelectedCategory, pSearchDates, pUserID, pTableName);
    }

    /// <summary>
    /// The report method runs first with the print header forced on, and its returned ReportModel
    /// is discarded. GetBytes then reads the output this same instance holds, so the two calls must
    /// stay in this order on one object.
    /// </summary>
    [HttpGet("OutstandingBalancesGetBytes")]
    public async Task<byte[]> OutstandingBalancesGetBytes(DateTime pStartDate, DateTime pEndDate, int pReservationStatus)
    {
      var report = new TorteBex.Reservations.OutstandingBalances();
      await report.OutstandingBalancesReport(pStartDate, pEndDate, pReservationStatus, true);
      return report.GetBytes();
    }

    /// <summary>
    /// Callers cannot turn the header off here, because true is always passed. Otherwise this
    /// mirrors PricelistReport, awaiting the build and then reading bytes from the same instance.
    /// </summary>
    [HttpGet("PricelistGetBytes")]
    public async Task<byte[]> PricelistGetBytes(int pRateID, bool pStockOnHandOnly, int pActiveUserID, bool pRecalculate = false)
    {
      var report = new TorteBex.POS_And_Stock.Pricelist();
      await report.PricelistReport(pRateID, pStockOnHandOnly, pActiveUserID, true, pRecalculate);
      return report.GetBytes();
    }

    /// <summary>
    /// Like the two actions above, this builds with the header on and then reads bytes from the
    /// instance that built it.
    /// </summary>
    [HttpGet("RecipeProductsGetBytes")]
    public async Task<byte[]> RecipeProductsGetBytes(bool pRecalculate, int pActiveUserID)
    {
      var report = new TorteBex.POS_And_Stock.RecipeProducts();
      await report.RecipeProductsReport(pRecalculate, pActiveUserID, true);
      return report.GetBytes();
    }

    /// <summary>
    /// Calls a static method, so no instance is created. When the query omits the type, -1 is
    /// forwarded.
    /// </summary>
    [HttpGet("GetAutomatedReports")]
    public async Task<List<AutomatedReportsModel>> GetAutomatedReports(int pAutoReportType = -1)
    {
      return await TorteBex.AutomatedReports.GetAutomatedReports(pAutoReportType);
    }

    /// <summary>
    /// The bool produced by the static delete call is returned as the response body. The user id is
    /// forwarded with the report id.
    /// </summary>
    [HttpGet("DeleteAutomatedReport")]
    public async Task<bool> DeleteAutomatedReport(int pAutoReportID, int pUserID)
    {
      return await TorteBex.AutomatedReports.DeleteAutomatedReport(pAutoReportID, pUserID);
    }

    /// <summary>
    /// Returns a Task with no result. The request completes only after the time-based run has
    /// finished, and no value is written back.
    /// </summary>
    [HttpGet("DoTimeBasedAutomatedReports")]
    public async Task DoTimeBasedAutomatedReports()
    {
      await TorteBex.AutomatedReports.DoTimeBasedAutomatedReports();
    }

    #endregion Reports
  }
}
