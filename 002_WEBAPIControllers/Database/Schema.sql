-- The tables, columns and sequences that the parts' SQL names, in T-SQL. The property server
-- applies this file to an empty database at start (README); the parts' own scripts (DBScripts)
-- change the tables from there. Bit columns default to 0 (IsActive to 1). Every table has a
-- sequence Seq_<table> and its row in SsSequences,
-- which SdlSequence.GetNextValue hands out.

CREATE TABLE [dbo].[AutomatedReportsSent] (
    [AutomatedReportID] int NULL,
    [DateSent] datetime NULL,
    [ReportName] nvarchar(255) NULL,
    [tAutomatedReportID] int NULL,
    [tDateSent] datetime NULL,
    [tReportName] nvarchar(255) NULL
)
GO

CREATE TABLE [dbo].[GarletorAccountTypes] (
    [AccountTypeID] int NULL,
    [Name] nvarchar(255) NULL
)
GO

CREATE TABLE [dbo].[GarletorContactText1s] (
    [ContactText1ID] int NULL,
    [Name] nvarchar(255) NULL
)
GO

CREATE TABLE [dbo].[GarletorContactText2s] (
    [ContactText2ID] int NULL,
    [Name] nvarchar(255) NULL
)
GO

CREATE TABLE [dbo].[GarletorExpenseTypes] (
    [ExpenseTypeID] int NULL,
    [IsActive] bit NULL DEFAULT ((1)),
    [Name] nvarchar(255) NULL,
    [RepByEffDate] datetime NULL
)
GO

CREATE TABLE [dbo].[GarletorGLCodes] (
    [CategoryID] int NULL,
    [ExpenseTypeID] int NULL,
    [GLAccount] int NULL,
    [GLAccountDescription] nvarchar(255) NULL,
    [GLAccountType] int NULL,
    [GLAccountTypeID] int NULL,
    [LevyID] int NULL,
    [PaymentTypeID] int NULL,
    [PosRevenueID] int NULL,
    [ProductID] int NULL,
    [Purchase_CategoryID] int NULL,
    [Purchase_ProductID] int NULL,
    [Purchase_SubCategoryID] int NULL,
    [RefundBankCtrlID] int NULL,
    [SubCategoryID] int NULL
)
GO

CREATE TABLE [dbo].[GarletorGoodsOnHand] (
    [BalanceAvail] money NULL,
    [DateTimeReceived] datetime NULL,
    [ProductID] int NULL,
    [StorageAreaID] int NULL
)
GO

CREATE TABLE [dbo].[GarletorGoodsReceivedDetail] (
    [Discount] money NULL,
    [GoodsID] int NULL,
    [GoodsOnHand] nvarchar(255) NULL,
    [NumUnitsReceived] money NULL,
    [NumUnitsReturned] money NULL,
    [OrderNumber] nvarchar(255) NULL,
    [ProductID] int NULL,
    [TaxPerc] decimal(18, 4) NULL,
    [TotUnitsReceived] decimal(18, 4) NULL,
    [UnitPrice] money NULL
)
GO

CREATE TABLE [dbo].[GarletorGoodsReceivedHeader] (
    [CurrencyNumber] nvarchar(255) NULL,
    [DateCreated] datetime NULL,
    [DateTimeReceived] datetime NULL,
    [DeliveryCost] money NULL,
    [DeliveryCostInclTax] money NULL,
    [DiscountAmount] money NULL,
    [DiscountIncTax] money NULL,
    [ForeignRate] decimal(18, 4) NULL,
    [InvoiceAmount] money NULL,
    [InvoiceNumber] nvarchar(255) NULL,
    [MonthEndID] int NULL,
    [OrderNumber] nvarchar(255) NULL,
    [Pastel_ExportID] int NULL,
    [ReceivingUserID] int NULL,
    [SalesReconID] int NULL,
    [StorageAreaID] int NULL,
    [SupplierID] int NULL
)
GO

CREATE TABLE [dbo].[GarletorGoodsReturnedDetail] (
    [CreditNoteID] int NULL,
    [DateReturned] datetime NULL,
    [MonthEndID] int NULL,
    [NumUnitsReturned] money NULL,
    [OrderNumber] nvarchar(255) NULL,
    [Pastel_ExportID] int NULL,
    [ProductID] int NULL,
    [SalesReconID] int NULL,
    [StorageAreaID] int NULL,
    [TaxPerc] decimal(18, 4) NULL,
    [UnitPrice] money NULL
)
GO

CREATE TABLE [dbo].[GarletorIssuedStock] (
    [CostPrice] money NULL,
    [DateIssued] datetime NULL,
    [Measurement] nvarchar(255) NULL,
    [ProductID] int NULL,
    [ProductName] nvarchar(255) NULL,
    [Quantity] decimal(18, 4) NULL,
    [Reason] nvarchar(255) NULL,
    [ReceivingUserID] int NULL,
    [RecipeID] int NULL,
    [StorageAreaID] int NULL
)
GO

CREATE TABLE [dbo].[GarletorLevies] (
    [IsActive] bit NULL DEFAULT ((1)),
    [LevyID] int NULL,
    [Name] nvarchar(255) NULL
)
GO

CREATE TABLE [dbo].[GarletorMarketCategories] (
    [MarketCategoryID] int NULL,
    [Name] nvarchar(255) NULL
)
GO

CREATE TABLE [dbo].[GarletorMonthlySuspense] (
    [MonthEndID] int NULL
)
GO

CREATE TABLE [dbo].[GarletorPastelMappings] (
    [AccountID] int NULL,
    [CategoryID] int NULL,
    [CloseID] int NULL,
    [ContactID] int NULL,
    [ExpenseTypeID] int NULL,
    [GLAccount] int NULL,
    [GRV_CreditNoteID] int NULL,
    [InternalCode] nvarchar(255) NULL,
    [InternalGUID] uniqueidentifier NULL,
    [InvoiceID] int NULL,
    [IsAllocated] bit NULL DEFAULT ((0)),
    [IsDeposit] bit NULL DEFAULT ((0)),
    [LevyID] int NULL,
    [Link_TransactionID] int NULL,
    [MappingID] int NULL,
    [OrderNumber] nvarchar(255) NULL,
    [Pastel_InternalID] bigint NULL,
    [Pastel_Supplier_InternalID] bigint NULL,
    [PaymentTypeID] int NULL,
    [PosRevenueID] int NULL,
    [Post_InvoiceID] int NULL,
    [ProductID] int NULL,
    [Purchase_CategoryID] int NULL,
    [Purchase_ProductID] int NULL,
    [Purchase_SubCategoryID] int NULL,
    [ReservationID] int NULL,
    [SubCategoryID] int NULL,
    [TaxID] int NULL,
    [TransactionID] int NULL
)
GO

CREATE TABLE [dbo].[GarletorPaymentTypes] (
    [IsActive] bit NULL DEFAULT ((1)),
    [Name] nvarchar(255) NULL,
    [PaymentTypeID] int NULL,
    [ShowRefund] bit NULL DEFAULT ((0))
)
GO

CREATE TABLE [dbo].[GarletorPOSRevenueCentres] (
    [Accomodation] bit NULL DEFAULT ((0)),
    [Conference] bit NULL DEFAULT ((0)),
    [IsActive] bit NULL DEFAULT ((1)),
    [Name] nvarchar(255) NULL,
    [POS] bit NULL DEFAULT ((0)),
    [POSRevenueID] int NULL
)
GO

CREATE TABLE [dbo].[GarletorProducts] (
    [CategoryID2] int NULL,
    [CategoryID3] int NULL,
    [CategoryID4] int NULL,
    [CategoryID5] int NULL,
    [CostPrice] money NULL,
    [Description] nvarchar(max) NULL,
    [ExcludeFromSurveys] bit NULL DEFAULT ((0)),
    [IsActive] bit NULL DEFAULT ((1)),
    [IsBulkProduct] bit NULL DEFAULT ((0)),
    [IsHidden] bit NULL DEFAULT ((0)),
    [IsRecipe] bit NULL DEFAULT ((0)),
    [IsSmallProduct] bit NULL DEFAULT ((0)),
    [IsTaxable] bit NULL DEFAULT ((0)),
    [LocationID] int NULL,
    [MasterProductID] int NULL,
    [Name] nvarchar(255) NULL,
    [Price] money NULL,
    [ProductID] int NULL,
    [ProductTypeID] int NULL,
    [SmallUnitProductID] int NULL,
    [StockItem] bit NULL DEFAULT ((0)),
    [SubCategoryID] int NULL
)
GO

CREATE TABLE [dbo].[GarletorProductTypes] (
    [Description] nvarchar(max) NULL,
    [Is24Hours] bit NULL DEFAULT ((0)),
    [IsMiniBar] bit NULL DEFAULT ((0)),
    [MaxPax] int NULL,
    [Name] nvarchar(255) NULL,
    [ProductTypeID] int NULL,
    [ProductTypeType] int NULL,
    [StorageAreas] nvarchar(255) NULL
)
GO

CREATE TABLE [dbo].[GarletorProvinces] (
    [Name] nvarchar(255) NULL
)
GO

