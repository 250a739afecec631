/*
 * Builds the online-booking settings object that the web services take by copying a venue's
 * settings field by field, without reading any database or service.
 */
using System;
using System.Threading.Tasks;
using Infrastructure.Common.Models;

namespace Wrapper
{
    /// <summary>
    /// Converts venue settings to the web services' form.
    /// </summary>
    public class Venue
    {
        /// <summary>
        /// The venue's settings in the form that the web services keep: the online booking form's
        /// fields are the venue's online ones.
        /// </summary>
        public static Task<Infrastructure.Common.PMS2WEB.Models.OnlineVenueModel> GetOnlineVenueFromVenueInfo(SdlVenueInfoModel pVenueInfo)
        {
            // Fields named EnforceOnline… and ShowOnline… go to names without Online, and the rest
            // keep their names, so a field added to both models must be copied here as well. The
            // method is not async: the returned task is already complete, and a null pVenueInfo
            // throws when the method is called rather than inside the task.
            return Task.FromResult(new Infrastructure.Common.PMS2WEB.Models.OnlineVenueModel
            {
                ViewBrochureText = pVenueInfo.ViewBrochureText,
                ShowReviewSidebar = pVenueInfo.ShowReviewSidebar,
                ShowVenueContactLocation = pVenueInfo.ShowVenueContactLocation,
                EnforceModeOfTravel = pVenueInfo.EnforceOnlineModeOfTravel,
                EnforceBusinessSource = pVenueInfo.EnforceOnlineBusinessSource,
                EnforceTelNo = pVenueInfo.EnforceOnlineTelNo,
                EnforceMobileNo = pVenueInfo.EnforceOnlineMobileNo,
                EnforceAddress = pVenueInfo.EnforceOnlineAddress,
                EnforceNationality = pVenueInfo.EnforceOnlineNationality,
                EnforceIDPassport = pVenueInfo.EnforceOnlineIDPassport,
                ShowModeOfTravel = pVenueInfo.ShowOnlineModeOfTravel,
                ShowBusinessSource = pVenueInfo.ShowOnlineBusinessSource,
                ShowTelNo = pVenueInfo.ShowOnlineTelNo,
                ShowMobileNo = pVenueInfo.ShowOnlineMobileNo,
                ShowAddress = pVenueInfo.ShowOnlineAddress,
                ShowNationality = pVenueInfo.ShowOnlineNationality,
                ShowIDPassport = pVenueInfo.ShowOnlineIDPassport,
                ShowAvailability = pVenueInfo.ShowAvailability,
                AllowPayLater = pVenueInfo.AllowPayLater,
                DisplayUnitsLeft = pVenueInfo.DisplayUnitsLeft,
                SendGuestConfirmationSMS = pVenueInfo.SendGuestConfirmationSMS,
                SendVenueConfirmationSMS = pVenueInfo.SendVenueConfirmationSMS,
                SMSConfNumbers = pVenueInfo.SMSConfNumbers
            });
        }
    }
}
