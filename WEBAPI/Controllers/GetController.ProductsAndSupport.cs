using Infrastructure.Common.Enums;
using Infrastructure.Common.Models;
using Infrastructure.Common.Structs;
using TorteBex;
using BelraBex;
using Microsoft.AspNetCore.Mvc;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Data;
using DatabaseHandlers;
using DatabaseHandlers.DatabaseInterface;

namespace WEBAPI.Controllers
{
    #region << GetController >>
    /// <summary>
    /// Get Controller Class
    /// This class returns values from the server
    /// </summary>
    #endregion
    public partial class GetController : Controller
    {
        #region << RemoveSmallerUnitFromProduct >>
        /// <summary>
        /// Remove Smaller Unit From a Product
        /// </summary>
        /// <param name="pIsActive">Is Product Active</param>
        /// <param name="pSmallUnitProductID">Smaller Units</param>
        /// <returns>Boolean</returns>
        [HttpGet("RemoveSmallerUnitFromProduct")]
        #endregion
        public async Task<bool> RemoveSmallerUnitFromProduct(bool pIsActive, int pSmallUnitProductID)
        {
            var Response = await SdhProduct.RemoveSmallerUnitFromProduct(pIsActive, pSmallUnitProductID);

            return Response;
        }

        #region << GetNextScaleProdID >>
        /// <summary>
        /// Get Next Scale Product ID
        /// </summary>
        /// <returns>String</returns>
        [HttpGet("GetNextScaleProdID")]
        #endregion
        public async Task<string> GetNextScaleProdID()
        {
            var Response = await SdhProduct.GetNextScaleProdID();

            return Response;
        }

        #region << GetSmallerUnitPrice >>
        /// <summary>
        /// Get Smaller Unit Price
        /// </summary>
        /// <param name="pProductID">Product ID</param>
        /// <returns>Decimal</returns>
        [HttpGet("GetSmallerUnitPrice")]
        #endregion
        public async Task<decimal> GetSmallerUnitPrice(int pProductID)
        {
            var Response = await SdhProduct.GetSmallerUnitPrice(pProductID);

            return Response;
        }

        #region << GetProductTaxPerc >>
        /// <summary>
        /// Get Product Tax Perc
        /// </summary>
        /// <param name="pProductTypeID">Product Type ID</param>
        /// <returns>String</returns>
        [HttpGet("GetProductTaxPerc")]
        #endregion
        public async Task<string> GetProductTaxPerc(int pProductTypeID)
        {
            var Response = await SdhProduct.GetProductTaxPerc(pProductTypeID);

            return Response;
        }

        #region << GetProductHighestTaxPerc >>
        /// <summary>
        /// Get Product Highest Tax Perc
        /// </summary>
        /// <param name="pProductID">Product ID</param>
        /// <returns>String</returns>
        [HttpGet("GetProductHighestTaxPerc")]
        #endregion
        public async Task<string> GetProductHighestTaxPerc(int pProductID)
        {
            var Response = await SdhProduct.GetProductHighestTaxPerc(pProductID);

            return Response;
        }

        #region << IsStockPerformedOnProduct >>
        /// <summary>
        /// Is Stock Performed On Product
        /// </summary>
        /// <param name="pProductID">Product ID</param>
        /// <returns>Stock Performed</returns>
        [HttpGet("IsStockPerformedOnProduct")]
        #endregion
        public async Task<bool> IsStockPerformedOnProduct(int pProductID)
        {
            var Response = await SdhProduct.IsStockPerformedOnProduct(pProductID);

            return Response;
        }

        #region << IsProductLinkedToRate >>
        /// <summary>
        /// Is Product Linked To Rate
        /// </summary>
        /// <param name="pProductID">Product ID</param>
        /// <returns>Linked To Rate</returns>
        [HttpGet("IsProductLinkedToRate")]
        #endregion
        public async Task<bool> IsProductLinkedToRate(int pProductID)
        {
            var Response = await SdhProduct.IsProductLinkedToRate(pProductID);

            return Response;
        }

        #region << DoProductRates >>
        /// <summary>
        /// Do Product Rates
        /// </summary>
        /// <param name="pProductID">Product ID</param>
        /// <param name="pPrice">Price</param>
        /// <returns>Product Rates</returns>
        [HttpGet("DoProductRates")]
        #endregion
        public async Task<bool> DoProductRates(int pProductID, decimal pPrice)
        {
            var Response = await SdhProduct.DoProductRates(pProductID, pPrice);

            return Response;
        }

        #region << loadMeasurements >>
        /// <summary>
        /// Load Measurements
        /// </summary>
        /// <param name="pMeasurementType">Measurement Type</param>
        /// <param name="pIsBulk">Is Bulk</param>
        /// <returns>Measurements</returns>
        [HttpGet("loadMeasurements")]
        #endregion
        public List<Measurements> loadMeasurements(MeasurementTypes pMeasurementType, bool pIsBulk)
        {
            return SdhProductType.LoadMeasurements(pMeasurementType, pIsBulk);
        }

        #region << GetRecipeProducts >>
        /// <summary>
        /// Get Recipe Products
        /// </summary>
        /// <param name="pRecipeID">Recipe</param>
        /// <param name="pForDate">For Date</param>
        /// <returns>Recipe Products</returns>
        [HttpGet("GetRecipeProducts")]
        #endregion
        public async Task<List<int>> GetRecipeProducts(int pRecipeID, DateTime pForDate)
        {
            var Response = await Recipes.GetRecipeProductIDs(pRecipeID, pForDate);

            return Response;
        }

