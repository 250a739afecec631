namespace Infrastructure.Common.Structs
{
    /// <summary>
    /// The rooming list of a group reservation as posted to be saved.
    /// </summary>
    public struct RoomingListSaveDataStruct
    {
    }
}
