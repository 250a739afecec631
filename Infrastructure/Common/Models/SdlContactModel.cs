/*
 * Holds a contact's name, phone numbers, e-mail address, and separate postal and home addresses,
 * and ties the contact to a venue by VenueID.
 */
using System;

namespace Infrastructure.Common.Models
{
    /// <summary>
    /// A contact (guest or customer) of a venue.
    /// </summary>
    public class SdlContactModel
    {
        public int ContactID { get; set; }
        public int VenueID { get; set; }

        public SdlContactModel()
        {
        }

        /// <summary>
        /// Sets only VenueID; the parameterless constructor leaves both VenueID and ContactID at 0.
        /// </summary>
        public SdlContactModel(int pVenueID)
        {
            VenueID = pVenueID;
        }

        public string EmailAddress { get; set; }
        public int BuyerInvoiceType { get; set; }
        public string Firstname { get; set; }
        public string Lastname { get; set; }
        /// <summary>
        /// The country is stored twice: CountryID as an ID, and the address Cntry properties as
        /// free text. The class does not keep these in agreement.
        /// </summary>
        public int CountryID { get; set; }
        public string TelNumberWork { get; set; }
        public string FaxNumberWork { get; set; }
        public int TitleID { get; set; }
        public string TelNumberCell { get; set; }
        public string TelNumberHome { get; set; }
        public string Comment { get; set; }
        /// <summary>
        /// The postal and home addresses are two parallel groups of five strings each, and all of
        /// them are null until assigned.
        /// </summary>
        public string AddressPostalCntry { get; set; }
        public string AddressPostalProv { get; set; }
        public string AddressPostalCity { get; set; }
        public string AddressPostalAddress { get; set; }
        public string AddressPostalCode { get; set; }
        public string AddressHomeCntry { get; set; }
        public string AddressHomeProv { get; set; }
        public string AddressHomeCity { get; set; }
        public string AddressHomeAddress { get; set; }
        public string AddressHomeCode { get; set; }
    }
}