        #region << GetAllMainAndSubCategories >>
        /// <summary>
        /// Get All Main And Sub-Categories
        /// </summary>
        /// <param name="pProductTypeID">Product Type ID</param>
        /// <param name="pCategoryID2">Category ID 2</param>
        /// <param name="pCategoryID3">Category ID 3</param>
        /// <param name="pCategoryID4">Category ID 4</param>
        /// <param name="pCategoryID5">Category ID 5</param>
        /// <returns>Main And Sub Categories</returns>
        [HttpGet("GetAllMainAndSubCategories")]
        #endregion
        public ProductCategories GetAllMainAndSubCategories(int pProductTypeID, int pCategoryID2, int pCategoryID3, int pCategoryID4, int pCategoryID5)
        {
            return SdhProductType.GetAllMainAndSubCategories(pProductTypeID, pCategoryID2, pCategoryID3, pCategoryID4, pCategoryID5);
        }

        #region << GetProductPriceWeb >>
        /// <summary>
        /// Get Product Price Web
        /// </summary>
        /// <param name="pRateNameID">Rate Name ID</param>
        /// <param name="pProductID">Product ID</param>
        /// <returns>Product Price</returns>
        [HttpGet("GetProductPriceWeb")]
        #endregion
        public async Task<decimal> GetProductPriceWeb(int pRateNameID, int pProductID)
        {
            var Response = await SdhProduct.GetProductPrice(pProductID, pRateNameID);

            return Response;
        }

        #region << GetProductBalanceInAllStorageAreas >>
        /// <summary>
        /// Get Product Balance In All Storage Areas
        /// </summary>
        /// <param name="pProductID">Product ID</param>
        /// <returns>Product Balance</returns>
        [HttpGet("GetProductBalanceInAllStorageAreas")]
        #endregion
        public async Task<decimal> GetProductBalanceInAllStorageAreas(int pProductID)
        {
            var Response = await SdhProduct.GetCurrentBalanceInAllStorageAreas(pProductID);

            return Response;
        }

        #region << GetProductLastPrice >>
        /// <summary>
        /// Get Product Last Price
        /// </summary>
        /// <param name="pProductID">Product ID</param>
        /// <returns>Product Last Price</returns>
        [HttpGet("GetProductLastPrice")]
        #endregion
        public async Task<decimal> GetProductLastPrice(int pProductID)
        {
            var Response = await SdhProduct.GetProductLastPrice(pProductID);

            return Response;
        }

        #region << LoadDeletedProductsListStruct >>
        /// <summary>
        /// Load Deleted Products List Struct
        /// </summary>
        /// <param name="pMainCategory">Main Category</param>
        /// <param name="pProduct">Product</param>
        /// <param name="pCategory">Category</param>
        /// <param name="pSubCategory">Sub-Category</param>
        /// <param name="pIsSmallerUnits">Smaller Units</param>
        /// <param name="pCategoryID">Category ID</param>
        /// <returns>Deleted Products List</returns>
        [HttpGet("LoadDeletedProductsListStruct")]
        #endregion
        public List<DeletedProductsList> LoadDeletedProductsListStruct(bool pMainCategory, bool pProduct, bool pCategory, bool pSubCategory, bool pIsSmallerUnits, int pCategoryID)
        {
            return SdhProduct.LoadDeletedProductsListStruct(pMainCategory, pProduct, pCategory, pSubCategory, pIsSmallerUnits, pCategoryID);
        }

        #region << LoadProductsListStruct >>
        /// <summary>
        /// Load Products List Struct
        /// </summary>
        /// <param name="pCategoryID">Category ID</param>
        /// <param name="pSubCategoryID">Sub-Category</param>
        /// <param name="pShowSmallerUnits">Smaller Units</param>
        /// <param name="pSearchStr">Search String</param>
        /// <param name="pIsMainCategory">Main Category</param>
        /// <returns>Products List</returns>
        [HttpGet("LoadProductsListStruct")]
        #endregion
        public async Task<List<ProductsList>> LoadProductsListStruct(int pCategoryID, int pSubCategoryID, bool pShowSmallerUnits, string pSearchStr, bool pIsMainCategory)
        {
            var Response = await SdhProduct.LoadProductsListStruct(pCategoryID, pSubCategoryID, pShowSmallerUnits, pSearchStr, pIsMainCategory);

            return Response;
        }

        #region << CanExport >>
        /// <summary>
        /// Can Export
        /// </summary>
        /// <param name="pReportAccountingType">Report Accounting Type</param>
        /// <param name="pExportID">Export ID</param>
        /// <param name="pExportDate">Export Date</param>
        /// <returns>Response</returns>
        [HttpGet("CanExport")]
        #endregion
        public ResponseStruct CanExport(ReportAccountingType pReportAccountingType, int pExportID, DateTime pExportDate)
        {
            ResponseStruct Resp = new()
            {
                Result = false,
                MessageText = ""
            };

            Resp.Result = SdlMonthEnds.CanExport(pReportAccountingType, pExportID, out string Message);
            Resp.MessageText = Message;

            return Resp;
        }

