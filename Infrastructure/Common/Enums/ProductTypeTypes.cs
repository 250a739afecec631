namespace Infrastructure.Common.Enums
{
    /// <summary>
    /// The kind of a product type, as SdlProductTypes.ProductTypeType stores it: 1 is
    /// accommodation. Names of one kind share its number. No SQL of the code fixes the number of
    /// the delegates.
    /// </summary>
    public enum ProductTypeTypes
    {
        None = 0,
        Accommodation = 1,
        ACCOMM = 1,
        ACCOMMODATION = 1,
        ACCOMODATION = 1,
        SDLACCOMMODATION = 1,
        Conference = 2,
        CONFS = 2,
        CONFERENCE = 2,
        POS = 3,
        Restaurant = 3,
        Linked = 4,
        Bookable = 5,
        Departmental = 6,
        EXTRAS = 7,
        Exstra = 7,
        Menu = 8,
        Room = 9,
        RoomType = 10,
        ConferenceRoom = 11,
        Delegates = 12,
        DELEGATES = 12
    }
}
