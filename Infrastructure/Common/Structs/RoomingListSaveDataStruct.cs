using System.Collections.Generic;

namespace Infrastructure.Common.Structs
{
    /// <summary>
    /// The rooming list of a group reservation as posted to be saved.
    /// </summary>
    public struct RoomingListSaveDataStruct
    {
        public int GroupReservationID { get; set; }
        public int ActiveUserID { get; set; }
        public List<RoomingListRow> Rows { get; set; }
    }

    /// <summary>
    /// One room of a rooming list: a member reservation (0 for a new one), its room and its guest.
    /// </summary>
    public class RoomingListRow
    {
        public int ReservationID { get; set; }
        public int ProductID { get; set; }
        public string FirstName { get; set; }
        public string LastName { get; set; }
        public string EmailAddress { get; set; }
        public short Adults { get; set; }
        public short Child1 { get; set; }
    }
}
