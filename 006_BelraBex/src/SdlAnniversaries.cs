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
        public static Task<List<AnniversariesStruct>> GetAnniversaries(DateTime pStartDate, DateTime pEndDate)
        {
            throw new NotImplementedException();
        }
    }
}
