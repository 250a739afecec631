namespace Infrastructure.Common.Enums
{
    /// <summary>
    /// The accounting systems' APIs that exports go to.
    /// </summary>
    public enum SdlExportTypes
    {
        PastelAPI = 1,
        XeroAPI = 2
    }
}