        #region << loadAccountsExported >>
        /// <summary>
        /// Load Accounts Exported
        /// </summary>
        /// <param name="pFrom">From</param>
        /// <returns>Accounts Exported</returns>
        [HttpGet("loadAccountsExported")]
        #endregion
        public async Task<List<AccountingExportData>> loadAccountsExported(int pFrom)
        {
            var Response = await SdlAccountingExports.loadAccountsExported(pFrom);

            return Response;
        }

        #region << ValidateGLCodes >>
        /// <summary>
        /// Validate GL Codes
        /// </summary>
        /// <param name="pExportID">Export ID</param>
        /// <param name="pAccountingType">Accounting Type</param>
        /// <returns>Response</returns>
        [HttpGet("ValidateGLCodes")]
        #endregion
        public ResponseStruct ValidateGLCodes(int pExportID, int pAccountingType)
        {
            ResponseStruct Resp = new()
            {
                Result = false,
                MessageText = ""
            };

            Resp.Result = SdlAccountingExports.ValidateGLCodes(out string Message, pExportID, pAccountingType);
            Resp.MessageText = Message;

            return Resp;
        }

        #region << CheckDuplicateTypes >>
        /// <summary>
        /// Check Duplicate Types
        /// </summary>
        /// <returns>Duplicate Types</returns>
        [HttpGet("CheckDuplicateTypes")]
        #endregion
        public ResponseStruct CheckDuplicateTypes()
        {
            ResponseStruct Resp = new()
            {
                Result = false,
                MessageText = ""
            };

            Resp.Result = SdlAccountingExports.CheckDuplicateTypes(out string Message);
            Resp.MessageText = Message;

            return Resp;
        }

        #region << SkipAccountingExport >>
        /// <summary>
        /// Skip Accounting Export
        /// </summary>
        /// <returns>Accounting Export</returns>
        [HttpGet("SkipAccountingExport")]
        #endregion
        public async Task<bool> SkipAccountingExport()
        {
            var Response = await SdlAccountingExports.SkipAccountingExport();

            return Response;
        }

        #region << GetAccountingExportData >>
        /// <summary>
        /// Get Accounting Export Data
        /// </summary>
        /// <param name="pReconID">Recon ID</param>
        /// <param name="pBalances">Balances</param>
        /// <param name="pDateExported">Date Exported</param>
        /// <returns>Exported Data</returns>
        [HttpGet("GetAccountingExportData")]
        #endregion
        public AccountingExportStruct GetAccountingExportData(int pReconID, AccountingExportBalances pBalances, DateTime pDateExported)
        {
            return SdlAccountingExports.GetAccountingExportData(pReconID, pBalances, pDateExported);
        }

        #region << GetTaxMappings >>
        /// <summary>
        /// Get Tax Mappings
        /// </summary>
        /// <returns>Tax Mappings</returns>
        [HttpGet("GetTaxMappings")]
        #endregion
        public async Task<List<TaxMapping>> GetTaxMappings()
        {
            var Response = await SdlAccountingExports.GetTaxMappings();

            return Response;
        }

        #region << GetTaxes >>
        /// <summary>
        /// Get Taxes
        /// </summary>
        /// <returns>Taxes</returns>
        [HttpGet("GetTaxes")]
        #endregion
        public List<TaxMapping> GetTaxes()
        {
            string ErrorMessage = string.Empty;
            return SdlAccountingExports.GetTaxes(ref ErrorMessage);
        }

        #region << NoshowReservationsExists >>
        /// <summary>
        /// No-Show Reservations Exists
        /// </summary>
        /// <param name="pExportDate">Export Date</param>
        /// <returns>No-Show Reservations</returns>
        [HttpGet("NoshowReservationsExists")]
        #endregion
        public async Task<bool> NoshowReservationsExists(DateTime pExportDate)
        {
            var Response = await SdlAccountingExports.NoshowReservationsExists(pExportDate);

            return Response;
        }

        #region << CheckZeroIDsOnProducts >>
        /// <summary>
        /// Check Zero IDs On Products
        /// </summary>
        /// <returns>Zero IDs on Products</returns>
        [HttpGet("CheckZeroIDsOnProducts")]
        #endregion
        public async Task<bool> CheckZeroIDsOnProducts()
        {
            var Response = await SdlAccountingExports.CheckZeroIDsOnProducts();

            return Response;
        }

        #region << CheckedInReservationsExists >>
        /// <summary>
        /// Checked-In Reservations Exists
        /// </summary>
        /// <param name="pExportDate">Export Date</param>
        /// <returns>Checked-In Reservations</returns>
        [HttpGet("CheckedInReservationsExists")]
        #endregion
        public async Task<bool> CheckedInReservationsExists(DateTime pExportDate)
        {
            var Response = await SdlAccountingExports.CheckedInReservationsExists(pExportDate);

            return Response;
        }

        #region << CheckPastelIDsOnProducts >>
        /// <summary>
        /// Check Pastel IDs On Products
        /// </summary>
        /// <returns>Pastel IDs on Products</returns>
        [HttpGet("CheckPastelIDsOnProducts")]
        #endregion
        public async Task<bool> CheckPastelIDsOnProducts()
        {
            var Response = await SdlAccountingExports.CheckPastelIDsOnProducts();

            return Response;
        }

