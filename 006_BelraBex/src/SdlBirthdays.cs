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
        public static Task<List<BirthdaysStruct>> GetBirthdays(DateTime pStartDate, DateTime pEndDate)
        {
            throw new NotImplementedException();
        }
    }
}
