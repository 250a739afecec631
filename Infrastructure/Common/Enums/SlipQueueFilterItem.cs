namespace Infrastructure.Common.Enums
{
    /// <summary>
    /// Which queued slips a printer reads.
    /// </summary>
    public enum SlipQueueFilterItem
    {
        All,
        Order,
        DockerSlip,
        CashDrawer
    }
}
