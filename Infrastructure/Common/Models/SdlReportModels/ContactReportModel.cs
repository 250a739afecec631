/*
 * Records the user's choices on the contacts report form: arrival or departure basis, instance and
 * class IDs, two contact text IDs, location filters, and one check box per contact type.
 */
namespace Infrastructure.Common.Models.SdlReportModels
{
    /// <summary>
    /// The filters that the user chose for the contacts report.
    /// </summary>
    public class ContactReportModel
    {
        /// <summary>
        /// ArrivalRadioButton and DepartureRadioButton are independent bools, and the class does
        /// not make them mutually exclusive.
        /// </summary>
        public bool ArrivalRadioButton { get; set; }
        public bool DepartureRadioButton { get; set; }
        public int InstanceID { get; set; }
        public int ClassID { get; set; }
        public int ContactText1ID { get; set; }
        public int ContactText2ID { get; set; }
        public int CountryID { get; set; }
        public int NationalityID { get; set; }
        /// <summary>
        /// The province and the city each have both an ID and a name, stored separately, so either
        /// one can be set without the other.
        /// </summary>
        public int ProvinceID { get; set; }
        public string ProvinceName { get; set; }
        public int CityID { get; set; }
        public string CityName { get; set; }
        public bool checkBoxBL { get; set; }
        public bool CustomerCheckBox { get; set; }
        public bool EmployeeCheckBox { get; set; }
        public bool TravelAgentCheckBox { get; set; }
        public bool TourOperatorCheckBox { get; set; }
        public bool IntTourOperatorCheckBox { get; set; }
        public bool CompanyCheckBox { get; set; }
        public bool OtherCheckBox { get; set; }
        public bool PCOCheckBox { get; set; }
    }
}
