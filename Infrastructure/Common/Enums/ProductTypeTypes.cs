namespace Infrastructure.Common.Enums
{
    /// <summary>
    /// The kind of a product type (SdlProductTypes).
    /// </summary>
    public enum ProductTypeTypes
    {
        None = 0,
        ACCOMMODATION = 1,
        ACCOMODATION = 2,
        Accommodation = 3,
        Bookable = 4,
        CONFERENCE = 5,
        Conference = 6,
        ConferenceRoom = 7,
        Departmental = 8,
        EXTRAS = 9,
        Exstra = 10,
        Linked = 11,
        Menu = 12,
        POS = 13,
        Room = 14,
        RoomType = 15,
        SDLACCOMMODATION = 16
    }
}
