using System;

namespace Infrastructure.Common.Models
{
    /// <summary>
    /// A rate's values for one month.
    /// </summary>
    public class SdhMonthRatesModel
    {
        public class kRateVals
        {
        }
    }
}
