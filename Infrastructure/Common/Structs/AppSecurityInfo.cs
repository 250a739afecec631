namespace Infrastructure.Common.Structs
{
    /// <summary>
    /// A permission that an employee can be given.
    /// </summary>
    public struct AppSecurityInfo
    {
        public int mAppSecuretyID;
        public string mName;
        public string mDescription;
    }
}