        #region << ValidateAccountData >>
        /// <summary>
        /// Validate Account Data
        /// </summary>
        /// <returns>Account Data</returns>
        [HttpGet("ValidateAccountData")]
        #endregion
        public ResponseStruct ValidateAccountData()
        {
            ResponseStruct Resp = new()
            {
                Result = false,
                MessageText = ""
            };

            Resp.Result = SdlAccountingExports.ValidateAccountData(out string Message);
            Resp.MessageText = Message;

            return Resp;
        }

        #region << ValidateTaxMapping >>
        /// <summary>
        /// Validate Tax Mapping
        /// </summary>
        /// <param name="pExportID">Export ID</param>
        /// <param name="pAccountingSystem">Accounting System</param>
        /// <param name="pReportAccountingType">Report Accounting Type</param>
        /// <returns>Response</returns>
        [HttpGet("ValidateTaxMapping")]
        #endregion
        public ResponseStruct ValidateTaxMapping(int pExportID, int pAccountingSystem, int pReportAccountingType)
        {
            ResponseStruct Resp = new()
            {
                Result = false,
                MessageText = ""
            };

            Resp.Result = SdlAccountingExports.ValidateTaxMapping(out string Message, pExportID, pAccountingSystem, pReportAccountingType);
            Resp.MessageText = Message;

            return Resp;
        }

        #region << AccValidateRevCentreMapping >>
        /// <summary>
        /// Validate Rev Centre Mapping
        /// </summary>
        /// <param name="pExportID">Export ID</param>
        /// <param name="pAccountingSystem">Accounting System</param>
        /// <param name="pReportAccountingType">Report Accounting Type</param>
        /// <returns>Response</returns>
        [HttpGet("AccValidateRevCentreMapping")]
        #endregion
        public ResponseStruct AccValidateRevCentreMapping(int pExportID, int pAccountingSystem, int pReportAccountingType)
        {
            ResponseStruct Resp = new()
            {
                Result = false,
                MessageText = ""
            };

            Resp.Result = SdlAccountingExports.ValidateRevCentreMapping(out string Message, pExportID, pAccountingSystem, pReportAccountingType);
            Resp.MessageText = Message;

            return Resp;
        }

        #region << ValidateRevCentreMapping >>
        /// <summary>
        /// Validate Rev Centre Mapping
        /// </summary>
        /// <returns>Rev Centre Mapping</returns>
        [HttpGet("ValidateRevCentreMapping")]
        #endregion
        public async Task<bool> ValidateRevCentreMapping()
        {
            var Response = await SdlGLCode.ValidateRevCentreMapping();

            return Response;
        }

        #region << CreateAccountingExport >>
        /// <summary>
        /// Create Accounting Export
        /// </summary>
        /// <param name="pCreateDate">Create Date</param>
        /// <param name="pActiveUserID">Active User ID</param>
        /// <returns>Accounting Export</returns>
        [HttpGet("CreateAccountingExport")]
        #endregion
        public async Task<bool> CreateAccountingExport(DateTime pCreateDate, int pActiveUserID)
        {
            var Result = await SdlAccountingExports.Create(pCreateDate, pActiveUserID);

            if (Result)
            {
                var last = await SdlAccountingExports.GetLastAccountingID();
                await AutomatedReports.DoAutomatedReports(last, AutoReportType.AccountingExport);
            }

            return Result;
        }

        #region << GetInValidPastelAccounts >>
        /// <summary>
        /// Get InValid PastelAccounts
        /// </summary>
        /// <param name="pReconID">Reconn ID</param>
        /// <param name="pIsDayEnd">Is Day-End</param>
        /// <returns>InValid Pastel Accounts</returns>
        [HttpGet("GetInValidPastelAccounts")]
        #endregion
        public async Task<List<string>> GetInValidPastelAccounts(int pReconID, bool pIsDayEnd)
        {
            var Response = await SdlAccount.GetInValidPastelAccounts(pReconID, pIsDayEnd);

            return Response;
        }

        #region << InvoiceAllHistoryCancellationFees >>
        /// <summary>
        /// Invoice All History Cancellation Fees
        /// </summary>
        /// <param name="pInvDate">Inv Date</param>
        /// <param name="pActiveUserID">Active User ID</param>
        /// <returns>History Cancellation Fees</returns>
        [HttpGet("InvoiceAllHistoryCancellationFees")]
        #endregion
        public async Task<bool> InvoiceAllHistoryCancellationFees(DateTime pInvDate, int pActiveUserID)
        {
            var Response = await SdhReservation.InvoiceAllHistoryCancellationFees(pInvDate, pActiveUserID);

            return Response;
        }

        #region << InvoiceAllHistoryTransactions >>
        /// <summary>
        /// Invoice All History Transactions
        /// </summary>
        /// <param name="pInvDate">Inv Date</param>
        /// <param name="pActiveUserID">Active User ID</param>
        /// <returns>Response</returns>
        [HttpGet("InvoiceAllHistoryTransactions")]
        #endregion
        public async Task<ResponseStruct> InvoiceAllHistoryTransactions(DateTime pInvDate, int pActiveUserID)
        {
            var Response = await SdhReservation.InvoiceAllHistoryTransactions(pInvDate, pActiveUserID);

            return Response;
        }

        #region << VerifyCommisions >>
        /// <summary>
        /// Verify Commisions
        /// </summary>
        /// <param name="pStartDate">Start Date</param>
        /// <param name="pEndDate">End Date</param>
        /// <param name="pActiveUser">Active User</param>
        /// <returns>Commisions</returns>
        [HttpGet("VerifyCommisions")]
        #endregion
        public async Task<bool> VerifyCommisions(DateTime pStartDate, DateTime pEndDate, int pActiveUser)
        {
            var Response = await LordaliaSupport.VerifyCommisions(pStartDate, pEndDate, pActiveUser);

            return Response;
        }

