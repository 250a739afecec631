namespace Infrastructure.Common.Enums
{
    /// <summary>
    /// From which date a reservation's deposit due date is counted.
    /// </summary>
    public enum DepositDateType
    {
        ArrivalDate,
        CreateDate,
        FirstAccomEntry,
    }
}
