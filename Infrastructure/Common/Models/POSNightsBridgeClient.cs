namespace Infrastructure.Common.Models
{
    /// <summary>
    /// A guest of a NightsBridge in-house room.
    /// </summary>
    public class POSNightsBridgeClient
    {
        public int ClientID { get; set; }
        public string FirstName { get; set; }
        public string Lastname { get; set; }
        public string FullName { get; set; }
    }
}
