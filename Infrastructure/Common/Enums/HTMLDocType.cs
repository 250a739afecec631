namespace Infrastructure.Common.Enums
{
    /// <summary>
    /// The kind of an HTML document template.
    /// </summary>
    public enum HTMLDocType
    {
        DebtorAccountStatement,
        DebtorGuestStatement,
        ConferenceDebtorAccountStatement,
        ConferenceDebtorGuestStatement
    }
}
