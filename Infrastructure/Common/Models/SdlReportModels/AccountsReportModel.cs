/*
 * Records the user's choices on the accounts report form: a country ID, three radio-button states,
 * and one check-box state per account type.
 */
namespace Infrastructure.Common.Models.SdlReportModels
{
    /// <summary>
    /// The filters that the user chose for the accounts report.
    /// </summary>
    public class AccountsReportModel
    {
        public int CountryID { get; set; }
        /// <summary>
        /// The three radio-button properties are independent bools, so the class does not enforce a
        /// single choice; more than one, or none, may be true.
        /// </summary>
        public bool ArrivalRadioButton { get; set; }
        public bool DepartureRadioButton { get; set; }
        public bool PayRespRadioButton { get; set; }
        public bool CompanyCheckBox { get; set; }
        public bool CountryCheckBox { get; set; }
        public bool CustomerCheckBox { get; set; }
        public bool EmployeeCheckBox { get; set; }
        public bool IntTourOperatorCheckBox { get; set; }
        public bool InternetChannelCheckBox { get; set; }
        public bool OtherCheckBox { get; set; }
        public bool PCOCheckBox { get; set; }
        public bool SupplierCheckBox { get; set; }
        public bool TourOperatorCheckBox { get; set; }
        public bool TravelAgentCheckBox { get; set; }
    }
}
