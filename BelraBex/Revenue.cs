/*
 * Lists each day-end sales reconciliation with its total sales and revenue budget, newest first,
 * read from the shared SdSalesRecon table.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Data.Common;
using DatabaseHandlers;
using DatabaseHandlers.DatabaseInterface;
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
            // ISNULL turns missing totals into 0, so both decimal fields always hold a number. The
            // highest SalesReconID comes first, and the pending task is returned without being
            // awaited here.
            return SdhQuery.Items("SELECT SalesReconID, SalesReconDate, ISNULL(TotalSales,0), ISNULL(TB_Revenue,0) FROM " + SdlCache.GetSharedTableName("SdSalesRecon") + " WITH (NOLOCK) ORDER BY SalesReconID DESC",
                async (DB, SQLDta) => new RevenueBudgetsDayEnds
                {
                    SalesReconID = await DB.SQLGetId(SQLDta, 0),
                    SalesReconDate = await DB.SQLGetDateTime(SQLDta, 1),
                    TotalSales = await DB.SQLGetDecimal(SQLDta, 2),
                    Revenue = await DB.SQLGetDecimal(SQLDta, 3)
                });
        }
    }
}
