namespace Infrastructure.Common.Enums
{
    /// <summary>
    /// The company's web services that CommunicationWrapper calls.
    /// </summary>
    public enum APIs
    {
        Default,
        PMS2WEB,
        CRS,
        MVT,
        GDSAdminAPI,
        WebServices,
        OnlinePortal,
        GarletorAPI
    }
}
