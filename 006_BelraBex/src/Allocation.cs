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
            using (IDatabase DB = DatabaseHandler.GetDatabaseHandler())
            {
                foreach (AllocationModel lAllocation in pAllocations)
                {
                    DB.CreateCommand("UPDATE SdAllocations SET DateFrom=@From,DateTo=@To,UserID=@UserID WHERE AllocationID=@ID");
                    DB.AddParameter("@From", System.Data.DbType.DateTime, pFromDate.Date);
                    DB.AddParameter("@To", System.Data.DbType.DateTime, pToDate.Date);
                    DB.AddParameter("@UserID", System.Data.DbType.Int32, SdhTransaction.dbID(pActiveUserID));
                    DB.AddParameter("@ID", System.Data.DbType.Int32, lAllocation.AllocationID);
                    lRows += await DB.ExecuteNonQuery();
                }
            }
            return lRows == pAllocations.Count;
        }
    }
}
