using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using DatabaseHandlers;
using DatabaseHandlers.DatabaseInterface;
using Infrastructure.Common.Enums;
using System.Threading.Tasks;
using Infrastructure.Common.Models;

namespace BelraBex
{
    /// <summary>
    /// The activity log under its older name, with the reading of entries for the reports.
    /// </summary>
    public class GarletorActivityLog : SdlActivityLog
    {
        /// <summary>
        /// The entries logged between the dates, filtered by reservation, table, category and user.
        /// </summary>
        /// <remarks>
        /// pTableName names the log table to read (SdActivityLog when empty); a filter below 0
        /// (pCategory, pUserID, pID, pReservationID) takes every entry; a reservation is an entry
        /// of the reservation category tagged with its ID; pLatestOnly answers the newest entry alone.
        /// </remarks>
        public static Task<List<ActivityDetails>> GetActivities(DateTime pStartDate, DateTime pEndDate, int pReservationID, string pTableName, bool pSearchDates, int pCategory, int pUserID, int pID, bool pLatestOnly)
        {
            string table = string.IsNullOrEmpty(pTableName) ? "SdActivityLog" : pTableName;
            string sql = "SELECT " + (pLatestOnly ? "TOP 1 " : "") + "A.Category,A.UserID,(SELECT U.Username FROM SdUsers U WITH (NOLOCK) WHERE U.UserID = A.UserID),A.ActionDate,A.Tag,A.Description FROM " + table + " A WITH (NOLOCK) WHERE 1 = 1";
            if (pSearchDates) sql += " AND A.ActionDate >= @StartDate AND A.ActionDate < @EndDate";
            if (pCategory >= 0) sql += " AND A.Category = @Category";
            if (pUserID > 0) sql += " AND A.UserID = @UserID";
            if (pID >= 0) sql += " AND A.Tag = @Tag";
            if (pReservationID > 0) sql += " AND A.Category = @ReservationCategory AND A.Tag = @ReservationID";
            sql += " ORDER BY A.ActionDate " + (pLatestOnly ? "DESC" : "ASC");

            return SdhQuery.Items(sql, async (DB, SQLdta) => new ActivityDetails
            {
                Category = await DB.SQLGetInt(SQLdta, 0),
                UserID = await DB.SQLGetId(SQLdta, 1),
                UserName = await DB.SQLGetString(SQLdta, 2),
                ActionDate = await DB.SQLGetDateTime(SQLdta, 3),
                Tag = await DB.SQLGetInt(SQLdta, 4),
                Description = await DB.SQLGetString(SQLdta, 5)
            }, "@StartDate", pStartDate.Date, "@EndDate", pEndDate.Date.AddDays(1), "@Category", pCategory, "@UserID", pUserID, "@Tag", pID,
                "@ReservationCategory", (int)ActivityCategory.Reservation, "@ReservationID", pReservationID);
        }
    }
}
