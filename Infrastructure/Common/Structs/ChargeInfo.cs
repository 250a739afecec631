using System;

namespace Infrastructure.Common.Structs
{
    /// <summary>
    /// A room charge to book on a reservation: the rate, occupancy and stay, and whom it is charged
    /// to.
    /// </summary>
    public class ChargeInfo
    {
        public int ProductID { get; set; }
        public int RateNameID { get; set; }
        public short Adults { get; set; }
        public short Child1 { get; set; }
        public short Child2 { get; set; }
        public short Child3 { get; set; }
        public int ConfResID { get; set; }
        public int CustomRateID { get; set; }
        public DateTime DateArrival { get; set; }
        public DateTime DateDeparture { get; set; }
        public bool IsConfRoom { get; set; }
        public int Original_ReservationID { get; set; }
        public int ChargeTo_ReservationID { get; set; }
        public int ChargeTo_AccountID { get; set; }
        public bool DoSave { get; set; }
        public bool IsQuote { get; set; }
        public bool IsTempStorage { get; set; }
        public int CategoryID { get; set; }
        public bool IsMainCategory { get; set; }
    }
}
