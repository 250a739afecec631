/*
 * Turns the contacts whose Birthdate falls in a period into birthday records.
 * SdlAnniversaries.ContactsWithDateIn supplies the rows, and GetBirthdays maps each row by column
 * position.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Infrastructure.Common.Models;
using Infrastructure.Common.Structs;

namespace BelraBex
{
    /// <summary>
    /// Guests' birthdays.
    /// </summary>
    public class SdlBirthdays
    {
        /// <summary>
        /// The guests with a birthday in the period.
        /// </summary>
        public static async Task<List<BirthdaysStruct>> GetBirthdays(DateTime pStartDate, DateTime pEndDate)
        {
            List<BirthdaysStruct> birthdays = new List<BirthdaysStruct>();
            foreach (System.Data.DataRow row in await SdlAnniversaries.ContactsWithDateIn("Birthdate", pStartDate, pEndDate))
            {
                // Columns are read by position, 0 to 3: ID, first name, last name, then the date.
                birthdays.Add(new BirthdaysStruct { ContactID = DBUtils.SQLObjectGetId(row[0]), FirstName = Convert.ToString(row[1]), LastName = Convert.ToString(row[2]), Date = Convert.ToDateTime(row[3]) });
            }
            return birthdays;
        }
    }
}
