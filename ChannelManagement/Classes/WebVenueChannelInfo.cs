/*
 * Converts a list of venue-channel records from the PMS2WEB struct shape into the common struct
 * shape, giving one output record per input record in the same order. The static Map walks the
 * input once. For each record it builds a new OnlineChannelModel from mChannel, a new
 * OnlineVenueChannelModel from mVenueChannel and a new product-ID list, then wraps all three in a
 * new common VenueChannelInfo. No state is kept between calls, and nothing is filtered, merged or
 * checked, so the output mirrors the input record for record.
 */
using System.Collections.Generic;
using Infrastructure.Common.PMS2WEB.Models;
using Infrastructure.Common.PMS2WEB.Structs;
using BelraBex;
using Infrastructure.Common.Enums;
using Infrastructure.Common.Structs;
using Logging;

namespace ChannelManagement.Classes
{
    /// <summary>
    /// Holds only the static Map converter and keeps no instance state, so it is used without
    /// creating an instance.
    /// </summary>
    public  class WebVenueChannelInfo
    {
        /// <summary>
        /// Returns a new common list the same length as the input, where input element i becomes
        /// output element i. An empty input gives an empty list, and a null input makes the foreach
        /// throw before anything is returned. Both the Infrastructure.Common.Structs and
        /// Infrastructure.Common.PMS2WEB.Structs namespaces are imported and both define
        /// VenueChannelInfo, so each use is written with its full namespace. A bare
        /// VenueChannelInfo would be ambiguous and would not compile.
        /// </summary>
        public static List<Infrastructure.Common.Structs.VenueChannelInfo> Map(List<Infrastructure.Common.PMS2WEB.Structs.VenueChannelInfo> pVenChanIn)
        {
            // The result list is a new list, so a caller can add to it or remove from it without
            // touching the input list.
            List<Infrastructure.Common.Structs.VenueChannelInfo> lvinfo = new List<Infrastructure.Common.Structs.VenueChannelInfo>();

            // Each input record is handled on its own, with no lookup across records. An exception
            // on any record, such as a null ProductIDs, ends the loop, and no partial list is
            // returned.
            foreach (var vci in pVenChanIn)
            {
                // The channel part and the venue-channel part are copied property by property,
                // each target property taking the source property of the same name. This covers
                // contact, address, commission, levy, tax, banking, invoice text and website
                // colour settings, plus the four numbered slots for rate names, included-price
                // texts, specials, minimum stays and close-on-arrival or close-on-departure flags.
                // A property added to either model is not picked up automatically: it stays at its
                // default in the output until a matching assignment is added here. ProductIDs gets
                // a new List<int> filled from the source sequence, so later changes to one list do
                // not show in the other. For example, a source holding {3, 7} yields a separate
                // list {3, 7}. A null source ProductIDs makes that List<int> constructor throw
                // ArgumentNullException.
                lvinfo.Add(new Infrastructure.Common.Structs.VenueChannelInfo() {
                    Channel = new OnlineChannelModel()
                    {
                        ChannelID = vci.mChannel.ChannelID,
                        IntegratorID = vci.mChannel.IntegratorID,
                        IntegratorName = vci.mChannel.IntegratorName,
                        Name = vci.mChannel.Name,
                        UserName = vci.mChannel.UserName,
                        Password = vci.mChannel.Password,
                        VenueCommPerc = vci.mChannel.VenueCommPerc,
                        VenueCommAmount = vci.mChannel.VenueCommAmount,
                        VenueCommMontlyAmount = vci.mChannel.VenueCommMontlyAmount,
                        VenueCommCurrency = vci.mChannel.VenueCommCurrency,
                        LordaliaCommPerc = vci.mChannel.LordaliaCommPerc,
                        LordaliaCommAmount = vci.mChannel.LordaliaCommAmount,
                        LordaliaCommMontlyAmount = vci.mChannel.LordaliaCommMontlyAmount,
                        LordaliaCommCurrency = vci.mChannel.LordaliaCommCurrency,
                        CommencementDate = vci.mChannel.CommencementDate,
                        DepositPerc = vci.mChannel.DepositPerc,
                        CurrencySymbol = vci.mChannel.CurrencySymbol,
                        PostalAddress = vci.mChannel.PostalAddress,
                        PostalProv = vci.mChannel.PostalProv,
                        PostalCode = vci.mChannel.PostalCode,
                        PostalCity = vci.mChannel.PostalCity,
                        PostalCountryID = vci.mChannel.PostalCountryID,
                        PhysicalAddress = vci.mChannel.PhysicalAddress,
                        PhysicalProv = vci.mChannel.PhysicalProv,
                        PhysicalCode = vci.mChannel.PhysicalCode,
                        PhysicalCity = vci.mChannel.PhysicalCity,
                        PhysicalCountryID = vci.mChannel.PhysicalCountryID,
                        AdminLastname = vci.mChannel.AdminLastname,
                        AdminFirstname = vci.mChannel.AdminFirstname,
                        AdminCell = vci.mChannel.AdminCell,
                        AdminTell = vci.mChannel.AdminTell,
                        AdminFax = vci.mChannel.AdminFax,
                        AdminEmail = vci.mChannel.AdminEmail,
                        TechicalLastname = vci.mChannel.TechicalLastname,
                        TechicalFirstname = vci.mChannel.TechicalFirstname,
                        TechicalCell = vci.mChannel.TechicalCell,
                        TechicalTell = vci.mChannel.TechicalTell,
                        TechicalFax = vci.mChannel.TechicalFax,
                        TechicalEmail = vci.mChannel.TechicalEmail,
                        CommissionDeducted = vci.mChannel.CommissionDeducted,
                        GuestPays = vci.mChannel.GuestPays,
                        PrivateChannel = vci.mChannel.PrivateChannel,
                        Authorised = vci.mChannel.Authorised,
                        TimeArrive = vci.mChannel.TimeArrive,
                        TimeDepart = vci.mChannel.TimeDepart,
                        ContactText1Label = vci.mChannel.ContactText1Label,
                        ContactText2Label = vci.mChannel.ContactText2Label,
                        ReservationText1 = vci.mChannel.ReservationText1,
                        ReservationText2 = vci.mChannel.ReservationText2,
                        ReservationText3 = vci.mChannel.ReservationText3,
                        ReservationText4 = vci.mChannel.ReservationText4,
                        Child1Label = vci.mChannel.Child1Label,
                        Child2Label = vci.mChannel.Child2Label,
                        Child3Label = vci.mChannel.Child3Label,
                        UseTax = vci.mChannel.UseTax,
                        TaxPercentage = vci.mChannel.TaxPercentage,
                        WebsiteBackgroundColor = vci.mChannel.WebsiteBackgroundColor,
                        WebsitePanelColor = vci.mChannel.WebsitePanelColor,
                        WebsitePanelFontColor = vci.mChannel.WebsitePanelFontColor,
                        WebsitePanelBodyColor = vci.mChannel.WebsitePanelBodyColor,
                        WebsitePanelBodyFontColor = vci.mChannel.WebsitePanelBodyFontColor,
                        WebsiteGridHeaderColor = vci.mChannel.WebsiteGridHeaderColor,
                        WebsiteGridHeaderFontColor = vci.mChannel.WebsiteGridHeaderFontColor,
                        WebsiteButtonBackgroundColor = vci.mChannel.WebsiteButtonBackgroundColor,
                        WebsiteButtonFontColor = vci.mChannel.WebsiteButtonFontColor,
                        WebsiteButtonHoverBackgroundColor = vci.mChannel.WebsiteButtonHoverBackgroundColor,
                        WebsiteButtonHoverFontColor = vci.mChannel.WebsiteButtonHoverFontColor,
                        WebsiteCalendarSoldColor = vci.mChannel.WebsiteCalendarSoldColor,
                        WebsiteCalendarCurrentDateColor = vci.mChannel.WebsiteCalendarCurrentDateColor,
                        WebsiteCalendarSpecialsColor = vci.mChannel.WebsiteCalendarSpecialsColor,
                        OwnWebsiteChannel = vci.mChannel.OwnWebsiteChannel,
                        UseChannelColors = vci.mChannel.UseChannelColors,
                        Font = vci.mChannel.Font,
                        CompanySourceChannelID = vci.mChannel.CompanySourceChannelID,
                        IsLiteChannel = vci.mChannel.IsLiteChannel,
                        IsWhitelabel = vci.mChannel.IsWhitelabel,
                        ShowMultipleVenues = vci.mChannel.ShowMultipleVenues,
                        VCSTerminal = vci.mChannel.VCSTerminal,
                        ShowExtraAvailability = vci.mChannel.ShowExtraAvailability,
                        DefaultCountry = vci.mChannel.DefaultCountry,
                        ConfirmationDepositPercentage = vci.mChannel.ConfirmationDepositPercentage,
                        Levy1Name = vci.mChannel.Levy1Name,
                        Levy2Name = vci.mChannel.Levy2Name,
                        Levy1Percentage = vci.mChannel.Levy1Percentage,
                        Levy2Percentage = vci.mChannel.Levy2Percentage,
                        Levy1AccomOnly = vci.mChannel.Levy1AccomOnly,
                        Levy2AccomOnly = vci.mChannel.Levy2AccomOnly,
                        Levy1RateType = vci.mChannel.Levy1RateType,
                        Levy2RateType = vci.mChannel.Levy2RateType,
                        TaxName = vci.mChannel.TaxName,
                        AllowInvoiceCancel = vci.mChannel.AllowInvoiceCancel,
                        InvoiceSummaryDisplayed = vci.mChannel.InvoiceSummaryDisplayed,
                        ApplyLevy1OnPackageExtras = vci.mChannel.ApplyLevy1OnPackageExtras,
                        ApplyLevy2OnPackageExtras = vci.mChannel.ApplyLevy2OnPackageExtras,
                        CancellationPolicy = vci.mChannel.CancellationPolicy,
                        InvoiceHeader = vci.mChannel.InvoiceHeader,
                        ProFormaHeader = vci.mChannel.ProFormaHeader,
                        LevyHeading = vci.mChannel.LevyHeading,
                        InvoiceMessage = vci.mChannel.InvoiceMessage,
                        ProFormaMessage = vci.mChannel.ProFormaMessage,
                        BankName = vci.mChannel.BankName,
                        BankBranchName = vci.mChannel.BankBranchName,
                        BankBranchCode = vci.mChannel.BankBranchCode,
                        BankAccountHolder = vci.mChannel.BankAccountHolder,
                        BankAccountNumber = vci.mChannel.BankAccountNumber,
                        BankSwiftCode = vci.mChannel.BankSwiftCode,
                        InvoiceBanking = vci.mChannel.InvoiceBanking,
                        ProFormaBanking = vci.mChannel.ProFormaBanking,
                        InvoiceCancel = vci.mChannel.InvoiceCancel,
                        ProFormaCancel = vci.mChannel.ProFormaCancel,
                        CompanyRegNo = vci.mChannel.CompanyRegNo,
                        VATRegNo = vci.mChannel.VATRegNo,
                        Website = vci.mChannel.Website,
                        CompanyInvoiceName = vci.mChannel.CompanyInvoiceName,
                        SourceChannelID = vci.mChannel.SourceChannelID,
                        FacebookPageID = vci.mChannel.FacebookPageID,
                        DepositDueDays = vci.mChannel.DepositDueDays,
                        DepositDueFromDateCreated = vci.mChannel.DepositDueFromDateCreated,
                        PayGateCompanyID = vci.mChannel.PayGateCompanyID,
                        PayGatePassword = vci.mChannel.PayGatePassword,
                        OpenAPIChannel = vci.mChannel.OpenAPIChannel
                    },
                    VenueChannel = new OnlineVenueChannelModel()
                    {
                        VenueID = vci.mVenueChannel.VenueID,
                        ChannelID = vci.mVenueChannel.ChannelID,
                        RateNameID = vci.mVenueChannel.RateNameID,
                        RateNameID2 = vci.mVenueChannel.RateNameID2,
                        RateNameID3 = vci.mVenueChannel.RateNameID3,
                        RateNameID4 = vci.mVenueChannel.RateNameID4,
                        RateName = vci.mVenueChannel.RateName,
                        RateName2 = vci.mVenueChannel.RateName2,
                        RateName3 = vci.mVenueChannel.RateName3,
                        RateName4 = vci.mVenueChannel.RateName4,
                        IncludedPriceText = vci.mVenueChannel.IncludedPriceText,
                        IncludedPriceText2 = vci.mVenueChannel.IncludedPriceText2,
                        IncludedPriceText3 = vci.mVenueChannel.IncludedPriceText3,
                        IncludedPriceText4 = vci.mVenueChannel.IncludedPriceText4,
                        IntegratorID = vci.mVenueChannel.IntegratorID,
                        CommissionPerc = vci.mVenueChannel.CommissionPerc,
                        CommAmount = vci.mVenueChannel.CommAmount,
                        CommMonthly = vci.mVenueChannel.CommMonthly,
                        DepositPerc = vci.mVenueChannel.DepositPerc,
                        CurrencySymbol = vci.mVenueChannel.CurrencySymbol,
                        CurrencyNumber = vci.mVenueChannel.CurrencyNumber,
                        FacebookPageID = vci.mVenueChannel.FacebookPageID,
                        SpecialsApply = vci.mVenueChannel.SpecialsApply,
                        SpecialsApply2 = vci.mVenueChannel.SpecialsApply2,
                        SpecialsApply3 = vci.mVenueChannel.SpecialsApply3,
                        SpecialsApply4 = vci.mVenueChannel.SpecialsApply4,
                        SaveComms = vci.mVenueChannel.SaveComms,
                        AcceptedContract = vci.mVenueChannel.AcceptedContract,
                        Rates = vci.mVenueChannel.Rates,
                        SMSVenue = vci.mVenueChannel.SMSVenue,
                        SMSGuest = vci.mVenueChannel.SMSGuest,
                        EmailVenue = vci.mVenueChannel.EmailVenue,
                        EmailGuest = vci.mVenueChannel.EmailGuest,
                        MobileNo = vci.mVenueChannel.MobileNo,
                        Emails = vci.mVenueChannel.Emails,
                        MinimumStay = vci.mVenueChannel.MinimumStay,
                        MinimumStay2 = vci.mVenueChannel.MinimumStay2,
                        MinimumStay3 = vci.mVenueChannel.MinimumStay3,
                        MinimumStay4 = vci.mVenueChannel.MinimumStay4,
                        CloseOnArrival = vci.mVenueChannel.CloseOnArrival,
                        CloseOnArrival2 = vci.mVenueChannel.CloseOnArrival2,
                        CloseOnArrival3 = vci.mVenueChannel.CloseOnArrival3,
                        CloseOnArrival4 = vci.mVenueChannel.CloseOnArrival4,
                        CloseOnDeparture = vci.mVenueChannel.CloseOnDeparture,
                        CloseOnDeparture2 = vci.mVenueChannel.CloseOnDeparture2,
                        CloseOnDeparture3 = vci.mVenueChannel.CloseOnDeparture3,
                        CloseOnDeparture4 = vci.mVenueChannel.CloseOnDeparture4
                    },                    
                    ProductIDs = new List<int>(vci.ProductIDs)
                });
            }
            // The returned count always equals the input count, because each iteration adds
            // exactly one item and none are skipped.
            return lvinfo;
        }
    }
}
