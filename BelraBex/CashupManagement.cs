/*
 * Builds the cash-up management report, with one row per cash-up number and user that sets what
 * the system recorded beside the counted total. LoadCashUpReportData assembles the SQL and adds
 * the optional user and revenue-centre filters. It then passes matching name/value parameter pairs
 * to SdhQuery.Items, which maps each result row to a CashUpManagementReportData.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Linq;
using DatabaseHandlers;
using DatabaseHandlers.DatabaseInterface;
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
            // The counted amount sums every SXCashUps row of the cash-up number. So when several
            // users share one number, each of their rows shows the same counted total. A user with
            // no SdUsers row still appears, and the name is empty after Trim.
            string lSQL = "SELECT T.CashUpNumber, T.UserID, MAX(ISNULL(U.FirstName,'') + ' ' + ISNULL(U.LastName,'')), MAX(T.DateCashedUp), SUM(T.Amount), " +
                "ISNULL((SELECT SUM(C.Total) FROM SXCashUps C WITH (NOLOCK) WHERE C.CashUpNumber=T.CashUpNumber),0) " +
                "FROM SdTransactions T WITH (NOLOCK) LEFT JOIN SdUsers U WITH (NOLOCK) ON U.UserID=T.UserID " +
                "WHERE T.CashUpNumber IS NOT NULL AND T.PaymentTypeID > 0 AND T.DateCashedUp >= @StartDate AND T.DateCashedUp < @EndDate";
            // A null or empty list adds no filter, so all users or all revenue centres are
            // included.
            List<int> lUserIDs = pData.UserIDs ?? new List<int>();
            List<int> lRevenueIDs = pData.RevenueCentreIDs ?? new List<int>();
            if (lUserIDs.Count > 0)
            {
                // Each ID gets its own parameter name, @User0, @User1 and so on. The values are
                // bound under the same names when the parameter array is built below.
                lSQL += " AND T.UserID IN (" + string.Join(",", lUserIDs.Select((x, i) => "@User" + i)) + ")";
            }
            if (lRevenueIDs.Count > 0)
            {
                lSQL += " AND T.RevenueCentreID IN (" + string.Join(",", lRevenueIDs.Select((x, i) => "@Rev" + i)) + ")";
            }
            lSQL += " GROUP BY T.CashUpNumber, T.UserID ORDER BY T.CashUpNumber";
            // EndDate is moved to the start of the following day and compared with <, so the whole
            // last day is included whatever its time part. A range ending on day D takes cash-ups
            // up to midnight after D.
            return SdhQuery.Items(lSQL, async (DB, SQLDta) => new CashUpManagementReportData
            {
                CashUpNumber = await DB.SQLGetId(SQLDta, 0),
                UserID = await DB.SQLGetId(SQLDta, 1),
                UserName = (await DB.SQLGetString(SQLDta, 2)).Trim(),
                DateCashedUp = await DB.SQLGetDateTime(SQLDta, 3),
                SystemAmount = await DB.SQLGetDecimal(SQLDta, 4),
                CountedAmount = await DB.SQLGetDecimal(SQLDta, 5)
            }, new object[] { "@StartDate", pData.StartDate.Date, "@EndDate", pData.EndDate.Date.AddDays(1) }
                .Concat(lUserIDs.SelectMany((x, i) => new object[] { "@User" + i, x })).Concat(lRevenueIDs.SelectMany((x, i) => new object[] { "@Rev" + i, x })).ToArray());
        }
    }
}
