/*
 * Loads, saves and updates the settings row of one venue in the SdVenues table. Load builds one
 * long positional SELECT and copies each column into an SdlVenueInfoModel, with a NULL default
 * chosen per column. On the same database handle it then loads the conference invoice setup, fills
 * the ID prefix from a config file, swaps in contact labels from a shared contact database, and
 * clears remote POS hosting when a NightsBridge ID is present. Save reads the column names of
 * SdVenues and writes each one that matches a simple model property by name, in a single
 * insert-or-update. It then reloads the venue through Load and refreshes the cached active venue
 * when that is the venue saved. The remaining methods each write one column, or choose the
 * transaction mode from the cached venue's ForceDeposit and the AutomateTrans value that Load
 * derives.
 */
using System.Threading.Tasks;
using System;
using System.Collections.Generic;
using Infrastructure.Common.Models;
using DatabaseHandlers;
using DatabaseHandlers.DatabaseInterface;
using Infrastructure.Common.Enums;
using Logging;
using System.Data.Common;
using Infrastructure.Common.Utilities;
using Infrastructure.Common.Structs;
using Newtonsoft.Json;
using System.IO;

namespace BelraBex
{
    public partial class SdlVenueInfo
    {
        /// <summary>
        /// Loads one venue's settings from SdVenues into a new model. An ID below 1 returns a model
        /// without touching the database. Any failure in the query or in a read is logged and
        /// rethrown wrapped with the venue ID.
        /// </summary>
        public static async System.Threading.Tasks.Task<SdlVenueInfoModel> Load(int pVenueID)
        {
            // The model is created before the ID check so that every path, including the early
            // return, hands back a non-null object. Its constructor must also create the Location,
            // FacilitiesProvided and ExtWebsites lists, because the reads further down call
            // AddRange on them. A null list there would throw and fail the load through the outer
            // catch.
            SdlVenueInfoModel venueInfo = new SdlVenueInfoModel();

            // IDs of 0 and below return straight away: VenueID stays at the model default, nothing
            // is read and Saved is not set.
            if (pVenueID < 1) { return venueInfo; }

            // VenueID is set before the query because both the WHERE clause and the error message
            // use it.
            venueInfo.VenueID = pVenueID;
            // The variable is declared outside the try so the shared contact query can reuse it.
            string sql = "";

            // The outer try covers the venue read, the invoice setup, the ID prefix, the shared
            // contact labels and the remote POS override. An exception from any of them reaches
            // the catch at the end and comes out as the wrapped exception. Only the shared contact
            // query has its own inner try.
            try
            {
                // Every column is read by its position in this list, not by its name. Inserting,
                // removing or reordering an entry shifts every later index in the reads below. A
                // space before a comma is ignored by SQL. The last entry has no comma, and the
                // space before FROM keeps the keywords apart.
                sql = "SELECT AccountID," +
                                        "Name," +
                                        "TimeArrive," +
                                        "TimeDepart," +
                                        "DepositPercentage," +
                                        "DepositDays," +
                                        "RoundAccAmnts," +
                                        "ExpiryValue," +
                                        "MayRun," +
                                        "CurrencySymbol," +
                                        "NumberOfRooms," +
                                        "NumberOfSites," +
                                        "NumberOfWorkstations," +
                                        "SupportType," +
                                        "Version," +
                                        "IsRental," +
                                        "AmountAcquired," +
                                        "SupportRemarks," +
                                        "AllocationDays," +
                                        "ForceDeposit," +
                                        "ForceDepositPayment," +
                                        "TomsaPercentage," +
                                        "TomsaDisplay," +
                                        "YearEnd," +
                                        "ExportPath," +
                                        "Child1Text," +
                                        "Child2Text," +
                                        "Child3Text," +
                                        "UserLabel," +
                                        "LinesToSkip," +
                                        "PrintStdHeader," +
                                        "AutomateTransactions," +
                                        "RateIncludeTomsa," +
                                        "Logo_ImageID," +
                                        "Brochure_ImageID," +
                                        "Map_ImageID," +
                                        "Watermark_ImageID," +
                                        "PromptReason," +
                                        "SdVenues.RateNameID," +
                                        "WebService," +
                                        "WebPortNo," +
                                        "WebCheckIPDelay," +
                                        "WebPingHostDelay," +
                                        "WebCGUIDno," +
                                        "WebVGUIDno," +
                                        "WebDescription," +
                                        "CommAutomate," +
                                        "CommOnInvoice," +
                                        "CommOnAccomOnly," +
                                        "PromptCashup," +
                                        "ProtectReports," +
                                        "UserField1Label," +
                                        "UserField2Label," +
                                        "UserField3Label," +
                                        "InvoiceSummarisePackages," +
                                        "InvoiceExclLevyFromPackage," +
                                        "InvoiceShowRateNameAcc," +
                                        "TimeDayEnd," +
                                        "ShowUserTasks," +
                                        "IsLite," +
                                        "ResetReserColor," +
                                        "ConfDepositPercentage," +
                                        "ConfPaymentPercentage," +
                                        "ConfPaymentDays," +
                                        "BOSinRES," +
                                        "Latitude," +
                                        "Longitude," +
                                        "InvoiceShowRateNameNonAcc," +
                                        "IsTrail," +
                                        "BOSinCMS," +
                                        "SuppOpt1," +
                                        "ReserSkin," +
                                        "SrvPortNo," +
                                        "Int_UserID," +
                                        "TentativeText," +
                                        "ResResponsibleText," +
                                        "ForceRateAsk," +
                                        "ActiveOutsInPOS," +
                                        "PrintNotePad," +
                                        "UseDebtors," +
                                        "WlistAsQuotes," +
                                        "DepositDateType," +
                                        "DepositAccType," +
                                        "DepositLessComm," +
                                        "CancelResWithPayments," +
                                        "AllowTransEditAny," +
                                        "AllowTransReverseAny," +
                                        "AllowInvoiceCancel," +
                                        "UseProductTypeRate," +
                                        "InvoiceSummariseAcc," +
                                        "VenueSupport," +
                                        "PastelCatagory," +
                                        "ContactText1," +
                                        "ContactText2," +
                                        "UseOLDDocs," +
                                        "UseHTMLInvoices," +
                                        "CancellationPolicy," +
                                        "InvoiceMessage," +
                                        "ProFormaMessage," +
                                        "DepositMessage," +
                                        "WaitlistMessage," +
                                        "QuotationMessage," +
                                        "InvoiceHeader," +
                                        "ProFormaHeader," +
                                        "DepositHeader," +
                                        "WaitlistHeader," +
                                        "QuotationHeader," +
                                        "InvoiceBanking," +
                                        "ProFormaBanking," +
                                        "DepositBanking," +
                                        "WaitlistBanking," +
                                        "QuotationBanking," +
                                        "InvoiceCancel," +
                                        "ProFormaCancel," +
                                        "DepositCancel," +
                                        "WaitlistCancel," +
                                        "QuotationCancel," +
                                        "CheckOutWithoutInvoice," +
                                        "AllowSMSWebservice," +
                                        "InvoiceSummariseNonAcc," +
                                        "InvoiceDisplayAcc," +
                                        "WordTemplate," +
                                        "CRSTimerSpeed," +
                                        "CRSActive," +
                                        "SdVenues.Reservation_RateNameID," +
                                        "PastelDebtorControlAccount," +
                                        "PastelGuestControlAccount," +
                                        "EnforceContactText1," +
                                        "EnforceContactText2," +
                                        "EnforceBussinessSource," +
                                        "EnforceCarReg1," +
                                        "EnforceEmail," +
                                        "EnforceFax," +
                                        "EnforceFname," +
                                        "EnforceLname," +
                                        "EnforceMobile," +
                                        "EnforceNationality," +
                                        "EnforceReason," +
                                        "EnforceReservationText1," +
                                        "EnforceReservationText2," +
                                        "EnforceReservationText3," +
                                        "EnforceReservationText4," +
                                        "EnforceType," +
                                        "EnforceVoucherNumber," +
                                        "EnforceTelNo," +
                                        "InvoiceDisplayNonAcc," +
                                        "InvoiceDescAcc," +
                                        "InvoiceDescNonAcc," +
                                        "CRSAddress," +
                                        "MaxGuests," +
                                        "Location," +
                                        "VenueType," +
                                        "SinglesFrom," +
                                        "DormsFrom," +
                                        "SharingFrom," +
                                        "ChildPolicy," +
                                        "StarGrading," +
                                        "WebDescriptionShort," +
                                        "Attractions," +
                                        "EventsActivities," +
                                        "FacilitiesProvided," +
                                        "LanguagesSpoken," +
                                        "Directions," +
                                        "WebCancellationPolicy," +
                                        "DistFromAirport," +
                                        "AirportName," +
                                        "ExtWebsites," +
                                        "Main_ImageID," +
                                        "Small_ImageID," +
                                        "Rooms_ImageID," +
                                        "Facilities_ImageID," +
                                        "WebsiteBackgroundColorR," +
                                        "WebsiteBackgroundColorG," +
                                        "WebsiteBackgroundColorB," +
                                        "WebsiteVenueNameColorR," +
                                        "WebsiteVenueNameColorG," +
                                        "WebsiteVenueNameColorB," +
                                        "WebsitePanelColorR," +
                                        "WebsitePanelColorG," +
                                        "WebsitePanelColorB," +
                                        "WebsitePanelFontColorR," +
                                        "WebsitePanelFontColorG," +
                                        "WebsitePanelFontColorB," +
                                        "WebsiteGridHeaderColorR," +
                                        "WebsiteGridHeaderColorG," +
                                        "WebsiteGridHeaderColorB," +
                                        "WebsiteGridHeaderFontColorR," +
                                        "WebsiteGridHeaderFontColorG," +
                                        "WebsiteGridHeaderFontColorB," +
                                        "CRSFullControl," +
                                        "PrimaryTaxCode," +
                                        "LongStayTaxCode," +
                                        "GDCCharacter," +
                                        "InvoiceDisplayPayExp," +
                                        "InvoiceSummarisePayExp," +
                                        "RecordInternetPayments," +
                                        "AllowCheckOutWithoutPayments," +
                                        "CMSTimeArrive," +
                                        "CMSTimeDepart," +
                                        "InvoiceDetailedConfAccDesc," +
                                        "CMSStartMonday," +
                                        "InvoiceFormat," +
                                        "ForceTaxSelection," +
                                        "ShowSubTotals," +
                                        "ShowCustomHeader," +
                                        "KeyCardHostName," +
                                        "KeyCardPortNumber," +
                                        "KeyCardUserGroup," +
                                        "KeyCardUserType," +
                                        "KeyCardLicenseCode," +
                                        "KeyCardApplicationName," +
                                        "AutomateTransactionsAtDayEnd," +
                                        "GenerateAllDays," +
                                        "DepositAccomOnly," +
                                        "ConfDepositAccomConfOnly," +
                                        "ActivateSurveyInterface," +
                                        "AllowCRSHistory," +
                                        "InvoiceSummarisePackagesByDay," +
                                        "GenAccommFromRates," +
                                        "ActivateMajesticInterface," +
                                        "ContactDatabaseServer," +
                                        "ContactDatabaseName," +
                                        "AddressWorkAddress," +
                                        "AddressWorkCity," +
                                        "AddressWorkProv," +
                                        "AddressWorkCode," +
                                        "AddressWorkCntryID," +
                                        "AddressPostalAddress," +
                                        "AddressPostalCity," +
                                        "AddressPostalProv," +
                                        "AddressPostalCode," +
                                        "AddressPostalCntryID," +
                                        "CompanyRegNo," +
                                        "VATRegNo," +
                                        "TelBusiness," +
                                        "TelAfterHours," +
                                        "TelFax," +
                                        "EmailManager," +
                                        "WebSite," +
                                        "CCardTypeID," +
                                        "CCardNumber," +
                                        "CCardHolderName," +
                                        "CCardCVVCode," +
                                        "CCardExpMonth," +
                                        "CCardExpYear," +
                                        "BankAccountTypeID," +
                                        "BankName," +
                                        "BankBranchName," +
                                        "BankBranchCode," +
                                        "BankAccountHolder," +
                                        "BankAccountNumber," +
                                        "BankSwiftCode," +
                                        "BlockPos," +
                                        "AccountNumber," +
                                        "ConfDepositDays," +
                                        "CompanyName," +
                                        "MerchantNumber," +
                                        "Font," +
                                        "EnforceOnlineModeOfTravel," +
                                        "EnforceOnlineBusinessSource," +
                                        "DefaultCountryID," +
                                        "DefaultTitleID," +
                                        "ProtectInvoices," +
                                        "ForceCashupsBeforeDayEnd," +
                                        "DayEndPaymentsByCaptureDate," +
                                        "ShowSummary," +
                                        "LevyHeading," +
                                        "SurveyEmailAddress," +
                                        "SurveyActive," +
                                        "SurveyManualControl," +
                                        "EnforceOnCheckIn," +
                                        "DrawStockFromMainStorage," +
                                        "BackupSetting," +
                                        "LastBackupDate," +
                                        "EnforceProvinceState," +
                                        "InvSummarisePackagesByReservation," +
                                        "InvoiceSummarisePOSTrans," +
                                        "BirthdayMessage," +
                                        "BirthdayEmailSubject," +
                                        "AnniversaryMessage," +
                                        "AnniversaryEmailSubject," +
                                        "SmallRemarks," +
                                        "ConvertCustomDocsPDF," +
                                        "EstID," +
                                        "eGuestSurvUID," +
                                        "eGuestSurvPDW," +
                                        "ManageByInvoiceControl," +
                                        "NonAccommodationTaxCode," +
                                        "ZeroRatedTaxCode," +
                                        "StandardAccommodationTaxCode," +
                                        "BadDebtTaxCode," +
                                        "AccountingSystemType," +
                                        "Pastel_Live," +
                                        "PastelGLSupplierCode," +
                                        "PastelGLSupplierDescription," +
                                        "PastelSupplierItemID," +
                                        "PastelSupplierTaxID," +
                                        "PastelCashSaleID," +
                                        "PastelCompanyID," +
                                        "PastelCreateItemID," +
                                        "PastelCustomerCatCash," +
                                        "PastelCustomerCatGuest," +
                                        "PastelCustomerCatCompany," +
                                        "AutomatedEmailMessage," +
                                        "PastelExludeSuppliersGRVs," +
                                        "RevinateUsername," +
                                        "RevinatePassword," +
                                        "EverlyticAPIKey," +
                                        "EverlyticUserName," +
                                        "PostSummary," +
                                        "PayNowID," +
                                        "PastelGuestControlID," +
                                        "DisallowUpgrade," +
                                        "SageUserName," +
                                        "SagePassword," +
                                        "PastelAccommodationTaxItemID," +
                                        "PastelZeroTaxItemID," +
                                        "PastelExcludePayments," +
                                        "PermitInHouseCheckedOutOnly," +
                                        "KeyCardProvider," +
                                        "IndemnityText," +
                                        "CMSAutomateAccomChg," +
                                        "RequestBackup," +
                                        "ActivateForeignCurrency," +
                                        "AlternativeCurrencyName," +
                                        "FixCommission," +
                                        "GOAText," +
                                        "GOSMsgCellNo," +
                                        "eGuestText," +
                                        "InvoicePackage," +
                                        "ProFormaPackage," +
                                        "DepositPackage," +
                                        "WaitlistPackage," +
                                        "QuotationPackage," +
                                        "IgnoreDatesOnCheckInAppSearch," +
                                        "PastelGLDepositCode," +
                                        "PastelGLDepositDescription," +
                                        "ReplicateOptionsMaster," +
                                        "ReplicateOptionsSlave1," +
                                        "ReplicateOptionsSlave2," +
                                        "CancellationPolicyConference," +
                                        "AdminFirstName," +
                                        "AdminLastName," +
                                        "WebCancellationPolicy2," +
                                        "PetsPolicy," +
                                        "ChildPolicy2," +
                                        "GuestIdentification," +
                                        "InformArrivalTime," +
                                        "Renovation," +
                                        "PayBeforeStay," +
                                        "SecurityDeposit," +
                                        "SecurityDepositAmount," +
                                        "AirportCode," +
                                        "TransportPrice," +
                                        "JourneyTime," +
                                        "TransportArranged," +
                                        "TransportType," +
                                        "TattooRestriction," +
                                        "RenovationFrom," +
                                        "RenovationTo," +
                                        "HasRestaurant," +
                                        "BreakfastPrice," +
                                        "ReportServers," +
                                        "SdVenues.Conference_RateNameID," +
                                        "DefaultCMSCalenderView," +
                                        "EnforceOnlineMobileNo," +
                                        "EnforceOnlineTelNo," +
                                        "EnforceOnlineAddress ," +
                                        "EnforceOnlineNationality," +
                                        "ShowOnlineModeOfTravel," +
                                        "ShowOnlineBusinessSource," +
                                        "ShowOnlineMobileNo," +
                                        "ShowOnlineTelNo," +
                                        "ShowOnlineAddress ," +
                                        "ShowOnlineNationality," +
                                        "Scale_EAN_Code," +
                                        "ESDActive," +
                                        "ProformaFormat," +
                                        "QuotationFormat," +
                                        "WaitlistFormat," +
                                        "DepositFormat," +
                                        "WordInvoiceTemplate," +
                                        "WordProformaTemplate," +
                                        "WordDepositTemplate," +
                                        "WordQuotationTemplate," +
                                        "WordWaitlistTemplate," +
                                        "CalendarDisplay," +
                                        "ServerNo," +
                                        "SingleGroupContact," +
                                        "PastelExpensesCode," +
                                        "PermitActiveOutDayEnd," +
                                        "ForceDayEndDays," +
                                        "PastelExpensesDescription," +
                                        "PastelCOSCode," +
                                        "PastelCOSDescription," +
                                        "RemotePOSHostedURL," +
                                        "POSRemoteResPostCasualSales," +

                                        "PersonalInfoAuthText," +
                                        "MarketingAuthText," +
                                        "InvoiceSummarisePackagesByPax," +
                                        "AutoCancelReservations," +
                                        "BreakfastEndTime," +
                                        "LunchEndTime," +
                                        "DinnerStartTime," +
                                        "DinnerEndTime," +
                                        "PostSummaryTotals," +
                                        "PastelDebtorControlGuid, " +
                                        "PastelCashSaleGuid, " +
                                        "PastelAccommodationTaxItemCode, " +
                                        "PastelSupplierItemGuid, " +
                                        "PastelCreateItemGuid, " +

                                        "BookingComVenueName, " +
                                        "SecurityDepositCollectMethod, " +
                                        "SecurityDepositCollectWhen, " +
                                        "SecurityDepositCollectNumDays, " +
                                        "SecurityDepositReturnMethod, " +
                                        "SecurityDepositReturnWhen, " +

                                        "EnforceOnlineIDPassport, " +
                                        "ShowOnlineIDPassport, " +
                                        "PastelPayoutSuppAccountID, " +
                                        "AllowDuplicateKeyCards, " +
                                        "ShowRatePDF, " +
                                        "PayGateCompanyID, " +
                                        "PayGatePassword, " +
                                        "CMSAutomateConfChg ," +
                                        "ZapperMerchantID ," +
                                        "ZapperIP ," +
                                        "ZapperPort ," +
                                        "ZapperToken ," +
                                        "ZapperKey ," +
                                        "ZapperCurrencyID ," +
                                        "ZapperSiteID ," +
                                        "AutoMoveTempBookings ," +
                                        "AllocateSupervisorPaymentsToWaiter ," +
                                        "BDCReviewUserID, " +
                                        "ReviewTotalScore, " +
                                        "ReviewCleanScore, " +
                                        "ReviewLocationScore, " +
                                        "ReviewComfortScore, " +
                                        "ReviewValueScore, " +
                                        "PreventNonZeroCutCard, " +
                                        "EmployeeDoNotify, " +
                                        "EmployeeNotifyID, " +
                                        "AutoSendAccomConfirmation, " +
                                        "AutoSendConfConfirmation, " +
                                        "AutoInvoiceBanking, " +
                                        "AutoInvoicePackage, " +
                                        "AutoInvoiceCancel, " +
                                        "BookingcomMessage, " +
                                        "ConfirmGuestDocumentID, " +
                                        "ConfirmCompanyDocumentID, " +
                                        "ConfirmGroupGuestDocumentID, " +
                                        "ConfirmGroupCompanyDocumentID, " +
                                        "DoAutoSendDocs, " +
                                        "OnlineReservationText, " +
                                        "ManualReservationText, " +
                                        "SaveCancelAsNoShow, " +
                                        "ESDDeviceID, " +
                                        "ESDHostName, " +
                                        "ESDPort, " +
                                        "ESDPosSerialNumber, " +
                                        "ESDPosVendor, " +
                                        "ESDStartDate, " +
                                        "ESDTerminalID, " +
                                        "CheckInEmailSubject, " +
                                        "CheckInEmailSMSBody, " +
                                        "CurrencyNumber, " +
                                        "ForeignCurrencyID, " +
                                        "PreOrderProductsOnCheckInApp, " +
                                        "PreCheckInMessage, " +
                                        "EnforcePhotoMessage, " +
                                        "EnforceImageMessage, " +
                                        "PhotoButtonText, " +
                                        "AttachPhotoButtonText, " +
                                        "AccountingCompanyName, " +
                                        "EmployeeGroupDoNotify, " +
                                        "EmployeeNotifyGroupID, " +
                                        "ShowAvailability, " +
                                        "AllowPayLater, " +
                                        "RemotePOSHostedVenueID, " +
                                        "ManagePOSGratuities, " +
                                        "ManageRESGratuities, " +
                                        "GoogleMapsPin, " +

                                        "InvoiceStandardSummary, " +
                                        "InvoiceArrivalDepartDateCheck, " +
                                        "InvoiceRoomOption, " +
                                        "InvoicePerPerson, " +
                                        "InvoicePerNight, " +
                                        "EGuestMessage, " +

                                        "NightsBridgeBBID, " +
                                        "PreCheckInHTMLDocID, " +
                                        "AutomatedNotifyEmail1, " +
                                        "AutomatedNotifyEmail2, " +
                                        "SetIntCatTaxed," +

                                        "CasualInvoiceBanking," +
                                        "CasualInvoicePackage," +
                                        "CasualInvoiceCancel," +

                                        "CasualProformaBanking," +
                                        "CasualProformaPackage," +
                                        "CasualProformaCancel," +

                                        "DebtorInvoiceBanking," +
                                        "DebtorInvoicePackage," +
                                        "DebtorInvoiceCancel," +

                                        "DebtorProformaBanking," +
                                        "DebtorProformaPackage," +
                                        "DebtorProformaCancel," +

                                        "GoogleHotelPropertyName," +
                                        "GoogleHotelActivated," +
                                        "GoogleHotelLinked," +
                                        "DisplayUnitsLeft," +
                                        "TelMobile," +

                                        "AutoInvPostedDebtorsFromPOS, " +

                                        "PastelDeliveryCode," +
                                        "PastelDeliveryDescription," +
                                        "PastelDeliveryID," +
                                        "PastelDeliveryGuid," +

                                        "PastelSupDiscCode," +
                                        "PastelSupDiscDescription," +
                                        "PastelSupDiscID," +
                                        "PastelSupDiscGuid," +

                                        "PastelDepositID," +
                                        "PastelDepositGuid," +

                                        "AutoLogoutTime," +
                                        "PostPaymentsSummary," +

                                        "SupplierPrefix," +

                                        "PastelCatDeposit," +
                                        "PastelRCDepositID," +
                                        "PastelRCDepositCode," +
                                        "PastelRCDepositDescription," +

                                        "CompanyStatementBanking," +
                                        "CompanyStatementCancel," +
                                        "GuestStatementBanking," +
                                        "GuestStatementCancel," +

                                        "AccountingAnalysisTypeID," +
                                        "AccAnalysisTypeDescription," +

                                        "MapByCategory," +
                                        "MapBySubCategory," +
                                        "MapRevCentres," +
                                        "SendGuestConfirmationSMS," +
                                        "SendVenueConfirmationSMS," +
                                        "SMSConfNumbers," +
                                        "PastelPurchasesTaxItemCode," +
                                        "EnforceIDNo," +
                                        "EnforcePassportNo," +
                                        "InvoiceGuestName," +
                                        "GoogleTagID," +
                                        "PastelPurchasesTaxItemID," +
                                        "PastelLongStayTaxItemCode," +
                                        "PastelLongStayTaxItemID," +
                                        "PastelExpensesTaxItemCode," +
                                        "PastelExpensesTaxItemID," +
                                        "EnforceMFA," +
                                        "EGuestEmailSubject," +
                                        "PastelCreateItemCode," +
                                        "PastelCreateItemDescription," +
                                        "ProcessVirtualCards," +
                                        "ProcessCreditCards," +
                                        "TimeZoneID," +

                                        "ConfInvoiceBanking," +
                                        "ConfInvoicePackage," +
                                        "ConfInvoiceCancel," +

                                        "ConfProformaBanking," +
                                        "ConfProformaPackage," +
                                        "ConfProformaCancel," +

                                        "ConfWaitlistBanking," +
                                        "ConfWaitlistPackage," +
                                        "ConfWaitlistCancel," +

                                        "ConfQuotationBanking," +
                                        "ConfQuotationPackage," +
                                        "ConfQuotationCancel," +

                                        "ConfDebtorInvoiceBanking," +
                                        "ConfDebtorInvoicePackage," +
                                        "ConfDebtorInvoiceCancel," +

                                        "ConfDebtorProformaBanking," +
                                        "ConfDebtorProformaPackage," +
                                        "ConfDebtorProformaCancel," +

                                        "ConfCompanyStatementBanking," +
                                        "ConfCompanyStatementCancel," +
                                        "ConfGuestStatementBanking," +
                                        "ConfGuestStatementCancel," +

                                        "ConfDepositBanking," +
                                        "ConfDepositPackage," +
                                        "ConfDepositCancel," +

                                        "EnforceInHouseTablePosting," +

                                        "IsHybridDB," +

                                        "DocumentViewerEditor," +

                                        "ThemeCSS," +
                                        "ThemeMetadata," +
                                        "ThemeBackground_ImageID," +

                                        "CreateNoteOnGuestPreCheckIn," +
                                        "CreateNoteOnEGuestFormComplete," +
                                        "CreateNoteOnManualPayment," +

                                        "PreCheckInIntroductionText," +
                                        "EGuestIntroductionText," +

                                        "CreditNoteBanking," +
                                        "ConfCreditNoteBanking," +

                                        "CreditNotePackage," +
                                        "ConfCreditNotePackage," +

                                        "CreditNoteCancel," +
                                        "ConfCreditNoteCancel," +

                                        "ProfilesHeaderText," +
                                        "PreOrderProductsHeaderText," +

                                        "InvoicePrefix," +
                                        "OPAgentMayConfirmFolio," +
                                        "ViewBrochureText ," +

                                        "ShowReviewSidebar ," +

                                        "ShowVenueContactLocation ," +

                                        "GroupPreCheckInEmailAndSmsBody," +
                                        "GroupPreCheckInHTMLDocID," +
                                        "GroupPreCheckInEmailSubject," +

                                        "PostRefundsToRefundCtrl," +
                                        "PostPaymentReversals," +
                                        "EnforceCurrencyRestriction " +

                                        "FROM SdVenues WITH (NOLOCK) " +
                                        "WHERE SdVenues.VenueID=" + venueInfo.VenueID;

                // One handle serves the venue query, the invoice setup load and the shared contact
                // query, and all three must finish before it is disposed.
                using (IDatabase DB = DatabaseHandler.GetDatabaseHandler())
                {
                    // No parameters are passed, because the venue ID is already part of the SQL
                    // text.
                    DB.CreateCommand(sql, null);

                    // The reader lives only for this using block, so it is already closed when
                    // ConfInvoiceSetupClass.Load receives the same handle further down. The same
                    // true argument is passed here and to the shared contact query.
                    using (System.Data.Common.DbDataReader SQLdta = await DB.ExecuteReader(true))
                    {
                        // Only the first row is read. When no venue matches, none of the
                        // assignments run: the model keeps its constructor defaults and Saved is
                        // not set to true. The code after this block still loads ConfInvoiceSetup,
                        // the ID prefix and the shared contact labels.
                        if (await SQLdta.ReadAsync())
                        {
                            // These are scratch variables reused from column to column; each holds
                            // only the last value read.
                            int vInt;
                            // vDecimal carries the six SQLGetDecimal results: SinglesFrom,
                            // DormsFrom, SharingFrom, SecurityDepositAmount, TransportPrice and
                            // BreakfastPrice.
                            decimal vDecimal;
                            // vDate carries the three SQLGetDateTime results: LastBackupDate,
                            // RenovationFrom and RenovationTo.
                            DateTime vDate;
                            // vString takes the result of each SQLGetString call made through it,
                            // and the three comma lists are split from it.
                            string vString;
                            // vInt64 carries every SQLGetLongId result, including the Pastel item
                            // and category IDs and the 64-bit IDs whose names start with PayGate
                            // and Zapper.
                            Int64 vInt64;
                            // vGuid is used for only three GUIDs read through SQLGetGuid: the
                            // Pastel delivery, supplier discount and deposit GUIDs. The other GUID
                            // columns are read straight from the reader.
                            Guid vGuid;
                            // vBool carries the SQLGetBoolean results, used at position 511 and
                            // for the run from 558 to 585.
                            bool vBool;

                            // Position 0 is AccountID. Like most ID columns in this method it goes
                            // through SQLGetId, so that helper decides how a NULL is treated.
                            venueInfo.AccountID = await DB.SQLGetId(SQLdta, 0);

                            // Position 1 is Name. A NULL name leaves the model's default in place
                            // rather than setting "", unlike the arrival and departure times that
                            // follow.
                            if (!await SQLdta.IsDBNullAsync(1)) { venueInfo.Name = SQLdta.GetString(1); }
                            // NULL times become empty strings rather than null, so callers only
                            // need to test for "".
                            if (!await SQLdta.IsDBNullAsync(2)) { venueInfo.TimeArrive = SQLdta.GetString(2); } else { venueInfo.TimeArrive = ""; }
                            if (!await SQLdta.IsDBNullAsync(3)) { venueInfo.TimeDepart = SQLdta.GetString(3); } else { venueInfo.TimeDepart = ""; }
                            // NULL means a 50 percent deposit. GetFloat needs a single-precision
                            // column.
                            if (!await SQLdta.IsDBNullAsync(4)) { venueInfo.DepositPercentage = SQLdta.GetFloat(4); } else { venueInfo.DepositPercentage = 50; }
                            // NULL gives -30. GetInt16 needs a smallint column, and any other type
                            // throws.
                            if (!await SQLdta.IsDBNullAsync(5)) { venueInfo.DepositDue = SQLdta.GetInt16(5); } else { venueInfo.DepositDue = -30; }
                            // There is no NULL check here, so a NULL throws and fails the load.
                            // Every read below without an IsDBNullAsync guard follows the same
                            // rule, so those columns must be non-null.
                            venueInfo.RoundAccAmnts = SQLdta.GetBoolean(6);
                            // On NULL, ExpiryValue is left at the model's default instead of being
                            // set to "".
                            if (!await SQLdta.IsDBNullAsync(7)) { venueInfo.ExpiryValue = SQLdta.GetString(7); }
                            // NULL gives 1 room, not 0; a stored 0 is kept as it is.
                            if (!await SQLdta.IsDBNullAsync(10)) { venueInfo.NumberOfRooms = SQLdta.GetInt32(10); } else { venueInfo.NumberOfRooms = 1; }
                            // Positions 11 and 12 fall back to 0 on NULL, so a missing site or
                            // workstation count reads the same as a stored 0. Only the room count
                            // gets a NULL default of 1.
                            if (!await SQLdta.IsDBNullAsync(11)) { venueInfo.NumberOfSites = SQLdta.GetInt32(11); } else { venueInfo.NumberOfSites = 0; }
                            if (!await SQLdta.IsDBNullAsync(12)) { venueInfo.NumberOfWorkstations = SQLdta.GetInt32(12); } else { venueInfo.NumberOfWorkstations = 0; }
                            // Positions 13, 14 and 17 (support type, version and support remarks)
                            // become "" on NULL, so callers comparing these strings need not test
                            // for null.
                            if (!await SQLdta.IsDBNullAsync(13)) { venueInfo.SupportType = SQLdta.GetString(13); } else { venueInfo.SupportType = ""; }
                            if (!await SQLdta.IsDBNullAsync(14)) { venueInfo.Version = SQLdta.GetString(14); } else { venueInfo.Version = ""; }
                            // Position 15 is IsRental, and NULL reads the same as a stored false.
                            if (!await SQLdta.IsDBNullAsync(15)) { venueInfo.IsRental = SQLdta.GetBoolean(15); } else { venueInfo.IsRental = false; }
                            // Position 16 is AmountAcquired. It is read with GetDecimal, so the
                            // column must come back as a decimal value, and NULL gives 0.
                            if (!await SQLdta.IsDBNullAsync(16)) { venueInfo.AmountAcquired = SQLdta.GetDecimal(16); } else { venueInfo.AmountAcquired = 0; }
                            if (!await SQLdta.IsDBNullAsync(17)) { venueInfo.SupportRemarks = SQLdta.GetString(17); } else { venueInfo.SupportRemarks = ""; }
                            // GetByte needs a tinyint column, so the value lies between 0 and 255.
                            venueInfo.AllocationDays = SQLdta.GetByte(18);
                            // Positions 19 and 20 hold the two forced deposit flags.
                            // AutomateTransactions further down checks ForceDeposit before it
                            // looks at AutomateTrans.
                            venueInfo.ForceDeposit = SQLdta.GetBoolean(19);
                            venueInfo.ForceDepositPayment = SQLdta.GetBoolean(20);
                            // GetFloat needs a single-precision column; changing the column type
                            // breaks this read.
                            venueInfo.TomsaPercentage = SQLdta.GetFloat(21);
                            // Position 22 is TomsaDisplay. Position 23 is YearEnd, another GetByte
                            // read, so it too must be a tinyint column.
                            venueInfo.TomsaDisplay = SQLdta.GetBoolean(22);
                            venueInfo.YearEnd = SQLdta.GetByte(23);
                            // Position 24 is ExportPath, which becomes "" on NULL.
                            if (!await SQLdta.IsDBNullAsync(24)) { venueInfo.ExportPath = SQLdta.GetString(24); } else { venueInfo.ExportPath = ""; }
                            // There is no NULL check and the text is trimmed, so the three child
                            // labels must be non-null in the database.
                            venueInfo.Child1Text = SQLdta.GetString(25).Trim();
                            venueInfo.Child2Text = SQLdta.GetString(26).Trim();
                            venueInfo.Child3Text = SQLdta.GetString(27).Trim();
                            // The UserLabel column fills ReservationText1. On NULL the label is
                            // the property's own name, the same pattern used for texts 2 to 4 and
                            // for the contact texts.
                            if (!await SQLdta.IsDBNullAsync(28)) { venueInfo.ReservationText1 = SQLdta.GetString(28); } else { venueInfo.ReservationText1 = "ReservationText1"; }
                            // Position 29 is LinesToSkip, another GetByte read, so its value stays
                            // within 0 to 255.
                            venueInfo.LinesToSkip = SQLdta.GetByte(29);
                            venueInfo.PrintStdHeader = SQLdta.GetBoolean(30);
                            // Position 31 is the AutomateTransactions column, which fills
                            // AutomateTransactionsBool. Together with AutomateTransactionsAtDayEnd
                            // from position 211, it decides AutomateTrans once the whole row has
                            // been read.
                            venueInfo.AutomateTransactionsBool = SQLdta.GetBoolean(31);
                            venueInfo.RateIncludeTomsa = SQLdta.GetBoolean(32);
                            // Positions 33 to 36 are the logo, brochure, map and watermark image
                            // columns. Their names carry an underscore that the model properties
                            // drop.
                            venueInfo.LogoImageID = await DB.SQLGetId(SQLdta, 33);
                            venueInfo.BrochureImageID = await DB.SQLGetId(SQLdta, 34);
                            venueInfo.MapImageID = await DB.SQLGetId(SQLdta, 35);
                            venueInfo.WatermarkImageID = await DB.SQLGetId(SQLdta, 36);
                            venueInfo.PromptReason = SQLdta.GetBoolean(37);
                            // Position 38 is SdVenues.RateNameID and fills DefaultRateNameID. The
                            // table prefix on this column, and on the reservation and conference
                            // rate columns, does not change the position count.
                            venueInfo.DefaultRateNameID = await DB.SQLGetId(SQLdta, 38);

                            // Position 39 is WebService. The NULL test is written the other way
                            // round here, but the result is the same: "" on NULL.
                            if (await SQLdta.IsDBNullAsync(39)) { venueInfo.WebService = ""; } else { venueInfo.WebService = SQLdta.GetString(39); }
                            // Positions 40 to 42 are the web port and the two web delays. All
                            // three go through SQLGetId, the same helper used for IDs.
                            venueInfo.WebPortNo = await DB.SQLGetId(SQLdta, 40);
                            venueInfo.WebCheckIPDelay = await DB.SQLGetId(SQLdta, 41);
                            venueInfo.WebPingHostDelay = await DB.SQLGetId(SQLdta, 42);
                            // A NULL GUID becomes Guid.Empty rather than throwing.
                            if (await SQLdta.IsDBNullAsync(43)) { venueInfo.WebHolderGUID = Guid.Empty; } else { venueInfo.WebHolderGUID = SQLdta.GetGuid(43); }
                            // Position 44 is WebVGUIDno and fills WebVenueGUID, just as position
                            // 43, WebCGUIDno, fills WebHolderGUID.
                            if (await SQLdta.IsDBNullAsync(44)) { venueInfo.WebVenueGUID = Guid.Empty; } else { venueInfo.WebVenueGUID = SQLdta.GetGuid(44); }
                            // The WebDescription column is what fills TermsAndConditions.
                            if (await SQLdta.IsDBNullAsync(45)) { venueInfo.TermsAndConditions = ""; } else { venueInfo.TermsAndConditions = SQLdta.GetString(45); }
                            // Positions 46 to 50 are the three commission flags, then PromptCashup
                            // and ProtectReports.
                            venueInfo.CommAutomate = SQLdta.GetBoolean(46);
                            venueInfo.CommOnInvoice = SQLdta.GetBoolean(47);
                            venueInfo.CommOnAccomOnly = SQLdta.GetBoolean(48);
                            venueInfo.PromptCashup = SQLdta.GetBoolean(49);
                            venueInfo.ProtectReports = SQLdta.GetBoolean(50);
                            // Positions 51 to 53 are the UserField1Label to UserField3Label
                            // columns. They fill ReservationText2 to ReservationText4, one number
                            // higher, because UserLabel at position 28 already fills
                            // ReservationText1.
                            if (!await SQLdta.IsDBNullAsync(51)) { venueInfo.ReservationText2 = SQLdta.GetString(51); } else { venueInfo.ReservationText2 = "ReservationText2"; }
                            if (!await SQLdta.IsDBNullAsync(52)) { venueInfo.ReservationText3 = SQLdta.GetString(52); } else { venueInfo.ReservationText3 = "ReservationText3"; }
                            if (!await SQLdta.IsDBNullAsync(53)) { venueInfo.ReservationText4 = SQLdta.GetString(53); } else { venueInfo.ReservationText4 = "ReservationText4"; }
                            // Positions 54 to 56 are the invoice flags for summarising packages,
                            // excluding the levy from packages, and showing the accommodation rate
                            // name.
                            venueInfo.InvoiceSummarisePackages = SQLdta.GetBoolean(54);
                            venueInfo.InvoiceExclLevyFromPackage = SQLdta.GetBoolean(55);
                            venueInfo.InvoiceShowRateNameAcc = SQLdta.GetBoolean(56);
                            // NULL means the day ends at "8:00", kept as text.
                            if (!await SQLdta.IsDBNullAsync(57)) { venueInfo.TimeDayEnd = SQLdta.GetString(57); } else { venueInfo.TimeDayEnd = "8:00"; }
                            // Positions 58 to 60 are ShowUserTasks, IsLite and ResetReserColor.
                            venueInfo.ShowUserTasks = SQLdta.GetBoolean(58);
                            venueInfo.IsLite = SQLdta.GetBoolean(59);
                            venueInfo.ResetReserColor = SQLdta.GetBoolean(60);
                            // Positions 61 and 62 are conference percentages read with GetFloat,
                            // so like TomsaPercentage they need single-precision columns.
                            venueInfo.ConfDepositPercentage = SQLdta.GetFloat(61);
                            venueInfo.ConfPaymentPercentage = SQLdta.GetFloat(62);
                            // Position 63 is ConfPaymentDays and fills ConfPaymentDue through
                            // GetInt16, the same pairing as DepositDays and DepositDue at position
                            // 5.
                            venueInfo.ConfPaymentDue = SQLdta.GetInt16(63);
                            venueInfo.BOSinRES = SQLdta.GetBoolean(64);
                            // Positions 65 and 66 are read with GetDouble and give 0 on NULL. A
                            // venue with no stored coordinates therefore reads as lying at
                            // latitude 0, longitude 0.
                            if (await SQLdta.IsDBNullAsync(65)) { venueInfo.Latitude = 0; } else { venueInfo.Latitude = SQLdta.GetDouble(65); }
                            if (await SQLdta.IsDBNullAsync(66)) { venueInfo.Longitude = 0; } else { venueInfo.Longitude = SQLdta.GetDouble(66); }
                            venueInfo.InvoiceShowRateNameNonAcc = SQLdta.GetBoolean(67);
                            venueInfo.IsTrail = SQLdta.GetBoolean(68);
                            venueInfo.BOSinCMS = SQLdta.GetBoolean(69);
                            // Position 70 is SuppOpt1, which fills HasSupport1.
                            venueInfo.HasSupport1 = SQLdta.GetBoolean(70);
                            // Only a stored 1 changes the skin; any other value keeps the model's
                            // default skin.
                            if (SQLdta.GetByte(71) == 1) { venueInfo.SkinType = SkinTypes.classic; }
                            // Position 72 is SrvPortNo, and it must be an int column for GetInt32.
                            venueInfo.SrvPortNo = SQLdta.GetInt32(72);
                            // Position 73 is Int_UserID, which fills InterfaceUserID before the
                            // correction below.
                            venueInfo.InterfaceUserID = await DB.SQLGetId(SQLdta, 73);

                            // Any interface user ID of 0 or below becomes 1.
                            if (venueInfo.InterfaceUserID <= 0) { venueInfo.InterfaceUserID = 1; }

                            // Position 74, TentativeText, becomes "" on NULL. Position 75,
                            // ResResponsibleText, falls back to a readable label instead.
                            if (await SQLdta.IsDBNullAsync(74)) { venueInfo.TentativeText = ""; } else { venueInfo.TentativeText = SQLdta.GetString(74); }
                            if (await SQLdta.IsDBNullAsync(75)) { venueInfo.ResResponsibleText = "Responsible Employee"; } else { venueInfo.ResResponsibleText = SQLdta.GetString(75); }
                            // Positions 76 to 80 are ForceRateAsk, ActiveOutsInPOS, PrintNotePad,
                            // UseDebtors and WlistAsQuotes.
                            venueInfo.ForceRateAsk = SQLdta.GetBoolean(76);
                            venueInfo.ActiveOutsInPOS = SQLdta.GetBoolean(77);
                            venueInfo.PrintNotePad = SQLdta.GetBoolean(78);
                            venueInfo.UseDebtors = SQLdta.GetBoolean(79);
                            venueInfo.WlistAsQuotes = SQLdta.GetBoolean(80);
                            // Positions 81 and 82 are read as ints and kept as plain numbers;
                            // nothing here checks their range.
                            venueInfo.DepositDateType = SQLdta.GetInt32(81);
                            venueInfo.DepositAccType = SQLdta.GetInt32(82);
                            venueInfo.DepositLessComm = SQLdta.GetBoolean(83);
                            // Position 84 is CancelResWithPayments, which fills
                            // CancelReservationWithPayments.
                            venueInfo.CancelReservationWithPayments = SQLdta.GetBoolean(84);

                            // Positions 85 and 86 are the flags for editing and for reversing any
                            // transaction.
                            venueInfo.AllowTransEditAny = SQLdta.GetBoolean(85);
                            venueInfo.AllowTransReverseAny = SQLdta.GetBoolean(86);

                            venueInfo.AllowInvoiceCancel = SQLdta.GetBoolean(87);
                            // This is set to true whatever UseProductTypeRate value the query
                            // returns.
                            venueInfo.UseProductTypeRate = true;
                            // Position 89, InvoiceSummariseAcc, is an int rather than a flag, as
                            // is InvoiceSummariseNonAcc at position 119.
                            venueInfo.InvoiceSummariseAcc = SQLdta.GetInt32(89);
                            // Position 90 is VenueSupport, which becomes "" on NULL.
                            if (await SQLdta.IsDBNullAsync(90)) { venueInfo.VenueSupport = ""; } else { venueInfo.VenueSupport = SQLdta.GetString(90); }
                            // Position 91 is the column spelled PastelCatagory. It fills
                            // PastelCategory and must be a tinyint column for GetByte.
                            venueInfo.PastelCategory = SQLdta.GetByte(91);
                            // Positions 92 and 93 are this venue's own contact labels. They may be
                            // replaced further down when the venue takes its contacts from a
                            // shared contact database.
                            if (!await SQLdta.IsDBNullAsync(92)) { venueInfo.ContactText1 = SQLdta.GetString(92); } else { venueInfo.ContactText1 = "ContactText1"; }
                            if (!await SQLdta.IsDBNullAsync(93)) { venueInfo.ContactText2 = SQLdta.GetString(93); } else { venueInfo.ContactText2 = "ContactText2"; }
                            venueInfo.UseOLDDocs = SQLdta.GetBoolean(94);
                            venueInfo.UseHTMLInvoices = SQLdta.GetBoolean(95);
                            // Positions 96 to 106 hold the cancellation policy, then one message
                            // and one header for each of the five document kinds, in the order
                            // invoice, pro forma, deposit, waitlist, quotation. The banking and
                            // cancel flags at 107 to 116 and the package flags at 329 to 333
                            // follow the same order.
                            vString = await DB.SQLGetString(SQLdta, 96);
                            venueInfo.CancellationPolicy = vString;
                            vString = await DB.SQLGetString(SQLdta, 97);
                            venueInfo.InvoiceMessage = vString;
                            vString = await DB.SQLGetString(SQLdta, 98);
                            venueInfo.ProFormaMessage = vString;
                            vString = await DB.SQLGetString(SQLdta, 99);
                            venueInfo.DepositMessage = vString;
                            vString = await DB.SQLGetString(SQLdta, 100);
                            venueInfo.WaitlistMessage = vString;
                            vString = await DB.SQLGetString(SQLdta, 101);
                            venueInfo.QuotationMessage = vString;
                            vString = await DB.SQLGetString(SQLdta, 102);
                            venueInfo.InvoiceHeader = vString;
                            vString = await DB.SQLGetString(SQLdta, 103);
                            venueInfo.ProFormaHeader = vString;
                            vString = await DB.SQLGetString(SQLdta, 104);
                            venueInfo.DepositHeader = vString;
                            vString = await DB.SQLGetString(SQLdta, 105);
                            venueInfo.WaitlistHeader = vString;
                            vString = await DB.SQLGetString(SQLdta, 106);
                            venueInfo.QuotationHeader = vString;
                            // Positions 107 to 111 are the banking flags and 112 to 116 the cancel
                            // flags, for the same five documents.
                            venueInfo.InvoiceBanking = SQLdta.GetBoolean(107);
                            venueInfo.ProFormaBanking = SQLdta.GetBoolean(108);
                            venueInfo.DepositBanking = SQLdta.GetBoolean(109);
                            venueInfo.WaitlistBanking = SQLdta.GetBoolean(110);
                            venueInfo.QuotationBanking = SQLdta.GetBoolean(111);
                            venueInfo.InvoiceCancel = SQLdta.GetBoolean(112);
                            venueInfo.ProFormaCancel = SQLdta.GetBoolean(113);
                            venueInfo.DepositCancel = SQLdta.GetBoolean(114);
                            venueInfo.WaitlistCancel = SQLdta.GetBoolean(115);
                            venueInfo.QuotationCancel = SQLdta.GetBoolean(116);
                            // Position 117 is CheckOutWithoutInvoice, which fills
                            // AllowCheckOutWithoutInvoice.
                            venueInfo.AllowCheckOutWithoutInvoice = SQLdta.GetBoolean(117);
                            venueInfo.AllowSMSWebservice = SQLdta.GetBoolean(118);
                            // Position 119 is InvoiceSummariseNonAcc and position 120 is
                            // InvoiceDisplayAcc, both read as ints.
                            venueInfo.InvoiceSummariseNonAcc = SQLdta.GetInt32(119);
                            venueInfo.InvoiceDisplayAcc = SQLdta.GetInt32(120);

                            // Position 121 is WordTemplate, which is taken as an ID.
                            venueInfo.WordTemplate = await DB.SQLGetId(SQLdta, 121);
                            // Position 124 is SdVenues.Reservation_RateNameID, which fills
                            // DefaultReservationRateNameID.
                            venueInfo.DefaultReservationRateNameID = await DB.SQLGetId(SQLdta, 124);

                            // Positions 125 and 126 are the Pastel debtor and guest control
                            // accounts, kept as text. The guest control ID is read later at
                            // position 311, and the debtor control GUID at position 406.
                            vString = await DB.SQLGetString(SQLdta, 125);
                            venueInfo.PastelDebtorControlAccount = vString;
                            vString = await DB.SQLGetString(SQLdta, 126);
                            venueInfo.PastelGuestControlAccount = vString;
                            // Positions 127 to 144 are the Enforce flags for reservation fields,
                            // in the same order as in the select list.
                            venueInfo.EnforceContactText1 = SQLdta.GetBoolean(127);
                            venueInfo.EnforceContactText2 = SQLdta.GetBoolean(128);
                            venueInfo.EnforceBussinessSource = SQLdta.GetBoolean(129);
                            venueInfo.EnforceCarReg1 = SQLdta.GetBoolean(130);
                            venueInfo.EnforceEmail = SQLdta.GetBoolean(131);
                            venueInfo.EnforceFax = SQLdta.GetBoolean(132);
                            venueInfo.EnforceFname = SQLdta.GetBoolean(133);
                            venueInfo.EnforceLname = SQLdta.GetBoolean(134);
                            venueInfo.EnforceMobile = SQLdta.GetBoolean(135);
                            venueInfo.EnforceNationality = SQLdta.GetBoolean(136);
                            venueInfo.EnforceReason = SQLdta.GetBoolean(137);
                            venueInfo.EnforceReservationText1 = SQLdta.GetBoolean(138);
                            venueInfo.EnforceReservationText2 = SQLdta.GetBoolean(139);
                            venueInfo.EnforceReservationText3 = SQLdta.GetBoolean(140);
                            venueInfo.EnforceReservationText4 = SQLdta.GetBoolean(141);
                            venueInfo.EnforceType = SQLdta.GetBoolean(142);
                            venueInfo.EnforceVoucherNumber = SQLdta.GetBoolean(143);
                            venueInfo.EnforceTelNo = SQLdta.GetBoolean(144);

                            // Position 145 is InvoiceDisplayNonAcc. It is read through SQLGetId,
                            // so it is treated as a number rather than a flag.
                            venueInfo.InvoiceDisplayNonAcc = await DB.SQLGetId(SQLdta, 145);
                            // Negative values are clamped to 0, so this setting is never negative.
                            if (venueInfo.InvoiceDisplayNonAcc < 0) { venueInfo.InvoiceDisplayNonAcc = 0; }

                            // There is no NULL check, so both invoice description texts must be
                            // non-null.
                            venueInfo.InvoiceDescAcc = SQLdta.GetString(146);
                            venueInfo.InvoiceDescNonAcc = SQLdta.GetString(147);

                            // Position 149 is MaxGuests, taken as an int through SQLGetId.
                            venueInfo.MaxGuests = await DB.SQLGetId(SQLdta, 149);

                            // The three list fields are appended to, not replaced. They stay free
                            // of repeats only because each load fills a freshly built model.
                            vString = "";
                            // Position 150 is Location. The split that follows needs a non-null
                            // string from SQLGetString, because Split on a null reference would
                            // throw and fail the load.
                            vString = await DB.SQLGetString(SQLdta, 150);
                            // The text is split on commas without trimming, so "a, b" gives "a"
                            // and " b". An empty string still adds one empty entry. AddRange
                            // appends to the list the new model already holds.
                            venueInfo.Location.AddRange(vString.Split(','));

                            // Positions 151 to 159 are the web listing fields: venue type, three
                            // "from" prices, child policy, star grading, short description,
                            // attractions, and events and activities.
                            vString = await DB.SQLGetString(SQLdta, 151);
                            venueInfo.VenueType = vString;
                            // Positions 152 to 154 are the singles, dorms and sharing prices, read
                            // through SQLGetDecimal.
                            vDecimal = await DB.SQLGetDecimal(SQLdta, 152);
                            venueInfo.SinglesFrom = vDecimal;
                            vDecimal = await DB.SQLGetDecimal(SQLdta, 153);
                            venueInfo.DormsFrom = vDecimal;
                            vDecimal = await DB.SQLGetDecimal(SQLdta, 154);
                            venueInfo.SharingFrom = vDecimal;
                            vString = await DB.SQLGetString(SQLdta, 155);
                            venueInfo.ChildPolicy = vString;
                            // Position 156 is StarGrading, an int taken through SQLGetId with no
                            // range check.
                            vInt = await DB.SQLGetId(SQLdta, 156);
                            venueInfo.StarGrading = vInt;
                            vString = await DB.SQLGetString(SQLdta, 157);
                            venueInfo.WebDescriptionShort = vString;
                            vString = await DB.SQLGetString(SQLdta, 158);
                            venueInfo.Attractions = vString;
                            vString = await DB.SQLGetString(SQLdta, 159);
                            venueInfo.EventsActivities = vString;

                            vString = "";
                            // Position 160 is FacilitiesProvided, which is split like Location.
                            vString = await DB.SQLGetString(SQLdta, 160);
                            // The same split rules apply as for Location: no trimming, and an
                            // empty string adds one empty entry.
                            venueInfo.FacilitiesProvided.AddRange(vString.Split(','));

                            // Positions 161 to 165 are the languages, directions, web cancellation
                            // policy, distance from the airport and airport name. The distance is
                            // kept as text.
                            vString = await DB.SQLGetString(SQLdta, 161);
                            venueInfo.LanguagesSpoken = vString;
                            vString = await DB.SQLGetString(SQLdta, 162);
                            venueInfo.Directions = vString;
                            vString = await DB.SQLGetString(SQLdta, 163);
                            venueInfo.WebCancellationPolicy = vString;
                            vString = await DB.SQLGetString(SQLdta, 164);
                            venueInfo.DistFromAirport = vString;
                            vString = await DB.SQLGetString(SQLdta, 165);
                            venueInfo.AirportName = vString;

                            vString = "";
                            // Position 166 is ExtWebsites, which is split like Location.
                            vString = await DB.SQLGetString(SQLdta, 166);
                            // The same split rules apply as for Location: no trimming, and an
                            // empty string adds one empty entry.
                            venueInfo.ExtWebsites.AddRange(vString.Split(','));

                            // Positions 167 to 170 are the main, small, rooms and facilities image
                            // IDs. The next read after these is position 190, PrimaryTaxCode.
                            vInt = await DB.SQLGetId(SQLdta, 167);
                            venueInfo.MainImageID = vInt;
                            vInt = await DB.SQLGetId(SQLdta, 168);
                            venueInfo.SmallImageID = vInt;
                            vInt = await DB.SQLGetId(SQLdta, 169);
                            venueInfo.RoomsImageID = vInt;
                            vInt = await DB.SQLGetId(SQLdta, 170);
                            venueInfo.FacilitiesImageID = vInt;

                            // NULL gives tax code 1 here and 7 for long stay; a stored value is
                            // used as it is.
                            venueInfo.PrimaryTaxCode = await SQLdta.IsDBNullAsync(190) ? 1 : SQLdta.GetInt32(190);
                            venueInfo.LongStayTaxCode = await SQLdta.IsDBNullAsync(191) ? 7 : SQLdta.GetInt32(191);

                            // Position 192 is GDCCharacter. The default below is applied to
                            // whatever SQLGetString returns.
                            vString = await DB.SQLGetString(SQLdta, 192);
                            venueInfo.GDCCharacter = vString;

                            // An empty or "?" character becomes "D", and any other value is kept.
                            // Example: "?" gives "D" and "X" stays "X".
                            if (string.IsNullOrEmpty(venueInfo.GDCCharacter)) { venueInfo.GDCCharacter = "D"; }
                            else if (venueInfo.GDCCharacter == "?") { venueInfo.GDCCharacter = "D"; }
                            // Positions 193 and 194, InvoiceDisplayPayExp and
                            // InvoiceSummarisePayExp, are read as ints.
                            venueInfo.InvoiceDisplayPayExp = SQLdta.GetInt32(193);
                            venueInfo.InvoiceSummarisePayExp = SQLdta.GetInt32(194);
                            venueInfo.RecordInternetPayments = SQLdta.GetBoolean(195);
                            // Position 196 is AllowCheckOutWithoutPayments, which fills
                            // AllowCheckOutWithBalance.
                            venueInfo.AllowCheckOutWithBalance = SQLdta.GetBoolean(196);

                            // The CMS arrival and departure times are trimmed, unlike TimeArrive
                            // and TimeDepart above.
                            if (!await SQLdta.IsDBNullAsync(197)) { venueInfo.CMSTimeArrive = SQLdta.GetString(197).Trim(); } else { venueInfo.CMSTimeArrive = ""; }
                            if (!await SQLdta.IsDBNullAsync(198)) { venueInfo.CMSTimeDepart = SQLdta.GetString(198).Trim(); } else { venueInfo.CMSTimeDepart = ""; }

                            // Position 199 is InvoiceDetailedConfAccDesc; the property swaps the
                            // word order to InvoiceDetailedAccConfDesc.
                            venueInfo.InvoiceDetailedAccConfDesc = SQLdta.GetBoolean(199);
                            venueInfo.CMSStartMonday = SQLdta.GetBoolean(200);
                            // Position 201 is InvoiceFormat, an int. The ProformaFormat,
                            // QuotationFormat, WaitlistFormat and DepositFormat ints follow much
                            // later, at positions 377 to 380.
                            venueInfo.InvoiceFormat = SQLdta.GetInt32(201);
                            venueInfo.ForceTaxSelection = SQLdta.GetBoolean(202);
                            venueInfo.ShowSubTotals = SQLdta.GetBoolean(203);
                            venueInfo.ShowCustomHeader = SQLdta.GetBoolean(204);

                            // Position 211 is the day-end automation flag. It is used with
                            // AutomateTransactionsBool to choose AutomateTrans after the row is
                            // read.
                            venueInfo.AutomateTransactionsAtDayEnd = SQLdta.GetBoolean(211);
                            // Positions 212 to 214 are GenerateAllDays, DepositAccomOnly and
                            // ConfDepositAccomConfOnly.
                            venueInfo.GenerateAllDays = SQLdta.GetBoolean(212);
                            venueInfo.DepositAccomOnly = SQLdta.GetBoolean(213);
                            venueInfo.ConfDepositAccomConfOnly = SQLdta.GetBoolean(214);
                            // Positions 217 and 218 are InvoiceSummarisePackagesByDay and
                            // GenAccommFromRates.
                            venueInfo.InvoiceSummarisePackagesByDay = SQLdta.GetBoolean(217);
                            venueInfo.GenAccommFromRates = SQLdta.GetBoolean(218);
                            // Positions 220 and 221 are the contact database server and name. The
                            // name is what ShareContactDatabase compares with the current database
                            // name further down.
                            vString = await DB.SQLGetString(SQLdta, 220);
                            venueInfo.ContactDatabaseServer = vString;
                            vString = await DB.SQLGetString(SQLdta, 221);
                            venueInfo.ContactDatabaseName = vString;
                            vString = await DB.SQLGetString(SQLdta, 222);
                            // Positions 222 to 226 are the work address, with the country as an
                            // ID, and positions 227 to 231 repeat the same five fields for the
                            // postal address.
                            venueInfo.AddressWorkAddress = vString;
                            vString = await DB.SQLGetString(SQLdta, 223);
                            venueInfo.AddressWorkCity = vString;
                            vString = await DB.SQLGetString(SQLdta, 224);
                            venueInfo.AddressWorkProv = vString;
                            vString = await DB.SQLGetString(SQLdta, 225);
                            venueInfo.AddressWorkCode = vString;
                            vInt = await DB.SQLGetId(SQLdta, 226);
                            venueInfo.AddressWorkCntryID = vInt;
                            vString = await DB.SQLGetString(SQLdta, 227);
                            venueInfo.AddressPostalAddress = vString;
                            vString = await DB.SQLGetString(SQLdta, 228);
                            venueInfo.AddressPostalCity = vString;
                            vString = await DB.SQLGetString(SQLdta, 229);
                            venueInfo.AddressPostalProv = vString;
                            vString = await DB.SQLGetString(SQLdta, 230);
                            venueInfo.AddressPostalCode = vString;
                            vInt = await DB.SQLGetId(SQLdta, 231);
                            venueInfo.AddressPostalCntryID = vInt;
                            vString = await DB.SQLGetString(SQLdta, 232);
                            // Positions 232 to 238 are the company and VAT registration numbers,
                            // the business, after-hours and fax numbers, the manager's email and
                            // the web site.
                            venueInfo.CompanyRegNo = vString;
                            vString = await DB.SQLGetString(SQLdta, 233);
                            venueInfo.VATRegNo = vString;
                            vString = await DB.SQLGetString(SQLdta, 234);
                            venueInfo.TelBusiness = vString;
                            vString = await DB.SQLGetString(SQLdta, 235);
                            venueInfo.TelAfterHours = vString;
                            vString = await DB.SQLGetString(SQLdta, 236);
                            venueInfo.TelFax = vString;
                            vString = await DB.SQLGetString(SQLdta, 237);
                            venueInfo.EmailManager = vString;
                            vString = await DB.SQLGetString(SQLdta, 238);
                            venueInfo.WebSite = vString;
                            vInt = await DB.SQLGetId(SQLdta, 239);
                            // Position 239 is CCardTypeID, read through SQLGetId. The card texts
                            // that follow are assigned only when present.
                            venueInfo.CCardTypeID = vInt;

                            // The card fields are only assigned when present, so NULL keeps the
                            // model's default rather than "".
                            if (!await SQLdta.IsDBNullAsync(240)) { venueInfo.CCardNumber = SQLdta.GetString(240); }
                            if (!await SQLdta.IsDBNullAsync(241)) { venueInfo.CCardHolderName = SQLdta.GetString(241); }
                            if (!await SQLdta.IsDBNullAsync(242)) { venueInfo.CCardCVVCode = SQLdta.GetString(242); }
                            // The month must be a tinyint column and the year a smallint column.
                            if (!await SQLdta.IsDBNullAsync(243)) { venueInfo.CCardExpMonth = SQLdta.GetByte(243); }
                            if (!await SQLdta.IsDBNullAsync(244)) { venueInfo.CCardExpYear = SQLdta.GetInt16(244); }

                            vInt = await DB.SQLGetId(SQLdta, 245);
                            // Positions 245 to 251 are the bank account type ID and then the bank,
                            // branch, holder, account number and swift code texts.
                            venueInfo.BankAccountTypeID = vInt;
                            vString = await DB.SQLGetString(SQLdta, 246);
                            venueInfo.BankName = vString;
                            vString = await DB.SQLGetString(SQLdta, 247);
                            venueInfo.BankBranchName = vString;
                            vString = await DB.SQLGetString(SQLdta, 248);
                            venueInfo.BankBranchCode = vString;
                            vString = await DB.SQLGetString(SQLdta, 249);
                            venueInfo.BankAccountHolder = vString;
                            vString = await DB.SQLGetString(SQLdta, 250);
                            venueInfo.BankAccountNumber = vString;
                            vString = await DB.SQLGetString(SQLdta, 251);
                            venueInfo.BankSwiftCode = vString;
                            // The && stops before GetBoolean on NULL, so NULL gives false. Most
                            // flags further down use the same pattern.
                            venueInfo.BlockPos = !await SQLdta.IsDBNullAsync(252) && SQLdta.GetBoolean(252);
                            vString = await DB.SQLGetString(SQLdta, 253);
                            // Position 253 is AccountNumber.
                            venueInfo.AccountNumber = vString;
                            // There is no NULL check, and GetInt16 needs a smallint column.
                            venueInfo.ConfDepositDue = SQLdta.GetInt16(254);
                            vString = await DB.SQLGetString(SQLdta, 255);
                            // Positions 255 and 256 are CompanyName and MerchantNumber.
                            venueInfo.CompanyName = vString;
                            vString = await DB.SQLGetString(SQLdta, 256);
                            venueInfo.MerchantNumber = vString;
                            // Positions 258 and 259 are the first two online Enforce flags. The
                            // other online Enforce flags follow at 365 to 368 and at 417.
                            venueInfo.EnforceOnlineModeOfTravel = SQLdta.GetBoolean(258);
                            venueInfo.EnforceOnlineBusinessSource = SQLdta.GetBoolean(259);
                            // Positions 260 and 261, the default country and title IDs, are read
                            // with GetInt32 rather than through SQLGetId.
                            venueInfo.DefaultCountryID = SQLdta.GetInt32(260);
                            venueInfo.DefaultTitleID = SQLdta.GetInt32(261);
                            // Positions 262 to 265 are ProtectInvoices, ForceCashupsBeforeDayEnd,
                            // DayEndPaymentsByCaptureDate and ShowSummary.
                            venueInfo.ProtectInvoices = SQLdta.GetBoolean(262);
                            venueInfo.ForceCashupsBeforeDayEnd = SQLdta.GetBoolean(263);
                            venueInfo.DayEndPaymentsByCaptureDate = SQLdta.GetBoolean(264);
                            venueInfo.ShowSummary = SQLdta.GetBoolean(265);
                            // "Levy" is passed to the helper as the fallback heading.
                            vString = await DB.SQLGetString(SQLdta, 266, "Levy");
                            venueInfo.LevyHeading = vString;
                            // Positions 268 to 271 are SurveyActive, SurveyManualControl,
                            // EnforceOnCheckIn and DrawStockFromMainStorage.
                            venueInfo.SurveyActive = SQLdta.GetBoolean(268);
                            venueInfo.SurveyManualControl = SQLdta.GetBoolean(269);
                            venueInfo.EnforceOnCheckIn = SQLdta.GetBoolean(270);
                            venueInfo.DrawStockFromMainStorage = SQLdta.GetBoolean(271);
                            // Position 272 is the BackupSetting column, read as an int before the
                            // cast below.
                            vInt = await DB.SQLGetId(SQLdta, 272);
                            // Casting an int to an enum does not validate it, so a stored value
                            // with no named member is kept as a bare number.
                            venueInfo.VenueBackupSetting = (Infrastructure.Common.Enums.BackupSetting)vInt;
                            // Position 273 is LastBackupDate, read through SQLGetDateTime.
                            vDate = await DB.SQLGetDateTime(SQLdta, 273);
                            venueInfo.LastBackupDate = vDate;
                            // Positions 274 to 276 are EnforceProvinceState and two invoice
                            // summary flags. The column at 275 is spelled
                            // InvSummarisePackagesByReservation in the list.
                            venueInfo.EnforceProvinceState = SQLdta.GetBoolean(274);
                            venueInfo.InvoiceSummarisePackagesByReservation = SQLdta.GetBoolean(275);
                            venueInfo.InvoiceSummarisePOSTrans = SQLdta.GetBoolean(276);
                            // Positions 277 to 280 are the birthday and anniversary messages, each
                            // followed by its email subject.
                            vString = await DB.SQLGetString(SQLdta, 277);
                            venueInfo.BirthdayMessage = vString;
                            vString = await DB.SQLGetString(SQLdta, 278);
                            venueInfo.BirthdayEmailSubject = vString;
                            vString = await DB.SQLGetString(SQLdta, 279);
                            venueInfo.AnniversaryMessage = vString;
                            vString = await DB.SQLGetString(SQLdta, 280);
                            venueInfo.AnniversaryEmailSubject = vString;
                            // Position 281 is SmallRemarks, which fills SmallRemarksBox.
                            venueInfo.SmallRemarksBox = SQLdta.GetBoolean(281);
                            venueInfo.ConvertCustomDocsPDF = SQLdta.GetBoolean(282);

                            // Position 286 is ManageByInvoiceControl.
                            venueInfo.ManageByInvoiceControl = SQLdta.GetBoolean(286);
                            // NULL gives 0 for zero-rated, 8 for standard accommodation and 4 for
                            // bad debt; stored values are used as they are.
                            venueInfo.ZeroRatedTaxCode = await SQLdta.IsDBNullAsync(288) ? 0 : SQLdta.GetInt32(288);
                            venueInfo.StandardAccommodationTaxCode = await SQLdta.IsDBNullAsync(289) ? 8 : SQLdta.GetInt32(289);
                            venueInfo.BadDebtTaxCode = await SQLdta.IsDBNullAsync(290) ? 4 : SQLdta.GetInt32(290);
                            // Position 291 is AccountingSystemType, which fills AccountingSystem
                            // as an int ID.
                            venueInfo.AccountingSystem = await DB.SQLGetId(SQLdta, 291);

                            // Positions 293 to 302 are the Pastel supplier and item settings. The
                            // IDs among them come through SQLGetLongId as 64-bit values, except
                            // PastelSupplierTaxID at 296, which is a 32-bit ID.
                            vString = await DB.SQLGetString(SQLdta, 293);
                            venueInfo.PastelGLSupplierCode = vString;
                            vString = await DB.SQLGetString(SQLdta, 294);
                            venueInfo.PastelGLSupplierDescription = vString;
                            vInt64 = await DB.SQLGetLongId(SQLdta, 295);
                            venueInfo.PastelSupplierItemID = vInt64;
                            vInt = await DB.SQLGetId(SQLdta, 296);
                            venueInfo.PastelSupplierTaxID = vInt;
                            vInt64 = await DB.SQLGetLongId(SQLdta, 297);
                            venueInfo.PastelCashSaleID = vInt64;
                            vInt64 = await DB.SQLGetLongId(SQLdta, 298);
                            venueInfo.PastelCompanyID = vInt64;
                            vInt64 = await DB.SQLGetLongId(SQLdta, 299);
                            venueInfo.PastelCreateItemID = vInt64;
                            vInt64 = await DB.SQLGetLongId(SQLdta, 300);
                            venueInfo.PastelCustomerCatCash = vInt64;
                            vInt64 = await DB.SQLGetLongId(SQLdta, 301);
                            venueInfo.PastelCustomerCatGuest = vInt64;
                            vInt64 = await DB.SQLGetLongId(SQLdta, 302);
                            venueInfo.PastelCustomerCatCompany = vInt64;
                            vString = await DB.SQLGetString(SQLdta, 303);
                            // Position 303 is AutomatedEmailMessage.
                            venueInfo.AutomatedEmailMessage = vString;
                            venueInfo.PastelExludeSuppliersGRVs = SQLdta.GetBoolean(304);

                            // Positions 309 to 311 are PostSummary, PayNowID and
                            // PastelGuestControlID, the last as a 64-bit ID.
                            venueInfo.PostSummary = SQLdta.GetBoolean(309);
                            venueInfo.PayNowID = await DB.SQLGetId(SQLdta, 310);
                            vInt64 = await DB.SQLGetLongId(SQLdta, 311);
                            venueInfo.PastelGuestControlID = vInt64;
                            venueInfo.DisallowUpgrade = SQLdta.GetBoolean(312);
                            vString = await DB.SQLGetString(SQLdta, 313);
                            // Positions 313 and 314 are the Sage user name and password, both read
                            // as text.
                            venueInfo.SageUserName = vString;
                            vString = await DB.SQLGetString(SQLdta, 314);
                            venueInfo.SagePassword = vString;
                            // NULL gives 0, and GetInt64 needs a bigint column.
                            venueInfo.PastelAccommodationTaxItemID = await SQLdta.IsDBNullAsync(315) ? 0 : SQLdta.GetInt64(315);
                            venueInfo.PastelZeroTaxItemID = await SQLdta.IsDBNullAsync(316) ? 0 : SQLdta.GetInt64(316);
                            // Positions 317 and 318 are PastelExcludePayments and
                            // PermitInHouseCheckedOutOnly.
                            venueInfo.PastelExcludePayments = SQLdta.GetBoolean(317);
                            venueInfo.PermitInHouseCheckedOutOnly = SQLdta.GetBoolean(318);
                            vString = await DB.SQLGetString(SQLdta, 320);
                            // Position 320 is IndemnityText.
                            venueInfo.IndemnityText = vString;
                            // Positions 321, 322, 323 and 325 are read here as flags.
                            venueInfo.CMSAutomateAccomChg = SQLdta.GetBoolean(321);
                            venueInfo.RequestBackup = SQLdta.GetBoolean(322);
                            venueInfo.ActivateForeignCurrency = SQLdta.GetBoolean(323);
                            venueInfo.FixCommission = SQLdta.GetBoolean(325);
                            vString = await DB.SQLGetString(SQLdta, 326);
                            // Positions 326 and 327 are GOAText and GOSMsgCellNo.
                            venueInfo.GOAText = vString;
                            vString = await DB.SQLGetString(SQLdta, 327);
                            venueInfo.GOSMsgCellNo = vString;
                            vString = await DB.SQLGetString(SQLdta, 328);
                            // The eGuestText column fills eGuestTextLordalia.
                            venueInfo.eGuestTextLordalia = vString;
                            // Positions 329 to 333 are the package flags for invoice, pro forma,
                            // deposit, waitlist and quotation, in the same order as the messages
                            // and headers.
                            venueInfo.InvoicePackage = SQLdta.GetBoolean(329);
                            venueInfo.ProFormaPackage = SQLdta.GetBoolean(330);
                            venueInfo.DepositPackage = SQLdta.GetBoolean(331);
                            venueInfo.WaitlistPackage = SQLdta.GetBoolean(332);
                            venueInfo.QuotationPackage = SQLdta.GetBoolean(333);
                            venueInfo.IgnoreDatesOnCheckInAppSearch = SQLdta.GetBoolean(334);
                            vString = await DB.SQLGetString(SQLdta, 335);
                            // Positions 335 and 336 are the Pastel GL deposit code and
                            // description.
                            venueInfo.PastelGLDepositCode = vString;
                            vString = await DB.SQLGetString(SQLdta, 336);
                            venueInfo.PastelGLDepositDescription = vString;

                            // NULL gives 0 for all three replication options.
                            venueInfo.ReplicateOptionsMaster = await SQLdta.IsDBNullAsync(337) ? 0 : SQLdta.GetInt32(337);
                            venueInfo.ReplicateOptionsSlave1 = await SQLdta.IsDBNullAsync(338) ? 0 : SQLdta.GetInt32(338);
                            venueInfo.ReplicateOptionsSlave2 = await SQLdta.IsDBNullAsync(339) ? 0 : SQLdta.GetInt32(339);

                            vString = await DB.SQLGetString(SQLdta, 340);
                            // Positions 340 to 345 are the conference cancellation policy, the
                            // admin's first and last names, a second web cancellation policy, the
                            // pets policy and a second child policy.
                            venueInfo.CancellationPolicyConference = vString;
                            vString = await DB.SQLGetString(SQLdta, 341);
                            venueInfo.AdminFirstName = vString;
                            vString = await DB.SQLGetString(SQLdta, 342);
                            venueInfo.AdminLastName = vString;
                            vString = await DB.SQLGetString(SQLdta, 343);
                            venueInfo.WebCancellationPolicy2 = vString;
                            vString = await DB.SQLGetString(SQLdta, 344);
                            venueInfo.PetsPolicy = vString;
                            vString = await DB.SQLGetString(SQLdta, 345);
                            venueInfo.ChildPolicy2 = vString;
                            // Positions 346 to 350 are guest policy flags, ending with
                            // SecurityDeposit, whose amount follows at 351.
                            venueInfo.GuestIdentification = SQLdta.GetBoolean(346);
                            venueInfo.InformArrivalTime = SQLdta.GetBoolean(347);
                            venueInfo.Renovation = SQLdta.GetBoolean(348);
                            venueInfo.PayBeforeStay = SQLdta.GetBoolean(349);
                            venueInfo.SecurityDeposit = SQLdta.GetBoolean(350);
                            vDecimal = await DB.SQLGetDecimal(SQLdta, 351);
                            // Position 351 is SecurityDepositAmount, read through SQLGetDecimal.
                            venueInfo.SecurityDepositAmount = vDecimal;
                            vString = await DB.SQLGetString(SQLdta, 352);
                            // Positions 352 to 357 are the airport code, the transport price, the
                            // journey time as text, the transport-arranged flag, the transport
                            // type and TattooRestriction.
                            venueInfo.AirportCode = vString;
                            vDecimal = await DB.SQLGetDecimal(SQLdta, 353);
                            venueInfo.TransportPrice = vDecimal;
                            vString = await DB.SQLGetString(SQLdta, 354);
                            venueInfo.JourneyTime = vString;
                            venueInfo.TransportArranged = SQLdta.GetBoolean(355);
                            vString = await DB.SQLGetString(SQLdta, 356);
                            venueInfo.TransportType = vString;
                            venueInfo.TattooRestriction = SQLdta.GetBoolean(357);
                            vDate = await DB.SQLGetDateTime(SQLdta, 358);
                            // Positions 358 and 359 bound the renovation period; nothing here
                            // checks that RenovationFrom comes before RenovationTo.
                            venueInfo.RenovationFrom = vDate;
                            vDate = await DB.SQLGetDateTime(SQLdta, 359);
                            venueInfo.RenovationTo = vDate;
                            // Positions 360 to 362 are HasRestaurant, BreakfastPrice and
                            // ReportServers.
                            venueInfo.HasRestaurant = SQLdta.GetBoolean(360);
                            vDecimal = await DB.SQLGetDecimal(SQLdta, 361);
                            venueInfo.BreakfastPrice = vDecimal;
                            vString = await DB.SQLGetString(SQLdta, 362);
                            venueInfo.ReportServers = vString;

                            // Position 363 is SdVenues.Conference_RateNameID, the third of the
                            // default rate name IDs after those at positions 38 and 124.
                            venueInfo.DefaultConferenceRateNameID = await DB.SQLGetId(SQLdta, 363);
                            // NULL gives calendar view 1.
                            venueInfo.DefaultCMSCalenderView = await SQLdta.IsDBNullAsync(364) ? 1 : SQLdta.GetInt32(364);
                            // Positions 365 to 368 are four online Enforce flags, and 369 to 374
                            // are six online Show flags.
                            venueInfo.EnforceOnlineMobileNo = SQLdta.GetBoolean(365);
                            venueInfo.EnforceOnlineTelNo = SQLdta.GetBoolean(366);
                            venueInfo.EnforceOnlineAddress = SQLdta.GetBoolean(367);
                            venueInfo.EnforceOnlineNationality = SQLdta.GetBoolean(368);
                            venueInfo.ShowOnlineModeOfTravel = SQLdta.GetBoolean(369);
                            venueInfo.ShowOnlineBusinessSource = SQLdta.GetBoolean(370);
                            venueInfo.ShowOnlineMobileNo = SQLdta.GetBoolean(371);
                            venueInfo.ShowOnlineTelNo = SQLdta.GetBoolean(372);
                            venueInfo.ShowOnlineAddress = SQLdta.GetBoolean(373);
                            venueInfo.ShowOnlineNationality = SQLdta.GetBoolean(374);
                            vInt = await DB.SQLGetId(SQLdta, 375);
                            // Position 375 is Scale_EAN_Code, kept as an int.
                            venueInfo.ScaleEANCode = vInt;
                            // Positions 377 to 380 are the document format ints for pro forma,
                            // quotation, waitlist and deposit.
                            venueInfo.ProformaFormat = SQLdta.GetInt32(377);
                            venueInfo.QuotationFormat = SQLdta.GetInt32(378);
                            venueInfo.WaitlistFormat = SQLdta.GetInt32(379);
                            venueInfo.DepositFormat = SQLdta.GetInt32(380);
                            vInt = await DB.SQLGetId(SQLdta, 381);
                            // Positions 381 to 385 are the Word template IDs for invoice, pro
                            // forma, deposit, quotation and waitlist.
                            venueInfo.WordInvoiceTemplate = vInt;
                            vInt = await DB.SQLGetId(SQLdta, 382);
                            venueInfo.WordProformaTemplate = vInt;
                            vInt = await DB.SQLGetId(SQLdta, 383);
                            venueInfo.WordDepositTemplate = vInt;
                            vInt = await DB.SQLGetId(SQLdta, 384);
                            venueInfo.WordQuotationTemplate = vInt;
                            vInt = await DB.SQLGetId(SQLdta, 385);
                            venueInfo.WordWaitlistTemplate = vInt;
                            vString = await DB.SQLGetString(SQLdta, 386);
                            // Positions 386 to 388 are CalendarDisplay, ServerNo and
                            // SingleGroupContact.
                            venueInfo.CalendarDisplay = vString;
                            vInt = await DB.SQLGetId(SQLdta, 387);
                            venueInfo.ServerNo = vInt;
                            venueInfo.SingleGroupContact = SQLdta.GetBoolean(388);
                            vString = await DB.SQLGetString(SQLdta, 389);
                            // Positions 389 to 394 interleave the Pastel expenses and COS codes
                            // and descriptions with PermitActiveOutDayEnd and ForceDayEndDays.
                            venueInfo.PastelExpensesCode = vString;
                            venueInfo.PermitActiveOutDayEnd = SQLdta.GetBoolean(390);
                            vInt = await DB.SQLGetId(SQLdta, 391);
                            venueInfo.ForceDayEndDays = vInt;
                            vString = await DB.SQLGetString(SQLdta, 392);
                            venueInfo.PastelExpensesDescription = vString;
                            vString = await DB.SQLGetString(SQLdta, 393);
                            venueInfo.PastelCOSCode = vString;
                            vString = await DB.SQLGetString(SQLdta, 394);
                            venueInfo.PastelCOSDescription = vString;

                            // The remote POS settings are built in a local and assigned as a
                            // whole. The NightsBridge check near the end of the method may replace
                            // them again.
                            Infrastructure.Common.Structs.POSRemoteRes posRemoteRes;
                            posRemoteRes = new POSRemoteRes();
                            vString = await DB.SQLGetString(SQLdta, 395);
                            // Position 395 is RemotePOSHostedURL, and position 396 is the
                            // POSRemoteResPostCasualSales flag.
                            posRemoteRes.RemotePOSHostedURL = vString;
                            posRemoteRes.PostCasualSales = SQLdta.GetBoolean(396);
                            // This is read out of sequence from position 479 so that all the
                            // remote POS settings are built in one place. Its position in the
                            // select list is far from its neighbours, and the index must move if
                            // columns are added ahead of it. NULL gives 0.
                            posRemoteRes.RemotePOSHostedVenueID = !await SQLdta.IsDBNullAsync(479) ? SQLdta.GetInt32(479) : 0;
                            // Assigning the finished local sets all three members on the model in
                            // one step.
                            venueInfo.POSRemoteRes = posRemoteRes;
                            vString = await DB.SQLGetString(SQLdta, 397);
                            // Positions 397 and 398 are the personal information and marketing
                            // authorisation texts.
                            venueInfo.PersonalInfoAuthText = vString;
                            vString = await DB.SQLGetString(SQLdta, 398);
                            venueInfo.MarketingAuthText = vString;
                            // Position 399 is InvoiceSummarisePackagesByPax.
                            venueInfo.InvoiceSummarisePackagesByPax = SQLdta.GetBoolean(399);
                            // NULL gives false.
                            venueInfo.AutoCancelReservations = !await SQLdta.IsDBNullAsync(400) && SQLdta.GetBoolean(400);

                            // NULL meal times default to a full day split: breakfast ends at
                            // 10:00:00, lunch at 17:59:59, and dinner runs from 18:00:00 to
                            // 23:59:59. Lunch ends one second before dinner starts, so the default
                            // windows do not overlap.
                            if (!await SQLdta.IsDBNullAsync(401)) { venueInfo.BreakfastEndTime = SQLdta.GetString(401); } else { venueInfo.BreakfastEndTime = "10:00:00"; }
                            if (!await SQLdta.IsDBNullAsync(402)) { venueInfo.LunchEndTime = SQLdta.GetString(402); } else { venueInfo.LunchEndTime = "17:59:59"; }
                            if (!await SQLdta.IsDBNullAsync(403)) { venueInfo.DinnerStartTime = SQLdta.GetString(403); } else { venueInfo.DinnerStartTime = "18:00:00"; }
                            if (!await SQLdta.IsDBNullAsync(404)) { venueInfo.DinnerEndTime = SQLdta.GetString(404); } else { venueInfo.DinnerEndTime = "23:59:59"; }

                            venueInfo.PostSummaryTotals = SQLdta.GetBoolean(405);
                            // Missing accounting links read as Guid.Empty rather than throwing.
                            venueInfo.PastelDebtorControlGuid = !await SQLdta.IsDBNullAsync(406) ? SQLdta.GetGuid(406) : Guid.Empty;
                            venueInfo.PastelCashSaleGuid = !await SQLdta.IsDBNullAsync(407) ? SQLdta.GetGuid(407) : Guid.Empty;
                            vString = await DB.SQLGetString(SQLdta, 408);
                            // Position 408 is a tax item code, read as text between the GUID
                            // reads.
                            venueInfo.PastelAccommodationTaxItemCode = vString;
                            venueInfo.PastelSupplierItemGuid = !await SQLdta.IsDBNullAsync(409) ? SQLdta.GetGuid(409) : Guid.Empty;
                            venueInfo.PastelCreateItemGuid = !await SQLdta.IsDBNullAsync(410) ? SQLdta.GetGuid(410) : Guid.Empty;

                            vString = await DB.SQLGetString(SQLdta, 411);
                            // Position 411 is BookingComVenueName. Positions 412 to 416 are the
                            // security deposit collect and return settings, with the number of
                            // days at 414 read as an int.
                            venueInfo.BookingComVenueName = vString;
                            vString = await DB.SQLGetString(SQLdta, 412);
                            venueInfo.SecurityDepositCollectMethod = vString;
                            vString = await DB.SQLGetString(SQLdta, 413);
                            venueInfo.SecurityDepositCollectWhen = vString;
                            vInt = await DB.SQLGetId(SQLdta, 414);
                            venueInfo.SecurityDepositCollectNumDays = vInt;
                            vString = await DB.SQLGetString(SQLdta, 415);
                            venueInfo.SecurityDepositReturnMethod = vString;
                            vString = await DB.SQLGetString(SQLdta, 416);
                            venueInfo.SecurityDepositReturnWhen = vString;

                            // Positions 417 and 418 are the online ID or passport Enforce and Show
                            // flags.
                            venueInfo.EnforceOnlineIDPassport = SQLdta.GetBoolean(417);
                            venueInfo.ShowOnlineIDPassport = SQLdta.GetBoolean(418);

                            vInt64 = await DB.SQLGetLongId(SQLdta, 419);
                            // Position 419 is PastelPayoutSuppAccountID, a 64-bit ID.
                            venueInfo.PastelPayoutSuppAccountID = vInt64;

                            // Position 421 is ShowRatePDF.
                            venueInfo.ShowRatePDF = SQLdta.GetBoolean(421);

                            vInt64 = await DB.SQLGetLongId(SQLdta, 422);
                            // Positions 422 and 423 are a company ID, read as a 64-bit value, and
                            // its password, read as text.
                            venueInfo.PayGateCompanyID = vInt64;

                            vString = await DB.SQLGetString(SQLdta, 423);
                            venueInfo.PayGatePassword = vString;

                            venueInfo.CMSAutomateConfChg = SQLdta.GetBoolean(424);

                            vInt64 = await DB.SQLGetLongId(SQLdta, 425);
                            // Positions 425 to 431 are the settings whose names start with Zapper:
                            // merchant ID, IP, port, token, key, currency ID and site ID.
                            venueInfo.ZapperMerchantID = vInt64;

                            vString = await DB.SQLGetString(SQLdta, 426);
                            venueInfo.ZapperIP = vString;

                            vInt = await DB.SQLGetId(SQLdta, 427);
                            venueInfo.ZapperPort = vInt;

                            // Positions 428 and 429 are GUIDs that read as Guid.Empty on NULL.
                            venueInfo.ZapperToken = await SQLdta.IsDBNullAsync(428) ? Guid.Empty : SQLdta.GetGuid(428);
                            venueInfo.ZapperKey = await SQLdta.IsDBNullAsync(429) ? Guid.Empty : SQLdta.GetGuid(429);

                            vInt = await DB.SQLGetId(SQLdta, 430);
                            venueInfo.ZapperCurrencyID = vInt;

                            vInt64 = await DB.SQLGetLongId(SQLdta, 431);
                            venueInfo.ZapperSiteID = vInt64;

                            // Position 433 is AllocateSupervisorPaymentsToWaiter.
                            venueInfo.AllocateSupervisorPaymentsToWaiter = SQLdta.GetBoolean(433);
                            // The (float) cast unboxes what GetValue returns, so the column must
                            // come back as single precision. A double or decimal column makes the
                            // cast throw InvalidCastException, and that fails the whole load
                            // through the outer catch. NULL gives 0. The four score reads below
                            // follow the same rule.
                            venueInfo.ReviewTotalScore = await SQLdta.IsDBNullAsync(435) ? 0 : (float)SQLdta.GetValue(435);
                            venueInfo.ReviewCleanScore = await SQLdta.IsDBNullAsync(436) ? 0 : (float)SQLdta.GetValue(436);
                            venueInfo.ReviewLocationScore = await SQLdta.IsDBNullAsync(437) ? 0 : (float)SQLdta.GetValue(437);
                            venueInfo.ReviewComfortScore = await SQLdta.IsDBNullAsync(438) ? 0 : (float)SQLdta.GetValue(438);
                            venueInfo.ReviewValueScore = await SQLdta.IsDBNullAsync(439) ? 0 : (float)SQLdta.GetValue(439);

                            venueInfo.EmployeeDoNotify = !await SQLdta.IsDBNullAsync(441) && SQLdta.GetBoolean(441);
                            // NULL gives -1, the "not set" value for the IDs in this part of the
                            // method. It is checked first, so SQLGetId is never called on a NULL
                            // here.
                            vInt = await SQLdta.IsDBNullAsync(442) ? -1 : await DB.SQLGetId(SQLdta, 442);
                            venueInfo.EmployeeNotifyID = vInt;

                            // Positions 443 to 447 are the automatic confirmation and invoice
                            // flags, each false on NULL.
                            venueInfo.AutoSendAccomConfirmation = !await SQLdta.IsDBNullAsync(443) && SQLdta.GetBoolean(443);
                            venueInfo.AutoSendConfConfirmation = !await SQLdta.IsDBNullAsync(444) && SQLdta.GetBoolean(444);
                            venueInfo.AutoInvoiceBanking = !await SQLdta.IsDBNullAsync(445) && SQLdta.GetBoolean(445);
                            venueInfo.AutoInvoicePackage = !await SQLdta.IsDBNullAsync(446) && SQLdta.GetBoolean(446);
                            venueInfo.AutoInvoiceCancel = !await SQLdta.IsDBNullAsync(447) && SQLdta.GetBoolean(447);
                            // NULL is checked before the helper is called, which gives "".
                            vString = await SQLdta.IsDBNullAsync(448) ? "" : await DB.SQLGetString(SQLdta, 448);
                            venueInfo.BookingcomMessage = vString;

                            // Each confirmation document ID is -1 when NULL.
                            vInt = await SQLdta.IsDBNullAsync(449) ? -1 : await DB.SQLGetId(SQLdta, 449);
                            venueInfo.ConfirmGuestDocumentID = vInt;
                            vInt = await SQLdta.IsDBNullAsync(450) ? -1 : await DB.SQLGetId(SQLdta, 450);
                            venueInfo.ConfirmCompanyDocumentID = vInt;
                            vInt = await SQLdta.IsDBNullAsync(451) ? -1 : await DB.SQLGetId(SQLdta, 451);
                            venueInfo.ConfirmGroupGuestDocumentID = vInt;
                            vInt = await SQLdta.IsDBNullAsync(452) ? -1 : await DB.SQLGetId(SQLdta, 452);
                            venueInfo.ConfirmGroupCompanyDocumentID = vInt;

                            venueInfo.DoAutoSendDocs = !await SQLdta.IsDBNullAsync(453) && SQLdta.GetBoolean(453);

                            vString = await SQLdta.IsDBNullAsync(454) ? "" : await DB.SQLGetString(SQLdta, 454);
                            // Positions 454 and 455 are the online and manual reservation texts,
                            // each "" on NULL.
                            venueInfo.OnlineReservationText = vString;
                            vString = await SQLdta.IsDBNullAsync(455) ? "" : await DB.SQLGetString(SQLdta, 455);
                            venueInfo.ManualReservationText = vString;
                            venueInfo.SaveCancelAsNoShow = !await SQLdta.IsDBNullAsync(456) && SQLdta.GetBoolean(456);

                            // Positions 464 and 465 are the check-in email subject and the shared
                            // email and SMS body.
                            venueInfo.CheckInEmailSubject = await SQLdta.IsDBNullAsync(464) ? "" : await DB.SQLGetString(SQLdta, 464);
                            venueInfo.CheckInEmailSMSBody = await SQLdta.IsDBNullAsync(465) ? "" : await DB.SQLGetString(SQLdta, 465);

                            // The literal 0710 is the decimal number 710, because C# has no octal
                            // literals; the leading zero is only padding. This default applies
                            // only when the column is NULL.
                            venueInfo.CurrencyNumber = !await SQLdta.IsDBNullAsync(466) ? SQLdta.GetInt32(466) : 0710;
                            // The symbol is derived from the currency number here, so it always
                            // follows CurrencyNumber. Changing the default above changes the
                            // symbol as well.
                            venueInfo.CurrencySymbol = SdlCache.CurrencyCodes.GetSymbol(venueInfo.CurrencyNumber);

                            vInt = await DB.SQLGetId(SQLdta, 467);
                            // Position 467 is ForeignCurrencyID, read through SQLGetId before the
                            // name lookup below.
                            venueInfo.ForeignCurrencyID = vInt;
                            // The name lookup only runs for a positive ID; otherwise the name is
                            // empty.
                            venueInfo.ForeignCurrencyName = venueInfo.ForeignCurrencyID > 0 ? SdhCurrency.GetCurrencyName(venueInfo.ForeignCurrencyID) : string.Empty;

                            // Positions 468 to 473 are the pre-order flag, then the pre-check-in,
                            // photo and image messages and two button texts, each text "" on NULL.
                            venueInfo.PreOrderProductsOnCheckInApp = !await SQLdta.IsDBNullAsync(468) && SQLdta.GetBoolean(468);
                            vString = await SQLdta.IsDBNullAsync(469) ? "" : await DB.SQLGetString(SQLdta, 469);
                            venueInfo.PreCheckInMessage = vString;
                            vString = await SQLdta.IsDBNullAsync(470) ? "" : await DB.SQLGetString(SQLdta, 470);
                            venueInfo.EnforcePhotoMessage = vString;
                            vString = await SQLdta.IsDBNullAsync(471) ? "" : await DB.SQLGetString(SQLdta, 471);
                            venueInfo.EnforceImageMessage = vString;
                            vString = await SQLdta.IsDBNullAsync(472) ? "" : await DB.SQLGetString(SQLdta, 472);
                            venueInfo.PhotoButtonText = vString;
                            vString = await SQLdta.IsDBNullAsync(473) ? "" : await DB.SQLGetString(SQLdta, 473);
                            venueInfo.AttachPhotoButtonText = vString;

                            vString = await SQLdta.IsDBNullAsync(474) ? "" : await DB.SQLGetString(SQLdta, 474);
                            // Positions 474 to 476 are the accounting company name, the group
                            // notify flag and its group ID, which is -1 on NULL.
                            venueInfo.AccountingCompanyName = vString;
                            venueInfo.EmployeeGroupDoNotify = !await SQLdta.IsDBNullAsync(475) && SQLdta.GetBoolean(475);
                            vInt = await SQLdta.IsDBNullAsync(476) ? -1 : await DB.SQLGetId(SQLdta, 476);
                            venueInfo.EmployeeNotifyGroupID = vInt;

                            // Positions 477 and 478 are ShowAvailability and AllowPayLater. The
                            // gratuity flags at 480 and 481 default to false.
                            venueInfo.ShowAvailability = SQLdta.GetBoolean(477);
                            venueInfo.AllowPayLater = SQLdta.GetBoolean(478);
                            venueInfo.ManagePOSGratuities = !await SQLdta.IsDBNullAsync(480) && SQLdta.GetBoolean(480);
                            venueInfo.ManageRESGratuities = !await SQLdta.IsDBNullAsync(481) && SQLdta.GetBoolean(481);
                            vString = await SQLdta.IsDBNullAsync(482) ? "" : await DB.SQLGetString(SQLdta, 482);
                            // Position 482 is GoogleMapsPin.
                            venueInfo.GoogleMapsPin = vString;

                            // Positions 483 to 487 are invoice layout flags that default to false.
                            venueInfo.InvoiceStandardSummary = !await SQLdta.IsDBNullAsync(483) && SQLdta.GetBoolean(483);
                            venueInfo.InvoiceArrivalDepartDateCheck = !await SQLdta.IsDBNullAsync(484) && SQLdta.GetBoolean(484);
                            venueInfo.InvoiceRoomOption = !await SQLdta.IsDBNullAsync(485) && SQLdta.GetBoolean(485);
                            venueInfo.InvoicePerPerson = !await SQLdta.IsDBNullAsync(486) && SQLdta.GetBoolean(486);
                            venueInfo.InvoicePerNight = !await SQLdta.IsDBNullAsync(487) && SQLdta.GetBoolean(487);
                            vString = await SQLdta.IsDBNullAsync(488) ? "" : await DB.SQLGetString(SQLdta, 488);
                            venueInfo.EGuestMessage = vString;

                            vString = await SQLdta.IsDBNullAsync(489) ? "" : await DB.SQLGetString(SQLdta, 489);
                            // Position 489 is NightsBridgeBBID. Because NULL becomes "" here, a
                            // NULL ID leaves the remote POS settings read above in place.
                            venueInfo.NightsBridgeBBID = vString;

                            vInt = await SQLdta.IsDBNullAsync(490) ? -1 : await DB.SQLGetId(SQLdta, 490);
                            // Position 490 is PreCheckInHTMLDocID, which is -1 on NULL like the
                            // other document IDs.
                            venueInfo.PreCheckInHTMLDocID = vInt;

                            vString = await SQLdta.IsDBNullAsync(491) ? "" : await DB.SQLGetString(SQLdta, 491);
                            // Positions 491 and 492 are the two automated notify email addresses.
                            venueInfo.AutomatedNotifyEmail1 = vString;
                            vString = await SQLdta.IsDBNullAsync(492) ? "" : await DB.SQLGetString(SQLdta, 492);
                            venueInfo.AutomatedNotifyEmail2 = vString;
                            // Unlike most flags in this method, NULL makes this true: the || stops
                            // before GetBoolean when the value is NULL. Example: NULL gives true,
                            // 0 gives false and 1 gives true.
                            venueInfo.SetIntCatTaxed = await SQLdta.IsDBNullAsync(493) || SQLdta.GetBoolean(493);

                            // Positions 494 to 505 are the banking, package and cancel flags for
                            // casual invoices, casual pro formas, debtor invoices and debtor pro
                            // formas, three per document and each false on NULL.
                            venueInfo.CasualInvoiceBanking = !await SQLdta.IsDBNullAsync(494) && SQLdta.GetBoolean(494);
                            venueInfo.CasualInvoicePackage = !await SQLdta.IsDBNullAsync(495) && SQLdta.GetBoolean(495);
                            venueInfo.CasualInvoiceCancel = !await SQLdta.IsDBNullAsync(496) && SQLdta.GetBoolean(496);

                            venueInfo.CasualProformaBanking = !await SQLdta.IsDBNullAsync(497) && SQLdta.GetBoolean(497);
                            venueInfo.CasualProformaPackage = !await SQLdta.IsDBNullAsync(498) && SQLdta.GetBoolean(498);
                            venueInfo.CasualProformaCancel = !await SQLdta.IsDBNullAsync(499) && SQLdta.GetBoolean(499);

                            venueInfo.DebtorInvoiceBanking = !await SQLdta.IsDBNullAsync(500) && SQLdta.GetBoolean(500);
                            venueInfo.DebtorInvoicePackage = !await SQLdta.IsDBNullAsync(501) && SQLdta.GetBoolean(501);
                            venueInfo.DebtorInvoiceCancel = !await SQLdta.IsDBNullAsync(502) && SQLdta.GetBoolean(502);

                            venueInfo.DebtorProformaBanking = !await SQLdta.IsDBNullAsync(503) && SQLdta.GetBoolean(503);
                            venueInfo.DebtorProformaPackage = !await SQLdta.IsDBNullAsync(504) && SQLdta.GetBoolean(504);
                            venueInfo.DebtorProformaCancel = !await SQLdta.IsDBNullAsync(505) && SQLdta.GetBoolean(505);

                            vString = await SQLdta.IsDBNullAsync(506) ? "" : await DB.SQLGetString(SQLdta, 506);
                            // Positions 506 to 508 are the hotel property name and its activated
                            // and linked flags.
                            venueInfo.GoogleHotelPropertyName = vString;
                            venueInfo.GoogleHotelActivated = !await SQLdta.IsDBNullAsync(507) && SQLdta.GetBoolean(507);
                            venueInfo.GoogleHotelLinked = !await SQLdta.IsDBNullAsync(508) && SQLdta.GetBoolean(508);

                            // Position 509 is DisplayUnitsLeft. Position 510, TelMobile, goes
                            // through SQLGetString with no prior NULL test.
                            venueInfo.DisplayUnitsLeft = SQLdta.GetBoolean(509);
                            vString = await DB.SQLGetString(SQLdta, 510);
                            venueInfo.TelMobile = vString;

                            // Position 511 is the first read through SQLGetBoolean, so that helper
                            // decides how a NULL is treated.
                            vBool = await DB.SQLGetBoolean(SQLdta, 511);
                            venueInfo.AutoInvPostedDebtorsFromPOS = vBool;

                            vString = await SQLdta.IsDBNullAsync(512) ? "" : await DB.SQLGetString(SQLdta, 512);
                            // Positions 512 to 515 are the delivery code, description, ID and
                            // GUID. Positions 516 to 519 repeat that pattern for the supplier
                            // discount, and 520 and 521 give the deposit ID and GUID.
                            venueInfo.PastelDeliveryCode = vString;
                            vString = await SQLdta.IsDBNullAsync(513) ? "" : await DB.SQLGetString(SQLdta, 513);
                            venueInfo.PastelDeliveryDescription = vString;
                            // NULL gives -1 for the delivery, supplier discount and deposit IDs,
                            // while the deposit category and the later Pastel IDs use 0. Code
                            // testing for "not set" must use the matching value.
                            vInt64 = await SQLdta.IsDBNullAsync(514) ? -1 : await DB.SQLGetLongId(SQLdta, 514);
                            venueInfo.PastelDeliveryID = vInt64;
                            vGuid = await SQLdta.IsDBNullAsync(515) ? System.Guid.Empty: await DB.SQLGetGuid(SQLdta, 515);
                            venueInfo.PastelDeliveryGuid = vGuid;

                            vString = await SQLdta.IsDBNullAsync(516) ? "" : await DB.SQLGetString(SQLdta, 516);
                            venueInfo.PastelSupDiscCode = vString;
                            vString = await SQLdta.IsDBNullAsync(517) ? "" : await DB.SQLGetString(SQLdta, 517);
                            venueInfo.PastelSupDiscDescription = vString;
                            vInt64 = await SQLdta.IsDBNullAsync(518) ? -1 : await DB.SQLGetLongId(SQLdta, 518);
                            venueInfo.PastelSupDiscID = vInt64;
                            vGuid = await SQLdta.IsDBNullAsync(519) ? System.Guid.Empty : await DB.SQLGetGuid(SQLdta, 519);
                            venueInfo.PastelSupDiscGuid = vGuid;

                            vInt64 = await SQLdta.IsDBNullAsync(520) ? -1 : await DB.SQLGetLongId(SQLdta, 520);
                            venueInfo.PastelDepositID = vInt64;
                            vGuid = await SQLdta.IsDBNullAsync(521) ? System.Guid.Empty: await DB.SQLGetGuid(SQLdta, 521);
                            venueInfo.PastelDepositGuid = vGuid;

                            // NULL gives 30.
                            vInt = await SQLdta.IsDBNullAsync(522) ? 30 : await DB.SQLGetId(SQLdta, 522);
                            venueInfo.AutoLogoutTime = vInt;

                            // NULL defaults to true here, using the same pattern as
                            // SetIntCatTaxed.
                            venueInfo.PostPaymentsSummary = await SQLdta.IsDBNullAsync(523) || SQLdta.GetBoolean(523);

                            vString = await SQLdta.IsDBNullAsync(524) ? "" : await DB.SQLGetString(SQLdta, 524);
                            // Position 524 is SupplierPrefix.
                            venueInfo.SupplierPrefix = vString;

                            // NULL gives 0 here, not the -1 used for the delivery and discount
                            // IDs.
                            vInt64 = await SQLdta.IsDBNullAsync(525) ? 0 : await DB.SQLGetLongId(SQLdta, 525);
                            venueInfo.PastelCatDeposit = vInt64;
                            vInt64 = await SQLdta.IsDBNullAsync(526) ? 0 : await DB.SQLGetLongId(SQLdta, 526);
                            venueInfo.PastelRCDepositID = vInt64;
                            vString = await SQLdta.IsDBNullAsync(527) ? "" : await DB.SQLGetString(SQLdta, 527);
                            // Positions 527 and 528 are the RC deposit code and description.
                            venueInfo.PastelRCDepositCode = vString;
                            vString = await SQLdta.IsDBNullAsync(528) ? "" : await DB.SQLGetString(SQLdta, 528);
                            venueInfo.PastelRCDepositDescription = vString;

                            // There is no NULL check, so these four statement flags must be
                            // non-null.
                            venueInfo.CompanyStatementBanking = SQLdta.GetBoolean(529);
                            venueInfo.CompanyStatementCancel = SQLdta.GetBoolean(530);
                            venueInfo.GuestStatementBanking = SQLdta.GetBoolean(531);
                            venueInfo.GuestStatementCancel = SQLdta.GetBoolean(532);

                            vString = await SQLdta.IsDBNullAsync(533) ? "" : await DB.SQLGetString(SQLdta, 533);
                            // Positions 533 and 534 are the analysis type and its description. The
                            // type ID is kept as text, not as a number.
                            venueInfo.AccountingAnalysisTypeID = vString;
                            vString = await SQLdta.IsDBNullAsync(534) ? "" : await DB.SQLGetString(SQLdta, 534);
                            venueInfo.AccAnalysisTypeDescription = vString;
                            // Positions 535 to 539 are the three mapping flags and the two
                            // confirmation SMS flags.
                            venueInfo.MapByCategory = SQLdta.GetBoolean(535);
                            venueInfo.MapBySubCategory = SQLdta.GetBoolean(536);
                            venueInfo.MapRevCentres = SQLdta.GetBoolean(537);
                            venueInfo.SendGuestConfirmationSMS = SQLdta.GetBoolean(538);
                            venueInfo.SendVenueConfirmationSMS = SQLdta.GetBoolean(539);
                            // When SMSConfNumbers is NULL, the business telephone number at
                            // position 234 is used instead. Both positions must keep pointing at
                            // those columns for the fallback to stay correct.
                            vString = await SQLdta.IsDBNullAsync(540) ? await DB.SQLGetString(SQLdta, 234) : await DB.SQLGetString(SQLdta, 540);
                            venueInfo.SMSConfNumbers = vString;
                            vString = await SQLdta.IsDBNullAsync(541) ? "" : await DB.SQLGetString(SQLdta, 541);
                            // Position 541 is PastelPurchasesTaxItemCode.
                            venueInfo.PastelPurchasesTaxItemCode = vString;
                            // Positions 542 and 543 are read straight from the reader, while
                            // position 544, InvoiceGuestName, falls back to false.
                            venueInfo.EnforceIDNo = SQLdta.GetBoolean(542);
                            venueInfo.EnforcePassportNo = SQLdta.GetBoolean(543);
                            venueInfo.InvoiceGuestName = !await SQLdta.IsDBNullAsync(544) && SQLdta.GetBoolean(544);
                            vString = await SQLdta.IsDBNullAsync(545) ? "" : await DB.SQLGetString(SQLdta, 545);
                            // Positions 545 and 546 are GoogleTagID and PastelPurchasesTaxItemID,
                            // the latter 0 on NULL.
                            venueInfo.GoogleTagID = vString;
                            vInt64 = await SQLdta.IsDBNullAsync(546) ? 0 : await DB.SQLGetLongId(SQLdta, 546);
                            venueInfo.PastelPurchasesTaxItemID = vInt64;

                            vString = await SQLdta.IsDBNullAsync(547) ? "" : await DB.SQLGetString(SQLdta, 547);
                            // Positions 547 to 550 pair a text code with a 64-bit ID, 0 on NULL,
                            // first for long stay and then for expenses.
                            venueInfo.PastelLongStayTaxItemCode = vString;
                            vInt64 = await SQLdta.IsDBNullAsync(548) ? 0 : await DB.SQLGetLongId(SQLdta, 548);
                            venueInfo.PastelLongStayTaxItemID = vInt64;

                            vString = await SQLdta.IsDBNullAsync(549) ? "" : await DB.SQLGetString(SQLdta, 549);
                            venueInfo.PastelExpensesTaxItemCode = vString;
                            vInt64 = await SQLdta.IsDBNullAsync(550) ? 0 : await DB.SQLGetLongId(SQLdta, 550);
                            venueInfo.PastelExpensesTaxItemID = vInt64;
                            // Position 551 is EnforceMFA.
                            venueInfo.EnforceMFA = !await SQLdta.IsDBNullAsync(551) && SQLdta.GetBoolean(551);

                            // Position 552 goes to SQLGetString with no NULL test first, unlike
                            // the texts around it.
                            vString = await DB.SQLGetString(SQLdta, 552);
                            venueInfo.EGuestEmailSubject = vString;

                            vString = await SQLdta.IsDBNullAsync(553) ? "" : await DB.SQLGetString(SQLdta, 553);
                            // Positions 553 and 554 are the Pastel create-item code and
                            // description.
                            venueInfo.PastelCreateItemCode = vString;
                            vString = await SQLdta.IsDBNullAsync(554) ? "" : await DB.SQLGetString(SQLdta, 554);
                            venueInfo.PastelCreateItemDescription = vString;

                            // Positions 555 and 556 are the virtual card and credit card
                            // processing flags.
                            venueInfo.ProcessVirtualCards = SQLdta.GetBoolean(555);
                            venueInfo.ProcessCreditCards = SQLdta.GetBoolean(556);

                            vString = await DB.SQLGetString(SQLdta, 557);
                            // Position 557 is TimeZoneID.
                            venueInfo.TimeZoneID = vString;
                            // This also sets the time zone held on Methods. Loading any venue, not
                            // only the active one, changes that value, and the last venue loaded
                            // wins.
                            Methods.mTimeZoneID = venueInfo.TimeZoneID;

                            // Positions 558 to 582 are the conference document flags, all read
                            // through SQLGetBoolean. They give banking, package and cancel for
                            // invoices, pro formas, waitlists, quotations, debtor invoices and
                            // debtor pro formas, then four statement flags, then the deposit trio.
                            vBool = await DB.SQLGetBoolean(SQLdta, 558);
                            venueInfo.ConfInvoiceBanking = vBool;
                            vBool = await DB.SQLGetBoolean(SQLdta, 559);
                            venueInfo.ConfInvoicePackage = vBool;
                            vBool = await DB.SQLGetBoolean(SQLdta, 560);
                            venueInfo.ConfInvoiceCancel = vBool;

                            vBool = await DB.SQLGetBoolean(SQLdta, 561);
                            venueInfo.ConfProformaBanking = vBool;
                            vBool = await DB.SQLGetBoolean(SQLdta, 562);
                            venueInfo.ConfProformaPackage = vBool;
                            vBool = await DB.SQLGetBoolean(SQLdta, 563);
                            venueInfo.ConfProformaCancel = vBool;

                            vBool = await DB.SQLGetBoolean(SQLdta, 564);
                            venueInfo.ConfWaitlistBanking = vBool;
                            vBool = await DB.SQLGetBoolean(SQLdta, 565);
                            venueInfo.ConfWaitlistPackage = vBool;
                            vBool = await DB.SQLGetBoolean(SQLdta, 566);
                            venueInfo.ConfWaitlistCancel = vBool;

                            vBool = await DB.SQLGetBoolean(SQLdta, 567);
                            venueInfo.ConfQuotationBanking = vBool;
                            vBool = await DB.SQLGetBoolean(SQLdta, 568);
                            venueInfo.ConfQuotationPackage = vBool;
                            vBool = await DB.SQLGetBoolean(SQLdta, 569);
                            venueInfo.ConfQuotationCancel = vBool;

                            vBool = await DB.SQLGetBoolean(SQLdta, 570);
                            venueInfo.ConfDebtorInvoiceBanking = vBool;
                            vBool = await DB.SQLGetBoolean(SQLdta, 571);
                            venueInfo.ConfDebtorInvoicePackage = vBool;
                            vBool = await DB.SQLGetBoolean(SQLdta, 572);
                            venueInfo.ConfDebtorInvoiceCancel = vBool;

                            vBool = await DB.SQLGetBoolean(SQLdta, 573);
                            venueInfo.ConfDebtorProformaBanking = vBool;
                            vBool = await DB.SQLGetBoolean(SQLdta, 574);
                            venueInfo.ConfDebtorProformaPackage = vBool;
                            vBool = await DB.SQLGetBoolean(SQLdta, 575);
                            venueInfo.ConfDebtorProformaCancel = vBool;

                            vBool = await DB.SQLGetBoolean(SQLdta, 576);
                            venueInfo.ConfCompanyStatementBanking = vBool;
                            vBool = await DB.SQLGetBoolean(SQLdta, 577);
                            venueInfo.ConfCompanyStatementCancel = vBool;
                            vBool = await DB.SQLGetBoolean(SQLdta, 578);
                            venueInfo.ConfGuestStatementBanking = vBool;
                            vBool = await DB.SQLGetBoolean(SQLdta, 579);
                            venueInfo.ConfGuestStatementCancel = vBool;

                            vBool = await DB.SQLGetBoolean(SQLdta, 580);
                            venueInfo.ConfDepositBanking = vBool;
                            vBool = await DB.SQLGetBoolean(SQLdta, 581);
                            venueInfo.ConfDepositPackage = vBool;
                            vBool = await DB.SQLGetBoolean(SQLdta, 582);
                            venueInfo.ConfDepositCancel = vBool;

                            vBool = await DB.SQLGetBoolean(SQLdta, 583);
                            // Positions 583 to 585 are three more flags read through
                            // SQLGetBoolean.
                            venueInfo.EnforceInHouseTablePosting = vBool;

                            vBool = await DB.SQLGetBoolean(SQLdta, 584);
                            venueInfo.IsHybridDB = vBool;

                            vBool = await DB.SQLGetBoolean(SQLdta, 585);
                            venueInfo.DocumentViewerEditor = vBool;

                            vString = await DB.SQLGetString(SQLdta, 586);
                            // Positions 586 and 587 are the theme CSS and theme metadata texts.
                            venueInfo.ThemeCSS = vString;
                            vString = await DB.SQLGetString(SQLdta, 587);
                            venueInfo.ThemeMetadata = vString;
                            // NULL gives -1, while the image IDs near the top go straight through
                            // SQLGetId.
                            vInt = await SQLdta.IsDBNullAsync(588) ? -1 : await DB.SQLGetId(SQLdta, 588);
                            venueInfo.ThemeBackgroundImageID = vInt;

                            // Positions 589 to 591 are the three note-creation flags, each false
                            // on NULL.
                            venueInfo.CreateNoteOnGuestPreCheckIn = !await SQLdta.IsDBNullAsync(589) && SQLdta.GetBoolean(589);
                            venueInfo.CreateNoteOnEGuestFormComplete = !await SQLdta.IsDBNullAsync(590) && SQLdta.GetBoolean(590);
                            venueInfo.CreateNoteOnManualPayment = !await SQLdta.IsDBNullAsync(591) && SQLdta.GetBoolean(591);

                            vString = await SQLdta.IsDBNullAsync(592) ? "" : await DB.SQLGetString(SQLdta, 592);
                            // Positions 592 and 593 are the two introduction texts.
                            venueInfo.PreCheckInIntroductionText = vString;
                            vString = await SQLdta.IsDBNullAsync(593) ? "" : await DB.SQLGetString(SQLdta, 593);
                            venueInfo.EGuestIntroductionText = vString;

                            // Positions 594 to 599 alternate each credit note flag with its
                            // conference counterpart, for banking, package and cancel.
                            venueInfo.CreditNoteBanking = !await SQLdta.IsDBNullAsync(594) && SQLdta.GetBoolean(594);
                            venueInfo.ConfCreditNoteBanking = !await SQLdta.IsDBNullAsync(595) && SQLdta.GetBoolean(595);

                            venueInfo.CreditNotePackage = !await SQLdta.IsDBNullAsync(596) && SQLdta.GetBoolean(596);
                            venueInfo.ConfCreditNotePackage = !await SQLdta.IsDBNullAsync(597) && SQLdta.GetBoolean(597);

                            venueInfo.CreditNoteCancel = !await SQLdta.IsDBNullAsync(598) && SQLdta.GetBoolean(598);
                            venueInfo.ConfCreditNoteCancel = !await SQLdta.IsDBNullAsync(599) && SQLdta.GetBoolean(599);

                            vString = await SQLdta.IsDBNullAsync(600) ? "" : await DB.SQLGetString(SQLdta, 600);
                            // Positions 600 to 602 are the two header texts and the invoice
                            // prefix.
                            venueInfo.ProfilesHeaderText = vString;
                            vString = await SQLdta.IsDBNullAsync(601) ? "" : await DB.SQLGetString(SQLdta, 601);
                            venueInfo.PreOrderProductsHeaderText = vString;

                            vString = await SQLdta.IsDBNullAsync(602) ? "" : await DB.SQLGetString(SQLdta, 602);
                            venueInfo.InvoicePrefix = vString;

                            // Position 603 is OPAgentMayConfirmFolio.
                            venueInfo.OPAgentMayConfirmFolio = !await SQLdta.IsDBNullAsync(603) && SQLdta.GetBoolean(603);

                            vString = await SQLdta.IsDBNullAsync(604) ? "" : await DB.SQLGetString(SQLdta, 604);
                            venueInfo.ViewBrochureText = vString;

                            venueInfo.ShowReviewSidebar = !await SQLdta.IsDBNullAsync(605) && SQLdta.GetBoolean(605);

                            venueInfo.ShowVenueContactLocation = !await SQLdta.IsDBNullAsync(606) && SQLdta.GetBoolean(606);

                            // Positions 607 to 609 use the synchronous IsDBNull. The result on
                            // NULL matches the async checks above: "" for the texts and -1 for the
                            // document ID.
                            vString = SQLdta.IsDBNull(607) ? "" : await DB.SQLGetString(SQLdta, 607);
                            venueInfo.GroupPreCheckInEmailAndSmsBody = vString;
                            vInt = SQLdta.IsDBNull(608) ? -1 : await DB.SQLGetId(SQLdta, 608);
                            venueInfo.GroupPreCheckInHTMLDocID = vInt;
                            vString = SQLdta.IsDBNull(609) ? "" : await DB.SQLGetString(SQLdta, 609);
                            venueInfo.GroupPreCheckInEmailSubject = vString;

                            // There is no NULL check, so the last three flags must be non-null.
                            venueInfo.PostRefundsToRefundCtrl = SQLdta.GetBoolean(610);
                            venueInfo.PostPaymentReversals = SQLdta.GetBoolean(611);
                            venueInfo.EnforceCurrencyRestriction = SQLdta.GetBoolean(612);

                            // This is reached only when the row was found and every read above
                            // succeeded.
                            venueInfo.Saved = true;

                            // This is derived from two flags read above, so it must run after both
                            // have been assigned. The per-transaction flag takes precedence.
                            // Example: with both set the result is Automate, with only the day-end
                            // flag it is AutomateAtDayEnd, and with neither it is NoAutomate.
                            if (venueInfo.AutomateTransactionsBool) { venueInfo.AutomateTrans = Infrastructure.Common.Enums.AutomateTransConsts.Automate; }
                            else if (venueInfo.AutomateTransactionsAtDayEnd) { venueInfo.AutomateTrans = Infrastructure.Common.Enums.AutomateTransConsts.AutomateAtDayEnd; }
                            else { venueInfo.AutomateTrans = Infrastructure.Common.Enums.AutomateTransConsts.NoAutomate; }

                        }
                    }

                    // conf invoice setup
                    venueInfo.ConfInvoiceSetup = await ConfInvoiceSetupClass.Load(DB);

                    // Load id prefix
                    if (venueInfo.IDPrefix < 0)
                    {
                        // Set default for not set
                        venueInfo.IDPrefix = 0;

                        // Load raw and set
                        if (File.Exists(AppDomain.CurrentDomain.BaseDirectory + @"..\LordaliaConfig.json"))
                        {
                            // The prefix is only loaded when the model starts with a negative
                            // value, and it is first set to 0, so a missing config file leaves 0.
                            // The JSON file one directory above the base directory takes
                            // precedence over the XML file in the base directory.
                            LordaliaConfig lordaliaCfg = JsonConvert.DeserializeObject<LordaliaConfig>(File.ReadAllText(AppDomain.CurrentDomain.BaseDirectory + @"..\LordaliaConfig.json"));
                            // Convert.ToInt32 turns a null into 0. If the value is text that is
                            // not a whole number, it throws FormatException and fails the whole
                            // load through the outer catch.
                            venueInfo.IDPrefix = Convert.ToInt32(lordaliaCfg.IDPrefix);
                        }
                        else if (File.Exists(AppDomain.CurrentDomain.BaseDirectory + @"\Lordalia.config"))
                        {
                            // Methods.LoadXMLConfig takes no path, so this branch's condition is
                            // all that ties the file checked here to the file it reads.
                            LordaliaXMLConfig lordaliaXMLCfg = Methods.LoadXMLConfig();
                            // The same conversion rules apply as in the JSON branch.
                            venueInfo.IDPrefix = Convert.ToInt32(lordaliaXMLCfg.IDPrefix);
                        }
                    }

                    // Use contacts from CDB instead
                    if (ShareContactDatabase(venueInfo.ContactDatabaseName))
                    {
                        // A failure in this block is logged and swallowed, so the venue still
                        // loads with its own contact labels. Only errors outside this block abort
                        // the load.
                        try
                        {
                            // The labels come from the shared SdVenues table rather than from this
                            // venue's row. Only the first returned row is used, and the query has
                            // no ORDER BY. When more than one venue above 0 exists, the row used
                            // is whichever the server returns first.
                            sql = "SELECT ContactText1, ContactText2 FROM " + SdlCache.GetSharedTableName("SdVenues") + " WITH (NOLOCK) WHERE SdVenues.VenueID>0";
                            // The first reader has been disposed by this point, so the same handle
                            // can take a new command. The sql variable is reused for this text.
                            DB.CreateCommand(sql, null);

                            // This SQLdta is a new variable in its own using block; the earlier
                            // reader with the same name went out of scope with its block.
                            using (System.Data.Common.DbDataReader SQLdta = await DB.ExecuteReader(true))
                            {
                                // If no row comes back, the labels read from this venue's own row
                                // keep their values.
                                if (await SQLdta.ReadAsync())
                                {
                                    // NULL falls back to the label's own name, the same fallback
                                    // the main read uses.
                                    if (!await SQLdta.IsDBNullAsync(0)) { venueInfo.ContactText1 = SQLdta.GetString(0); } else { venueInfo.ContactText1 = "ContactText1"; }
                                    if (!await SQLdta.IsDBNullAsync(1)) { venueInfo.ContactText2 = SQLdta.GetString(1); } else { venueInfo.ContactText2 = "ContactText2"; }
                                }
                            }
                        }
                        catch (Exception ex)
                        {
                            // This is logged under the active venue's ID, like the outer catch,
                            // and then loading continues.
                            CustomLogger.CreateLog(SdlCache.ActiveVenue.VenueID, LordaliaLogType.Exception, "", ex);
                        }
                    }

                    // A non-empty NightsBridgeBBID switches off remote POS hosting. The URL is
                    // cleared and the hosted venue ID becomes -1, which overrides the values read
                    // from positions 395 and 479. Only PostCasualSales is carried over. This runs
                    // after the main read, so its result wins.
                    if (!string.IsNullOrEmpty(venueInfo.NightsBridgeBBID))
                    {
                        // A new object replaces the whole value rather than having its members set
                        // one by one. This works whether POSRemoteRes is a class or a struct.
                        venueInfo.POSRemoteRes = new POSRemoteRes()
                        {
                            RemotePOSHostedURL = "",
                            PostCasualSales = venueInfo.POSRemoteRes.PostCasualSales,
                            RemotePOSHostedVenueID = -1
                        };
                    }
                }
            }
            catch (Exception ex)
            {
                // The exception is logged under the active venue's ID, which need not be the venue
                // being loaded.
                CustomLogger.CreateLog(SdlCache.ActiveVenue.VenueID, LordaliaLogType.Exception, "", ex);
                // The partly filled model is dropped, and callers get this exception with the
                // original as InnerException. Any typed read below that meets NULL or an
                // unexpected column type ends up here.
                throw new Exception("Could not load details for VenueID=" + venueInfo.VenueID, ex);
            }

            // Returns the model. If no row matched, only VenueID, the invoice setup, the ID prefix
            // and possibly the contact labels have been filled in.
            return venueInfo;
        }