CREATE TABLE [dbo].[GarletorPurchaseOrderDetail] (
    [CancelledEmployeeID] int NULL,
    [DateTimeCancelled] datetime NULL,
    [DateTimeRecieved] datetime NULL,
    [EmployeeID] int NULL,
    [ExcludeVat] bit NULL DEFAULT ((0)),
    [GoodsID] int NULL,
    [IsCancelled] bit NULL DEFAULT ((0)),
    [MeasurementID] int NULL,
    [OrderNumber] nvarchar(255) NULL,
    [PriceIncl] money NULL,
    [ProductID] int NULL,
    [Remarks] nvarchar(max) NULL,
    [UnitsOrdered] decimal(18, 4) NULL,
    [UnitsReceived] decimal(18, 4) NULL
)
GO

CREATE TABLE [dbo].[GarletorPurchaseOrderHeader] (
    [CaptureDateTime] datetime NULL,
    [CompletedIndicator] bit NULL DEFAULT ((0)),
    [DeliveryCost] money NULL,
    [DeliveryCostInclTax] money NULL,
    [DeliveryDateTime] datetime NULL,
    [DiscountAmount] money NULL,
    [DiscountInclTax] money NULL,
    [InternalOrderNumber] nvarchar(255) NULL,
    [OrderNumber] nvarchar(255) NULL,
    [StorageAreaID] int NULL,
    [SupplierContacCellNo] nvarchar(255) NULL,
    [SupplierContacTelNo] nvarchar(255) NULL,
    [SupplierContactID] int NULL,
    [SupplierID] int NULL,
    [TaxPercent] decimal(18, 4) NULL,
    [TotalAmount] money NULL,
    [TotalOrderAmount] money NULL,
    [TotalTax] money NULL,
    [UserID] int NULL,
    [VenueAccountName] nvarchar(255) NULL
)
GO

CREATE TABLE [dbo].[GarletorRateNames] (
    [Name] nvarchar(255) NULL,
    [RateNameID] int NULL
)
GO

CREATE TABLE [dbo].[GarletorRecipeProductsQty] (
    [CostPrice] money NULL
)
GO

CREATE TABLE [dbo].[GarletorReferals] (
    [Name] nvarchar(255) NULL,
    [ReferalID] int NULL
)
GO

CREATE TABLE [dbo].[GarletorReservationReasons] (
    [Description] nvarchar(max) NULL,
    [ReservationReasonID] int NULL
)
GO

CREATE TABLE [dbo].[GarletorReservationStatuses] (
    [Description] nvarchar(max) NULL,
    [ReservationStatusID] int NULL
)
GO

CREATE TABLE [dbo].[GarletorReservationText3s] (
    [Name] nvarchar(255) NULL,
    [ReservationText3ID] int NULL
)
GO

CREATE TABLE [dbo].[GarletorReservationTypes] (
    [Code] nvarchar(255) NULL,
    [Description] nvarchar(max) NULL,
    [IsActive] bit NULL DEFAULT ((1)),
    [IsComplimentary] bit NULL DEFAULT ((0)),
    [ReservationTypeID] int NULL
)
GO

CREATE TABLE [dbo].[GarletorSalesProductTypes] (
    [Name] nvarchar(255) NULL,
    [SalesProductTypeID] int NULL
)
GO

CREATE TABLE [dbo].[GarletorSalesSubCategories] (
    [Name] nvarchar(255) NULL,
    [SalesSubCategoryID] int NULL
)
GO

CREATE TABLE [dbo].[GarletorStockLoss] (
    [DateCreated] datetime NULL,
    [TransactionID] int NULL
)
GO

CREATE TABLE [dbo].[GarletorStockSchedule] (
    [DateStockUpdated] datetime NULL,
    [IsActive] bit NULL DEFAULT ((1)),
    [IsCompleted] bit NULL DEFAULT ((0)),
    [ScheduleID] int NULL,
    [ScheduledDateTime] datetime NULL,
    [StockListCreatedDateTime] datetime NULL,
    [StockListUserID] int NULL,
    [StockTakenDateTime] datetime NULL,
    [StockTakenUserID] int NULL,
    [StorageAreaID] int NULL
)
GO

CREATE TABLE [dbo].[GarletorStockTake] (
    [BalanceAvailCost] money NULL,
    [BalanceAvailable] money NULL,
    [IsTransCreated] bit NULL DEFAULT ((0)),
    [ProductID] int NULL,
    [ProductTypeID] int NULL,
    [ScheduleID] int NULL,
    [ScheduledDateTime] datetime NULL,
    [StockTakeDateTime] datetime NULL,
    [StockTakeID] int NULL,
    [StorageAreaID] int NULL,
    [SubCategoryID] int NULL,
    [UnitsRecorded] decimal(18, 4) NULL,
    [UserID] int NULL
)
GO

CREATE TABLE [dbo].[GarletorStockTransfer] (
    [FromStorageAreaID] int NULL,
    [ProductID] int NULL,
    [ToStorageAreaID] int NULL,
    [TransferDate] datetime NULL,
    [Units] decimal(18, 4) NULL,
    [UserID] int NULL
)
GO

CREATE TABLE [dbo].[GarletorStorageAreas] (
    [AreaID] int NULL,
    [Name] nvarchar(255) NULL
)
GO

CREATE TABLE [dbo].[GarletorSubCategories] (
    [Name] nvarchar(255) NULL,
    [SubCategoryID] int NULL
)
GO

CREATE TABLE [dbo].[GarletorTaxes] (
    [IsActive] bit NULL DEFAULT ((1)),
    [Name] nvarchar(255) NULL,
    [Percentage] decimal(18, 4) NULL,
    [RuleActive] bit NULL DEFAULT ((0)),
    [TaxID] int NULL
)
GO

CREATE TABLE [dbo].[GuestOnlineComments] (
    [Comments] nvarchar(max) NULL,
    [ContactID] int NULL,
    [DateCreated] datetime NULL,
    [ReservationID] int NULL
)
GO

CREATE TABLE [dbo].[SdAccounts] (
    [AccountID] int NULL,
    [AccountTypeID] int NULL,
    [AddressPostalCntryID] int NULL,
    [AddressWorkCntryID] int NULL,
    [Comment] nvarchar(255) NULL,
    [ContactID] int NULL,
    [CountryID] int NULL,
    [Email] nvarchar(255) NULL,
    [IsActive] bit NULL DEFAULT ((1)),
    [NAME] nvarchar(255) NULL,
    [TelNumberWork] nvarchar(255) NULL,
    [VATRegNo] nvarchar(255) NULL
)
GO

CREATE TABLE [dbo].[SdClosingStock] (
    [ClosingStockID] int NULL,
    [ClosingStockListID] int NULL,
    [DayEndID] int NULL
)
GO

CREATE TABLE [dbo].[SdClosingStockData] (
    [ClosingStockDataID] int NULL,
    [ClosingStockListID] int NULL
)
GO

CREATE TABLE [dbo].[SdClosingStockList] (
    [ClosingStockListID] int NULL,
    [SalesReconID] int NULL
)
GO

CREATE TABLE [dbo].[SdClosingStockOnHandData] (
    [ClosingStockDataID] int NULL,
    [ClosingStockListID] int NULL
)
GO

CREATE TABLE [dbo].[SdContacts] (
    [AccountID] int NULL,
    [ActiveCampaignID] int NULL,
    [AddressHomeCntryID] int NULL,
    [AddressPostalProv] nvarchar(255) NULL,
    [AddressWorkAddress] nvarchar(255) NULL,
    [AnniversaryDate] datetime NULL,
    [Birthdate] datetime NULL,
    [ContactID] int NULL,
    [ContactTypeID] int NULL,
    [CountryID] int NULL,
    [DateCreated] datetime NULL,
    [EmailAddress] nvarchar(255) NULL,
    [FirstName] nvarchar(255) NULL,
    [IsActive] bit NULL DEFAULT ((1)),
    [LastName] nvarchar(255) NULL,
    [Name] nvarchar(255) NULL,
    [SdContacts] nvarchar(255) NULL,
    [TelNumberCell] nvarchar(255) NULL,
    [TelNumberWork] nvarchar(255) NULL,
    [TitleID] int NULL
)
GO

CREATE TABLE [dbo].[SdCustomRates] (
    [CustomRateID] int NULL,
    [PackageName] nvarchar(255) NULL
)
GO

CREATE TABLE [dbo].[SdHotelDetails] (
    [FirstName] nvarchar(255) NULL
)
GO

CREATE TABLE [dbo].[SdInvoices] (
    [AccountID] int NULL,
    [CancelDate] datetime NULL,
    [CancelReason] nvarchar(255) NULL,
    [Cancel_UserID] int NULL,
    [Comments] nvarchar(max) NULL,
    [ContactID] int NULL,
    [DateCreated] datetime NULL,
    [ESDHasNoLineItems] bit NULL DEFAULT ((0)),
    [ESDInvoiceNumber] nvarchar(255) NULL,
    [ESDRequireAuthenticationCode] bit NULL DEFAULT ((0)),
    [ESD_Printed] bit NULL DEFAULT ((0)),
    [InvoiceID] int NULL,
    [IsCancelled] bit NULL DEFAULT ((0)),
    [IssueDate] bit NULL DEFAULT ((0)),
    [Pastel_ExportID] int NULL,
    [PosRevenueID] int NULL,
    [ReservationID] int NULL,
    [UserID] int NULL,
    [VenueID] int NULL
)
GO

