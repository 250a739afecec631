namespace Infrastructure.Common.Structs
{
    /// <summary>
    /// The venue's remote point-of-sale settings.
    /// </summary>
    public struct POSRemoteRes
    {
        public string RemotePOSHostedURL { get; set; }
        public bool PostCasualSales { get; set; }
        public int RemotePOSHostedVenueID { get; set; }
    }
}
