using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Infrastructure.Common.Models;

namespace BelraBex
{
    /// <summary>
    /// The users' clock-ins and clock-outs.
    /// </summary>
    public class TimeAndAttendance
    {
        /// <summary>
        /// Every clock-in between the dates.
        /// </summary>
        public static async Task<List<TimeAndAttendanceModel>> LoadAllClockedInUsers(DateTime pStartDate, DateTime pEndDate)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Saves the clock-ins, adding them or, with pUpdate, changing them.
        /// </summary>
        public static async Task<List<TimeAndAttendanceModel>> SaveUserTimeAndAttendance(List<TimeAndAttendanceModel> pUserInfo, bool pUpdate, int pActiveUserID)
        {
            throw new NotImplementedException();
        }
    }
}
