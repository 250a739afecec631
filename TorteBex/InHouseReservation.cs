/*
 * Builds the in-house report for one day. A single query finds the active, non-conference
 * reservations whose stay covers that day, and the shared table report helper turns the rows into
 * the report.
 */
using System;
using System.Data;
using System.Threading.Tasks;
using Infrastructure.Common.Models;

namespace TorteBex
{
    /// <summary>
    /// The in-house reservations report.
    /// </summary>
    public class InHouseReservation
    {
        /// <summary>
        /// The reservations in house on pStartDate.
        /// </summary>
        public async Task<ReportModel> InHouseReport(DateTime pStartDate)
        {
            // Truncated to midnight so that one value serves as the query parameter and as both
            // report dates.
            pStartDate = pStartDate.Date;
            // A stay counts on the date when it arrived on or before it and departs after it. With
            // date-only values, a stay arriving on the 3rd and departing on the 5th shows on the
            // 3rd and the 4th but not on the 5th.
            string sql = "SELECT R.ReservationID, (SELECT TOP 1 Name FROM SdlProducts WITH (NOLOCK) WHERE ProductID = R.ProductID), (SELECT TOP 1 ISNULL(FirstName, '') + ' ' + ISNULL(LastName, '') FROM SdContacts WITH (NOLOCK) WHERE ContactID = R.ContactID)," +
                " R.DateArrival, R.DateDepart, R.Adults, R.BalanceGuest FROM SdReservations R WITH (NOLOCK)" +
                " WHERE R.IsActive = 1 AND R.IsConference = 0 AND R.NoShow = 0 AND R.TempStorage = 0 AND R.DateArrival <= @Date AND R.DateDepart > @Date ORDER BY R.ReservationID";
            // Indexes 5 and 6 pick out Adults and Balance among the seven headers. The start date
            // is both ends of the report period.
            return await HelperClass.TableReport("In House", new[] { "This report lists the reservations in house on the date: arrived on or before it and departing after it." }, sql,
                new[] { "Folio", "Room", "Guest", "Arrival", "Departure", "Adults", "Balance" }, new[] { 5, 6 }, pStartDate, pStartDate, HelperClass.Param("@Date", DbType.DateTime, pStartDate));
        }
    }
}
