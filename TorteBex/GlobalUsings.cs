// Older names of types that the files of this part still use.
global using GarletorUserModel = Infrastructure.Common.Models.SdlUserModel;
global using GarletorReferalModel = Infrastructure.Common.Models.SdlReferalModel;
global using GarletorCountryModel = Infrastructure.Common.Models.SdlCountryModel;
global using GarletorDivisionModel = Infrastructure.Common.Models.SdlDivisionModel;
global using GarletorMarketCategoryModel = Infrastructure.Common.Models.SdlMarketCategoryModel;
global using GarletorReservationTypeModel = Infrastructure.Common.Models.SdlReservationTypeModel;
global using GarletorConferenceTypeModel = Infrastructure.Common.Models.SdlConferenceTypeModel;
global using GarletorLookupElement = Infrastructure.Common.Models.SdlLookupElement;
global using GarletorAccountingExports = BelraBex.SdlAccountingExports;
global using GarletorPaymentTypeModel = Infrastructure.Common.Models.SdlPaymentTypeModel;
global using GarletorExpenseTypeModel = Infrastructure.Common.Models.SdlExpenseTypeModel;
global using GarletorReservationStatusModel = Infrastructure.Common.Models.SdlReservationStatusModel;
global using BrameviaProductTypeModel = Infrastructure.Common.Models.SdhProductTypeModel;
global using BrameviaProductModel = Infrastructure.Common.Models.SdhProductModel;
global using BrameviaCurrencyModel = Infrastructure.Common.Models.SdhCurrencyModel;
global using BrameviaRateNameModel = Infrastructure.Common.Models.SdhRateNameModel;
global using BrameviaMonthRatesModel = Infrastructure.Common.Models.SdhMonthRatesModel;
// Older names of the enums that the files of this part still use.
global using DefaultAccountType = Infrastructure.Common.Enums.AccountType;
global using Enums = Infrastructure.Common.Enums;
global using ProductTypeType = Infrastructure.Common.Enums.ProductTypeTypes;
global using PRODUCT_TYPES = Infrastructure.Common.Enums.ProductTypeTypes;
global using ReservationType = Infrastructure.Common.Enums.ReservationTypes;
global using RESERVATION_TYPES = Infrastructure.Common.Enums.ReservationTypes;
global using RESERVATION_STATUSES = Infrastructure.Common.Enums.ReservationStatus;
global using expenseType = Infrastructure.Common.Enums.ExpenseType;
global using productTypes = Infrastructure.Common.Enums.Products;
global using enMeasurementType = Infrastructure.Common.Enums.MeasurementTypes;
global using AppEnum = Infrastructure.Common.Enums.ModuleTypes;
global using ApplicationAreas = Infrastructure.Common.Enums.ModuleTypes;
// Other names of one type.
global using SdhPosTerminals = BelraBex.SdhTerminal;
global using POSItem = Infrastructure.Common.Structs.PosRevenueStruct;
