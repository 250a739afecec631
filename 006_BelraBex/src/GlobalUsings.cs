// Older names of types that the files of this part still use.
global using GarletorLookupElement = Infrastructure.Common.Models.SdlLookupElement;