        /// <summary>
        /// Whether the venue takes its contacts from the shared contact database pDatabaseName.
        /// </summary>
        internal static bool ShareContactDatabase(string pDatabaseName)
        {
            // Sharing applies only when a contact database name is set and differs, ignoring case,
            // from the name DBUtils.DatabaseName returns. Example: "" gives false, "Main" against
            // "MAIN" gives false, and "Contacts" against "Main" gives true.
            return !string.IsNullOrEmpty(pDatabaseName) && !string.Equals(pDatabaseName, DBUtils.DatabaseName(), StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Saves the venue's settings and answers them as saved.
        /// </summary>
        public static async Task<SdlVenueInfoModel> Save(SdlVenueInfoModel pVenueInfo)
        {
            // One handle serves both the schema read and the write. The reload through Load
            // afterwards opens its own handle, once this one has been disposed.
            using (IDatabase DB = DatabaseHandler.GetDatabaseHandler())
            {
                // A venue ID of 0 or below marks a new venue. The next SdVenues sequence value is
                // written back into the caller's model, so the caller sees the new ID even though
                // a different model is returned.
                if (pVenueInfo.VenueID < 1)
                {
                    // Save has no try block, so a failure here or in any later step reaches the
                    // caller directly and is not logged in this method.
                    pVenueInfo.VenueID = await SdlSequence.GetNextValue("SdVenues");
                }
                // Every column of SdVenues that a plain property of the model stands for is written.
                List<string> columns = new List<string>();
                // WHERE 1 = 0 returns no rows but still describes every column, so the reader
                // yields the table's current column names without reading any data.
                DB.CreateCommand("SELECT * FROM SdVenues WITH (NOLOCK) WHERE 1 = 0");
                using (DbDataReader SQLdta = await DB.ExecuteReader())
                {
                    // GetName gives the names in table order; that order only decides the order of
                    // the SET list and of the parameters.
                    for (int i = 0; i < SQLdta.FieldCount; i++)
                    {
                        columns.Add(SQLdta.GetName(i));
                    }
                }
                // sets and properties are built in step, one entry each per written column, so the
                // parameters added later match the SET list one for one.
                List<string> sets = new List<string>();
                List<System.Reflection.PropertyInfo> properties = new List<System.Reflection.PropertyInfo>();
                foreach (string column in columns)
                {
                    // GetProperty finds a public property whose name matches the column exactly,
                    // case included. A column that Load reads into a differently named property,
                    // such as DepositDays into DepositDue or UserLabel into ReservationText1, is
                    // written only if the model also has a property with the column's own name.
                    System.Reflection.PropertyInfo property = typeof(SdlVenueInfoModel).GetProperty(column);
                    // A nullable property is unwrapped to its underlying type, so int? is handled
                    // as int. When no property matches, the type is null and the column is
                    // skipped.
                    Type type = property == null ? null : Nullable.GetUnderlyingType(property.PropertyType) ?? property.PropertyType;
                    // Only primitive types, string, decimal, DateTime and Guid pass this test.
                    // Enum properties, lists and other struct or class types are left out. VenueID
                    // is excluded because it is the key in the WHERE clause and gets its own
                    // parameter.
                    if (column != "VenueID" && type != null && (type.IsPrimitive || type == typeof(string) || type == typeof(decimal) || type == typeof(DateTime) || type == typeof(Guid)))
                    {
                        // Column names are bracketed in the SET list and reused as parameter
                        // names. Example: the column Name gives "[Name]=@Name".
                        sets.Add("[" + column + "]=@" + column);
                        properties.Add(property);
                    }
                }
                // The statement first inserts a bare row holding only VenueID when none exists,
                // then updates each chosen column, so one text serves new and existing venues. For
                // a new venue, every other SdVenues column must accept NULL or have a default,
                // since the insert supplies no other value.
                DB.CreateCommand("IF NOT EXISTS (SELECT 1 FROM SdVenues WHERE VenueID=@VenueID) BEGIN INSERT INTO SdVenues (VenueID) VALUES (@VenueID) END; UPDATE SdVenues SET " + string.Join(",", sets) + " WHERE VenueID=@VenueID");
                foreach (System.Reflection.PropertyInfo property in properties)
                {
                    // Each parameter's DbType comes from DbTypeOf applied to the unwrapped
                    // property type, and its value is the property's current value on the passed
                    // model.
                    DB.AddParameter("@" + property.Name, DbTypeOf(Nullable.GetUnderlyingType(property.PropertyType) ?? property.PropertyType), property.GetValue(pVenueInfo));
                }
                // @VenueID is added last and serves the IF NOT EXISTS test, the INSERT and the
                // WHERE clause.
                DB.AddParameter("@VenueID", System.Data.DbType.Int32, pVenueInfo.VenueID);
                // The affected row count is not checked here.
                await DB.ExecuteNonQuery();
            }
            // The model is reloaded from the database rather than returned as passed, so the
            // result shows what was stored. Values that Load derives, such as CurrencySymbol,
            // ForeignCurrencyName and AutomateTrans, are recomputed, and when the row is found
            // Load also sets Methods.mTimeZoneID.
            SdlVenueInfoModel saved = await Load(pVenueInfo.VenueID);
            // The cache is replaced only when the saved venue is the active one; saving any other
            // venue leaves the cached active venue as it was.
            if (SdlCache.ActiveVenue.VenueID == saved.VenueID)
            {
                SdlCache.ActiveVenue = saved;
            }
            return saved;
        }

        /// <summary>
        /// Maps an unwrapped property type to the DbType for its parameter. Both float and double
        /// go out as Double, and every type not listed, such as byte, short and int, falls through
        /// to Int32. Example: a short property is sent as Int32, and a long property as Int64.
        /// </summary>
        private static System.Data.DbType DbTypeOf(Type pType)
        {
            if (pType == typeof(string)) return System.Data.DbType.String;
            if (pType == typeof(bool)) return System.Data.DbType.Boolean;
            if (pType == typeof(decimal)) return System.Data.DbType.Decimal;
            if (pType == typeof(DateTime)) return System.Data.DbType.DateTime;
            if (pType == typeof(Guid)) return System.Data.DbType.Guid;
            if (pType == typeof(long)) return System.Data.DbType.Int64;
            if (pType == typeof(double) || pType == typeof(float)) return System.Data.DbType.Double;
            return System.Data.DbType.Int32;
        }

        /// <summary>
        /// Saves the online portal's general settings to the venue.
        /// </summary>
        public static async Task<bool> SetOnlinePortalSettings(Infrastructure.Common.OnlinePortal.OnlinePortalGeneralSettigns pSettings)
        {
            // One handle is opened per call. Nothing here refreshes SdlCache.ActiveVenue, so the
            // cached model is not updated by this write.
            using (IDatabase DB = DatabaseHandler.GetDatabaseHandler())
            {
                // Only OnlinePortalRateID is written, whatever else pSettings holds, and only for
                // the active venue's ID as the cache gives it.
                DB.CreateCommand("UPDATE SdVenues SET OnlinePortalRateID = @OnlinePortalRateID WHERE VenueID = @VenueID");
                DB.AddParameter("@OnlinePortalRateID", System.Data.DbType.Int32, pSettings.OnlinePortalRateID);
                DB.AddParameter("@VenueID", System.Data.DbType.Int32, SdlCache.ActiveVenue.VenueID);
                // Returns true when at least one row changed, and false when no SdVenues row has
                // the active venue's ID.
                return await DB.ExecuteNonQuery() > 0;
            }
        }

        /// <summary>
        /// Marks whether the venue pVenueID takes reservations from the reservation service.
        /// </summary>
        public static async Task UpdateCRSActive(int pVenueID, bool pActive)
        {
            // Nothing here refreshes the cached venue model, so a cached copy of this venue does
            // not see the new CRSActive value.
            using (IDatabase DB = DatabaseHandler.GetDatabaseHandler())
            {
                // Only CRSActive changes. An unknown pVenueID updates no rows and raises no error,
                // because the row count is discarded.
                DB.CreateCommand("UPDATE SdVenues SET CRSActive = @CRSActive WHERE VenueID = @VenueID");
                DB.AddParameter("@CRSActive", System.Data.DbType.Boolean, pActive);
                DB.AddParameter("@VenueID", System.Data.DbType.Int32, pVenueID);
                await DB.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// How the venue raises the transactions of pRes: automatically, at the day end, not at
        /// all, or by raising its deposit.
        /// </summary>
        public static async System.Threading.Tasks.Task<AutomateTransConsts> AutomateTransactions(SdhReservationModel pRes, bool pIsCopy = false)
        {
            // A venue that forces deposits raises the deposit of a reservation that is not a copy.
            SdlVenueInfoModel venue = await VenueInfo.LoadFromCache();
            // A forced deposit takes precedence over AutomateTrans. Example: with ForceDeposit
            // true, a normal reservation gets Deposit, while a copy (pIsCopy true) falls through
            // to the venue's AutomateTrans.
            if (venue.ForceDeposit && !pIsCopy)
            {
                return AutomateTransConsts.Deposit;
            }
            // pRes itself is not consulted; the result depends only on the cached venue and on
            // pIsCopy.
            return venue.AutomateTrans;
        }
    }
}
