using System;

namespace Infrastructure.Common.Structs
{
    /// <summary>
    /// One guest survey result, as imported from a survey provider's file.
    /// </summary>
    public struct Survey
    {
        public int VenueID;
        public int ContactID;
        public int ReservationID;
        public string Link;
        public DateTime CompletedDate;
        public int Result1;
        public int Result2;
        public int Result3;
        public string Source;
    }
}