        #region << ClearHistory >>
        /// <summary>
        /// Clear History
        /// </summary>
        /// <param name="pHistoryDate">History Date</param>
        /// <param name="pActiveUserID">Active User ID</param>
        /// <returns>Cleared History</returns>
        [HttpGet("ClearHistory")]
        #endregion
        public async Task<bool> ClearHistory(DateTime pHistoryDate, int pActiveUserID)
        {
            var Response = await LordaliaSupport.ClearHistory(pHistoryDate, pActiveUserID);

            return Response;
        }

        #region << ClearStockHistory >>
        /// <summary>
        /// Clear Stock History
        /// </summary>
        /// <param name="pHistoryDate">History Date</param>
        /// <param name="pActiveUserID">Active User ID</param>
        /// <returns>Cleared Stock History</returns>
        [HttpGet("ClearStockHistory")]
        #endregion
        public async Task<bool> ClearStockHistory(DateTime pHistoryDate, int pActiveUserID)
        {
            var Response = await LordaliaSupport.ClearStockHistory(pHistoryDate, pActiveUserID);

            return Response;
        }

        #region << ReverseLastDayEnd >>
        /// <summary>
        /// Reverse Last Day-End
        /// </summary>
        /// <param name="pFromSalesReconID">From SalesReconID</param>
        /// <param name="pActiveUserID">Active User ID</param>
        /// <returns>Reversed Last Day-End</returns>
        [HttpGet("ReverseLastDayEnd")]
        #endregion
        public async Task<int> ReverseLastDayEnd(int pFromSalesReconID, int pActiveUserID)
        {
            var Response = await LordaliaSupport.ReverseLastDayEnd(pFromSalesReconID, pActiveUserID);

            return Response;
        }

        #region << ReverseLastMonthEnd >>
        /// <summary>
        /// Reverse Last Month-End
        /// </summary>
        /// <returns>Reversed Last Month-End</returns>
        [HttpGet("ReverseLastMonthEnd")]
        #endregion
        public async Task<int> ReverseLastMonthEnd()
        {
            var Response = await LordaliaSupport.ReverseLastMonthEnd();

            return Response;
        }

        #region << ReverseLastStockClose >>
        /// <summary>
        /// Reverse Last Stock Close
        /// </summary>
        /// <returns>Reversed Last Stock Close</returns>
        [HttpGet("ReverseLastStockClose")]
        #endregion
        public async Task<int> ReverseLastStockClose()
        {
            var Response = await LordaliaSupport.ReverseLastStockClose();

            return Response;
        }

        #region << ReverseLastGLRecon >>
        /// <summary>
        /// Reverse Last GL Reconn
        /// </summary>
        /// <returns>Reversed Last GL Reconn</returns>
        [HttpGet("ReverseLastGLRecon")]
        #endregion
        public async Task<int> ReverseLastGLRecon()
        {
            var Response = await LordaliaSupport.ReverseLastGLRecon();

            return Response;
        }

        #region << ClearProducts >>
        /// <summary>
        /// Clear Products
        /// </summary>
        /// <returns>Cleared Products</returns>
        [HttpGet("ClearProducts")]
        #endregion
        public async Task<int> ClearProducts()
        {
            using IDatabase DB = DatabaseHandler.GetDatabaseHandler();

            DB.CreateCommand("DeleteProducts");
            DB.SetCommandTimeout(0);
            DB.SetCommandType(CommandType.StoredProcedure);

            int Response = await DB.ExecuteNonQuery();

            return Response;
        }

        #region << CheckRates >>
        /// <summary>
        /// Check Rates
        /// </summary>
        /// <returns>Rates</returns>
        [HttpGet("CheckRates")]
        #endregion
        public async Task<int> CheckRates()
        {
            using IDatabase DB = DatabaseHandler.GetDatabaseHandler();

            DB.CreateCommand("FixRates");
            DB.SetCommandTimeout(0);
            DB.SetCommandType(CommandType.StoredProcedure);

            int Response = await DB.ExecuteNonQuery();

            return Response;
        }

        #region << RecalcAccountingBalances >>
        /// <summary>
        /// Recalc Accounting Balances
        /// </summary>
        /// <returns>Balances</returns>
        [HttpGet("RecalcAccountingBalances")]
        #endregion
        public async Task<bool> RecalcAccountingBalances()
        {
            var Response = await SdlAccountingExports.RecalcBalances();

            return Response;
        }

        #region << LastCloseHasExportDate >>
        /// <summary>
        /// Last Close Has Export Date
        /// </summary>
        /// <returns>Export Date</returns>
        [HttpGet("LastCloseHasExportDate")]
        #endregion
        public async Task<bool> LastCloseHasExportDate()
        {
            var Response = await LordaliaSupport.LastCloseHasExportDate();

            return Response;
        }

        #region << ClearStock >>
        /// <summary>
        /// Clear Stock
        /// </summary>
        /// <returns>Cleared Stock</returns>
        [HttpGet("ClearStock")]
        #endregion
        public async Task<bool> ClearStock()
        {
            var Response = await LordaliaSupport.ClearStock();

            return Response;
        }

