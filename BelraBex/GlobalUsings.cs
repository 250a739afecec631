// Older names of types that the files of this part still use.
global using GarletorLookupElement = Infrastructure.Common.Models.SdlLookupElement;
global using BrameviaPosTabModel = Infrastructure.Common.Models.SdhPosTabModel;
global using BrameviaTransactionModel = Infrastructure.Common.Models.SdhTransactionModel;
global using GarletorAccountingExports = BelraBex.SdlAccountingExports;
global using GarletorMonthEnds = BelraBex.SdlMonthEnds;
