namespace Infrastructure.Common.Structs
{
    /// <summary>
    /// A contact as the marketing contacts report lists it.
    /// </summary>
    public struct MarketingContact
    {
        public string TitleName;
        public string FirstName;
        public string LastName;
        public string EmailAddress;
        public string CellNumber;
        public int NumberOfVisits;
        public string AddressCountryName;
        public string AddressPostalProv;
        public string AddressPostalCity;
        public string AddressPostalCode;
    }
}