        #region << ClearMBO >>
        /// <summary>
        /// Clear MBO
        /// </summary>
        /// <returns>Cleared MBO</returns>
        [HttpGet("ClearMBO")]
        #endregion
        public async Task<bool> ClearMBO()
        {
            await SdlAccountingExports.ClearMBO();

            return true;
        }

        #region << ClearLastAccountingExport >>
        /// <summary>
        /// Clear Last Accounting Export
        /// </summary>
        /// <returns>Cleared Export ID, -1 when there is none</returns>
        [HttpGet("ClearLastAccountingExport")]
        #endregion
        public async Task<int> ClearLastAccountingExport()
        {
            var Response = await SdlAccountingExports.ClearLastExport();

            return Response;
        }

        #region << CreateRefund >>
        /// <summary>
        /// Create Refund
        /// </summary>
        /// <param name="pResID">Reservation ID</param>
        /// <param name="pAccountID">Account ID</param>
        /// <param name="pContactID">Contact ID</param>
        /// <param name="pAmount">Amount</param>
        /// <param name="pRefundTypeID">Refund Type ID</param>
        /// <param name="pActiveUserID">Active User ID</param>
        /// <param name="pTerminalID">Terminal ID</param>
        /// <param name="pConfID">Conference ID</param>
        /// <param name="pOriginalTranID">Original Transaction ID</param>
        /// <returns>Refund</returns>
        [HttpGet("CreateRefund")]
        #endregion
        public async Task<bool> CreateRefund(int pResID, int pAccountID, int pContactID, decimal pAmount, int pRefundTypeID, int pActiveUserID, string pTerminalID, int pConfID, int pOriginalTranID)
        {
            var Response = await SdhTransaction.CreateRefund(pResID, pAccountID, pAmount, pRefundTypeID, pActiveUserID, pTerminalID, pConfID, pOriginalTranID);

            return Response;
        }

        #region << CreateCancellationFee >>
        /// <summary>
        /// Create Cancellation Fee
        /// </summary>
        /// <param name="pResID">Reservation ID</param>
        /// <param name="pAccountID">Account ID</param>
        /// <param name="pAmount">Amount</param>
        /// <param name="pActiveUserID">Active User ID</param>
        /// <param name="pTerminalID">Terminal ID</param>
        /// <param name="pConfID">Conference ID</param>
        /// <param name="pCancellationTransID">Cancellationt Transaction ID</param>
        /// <returns>Transaction</returns>
        [HttpGet("CreateCancellationFee")]
        #endregion
        public async Task<bool> CreateCancellationFee(int pResID, int pAccountID, decimal pAmount, int pActiveUserID, string pTerminalID, int pConfID, int pCancellationTransID)
        {
            await SdhTransaction.CreateCancellationFee(pResID, pAccountID, pAmount, pActiveUserID, pTerminalID, pConfID, pCancellationTransID);

            return true;
        }

        #region << GetRefundReservations >>
        /// <summary>
        /// Get Refund Reservations
        /// </summary>
        /// <param name="pShowProcessed">Show Processed</param>
        /// <returns>Refund Reservations</returns>
        [HttpGet("GetRefundReservations")]
        #endregion
        public async Task<List<RefundReservations>> GetRefundReservations(bool pShowProcessed)
        {
            var Response = await SdhReservation.GetRefundReservations(pShowProcessed, false, false, false, -1);

            return Response;
        }

        #region << GetRefundTransactionsByResID >>
        /// <summary>
        /// Get Refund Transactions By Reservation ID
        /// </summary>
        /// <param name="pResID">Reservation ID</param>
        /// <returns>Refund Transactions</returns>
        [HttpGet("GetRefundTransactionsByResID")]
        #endregion
        public async Task<List<RefundTransactions>> GetRefundTransactionsByResID(int pResID)
        {
            var Response = await SdhTransaction.GetRefundTransactions(pResID);

            return Response;
        }

        #region << GetRefundTransactions >>
        /// <summary>
        /// Get Refund Transactions
        /// </summary>
        /// <param name="pIncludeProcessed">Show Processed</param>
        /// <returns>Refund Transactions</returns>
        [HttpGet("GetRefundTransactions")]
        #endregion
        public async Task<List<RefundTransactions>> GetRefundTransactions(bool pIncludeProcessed)
        {
            var Response = await SdhTransaction.GetRefundTransactions(pIncludeProcessed);

            return Response;
        }

        #region << GetRefundedTransactions >>
        /// <summary>
        /// Get Refunded Transactions
        /// </summary>
        /// <param name="pPaymentTranID">Payment Transaction ID</param>
        /// <returns>Refunded Transactions</returns>
        [HttpGet("GetRefundedTransactions")]
        #endregion
        public async Task<List<RefundTransactions>> GetRefundedTransactions(int pPaymentTranID)
        {
            var Response = await SdhTransaction.GetRefundedTransactions(pPaymentTranID);

            return Response;
        }

        #region << IsReservationFullyInvoiced >>
        /// <summary>
        /// Is Reservation Fully Invoiced
        /// </summary>
        /// <param name="pResID">Reservation ID</param>
        /// <returns>Fully Invoiced</returns>
        [HttpGet("IsReservationFullyInvoiced")]
        #endregion
        public async Task<bool> IsReservationFullyInvoiced(int pResID)
        {
            var Response = await SdhInvoice.IsReservationFullyInvoiced(pResID);

            return Response;
        }

