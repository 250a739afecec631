/*
 * Public fields on a struct, one record per reservation and guest. A default instance has zero
 * numbers, false flags, null strings and DateTime.MinValue dates, so an unknown birth or
 * anniversary date cannot be told apart from a real minimum date.
 */
using System;

namespace Infrastructure.Common.Structs
{
    /// <summary>
    /// A reservation and its guest, as uploaded to the survey and marketing providers.
    /// </summary>
    public struct SurveyInfo
    {
        /// <summary>
        /// Pax, Adults and Children are separate ints, and the struct does not check that Pax
        /// equals Adults plus Children.
        /// </summary>
        public int Pax;
        public int Visits;
        public DateTime Arrival;
        public DateTime Departure;
        public DateTime BirthDate;
        public string Email;
        public string FirstName;
        public string LastName;
        public decimal RateTotal;
        public string BusinessSource;
        public string Nationality;
        public string ReservationType;
        public string Remarks;
        public DateTime AnniversaryDate;
        public string Title;
        public string Mobile;
        public string WorkTel;
        public string Reference;
        public int ContactID;
        public int ReservationID;
        /// <summary>
        /// A stored flag whose effect is decided by the code that reads it, not here.
        /// </summary>
        public bool SurveyManualControl;
        public string IDNo;
        public string BookedBy;
        public string Room;
        public string RateName;
        public string RoomType;
        public string HomeAddress;
        public string HomeProvince;
        public string HomeCity;
        public string HomePostalCode;
        public string HomeCountry;
        public string Language;
        public string ContactNum;
        /// <summary>
        /// The status ID and its text are held side by side, with no check that they agree.
        /// </summary>
        public int ReservationStatusID;
        public string ReservationStatus;
        public int Adults;
        public int Children;
        public string BookedByContact;
        public string ReservationReason;
        public string ContactRequests;
        /// <summary>
        /// The campaign ID is text, and SaveActiveCampaignID is a separate flag for the code that
        /// reads it.
        /// </summary>
        public string ActiveCampaignID;
        public bool SaveActiveCampaignID;
    }
}
