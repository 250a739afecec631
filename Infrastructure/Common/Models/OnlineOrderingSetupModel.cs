/*
 * Holds the online ordering settings of one terminal: the rate name and employee user it uses by
 * identifier, whether it is active, and the website address.
 */
namespace Infrastructure.Common.Models
{
    /// <summary>
    /// The settings of online ordering.
    /// </summary>
    public class OnlineOrderingSetupModel
    {
        public int OnlineOrderingSetupID { get; set; }
        public int TerminalID { get; set; }
        public int RateNameID { get; set; }
        public int EmployeeUserID { get; set; }
        public bool IsActive { get; set; }
        public string WebsiteURL { get; set; }
    }
}