CREATE TABLE [dbo].[SdlAccountingExports] (
    [AccountingExportID] int NULL,
    [CloseBalance] money NULL,
    [DateClosed] datetime NULL,
    [DateCreated] datetime NULL,
    [DateExported] datetime NULL,
    [Expenses] money NULL,
    [OpenBalance] money NULL,
    [Payments] money NULL,
    [Sales] money NULL,
    [UserID] int NULL
)
GO

CREATE TABLE [dbo].[SdlAccountTypes] (
    [AccountTypeID] int NULL,
    [Name] nvarchar(255) NULL
)
GO

CREATE TABLE [dbo].[SdlAutomatedReports] (
    [AutomatedReportID] int NULL,
    [AutomatedReportType] int NULL,
    [DateCreated] datetime NULL,
    [Email] nvarchar(255) NULL,
    [EndBefore] bit NULL DEFAULT ((0)),
    [EndDays] int NULL,
    [Frequency] int NULL,
    [Interval] int NULL,
    [ProductID] int NULL,
    [ProductTypeID] int NULL,
    [ReportID] int NULL,
    [ReportName] nvarchar(255) NULL,
    [ReportOption1] bit NULL DEFAULT ((0)),
    [ReportOption2] bit NULL DEFAULT ((0)),
    [ReportOption3] bit NULL DEFAULT ((0)),
    [ReportOption4] bit NULL DEFAULT ((0)),
    [ReportOption5] bit NULL DEFAULT ((0)),
    [ReportOption6] bit NULL DEFAULT ((0)),
    [ReportOptionsJson] bit NULL DEFAULT ((0)),
    [StartBefore] bit NULL DEFAULT ((0)),
    [StartDays] int NULL,
    [Weekdays] nvarchar(255) NULL
)
GO

CREATE TABLE [dbo].[SdlConferenceTypes] (
    [ConferenceTypeID] int NULL,
    [Name] nvarchar(255) NULL
)
GO

CREATE TABLE [dbo].[SdlContactTypes] (
    [ContactTypeID] int NULL,
    [Name] nvarchar(255) NULL
)
GO

CREATE TABLE [dbo].[SdlExpenseTypes] (
    [ExpenseTypeID] int NULL,
    [IsActive] bit NULL DEFAULT ((1)),
    [Name] nvarchar(255) NULL,
    [RepByEffDate] datetime NULL
)
GO

CREATE TABLE [dbo].[SdlGLCodes] (
    [CategoryID] int NULL,
    [ExpenseTypeID] int NULL,
    [GLAccount] int NULL,
    [GLAccountDescription] nvarchar(255) NULL,
    [GLAccountType] int NULL,
    [GLAccountTypeID] int NULL,
    [LevyID] int NULL,
    [PaymentTypeID] int NULL,
    [PosRevenueID] int NULL,
    [ProductID] int NULL,
    [Purchase_CategoryID] int NULL,
    [Purchase_ProductID] int NULL,
    [Purchase_SubCategoryID] int NULL,
    [RefundBankCtrlID] int NULL,
    [SubCategoryID] int NULL
)
GO

CREATE TABLE [dbo].[SdlGoodsOnHand] (
    [BalanceAvail] money NULL,
    [DateTimeReceived] datetime NULL,
    [ProductID] int NULL,
    [StorageAreaID] int NULL
)
GO

CREATE TABLE [dbo].[SdlGoodsReceivedDetail] (
    [Discount] money NULL,
    [GoodsID] int NULL,
    [GoodsOnHand] nvarchar(255) NULL,
    [NumUnitsReceived] money NULL,
    [NumUnitsReturned] money NULL,
    [OrderNumber] nvarchar(255) NULL,
    [ProductID] int NULL,
    [TaxPerc] decimal(18, 4) NULL,
    [TotUnitsReceived] decimal(18, 4) NULL,
    [UnitPrice] money NULL
)
GO

CREATE TABLE [dbo].[SdlGoodsReceivedHeader] (
    [CurrencyNumber] nvarchar(255) NULL,
    [DateCreated] datetime NULL,
    [DateTimeReceived] datetime NULL,
    [DeliveryCost] money NULL,
    [DeliveryCostInclTax] money NULL,
    [DiscountAmount] money NULL,
    [DiscountIncTax] money NULL,
    [ForeignRate] decimal(18, 4) NULL,
    [InvoiceAmount] money NULL,
    [InvoiceNumber] nvarchar(255) NULL,
    [MonthEndID] int NULL,
    [OrderNumber] nvarchar(255) NULL,
    [Pastel_ExportID] int NULL,
    [ReceivingUserID] int NULL,
    [SalesReconID] int NULL,
    [StorageAreaID] int NULL,
    [SupplierID] int NULL
)
GO

CREATE TABLE [dbo].[SdlGoodsReturnedDetail] (
    [CreditNoteID] int NULL,
    [DateReturned] datetime NULL,
    [MonthEndID] int NULL,
    [NumUnitsReturned] money NULL,
    [OrderNumber] nvarchar(255) NULL,
    [Pastel_ExportID] int NULL,
    [ProductID] int NULL,
    [SalesReconID] int NULL,
    [StorageAreaID] int NULL,
    [TaxPerc] decimal(18, 4) NULL,
    [UnitPrice] money NULL
)
GO

CREATE TABLE [dbo].[SdlHousekeepingLocations] (
    [LocationID] int NULL
)
GO

CREATE TABLE [dbo].[SdlIssuedStock] (
    [CostPrice] money NULL,
    [DateIssued] datetime NULL,
    [Measurement] nvarchar(255) NULL,
    [ProductID] int NULL,
    [ProductName] nvarchar(255) NULL,
    [Quantity] decimal(18, 4) NULL,
    [Reason] nvarchar(255) NULL,
    [ReceivingUserID] int NULL,
    [RecipeID] int NULL,
    [StorageAreaID] int NULL
)
GO

CREATE TABLE [dbo].[SdlLanguages] (
    [LanguageID] int NULL,
    [Name] nvarchar(255) NULL
)
GO

CREATE TABLE [dbo].[SdlLevies] (
    [IsActive] bit NULL DEFAULT ((1)),
    [LevyID] int NULL,
    [Name] nvarchar(255) NULL
)
GO

CREATE TABLE [dbo].[SdlMarketCategories] (
    [MarketCategoryID] int NULL,
    [Name] nvarchar(255) NULL
)
GO

CREATE TABLE [dbo].[SdlMonthEnds] (
    [DateCreated] datetime NULL,
    [DateExported] datetime NULL,
    [DepStillToAllocate] money NULL,
    [GLCloseBalance] money NULL,
    [GLDateCreated] datetime NULL,
    [GLOpenBalance] money NULL,
    [MonthEndDate] datetime NULL,
    [MonthEndID] int NULL,
    [OpenBalance] money NULL,
    [SalesReconID] int NULL,
    [TB_Closing] money NULL,
    [TB_GuestLedgerClosingBalance] money NULL,
    [TB_GuestLedgerOpeningBalance] money NULL,
    [TB_HotelClosingBalance] money NULL,
    [TB_HotelOpeningBalance] money NULL,
    [TB_Opening] money NULL,
    [UserID] int NULL
)
GO

CREATE TABLE [dbo].[SdlMonthlySuspense] (
    [MonthEndID] int NULL
)
GO

CREATE TABLE [dbo].[SdlPastelMappings] (
    [AccountID] int NULL,
    [CategoryID] int NULL,
    [CloseID] int NULL,
    [ContactID] int NULL,
    [ExpenseTypeID] int NULL,
    [GLAccount] int NULL,
    [GRV_CreditNoteID] int NULL,
    [InternalCode] nvarchar(255) NULL,
    [InternalGUID] uniqueidentifier NULL,
    [InvoiceID] int NULL,
    [IsAllocated] bit NULL DEFAULT ((0)),
    [IsDeposit] bit NULL DEFAULT ((0)),
    [LevyID] int NULL,
    [Link_TransactionID] int NULL,
    [MappingID] int NULL,
    [OrderNumber] nvarchar(255) NULL,
    [Pastel_InternalID] bigint NULL,
    [Pastel_Supplier_InternalID] bigint NULL,
    [PaymentTypeID] int NULL,
    [PosRevenueID] int NULL,
    [Post_InvoiceID] int NULL,
    [ProductID] int NULL,
    [Purchase_CategoryID] int NULL,
    [Purchase_ProductID] int NULL,
    [Purchase_SubCategoryID] int NULL,
    [ReservationID] int NULL,
    [SubCategoryID] int NULL,
    [TaxID] int NULL,
    [TransactionID] int NULL
)
GO

CREATE TABLE [dbo].[SdlPaymentTypes] (
    [IsActive] bit NULL DEFAULT ((1)),
    [Name] nvarchar(255) NULL,
    [PaymentTypeID] int NULL,
    [ShowRefund] bit NULL DEFAULT ((0))
)
GO

CREATE TABLE [dbo].[SdlPOSRevenueCentres] (
    [Accomodation] bit NULL DEFAULT ((0)),
    [Conference] bit NULL DEFAULT ((0)),
    [IsActive] bit NULL DEFAULT ((1)),
    [Name] nvarchar(255) NULL,
    [POS] bit NULL DEFAULT ((0)),
    [POSRevenueID] int NULL
)
GO

