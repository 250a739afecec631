using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Infrastructure.Common.Models;
using Infrastructure.Common.Structs;

namespace BelraBex
{
    /// <summary>
    /// The cash-up management report.
    /// </summary>
    public class CashupManagement
    {
        /// <summary>
        /// The users' cash-ups, summarised.
        /// </summary>
        public static Task<List<CashUpManagementReportData>> LoadCashUpReportData(CashUpManagementReportParams pData)
        {
            throw new NotImplementedException();
        }
    }
}
