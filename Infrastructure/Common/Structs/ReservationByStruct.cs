/*
 * A flat set of public bool fields, one per choice, with nothing in the type separating the
 * reservation states from the columns. Because it is a struct, a default instance has every flag
 * false, so nothing is selected until a caller sets it. Each assignment or argument copies the
 * whole set, so a change made to a copy does not reach the original.
 */
namespace Infrastructure.Common.Structs
{
    /// <summary>
    /// The columns and reservation states that the user chose for the reservation list reports.
    /// </summary>
    public struct ReservationByStruct
    {
        /// <summary>
        /// Every flag is independent: the struct enforces no rule that at least one state or column
        /// is set, or that any two exclude each other.
        /// </summary>
        public bool ActiveOut;
        public bool Arrival;
        public bool ArrivalAndStayOver;
        public bool Blocked;
        public bool BookedBy;
        public bool BookedByContact;
        public bool BusSource;
        public bool Capture;
        public bool CarReg;
        public bool CheckedOut;
        public bool Confirmed;
        public bool Departure;
        public bool Discount;
        public bool Eta;
        public bool Etd;
        public bool InHouse;
        public bool Nationality;
        public bool NoCars;
        public bool NoVisits;
        public bool PayResp;
        public bool PostalCountry;
        public bool Province;
        public bool Provisional;
        public bool Remarks;
        public bool ResStatus;
        public bool ResText1;
        public bool ResText2;
        public bool ResType;
        public bool ReservationReason;
        public bool ResidentialCountry;
        public bool ResidentialProvince;
        public bool Tentative;
        public bool Town;
        public bool Voucher;
        public bool WebReference;
    }
}