CREATE TABLE [dbo].[SdlProducts] (
    [CategoryID2] int NULL,
    [CategoryID3] int NULL,
    [CategoryID4] int NULL,
    [CategoryID5] int NULL,
    [CostPrice] money NULL,
    [Description] nvarchar(max) NULL,
    [ExcludeFromSurveys] bit NULL DEFAULT ((0)),
    [IsActive] bit NULL DEFAULT ((1)),
    [IsBulkProduct] bit NULL DEFAULT ((0)),
    [IsHidden] bit NULL DEFAULT ((0)),
    [IsRecipe] bit NULL DEFAULT ((0)),
    [IsSmallProduct] bit NULL DEFAULT ((0)),
    [IsTaxable] bit NULL DEFAULT ((0)),
    [LocationID] int NULL,
    [MasterProductID] int NULL,
    [Name] nvarchar(255) NULL,
    [Price] money NULL,
    [ProductID] int NULL,
    [ProductTypeID] int NULL,
    [SmallUnitProductID] int NULL,
    [StockItem] bit NULL DEFAULT ((0)),
    [SubCategoryID] int NULL
)
GO

CREATE TABLE [dbo].[SdlProductTypes] (
    [Description] nvarchar(max) NULL,
    [Is24Hours] bit NULL DEFAULT ((0)),
    [IsMiniBar] bit NULL DEFAULT ((0)),
    [MaxPax] int NULL,
    [Name] nvarchar(255) NULL,
    [ProductTypeID] int NULL,
    [ProductTypeType] int NULL,
    [StorageAreas] nvarchar(255) NULL
)
GO

CREATE TABLE [dbo].[SdlPurchaseOrderDetail] (
    [CancelledEmployeeID] int NULL,
    [DateTimeCancelled] datetime NULL,
    [DateTimeRecieved] datetime NULL,
    [EmployeeID] int NULL,
    [ExcludeVat] bit NULL DEFAULT ((0)),
    [GoodsID] int NULL,
    [IsCancelled] bit NULL DEFAULT ((0)),
    [MeasurementID] int NULL,
    [OrderNumber] nvarchar(255) NULL,
    [PriceIncl] money NULL,
    [ProductID] int NULL,
    [Remarks] nvarchar(max) NULL,
    [UnitsOrdered] decimal(18, 4) NULL,
    [UnitsReceived] decimal(18, 4) NULL
)
GO

CREATE TABLE [dbo].[SdlPurchaseOrderHeader] (
    [CaptureDateTime] datetime NULL,
    [CompletedIndicator] bit NULL DEFAULT ((0)),
    [DeliveryCost] money NULL,
    [DeliveryCostInclTax] money NULL,
    [DeliveryDateTime] datetime NULL,
    [DiscountAmount] money NULL,
    [DiscountInclTax] money NULL,
    [InternalOrderNumber] nvarchar(255) NULL,
    [OrderNumber] nvarchar(255) NULL,
    [StorageAreaID] int NULL,
    [SupplierContacCellNo] nvarchar(255) NULL,
    [SupplierContacTelNo] nvarchar(255) NULL,
    [SupplierContactID] int NULL,
    [SupplierID] int NULL,
    [TaxPercent] decimal(18, 4) NULL,
    [TotalAmount] money NULL,
    [TotalOrderAmount] money NULL,
    [TotalTax] money NULL,
    [UserID] int NULL,
    [VenueAccountName] nvarchar(255) NULL
)
GO

CREATE TABLE [dbo].[SdlRateNames] (
    [Name] nvarchar(255) NULL,
    [RateNameID] int NULL
)
GO

CREATE TABLE [dbo].[SdlRecipeProductsQty] (
    [CostPrice] money NULL
)
GO

CREATE TABLE [dbo].[SdlReferals] (
    [Name] nvarchar(255) NULL,
    [ReferalID] int NULL
)
GO

CREATE TABLE [dbo].[SdlReservationReasons] (
    [Description] nvarchar(max) NULL,
    [ReservationReasonID] int NULL
)
GO

CREATE TABLE [dbo].[SdlReservationStatuses] (
    [Description] nvarchar(max) NULL,
    [ReservationStatusID] int NULL
)
GO

CREATE TABLE [dbo].[SdlReservationText3s] (
    [Name] nvarchar(255) NULL,
    [ReservationText3ID] int NULL
)
GO

CREATE TABLE [dbo].[SdlReservationTypes] (
    [Code] nvarchar(255) NULL,
    [Description] nvarchar(max) NULL,
    [IsActive] bit NULL DEFAULT ((1)),
    [IsComplimentary] bit NULL DEFAULT ((0)),
    [ReservationTypeID] int NULL
)
GO

CREATE TABLE [dbo].[SdlSalesProductTypes] (
    [Name] nvarchar(255) NULL,
    [SalesProductTypeID] int NULL
)
GO

CREATE TABLE [dbo].[SdlSalesSubCategories] (
    [Name] nvarchar(255) NULL,
    [SalesSubCategoryID] int NULL
)
GO

CREATE TABLE [dbo].[SdlStockLoss] (
    [DateCreated] datetime NULL,
    [TransactionID] int NULL
)
GO

CREATE TABLE [dbo].[SdlStockSchedule] (
    [DateStockUpdated] datetime NULL,
    [IsActive] bit NULL DEFAULT ((1)),
    [IsCompleted] bit NULL DEFAULT ((0)),
    [ScheduleID] int NULL,
    [ScheduledDateTime] datetime NULL,
    [StockListCreatedDateTime] datetime NULL,
    [StockListUserID] int NULL,
    [StockTakenDateTime] datetime NULL,
    [StockTakenUserID] int NULL,
    [StorageAreaID] int NULL
)
GO

CREATE TABLE [dbo].[SdlStockTake] (
    [BalanceAvailCost] money NULL,
    [BalanceAvailable] money NULL,
    [IsTransCreated] bit NULL DEFAULT ((0)),
    [ProductID] int NULL,
    [ProductTypeID] int NULL,
    [ScheduleID] int NULL,
    [ScheduledDateTime] datetime NULL,
    [StockTakeDateTime] datetime NULL,
    [StockTakeID] int NULL,
    [StorageAreaID] int NULL,
    [SubCategoryID] int NULL,
    [UnitsRecorded] decimal(18, 4) NULL,
    [UserID] int NULL
)
GO

CREATE TABLE [dbo].[SdlStockTransfer] (
    [FromStorageAreaID] int NULL,
    [ProductID] int NULL,
    [ToStorageAreaID] int NULL,
    [TransferDate] datetime NULL,
    [Units] decimal(18, 4) NULL,
    [UserID] int NULL
)
GO

CREATE TABLE [dbo].[SdlStorageAreas] (
    [AreaID] int NULL,
    [Name] nvarchar(255) NULL
)
GO

CREATE TABLE [dbo].[SdlSubCategories] (
    [Name] nvarchar(255) NULL,
    [SubCategoryID] int NULL
)
GO

CREATE TABLE [dbo].[SdlTaxes] (
    [IsActive] bit NULL DEFAULT ((1)),
    [Name] nvarchar(255) NULL,
    [Percentage] decimal(18, 4) NULL,
    [RuleActive] bit NULL DEFAULT ((0)),
    [TaxID] int NULL
)
GO

CREATE TABLE [dbo].[SdlTitles] (
    [Name] nvarchar(255) NULL,
    [TitleID] int NULL
)
GO

CREATE TABLE [dbo].[SdMonthRates] (
    [IsActive] bit NULL DEFAULT ((1)),
    [MonthVal] int NULL,
    [ProductID] int NULL,
    [RateNameID] int NULL,
    [Unit] nvarchar(255) NULL,
    [YearVal] int NULL
)
GO

CREATE TABLE [dbo].[SdPosTabs] (
    [Covers] int NULL,
    [DateCreated] datetime NULL,
    [ExternalAccountID] int NULL,
    [ExternalReservationID] int NULL,
    [IsDeleted] bit NULL DEFAULT ((0)),
    [Name] nvarchar(255) NULL,
    [Open_POSTerminalID] int NULL,
    [POSTabID] int NULL,
    [SdTransactions] nvarchar(255) NULL,
    [TableTypeID] int NULL,
    [UserID] int NULL
)
GO

CREATE TABLE [dbo].[SdPOSTerminals] (
    [RevGroup] nvarchar(255) NULL,
    [TerminalNo] nvarchar(255) NULL
)
GO

CREATE TABLE [dbo].[SdQuotes] (
    [ContactID] int NULL,
    [QuoteID] int NULL
)
GO

CREATE TABLE [dbo].[SdQuoteTransactions] (
    [Amount] money NULL,
    [DateCreated] datetime NULL,
    [LevyID] int NULL,
    [LevySource_TransactionID] int NULL,
    [QuoteID] int NULL,
    [QuoteTransactionID] int NULL,
    [RateNameID] int NULL,
    [Reversed_SalesReconID] int NULL,
    [UserID] int NULL
)
GO

CREATE TABLE [dbo].[SdReceipts] (
    [ReceiptID] int NULL,
    [TransactionID] int NULL
)
GO

CREATE TABLE [dbo].[SdReservationCorrespondenceLog] (
    [ReservationID] int NULL
)
GO

