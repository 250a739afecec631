/*
 * Describes one automated report: which report it is, its schedule by frequency, weekdays, time
 * and interval, a date window set by the start and end fields, the recipient address, and six
 * option flags plus an options JSON string.
 */
using System;

namespace Infrastructure.Common.Models.SdlReportModels
{
    /// <summary>
    /// A report that is e-mailed automatically, with when and to whom.
    /// </summary>
    public class AutomatedReportsModel
    {
        public int AutomatedReportID { get; set; }
        public int AutomatedReportType { get; set; }
        public int ReportID { get; set; }
        public string ReportName { get; set; }
        public int Frequency { get; set; }
        /// <summary>
        /// Weekdays and Time are strings, so their format is decided by the code that writes and
        /// reads them, and nothing here checks it.
        /// </summary>
        public string Weekdays { get; set; }
        public string Time { get; set; }
        /// <summary>
        /// StartDays and EndDays are each paired with a bool, StartBefore and EndBefore, and each
        /// pair must be read together.
        /// </summary>
        public int StartDays { get; set; }
        public int EndDays { get; set; }
        public bool StartBefore { get; set; }
        public bool EndBefore { get; set; }
        public string Email { get; set; }
        public int ProductID { get; set; }
        public int ProductTypeID { get; set; }
        public bool ReportOption1 { get; set; }
        public bool ReportOption2 { get; set; }
        public bool ReportOption3 { get; set; }
        public bool ReportOption4 { get; set; }
        public bool ReportOption5 { get; set; }
        public bool ReportOption6 { get; set; }
        /// <summary>
        /// ReportOptionsJson and the six ReportOption flags are separate properties, and nothing in
        /// this class keeps them in step.
        /// </summary>
        public string ReportOptionsJson { get; set; }
        public int Interval { get; set; }
        public DateTime DateCreated { get; set; }
        public DateTime DateSent { get; set; }
        public bool Saved { get; set; }
    }
}
