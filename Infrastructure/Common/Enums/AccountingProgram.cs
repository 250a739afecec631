namespace Infrastructure.Common.Enums
{
    /// <summary>
    /// The accounting program that a venue exports to (SdlVenueInfo.AccountingSystem), with
    /// the numbers of AccountingSystem: 2 is Xero.
    /// </summary>
    public enum AccountingProgram
    {
        Xero = 2
    }
}
