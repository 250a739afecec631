/*
 * Holds on and off flags for several outside services, along with the usernames, passwords, API
 * keys, account name, survey address and device ID that some of those services use.
 */
namespace Infrastructure.Common.Models
{
    /// <summary>
    /// The settings of the venue's interfaces to outside services.
    /// </summary>
    public class SdlInterfacesModel
    {
        public bool GuestRevuActive { get; set; }
        public bool GuestRevuManual { get; set; }
        public bool MajesticActive { get; set; }
        public bool RevinateActive { get; set; }
        public string RevinateUsername { get; set; }
        /// <summary>
        /// Credentials are plain string properties, and the class stores them exactly as given
        /// without checking them.
        /// </summary>
        public string RevinatePassword { get; set; }
        public bool EverlyticActive { get; set; }
        public string EverlyticUserName { get; set; }
        public string EverlyticAPIKey { get; set; }
        public bool TorqueActive { get; set; }
        public bool ActiveCampaignActive { get; set; }
        public string ActiveCampaignAPIKey { get; set; }
        public string ActiveCampaignAccName { get; set; }
        public string SurveyEmailAddress { get; set; }
        public bool ESDActive { get; set; }
        public int ESDDeviceID { get; set; }
    }
}
