namespace Infrastructure.Common.Enums
{
    /// <summary>
    /// The kind of a product type, as SdlProductTypes.ProductTypeType and
    /// SdTransactions.ProductTypeType store it. The SQL of the reports gives the numbers: 0 is
    /// accommodation (rooms), 1 extras (point-of-sale sales and other charges), 2 conference.
    /// Names of one kind share its number. No SQL of the code fixes the number of the delegates.
    /// </summary>
    public enum ProductTypeTypes
    {
        Accommodation = 0,
        ACCOMM = 0,
        ACCOMMODATION = 0,
        ACCOMODATION = 0,
        SDLACCOMMODATION = 0,
        Room = 0,
        RoomType = 0,
        Bookable = 0,
        EXTRAS = 1,
        Exstra = 1,
        POS = 1,
        Restaurant = 1,
        Linked = 1,
        Conference = 2,
        CONFS = 2,
        CONFERENCE = 2,
        ConferenceRoom = 2,
        None = 3,
        Departmental = 6,
        Menu = 8,
        Delegates = 12,
        DELEGATES = 12
    }
}
