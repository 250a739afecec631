-- The tables, columns and sequences that the parts' SQL names, in T-SQL. The property server
-- applies this file to an empty database at start (README); the parts' own scripts (DBScripts)
-- change the tables from there. Bit columns default to 0 (IsActive to 1). Every table has a
-- sequence Seq_<table> and its row in SsSequences,
-- which SdlSequence.GetNextValue hands out.

CREATE TABLE [dbo].[AutomatedReportsSent] (
    [AutomatedReportID] int NULL,
    [AutomatedReportType] int NULL,
    [DateCreated] datetime NULL,
    [DateSent] datetime NULL,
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
    [Weekdays] nvarchar(255) NULL,
    [tAutomatedReportID] int NULL,
    [tDateSent] datetime NULL,
    [tReportName] nvarchar(255) NULL
)
GO

CREATE SYNONYM [dbo].[GarletorAccountingExports] FOR [dbo].[SdlAccountingExports]
GO

CREATE SYNONYM [dbo].[GarletorAccountTypes] FOR [dbo].[SdlAccountTypes]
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

CREATE SYNONYM [dbo].[GarletorExpenseTypes] FOR [dbo].[SdlExpenseTypes]
GO

CREATE SYNONYM [dbo].[GarletorGLCodes] FOR [dbo].[SdlGLCodes]
GO

CREATE SYNONYM [dbo].[GarletorGoodsOnHand] FOR [dbo].[SdlGoodsOnHand]
GO

CREATE SYNONYM [dbo].[GarletorGoodsReceivedDetail] FOR [dbo].[SdlGoodsReceivedDetail]
GO

CREATE SYNONYM [dbo].[GarletorGoodsReceivedHeader] FOR [dbo].[SdlGoodsReceivedHeader]
GO

CREATE SYNONYM [dbo].[GarletorGoodsReturnedDetail] FOR [dbo].[SdlGoodsReturnedDetail]
GO

CREATE SYNONYM [dbo].[GarletorIssuedStock] FOR [dbo].[SdlIssuedStock]
GO

CREATE SYNONYM [dbo].[GarletorLevies] FOR [dbo].[SdlLevies]
GO

CREATE SYNONYM [dbo].[GarletorMarketCategories] FOR [dbo].[SdlMarketCategories]
GO

CREATE SYNONYM [dbo].[GarletorMonthEnds] FOR [dbo].[SdlMonthEnds]
GO

CREATE SYNONYM [dbo].[GarletorMonthlySuspense] FOR [dbo].[SdlMonthlySuspense]
GO

CREATE SYNONYM [dbo].[GarletorPastelMappings] FOR [dbo].[SdlPastelMappings]
GO

CREATE SYNONYM [dbo].[GarletorPaymentTypes] FOR [dbo].[SdlPaymentTypes]
GO

CREATE SYNONYM [dbo].[GarletorPOSRevenueCentres] FOR [dbo].[SdlPOSRevenueCentres]
GO

CREATE SYNONYM [dbo].[GarletorProducts] FOR [dbo].[SdlProducts]
GO

CREATE SYNONYM [dbo].[GarletorProductTypes] FOR [dbo].[SdlProductTypes]
GO

CREATE TABLE [dbo].[GarletorProvinces] (
    [Name] nvarchar(255) NULL,
    [ProvinceID] int NULL,
    [CountryID] int NULL
)
GO

CREATE SYNONYM [dbo].[GarletorPurchaseOrderDetail] FOR [dbo].[SdlPurchaseOrderDetail]
GO

CREATE SYNONYM [dbo].[GarletorPurchaseOrderHeader] FOR [dbo].[SdlPurchaseOrderHeader]
GO

CREATE SYNONYM [dbo].[GarletorRateNames] FOR [dbo].[SdlRateNames]
GO

CREATE SYNONYM [dbo].[GarletorRecipeProductsQty] FOR [dbo].[SdlRecipeProductsQty]
GO

CREATE SYNONYM [dbo].[GarletorReferals] FOR [dbo].[SdlReferals]
GO

CREATE SYNONYM [dbo].[GarletorReservationReasons] FOR [dbo].[SdlReservationReasons]
GO

CREATE SYNONYM [dbo].[GarletorReservationStatuses] FOR [dbo].[SdlReservationStatuses]
GO

CREATE SYNONYM [dbo].[GarletorReservationText3s] FOR [dbo].[SdlReservationText3s]
GO

CREATE SYNONYM [dbo].[GarletorReservationTypes] FOR [dbo].[SdlReservationTypes]
GO

CREATE SYNONYM [dbo].[GarletorSalesProductTypes] FOR [dbo].[SdlSalesProductTypes]
GO

CREATE SYNONYM [dbo].[GarletorSalesSubCategories] FOR [dbo].[SdlSalesSubCategories]
GO

CREATE SYNONYM [dbo].[GarletorStockLoss] FOR [dbo].[SdlStockLoss]
GO

CREATE SYNONYM [dbo].[GarletorStockSchedule] FOR [dbo].[SdlStockSchedule]
GO

CREATE SYNONYM [dbo].[GarletorStockTake] FOR [dbo].[SdlStockTake]
GO

CREATE SYNONYM [dbo].[GarletorStockTransfer] FOR [dbo].[SdlStockTransfer]
GO

CREATE SYNONYM [dbo].[GarletorStorageAreas] FOR [dbo].[SdlStorageAreas]
GO

CREATE SYNONYM [dbo].[GarletorSubCategories] FOR [dbo].[SdlSubCategories]
GO

CREATE SYNONYM [dbo].[GarletorTaxes] FOR [dbo].[SdlTaxes]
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
    [AccountNumber] nvarchar(255) NULL,
    [AccountTypeID] int NULL,
    [AddressPostalCntryID] int NULL,
    [AddressWorkCntryID] int NULL,
    [BuyerInvoiceType] int NULL,
    [Comment] nvarchar(255) NULL,
    [ConfDepositPercentage] decimal(18, 4) NULL,
    [ContactID] int NULL,
    [CountryID] int NULL,
    [DepositPercentage] decimal(18, 4) NULL,
    [Email] nvarchar(255) NULL,
    [FaxNumberWork] nvarchar(255) NULL,
    [IsActive] bit NULL DEFAULT ((1)),
    [Link] nvarchar(255) NULL,
    [NAME] nvarchar(255) NULL,
    [TelNumberWork] nvarchar(255) NULL,
    [UserName] nvarchar(255) NULL,
    [VATRegNo] nvarchar(255) NULL,
    [AddressPostalAddress] nvarchar(255) NULL,
    [AddressPostalCity] nvarchar(255) NULL,
    [AddressPostalCode] nvarchar(255) NULL,
    [AddressPostalProv] nvarchar(255) NULL,
    [AddrWebURL] nvarchar(255) NULL,
    [TelNumberCell] nvarchar(255) NULL,
    [Commission] decimal(18, 4) NULL
)
GO

CREATE TABLE [dbo].[SdClosingStock] (
    [ClosingStockID] int NULL,
    [ClosingStockListID] int NULL,
    [CostValue] money NULL,
    [DayEndID] int NULL,
    [ProductID] int NULL,
    [StorageAreaID] int NULL,
    [Units] decimal(18, 4) NULL
)
GO

CREATE TABLE [dbo].[SdClosingStockData] (
    [ClosingStockDataID] int NULL,
    [ClosingStockListID] int NULL
)
GO

CREATE TABLE [dbo].[SdClosingStockList] (
    [ClosingStockListID] int NULL,
    [DateCreated] datetime NULL,
    [SalesReconID] int NULL,
    [UserID] int NULL
)
GO

CREATE TABLE [dbo].[SdClosingStockOnHandData] (
    [BalanceAvail] money NULL,
    [ClosingStockDataID] int NULL,
    [ClosingStockListID] int NULL,
    [DateTimeReceived] datetime NULL,
    [ProductID] int NULL,
    [StorageAreaID] int NULL,
    [UnitCost] money NULL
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
    [ContactText1ID] int NULL,
    [ContactText2ID] int NULL,
    [ContactTypeID] int NULL,
    [CountryID] int NULL,
    [DateCreated] datetime NULL,
    [EmailAddress] nvarchar(255) NULL,
    [FirstName] nvarchar(255) NULL,
    [GuestConsent] bit NULL DEFAULT ((0)),
    [IDNo] nvarchar(255) NULL,
    [IsActive] bit NULL DEFAULT ((1)),
    [LastName] nvarchar(255) NULL,
    [LanguageID] int NULL,
    [Name] nvarchar(255) NULL,
    [PassportNo] nvarchar(255) NULL,
    [RedFlag] bit NULL DEFAULT ((0)),
    [SdContacts] nvarchar(255) NULL,
    [StatusComment] nvarchar(max) NULL,
    [TelNumberCell] nvarchar(255) NULL,
    [TelNumberWork] nvarchar(255) NULL,
    [TitleID] int NULL,
    [AddressHomeAddress] nvarchar(255) NULL,
    [AddressHomeCity] nvarchar(255) NULL,
    [AddressHomeCntry] nvarchar(255) NULL,
    [AddressHomeCode] nvarchar(255) NULL,
    [AddressHomeProv] nvarchar(255) NULL,
    [AddressPostalAddress] nvarchar(255) NULL,
    [AddressPostalCity] nvarchar(255) NULL,
    [AddressPostalCntry] nvarchar(255) NULL,
    [AddressPostalCntryID] int NULL,
    [AddressPostalCode] nvarchar(255) NULL,
    [BuyerInvoiceType] int NULL,
    [Comment] nvarchar(max) NULL,
    [FaxNumberHome] nvarchar(255) NULL,
    [FaxNumberWork] nvarchar(255) NULL,
    [TelNumberHome] nvarchar(255) NULL,
    [VenueID] int NULL
)
GO

CREATE TABLE [dbo].[SdCustomRates] (
    [Adult1] decimal(18, 4) NULL,
    [Adult2] decimal(18, 4) NULL,
    [Adult3] decimal(18, 4) NULL,
    [Adult4] decimal(18, 4) NULL,
    [Adult5] decimal(18, 4) NULL,
    [Adult6] decimal(18, 4) NULL,
    [Adult7] decimal(18, 4) NULL,
    [Adult8] decimal(18, 4) NULL,
    [Adult9p] decimal(18, 4) NULL,
    [Adultpp] decimal(18, 4) NULL,
    [Child1] decimal(18, 4) NULL,
    [Child1pp] decimal(18, 4) NULL,
    [Child2] decimal(18, 4) NULL,
    [Child2pp] decimal(18, 4) NULL,
    [Child3] decimal(18, 4) NULL,
    [Child3pp] decimal(18, 4) NULL,
    [CustomRateID] int NULL,
    [PackageName] nvarchar(255) NULL,
    [RateType] int NULL,
    [Unit] decimal(18, 4) NULL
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
    [IsProforma] bit NULL DEFAULT ((0)),
    [IssueDate] datetime NULL,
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
    [DateCreated] datetime NULL DEFAULT (getdate()),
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
    [ReportOptionsJson] nvarchar(max) NULL,
    [StartBefore] bit NULL DEFAULT ((0)),
    [StartDays] int NULL,
    [Time] nvarchar(255) NULL,
    [Weekdays] nvarchar(255) NULL,
    [tAutomatedReportID] int NULL,
    [tDateSent] datetime NULL,
    [tReportName] nvarchar(255) NULL
)
GO

CREATE TABLE [dbo].[SdlConferenceTypes] (
    [ConferenceTypeID] int NULL,
    [Name] nvarchar(255) NULL,
    [IsActive] bit NULL DEFAULT ((1))
)
GO

CREATE TABLE [dbo].[SdlContactTypes] (
    [ContactTypeID] int NULL,
    [Name] nvarchar(255) NULL
)
GO

CREATE TABLE [dbo].[SdlExpenseTypes] (
    [Description] nvarchar(max) NULL,
    [ExpenseTypeID] int NULL,
    [IsActive] bit NULL DEFAULT ((1)),
    [Name] nvarchar(255) NULL,
    [RepByEffDate] bit NULL DEFAULT ((0)),
    [ShowRefund] bit NULL DEFAULT ((0))
)
GO

CREATE TABLE [dbo].[SdlGLCodes] (
    [CategoryID] int NULL,
    [ExpenseTypeID] int NULL,
    [GLAccount] nvarchar(255) NULL,
    [GLAccountDescription] nvarchar(255) NULL,
    [GLAccountType] int NULL,
    [GLAccountTypeID] int NULL,
    [GLCodeID] int NULL,
    [IsNonAccom] bit NULL DEFAULT ((0)),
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
    [GoodsOnHandID] int IDENTITY(1,1) NOT NULL,
    [ProductID] int NULL,
    [StorageAreaID] int NULL,
    [UnitCost] money NULL
)
GO

CREATE TABLE [dbo].[SdlGoodsReceivedDetail] (
    [Discount] money NULL,
    [GoodsID] int NULL,
    [GoodsOnHand] decimal(18, 4) NULL,
    [MeasurementID] int NULL,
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
    [CurrencyNumber] int NULL,
    [DateCreated] datetime NULL,
    [DateTimeReceived] datetime NULL,
    [DeliveryCost] money NULL,
    [DeliveryCostInclTax] money NULL,
    [DeliveryCostTaxAmount] money NULL,
    [DiscountAmount] money NULL,
    [DiscountIncTax] money NULL,
    [ForeignRate] decimal(18, 4) NULL,
    [InvoiceAmount] money NULL,
    [InvoiceNumber] nvarchar(255) NULL,
    [InvoiceTaxPerc] decimal(18, 4) NULL,
    [InvTaxTotal] money NULL,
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
    [LocationID] int NULL,
    [Name] nvarchar(255) NULL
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
    [StorageAreaID] int NULL,
    [UserIDIssued] int NULL
)
GO

CREATE TABLE [dbo].[SdlLanguages] (
    [LanguageID] int NULL,
    [Name] nvarchar(255) NULL
)
GO

