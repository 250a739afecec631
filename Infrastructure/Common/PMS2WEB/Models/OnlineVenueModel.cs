/*
 * Holds a venue's booking-page options for the web services as plain auto-properties.
 */
using System;

namespace Infrastructure.Common.PMS2WEB.Models
{
    /// <summary>
    /// A venue as the web services keep it.
    /// </summary>
    public class OnlineVenueModel
    {
        public string ViewBrochureText { get; set; }
        public bool ShowReviewSidebar { get; set; }
        public bool ShowVenueContactLocation { get; set; }
        /// <summary>
        /// Each Enforce flag and its matching Show flag are independent booleans. Nothing stops a
        /// field from being enforced while it is hidden, so code that reads them must decide that
        /// case.
        /// </summary>
        public bool EnforceModeOfTravel { get; set; }
        public bool EnforceBusinessSource { get; set; }
        public bool EnforceTelNo { get; set; }
        public bool EnforceMobileNo { get; set; }
        public bool EnforceAddress { get; set; }
        public bool EnforceNationality { get; set; }
        public bool EnforceIDPassport { get; set; }
        public bool ShowModeOfTravel { get; set; }
        public bool ShowBusinessSource { get; set; }
        public bool ShowTelNo { get; set; }
        public bool ShowMobileNo { get; set; }
        public bool ShowAddress { get; set; }
        public bool ShowNationality { get; set; }
        public bool ShowIDPassport { get; set; }
        public bool ShowAvailability { get; set; }
        public bool AllowPayLater { get; set; }
        public bool DisplayUnitsLeft { get; set; }
        public bool SendGuestConfirmationSMS { get; set; }
        public bool SendVenueConfirmationSMS { get; set; }
        /// <summary>
        /// SMSConfNumbers is one unchecked string, and nothing ties it to SendVenueConfirmationSMS
        /// being set.
        /// </summary>
        public string SMSConfNumbers { get; set; }
    }
}
