// Older names of types that the files of this part still use.
global using GarletorUserModel = Infrastructure.Common.Models.SdlUserModel;
global using GarletorReferalModel = Infrastructure.Common.Models.SdlReferalModel;
global using GarletorCountryModel = Infrastructure.Common.Models.SdlCountryModel;
global using GarletorDivisionModel = Infrastructure.Common.Models.SdlDivisionModel;
global using GarletorMarketCategoryModel = Infrastructure.Common.Models.SdlMarketCategoryModel;
global using GarletorReservationTypeModel = Infrastructure.Common.Models.SdlReservationTypeModel;
global using GarletorConferenceTypeModel = Infrastructure.Common.Models.SdlConferenceTypeModel;
global using GarletorLookupElement = Infrastructure.Common.Models.SdlLookupElement;
// Other names of one type.
global using SdhPosTerminals = BelraBex.SdhTerminal;
global using POSItem = Infrastructure.Common.Structs.PosRevenueStruct;