        #region << GetRefundReservationBalance >>
        /// <summary>
        /// Get Refund Reservation Balance
        /// </summary>
        /// <param name="pResID">Reservation ID</param>
        /// <returns>Reservation Balance</returns>
        [HttpGet("GetRefundReservationBalance")]
        #endregion
        public async Task<decimal> GetRefundReservationBalance(int pResID)
        {
            var Response = await SdhTransaction.GetRefundReservationBalance(pResID);

            return Response;
        }

        #region << CountTransactionsToFix >>
        /// <summary>
        /// Count Transactions To Fix
        /// </summary>
        /// <returns>Transactions To Fix</returns>
        [HttpGet("CountTransactionsToFix")]
        #endregion
        public async Task<int> CountTransactionsToFix()
        {
            var Response = await SdhTransaction.CountTransactionsToFix();

            return Response;
        }

        #region << FixTransactions >>
        /// <summary>
        /// Fix Transactions
        /// </summary>
        /// <param name="pActiveUserID">Active User ID</param>
        /// <returns>Fixed Transactions</returns>
        [HttpGet("FixTransactions")]
        #endregion
        public async Task<bool> FixTransactions(int pActiveUserID)
        {
            var Response = await SdhTransaction.FixTransactions(pActiveUserID);

            return Response;
        }

        #region << GetBirthdays >>
        /// <summary>
        /// Get Birthdays
        /// </summary>
        /// <param name="pStartDate">Start Date</param>
        /// <param name="pEndDate">End Date</param>
        /// <returns>Birthdays</returns>
        [HttpGet("GetBirthdays")]
        #endregion
        public async Task<List<BirthdaysStruct>> GetBirthdays(DateTime pStartDate, DateTime pEndDate)
        {
            var Response = await SdlBirthdays.GetBirthdays(pStartDate, pEndDate);

            return Response;
        }

        #region << GetAnniversaries >>
        /// <summary>
        /// Get Anniversaries
        /// </summary>
        /// <param name="pStartDate">Start Date</param>
        /// <param name="pEndDate">End Date</param>
        /// <returns>Anniversaries</returns>
        [HttpGet("GetAnniversaries")]
        #endregion
        public async Task<List<AnniversariesStruct>> GetAnniversaries(DateTime pStartDate, DateTime pEndDate)
        {
            var Response = await SdlAnniversaries.GetAnniversaries(pStartDate, pEndDate);

            return Response;
        }

        #region << CheckRefund >>
        /// <summary>
        /// Check Refund
        /// </summary>
        /// <param name="pResID">Reservation ID</param>
        /// <returns>Refund</returns>
        [HttpGet("CheckRefund")]
        #endregion
        public async Task<bool> CheckRefund(int pResID)
        {
            var Response = await SdhReservation.CheckRefund(pResID);

            return Response;
        }

        #region << GetCancelledReservationStruct >>
        /// <summary>
        /// Get Cancelled Reservation Struct
        /// </summary>
        /// <param name="pFutureChecked">Future Checked</param>
        /// <returns>Cancelled Reservations</returns>
        [HttpGet("GetCancelledReservationStruct")]
        #endregion
        public async Task<List<CancelledReservations>> GetCancelledReservationStruct(bool pFutureChecked)
        {
            var Response = await SdhReservation.GetCancelledReservationStruct(pFutureChecked);

            return Response;
        }

        #region << GetCancelledConferenceStruct >>
        /// <summary>
        /// Get Cancelled Conference Struct
        /// </summary>
        /// <param name="pFutureChecked">Future Checked</param>
        /// <returns>Cancelled Conferences</returns>
        [HttpGet("GetCancelledConferenceStruct")]
        #endregion
        public async Task<List<CancelledConference>> GetCancelledConferenceStruct(bool pFutureChecked)
        {
            var Response = await SdhReservation.GetCancelledConferenceStruct(pFutureChecked);

            return Response;
        }

        #region << UpdateRestoredID >>
        /// <summary>
        /// Update Restored ID
        /// </summary>
        /// <param name="pResID">Reservation ID</param>
        /// <param name="pRestoredID">Restoed ID</param>
        /// <returns>Restored ID</returns>
        [HttpGet("UpdateRestoredID")]
        #endregion
        public async Task<bool> UpdateRestoredID(int pResID, int pRestoredID)
        {
            await SdhReservation.UpdateRestoredID(pResID, pRestoredID);

            return true;
        }

        #region << CountReservationsOnAllProducts >>
        /// <summary>
        /// Count Reservations On All Products
        /// </summary>
        /// <param name="pDateArrival">Date Arrival</param>
        /// <param name="pDateDeparture">Date Departure</param>
        /// <param name="pStartTime">Start Time</param>
        /// <param name="pEndTime">End Time</param>
        /// <param name="pIgnoreResID">Ignore Reservation ID</param>
        /// <returns>Reservations</returns>
        [HttpGet("CountReservationsOnAllProducts")]
        #endregion
        public async Task<List<int>> CountReservationsOnAllProducts(DateTime pDateArrival, DateTime pDateDeparture, string pStartTime, string pEndTime, int pIgnoreResID)
        {
            var Response = await SdlVenueInfo.CountReservationsOnAllProducts(pDateArrival, pDateDeparture, pStartTime, pEndTime, pIgnoreResID);

            return Response;
        }

