// Stand-in for the NightsBridge POS API client (not served by any registry): only what BelraBex calls.
namespace NightsbridgePosApi.Models
{
    /// <summary>
    /// A guest of an in-house room.
    /// </summary>
    public class Client
    {
        public int ClientID { get; set; }
        public string FirstName { get; set; }
        public string Lastname { get; set; }
        public string FullName { get; set; }
    }
}
