namespace Infrastructure.Common.Structs
{
    /// <summary>
    /// A revenue centre of the point of sale.
    /// </summary>
    public struct PosRevenueStruct
    {
        public bool Accomodation { get; set; }
        public bool Conference { get; set; }
        public bool IsActive { get; set; }
        public string Name { get; set; }
        public bool POS { get; set; }
        public int PosRevenueID { get; set; }
    }
}