CREATE TABLE [dbo].[SdlLevies] (
    [AccomOnly] bit NULL DEFAULT ((0)),
    [Amount] decimal(18, 4) NULL,
    [AmountType] int NULL,
    [Description] nvarchar(max) NULL,
    [IsActive] bit NULL DEFAULT ((1)),
    [LevyID] int NULL,
    [Name] nvarchar(255) NULL
)
GO

CREATE TABLE [dbo].[SdlMarketCategories] (
    [MarketCategoryID] int NULL,
    [Name] nvarchar(255) NULL,
    [IsActive] bit NULL DEFAULT ((1))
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
    [TB_Deposit] money NULL,
    [TB_GuestLedgerClosingBalance] money NULL,
    [TB_GuestLedgerOpeningBalance] money NULL,
    [TB_HotelClosingBalance] money NULL,
    [TB_HotelOpeningBalance] money NULL,
    [TB_NonRevenue] money NULL,
    [TB_Opening] money NULL,
    [TB_Revenue] money NULL,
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
    [Description] nvarchar(max) NULL,
    [DispSelection] bit NULL DEFAULT ((0)),
    [IsActive] bit NULL DEFAULT ((1)),
    [Name] nvarchar(255) NULL,
    [PaymentTypeID] int NULL,
    [ProductTypeID] int NULL,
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
    [BarCode] nvarchar(255) NULL,
    [CategoryID2] int NULL,
    [CategoryID3] int NULL,
    [CategoryID4] int NULL,
    [CategoryID5] int NULL,
    [ChargeOnArrival] bit NULL DEFAULT ((0)),
    [CostPrice] money NULL,
    [Description] nvarchar(max) NULL,
    [DisplaySequence] int NULL,
    [ExcludeFromSurveys] bit NULL DEFAULT ((0)),
    [IsActive] bit NULL DEFAULT ((1)),
    [IsBulkProduct] bit NULL DEFAULT ((0)),
    [IsGeneralExpense] bit NULL DEFAULT ((0)),
    [IsHidden] bit NULL DEFAULT ((0)),
    [IsRecipe] bit NULL DEFAULT ((0)),
    [IsSmallProduct] bit NULL DEFAULT ((0)),
    [IsTaxable] bit NULL DEFAULT ((0)),
    [LocationID] int NULL,
    [MasterProductID] int NULL,
    [MealCategoryID] int NULL,
    [MeasurementTypeID] int NULL,
    [Name] nvarchar(255) NULL,
    [Price] money NULL,
    [ProductID] int NULL,
    [ProductStatusID] int NULL,
    [ProductTypeID] int NULL,
    [ProfitMargin] decimal(18, 4) NULL,
    [ReOrderLevel] decimal(18, 4) NULL,
    [SalesQuantity] decimal(18, 4) NULL,
    [ScaleProdID] int NULL,
    [SmallUnitProductID] int NULL,
    [StockItem] bit NULL DEFAULT ((0)),
    [SubCategoryID] int NULL,
    [TelExt] nvarchar(255) NULL,
    [IsActivitarActivity] bit NULL DEFAULT ((0)),
    [RateNameID] int NULL,
    [RRP] money NULL
)
GO

CREATE TABLE [dbo].[SdlProductTypes] (
    [AlwaysVisible] bit NULL DEFAULT ((0)),
    [ChildPolicy] nvarchar(max) NULL,
    [Description] nvarchar(max) NULL,
    [DisplayDateTime] datetime NULL,
    [InternetDescription] nvarchar(max) NULL,
    [Is24Hours] bit NULL DEFAULT ((0)),
    [IsActive] bit NULL DEFAULT ((1)),
    [IsConferenceRoom] bit NULL DEFAULT ((0)),
    [IsGhostRoom] bit NULL DEFAULT ((0)),
    [IsMiniBar] bit NULL DEFAULT ((0)),
    [MaxPax] int NULL,
    [Name] nvarchar(255) NULL,
    [ProductTypeID] int NULL,
    [ProductTypeType] int NULL,
    [StorageAreas] nvarchar(255) NULL,
    [VideoLink] nvarchar(255) NULL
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
    [ConfOnlyRate] bit NULL DEFAULT ((0)),
    [Description] nvarchar(max) NULL,
    [IsActive] bit NULL DEFAULT ((1)),
    [IsChargeMonthlyRate] bit NULL DEFAULT ((0)),
    [IsPackage] bit NULL DEFAULT ((0)),
    [IsPackageInclusive] bit NULL DEFAULT ((0)),
    [LastDate] datetime NULL,
    [Name] nvarchar(255) NULL,
    [OtherChannels] bit NULL DEFAULT ((0)),
    [OwnWebsite] bit NULL DEFAULT ((0)),
    [RateNameID] int NULL
)
GO

CREATE TABLE [dbo].[SdlRecipeProductsQty] (
    [CostPrice] money NULL,
    [DateFrom] datetime NULL,
    [DateTo] datetime NULL,
    [ProductID] int NULL,
    [Qty] decimal(18, 4) NULL,
    [RecipeID] int NULL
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
    [FillColor] int NULL,
    [FontColor] int NULL,
    [IsActive] bit NULL DEFAULT ((1)),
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
    [Name] nvarchar(255) NULL,
    [ReservationTypeID] int NULL
)
GO

CREATE TABLE [dbo].[SdlSalesProductTypes] (
    [Description] nvarchar(max) NULL,
    [IsActive] bit NULL DEFAULT ((1)),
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
    [PosTabID] int NULL,
    [ProductID] int NULL,
    [Quantity] decimal(18, 4) NULL,
    [Reason] nvarchar(255) NULL,
    [SalesDepartmentID] int NULL,
    [StorageAreaID] int NULL,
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
    [Name] nvarchar(255) NULL,
    [IsActive] bit NULL DEFAULT ((1))
)
GO

CREATE TABLE [dbo].[SdlSubCategories] (
    [IsActive] bit NULL DEFAULT ((1)),
    [Name] nvarchar(255) NULL,
    [SubCategoryID] int NULL
)
GO

CREATE TABLE [dbo].[SdlTaxes] (
    [ESDTaxCategoryCode] nvarchar(255) NULL,
    [IsActive] bit NULL DEFAULT ((1)),
    [IsDefault] bit NULL DEFAULT ((0)),
    [Name] nvarchar(255) NULL,
    [Percentage] decimal(18, 4) NULL,
    [RuleActive] bit NULL DEFAULT ((0)),
    [RulePercentage] decimal(18, 4) NULL,
    [RuleRefNumber] int NULL,
    [TaxID] int NULL
)
GO

CREATE TABLE [dbo].[SdlTitles] (
    [Name] nvarchar(255) NULL,
    [TitleID] int NULL
)
GO

CREATE TABLE [dbo].[SdMonthRates] (
    [Adult1] nvarchar(max) NULL,
    [Adult2] nvarchar(max) NULL,
    [Adult3] nvarchar(max) NULL,
    [Adult4] nvarchar(max) NULL,
    [Adult5] nvarchar(max) NULL,
    [Adult6] nvarchar(max) NULL,
    [Adult7] nvarchar(max) NULL,
    [Adult8] nvarchar(max) NULL,
    [Adult9p] nvarchar(max) NULL,
    [Adultpp] nvarchar(max) NULL,
    [Child1] nvarchar(max) NULL,
    [Child1pp] nvarchar(max) NULL,
    [Child2] nvarchar(max) NULL,
    [Child2pp] nvarchar(max) NULL,
    [Child3] nvarchar(max) NULL,
    [Child3pp] nvarchar(max) NULL,
    [IsActive] bit NULL DEFAULT ((1)),
    [IsPackage] bit NULL DEFAULT ((0)),
    [MonthRateID] int NULL,
    [MonthVal] int NULL,
    [ProductID] int NULL,
    [ProductTypeID] int NULL,
    [Quantity] nvarchar(max) NULL,
    [RateNameID] int NULL,
    [RateType] int NULL,
    [Unit] nvarchar(max) NULL,
    [VenueID] int NULL,
    [YearVal] int NULL
)
GO

CREATE TABLE [dbo].[SdPosTabs] (
    [Covers] int NULL,
    [Closed] bit NULL DEFAULT ((0)),
    [DateCreated] datetime NULL,
    [ExternalAccountID] int NULL,
    [ExternalReservationID] int NULL,
    [IsDeleted] bit NULL DEFAULT ((0)),
    [Name] nvarchar(255) NULL,
    [Open_POSTerminalID] int NULL,
    [POSTabID] int NULL,
    [SdTransactions] nvarchar(255) NULL,
    [TableTypeID] int NULL,
    [UserID] int NULL,
    [ContactID] int NULL,
    [Closed_UserID] int NULL,
    [Closed_Date] datetime NULL,
    [DocketPrintCount] int NULL
)
GO

CREATE TABLE [dbo].[SdPOSTerminals] (
    [RevenueCentreID] int NULL,
    [RevGroup] nvarchar(255) NULL,
    [TerminalNo] nvarchar(255) NULL,
    [Description] nvarchar(255) NULL,
    [Printer] nvarchar(255) NULL
)
GO

CREATE TABLE [dbo].[SdQuotes] (
    [ContactID] int NULL,
    [DateArrival] datetime NULL,
    [DateDepart] datetime NULL,
    [IsWaitlist] bit NULL DEFAULT ((0)),
    [QuoteID] int NULL
)
GO

CREATE TABLE [dbo].[SdQuoteTransactions] (
    [AccountID] int NULL,
    [Amount] money NULL,
    [Comments] nvarchar(max) NULL,
    [DateCreated] datetime NULL,
    [DateEffective] datetime NULL,
    [LevyID] int NULL,
    [LevySource_TransactionID] int NULL,
    [ProductID] int NULL,
    [Quantity] decimal(18, 4) NULL,
    [QuoteID] int NULL,
    [QuoteTransactionID] int NULL,
    [RateNameID] int NULL,
    [ReservationID] int NULL,
    [Reversed_SalesReconID] int NULL,
    [Tax1] money NULL,
    [Tax1_TaxID] int NULL,
    [UnitPrice] money NULL,
    [UserID] int NULL
)
GO

CREATE TABLE [dbo].[SdReceipts] (
    [Comments] nvarchar(max) NULL,
    [DateCreated] datetime NULL,
    [ReceiptID] int NULL,
    [TransactionID] int NULL,
    [UserID] int NULL,
    [VenueID] int NULL
)
GO

CREATE TABLE [dbo].[SdReservationCorrespondenceLog] (
    [DateSent] datetime NULL,
    [EmailAddress] nvarchar(255) NULL,
    [LogEntryID] int NULL,
    [ReservationID] int NULL,
    [Subject] nvarchar(255) NULL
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
    [BookedBy_ContactID] int NULL,
    [Cancel_UserID] int NULL,
    [CancelDate] datetime NULL,
    [CancelReason] nvarchar(255) NULL,
    [CardType] nvarchar(255) NULL,
    [CCReported] bit NULL DEFAULT ((0)),
    [ChannelID] int NULL,
    [ChargeMaster] bit NULL DEFAULT ((0)),
    [Child1] int NULL,
    [Child2] int NULL,
    [Child3] int NULL,
    [CommissionRecalc] bit NULL DEFAULT ((0)),
    [Conf_ReservationID] int NULL,
    [ConferenceTypeID] int NULL,
    [ContactID] int NULL,
    [CRSFolio] nvarchar(255) NULL,
    [CurrencyRate] decimal(18, 4) NULL,
    [CustomDeposit] bit NULL DEFAULT ((0)),
    [CustomRateID] int NULL,
    [DateArrival] datetime NULL,
    [DateCreated] datetime NULL,
    [DateDepart] datetime NULL,
    [DepositAmount] money NULL,
    [DepositDate] datetime NULL,
    [DepositDateType] int NULL,
    [DepositNoDays] int NULL,
    [DepositPercentage] decimal(18, 4) NULL,
    [EndTime] nvarchar(255) NULL,
    [ETA] nvarchar(255) NULL,
    [ForceLongStayRule] bit NULL DEFAULT ((0)),
    [FromOwnWebsite] bit NULL DEFAULT ((0)),
    [FromVenueID] int NULL,
    [Group_ReservationID] int NULL,
    [GroupName] nvarchar(255) NULL,
    [HasVirtualCardPayment] bit NULL DEFAULT ((0)),
    [IntChecked] bit NULL DEFAULT ((0)),
    [IntTourOperatorID] int NULL,
    [Is24Hours] bit NULL DEFAULT ((0)),
    [IsActive] bit NULL DEFAULT ((1)),
    [IsAutoCancel] bit NULL DEFAULT ((0)),
    [IsConference] bit NULL DEFAULT ((0)),
    [IsConfRoom] bit NULL DEFAULT ((0)),
    [IsTentative] bit NULL DEFAULT ((0)),
    [KeyCardCreated] bit NULL DEFAULT ((0)),
    [MarketCategoryID] int NULL,
    [NoShow] bit NULL DEFAULT ((0)),
    [Other_AccountID] int NULL,
    [Payment_ContactID] int NULL,
    [POSBlock] bit NULL DEFAULT ((0)),
    [ProductID] int NULL,
    [RateNameID] int NULL,
    [RateTotal] money NULL,
    [ReferalID] int NULL,
    [Remarks] nvarchar(max) NULL,
    [ReservationID] int NULL,
    [ReservationReasonID] int NULL,
    [ReservationStatusID] int NULL,
    [ReservationText3ID] int NULL,
    [ReservationTypeID] int NULL,
    [Responsible_UserID] int NULL,
    [Restored_ReservationID] int NULL,
    [StartTime] nvarchar(255) NULL,
    [SurveyManualControl] bit NULL DEFAULT ((0)),
    [SurveyUploaded] bit NULL DEFAULT ((0)),
    [TempStorage] bit NULL DEFAULT ((0)),
    [UserField1] nvarchar(255) NULL,
    [UserField3] nvarchar(255) NULL,
    [UserID] int NULL,
    [VCCCardNumber] nvarchar(255) NULL,
    [VCCChargedAmount] money NULL,
    [VCCChargeEndDate] datetime NULL,
    [VCCChargeStartDate] datetime NULL,
    [VCCExpireDate] datetime NULL,
    [VCCMaxAmount] money NULL,
    [VCCSeriesCode] nvarchar(255) NULL,
    [VenueID] int NULL,
    [Voucher] nvarchar(255) NULL,
    [WebGUID] uniqueidentifier NULL,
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
    [TB_Deposit] money NULL,
    [TB_GuestLedgerClosingBalance] money NULL,
    [TB_GuestLedgerOpeningBalance] money NULL,
    [TB_HotelClosingBalance] money NULL,
    [TB_HotelOpeningBalance] money NULL,
    [TB_NonRevenue] money NULL,
    [TB_Opening] money NULL,
    [TB_Revenue] money NULL,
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
    [Debtors_DayEnd] money NULL DEFAULT ((0)),
    [ExcludeMonthEnds] bit NULL DEFAULT ((0)),
    [ExpenseTypeID] int NULL,
    [ForexAmount] money NULL,
    [ForexCurrencyID] int NULL,
    [ForexSymbol] nvarchar(255) NULL,
    [InHouse_DayEnd] money NULL DEFAULT ((0)),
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
    [WriteOff_InvoiceID] int NULL,
    [ZapperID] nvarchar(255) NULL,
    [Adults] int NULL,
    [Child1] int NULL,
    [Child2] int NULL,
    [Child3] int NULL,
    [IsOpenBalance] bit NULL DEFAULT ((0)),
    [IsPOSDouble] bit NULL DEFAULT ((0)),
    [MainTerminalRevenueCentreID] int NULL,
    [PackageID] int NULL,
    [RateNameID] int NULL,
    [RateType] int NULL,
    [ReceiptID] int NULL,
    [Room_ProductID] int NULL,
    [TaxLabel] nvarchar(255) NULL,
    [Tip_UserID] int NULL,
    [IsPOSPrinted] bit NULL DEFAULT ((0))
)
GO

