using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Infrastructure.Common.Models;
using Infrastructure.Common.Structs;

namespace BelraBex
{
    /// <summary>
    /// Guests' anniversaries.
    /// </summary>
    public class SdlAnniversaries
    {
        /// <summary>
        /// The guests with an anniversary in the period.
        /// </summary>
        public static async Task<List<AnniversariesStruct>> GetAnniversaries(DateTime pStartDate, DateTime pEndDate)
        {
            List<AnniversariesStruct> anniversaries = new List<AnniversariesStruct>();
            foreach (System.Data.DataRow row in await ContactsWithDateIn("AnniversaryDate", pStartDate, pEndDate))
            {
                anniversaries.Add(new AnniversariesStruct { ContactID = DBUtils.SQLObjectGetId(row[0]), FirstName = Convert.ToString(row[1]), LastName = Convert.ToString(row[2]), Date = Convert.ToDateTime(row[3]) });
            }
            return anniversaries;
        }

        /// <summary>
        /// The contacts (ContactID, FirstName, LastName, the date of that year) whose date
        /// pDateColumn of SdContacts comes round in the period, whatever its year; 29 February
        /// comes round on the 28th in other years.
        /// </summary>
        internal static async Task<List<System.Data.DataRow>> ContactsWithDateIn(string pDateColumn, DateTime pStartDate, DateTime pEndDate)
        {
            List<System.Data.DataRow> found = new List<System.Data.DataRow>();
            System.Data.DataTable rows = SdlCache.GetDataTable(await SdlCache.GetDataSet("SELECT ContactID,FirstName,LastName," + pDateColumn + " FROM " + SdlCache.GetSharedTableName("SdContacts") + " WITH (NOLOCK) WHERE " + pDateColumn + " IS NOT NULL ORDER BY LastName, FirstName", "", null));
            foreach (System.Data.DataRow row in rows.Rows)
            {
                DateTime date = Convert.ToDateTime(row[3]);
                for (int year = pStartDate.Year; year <= pEndDate.Year; year++)
                {
                    DateTime comesRound = new DateTime(year, date.Month, Math.Min(date.Day, DateTime.DaysInMonth(year, date.Month)));
                    if (comesRound >= pStartDate.Date && comesRound <= pEndDate.Date)
                    {
                        row[3] = comesRound;
                        found.Add(row);
                        break;
                    }
                }
            }
            return found;
        }
    }
}