CREATE TABLE [dbo].[SdReservations] (
    [AccomodationTotal] money NULL,
    [Account_ContactID] int NULL,
    [Adults] int NULL,
    [Agent2_AccountID] int NULL,
    [Agent_AccountID] int NULL,
    [AutoCancelDate] datetime NULL,
    [BalanceCompany] money NULL,
    [BalanceGuest] money NULL,
    [CCReported] bit NULL DEFAULT ((0)),
    [CRSFolio] nvarchar(255) NULL,
    [CancelDate] datetime NULL,
    [CancelReason] nvarchar(255) NULL,
    [Cancel_UserID] int NULL,
    [CardType] nvarchar(255) NULL,
    [ChannelID] int NULL,
    [ChargeMaster] bit NULL DEFAULT ((0)),
    [Child1] int NULL,
    [Child2] int NULL,
    [Child3] int NULL,
    [Conf_ReservationID] int NULL,
    [ConferenceTypeID] int NULL,
    [ContactID] int NULL,
    [CurrencyRate] decimal(18, 4) NULL,
    [CustomRateID] int NULL,
    [DateArrival] datetime NULL,
    [DateCreated] datetime NULL,
    [DateDepart] datetime NULL,
    [DepositAmount] money NULL,
    [DepositDate] datetime NULL,
    [EndTime] nvarchar(255) NULL,
    [FromVenueID] int NULL,
    [GroupName] nvarchar(255) NULL,
    [Group_ReservationID] int NULL,
    [HasVirtualCardPayment] bit NULL DEFAULT ((0)),
    [IntChecked] bit NULL DEFAULT ((0)),
    [IntTourOperatorID] int NULL,
    [Is24Hours] bit NULL DEFAULT ((0)),
    [IsActive] bit NULL DEFAULT ((1)),
    [IsAutoCancel] bit NULL DEFAULT ((0)),
    [IsConfRoom] bit NULL DEFAULT ((0)),
    [IsConference] bit NULL DEFAULT ((0)),
    [IsTentative] bit NULL DEFAULT ((0)),
    [KeyCardCreated] bit NULL DEFAULT ((0)),
    [MarketCategoryID] int NULL,
    [NoShow] bit NULL DEFAULT ((0)),
    [Other_AccountID] int NULL,
    [POSBlock] bit NULL DEFAULT ((0)),
    [ProductID] int NULL,
    [RateNameID] int NULL,
    [RateTotal] money NULL,
    [ReferalID] int NULL,
    [Remarks] nvarchar(max) NULL,
    [ReservationID] int NULL,
    [ReservationReasonID] int NULL,
    [ReservationStatusID] int NULL,
    [ReservationTypeID] int NULL,
    [Responsible_UserID] int NULL,
    [StartTime] nvarchar(255) NULL,
    [SurveyManualControl] bit NULL DEFAULT ((0)),
    [SurveyUploaded] bit NULL DEFAULT ((0)),
    [TempStorage] bit NULL DEFAULT ((0)),
    [UserField1] nvarchar(255) NULL,
    [UserField3] nvarchar(255) NULL,
    [UserID] int NULL,
    [VCCCardNumber] nvarchar(255) NULL,
    [VCCChargeEndDate] datetime NULL,
    [VCCChargeStartDate] datetime NULL,
    [VCCChargedAmount] money NULL,
    [VCCExpireDate] datetime NULL,
    [VCCMaxAmount] money NULL,
    [VCCSeriesCode] nvarchar(255) NULL,
    [VenueID] int NULL,
    [Voucher] nvarchar(255) NULL,
    [WebResNumber] nvarchar(255) NULL
)
GO

CREATE TABLE [dbo].[SdSalesRecon] (
    [ClosingBalance] money NULL,
    [CreatedDate] datetime NULL,
    [CreatedUserID] int NULL,
    [DateExported] datetime NULL,
    [DayEndTotal] money NULL,
    [DebtorAmount] money NULL,
    [DebtorLedger_Closing] money NULL,
    [DebtorLedger_Opening] money NULL,
    [DepStillToAllocate] money NULL,
    [DepositAmount] money NULL,
    [DepositLedger_Closing] money NULL,
    [GuestAmount] money NULL,
    [InHouseLedger_Closing] money NULL,
    [OpeningBalance] money NULL,
    [SalesReconDate] datetime NULL,
    [SalesReconID] int NULL,
    [TB_Closing] money NULL,
    [TB_GuestLedgerClosingBalance] money NULL,
    [TB_HotelClosingBalance] money NULL,
    [TotalExpenses] money NULL,
    [TotalPayments] money NULL,
    [TotalSales] money NULL
)
GO

CREATE TABLE [dbo].[SdTransactions] (
    [AccountID] int NULL,
    [AccountNumber] nvarchar(255) NULL,
    [Amount] money NULL,
    [BankDate] datetime NULL,
    [CRS_TransactionID] int NULL,
    [Cancel_TransactionID] int NULL,
    [Cancellation_TransactionID] int NULL,
    [CashUpNumber] int NULL,
    [CategoryID] int NULL,
    [ChangeReason] nvarchar(255) NULL,
    [Change_UserID] int NULL,
    [ChargedByUserID] int NULL,
    [Comm_TransactionID] int NULL,
    [Comments] nvarchar(max) NULL,
    [CommissionPaid] int NULL,
    [Conf_ReservationID] int NULL,
    [ContactID] int NULL,
    [CostPrice] money NULL,
    [CreditCardReference] nvarchar(255) NULL,
    [CreditNotePaid] int NULL,
    [CreditNote_InvoiceID] int NULL,
    [CreditNote_Reason] nvarchar(255) NULL,
    [DateCashedUp] datetime NULL,
    [DateChanged] datetime NULL,
    [DateClosed] datetime NULL,
    [DateCreated] datetime NULL,
    [DateEffective] datetime NULL,
    [Debtor] nvarchar(255) NULL,
    [Debtors_DayEnd] money NULL,
    [ExcludeMonthEnds] bit NULL DEFAULT ((0)),
    [ExpenseTypeID] int NULL,
    [ForexAmount] money NULL,
    [ForexCurrencyID] int NULL,
    [ForexSymbol] nvarchar(255) NULL,
    [GlAccount] int NULL,
    [InHouse_DayEnd] money NULL,
    [InternalGuid] uniqueidentifier NULL,
    [InvoiceID] int NULL,
    [Invoice_AccountID] int NULL,
    [Invoice_ContactID] int NULL,
    [IsCashSale] bit NULL DEFAULT ((0)),
    [IsDeposit] bit NULL DEFAULT ((0)),
    [IsIncome] bit NULL DEFAULT ((0)),
    [IsLongStay] bit NULL DEFAULT ((0)),
    [IsPostedToNightsBridge] bit NULL DEFAULT ((0)),
    [IsStockProcessed] bit NULL DEFAULT ((0)),
    [IsTransferred] bit NULL DEFAULT ((0)),
    [LevyID] int NULL,
    [LevySource_TransactionID] int NULL,
    [MainCategoryID] int NULL,
    [MainSubCategoryID] int NULL,
    [Modifier_TransactionID] int NULL,
    [MonthEndID] int NULL,
    [Original_AccountID] int NULL,
    [Originator_UserID] int NULL,
    [Override_UserID] int NULL,
    [POSComment] nvarchar(255) NULL,
    [POSRateRuleID] int NULL,
    [POSRateRuleLinkID] int NULL,
    [POSTerminalIDs] nvarchar(255) NULL,
    [Package_RateNameID] int NULL,
    [Pastel_ExportID] int NULL,
    [Pastel_InternalID] bigint NULL,
    [PaymentTypeID] int NULL,
    [PayoutReason] nvarchar(255) NULL,
    [PosRuleCategoryID] int NULL,
    [PosTabID] int NULL,
    [ProductID] int NULL,
    [ProductTypeType] int NULL,
    [PromotionalValue] money NULL,
    [Quantity] decimal(18, 4) NULL,
    [Refund_TransactionID] int NULL,
    [Refunded] bit NULL DEFAULT ((0)),
    [ReservationID] int NULL,
    [RetainedCreditSource_TransactionID] int NULL,
    [ReturnedDate] datetime NULL,
    [ReturnedReason] nvarchar(255) NULL,
    [RevGroup] nvarchar(255) NULL,
    [RevenueCentreID] int NULL,
    [Reversed_] nvarchar(255) NULL,
    [Reversed_CashUpNumber] int NULL,
    [Reversed_MonthEndID] int NULL,
    [Reversed_SalesReconID] int NULL,
    [SalesReconID] int NULL,
    [ScheduleID] int NULL,
    [SdTransactions] nvarchar(255) NULL,
    [StockExcluded] bit NULL DEFAULT ((0)),
    [StockUpdated] bit NULL DEFAULT ((0)),
    [StorageAreaID] int NULL,
    [SubCategoryID] int NULL,
    [Tax] money NULL,
    [Tax1] money NULL,
    [Tax1Perc] decimal(18, 4) NULL,
    [Tax1_TaxID] int NULL,
    [Tax2] money NULL,
    [Tax2Perc] decimal(18, 4) NULL,
    [Tax3] money NULL,
    [Tax3Perc] decimal(18, 4) NULL,
    [Tax4] money NULL,
    [Tax4Perc] decimal(18, 4) NULL,
    [Tax5] money NULL,
    [Tax5Perc] decimal(18, 4) NULL,
    [TaxTypeID] int NULL,
    [TerminalID] int NULL,
    [TipPaid_TransactionID] int NULL,
    [Total] money NULL,
    [TransactionID] int NULL,
    [TransferedFrom_ReservationID] int NULL,
    [UnitPrice] money NULL,
    [UserID] int NULL,
    [VenueID] int NULL,
    [WriteOff_InvoiceID] int NULL
)
GO