CREATE TABLE [dbo].[SdUsers] (
    [FirstName] nvarchar(255) NULL,
    [FloatControl] bit NULL DEFAULT ((0)),
    [LastName] nvarchar(255) NULL,
    [SdUsers] nvarchar(255) NULL,
    [UserID] int NULL,
    [Username] nvarchar(255) NULL,
    [FloatAmount] money NULL,
    [IsActive] bit NULL DEFAULT ((1))
)
GO

CREATE TABLE [dbo].[SdVenues] (
    [AccAnalysisTypeDescription] nvarchar(255) NULL,
    [AccountID] int NULL,
    [AccountNumber] nvarchar(255) NULL,
    [AccountingAnalysisTypeID] nvarchar(255) NULL,
    [AccountingCompanyName] nvarchar(255) NULL,
    [AccountingSystemType] int NULL,
    [ActivateForeignCurrency] bit NULL DEFAULT ((0)),
    [ActivateMajesticInterface] nvarchar(255) NULL,
    [ActivateSurveyInterface] nvarchar(255) NULL,
    [ActiveOutsInPOS] bit NULL DEFAULT ((0)),
    [AddressPostalAddress] nvarchar(max) NULL,
    [AddressPostalCity] nvarchar(max) NULL,
    [AddressPostalCntryID] int NULL,
    [AddressPostalCode] nvarchar(max) NULL,
    [AddressPostalProv] nvarchar(max) NULL,
    [AddressWorkAddress] nvarchar(max) NULL,
    [AddressWorkCity] nvarchar(max) NULL,
    [AddressWorkCntryID] int NULL,
    [AddressWorkCode] nvarchar(max) NULL,
    [AddressWorkProv] nvarchar(max) NULL,
    [AdminFirstName] nvarchar(255) NULL,
    [AdminLastName] nvarchar(255) NULL,
    [AirportCode] nvarchar(255) NULL,
    [AirportName] nvarchar(255) NULL,
    [AllocateSupervisorPaymentsToWaiter] bit NULL DEFAULT ((0)),
    [AllocationDays] tinyint NULL DEFAULT ((0)),
    [AllowCRSHistory] bit NULL DEFAULT ((0)),
    [AllowCheckOutWithoutPayments] bit NULL DEFAULT ((0)),
    [AllowDuplicateKeyCards] bit NULL DEFAULT ((0)),
    [AllowInvoiceCancel] bit NULL DEFAULT ((0)),
    [AllowPayLater] bit NULL DEFAULT ((0)),
    [AllowSMSWebservice] bit NULL DEFAULT ((0)),
    [AllowTransEditAny] bit NULL DEFAULT ((0)),
    [AllowTransReverseAny] bit NULL DEFAULT ((0)),
    [AlternativeCurrencyName] nvarchar(255) NULL,
    [AmountAcquired] money NULL,
    [AnniversaryEmailSubject] nvarchar(255) NULL,
    [AnniversaryMessage] nvarchar(max) NULL,
    [AttachPhotoButtonText] nvarchar(max) NULL,
    [Attractions] nvarchar(255) NULL,
    [AutoCancelReservations] bit NULL DEFAULT ((0)),
    [AutoInvPostedDebtorsFromPOS] bit NULL DEFAULT ((0)),
    [AutoInvoiceBanking] bit NULL DEFAULT ((0)),
    [AutoInvoiceCancel] bit NULL DEFAULT ((0)),
    [AutoInvoicePackage] bit NULL DEFAULT ((0)),
    [AutoLogoutTime] int NULL,
    [AutoMoveTempBookings] nvarchar(255) NULL,
    [AutoSendAccomConfirmation] bit NULL DEFAULT ((0)),
    [AutoSendConfConfirmation] bit NULL DEFAULT ((0)),
    [AutomateTransactions] bit NULL DEFAULT ((0)),
    [AutomateTransactionsAtDayEnd] bit NULL DEFAULT ((0)),
    [AutomatedEmailMessage] nvarchar(max) NULL,
    [AutomatedNotifyEmail1] nvarchar(255) NULL,
    [AutomatedNotifyEmail2] nvarchar(255) NULL,
    [BDCReviewUserID] int NULL,
    [BOSinCMS] bit NULL DEFAULT ((0)),
    [BOSinRES] bit NULL DEFAULT ((0)),
    [BackupSetting] int NULL,
    [BadDebtTaxCode] int NULL,
    [BankAccountHolder] nvarchar(255) NULL,
    [BankAccountNumber] nvarchar(255) NULL,
    [BankAccountTypeID] int NULL,
    [BankBranchCode] nvarchar(255) NULL,
    [BankBranchName] nvarchar(255) NULL,
    [BankName] nvarchar(255) NULL,
    [BankSwiftCode] nvarchar(255) NULL,
    [BirthdayEmailSubject] nvarchar(255) NULL,
    [BirthdayMessage] nvarchar(max) NULL,
    [BlockPos] bit NULL DEFAULT ((0)),
    [BookingComVenueName] nvarchar(255) NULL,
    [BookingcomMessage] nvarchar(max) NULL,
    [BreakfastEndTime] nvarchar(255) NULL,
    [BreakfastPrice] money NULL,
    [Brochure_ImageID] int NULL,
    [CCardCVVCode] nvarchar(255) NULL,
    [CCardExpMonth] tinyint NULL,
    [CCardExpYear] smallint NULL,
    [CCardHolderName] nvarchar(255) NULL,
    [CCardNumber] nvarchar(255) NULL,
    [CCardTypeID] int NULL,
    [CMSAutomateAccomChg] bit NULL DEFAULT ((0)),
    [CMSAutomateConfChg] bit NULL DEFAULT ((0)),
    [CMSStartMonday] bit NULL DEFAULT ((0)),
    [CMSTimeArrive] nvarchar(255) NULL,
    [CMSTimeDepart] nvarchar(255) NULL,
    [CRSActive] bit NULL DEFAULT ((0)),
    [CRSAddress] nvarchar(255) NULL,
    [CRSFullControl] nvarchar(255) NULL,
    [CRSTimerSpeed] nvarchar(255) NULL,
    [CalendarDisplay] nvarchar(255) NULL,
    [CancelResWithPayments] bit NULL DEFAULT ((0)),
    [CancellationPolicy] nvarchar(255) NULL,
    [CancellationPolicyConference] nvarchar(255) NULL,
    [CasualInvoiceBanking] bit NULL DEFAULT ((0)),
    [CasualInvoiceCancel] bit NULL DEFAULT ((0)),
    [CasualInvoicePackage] bit NULL DEFAULT ((0)),
    [CasualProformaBanking] bit NULL DEFAULT ((0)),
    [CasualProformaCancel] bit NULL DEFAULT ((0)),
    [CasualProformaPackage] bit NULL DEFAULT ((0)),
    [CheckInEmailSMSBody] nvarchar(max) NULL,
    [CheckInEmailSubject] nvarchar(255) NULL,
    [CheckOutWithoutInvoice] bit NULL DEFAULT ((0)),
    [Child1Text] nvarchar(max) NULL DEFAULT (('')),
    [Child2Text] nvarchar(max) NULL DEFAULT (('')),
    [Child3Text] nvarchar(max) NULL DEFAULT (('')),
    [ChildPolicy] nvarchar(255) NULL,
    [ChildPolicy2] nvarchar(255) NULL,
    [CommAutomate] bit NULL DEFAULT ((0)),
    [CommOnAccomOnly] bit NULL DEFAULT ((0)),
    [CommOnInvoice] bit NULL DEFAULT ((0)),
    [CompanyName] nvarchar(255) NULL,
    [CompanyRegNo] nvarchar(255) NULL,
    [CompanyStatementBanking] bit NULL DEFAULT ((0)),
    [CompanyStatementCancel] bit NULL DEFAULT ((0)),
    [ConfCompanyStatementBanking] bit NULL DEFAULT ((0)),
    [ConfCompanyStatementCancel] bit NULL DEFAULT ((0)),
    [ConfCreditNoteBanking] bit NULL DEFAULT ((0)),
    [ConfCreditNoteCancel] bit NULL DEFAULT ((0)),
    [ConfCreditNotePackage] bit NULL DEFAULT ((0)),
    [ConfDebtorInvoiceBanking] bit NULL DEFAULT ((0)),
    [ConfDebtorInvoiceCancel] bit NULL DEFAULT ((0)),
    [ConfDebtorInvoicePackage] bit NULL DEFAULT ((0)),
    [ConfDebtorProformaBanking] bit NULL DEFAULT ((0)),
    [ConfDebtorProformaCancel] bit NULL DEFAULT ((0)),
    [ConfDebtorProformaPackage] bit NULL DEFAULT ((0)),
    [ConfDepositAccomConfOnly] bit NULL DEFAULT ((0)),
    [ConfDepositBanking] bit NULL DEFAULT ((0)),
    [ConfDepositCancel] bit NULL DEFAULT ((0)),
    [ConfDepositDays] smallint NULL DEFAULT ((0)),
    [ConfDepositPackage] bit NULL DEFAULT ((0)),
    [ConfDepositPercentage] real NULL DEFAULT ((0)),
    [ConfGuestStatementBanking] bit NULL DEFAULT ((0)),
    [ConfGuestStatementCancel] bit NULL DEFAULT ((0)),
    [ConfInvoiceBanking] bit NULL DEFAULT ((0)),
    [ConfInvoiceCancel] bit NULL DEFAULT ((0)),
    [ConfInvoicePackage] bit NULL DEFAULT ((0)),
    [ConfPaymentDays] smallint NULL DEFAULT ((0)),
    [ConfPaymentPercentage] real NULL DEFAULT ((0)),
    [ConfProformaBanking] bit NULL DEFAULT ((0)),
    [ConfProformaCancel] bit NULL DEFAULT ((0)),
    [ConfProformaPackage] bit NULL DEFAULT ((0)),
    [ConfQuotationBanking] bit NULL DEFAULT ((0)),
    [ConfQuotationCancel] bit NULL DEFAULT ((0)),
    [ConfQuotationPackage] bit NULL DEFAULT ((0)),
    [ConfWaitlistBanking] bit NULL DEFAULT ((0)),
    [ConfWaitlistCancel] bit NULL DEFAULT ((0)),
    [ConfWaitlistPackage] bit NULL DEFAULT ((0)),
    [Conference_RateNameID] int NULL,
    [ConfirmCompanyDocumentID] int NULL,
    [ConfirmGroupCompanyDocumentID] int NULL,
    [ConfirmGroupGuestDocumentID] int NULL,
    [ConfirmGuestDocumentID] int NULL,
    [ContactDatabaseName] nvarchar(255) NULL,
    [ContactDatabaseServer] nvarchar(255) NULL,
    [ContactText1] nvarchar(max) NULL,
    [ContactText2] nvarchar(max) NULL,
    [ConvertCustomDocsPDF] bit NULL DEFAULT ((0)),
    [CreateNoteOnEGuestFormComplete] bit NULL DEFAULT ((0)),
    [CreateNoteOnGuestPreCheckIn] bit NULL DEFAULT ((0)),
    [CreateNoteOnManualPayment] bit NULL DEFAULT ((0)),
    [CreditNoteBanking] bit NULL DEFAULT ((0)),
    [CreditNoteCancel] bit NULL DEFAULT ((0)),
    [CreditNotePackage] bit NULL DEFAULT ((0)),
    [CurrencyNumber] int NULL,
    [CurrencySymbol] nvarchar(255) NULL,
    [DayEndPaymentsByCaptureDate] bit NULL DEFAULT ((0)),
    [DebtorInvoiceBanking] bit NULL DEFAULT ((0)),
    [DebtorInvoiceCancel] bit NULL DEFAULT ((0)),
    [DebtorInvoicePackage] bit NULL DEFAULT ((0)),
    [DebtorProformaBanking] bit NULL DEFAULT ((0)),
    [DebtorProformaCancel] bit NULL DEFAULT ((0)),
    [DebtorProformaPackage] bit NULL DEFAULT ((0)),
    [DefaultCMSCalenderView] int NULL,
    [DefaultCountryID] int NULL DEFAULT ((0)),
    [DefaultTitleID] int NULL DEFAULT ((0)),
    [DepositAccType] int NULL DEFAULT ((0)),
    [DepositAccomOnly] bit NULL DEFAULT ((0)),
    [DepositBanking] bit NULL DEFAULT ((0)),
    [DepositCancel] bit NULL DEFAULT ((0)),
    [DepositDateType] int NULL DEFAULT ((0)),
    [DepositDays] smallint NULL,
    [DepositFormat] int NULL DEFAULT ((0)),
    [DepositHeader] nvarchar(255) NULL,
    [DepositLessComm] bit NULL DEFAULT ((0)),
    [DepositMessage] nvarchar(max) NULL,
    [DepositPackage] bit NULL DEFAULT ((0)),
    [DepositPercentage] real NULL,
    [DinnerEndTime] nvarchar(255) NULL,
    [DinnerStartTime] nvarchar(255) NULL,
    [Directions] nvarchar(255) NULL,
    [DisallowUpgrade] bit NULL DEFAULT ((0)),
    [DisplayUnitsLeft] bit NULL DEFAULT ((0)),
    [DistFromAirport] nvarchar(255) NULL,
    [DoAutoSendDocs] bit NULL DEFAULT ((0)),
    [DocumentViewerEditor] bit NULL DEFAULT ((0)),
    [DormsFrom] money NULL,
    [DrawStockFromMainStorage] bit NULL DEFAULT ((0)),
    [EGuestEmailSubject] nvarchar(255) NULL,
    [EGuestIntroductionText] nvarchar(max) NULL,
    [EGuestMessage] nvarchar(max) NULL,
    [ESDActive] nvarchar(255) NULL,
    [ESDDeviceID] int NULL,
    [ESDHostName] nvarchar(255) NULL,
    [ESDPort] nvarchar(255) NULL,
    [ESDPosSerialNumber] nvarchar(255) NULL,
    [ESDPosVendor] nvarchar(255) NULL,
    [ESDStartDate] datetime NULL,
    [ESDTerminalID] int NULL,
    [EmailManager] nvarchar(255) NULL,
    [EmployeeDoNotify] bit NULL DEFAULT ((0)),
    [EmployeeGroupDoNotify] bit NULL DEFAULT ((0)),
    [EmployeeNotifyGroupID] int NULL,
    [EmployeeNotifyID] int NULL,
    [EnforceBussinessSource] bit NULL DEFAULT ((0)),
    [EnforceCarReg1] bit NULL DEFAULT ((0)),
    [EnforceContactText1] bit NULL DEFAULT ((0)),
    [EnforceContactText2] bit NULL DEFAULT ((0)),
    [EnforceCurrencyRestriction] bit NULL DEFAULT ((0)),
    [EnforceEmail] bit NULL DEFAULT ((0)),
    [EnforceFax] bit NULL DEFAULT ((0)),
    [EnforceFname] bit NULL DEFAULT ((0)),
    [EnforceIDNo] bit NULL DEFAULT ((0)),
    [EnforceImageMessage] nvarchar(max) NULL,
    [EnforceInHouseTablePosting] bit NULL DEFAULT ((0)),
    [EnforceLname] bit NULL DEFAULT ((0)),
    [EnforceMFA] bit NULL DEFAULT ((0)),
    [EnforceMobile] bit NULL DEFAULT ((0)),
    [EnforceNationality] bit NULL DEFAULT ((0)),
    [EnforceOnCheckIn] bit NULL DEFAULT ((0)),
    [EnforceOnlineAddress] bit NULL DEFAULT ((0)),
    [EnforceOnlineBusinessSource] bit NULL DEFAULT ((0)),
    [EnforceOnlineIDPassport] bit NULL DEFAULT ((0)),
    [EnforceOnlineMobileNo] bit NULL DEFAULT ((0)),
    [EnforceOnlineModeOfTravel] bit NULL DEFAULT ((0)),
    [EnforceOnlineNationality] bit NULL DEFAULT ((0)),
    [EnforceOnlineTelNo] bit NULL DEFAULT ((0)),
    [EnforcePassportNo] bit NULL DEFAULT ((0)),
    [EnforcePhotoMessage] nvarchar(max) NULL,
    [EnforceProvinceState] bit NULL DEFAULT ((0)),
    [EnforceReason] bit NULL DEFAULT ((0)),
    [EnforceReservationText1] bit NULL DEFAULT ((0)),
    [EnforceReservationText2] bit NULL DEFAULT ((0)),
    [EnforceReservationText3] bit NULL DEFAULT ((0)),
    [EnforceReservationText4] bit NULL DEFAULT ((0)),
    [EnforceTelNo] bit NULL DEFAULT ((0)),
    [EnforceType] bit NULL DEFAULT ((0)),
    [EnforceVoucherNumber] bit NULL DEFAULT ((0)),
    [EstID] int NULL,
    [EventsActivities] nvarchar(255) NULL,
    [EverlyticAPIKey] nvarchar(255) NULL,
    [EverlyticUserName] nvarchar(255) NULL,
    [ExpiryValue] nvarchar(255) NULL,
    [ExportPath] nvarchar(255) NULL,
    [ExtWebsites] nvarchar(255) NULL,
    [FacilitiesProvided] nvarchar(255) NULL,
    [Facilities_ImageID] int NULL,
    [FixCommission] bit NULL DEFAULT ((0)),
    [Font] nvarchar(255) NULL,
    [ForceCashupsBeforeDayEnd] bit NULL DEFAULT ((0)),
    [ForceDayEndDays] int NULL,
    [ForceDeposit] bit NULL DEFAULT ((0)),
    [ForceDepositPayment] bit NULL DEFAULT ((0)),
    [ForceRateAsk] bit NULL DEFAULT ((0)),
    [ForceTaxSelection] bit NULL DEFAULT ((0)),
    [ForeignCurrencyID] int NULL,
    [GDCCharacter] nvarchar(255) NULL,
    [GOAText] nvarchar(max) NULL,
    [GOSMsgCellNo] nvarchar(255) NULL,
    [GenAccommFromRates] bit NULL DEFAULT ((0)),
    [GenerateAllDays] bit NULL DEFAULT ((0)),
    [GoogleHotelActivated] bit NULL DEFAULT ((0)),
    [GoogleHotelLinked] bit NULL DEFAULT ((0)),
    [GoogleHotelPropertyName] nvarchar(255) NULL,
    [GoogleMapsPin] nvarchar(255) NULL,
    [GoogleTagID] nvarchar(255) NULL,
    [GroupPreCheckInEmailAndSmsBody] nvarchar(max) NULL,
    [GroupPreCheckInEmailSubject] nvarchar(255) NULL,
    [GroupPreCheckInHTMLDocID] int NULL,
    [GuestIdentification] bit NULL DEFAULT ((0)),
    [GuestStatementBanking] bit NULL DEFAULT ((0)),
    [GuestStatementCancel] bit NULL DEFAULT ((0)),
    [HasRestaurant] bit NULL DEFAULT ((0)),
    [IgnoreDatesOnCheckInAppSearch] bit NULL DEFAULT ((0)),
    [IndemnityText] nvarchar(max) NULL,
    [InformArrivalTime] bit NULL DEFAULT ((0)),
    [Int_UserID] int NULL,
    [InvSummarisePackagesByReservation] bit NULL DEFAULT ((0)),
    [InvoiceArrivalDepartDateCheck] bit NULL DEFAULT ((0)),
    [InvoiceBanking] bit NULL DEFAULT ((0)),
    [InvoiceCancel] bit NULL DEFAULT ((0)),
    [InvoiceDescAcc] nvarchar(255) NULL DEFAULT (('')),
    [InvoiceDescNonAcc] nvarchar(255) NULL DEFAULT (('')),
    [InvoiceDetailedConfAccDesc] bit NULL DEFAULT ((0)),
    [InvoiceDisplayAcc] int NULL DEFAULT ((0)),
    [InvoiceDisplayNonAcc] int NULL,
    [InvoiceDisplayPayExp] int NULL DEFAULT ((0)),
    [InvoiceExclLevyFromPackage] bit NULL DEFAULT ((0)),
    [InvoiceFormat] int NULL DEFAULT ((0)),
    [InvoiceGuestName] bit NULL DEFAULT ((0)),
    [InvoiceHeader] nvarchar(255) NULL,
    [InvoiceMessage] nvarchar(max) NULL,
    [InvoicePackage] bit NULL DEFAULT ((0)),
    [InvoicePerNight] bit NULL DEFAULT ((0)),
    [InvoicePerPerson] bit NULL DEFAULT ((0)),
    [InvoicePrefix] nvarchar(255) NULL,
    [InvoiceRoomOption] bit NULL DEFAULT ((0)),
    [InvoiceShowRateNameAcc] bit NULL DEFAULT ((0)),
    [InvoiceShowRateNameNonAcc] bit NULL DEFAULT ((0)),
    [InvoiceStandardSummary] bit NULL DEFAULT ((0)),
    [InvoiceSummariseAcc] int NULL DEFAULT ((0)),
    [InvoiceSummariseNonAcc] int NULL DEFAULT ((0)),
    [InvoiceSummarisePOSTrans] bit NULL DEFAULT ((0)),
    [InvoiceSummarisePackages] bit NULL DEFAULT ((0)),
    [InvoiceSummarisePackagesByDay] bit NULL DEFAULT ((0)),
    [InvoiceSummarisePackagesByPax] bit NULL DEFAULT ((0)),
    [InvoiceSummarisePayExp] int NULL DEFAULT ((0)),
    [IsHybridDB] bit NULL DEFAULT ((0)),
    [IsLite] bit NULL DEFAULT ((0)),
    [IsRental] bit NULL DEFAULT ((0)),
    [IsTrail] bit NULL DEFAULT ((0)),
    [JourneyTime] nvarchar(255) NULL,
    [KeyCardApplicationName] nvarchar(255) NULL,
    [KeyCardHostName] nvarchar(255) NULL,
    [KeyCardLicenseCode] nvarchar(255) NULL,
    [KeyCardPortNumber] nvarchar(255) NULL,
    [KeyCardProvider] nvarchar(255) NULL,
    [KeyCardUserGroup] nvarchar(255) NULL,
    [KeyCardUserType] int NULL,
    [LanguagesSpoken] nvarchar(255) NULL,
    [LastBackupDate] datetime NULL,
    [Latitude] float NULL,
    [LevyHeading] nvarchar(255) NULL,
    [LinesToSkip] tinyint NULL DEFAULT ((0)),
    [Location] nvarchar(255) NULL,
    [Logo_ImageID] int NULL,
    [LongStayTaxCode] int NULL,
    [Longitude] float NULL,
    [LunchEndTime] nvarchar(255) NULL,
    [Main_ImageID] int NULL,
    [ManageByInvoiceControl] bit NULL DEFAULT ((0)),
    [ManagePOSGratuities] bit NULL DEFAULT ((0)),
    [ManageRESGratuities] bit NULL DEFAULT ((0)),
    [ManualReservationText] nvarchar(max) NULL,
    [MapByCategory] bit NULL DEFAULT ((0)),
    [MapBySubCategory] bit NULL DEFAULT ((0)),
    [MapRevCentres] bit NULL DEFAULT ((0)),
    [Map_ImageID] int NULL,
    [MarketingAuthText] nvarchar(max) NULL,
    [MaxGuests] int NULL,
    [MayRun] nvarchar(255) NULL,
    [MerchantNumber] nvarchar(255) NULL,
    [Name] nvarchar(255) NULL,
    [NightsBridgeBBID] nvarchar(255) NULL,
    [NonAccommodationTaxCode] nvarchar(255) NULL,
    [NumberOfRooms] int NULL,
    [NumberOfSites] int NULL,
    [NumberOfWorkstations] int NULL,
    [OPAgentMayConfirmFolio] bit NULL DEFAULT ((0)),
    [OnlineReservationText] nvarchar(max) NULL,
    [OnlinePortalRateID] int NULL,
    [POSRemoteResPostCasualSales] bit NULL DEFAULT ((0)),
    [PastelAccommodationTaxItemCode] nvarchar(255) NULL,
    [PastelAccommodationTaxItemID] bigint NULL,
    [PastelCOSCode] nvarchar(255) NULL,
    [PastelCOSDescription] nvarchar(255) NULL,
    [PastelCashSaleGuid] uniqueidentifier NULL,
    [PastelCashSaleID] bigint NULL,
    [PastelCatDeposit] bigint NULL,
    [PastelCatagory] tinyint NULL DEFAULT ((0)),
    [PastelCompanyID] bigint NULL,
    [PastelCreateItemCode] nvarchar(255) NULL,
    [PastelCreateItemDescription] nvarchar(255) NULL,
    [PastelCreateItemGuid] uniqueidentifier NULL,
    [PastelCreateItemID] bigint NULL,
    [PastelCustomerCatCash] bigint NULL,
    [PastelCustomerCatCompany] bigint NULL,
    [PastelCustomerCatGuest] bigint NULL,
    [PastelDebtorControlAccount] nvarchar(255) NULL,
    [PastelDebtorControlGuid] uniqueidentifier NULL,
    [PastelDeliveryCode] nvarchar(255) NULL,
    [PastelDeliveryDescription] nvarchar(255) NULL,
    [PastelDeliveryGuid] uniqueidentifier NULL,
    [PastelDeliveryID] bigint NULL,
    [PastelDepositGuid] uniqueidentifier NULL,
    [PastelDepositID] bigint NULL,
    [PastelExcludePayments] bit NULL DEFAULT ((0)),
    [PastelExludeSuppliersGRVs] bit NULL DEFAULT ((0)),
    [PastelExpensesCode] nvarchar(255) NULL,
    [PastelExpensesDescription] nvarchar(255) NULL,
    [PastelExpensesTaxItemCode] nvarchar(255) NULL,
    [PastelExpensesTaxItemID] bigint NULL,
    [PastelGLDepositCode] nvarchar(255) NULL,
    [PastelGLDepositDescription] nvarchar(255) NULL,
    [PastelGLSupplierCode] nvarchar(255) NULL,
    [PastelGLSupplierDescription] nvarchar(255) NULL,
    [PastelGuestControlAccount] nvarchar(255) NULL,
    [PastelGuestControlID] bigint NULL,
    [PastelLongStayTaxItemCode] nvarchar(255) NULL,
    [PastelLongStayTaxItemID] bigint NULL,
    [PastelPayoutSuppAccountID] bigint NULL,
    [PastelPurchasesTaxItemCode] nvarchar(255) NULL,
    [PastelPurchasesTaxItemID] bigint NULL,
    [PastelRCDepositCode] nvarchar(255) NULL,
    [PastelRCDepositDescription] nvarchar(255) NULL,
    [PastelRCDepositID] bigint NULL,
    [PastelSupDiscCode] nvarchar(255) NULL,
    [PastelSupDiscDescription] nvarchar(255) NULL,
    [PastelSupDiscGuid] uniqueidentifier NULL,
    [PastelSupDiscID] bigint NULL,
    [PastelSupplierItemGuid] uniqueidentifier NULL,
    [PastelSupplierItemID] bigint NULL,
    [PastelSupplierTaxID] int NULL,
    [PastelZeroTaxItemID] bigint NULL,
    [Pastel_Live] nvarchar(255) NULL,
    [PayBeforeStay] bit NULL DEFAULT ((0)),
    [PayGateCompanyID] bigint NULL,
    [PayGatePassword] nvarchar(255) NULL,
    [PayNowID] int NULL,
    [PermitActiveOutDayEnd] bit NULL DEFAULT ((0)),
    [PermitInHouseCheckedOutOnly] bit NULL DEFAULT ((0)),
    [PersonalInfoAuthText] nvarchar(max) NULL,
    [PetsPolicy] nvarchar(255) NULL,
    [PhotoButtonText] nvarchar(max) NULL,
    [PostPaymentReversals] bit NULL DEFAULT ((0)),
    [PostPaymentsSummary] bit NULL DEFAULT ((0)),
    [PostRefundsToRefundCtrl] bit NULL DEFAULT ((0)),
    [PostSummary] bit NULL DEFAULT ((0)),
    [PostSummaryTotals] bit NULL DEFAULT ((0)),
    [PreCheckInHTMLDocID] int NULL,
    [PreCheckInIntroductionText] nvarchar(max) NULL,
    [PreCheckInMessage] nvarchar(max) NULL,
    [PreOrderProductsHeaderText] nvarchar(max) NULL,
    [PreOrderProductsOnCheckInApp] bit NULL DEFAULT ((0)),
    [PreventNonZeroCutCard] nvarchar(255) NULL,
    [PrimaryTaxCode] int NULL,
    [PrintNotePad] bit NULL DEFAULT ((0)),
    [PrintStdHeader] bit NULL DEFAULT ((0)),
    [ProFormaBanking] bit NULL DEFAULT ((0)),
    [ProFormaCancel] bit NULL DEFAULT ((0)),
    [ProFormaHeader] nvarchar(255) NULL,
    [ProFormaMessage] nvarchar(max) NULL,
    [ProFormaPackage] bit NULL DEFAULT ((0)),
    [ProcessCreditCards] bit NULL DEFAULT ((0)),
    [ProcessVirtualCards] bit NULL DEFAULT ((0)),
    [ProfilesHeaderText] nvarchar(max) NULL,
    [ProformaFormat] int NULL DEFAULT ((0)),
    [PromptCashup] bit NULL DEFAULT ((0)),
    [PromptReason] bit NULL DEFAULT ((0)),
    [ProtectInvoices] bit NULL DEFAULT ((0)),
    [ProtectReports] bit NULL DEFAULT ((0)),
    [QuotationBanking] bit NULL DEFAULT ((0)),
    [QuotationCancel] bit NULL DEFAULT ((0)),
    [QuotationFormat] int NULL DEFAULT ((0)),
    [QuotationHeader] nvarchar(255) NULL,
    [QuotationMessage] nvarchar(max) NULL,
    [QuotationPackage] bit NULL DEFAULT ((0)),
    [RateIncludeTomsa] bit NULL DEFAULT ((0)),
    [RateNameID] int NULL,
    [RecordInternetPayments] bit NULL DEFAULT ((0)),
    [RemotePOSHostedURL] nvarchar(255) NULL,
    [RemotePOSHostedVenueID] int NULL,
    [Renovation] bit NULL DEFAULT ((0)),
    [RenovationFrom] datetime NULL,
    [RenovationTo] datetime NULL,
    [ReplicateOptionsMaster] int NULL,
    [ReplicateOptionsSlave1] int NULL,
    [ReplicateOptionsSlave2] int NULL,
    [ReportServers] nvarchar(255) NULL,
    [RequestBackup] bit NULL DEFAULT ((0)),
    [ResResponsibleText] nvarchar(max) NULL,
    [ReserSkin] tinyint NULL DEFAULT ((0)),
    [Reservation_RateNameID] int NULL,
    [ResetReserColor] bit NULL DEFAULT ((0)),
    [ReviewCleanScore] real NULL,
    [ReviewComfortScore] real NULL,
    [ReviewLocationScore] real NULL,
    [ReviewTotalScore] real NULL,
    [ReviewValueScore] real NULL,
    [RevinatePassword] nvarchar(255) NULL,
    [RevinateUsername] nvarchar(255) NULL,
    [Rooms_ImageID] int NULL,
    [RoundAccAmnts] bit NULL DEFAULT ((0)),
    [SMSConfNumbers] nvarchar(255) NULL,
    [SagePassword] nvarchar(255) NULL,
    [SageUserName] nvarchar(255) NULL,
    [SaveCancelAsNoShow] bit NULL DEFAULT ((0)),
    [Scale_EAN_Code] int NULL,
    [SecurityDeposit] bit NULL DEFAULT ((0)),
    [SecurityDepositAmount] money NULL,
    [SecurityDepositCollectMethod] nvarchar(255) NULL,
    [SecurityDepositCollectNumDays] int NULL,
    [SecurityDepositCollectWhen] nvarchar(255) NULL,
    [SecurityDepositReturnMethod] nvarchar(255) NULL,
    [SecurityDepositReturnWhen] nvarchar(255) NULL,
    [SendGuestConfirmationSMS] bit NULL DEFAULT ((0)),
    [SendVenueConfirmationSMS] bit NULL DEFAULT ((0)),
    [ServerNo] int NULL,
    [SetIntCatTaxed] bit NULL DEFAULT ((0)),
    [SharingFrom] money NULL,
    [ShowAvailability] bit NULL DEFAULT ((0)),
    [ShowCustomHeader] bit NULL DEFAULT ((0)),
    [ShowOnlineAddress] bit NULL DEFAULT ((0)),
    [ShowOnlineBusinessSource] bit NULL DEFAULT ((0)),
    [ShowOnlineIDPassport] bit NULL DEFAULT ((0)),
    [ShowOnlineMobileNo] bit NULL DEFAULT ((0)),
    [ShowOnlineModeOfTravel] bit NULL DEFAULT ((0)),
    [ShowOnlineNationality] bit NULL DEFAULT ((0)),
    [ShowOnlineTelNo] bit NULL DEFAULT ((0)),
    [ShowRatePDF] bit NULL DEFAULT ((0)),
    [ShowReviewSidebar] bit NULL DEFAULT ((0)),
    [ShowSubTotals] bit NULL DEFAULT ((0)),
    [ShowSummary] bit NULL DEFAULT ((0)),
    [ShowUserTasks] bit NULL DEFAULT ((0)),
    [ShowVenueContactLocation] bit NULL DEFAULT ((0)),
    [SingleGroupContact] bit NULL DEFAULT ((0)),
    [SinglesFrom] money NULL,
    [SmallRemarks] bit NULL DEFAULT ((0)),
    [Small_ImageID] int NULL,
    [SrvPortNo] int NULL DEFAULT ((0)),
    [StandardAccommodationTaxCode] int NULL,
    [StarGrading] int NULL,
    [SuppOpt1] bit NULL DEFAULT ((0)),
    [SupplierPrefix] nvarchar(255) NULL,
    [SupportRemarks] nvarchar(max) NULL,
    [SupportType] nvarchar(255) NULL,
    [SurveyActive] bit NULL DEFAULT ((0)),
    [SurveyEmailAddress] nvarchar(255) NULL,
    [SurveyManualControl] bit NULL DEFAULT ((0)),
    [TattooRestriction] bit NULL DEFAULT ((0)),
    [TelAfterHours] nvarchar(255) NULL,
    [TelBusiness] nvarchar(255) NULL,
    [TelFax] nvarchar(255) NULL,
    [TelMobile] nvarchar(255) NULL,
    [TentativeText] nvarchar(max) NULL,
    [ThemeBackground_ImageID] int NULL,
    [ThemeCSS] nvarchar(255) NULL,
    [ThemeMetadata] nvarchar(255) NULL,
    [TimeArrive] nvarchar(255) NULL,
    [TimeDayEnd] nvarchar(255) NULL,
    [TimeDepart] nvarchar(255) NULL,
    [TimeZoneID] nvarchar(255) NULL,
    [TomsaDisplay] bit NULL DEFAULT ((0)),
    [TomsaPercentage] real NULL DEFAULT ((0)),
    [TransportArranged] bit NULL DEFAULT ((0)),
    [TransportPrice] money NULL,
    [TransportType] nvarchar(255) NULL,
    [UseDebtors] bit NULL DEFAULT ((0)),
    [UseHTMLInvoices] bit NULL DEFAULT ((0)),
    [UseOLDDocs] bit NULL DEFAULT ((0)),
    [UseProductTypeRate] decimal(18, 4) NULL,
    [UserField1Label] nvarchar(255) NULL,
    [UserField2Label] nvarchar(255) NULL,
    [UserField3Label] nvarchar(255) NULL,
    [UserLabel] nvarchar(255) NULL,
    [VATRegNo] nvarchar(255) NULL,
    [VenueID] int NULL,
    [VenueSupport] nvarchar(255) NULL,
    [VenueType] nvarchar(255) NULL,
    [Version] nvarchar(255) NULL,
    [ViewBrochureText] nvarchar(max) NULL,
    [WaitlistBanking] bit NULL DEFAULT ((0)),
    [WaitlistCancel] bit NULL DEFAULT ((0)),
    [WaitlistFormat] int NULL DEFAULT ((0)),
    [WaitlistHeader] nvarchar(255) NULL,
    [WaitlistMessage] nvarchar(max) NULL,
    [WaitlistPackage] bit NULL DEFAULT ((0)),
    [Watermark_ImageID] int NULL,
    [WebCGUIDno] uniqueidentifier NULL,
    [WebCancellationPolicy] nvarchar(255) NULL,
    [WebCancellationPolicy2] nvarchar(255) NULL,
    [WebCheckIPDelay] int NULL,
    [WebDescription] nvarchar(255) NULL,
    [WebDescriptionShort] nvarchar(255) NULL,
    [WebPingHostDelay] int NULL,
    [WebPortNo] int NULL,
    [WebService] nvarchar(255) NULL,
    [WebSite] nvarchar(255) NULL,
    [WebVGUIDno] uniqueidentifier NULL,
    [WebsiteBackgroundColorB] nvarchar(255) NULL,
    [WebsiteBackgroundColorG] nvarchar(255) NULL,
    [WebsiteBackgroundColorR] nvarchar(255) NULL,
    [WebsiteGridHeaderColorB] nvarchar(255) NULL,
    [WebsiteGridHeaderColorG] nvarchar(255) NULL,
    [WebsiteGridHeaderColorR] nvarchar(255) NULL,
    [WebsiteGridHeaderFontColorB] nvarchar(255) NULL,
    [WebsiteGridHeaderFontColorG] nvarchar(255) NULL,
    [WebsiteGridHeaderFontColorR] nvarchar(255) NULL,
    [WebsitePanelColorB] nvarchar(255) NULL,
    [WebsitePanelColorG] nvarchar(255) NULL,
    [WebsitePanelColorR] nvarchar(255) NULL,
    [WebsitePanelFontColorB] nvarchar(255) NULL,
    [WebsitePanelFontColorG] nvarchar(255) NULL,
    [WebsitePanelFontColorR] nvarchar(255) NULL,
    [WebsiteVenueNameColorB] nvarchar(255) NULL,
    [WebsiteVenueNameColorG] nvarchar(255) NULL,
    [WebsiteVenueNameColorR] nvarchar(255) NULL,
    [WlistAsQuotes] bit NULL DEFAULT ((0)),
    [WordDepositTemplate] int NULL,
    [WordInvoiceTemplate] int NULL,
    [WordProformaTemplate] int NULL,
    [WordQuotationTemplate] int NULL,
    [WordTemplate] int NULL,
    [WordWaitlistTemplate] int NULL,
    [YearEnd] tinyint NULL DEFAULT ((0)),
    [ZapperCurrencyID] int NULL,
    [ZapperIP] nvarchar(255) NULL,
    [ZapperKey] uniqueidentifier NULL,
    [ZapperMerchantID] bigint NULL,
    [ZapperPort] int NULL,
    [ZapperSiteID] bigint NULL,
    [ZapperToken] uniqueidentifier NULL,
    [ZeroRatedTaxCode] int NULL,
    [eGuestSurvPDW] nvarchar(255) NULL,
    [eGuestSurvUID] int NULL,
    [eGuestText] nvarchar(max) NULL,
    [AutoCancelByCreatedDate] bit NULL DEFAULT ((0)),
    [AutoCancelDays] int NULL
)
GO

