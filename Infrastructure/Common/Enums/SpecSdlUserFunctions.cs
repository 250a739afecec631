namespace Infrastructure.Common.Enums
{
    /// <summary>
    /// User functions whose rights are checked.
    /// </summary>
    public enum SpecSdlUserFunctions
    {
        AllowManagerSecurity,
    }
}
