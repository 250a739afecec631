namespace Lordalia.Api.Services.Models.Manager
{
    /// <summary>
    /// The web-service address of a company's property server, with the API user and key that the
    /// hosted database holds for it.
    /// </summary>
    public class DatabaseConfigManager
    {
        public string ApiPath { get; set; }

        public string ApiUsr { get; set; }

        public string ApiPwd { get; set; }
    }
}
