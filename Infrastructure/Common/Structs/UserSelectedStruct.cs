/*
 * The user's report options as auto-properties. The int members hold selections whose meanings are
 * numeric codes not defined here, and the bool members switch report parts or columns on and off.
 */
namespace Infrastructure.Common.Structs
{
    /// <summary>
    /// The user's choices for the user-selected transaction report.
    /// </summary>
    public struct UserSelectedStruct
    {
        public int UserID { get; set; }
        public int AccountID { get; set; }
        /// <summary>
        /// In a default instance every selection int is 0, so 0 is the choice read when a caller
        /// sets nothing.
        /// </summary>
        public int ByDateRadio { get; set; }
        public int CategoryTypeSelection { get; set; }
        public int TransOptionsID { get; set; }
        public int FilterBySelection { get; set; }
        public int RoomTypeSelection { get; set; }
        public int LocationSelection { get; set; }
        /// <summary>
        /// DetailedTrans, InActiveProds and MainCategory are independent flags, and the struct
        /// enforces no combination of them.
        /// </summary>
        public bool DetailedTrans { get; set; }
        public bool InActiveProds { get; set; }
        public bool MainCategory { get; set; }
        public bool AccountChecked { get; set; }
        /// <summary>
        /// Each Checked flag is independent, and a default instance has all of them false.
        /// </summary>
        public bool ArrivalChecked { get; set; }
        public bool BookedByChecked { get; set; }
        public bool DepartureChecked { get; set; }
        public bool GuestChecked { get; set; }
        public bool LocationChecked { get; set; }
        public bool NationalityChecked { get; set; }
        public bool NoShowChecked { get; set; }
        public bool RoomTypeChecked { get; set; }
        public bool UserChecked { get; set; }
    }
}
