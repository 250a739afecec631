namespace Infrastructure.Common.Enums
{
    /// <summary>
    /// How a point-of-sale table was served; the numbers are stored with the table.
    /// </summary>
    public enum PosTableType
    {
        SitDown = 0,
        InHouse = 1,
        CasualSale = 2,
        TakeOut = 3,
        Delivery = 4
    }
}
