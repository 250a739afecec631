/*
 * Builds the rooming list for one date: each active room reservation whose stay covers that date,
 * with room, guest, group, dates, pax and remarks, passed to the shared table-report helper. The
 * date is cut to midnight and bounded by the following midnight, so any reservation overlapping
 * that day is listed.
 */
using System;
using System.Data;
using System.Threading.Tasks;
using Infrastructure.Common.Models;
using Infrastructure.Common.Structs;

namespace TorteBex.FrontDesk
{
    /// <summary>
    /// The rooming list report.
    /// </summary>
    public class RoomingList
    {
        /// <summary>
        /// The rooming list of pDate, with the arrival and departure options pArrivalDepart.
        /// </summary>
        public async Task<ReportModel> RoomingListReport(DateTime pDate, bool pOption1, bool pOption2, bool pOption3, bool pOption4, bool pOption5, ArrivalDepartStruct pArrivalDepart)
        {
            // Dropping the time makes @Date and @NextDate the two midnights around the day,
            // whatever time the caller passed.
            pDate = pDate.Date;
            // A stay is listed when it arrives before the next midnight and departs after this
            // one. For the 10th, a stay from the 10th to the 12th is in, and one departing at
            // midnight of the 10th is out. Conference, no-show and temporary reservations are
            // excluded. Null adult and child counts add as 0. Rows sort by room name, then folio.
            string sql = "SELECT (SELECT TOP 1 Name FROM SdlProducts WITH (NOLOCK) WHERE ProductID = R.ProductID), R.ReservationID," +
                " (SELECT TOP 1 ISNULL(FirstName, '') + ' ' + ISNULL(LastName, '') FROM SdContacts WITH (NOLOCK) WHERE ContactID = R.ContactID), R.GroupName," +
                " R.DateArrival, R.DateDepart, ISNULL(R.Adults, 0), ISNULL(R.Child1, 0) + ISNULL(R.Child2, 0) + ISNULL(R.Child3, 0), R.Remarks" +
                " FROM SdReservations R WITH (NOLOCK) WHERE R.IsActive = 1 AND R.IsConference = 0 AND R.NoShow = 0 AND R.TempStorage = 0" +
                " AND R.DateArrival < @NextDate AND R.DateDepart > @Date ORDER BY 1, R.ReservationID";
            // The 6 and 7 match the positions, counted from zero, of the Adults and Children
            // captions among the nine column captions.
            return await HelperClass.TableReport("Rooming List", new[] { "This report lists the rooms occupied on the date: each reservation arriving on or staying over the date, with its guest and pax." }, sql,
                new[] { "Room", "Folio", "Guest", "Group", "Arrival", "Departure", "Adults", "Children", "Remarks" }, new[] { 6, 7 }, pDate, pDate, HelperClass.Param("@Date", DbType.DateTime, pDate), HelperClass.Param("@NextDate", DbType.DateTime, pDate.AddDays(1)));
        }
    }
}