        #region << CountReservationsOnProduct1 >>
        /// <summary>
        /// Count Reservations On Product
        /// </summary>
        /// <param name="pDateArrival">Date Arrival</param>
        /// <param name="pDateDeparture">Date Departure</param>
        /// <param name="pStartTime">Start Time</param>
        /// <param name="pEndTime">End Time</param>
        /// <param name="pProductID">Product ID</param>
        /// <param name="pIgnoreResID">Ignore Reservation ID</param>
        /// <returns>Reservation</returns>
        [HttpGet("CountReservationsOnProduct1")]
        #endregion
        public async Task<int> CountReservationsOnProduct1(DateTime pDateArrival, DateTime pDateDeparture, string pStartTime, string pEndTime, int pProductID, int pIgnoreResID)
        {
            var Response = await SdlVenueInfo.CountReservationsOnProduct(pDateArrival, pDateDeparture, pStartTime, pEndTime, pProductID, pIgnoreResID);

            return Response;
        }

        #region << CheckSupportAgreement >>
        /// <summary>
        /// Check Support Agreement In Venue
        /// </summary>
        /// <returns>Response</returns>
        [HttpGet("CheckSupportAgreement")]
        #endregion
        public ResponseStruct CheckSupportAgreement()
        {
            ResponseStruct Resp = new()
            {
                Result = false,
                MessageText = ""
            };

            // Getting Support Agreement Information From Venue           
            if (SdlVenueInfo.CheckSupportAgreement(SdlCache.ActiveVenue, out string BadDate))
            {
                Resp.Result = true;
                Resp.MessageText = BadDate;
            }
            else
            {
                Resp.Result = false;
                Resp.MessageText = BadDate;
            }

            return Resp;
        }

        #region << LoadNoShowReservations >>
        /// <summary>
        /// Load NoShow Reservations
        /// </summary>
        /// <param name="pByArrivalDate">By Arrival Date</param>
        /// <param name="pByBalance">By Balance</param>
        /// <param name="pArrivalDate">Arrival Date</param>
        /// <returns>NoShow Reservations</returns>
        [HttpGet("LoadNoShowReservations")]
        #endregion
        public async Task<List<NoShowReservations>> LoadNoShowReservations(bool pByArrivalDate, bool pByBalance, DateTime pArrivalDate)
        {
            var Response = await SdhReservation.NoShowsReservations(pByArrivalDate, pByBalance, pArrivalDate);

            return Response.ToList();
        }

        #region << loadReadyForCheckInReservations >>
        /// <summary>
        /// Load Ready For Check-In Reservations
        /// </summary>
        /// <param name="pArrivalDate">Arrival Date</param>
        /// <param name="pCheckAllGuests">Check All Guests</param>
        /// <returns>For Check-In Reservations</returns>
        [HttpGet("loadReadyForCheckInReservations")]
        #endregion
        public async Task<List<ReadyForCheckInReservations>> loadReadyForCheckInReservations(DateTime pArrivalDate, bool pCheckAllGuests)
        {
            var Response = await SdhReservation.loadReadyForCheckInReservations(pArrivalDate, pCheckAllGuests);

            return Response.ToList();
        }

        #region << loadReadyForCheckOutReservations >>
        /// <summary>
        /// Load Ready For Check-Out Reservations
        /// </summary>
        /// <param name="pDepartureDate">Departure Date</param>
        /// <param name="pZeroBalanceIsActive">Zero Balance Is Active</param>
        /// <returns>For Check-Out Reservations</returns>
        [HttpGet("loadReadyForCheckOutReservations")]
        #endregion
        public async Task<List<ReadyForCheckOutReservations>> loadReadyForCheckOutReservations(DateTime pDepartureDate, bool pZeroBalanceIsActive)
        {
            var Response = await SdhReservation.loadReadyForCheckOutReservations(pDepartureDate, pZeroBalanceIsActive);

            return Response.ToList();
        }
        #region << MayDeactivateProductStatus >>
        /// <summary>
        /// May Deactivate Product Status
        /// </summary>
        /// <param name="pProductStatusID">Product Status</param>
        /// <returns>May Deactivate</returns>
        [HttpGet("MayDeactivateProductStatus")]
        #endregion
        public async Task<bool> MayDeactivateProductStatus(int pProductStatusID)
        {
            var Response = await SdhProductStatus.MayDeactivate(pProductStatusID);

            return Response;
        }

        #region << LoadAllContactTypes >>
        /// <summary>
        /// Load All Contact Types
        /// </summary>
        /// <returns>All Contact Types</returns>
        [HttpGet("LoadAllContactTypes")]
        #endregion
        public List<SdlContactTypeModel> LoadAllContactTypes()
        {
            return SdlCache.LuContactTypes;
        }

        #region << LoadRecipeProductsContainingProduct >>
        /// <summary>
        /// Load Recipe Products Containing Product
        /// </summary>
        /// <param name="pProductID">Product ID</param>
        /// <param name="pForDate">For Date</param>
        /// <returns>Recipe Products</returns>
        [HttpGet("LoadRecipeProductsContainingProduct")]
        #endregion
        public async Task<List<SdhProductModel>> LoadRecipeProductsContainingProduct(int pProductID, DateTime pForDate)
        {
            var Response = await Recipes.LoadRecipeProductsContainingProduct(pProductID, pForDate);

            return Response;
        }
    }
}
