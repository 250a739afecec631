using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Infrastructure.Common.Models;
using Infrastructure.Common.Structs;

namespace BelraBex
{
    /// <summary>
    /// Revenue budgets.
    /// </summary>
    public class Revenue
    {
        /// <summary>
        /// The day ends with their revenue budgets.
        /// </summary>
        public static Task<List<RevenueBudgetsDayEnds>> RevenueBudgetsDayEnds()
        {
            throw new NotImplementedException();
        }
    }
}
