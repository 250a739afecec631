namespace Infrastructure.Common.Enums
{
    /// <summary>
    /// The kinds of slip that the point of sale prints. Stored as a number in SlipQueue.SlipType.
    /// </summary>
    public enum SlipTypes
    {
        Order = 0,
        Cashup = 1,
        CashupManagement = 2,
        Payout = 3,
        Docket = 4,
        CashDrawer = 5,
        Customer = 6,
        Printer = 7,
        ZOUT = 8
    }
}
