namespace Infrastructure.Common.Structs
{
    /// <summary>
    /// The options that the user chose for the user-selected transactions report.
    /// </summary>
    public struct UserSelectedStruct
    {
        public int AccountID;
        public int ByDateRadio;
        public int CategoryTypeSelection;
        public int FilterBySelection;
        public int LocationSelection;
        public int RoomTypeSelection;
        public int TransOptionsID;
        public int UserID;
        public bool AccountChecked;
        public bool ArrivalChecked;
        public bool BookedByChecked;
        public bool DepartureChecked;
        public bool DetailedTrans;
        public bool GuestChecked;
        public bool InActiveProds;
        public bool LocationChecked;
        public bool MainCategory;
        public bool NationalityChecked;
        public bool NoShowChecked;
        public bool RoomTypeChecked;
        public bool UserChecked;
    }
}
