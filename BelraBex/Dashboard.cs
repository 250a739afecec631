using Infrastructure.Common.Models;
using System.Collections.Generic;
using System;
using System.Threading.Tasks;
using System.Data;
using System.Data.Common;
using System.Data.SqlTypes;
using System.Linq;
using DatabaseHandlers;
using DatabaseHandlers.DatabaseInterface;

namespace BelraBex
{
    /// <summary>
    /// The figures of the dashboard.
    /// </summary>
    public class Dashboard
    {
        /// <summary>
        /// The date of the sales reconciliation pReconID.
        /// </summary>
        public static Task<DateTime> GetSalesReconDate(int pReconID)
        {
            return SdhQuery.First("SELECT SalesReconDate FROM " + SdlCache.GetSharedTableName("SdSalesRecon") + " WITH (NOLOCK) WHERE SalesReconID=@ReconID",
                (DB, SQLDta) => DB.SQLGetDateTime(SQLDta, 0), SqlDateTime.MinValue.Value, "@ReconID", pReconID);
        }

        /// <summary>
        /// The revenue summary of the product types for the dashboard.
        /// </summary>
        public static async Task<DashboardRevenueModel> GetRevenueSummaryReportData(List<int> pProductType, bool pGross, DateTime pStartDate, DateTime pEndDate)
        {
            // The charges effective from pStartDate to the end of pEndDate, not cancelled, by the
            // product type of their product (all types when pProductType is empty); net leaves
            // out the tax.
            var lModel = new DashboardRevenueModel { StartDate = pStartDate, EndDate = pEndDate, Gross = pGross };
            List<int> lTypes = pProductType ?? new List<int>();
            string lSQL = "SELECT P.ProductTypeID, MAX(PT.Name), SUM(T.Amount" + (pGross ? "" : " - ISNULL(T.Tax1,0)") + ") FROM SdTransactions T WITH (NOLOCK) " +
                "INNER JOIN SdlProducts P WITH (NOLOCK) ON P.ProductID=T.ProductID LEFT JOIN SdlProductTypes PT WITH (NOLOCK) ON PT.ProductTypeID=P.ProductTypeID " +
                "WHERE T.Cancel_TransactionID IS NULL AND T.DateEffective >= @StartDate AND T.DateEffective < @EndDate";
            if (lTypes.Count > 0)
            {
                lSQL += " AND P.ProductTypeID IN (" + string.Join(",", lTypes.Select((x, i) => "@Type" + i)) + ")";
            }
            lSQL += " GROUP BY P.ProductTypeID ORDER BY P.ProductTypeID";
            lModel.Items.AddRange(await SdhQuery.Items(lSQL, async (DB, SQLDta) => new DashboardRevenueItem { ProductTypeID = await DB.SQLGetId(SQLDta, 0), Name = await DB.SQLGetString(SQLDta, 1), Amount = await DB.SQLGetDecimal(SQLDta, 2) },
                new object[] { "@StartDate", pStartDate.Date, "@EndDate", pEndDate.Date.AddDays(1) }.Concat(lTypes.SelectMany((x, i) => new object[] { "@Type" + i, x })).ToArray()));
            lModel.Total = lModel.Items.Sum(i => i.Amount);
            return lModel;
        }
    }
}
