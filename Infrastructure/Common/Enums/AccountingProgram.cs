namespace Infrastructure.Common.Enums
{
    /// <summary>
    /// The accounting program that a venue exports to (SdlVenueInfo.AccountingSystem).
    /// </summary>
    public enum AccountingProgram
    {
        Xero = 5
    }
}
