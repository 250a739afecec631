/*
 * Moves each given allocation to a new date period by running one UPDATE per allocation on
 * SdAllocations, and records the acting user on each row. ChangeDates rejects a null or empty
 * list, then the async worker sums what each update returns and compares that sum with the list
 * length.
 */
using DatabaseHandlers.DatabaseInterface;
using DatabaseHandlers;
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
            // Each allocation now holds its products for the period pFromDate to pToDate.
            if (pAllocations == null || pAllocations.Count == 0) return Task.FromResult(false);
            return changeDates(pAllocations, pFromDate, pToDate, pActiveUserID);
        }

        private static async Task<bool> changeDates(List<AllocationModel> pAllocations, DateTime pFromDate, DateTime pToDate, int pActiveUserID)
        {
            int lRows = 0;
            foreach (AllocationModel lAllocation in pAllocations)
            {
                // Only the date parts are stored, so any time of day in pFromDate and pToDate is
                // dropped.
                lRows += await SdhQuery.Execute("UPDATE SdAllocations SET DateFrom=@From,DateTo=@To,UserID=@UserID WHERE AllocationID=@ID",
                    "@From", pFromDate.Date, "@To", pToDate.Date, "@UserID", SdhTransaction.dbID(pActiveUserID), "@ID", lAllocation.AllocationID);
            }
            // Example: three allocations where one ID matches no row sum to 2, which gives false.
            return lRows == pAllocations.Count;
        }
    }
}
