using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Infrastructure.Common.Models;
using Infrastructure.Common.Structs;

namespace BelraBex
{
    /// <summary>
    /// The month ends: their list, balances and checks.
    /// </summary>
    public class MonthEndAnalysisClass
    {
        /// <summary>
        /// The month ends from pFrom on.
        /// </summary>
        public static Task<List<MonthEndDataTableModel>> loadMonthEnds(int pFrom)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Generates the balances of the month end.
        /// </summary>
        public static Task<bool> GenerateBalances(int pMonthEndID)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Generates the balances of the month end from pBalance.
        /// </summary>
        public static Task<bool> GenerateBalances(int pMonthEndID, decimal pBalance, bool pIsOpenBalance)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Whether the month end may run, checked before it.
        /// </summary>
        public static Task<ResponseStruct> allowMonthEndPreCheckLoadData(DateTime pCompareMonthDate, bool preCheck)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Whether the month end may run.
        /// </summary>
        public static Task<ResponseStruct> allowMonthEndNotPreCheckLoadData(DateTime pCompareMonthDate, bool preCheck)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// The date of the current month end.
        /// </summary>
        public static DateTime getCurrentMonthEndDate()
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// The month end date of pDate.
        /// </summary>
        public static DateTime getMonthEndDateTime(DateTime pDate)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// The date of the last month end.
        /// </summary>
        public static Task<DateTime> GetLastMonthEndDate()
        {
            throw new NotImplementedException();
        }
    }
}
