/*
 * Holds the channel settings chosen for upload as plain auto-properties. CommPerc is a float, so
 * turning it into a decimal needs an explicit cast. Emails and MobileNo are single strings that
 * are not checked.
 */
using System;

namespace Infrastructure.Common.PMS2WEB.Models
{
    /// <summary>
    /// A venue channel's settings as chosen for upload.
    /// </summary>
    public class UploadVenueChannelModel
    {
        public int ChannelID { get; set; }
        public bool CommDeducted { get; set; }
        public bool SaveComms { get; set; }
        public float CommPerc { get; set; }
        public int CurrencyNumber { get; set; }
        public bool SMSGuest { get; set; }
        public bool SMSVenue { get; set; }
        public bool EmailVenue { get; set; }
        public bool EmailGuest { get; set; }
        public string Emails { get; set; }
        public string MobileNo { get; set; }
    }
}
