/*
 * Reads and writes clock-in rows in SdTimeAndAttendance. The loader selects rows whose clock-in
 * falls in a date range. The saver runs either an insert or an edit for each item on one handler.
 * An edit records the first replaced time and who changed it.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Threading.Tasks;
using DatabaseHandlers;
using DatabaseHandlers.DatabaseInterface;
using Infrastructure.Common.Models;

namespace BelraBex
{
    /// <summary>
    /// The users' clock-ins and clock-outs (SdTimeAndAttendance).
    /// </summary>
    public class TimeAndAttendance
    {
        /// <summary>
        /// Every clock-in between the dates.
        /// </summary>
        public static Task<List<TimeAndAttendanceModel>> LoadAllClockedInUsers(DateTime pStartDate, DateTime pEndDate)
        {
            // Both bounds are inclusive and apply only to the clock-in, so a shift that began in
            // range is returned even if its clock-out falls outside.
            return SdhQuery.Items("SELECT UserID,DateTimeClockin,DateTimeClockout,ClockOutUserID,ChangedClockInUserID,ChangedClockOutUserID,OriginalClockInDate,OriginalClockOutDate,Rate" +
                " FROM SdTimeAndAttendance WITH (NOLOCK) WHERE DateTimeClockin >= @StartDate AND DateTimeClockin <= @EndDate ORDER BY UserID,DateTimeClockin",
                async (DB, lReader) => new TimeAndAttendanceModel
                {
                    UserID = await DB.SQLGetId(lReader, 0),
                    DateTimeClockin = await DB.SQLGetDateTime(lReader, 1),
                    DateTimeClockout = await DB.SQLGetDateTime(lReader, 2),
                    ClockOutUserID = await DB.SQLGetId(lReader, 3),
                    ChangedClockInUserID = await DB.SQLGetId(lReader, 4),
                    ChangedClockOutUserID = await DB.SQLGetId(lReader, 5),
                    OriginalClockInDate = await DB.SQLGetDateTime(lReader, 6),
                    OriginalClockOutDate = await DB.SQLGetDateTime(lReader, 7),
                    Rate = await DB.SQLGetDecimal(lReader, 8)
                }, "@StartDate", pStartDate, "@EndDate", pEndDate);
        }

        /// <summary>
        /// Saves the clock-ins, adding them or, with pUpdate, changing them. A changed clock-in is
        /// found by the user and its original clock-in (OriginalClockInDate when given, else
        /// DateTimeClockin); a changed time keeps the first time it replaced and who changed it.
        /// </summary>
        public static async Task<List<TimeAndAttendanceModel>> SaveUserTimeAndAttendance(List<TimeAndAttendanceModel> pUserInfo, bool pUpdate, int pActiveUserID)
        {
            // One handler serves every item, with a new command created and bound for each.
            using (IDatabase DB = DatabaseHandler.GetDatabaseHandler())
            {
                foreach (TimeAndAttendanceModel lItem in pUserInfo)
                {
                    if (!pUpdate)
                    {
                        // Inserts leave the Original and Changed columns unset. @ActiveUserID and
                        // @FindClockin are still bound but unused.
                        DB.CreateCommand("INSERT INTO SdTimeAndAttendance (UserID,DateTimeClockin,DateTimeClockout,ClockOutUserID,Rate) VALUES (@UserID,@Clockin,@Clockout,@ClockOutUserID,@Rate)");
                    }
                    else
                    {
                        // In the SET list, each right-hand side reads the row's values before the
                        // update. ISNULL keeps the first replaced time: editing 08:00 to 08:15
                        // stores 08:00, and a later edit to 08:30 still leaves 08:00. A clock-out
                        // change is recorded only when both the old and new clock-outs are
                        // non-null. The row is found by user and @FindClockin.
                        DB.CreateCommand("UPDATE SdTimeAndAttendance SET " +
                            "OriginalClockInDate = CASE WHEN DateTimeClockin <> @Clockin THEN ISNULL(OriginalClockInDate, DateTimeClockin) ELSE OriginalClockInDate END," +
                            "ChangedClockInUserID = CASE WHEN DateTimeClockin <> @Clockin THEN @ActiveUserID ELSE ChangedClockInUserID END," +
                            "OriginalClockOutDate = CASE WHEN DateTimeClockout IS NOT NULL AND @Clockout IS NOT NULL AND DateTimeClockout <> @Clockout THEN ISNULL(OriginalClockOutDate, DateTimeClockout) ELSE OriginalClockOutDate END," +
                            "ChangedClockOutUserID = CASE WHEN DateTimeClockout IS NOT NULL AND @Clockout IS NOT NULL AND DateTimeClockout <> @Clockout THEN @ActiveUserID ELSE ChangedClockOutUserID END," +
                            "DateTimeClockin = @Clockin,DateTimeClockout = @Clockout,ClockOutUserID = @ClockOutUserID,Rate = @Rate" +
                            " WHERE UserID = @UserID AND DateTimeClockin = @FindClockin");
                    }
                    DB.AddParameter("@UserID", DbType.Int32, lItem.UserID);
                    DB.AddParameter("@Clockin", DbType.DateTime, lItem.DateTimeClockin);
                    // A clock-out not later than the clock-in, such as a default DateTime, is
                    // stored as NULL.
                    DB.AddParameter("@Clockout", DbType.DateTime, lItem.DateTimeClockout > lItem.DateTimeClockin ? (object)lItem.DateTimeClockout : DBNull.Value);
                    // A ClockOutUserID of zero or below is stored as NULL.
                    DB.AddParameter("@ClockOutUserID", DbType.Int32, lItem.ClockOutUserID > 0 ? (object)lItem.ClockOutUserID : DBNull.Value);
                    DB.AddParameter("@Rate", DbType.Decimal, lItem.Rate);
                    DB.AddParameter("@ActiveUserID", DbType.Int32, pActiveUserID);
                    // OriginalClockInDate counts as given only when it is later than
                    // SqlDateTime.MinValue; otherwise DateTimeClockin locates the row.
                    DB.AddParameter("@FindClockin", DbType.DateTime, lItem.OriginalClockInDate > System.Data.SqlTypes.SqlDateTime.MinValue.Value ? lItem.OriginalClockInDate : lItem.DateTimeClockin);
                    // Each item runs as its own statement as soon as it is bound.
                    await DB.ExecuteNonQuery();
                }
            }
            // Returns the input list as passed in; values assigned by the database are not read
            // back.
            return pUserInfo;
        }
    }
}