CREATE TABLE [dbo].[SdUsers] (
    [FirstName] nvarchar(255) NULL,
    [FloatControl] bit NULL DEFAULT ((0)),
    [LastName] nvarchar(255) NULL,
    [SdUsers] nvarchar(255) NULL,
    [UserID] int NULL,
    [Username] nvarchar(255) NULL
)
GO

CREATE TABLE [dbo].[SdVenues] (
    [AccountingAnalysisTypeID] int NULL,
    [Conference_RateNameID] int NULL,
    [ContactText1] nvarchar(255) NULL,
    [ContactText2] nvarchar(255) NULL,
    [CurrencySymbol] nvarchar(255) NULL,
    [ForceDayEndDays] int NULL,
    [PastelAccommodationTaxItemCode] nvarchar(255) NULL,
    [PastelAccommodationTaxItemID] int NULL,
    [PastelCashSaleGuid] uniqueidentifier NULL,
    [PastelCashSaleID] int NULL,
    [PastelCatDeposit] money NULL,
    [PastelCompanyID] int NULL,
    [PastelCreateItemGuid] uniqueidentifier NULL,
    [PastelCreateItemID] int NULL,
    [PastelCustomerCatCash] nvarchar(255) NULL,
    [PastelCustomerCatCompany] nvarchar(255) NULL,
    [PastelCustomerCatGuest] nvarchar(255) NULL,
    [PastelDebtorControlGuid] uniqueidentifier NULL,
    [PastelDeliveryGuid] uniqueidentifier NULL,
    [PastelDeliveryID] int NULL,
    [PastelDepositGuid] uniqueidentifier NULL,
    [PastelDepositID] int NULL,
    [PastelExpensesTaxItemCode] nvarchar(255) NULL,
    [PastelExpensesTaxItemID] int NULL,
    [PastelGuestControlID] int NULL,
    [PastelLongStayTaxItemCode] nvarchar(255) NULL,
    [PastelLongStayTaxItemID] int NULL,
    [PastelPayoutSuppAccountID] int NULL,
    [PastelPurchasesTaxItemCode] nvarchar(255) NULL,
    [PastelPurchasesTaxItemID] int NULL,
    [PastelRCDepositID] int NULL,
    [PastelSupDiscGuid] uniqueidentifier NULL,
    [PastelSupDiscID] int NULL,
    [PastelSupplierItemGuid] uniqueidentifier NULL,
    [PastelSupplierItemID] int NULL,
    [PastelZeroTaxItemID] int NULL,
    [RateNameID] int NULL,
    [Reservation_RateNameID] int NULL,
    [VenueID] int NULL
)
GO

CREATE TABLE [dbo].[SlipQueue] (
    [AccountName] nvarchar(255) NULL,
    [CMCashupDate] datetime NULL,
    [CMEndDate] datetime NULL,
    [CMIsSummaryCashup] nvarchar(255) NULL,
    [CMRevenueCentreIDs] nvarchar(255) NULL,
    [CMStartDate] datetime NULL,
    [CMSummaryUserIDs] nvarchar(255) NULL,
    [CashupID] int NULL,
    [CashupIDs] nvarchar(255) NULL,
    [DateQueued] datetime NULL,
    [FailureReason] nvarchar(255) NULL,
    [InvoiceID] int NULL,
    [IsCashDrawer] bit NULL DEFAULT ((0)),
    [IsStandalone] bit NULL DEFAULT ((0)),
    [IsVoid] int NULL,
    [OrderItems] nvarchar(255) NULL,
    [POSTerminalID] int NULL,
    [PosTabID] int NULL,
    [PrintRaw] nvarchar(255) NULL,
    [ProductsPerPrinterList] nvarchar(255) NULL,
    [QueueID] int NULL,
    [ReservationID] int NULL,
    [RoomName] nvarchar(255) NULL,
    [ShowDeletedTables] bit NULL DEFAULT ((0)),
    [SlipType] int NULL,
    [SupervisorID] int NULL,
    [TransactionIDs] nvarchar(255) NULL,
    [UserID] int NULL
)
GO

CREATE TABLE [dbo].[SsScripts] (
    [Name] nvarchar(255) NULL,
    [ReplicationOnly] bit NULL DEFAULT ((0)),
    [Script] nvarchar(max) NULL,
    [ScriptID] int NULL
)
GO

CREATE TABLE [dbo].[SsSequences] (
    [NextValue] int NULL,
    [TableName] nvarchar(255) NULL
)
GO

CREATE TABLE [dbo].[SxCategoryStorageArea] (
    [CategoryID] int NULL,
    [StorageAreaID] int NULL
)
GO

CREATE TABLE [dbo].[SxConsCashup] (
    [CashUpNumber] int NULL,
    [ConsCashUpNumber] int NULL,
    [DateCashedUp] datetime NULL
)
GO

CREATE TABLE [dbo].[SxContactProfileInstance] (
    [ContactID] int NULL
)
GO

CREATE TABLE [dbo].[SxInvoiceTransaction] (
    [A] nvarchar(255) NULL,
    [Amount] money NULL,
    [C] nvarchar(255) NULL,
    [DateCreated] datetime NULL,
    [InvoiceID] int NULL,
    [IsAllocated] bit NULL DEFAULT ((0)),
    [IsCancelled] bit NULL DEFAULT ((0)),
    [IsPayment] bit NULL DEFAULT ((0)),
    [Pastel_ExportID] int NULL,
    [SdTransactions] nvarchar(255) NULL,
    [SxInvoiceTransaction] nvarchar(255) NULL,
    [TransactionID] int NULL
)
GO

CREATE TABLE [dbo].[SXLedgerTrans] (
    [FromSalesReconID] int NULL,
    [ToSalesReconID] int NULL
)
GO

CREATE TABLE [dbo].[SxLevyTax] (
    [LevyID] int NULL,
    [TaxID] int NULL
)
GO

CREATE TABLE [dbo].[SxPOSRateRules] (
    [LinkID] int NULL,
    [ReplaceValue2] nvarchar(255) NULL
)
GO

CREATE TABLE [dbo].[SxProductTypeTax] (
    [IsMainCategory] bit NULL DEFAULT ((0)),
    [ProductTypeID] int NULL,
    [TaxID] int NULL
)
GO

CREATE TABLE [dbo].[SxRateNameLevy] (
    [LevyID] int NULL,
    [LevyRateType] int NULL,
    [RateNameID] int NULL
)
GO

CREATE TABLE [dbo].[SxReservationBillAccounts] (
    [AccountID] int NULL,
    [ContactID] int NULL,
    [ReservationID] int NULL
)
GO

CREATE TABLE [dbo].[SxReservationContacts] (
    [ContactID] int NULL,
    [HaveAccount] int NULL,
    [PreCheckIn] bit NULL DEFAULT ((0)),
    [PreCheckInSent] bit NULL DEFAULT ((0)),
    [ReservationID] int NULL
)
GO

CREATE TABLE [dbo].[SxSalesCategoryProducts] (
    [ProductID] int NULL,
    [SalesProductTypeID] int NULL,
    [SalesSubCategoryID] int NULL
)
GO

