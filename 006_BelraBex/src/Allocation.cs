using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Infrastructure.Common.Models;
using Infrastructure.Common.Structs;

namespace BelraBex
{
    /// <summary>
    /// Allocations of products to accounts.
    /// </summary>
    public class Allocation
    {
        /// <summary>
        /// Moves the allocations to the period.
        /// </summary>
        public static Task<bool> ChangeDates(List<AllocationModel> pAllocations, DateTime pFromDate, DateTime pToDate, int pActiveUserID)
        {
            throw new NotImplementedException();
        }
    }
}
