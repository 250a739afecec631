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

        public SdlContactModel(int pVenueID)
        {
            VenueID = pVenueID;
        }

        public string EmailAddress { get; set; }
        public int BuyerInvoiceType { get; set; }
        public string Firstname { get; set; }
        public string Lastname { get; set; }
        public int CountryID { get; set; }
        public string TelNumberWork { get; set; }
        public string FaxNumberWork { get; set; }
    }
}