CREATE TABLE [dbo].[SlipQueue] (
    [AccountName] nvarchar(255) NULL,
    [CMCashupDate] datetime NULL,
    [CMEndDate] datetime NULL,
    [CMIsSummaryCashup] bit NULL DEFAULT ((0)),
    [CMRevenueCentreIDs] nvarchar(255) NULL,
    [CMStartDate] datetime NULL,
    [CMSummaryUserIDs] nvarchar(255) NULL,
    [CashupID] int NULL,
    [CashupIDs] nvarchar(255) NULL,
    [DateQueued] datetime NULL,
    [FailureReason] nvarchar(max) NULL,
    [InvoiceID] int NULL,
    [IsCashDrawer] bit NULL DEFAULT ((0)),
    [IsStandalone] bit NULL DEFAULT ((0)),
    [IsVoid] bit NULL DEFAULT ((0)),
    [OrderItems] nvarchar(max) NULL,
    [POSTerminalID] int NULL,
    [PosTabID] int NULL,
    [PrintRaw] bit NULL DEFAULT ((0)),
    [ProductsPerPrinterList] nvarchar(max) NULL,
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
    [ErrorMessage] nvarchar(max) NULL,
    [Name] nvarchar(255) NULL,
    [Processed] bit NULL DEFAULT ((0)),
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
    [ContactID] int NULL,
    [ProfileInstanceID] int NULL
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
    [PreCheckIn] datetime NULL,
    [PreCheckInSent] datetime NULL,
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
CREATE SEQUENCE [dbo].[Seq_GarletorContactText1s] AS int START WITH 1 INCREMENT BY 1;
CREATE SEQUENCE [dbo].[Seq_GarletorContactText2s] AS int START WITH 1 INCREMENT BY 1;
CREATE SEQUENCE [dbo].[Seq_GarletorProvinces] AS int START WITH 1 INCREMENT BY 1;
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
    ('GarletorContactText1s', 1),
    ('GarletorContactText2s', 1),
    ('GarletorProvinces', 1),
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

-- the shared core
CREATE TABLE [dbo].[SdConfInvoiceSetup] (
    [SummarisePOSTrans] bit NOT NULL DEFAULT ((0)),
    [ConfSummariseBy] int NOT NULL DEFAULT ((0)),
    [AccomSummariseBy] int NOT NULL DEFAULT ((0)),
    [NonAccomSummariseBy] int NOT NULL DEFAULT ((0)),
    [PayExpSummariseBy] int NOT NULL DEFAULT ((0))
)
GO

-- stored procedures
-- The procedures and functions that the parts call by name, each its own batch.

-- Fixes the month rates: drops the rates of products that no longer exist, and gives a rate
-- without an amount or an active flag 0 and active.
CREATE PROCEDURE [dbo].[FixRates]
AS
BEGIN
    SET NOCOUNT ON;
    DELETE FROM SdMonthRates WHERE ProductID IS NULL OR ProductID NOT IN (SELECT P.ProductID FROM SdlProducts P WHERE P.ProductID IS NOT NULL);
    UPDATE SdMonthRates SET Unit = 0 WHERE Unit IS NULL;
    UPDATE SdMonthRates SET IsActive = 1 WHERE IsActive IS NULL;
END
GO

-- Deletes the products that are not accommodation and that no transaction names, with their
-- month rates.
CREATE PROCEDURE [dbo].[DeleteProducts]
AS
BEGIN
    SET NOCOUNT ON;
    SELECT P.ProductID INTO #DeleteProducts FROM SdlProducts P
    WHERE NOT EXISTS (SELECT 1 FROM SdlProductTypes PT WHERE PT.ProductTypeID = P.ProductTypeID AND PT.ProductTypeType = 0)
      AND NOT EXISTS (SELECT 1 FROM SdTransactions T WHERE T.ProductID = P.ProductID);
    DELETE FROM SdMonthRates WHERE ProductID IN (SELECT ProductID FROM #DeleteProducts);
    DELETE FROM SdlProducts WHERE ProductID IN (SELECT ProductID FROM #DeleteProducts);
    DROP TABLE #DeleteProducts;
END
GO

-- Deletes the history before @SelectedDate: the transactions in effect before it with their
-- invoice lines, the invoices created before it and the reservations that departed before it.
CREATE PROCEDURE [dbo].[ClearHistory]
    @SelectedDate DATETIME
AS
BEGIN
    SET NOCOUNT ON;
    DELETE FROM SxInvoiceTransaction WHERE TransactionID IN (SELECT T.TransactionID FROM SdTransactions T WHERE T.DateEffective < @SelectedDate);
    DELETE FROM SdTransactions WHERE DateEffective < @SelectedDate;
    DELETE FROM SxInvoiceTransaction WHERE InvoiceID IN (SELECT I.InvoiceID FROM SdInvoices I WHERE I.DateCreated < @SelectedDate);
    DELETE FROM SdInvoices WHERE DateCreated < @SelectedDate;
    DELETE FROM SdReservations WHERE DateDepart < @SelectedDate;
END
GO

-- Deletes the stock history before @SelectedDate: issues, transfers, losses, stock takes and
-- goods returned.
CREATE PROCEDURE [dbo].[ClearStockHistory]
    @SelectedDate DATETIME
AS
BEGIN
    SET NOCOUNT ON;
    DELETE FROM SdlIssuedStock WHERE DateIssued < @SelectedDate;
    DELETE FROM SdlStockTransfer WHERE TransferDate < @SelectedDate;
    DELETE FROM SdlStockLoss WHERE DateCreated < @SelectedDate;
    DELETE FROM SdlStockTake WHERE StockTakeDateTime < @SelectedDate;
    DELETE FROM SdlGoodsReturnedDetail WHERE DateReturned < @SelectedDate;
END
GO

-- products, stock, recipes, rates, taxes and levies
CREATE TABLE [dbo].[SxExpenseTypeTax] (
    [ExpenseTypeID] int NULL,
    [TaxID] int NULL
)
GO

CREATE TABLE [dbo].[SxPackageLevy] (
    [LevyID] int NULL,
    [LevyRateType] int NULL,
    [PackageID] int NULL
)
GO

CREATE TABLE [dbo].[SxProductStorageArea] (
    [ProductID] int NULL,
    [StorageAreaID] int NULL
)
GO

CREATE TABLE [dbo].[SdlProductVolumes] (
    [AmountInML] int NULL,
    [IsBulk] bit NULL DEFAULT ((0)),
    [Name] nvarchar(255) NULL,
    [VolumeID] int NULL
)
GO

CREATE TABLE [dbo].[SdlProductWeights] (
    [AmountInMG] int NULL,
    [IsBulk] bit NULL DEFAULT ((0)),
    [Name] nvarchar(255) NULL,
    [WeightID] int NULL
)
GO

CREATE TABLE [dbo].[SdlRecipeSalesData] (
    [CostPrice] money NULL,
    [ProductID] int NULL,
    [Quantity] decimal(18, 4) NULL,
    [RecipeID] int NULL,
    [StorageAreaID] int NULL,
    [TransactionID] int NULL
)
GO

CREATE TABLE [dbo].[SxAccountRates] (
    [AccountID] int NULL,
    [RateNameID] int NULL
)
GO

CREATE TABLE [dbo].[SdlFeePolicies] (
    [Amount] int NULL,
    [ChannelPropertyID] int NULL,
    [ChargeFrequency] nvarchar(255) NULL,
    [Code] nvarchar(255) NULL,
    [Condition] nvarchar(255) NULL,
    [Coverage] nvarchar(255) NULL,
    [PolicyType] nvarchar(255) NULL,
    [Reserve] nvarchar(255) NULL,
    [Type] nvarchar(255) NULL
)
GO

CREATE TABLE [dbo].[SdlOpenRates] (
    [DateOpened] datetime NULL,
    [RateNameID] int NULL,
    [UserID] int NULL
)
GO

CREATE TABLE [dbo].[SdlOpenRecipes] (
    [DateOpened] datetime NULL,
    [RecipeID] int NULL,
    [UserID] int NULL
)
GO

CREATE TABLE [dbo].[SdlOpenReservations] (
    [DateOpened] datetime NULL,
    [ReservationID] int NULL,
    [UserID] int NULL
)
GO

CREATE TABLE [dbo].[SdlProductStatuses] (
    [IsActive] bit NULL DEFAULT ((1)),
    [Name] nvarchar(255) NULL,
    [ProductStatusID] int NULL
)
GO

-- stored procedures (continued)
-- The day ends newest first, a page of 30 from the 1-based row @pFrom (0 from the first): the
-- number, the period's opening (the previous day end's date) and closing, and the day's total.
-- The day ends keep no exchange rate. @pText, the text that the list shows for a day end with
-- closing stock, is not needed for these columns.
CREATE PROCEDURE [dbo].[sproc_SdSalesRecons_GetList]
    @pFrom BIGINT,
    @pText NVARCHAR(255) = NULL
AS
BEGIN
    SET NOCOUNT ON;
    SELECT R.SalesReconID,
        (SELECT MAX(P.SalesReconDate) FROM SdSalesRecon P WHERE P.SalesReconID < R.SalesReconID) AS Opening,
        R.SalesReconDate AS Closing,
        ISNULL(R.DayEndTotal, 0) AS Total,
        NULL AS ExchangeRate
    FROM (SELECT ROW_NUMBER() OVER (ORDER BY SalesReconID DESC) AS RowNum, SalesReconID, SalesReconDate, DayEndTotal FROM SdSalesRecon) R
    WHERE R.RowNum >= @pFrom AND R.RowNum < CASE WHEN @pFrom < 1 THEN 1 ELSE @pFrom END + 30
    ORDER BY R.RowNum;
END
GO

-- The transactions of a ledger (@LedgerType: 1 in-house guests, 2 debtors, 3 deposits) for the
-- day end @SalesReconID. A transaction stands in the deposit ledger from its day end until the
-- day end that its reservation arrives (InHouse_DayEnd) or that it moves to the debtors
-- (Debtors_DayEnd), and is gone from the day end that reverses it. Section 0 holds the ledger's
-- rows at the close (@ClosingBal their sum); with @DoOnlyClosingBal 0 the rows that entered or
-- left the ledger in this day end follow, signed as they move it: 1 deposits applied, 2 deposits
-- received, 3 sales, 4 expenses, 5 and 6 transfers between the ledgers (debit, credit), 7
-- payments, 8 refunds; each output is the sum of its section, so together they are the
-- ledger's movement. With @DoVerify 0 (the ledgers' reports) each row comes back once: one that
-- entered in this day end in its section and not in section 0 as well; with @DoVerify 1 (the
-- debtors' balances) section 0 keeps every row of the close. @PrevSalesReconID is the callers'.
CREATE PROCEDURE [dbo].[GetLedgerTransactions]
    @SalesReconID INT,
    @PrevSalesReconID INT,
    @LedgerType INT,
    @DoVerify BIT = 0,
    @DoOnlyClosingBal BIT = 0,
    @ClosingBal DECIMAL(18,2) = 0 OUTPUT,
    @TransferredtoARDR DECIMAL(18,2) = 0 OUTPUT,
    @TransferredtoARCR DECIMAL(18,2) = 0 OUTPUT,
    @Sales DECIMAL(18,2) = 0 OUTPUT,
    @Expenses DECIMAL(18,2) = 0 OUTPUT,
    @DepositsReceived DECIMAL(18,2) = 0 OUTPUT,
    @DepositsApplied DECIMAL(18,2) = 0 OUTPUT,
    @Payments DECIMAL(18,2) = 0 OUTPUT,
    @Refunds DECIMAL(18,2) = 0 OUTPUT
AS
BEGIN
    SET NOCOUNT ON;
    IF OBJECT_ID('tempdb..#Ledger') IS NOT NULL DROP TABLE #Ledger;
    CREATE TABLE #Ledger (Section INT, TransactionID INT, Amount DECIMAL(18,2));

    INSERT INTO #Ledger (Section, TransactionID, Amount)
    SELECT 0, T.TransactionID, T.Amount
    FROM SdTransactions T
    WHERE T.SalesReconID <= @SalesReconID AND (T.Reversed_SalesReconID IS NULL OR T.Reversed_SalesReconID > @SalesReconID)
      AND @LedgerType = CASE WHEN ISNULL(T.Debtors_DayEnd, 0) > 0 AND T.Debtors_DayEnd <= @SalesReconID THEN 2 WHEN ISNULL(T.InHouse_DayEnd, 0) > 0 AND T.InHouse_DayEnd <= @SalesReconID THEN 1 ELSE 3 END;

    IF @DoOnlyClosingBal = 0
    BEGIN
        INSERT INTO #Ledger (Section, TransactionID, Amount)
        SELECT CASE
                WHEN M.InNow = 1 AND M.SalesReconID = @SalesReconID OR M.InNow = 0 AND M.Reversed_SalesReconID = @SalesReconID THEN
                    CASE WHEN @LedgerType = 3 THEN 2 WHEN M.Refund_TransactionID IS NOT NULL THEN 8 WHEN M.PaymentTypeID IS NOT NULL THEN 7 WHEN M.ExpenseTypeID IS NOT NULL THEN 4 ELSE 3 END
                WHEN @LedgerType = 3 OR @LedgerType = 1 AND M.InNow = 1 THEN 1
                WHEN M.Amount * (M.InNow - M.InBefore) > 0 THEN 5
                ELSE 6 END,
            M.TransactionID, M.Amount * (M.InNow - M.InBefore)
        FROM (SELECT T.TransactionID, T.Amount, T.SalesReconID, T.Reversed_SalesReconID, T.Refund_TransactionID, T.PaymentTypeID, T.ExpenseTypeID,
                CASE WHEN T.SalesReconID <= @SalesReconID AND (T.Reversed_SalesReconID IS NULL OR T.Reversed_SalesReconID > @SalesReconID)
                      AND @LedgerType = CASE WHEN ISNULL(T.Debtors_DayEnd, 0) > 0 AND T.Debtors_DayEnd <= @SalesReconID THEN 2 WHEN ISNULL(T.InHouse_DayEnd, 0) > 0 AND T.InHouse_DayEnd <= @SalesReconID THEN 1 ELSE 3 END
                    THEN 1 ELSE 0 END AS InNow,
                CASE WHEN T.SalesReconID < @SalesReconID AND (T.Reversed_SalesReconID IS NULL OR T.Reversed_SalesReconID >= @SalesReconID)
                      AND @LedgerType = CASE WHEN ISNULL(T.Debtors_DayEnd, 0) > 0 AND T.Debtors_DayEnd < @SalesReconID THEN 2 WHEN ISNULL(T.InHouse_DayEnd, 0) > 0 AND T.InHouse_DayEnd < @SalesReconID THEN 1 ELSE 3 END
                    THEN 1 ELSE 0 END AS InBefore
            FROM SdTransactions T
            WHERE T.SalesReconID <= @SalesReconID) M
        WHERE M.InNow <> M.InBefore;
    END

    SET @ClosingBal = ISNULL((SELECT SUM(Amount) FROM #Ledger WHERE Section = 0), 0);
    SET @DepositsApplied = ISNULL((SELECT SUM(Amount) FROM #Ledger WHERE Section = 1), 0);
    SET @DepositsReceived = ISNULL((SELECT SUM(Amount) FROM #Ledger WHERE Section = 2), 0);
    SET @Sales = ISNULL((SELECT SUM(Amount) FROM #Ledger WHERE Section = 3), 0);
    SET @Expenses = ISNULL((SELECT SUM(Amount) FROM #Ledger WHERE Section = 4), 0);
    SET @TransferredtoARDR = ISNULL((SELECT SUM(Amount) FROM #Ledger WHERE Section = 5), 0);
    SET @TransferredtoARCR = ISNULL((SELECT SUM(Amount) FROM #Ledger WHERE Section = 6), 0);
    SET @Payments = ISNULL((SELECT SUM(Amount) FROM #Ledger WHERE Section = 7), 0);
    SET @Refunds = ISNULL((SELECT SUM(Amount) FROM #Ledger WHERE Section = 8), 0);
    IF @DoVerify = 0
    BEGIN
        DELETE FROM #Ledger WHERE Section = 0 AND TransactionID IN (SELECT TransactionID FROM #Ledger WHERE Section > 0);
    END

    SELECT L.Section, T.TransactionID, T.ReservationID, T.PaymentTypeID, T.ExpenseTypeID, T.SalesReconID AS ReconID,
        T.SalesReconID AS FromSalesReconID, T.DateEffective, L.Amount, T.Comments, T.Reversed_SalesReconID AS Reversed_ReconID,
        CASE WHEN T.Refund_TransactionID IS NULL THEN 0 ELSE 1 END AS IsRefund, PT.Name AS PayTypeDescription,
        CAST(CASE WHEN @LedgerType = 2 THEN NULL WHEN @LedgerType = 1 THEN NULLIF(T.Debtors_DayEnd, 0) ELSE ISNULL(NULLIF(T.InHouse_DayEnd, 0), NULLIF(T.Debtors_DayEnd, 0)) END AS INT) AS ToSalesReconID,
        T.Refund_TransactionID, T.Cancellation_TransactionID, @LedgerType AS LedgerTypeID, O.ReservationID AS OrigTranResID, T.Refunded,
        T.ProductID, T.AccountID, T.ContactID, T.LevyID, T.LevySource_TransactionID, T.DateCreated,
        CAST(ISNULL((SELECT -SUM(F.Amount) FROM SdTransactions F WHERE F.Refund_TransactionID = T.TransactionID), 0) AS DECIMAL(18,2)) AS RefundedAmount,
        CAST(ISNULL((SELECT -SUM(F.Amount) FROM SdTransactions F WHERE F.Refund_TransactionID = T.TransactionID AND F.SalesReconID = @SalesReconID), 0) AS DECIMAL(18,2)) AS RefundedNowAmount,
        O.DateEffective AS OrigTranEffectiveDate, O.Amount AS OrigTranAmount, T.BankDate
    FROM #Ledger L
    INNER JOIN SdTransactions T ON T.TransactionID = L.TransactionID
    LEFT JOIN SdTransactions O ON O.TransactionID = T.Refund_TransactionID
    LEFT JOIN SdlPaymentTypes PT ON PT.PaymentTypeID = T.PaymentTypeID
    ORDER BY L.Section, T.DateEffective, T.TransactionID;

    DROP TABLE #Ledger;
END
GO

-- Brings the balances of the day end @SalesReconID and of those after it up to date: each opens
-- with the closing balance of the one before (the first with @OpeningBalance when @DoReset is
-- 1) and closes with its opening plus its day's total; the deposit, in-house and debtor ledgers
-- close with the sums of their rows (GetLedgerTransactions), the debtor ledger opening with the
-- previous closing (@DebtorLedgerOpening where there is none).
CREATE PROCEDURE [dbo].[UpdateReconBalances]
    @DoReset BIT = 0,
    @SalesReconID INT,
    @DebtorLedgerOpening DECIMAL(18,2) = 0,
    @OpeningBalance DECIMAL(18,2) = 0
AS
BEGIN
    SET NOCOUNT ON;
    DECLARE @ReconID INT;
    DECLARE @PrevReconID INT;
    DECLARE @Deposits DECIMAL(18,2);
    DECLARE @InHouse DECIMAL(18,2);
    DECLARE @Debtors DECIMAL(18,2);
    IF @DoReset = 1
        UPDATE SdSalesRecon SET OpeningBalance = @OpeningBalance WHERE SalesReconID = @SalesReconID;
    SET @ReconID = (SELECT SalesReconID FROM SdSalesRecon WHERE SalesReconID = @SalesReconID);
    WHILE @ReconID IS NOT NULL
    BEGIN
        SET @PrevReconID = (SELECT MAX(SalesReconID) FROM SdSalesRecon WHERE SalesReconID < @ReconID);
        IF @ReconID <> @SalesReconID OR @DoReset = 0
            UPDATE SdSalesRecon SET OpeningBalance = ISNULL((SELECT P.ClosingBalance FROM SdSalesRecon P WHERE P.SalesReconID = @PrevReconID), 0) WHERE SalesReconID = @ReconID;
        EXEC GetLedgerTransactions @ReconID, @PrevReconID, 3, 0, 1, @Deposits OUTPUT;
        EXEC GetLedgerTransactions @ReconID, @PrevReconID, 1, 0, 1, @InHouse OUTPUT;
        EXEC GetLedgerTransactions @ReconID, @PrevReconID, 2, 0, 1, @Debtors OUTPUT;
        UPDATE SdSalesRecon SET ClosingBalance = ISNULL(OpeningBalance, 0) + ISNULL(DayEndTotal, 0),
            DepositLedger_Closing = @Deposits,
            InHouseLedger_Closing = @InHouse,
            DebtorLedger_Opening = ISNULL((SELECT P.DebtorLedger_Closing FROM SdSalesRecon P WHERE P.SalesReconID = @PrevReconID), @DebtorLedgerOpening),
            DebtorLedger_Closing = @Debtors
        WHERE SalesReconID = @ReconID;
        SET @ReconID = (SELECT MIN(SalesReconID) FROM SdSalesRecon WHERE SalesReconID > @ReconID);
    END
END
GO

-- The transactions of the day ends @StartSalesReconID to @SalesReconID, and those that these
-- day ends reversed, for the accounting summary (@LedgerID 1 to 3: only those that stand in that
-- ledger of GetLedgerTransactions at the close of @SalesReconID). @ReportType and the two dates
-- are the callers' (the range is by day end). Columns in the order that the summaries read them:
-- the transaction, its day ends in the ledgers, the refunded original (Refund_TransactionID),
-- the GL code of its product, else of its expense type, payment type, levy or category, the
-- debtor's or guest's name, the credit note, return and tax, the invoice, the revenue centre and
-- its GL code; then of the
-- original (the refunded transaction, else the transaction itself, as a reversal undoes it):
-- whether it was a deposit (a reservation's, taking effect after the day end that closed it) and
-- its GUID in the accounting system.
CREATE PROCEDURE [dbo].[GetAccountingSummaryTransactions]
    @StartSalesReconID INT,
    @SalesReconID INT,
    @LedgerID INT = 0,
    @ReportType INT = 0,
    @PrevSalesReconDate DATETIME = NULL,
    @SalesReconDate DATETIME = NULL
AS
BEGIN
    SET NOCOUNT ON;
    SELECT T.TransactionID, T.ReservationID, T.PaymentTypeID, T.ExpenseTypeID, T.SalesReconID,
        CAST(NULLIF(T.Debtors_DayEnd, 0) AS INT) AS Debtors_DayEnd, T.DateEffective, T.Amount, T.Comments, T.Reversed_SalesReconID,
        CASE WHEN T.Refund_TransactionID IS NULL THEN 0 ELSE 1 END AS IsRefund, PT.Name AS PayTypeDescription,
        CAST(NULLIF(T.InHouse_DayEnd, 0) AS INT) AS InHouse_DayEnd, T.Refund_TransactionID, T.Cancellation_TransactionID,
        CAST(NULLIF(O.Debtors_DayEnd, 0) AS INT) AS OrigTranDebtors_DayEnd, O.SalesReconID AS OrigTranReconID, T.Refunded,
        T.ProductID, T.AccountID, T.ContactID, T.LevyID, T.LevySource_TransactionID, T.DateCreated,
        CAST(ISNULL((SELECT -SUM(F.Amount) FROM SdTransactions F WHERE F.Refund_TransactionID = T.TransactionID), 0) AS DECIMAL(18,2)) AS RefundedAmount,
        CAST(ISNULL((SELECT -SUM(F.Amount) FROM SdTransactions F WHERE F.Refund_TransactionID = T.TransactionID AND F.SalesReconID BETWEEN @StartSalesReconID AND @SalesReconID), 0) AS DECIMAL(18,2)) AS RefundedNowAmount,
        O.DateEffective AS OrigTranEffectiveDate, O.Amount AS OrigTranAmount,
        (SELECT TOP 1 CAST(G.GLAccount AS NVARCHAR(255)) FROM SdlGLCodes G WHERE G.ProductID = T.ProductID OR G.ExpenseTypeID = T.ExpenseTypeID OR G.PaymentTypeID = T.PaymentTypeID OR G.LevyID = T.LevyID OR G.CategoryID = T.CategoryID ORDER BY CASE WHEN G.ProductID = T.ProductID THEN 0 WHEN G.ExpenseTypeID = T.ExpenseTypeID THEN 1 WHEN G.PaymentTypeID = T.PaymentTypeID THEN 2 WHEN G.LevyID = T.LevyID THEN 3 ELSE 4 END, G.GLCodeID) AS GLCode,
        (SELECT TOP 1 G.GLAccountDescription FROM SdlGLCodes G WHERE G.ProductID = T.ProductID OR G.ExpenseTypeID = T.ExpenseTypeID OR G.PaymentTypeID = T.PaymentTypeID OR G.LevyID = T.LevyID OR G.CategoryID = T.CategoryID ORDER BY CASE WHEN G.ProductID = T.ProductID THEN 0 WHEN G.ExpenseTypeID = T.ExpenseTypeID THEN 1 WHEN G.PaymentTypeID = T.PaymentTypeID THEN 2 WHEN G.LevyID = T.LevyID THEN 3 ELSE 4 END, G.GLCodeID) AS GLDescription,
        CASE WHEN T.AccountID IS NOT NULL THEN (SELECT A.NAME FROM SdAccounts A WHERE A.AccountID = T.AccountID)
             ELSE (SELECT ISNULL(C.FirstName, '') + ' ' + ISNULL(C.LastName, '') FROM SdContacts C WHERE C.ContactID = T.ContactID) END AS DebtorName,
        T.CreditNote_InvoiceID, T.CreditNotePaid, T.ReturnedDate, T.Tax, T.Tax1Perc, T.Tax1_TaxID, T.BankDate, T.InvoiceID, T.RevenueCentreID,
        (SELECT TOP 1 CAST(G.GLAccount AS NVARCHAR(255)) FROM SdlGLCodes G WHERE G.PosRevenueID = T.RevenueCentreID) AS RevenueCentreGLCode, O.Reversed_SalesReconID AS OrigTranReversed_SalesReconID,
        (SELECT R.SalesReconDate FROM SdSalesRecon R WHERE R.SalesReconID = O.SalesReconID) AS OrigTranCloseDate,
        CAST(CASE WHEN OT.ReservationID > 0 AND OT.DateEffective > ISNULL((SELECT R.SalesReconDate FROM SdSalesRecon R WHERE R.SalesReconID = OT.SalesReconID), @SalesReconDate) THEN 1 ELSE 0 END AS BIT) AS OrigTranIsDeposit,
        T.DateChanged, OT.InternalGuid AS OrigTranGUID
    FROM SdTransactions T
    LEFT JOIN SdTransactions O ON O.TransactionID = T.Refund_TransactionID
    LEFT JOIN SdTransactions OT ON OT.TransactionID = ISNULL(T.Refund_TransactionID, T.TransactionID)
    LEFT JOIN SdlPaymentTypes PT ON PT.PaymentTypeID = T.PaymentTypeID
    WHERE (T.SalesReconID BETWEEN @StartSalesReconID AND @SalesReconID OR T.Reversed_SalesReconID BETWEEN @StartSalesReconID AND @SalesReconID)
      AND (@LedgerID NOT IN (1, 2, 3) OR @LedgerID = CASE WHEN ISNULL(T.Debtors_DayEnd, 0) > 0 AND T.Debtors_DayEnd <= @SalesReconID THEN 2 WHEN ISNULL(T.InHouse_DayEnd, 0) > 0 AND T.InHouse_DayEnd <= @SalesReconID THEN 1 ELSE 3 END)
    ORDER BY T.SalesReconID, T.DateEffective, T.TransactionID;
END
GO

-- The cancellation fees (product 3) that stand on no invoice (no uncancelled invoice line, as
-- the history invoicing finds them) and were not cancelled, grouped by reservation, account and
-- contact as they are invoiced, with the reservation's date.
CREATE PROCEDURE [dbo].[UnInvoicedCanFees]
AS
BEGIN
    SET NOCOUNT ON;
    SELECT T.TransactionID, T.ReservationID, T.AccountID, T.ContactID, R.DateCreated
    FROM SdTransactions T
    LEFT JOIN SdReservations R ON R.ReservationID = T.ReservationID
    WHERE T.ProductID = 3 AND T.InvoiceID IS NULL AND T.Cancel_TransactionID IS NULL
      AND NOT EXISTS (SELECT 1 FROM SxInvoiceTransaction X WHERE X.TransactionID = T.TransactionID AND X.IsCancelled = 0)
    ORDER BY T.ReservationID, T.AccountID, T.ContactID, T.TransactionID;
END
GO

-- The accommodation revenue of the twelve months from @Date by the reservations' rate names:
-- the rate name, the month (0 for the month of @Date to 11) and the revenue; @AccID other than
-- 0 takes only the transactions of that account.
CREATE PROCEDURE [dbo].[RateOccupancy]
    @Date DATETIME,
    @AccID INT = 0
AS
BEGIN
    SET NOCOUNT ON;
    SELECT R.RateNameID, DATEDIFF(mm, @Date, T.DateEffective) AS MonthIndex, SUM(T.Amount) AS Revenue
    FROM SdTransactions T
    INNER JOIN SdReservations R ON R.ReservationID = T.ReservationID
    INNER JOIN SdlProducts P ON P.ProductID = T.ProductID
    INNER JOIN SdlProductTypes PT ON PT.ProductTypeID = P.ProductTypeID
    WHERE PT.ProductTypeType = 0 AND T.Cancel_TransactionID IS NULL
      AND DATEDIFF(mm, @Date, T.DateEffective) BETWEEN 0 AND 11
      AND (@AccID = 0 OR T.AccountID = @AccID)
    GROUP BY R.RateNameID, DATEDIFF(mm, @Date, T.DateEffective)
    ORDER BY R.RateNameID, MonthIndex;
END
GO

-- A stock balance in units: a bulk product's balance by volume (1) is kept in millilitres and
-- one by weight (2) in milligrams, as the stock reports and the stock take import convert them.
CREATE FUNCTION [dbo].[GetStockBalanceAsUnits] (@ProductID INT, @Balance DECIMAL(18,4))
RETURNS DECIMAL(18,4)
AS
BEGIN
    RETURN ISNULL((SELECT CASE WHEN P.IsBulkProduct = 1 AND P.MeasurementTypeID = 1 THEN @Balance / 1000
                               WHEN P.IsBulkProduct = 1 AND P.MeasurementTypeID = 2 THEN @Balance / 1000000
                               ELSE @Balance END
                   FROM SdlProducts P WHERE P.ProductID = @ProductID), @Balance);
END
GO

-- BelraBex core
CREATE TABLE [dbo].[SdActivityLog] (
    [Category] int NULL,
    [UserID] int NULL,
    [ActionDate] datetime NULL,
    [Tag] int NULL,
    [Description] nvarchar(max) NULL
)
GO

CREATE TABLE [dbo].[SdUserLogins] (
    [UserID] int NULL,
    [AppType] int NULL,
    [DateLogin] datetime NULL,
    [DateLogout] datetime NULL
)
GO

CREATE TABLE [dbo].[SdlAppSecurities] (
    [AppSecurityID] int NULL,
    [Name] nvarchar(255) NULL,
    [Description] nvarchar(max) NULL
)
GO

CREATE TABLE [dbo].[SxUserAppSecurity] (
    [UserID] int NULL,
    [AppSecurityID] int NULL
)
GO

CREATE TABLE [dbo].[SdlLookups] (
    [LookupCode] nvarchar(50) NULL,
    [ID] int NULL,
    [Name] nvarchar(255) NULL,
    [Description] nvarchar(max) NULL
)
GO

CREATE TABLE [dbo].[SdlProfileInstances] (
    [ProfileInstanceID] int NULL,
    [ProfileClassID] int NULL,
    [Name] nvarchar(255) NULL
)
GO

CREATE TABLE [dbo].[SdlReportFavorites] (
    [UserID] int NULL,
    [Favorites] nvarchar(max) NULL
)
GO

CREATE TABLE [dbo].[SlCountries] (
    [CountryID] int NULL,
    [Name] nvarchar(255) NULL
)
GO

CREATE TABLE [dbo].[SdlCurrencies] (
    [CurrencyID] int NULL,
    [CurrencyNumber] int NULL,
    [Symbol] nvarchar(20) NULL
)
GO

CREATE TABLE [dbo].[SdNotes] (
    [NoteID] int IDENTITY(1,1) NOT NULL,
    [Description] nvarchar(max) NULL,
    [UserCreatedID] int NULL,
    [IsReminded] bit NULL DEFAULT ((0)),
    [UserID] int NULL,
    [DueDate] datetime NULL,
    [EmployeeGroupID] int NULL,
    [DateCreated] datetime NULL,
    [IsComplete] bit NULL DEFAULT ((0))
)
GO

-- dashboard
CREATE TABLE [dbo].[SdlDashboardItems] (
    [DashboardItemID] int NULL,
    [Name] nvarchar(255) NULL,
    [IsActive] bit NULL DEFAULT ((1))
)
GO

CREATE TABLE [dbo].[SdAttachments] (
    [AttachmentID] int NULL,
    [ReservationID] int NULL,
    [FileName] nvarchar(255) NULL
)
GO

CREATE TABLE [dbo].[SdlImages] (
    [ImageID] int NULL,
    [Image] varbinary(max) NULL,
    [BDCTagID] int NULL,
    [IsMain] bit NULL DEFAULT ((0)),
    [Amenity] nvarchar(255) NULL,
    [Caption] nvarchar(255) NULL,
    [IsGalleryImage] bit NULL DEFAULT ((0))
)
GO
CREATE SEQUENCE [dbo].[Seq_SdlImages] AS int START WITH 1 INCREMENT BY 1;
GO
INSERT INTO [dbo].[SsSequences] ([TableName], [NextValue]) VALUES ('SdlImages', 1)
GO

CREATE TABLE [dbo].[SdlInterfaces] (
    [GuestRevuActive] bit NULL DEFAULT ((0)),
    [GuestRevuManual] bit NULL DEFAULT ((0)),
    [MajesticActive] bit NULL DEFAULT ((0)),
    [RevinateActive] bit NULL DEFAULT ((0)),
    [RevinateUsername] nvarchar(255) NULL,
    [RevinatePassword] nvarchar(255) NULL,
    [EverlyticActive] bit NULL DEFAULT ((0)),
    [EverlyticUserName] nvarchar(255) NULL,
    [EverlyticAPIKey] nvarchar(255) NULL,
    [TorqueActive] bit NULL DEFAULT ((0)),
    [ActiveCampaignActive] bit NULL DEFAULT ((0)),
    [ActiveCampaignAPIKey] nvarchar(255) NULL,
    [ActiveCampaignAccName] nvarchar(255) NULL,
    [SurveyEmailAddress] nvarchar(255) NULL,
    [ESDActive] bit NULL DEFAULT ((0)),
    [ESDDeviceID] int NULL DEFAULT ((0)),
    [DayEndResetBalBusy] bit NULL DEFAULT ((0)),
    [DayEndResetBalUserID] int NULL
)
GO

CREATE TABLE [dbo].[SdlESDCategories] (
    [Category] nvarchar(max) NULL
)
GO

-- reservations, transactions, invoices, accounts and contacts
CREATE TABLE [dbo].[SdContactSurveys] (
    [VenueID] int NULL,
    [ContactID] int NULL,
    [ReservationID] int NULL,
    [Link] nvarchar(255) NULL,
    [CompletedDate] datetime NULL,
    [Result1] int NULL,
    [Result2] int NULL,
    [Result3] int NULL,
    [Source] nvarchar(255) NULL
)
GO

CREATE TABLE [dbo].[SxTerminalCategoryRevenue] (
    [TerminalNo] nvarchar(255) NULL,
    [CategoryID] int NULL,
    [SubCategoryID] int NULL,
    [RevenueCentreID] int NULL
)
GO

CREATE TABLE [dbo].[SdAllocations] (
    [AllocationID] int NULL,
    [AccountID] int NULL,
    [ProductID] int NULL,
    [DateFrom] datetime NULL,
    [DateTo] datetime NULL,
    [UserID] int NULL
)
GO

CREATE TABLE [dbo].[SxInvoiceSetupDoNotSummarise] (
    [ProductID] int NULL
)
GO

CREATE TABLE [dbo].[SdInvoiceLayout] (
    [VenueID] int NULL,
    [TransView] int NULL,
    [HeaderText] nvarchar(max) NULL,
    [FooterText] nvarchar(max) NULL
)
GO

CREATE TABLE [dbo].[SdHTMLDocs] (
    [HTMLDocID] int NULL,
    [VenueID] int NULL,
    [Name] nvarchar(255) NULL,
    [HTMLBody] nvarchar(max) NULL,
    [HTMLDocType] int NULL,
    [AttachPDF] bit NULL DEFAULT ((0)),
    [InvoiceTypeAccount] int NULL,
    [InvoiceTypeGuest] int NULL,
    [IsActive] bit NULL DEFAULT ((1))
)
GO

CREATE TABLE [dbo].[SdCustomDocsData] (
    [CustomDocID] int NULL,
    [ReservationID] int NULL,
    [ContactID] int NULL,
    [AccountID] int NULL,
    [InvoiceID] int NULL,
    [QuoteID] int NULL,
    [TranID] int NULL,
    [ActiveUserID] int NULL,
    [HTMLDocID] int NULL,
    [HTMLDocType] int NULL,
    [InvoiceType] int NULL,
    [StatementType] int NULL,
    [UseGroupPax] bit NULL DEFAULT ((0)),
    [Email] bit NULL DEFAULT ((0)),
    [StatementFromRes] bit NULL DEFAULT ((0)),
    [StartDate] datetime NULL,
    [EndDate] datetime NULL,
    [CustomTranIDs] nvarchar(max) NULL,
    [OrderNumber] nvarchar(255) NULL,
    [DateCreated] datetime NULL,
    [DateIssued] datetime NULL,
    [Balance] money NULL
)
GO

CREATE SEQUENCE [dbo].[Seq_SdCustomDocsData] AS int START WITH 1 INCREMENT BY 1;
GO

-- point of sale, slips, online ordering
CREATE TABLE [dbo].[SdTimeAndAttendance] (
    [UserID] int NULL,
    [DateTimeClockin] datetime NULL,
    [DateTimeClockout] datetime NULL,
    [ClockOutUserID] int NULL,
    [ChangedClockInUserID] int NULL,
    [ChangedClockOutUserID] int NULL,
    [OriginalClockInDate] datetime NULL,
    [OriginalClockOutDate] datetime NULL,
    [Rate] money NULL
)
GO

CREATE TABLE [dbo].[SdPosTabDocketPrints] (
    [PosTabID] int NULL,
    [TableName] nvarchar(255) NULL,
    [BalanceDue] money NULL,
    [UserID] int NULL,
    [SupervisorID] int NULL,
    [DatePrinted] datetime NULL
)
GO

CREATE TABLE [dbo].[TabletPOSRestaurants] (
    [RestaurantID] int NULL,
    [TabletPOSName] nvarchar(255) NULL,
    [TabletPOSCode] nvarchar(255) NULL
)
GO

CREATE SEQUENCE [dbo].[Seq_TabletPOSRestaurants] AS int START WITH 1 INCREMENT BY 1;
GO

INSERT INTO [dbo].[SsSequences] ([TableName], [NextValue]) VALUES ('TabletPOSRestaurants', 1)
GO

CREATE TABLE [dbo].[ESDCategoryLink] (
    [CategoryID] int NULL,
    [ESDCategoryID] int NULL,
    [Description] nvarchar(255) NULL
)
GO

CREATE TABLE [dbo].[OnlineOrderingSetup] (
    [OnlineOrderingSetupID] int NULL,
    [TerminalID] int NULL,
    [RateNameID] int NULL,
    [EmployeeUserID] int NULL,
    [IsActive] bit NULL DEFAULT ((0)),
    [WebsiteURL] nvarchar(255) NULL,
    [LogoImageID] int NULL,
    [AddressBackGroundImage] nvarchar(max) NULL
)
GO

CREATE TABLE [dbo].[OnlineOrderingImages] (
    [ImageID] int NULL,
    [Image] nvarchar(max) NULL
)
GO

CREATE TABLE [dbo].[OnlineOrderingOperatingHours] (
    [DayOfWeek] int NULL,
    [IsOpen] bit NULL DEFAULT ((1)),
    [OpenTime] nvarchar(5) NULL,
    [CloseTime] nvarchar(5) NULL
)
GO

CREATE TABLE [dbo].[OnlineOrderingProducts] (
    [TerminalID] int NULL,
    [ProductID] int NULL,
    [Description] nvarchar(max) NULL,
    [Price] money NULL,
    [IsActive] bit NULL DEFAULT ((1)),
    [CategoryID] int NULL,
    [SubCategoryID] int NULL,
    [Image] nvarchar(max) NULL
)
GO

CREATE TABLE [dbo].[OnlineOrderingCategories] (
    [TerminalID] int NULL,
    [CategoryID] int NULL,
    [Name] nvarchar(255) NULL,
    [ParentCategoryID] int NULL,
    [DisplaySequence] int NULL,
    [IsActive] bit NULL DEFAULT ((1))
)
GO

CREATE TABLE [dbo].[OnlineOrderingModifiers] (
    [CommentID] int NULL,
    [Comment] nvarchar(255) NULL,
    [ProductID] int NULL
)
GO

CREATE SEQUENCE [dbo].[Seq_OnlineOrderingModifiers] AS int START WITH 1 INCREMENT BY 1;
GO

INSERT INTO [dbo].[SsSequences] ([TableName], [NextValue]) VALUES ('OnlineOrderingModifiers', 1)
GO

-- day ends, month ends, cash-ups and accounting exports
CREATE TABLE [dbo].[SXCashUps] (
    [CashUpNumber] int NULL,
    [DateCashedUp] datetime NULL,
    [FloatReceived] money NULL,
    [PaymentTypeID] int NULL,
    [Total] money NULL,
    [UserID] int NULL
)
GO

-- the cached lists (SdlCache)
CREATE TABLE [dbo].[SdlMealCategories] (
    [MealCategoryID] int NULL,
    [Name] nvarchar(255) NULL,
    [ChargeOnArrival] bit NULL DEFAULT ((0))
)
GO
