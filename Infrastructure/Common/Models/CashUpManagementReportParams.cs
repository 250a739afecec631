using System;
using System.Collections.Generic;

namespace Infrastructure.Common.Models
{
    /// <summary>
    /// What the cash-up management report covers: the cash-ups made from StartDate to EndDate, of
    /// the users UserIDs and the revenue centres RevenueCentreIDs (all when empty).
    /// </summary>
    public class CashUpManagementReportParams
    {
        public DateTime StartDate { get; set; }
        public DateTime EndDate { get; set; }
        public List<int> UserIDs { get; set; }
        public List<int> RevenueCentreIDs { get; set; }
    }
}