CREATE SEQUENCE [dbo].[Seq_AutomatedReportsSent] AS int START WITH 1 INCREMENT BY 1;
CREATE SEQUENCE [dbo].[Seq_GarletorAccountTypes] AS int START WITH 1 INCREMENT BY 1;
CREATE SEQUENCE [dbo].[Seq_GarletorContactText1s] AS int START WITH 1 INCREMENT BY 1;
CREATE SEQUENCE [dbo].[Seq_GarletorContactText2s] AS int START WITH 1 INCREMENT BY 1;
CREATE SEQUENCE [dbo].[Seq_GarletorExpenseTypes] AS int START WITH 1 INCREMENT BY 1;
CREATE SEQUENCE [dbo].[Seq_GarletorGLCodes] AS int START WITH 1 INCREMENT BY 1;
CREATE SEQUENCE [dbo].[Seq_GarletorGoodsOnHand] AS int START WITH 1 INCREMENT BY 1;
CREATE SEQUENCE [dbo].[Seq_GarletorGoodsReceivedDetail] AS int START WITH 1 INCREMENT BY 1;
CREATE SEQUENCE [dbo].[Seq_GarletorGoodsReceivedHeader] AS int START WITH 1 INCREMENT BY 1;
CREATE SEQUENCE [dbo].[Seq_GarletorGoodsReturnedDetail] AS int START WITH 1 INCREMENT BY 1;
CREATE SEQUENCE [dbo].[Seq_GarletorIssuedStock] AS int START WITH 1 INCREMENT BY 1;
CREATE SEQUENCE [dbo].[Seq_GarletorLevies] AS int START WITH 1 INCREMENT BY 1;
CREATE SEQUENCE [dbo].[Seq_GarletorMarketCategories] AS int START WITH 1 INCREMENT BY 1;
CREATE SEQUENCE [dbo].[Seq_GarletorMonthlySuspense] AS int START WITH 1 INCREMENT BY 1;
CREATE SEQUENCE [dbo].[Seq_GarletorPastelMappings] AS int START WITH 1 INCREMENT BY 1;
CREATE SEQUENCE [dbo].[Seq_GarletorPaymentTypes] AS int START WITH 1 INCREMENT BY 1;
CREATE SEQUENCE [dbo].[Seq_GarletorPOSRevenueCentres] AS int START WITH 1 INCREMENT BY 1;
CREATE SEQUENCE [dbo].[Seq_GarletorProducts] AS int START WITH 1 INCREMENT BY 1;
CREATE SEQUENCE [dbo].[Seq_GarletorProductTypes] AS int START WITH 1 INCREMENT BY 1;
CREATE SEQUENCE [dbo].[Seq_GarletorProvinces] AS int START WITH 1 INCREMENT BY 1;
CREATE SEQUENCE [dbo].[Seq_GarletorPurchaseOrderDetail] AS int START WITH 1 INCREMENT BY 1;
CREATE SEQUENCE [dbo].[Seq_GarletorPurchaseOrderHeader] AS int START WITH 1 INCREMENT BY 1;
CREATE SEQUENCE [dbo].[Seq_GarletorRateNames] AS int START WITH 1 INCREMENT BY 1;
CREATE SEQUENCE [dbo].[Seq_GarletorRecipeProductsQty] AS int START WITH 1 INCREMENT BY 1;
CREATE SEQUENCE [dbo].[Seq_GarletorReferals] AS int START WITH 1 INCREMENT BY 1;
CREATE SEQUENCE [dbo].[Seq_GarletorReservationReasons] AS int START WITH 1 INCREMENT BY 1;
CREATE SEQUENCE [dbo].[Seq_GarletorReservationStatuses] AS int START WITH 1 INCREMENT BY 1;
CREATE SEQUENCE [dbo].[Seq_GarletorReservationText3s] AS int START WITH 1 INCREMENT BY 1;
CREATE SEQUENCE [dbo].[Seq_GarletorReservationTypes] AS int START WITH 1 INCREMENT BY 1;
CREATE SEQUENCE [dbo].[Seq_GarletorSalesProductTypes] AS int START WITH 1 INCREMENT BY 1;
CREATE SEQUENCE [dbo].[Seq_GarletorSalesSubCategories] AS int START WITH 1 INCREMENT BY 1;
CREATE SEQUENCE [dbo].[Seq_GarletorStockLoss] AS int START WITH 1 INCREMENT BY 1;
CREATE SEQUENCE [dbo].[Seq_GarletorStockSchedule] AS int START WITH 1 INCREMENT BY 1;
CREATE SEQUENCE [dbo].[Seq_GarletorStockTake] AS int START WITH 1 INCREMENT BY 1;
CREATE SEQUENCE [dbo].[Seq_GarletorStockTransfer] AS int START WITH 1 INCREMENT BY 1;
CREATE SEQUENCE [dbo].[Seq_GarletorStorageAreas] AS int START WITH 1 INCREMENT BY 1;
CREATE SEQUENCE [dbo].[Seq_GarletorSubCategories] AS int START WITH 1 INCREMENT BY 1;
CREATE SEQUENCE [dbo].[Seq_GarletorTaxes] AS int START WITH 1 INCREMENT BY 1;
CREATE SEQUENCE [dbo].[Seq_GuestOnlineComments] AS int START WITH 1 INCREMENT BY 1;
CREATE SEQUENCE [dbo].[Seq_SdAccounts] AS int START WITH 1 INCREMENT BY 1;
CREATE SEQUENCE [dbo].[Seq_SdClosingStock] AS int START WITH 1 INCREMENT BY 1;
CREATE SEQUENCE [dbo].[Seq_SdClosingStockData] AS int START WITH 1 INCREMENT BY 1;
CREATE SEQUENCE [dbo].[Seq_SdClosingStockList] AS int START WITH 1 INCREMENT BY 1;
CREATE SEQUENCE [dbo].[Seq_SdClosingStockOnHandData] AS int START WITH 1 INCREMENT BY 1;
CREATE SEQUENCE [dbo].[Seq_SdContacts] AS int START WITH 1 INCREMENT BY 1;
CREATE SEQUENCE [dbo].[Seq_SdCustomRates] AS int START WITH 1 INCREMENT BY 1;
CREATE SEQUENCE [dbo].[Seq_SdHotelDetails] AS int START WITH 1 INCREMENT BY 1;
CREATE SEQUENCE [dbo].[Seq_SdInvoices] AS int START WITH 1 INCREMENT BY 1;
CREATE SEQUENCE [dbo].[Seq_SdlAccountingExports] AS int START WITH 1 INCREMENT BY 1;
CREATE SEQUENCE [dbo].[Seq_SdlAccountTypes] AS int START WITH 1 INCREMENT BY 1;
CREATE SEQUENCE [dbo].[Seq_SdlAutomatedReports] AS int START WITH 1 INCREMENT BY 1;
CREATE SEQUENCE [dbo].[Seq_SdlConferenceTypes] AS int START WITH 1 INCREMENT BY 1;
CREATE SEQUENCE [dbo].[Seq_SdlContactTypes] AS int START WITH 1 INCREMENT BY 1;
CREATE SEQUENCE [dbo].[Seq_SdlExpenseTypes] AS int START WITH 1 INCREMENT BY 1;
CREATE SEQUENCE [dbo].[Seq_SdlGLCodes] AS int START WITH 1 INCREMENT BY 1;
CREATE SEQUENCE [dbo].[Seq_SdlGoodsOnHand] AS int START WITH 1 INCREMENT BY 1;
CREATE SEQUENCE [dbo].[Seq_SdlGoodsReceivedDetail] AS int START WITH 1 INCREMENT BY 1;
CREATE SEQUENCE [dbo].[Seq_SdlGoodsReceivedHeader] AS int START WITH 1 INCREMENT BY 1;
CREATE SEQUENCE [dbo].[Seq_SdlGoodsReturnedDetail] AS int START WITH 1 INCREMENT BY 1;
CREATE SEQUENCE [dbo].[Seq_SdlHousekeepingLocations] AS int START WITH 1 INCREMENT BY 1;
CREATE SEQUENCE [dbo].[Seq_SdlIssuedStock] AS int START WITH 1 INCREMENT BY 1;
CREATE SEQUENCE [dbo].[Seq_SdlLanguages] AS int START WITH 1 INCREMENT BY 1;
CREATE SEQUENCE [dbo].[Seq_SdlLevies] AS int START WITH 1 INCREMENT BY 1;
CREATE SEQUENCE [dbo].[Seq_SdlMarketCategories] AS int START WITH 1 INCREMENT BY 1;
CREATE SEQUENCE [dbo].[Seq_SdlMonthEnds] AS int START WITH 1 INCREMENT BY 1;
CREATE SEQUENCE [dbo].[Seq_SdlMonthlySuspense] AS int START WITH 1 INCREMENT BY 1;
CREATE SEQUENCE [dbo].[Seq_SdlPastelMappings] AS int START WITH 1 INCREMENT BY 1;
CREATE SEQUENCE [dbo].[Seq_SdlPaymentTypes] AS int START WITH 1 INCREMENT BY 1;
CREATE SEQUENCE [dbo].[Seq_SdlPOSRevenueCentres] AS int START WITH 1 INCREMENT BY 1;
CREATE SEQUENCE [dbo].[Seq_SdlProducts] AS int START WITH 1 INCREMENT BY 1;
CREATE SEQUENCE [dbo].[Seq_SdlProductTypes] AS int START WITH 1 INCREMENT BY 1;
CREATE SEQUENCE [dbo].[Seq_SdlPurchaseOrderDetail] AS int START WITH 1 INCREMENT BY 1;
CREATE SEQUENCE [dbo].[Seq_SdlPurchaseOrderHeader] AS int START WITH 1 INCREMENT BY 1;
CREATE SEQUENCE [dbo].[Seq_SdlRateNames] AS int START WITH 1 INCREMENT BY 1;
CREATE SEQUENCE [dbo].[Seq_SdlRecipeProductsQty] AS int START WITH 1 INCREMENT BY 1;
CREATE SEQUENCE [dbo].[Seq_SdlReferals] AS int START WITH 1 INCREMENT BY 1;
CREATE SEQUENCE [dbo].[Seq_SdlReservationReasons] AS int START WITH 1 INCREMENT BY 1;
CREATE SEQUENCE [dbo].[Seq_SdlReservationStatuses] AS int START WITH 1 INCREMENT BY 1;
CREATE SEQUENCE [dbo].[Seq_SdlReservationText3s] AS int START WITH 1 INCREMENT BY 1;
CREATE SEQUENCE [dbo].[Seq_SdlReservationTypes] AS int START WITH 1 INCREMENT BY 1;
CREATE SEQUENCE [dbo].[Seq_SdlSalesProductTypes] AS int START WITH 1 INCREMENT BY 1;
CREATE SEQUENCE [dbo].[Seq_SdlSalesSubCategories] AS int START WITH 1 INCREMENT BY 1;
CREATE SEQUENCE [dbo].[Seq_SdlStockLoss] AS int START WITH 1 INCREMENT BY 1;
CREATE SEQUENCE [dbo].[Seq_SdlStockSchedule] AS int START WITH 1 INCREMENT BY 1;
CREATE SEQUENCE [dbo].[Seq_SdlStockTake] AS int START WITH 1 INCREMENT BY 1;
CREATE SEQUENCE [dbo].[Seq_SdlStockTransfer] AS int START WITH 1 INCREMENT BY 1;
CREATE SEQUENCE [dbo].[Seq_SdlStorageAreas] AS int START WITH 1 INCREMENT BY 1;
CREATE SEQUENCE [dbo].[Seq_SdlSubCategories] AS int START WITH 1 INCREMENT BY 1;
CREATE SEQUENCE [dbo].[Seq_SdlTaxes] AS int START WITH 1 INCREMENT BY 1;
CREATE SEQUENCE [dbo].[Seq_SdlTitles] AS int START WITH 1 INCREMENT BY 1;
CREATE SEQUENCE [dbo].[Seq_SdMonthRates] AS int START WITH 1 INCREMENT BY 1;
CREATE SEQUENCE [dbo].[Seq_SdPosTabs] AS int START WITH 1 INCREMENT BY 1;
CREATE SEQUENCE [dbo].[Seq_SdPOSTerminals] AS int START WITH 1 INCREMENT BY 1;
CREATE SEQUENCE [dbo].[Seq_SdQuotes] AS int START WITH 1 INCREMENT BY 1;
CREATE SEQUENCE [dbo].[Seq_SdQuoteTransactions] AS int START WITH 1 INCREMENT BY 1;
CREATE SEQUENCE [dbo].[Seq_SdReceipts] AS int START WITH 1 INCREMENT BY 1;
CREATE SEQUENCE [dbo].[Seq_SdReservationCorrespondenceLog] AS int START WITH 1 INCREMENT BY 1;
CREATE SEQUENCE [dbo].[Seq_SdReservations] AS int START WITH 1 INCREMENT BY 1;
CREATE SEQUENCE [dbo].[Seq_SdSalesRecon] AS int START WITH 1 INCREMENT BY 1;
CREATE SEQUENCE [dbo].[Seq_SdTransactions] AS int START WITH 1 INCREMENT BY 1;
CREATE SEQUENCE [dbo].[Seq_SdUsers] AS int START WITH 1 INCREMENT BY 1;
CREATE SEQUENCE [dbo].[Seq_SdVenues] AS int START WITH 1 INCREMENT BY 1;
CREATE SEQUENCE [dbo].[Seq_SlipQueue] AS int START WITH 1 INCREMENT BY 1;
CREATE SEQUENCE [dbo].[Seq_SsScripts] AS int START WITH 1 INCREMENT BY 1;
CREATE SEQUENCE [dbo].[Seq_SXCashUps] AS int START WITH 1 INCREMENT BY 1;
CREATE SEQUENCE [dbo].[Seq_SxCategoryStorageArea] AS int START WITH 1 INCREMENT BY 1;
CREATE SEQUENCE [dbo].[Seq_SxConsCashup] AS int START WITH 1 INCREMENT BY 1;
CREATE SEQUENCE [dbo].[Seq_SxContactProfileInstance] AS int START WITH 1 INCREMENT BY 1;
CREATE SEQUENCE [dbo].[Seq_SxInvoiceTransaction] AS int START WITH 1 INCREMENT BY 1;
CREATE SEQUENCE [dbo].[Seq_SXLedgerTrans] AS int START WITH 1 INCREMENT BY 1;
CREATE SEQUENCE [dbo].[Seq_SxLevyTax] AS int START WITH 1 INCREMENT BY 1;
CREATE SEQUENCE [dbo].[Seq_SxPOSRateRules] AS int START WITH 1 INCREMENT BY 1;
CREATE SEQUENCE [dbo].[Seq_SxProductTypeTax] AS int START WITH 1 INCREMENT BY 1;
CREATE SEQUENCE [dbo].[Seq_SxRateNameLevy] AS int START WITH 1 INCREMENT BY 1;
CREATE SEQUENCE [dbo].[Seq_SxReservationBillAccounts] AS int START WITH 1 INCREMENT BY 1;
CREATE SEQUENCE [dbo].[Seq_SxReservationContacts] AS int START WITH 1 INCREMENT BY 1;
CREATE SEQUENCE [dbo].[Seq_SxSalesCategoryProducts] AS int START WITH 1 INCREMENT BY 1;
GO

