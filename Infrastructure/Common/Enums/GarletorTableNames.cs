namespace Infrastructure.Common.Enums
{
    /// <summary>
    /// Tables that venues share, by name.
    /// </summary>
    public enum GarletorTableNames
    {
        SdContacts,
        SdAccounts
    }
}
