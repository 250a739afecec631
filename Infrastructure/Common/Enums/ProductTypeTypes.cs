namespace Infrastructure.Common.Enums
{
    /// <summary>
    /// The kind of a product type, as SdlProductTypes.ProductTypeType and
    /// SdTransactions.ProductTypeType store it: 0 accommodation (rooms), 1 extras (the POS sales
    /// categories and stock), 2 conference. Names of one kind share its number.
    /// </summary>
    public enum ProductTypeTypes
    {
        None = 0,
        Accommodation = 0,
        ACCOMMODATION = 0,
        ACCOMODATION = 0,
        SDLACCOMMODATION = 0,
        Room = 0,
        RoomType = 0,
        Bookable = 0,
        EXTRAS = 1,
        Exstra = 1,
        POS = 1,
        Conference = 2,
        CONFERENCE = 2,
        ConferenceRoom = 2,
        Restaurant = 3,
        Linked = 4,
        Departmental = 6,
        Menu = 8
    }
}