INSERT INTO [dbo].[SsSequences] ([TableName], [NextValue]) VALUES
    ('AutomatedReportsSent', 1),
    ('GarletorAccountTypes', 1),
    ('GarletorContactText1s', 1),
    ('GarletorContactText2s', 1),
    ('GarletorExpenseTypes', 1),
    ('GarletorGLCodes', 1),
    ('GarletorGoodsOnHand', 1),
    ('GarletorGoodsReceivedDetail', 1),
    ('GarletorGoodsReceivedHeader', 1),
    ('GarletorGoodsReturnedDetail', 1),
    ('GarletorIssuedStock', 1),
    ('GarletorLevies', 1),
    ('GarletorMarketCategories', 1),
    ('GarletorMonthlySuspense', 1),
    ('GarletorPastelMappings', 1),
    ('GarletorPaymentTypes', 1),
    ('GarletorPOSRevenueCentres', 1),
    ('GarletorProducts', 1),
    ('GarletorProductTypes', 1),
    ('GarletorProvinces', 1),
    ('GarletorPurchaseOrderDetail', 1),
    ('GarletorPurchaseOrderHeader', 1),
    ('GarletorRateNames', 1),
    ('GarletorRecipeProductsQty', 1),
    ('GarletorReferals', 1),
    ('GarletorReservationReasons', 1),
    ('GarletorReservationStatuses', 1),
    ('GarletorReservationText3s', 1),
    ('GarletorReservationTypes', 1),
    ('GarletorSalesProductTypes', 1),
    ('GarletorSalesSubCategories', 1),
    ('GarletorStockLoss', 1),
    ('GarletorStockSchedule', 1),
    ('GarletorStockTake', 1),
    ('GarletorStockTransfer', 1),
    ('GarletorStorageAreas', 1),
    ('GarletorSubCategories', 1),
    ('GarletorTaxes', 1),
    ('GuestOnlineComments', 1),
    ('SdAccounts', 1),
    ('SdClosingStock', 1),
    ('SdClosingStockData', 1),
    ('SdClosingStockList', 1),
    ('SdClosingStockOnHandData', 1),
    ('SdContacts', 1),
    ('SdCustomRates', 1),
    ('SdHotelDetails', 1),
    ('SdInvoices', 1),
    ('SdlAccountingExports', 1),
    ('SdlAccountTypes', 1),
    ('SdlAutomatedReports', 1),
    ('SdlConferenceTypes', 1),
    ('SdlContactTypes', 1),
    ('SdlExpenseTypes', 1),
    ('SdlGLCodes', 1),
    ('SdlGoodsOnHand', 1),
    ('SdlGoodsReceivedDetail', 1),
    ('SdlGoodsReceivedHeader', 1),
    ('SdlGoodsReturnedDetail', 1),
    ('SdlHousekeepingLocations', 1),
    ('SdlIssuedStock', 1),
    ('SdlLanguages', 1),
    ('SdlLevies', 1),
    ('SdlMarketCategories', 1),
    ('SdlMonthEnds', 1),
    ('SdlMonthlySuspense', 1),
    ('SdlPastelMappings', 1),
    ('SdlPaymentTypes', 1),
    ('SdlPOSRevenueCentres', 1),
    ('SdlProducts', 1),
    ('SdlProductTypes', 1),
    ('SdlPurchaseOrderDetail', 1),
    ('SdlPurchaseOrderHeader', 1),
    ('SdlRateNames', 1),
    ('SdlRecipeProductsQty', 1),
    ('SdlReferals', 1),
    ('SdlReservationReasons', 1),
    ('SdlReservationStatuses', 1),
    ('SdlReservationText3s', 1),
    ('SdlReservationTypes', 1),
    ('SdlSalesProductTypes', 1),
    ('SdlSalesSubCategories', 1),
    ('SdlStockLoss', 1),
    ('SdlStockSchedule', 1),
    ('SdlStockTake', 1),
    ('SdlStockTransfer', 1),
    ('SdlStorageAreas', 1),
    ('SdlSubCategories', 1),
    ('SdlTaxes', 1),
    ('SdlTitles', 1),
    ('SdMonthRates', 1),
    ('SdPosTabs', 1),
    ('SdPOSTerminals', 1),
    ('SdQuotes', 1),
    ('SdQuoteTransactions', 1),
    ('SdReceipts', 1),
    ('SdReservationCorrespondenceLog', 1),
    ('SdReservations', 1),
    ('SdSalesRecon', 1),
    ('SdTransactions', 1),
    ('SdUsers', 1),
    ('SdVenues', 1),
    ('SlipQueue', 1),
    ('SsScripts', 1),
    ('SXCashUps', 1),
    ('SxCategoryStorageArea', 1),
    ('SxConsCashup', 1),
    ('SxContactProfileInstance', 1),
    ('SxInvoiceTransaction', 1),
    ('SXLedgerTrans', 1),
    ('SxLevyTax', 1),
    ('SxPOSRateRules', 1),
    ('SxProductTypeTax', 1),
    ('SxRateNameLevy', 1),
    ('SxReservationBillAccounts', 1),
    ('SxReservationContacts', 1),
    ('SxSalesCategoryProducts', 1)
GO
