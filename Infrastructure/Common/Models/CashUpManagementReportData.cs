using System;

namespace Infrastructure.Common.Models
{
    /// <summary>
    /// One user's cash-up in the cash-up management report: the payments that the system holds
    /// for it and the amount that the user counted.
    /// </summary>
    public class CashUpManagementReportData
    {
        public int CashUpNumber { get; set; }
        public int UserID { get; set; }
        public string UserName { get; set; }
        public DateTime DateCashedUp { get; set; }
        public decimal SystemAmount { get; set; }
        public decimal CountedAmount { get; set; }
    }
}
